/*
 * Splits challenges into three index ranges. The first instructionBoxCount are instruction boxes
 * marked Unselectable, the next validBoxCount are normal boxes that must all be completed, and any
 * remaining ones are wrong answers. The instruction and valid counts together are passed to the
 * challenges director as mandatory. Completing a wrong answer fails the context when
 * contextFailOnCompletingInvalid is set, and cancel or fail can kill the things attached to wrong
 * answers.
 */
using UnityEngine;

public class TypingContextInstruction : TypingContext
{
    TypingContextModelInstruction modelInstruction = default;

    protected override void SetModelSpecific()   
    {
        modelInstruction = model as TypingContextModelInstruction;
    }

    protected override void PrepareSpecific()
    {
        challengeIndexToThingIndexes.Shuffle(modelInstruction.instructionBoxCount);
        for (int i = 0; i < modelInstruction.instructionBoxCount; i++)
        {
            challengeStatuses[i] = TypingChallengeStatus.Unselectable;
            typingBoxes[i].Prepare(challenges[i], TypingBox.BoxType.Instruction);
        }
        for (int i = modelInstruction.instructionBoxCount; i < typingBoxes.Length; i++)
        {
            typingBoxes[i].Prepare(challenges[i], TypingBox.BoxType.Normal);
        }
    }

    protected override bool CheckContextCompletion(int lastCompletedChallengeIndex)
    {
        // With 1 instruction box and 2 valid ones, only indexes 1 and 2 must be completed.
        for (int i = modelInstruction.instructionBoxCount, count = modelInstruction.instructionBoxCount + modelInstruction.validBoxCount; i < count; i++)
        {
            if (challengeStatuses[i] != TypingChallengeStatus.Completed)
            {
                return false;
            }
        }
        return true;
    }

    protected override bool CheckContextFailure(int lastCompletedChallengeIndex)
    {
        int falseInstructionStartIndex = modelInstruction.instructionBoxCount + modelInstruction.validBoxCount;
        // With the same counts, wrong answers start at 3, so completing index 3 or above fails the
        // context when the flag is set.
        return modelInstruction.contextFailOnCompletingInvalid && lastCompletedChallengeIndex >= falseInstructionStartIndex;
    }

    protected override int GetMandatoryNonRandomTypingChallengeCount()
    {
        return modelInstruction.instructionBoxCount + modelInstruction.validBoxCount;
    }
    protected override void CancelSpecific()
    {
        KillThingsAttachedToWrongAnswers();
    }

    protected override void FailSpecific(int playerIndex, int failedChallengeIndex)
    {
        KillThingsAttachedToWrongAnswers();
    }

    protected override void CompleteSpecific(int playerIndex) { }

    protected void KillThingsAttachedToWrongAnswers()
    {
        if (modelInstruction.killThingsAttachedToWrongAnswers)
        {
            for (int i = modelInstruction.instructionBoxCount + modelInstruction.validBoxCount; i < challengeIndexToThingIndexes.Length; i++)
            {
                things[challengeIndexToThingIndexes[i]].Kill(false);
            }
        }        
    }
}
