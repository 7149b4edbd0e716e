/*
 * Shows every challenge as a normal box tied to its own thing. The context completes only when
 * every challenge is completed and never fails from completing one. A mandatory count of -1 is
 * passed to the challenges director when challenges are fetched.
 */
using UnityEngine;

public class TypingContextBasic : TypingContext
{
    protected override void SetModelSpecific() { }

    protected override void PrepareSpecific()
    {
        for (int i = 0; i < typingBoxes.Length; i++)
        {
            typingBoxes[i].Prepare(challenges[i], TypingBox.BoxType.Normal);
        }
    }

    protected override bool CheckContextCompletion(int lastCompletedChallengeIndex)
    {
        for (int i = 0; i < challengeStatuses.Length; i++)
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
        return false;
    }

    protected override int GetMandatoryNonRandomTypingChallengeCount()
    {
        return -1;
    }

    protected override void CancelSpecific() { }
    protected override void FailSpecific(int playerIndex, int failedChallengeIndex) { }

    protected override void CompleteSpecific(int playerIndex) { }
}
