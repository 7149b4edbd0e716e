/*
 * Runs one group of typing challenges, each tied to a Thing and shown in a TypingBox. Init stores
 * the model and lets the subclass read it; Prepare then fetches challenges and boxes and maps
 * challenges to things before the subclass prepares the boxes. Display, now or after a delay,
 * shows the boxes, starts a coroutine that keeps their desired world positions current, and sets
 * the context Active. Input selects a challenge through SearchChallengeWithFirstChar and advances
 * it through ProcessInputChar. The subclass decides whether a completed challenge completes or
 * fails the context; Complete, Fail and Cancel each run at most once, guarded by IsDone.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class TypingContext
{
    /// <summary>
    /// IsDone treats every status except Inactive and Active as finished.
    /// </summary>
    public enum Status { Inactive, Active, Completed, Failed, Cancelled }
    /// <summary>
    /// Only Active challenges can be picked by first character, Protected ones ignore correct
    /// characters, and Completed ones are skipped by the ending feedbacks.
    /// </summary>
    public enum TypingChallengeStatus { Inactive, Active, Unselectable, Protected, Completed }

    protected TypingContextModel model = default;
    /// <summary>
    /// challenges and the per-challenge arrays below are parallel, all indexed by challenge index.
    /// </summary>
    protected TypingChallenge[] challenges = default;
    protected int[] challengeProgressions = default;
    protected TypingBox[] typingBoxes = default;
    protected TypingChallengeStatus[] challengeStatuses = default;
    protected int[] challengeErrorCount = default;
    /// <summary>
    /// Maps each challenge index to its entry in things.
    /// </summary>
    protected int[] challengeIndexToThingIndexes = default;
    protected Thing[] things = default;
    protected Status status = default;
    /// <summary>
    /// Stays -1 unless assigned from outside.
    /// </summary>
    public int index = -1;

    /// <summary>
    /// Replaced by each delayed Display and stopped when the context ends, so a pending display
    /// cannot fire afterwards.
    /// </summary>
    protected GameTime.Timer displayDelayTimer = new GameTime.Timer();
    /// <summary>
    /// Handle of the running UpdateBoxes coroutine, which is hosted on the challenges director.
    /// </summary>
    private IEnumerator<YieldInstruction> updateBoxesRoutine = null;

    protected abstract void SetModelSpecific();

    protected abstract void PrepareSpecific();
    protected abstract bool CheckContextCompletion(int lastCompletedChallengeIndex);
    protected abstract bool CheckContextFailure(int lastCompletedChallengeIndex);

    protected abstract int GetMandatoryNonRandomTypingChallengeCount();

    protected abstract void CompleteSpecific(int playerIndex);
    protected abstract void FailSpecific(int playerIndex, int failedChallengeIndex);
    protected abstract void CancelSpecific();

    public int GetChallengesTotalDifficulty()
    {
        int challengesTotalDifficulty = 0;
        for (int i = 0; i < challenges.Length; i++)
        {
            challengesTotalDifficulty += challenges[i].GetDifficulty();
        }
        return challengesTotalDifficulty;
    }

    /// <summary>
    /// A positive result from CheckChallengeChar counts as a match and is the number of characters
    /// to advance. Returns true only when this character completes the challenge.
    /// </summary>
    public bool ProcessInputChar(char inputChar, int challengeIndex)
    {
        int charsIncrement = Game.instance.textInputDirector.CheckChallengeChar(challenges[challengeIndex].referenceText, challengeProgressions[challengeIndex], inputChar);
        if (charsIncrement > 0)
        {
            // A correct character on a Protected challenge is neither counted nor treated as an
            // error.
            if (challengeStatuses[challengeIndex] != TypingChallengeStatus.Protected)
            {
                return IncrementChallengeProgression(challengeIndex, charsIncrement, 0);
            }
        }
        else
        {
            // Errors count only when errorCountToFail is above 0. With a value of 3, the third
            // wrong character on the same challenge fails the whole context.
            if (model.errorCountToFail > 0)
            {
                challengeErrorCount[challengeIndex]++;
                if (challengeErrorCount[challengeIndex] >= model.errorCountToFail)
                {
                    Fail(0, challengeIndex);
                }
            }
        }
        return false;
    }

    public int GetChallengeCount()
    {
        return challenges.Length;
    }

    public char GetChallengeCurrentChar(int challengeIndex)
    {
        string challengeReferenceText = challenges[challengeIndex].referenceText;
        int challengeProgression = challengeProgressions[challengeIndex];
        return Game.instance.textInputDirector.GetFirstNonSkippableCharacter(challengeReferenceText, challengeProgression);
    }

    /// <summary>
    /// Recolors the newly typed range starting at the old progression, then completes the challenge
    /// once progression reaches the reference length. For "bolt" at progression 3, adding 1 reaches
    /// 4 and returns true; otherwise the box shakes and the mapped thing is hit.
    /// </summary>
    public bool IncrementChallengeProgression(int challengeIndex, int increment, int playerIndex)
    {
        int lastProgression = challengeProgressions[challengeIndex];
        int newProgression = lastProgression + increment;
        challengeProgressions[challengeIndex] = newProgression;

        typingBoxes[challengeIndex].UpdateChallengeProgression(playerIndex, lastProgression, increment);

        if (newProgression >= challenges[challengeIndex].referenceText.Length)
        {
            CompleteTypingChallenge(challengeIndex, playerIndex);
            return true;
        }

        typingBoxes[challengeIndex].Hit();
        Hit(playerIndex, challengeIndex);
        return false;
    }

    void CompleteTypingChallenge(int challengeIndex, int playerIndex)
    {
        // Marked Completed before the subclass checks, which read the statuses.
        challengeStatuses[challengeIndex] = TypingChallengeStatus.Completed;

        // Failure is checked before the completion feedback, so completing a challenge that fails
        // the context shows only fail feedback.
        if (CheckContextFailure(challengeIndex))
        {
            Fail(playerIndex, challengeIndex);
            return;
        }
        typingBoxes[challengeIndex].PlayCompleteFeedbacks();

        if (CheckContextCompletion(challengeIndex))
        {
            Complete(playerIndex);
            return;
        }

        // Neither ending applies, so the challenge is released in the director and its thing takes
        // a hit.
        Game.instance.typingChallengesDirector.DeselectChallenge(index, challengeIndex);
        Hit(playerIndex, challengeIndex);
    }

    public void SelectTypingBox(int challengeIndex)
    {
        typingBoxes[challengeIndex].Select();
    }

    public void DeselectTypingBox(int challengeIndex)
    {
        typingBoxes[challengeIndex].Deselect();
    }

    bool IsChallengeSelectable(int challengeIndex)
    {
        return challengeStatuses[challengeIndex] == TypingChallengeStatus.Active;
    }

    /// <summary>
    /// Searches only while Active and returns the first selectable challenge, in index order, that
    /// accepts the character; with two candidates the lower index wins.
    /// </summary>
    public bool SearchChallengeWithFirstChar(char inputChar, out int challengeIndex)
    {
        challengeIndex = -1;
        if (status != Status.Active)
        {
            return false;
        }
        for (int i = 0; i < challenges.Length; i++)
        {
            if (IsChallengeSelectable(i))
            {
                if (Game.instance.textInputDirector.CheckChallengeChar(challenges[i].referenceText, challengeProgressions[i], inputChar) > 0)
                {
                    challengeIndex = i;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The director may allocate or replace the array through ref, and the count it returns can
    /// differ from challengeCount. The per-challenge arrays are rebuilt to match, each Active at
    /// progression 0; on null they are left untouched.
    /// </summary>
    protected void GetChallenges(int challengeCount)
    {
        int mandatoryNonRandomChallengeCount = GetMandatoryNonRandomTypingChallengeCount();
        Game.instance.typingChallengesDirector.GetChallenges(model, ref challenges, challengeCount, mandatoryNonRandomChallengeCount);

        if (challenges == null)
        {
            return;
        }

        challengeErrorCount = new int[challenges.Length];
        challengeStatuses = new TypingChallengeStatus[challenges.Length];
        challengeProgressions = new int[challenges.Length];
        for (int i = 0; i < challenges.Length; i++)
        {
            challengeStatuses[i] = TypingChallengeStatus.Active;
            challengeProgressions[i] = 0;
        }
    }

    /// <summary>
    /// The model must be set before SetModelSpecific, which subclasses use to read it, and things
    /// before Prepare, which sizes its request from things.Length.
    /// </summary>
    public bool Init(TypingContextModel model, ref Thing[] relatedThings)
    {
        this.model = model;
        SetModelSpecific();
        things = relatedThings;
        return Prepare();
    }
    private void CacheBoxes()
    {
        for (int i = 0; i < this.typingBoxes.Length; i++)
        {
            typingBoxes[i].Cache();
        }
    }

    /// <summary>
    /// Places each box's desired world position above its thing: at y 2 with height 1.5 and offset
    /// 0.3, the box sits at y 3.05.
    /// </summary>
    protected void UpdateTypingBoxesDesiredPosition()
    {
        for (int i = 0; i < this.typingBoxes.Length; i++)
        {
            Thing thing = this.things[this.challengeIndexToThingIndexes[i]];
            ThingModel thingModel = thing.GetModel();

            TypingBox typingBox = this.typingBoxes[i];
            typingBox.desiredWorldPosition.x = thing.position.x;
            typingBox.desiredWorldPosition.y = thing.position.y + (thingModel.height * 0.5f) + thingModel.typingBoxOffsetY;
            typingBox.desiredWorldPosition.z = thing.position.z;
        }
    }

    /// <summary>
    /// Stops the delayed display and the position coroutine so nothing updates this context once it
    /// ends.
    /// </summary>
    private void DesactivateAndDeselect()
    {
        displayDelayTimer.Stop(false);
        if (updateBoxesRoutine != null)
        {
            Game.instance.typingChallengesDirector.StopCoroutine(updateBoxesRoutine);
            updateBoxesRoutine = null;
        }
        // A context whose Prepare failed was never registered, so it has no index to remove.
        if (index >= 0)
        {
            Game.instance.typingChallengesDirector.RemoveAndDeselectActiveTypingContext(this);
        }
    }

    public void DisplayChannelAttackSign(float channelDuration, float channelDelay)
    {
        for (int i = 0; i < this.typingBoxes.Length; i++)
        {
            this.typingBoxes[i].DisplayChannelAttackSign(channelDuration, channelDelay);
        }
    }

    public void DisplayCastAttackSign()
    {
        for (int i = 0; i < this.typingBoxes.Length; i++)
        {
            this.typingBoxes[i].DisplayCastAttackSign();
        }
    }

    public void DisplayRecoverSign(float recoverDuration)
    {
        for (int i = 0; i < this.typingBoxes.Length; i++)
        {
            this.typingBoxes[i].DisplayRecoverSign(recoverDuration);
        }
    }

    /// <summary>
    /// Requests one challenge per thing and returns false when fewer than minChallengeCount come
    /// back or the boxes director returns false. Challenges up to things.Length map to the thing
    /// with the same index, and any extra challenge maps to thing 0. PrepareSpecific runs last
    /// because it needs the boxes and the map.
    /// </summary>
    public bool Prepare()
    {
        GetChallenges(things.Length);
        if (this.challenges == null || this.challenges.Length < model.minChallengeCount)
        {
            DesactivateAndDeselect();
            return false;
        }
        this.typingBoxes = new TypingBox[challenges.Length];
        if (!Game.instance.typingBoxesDirector.GetTypingBoxes(this.typingBoxes))
        {
            DesactivateAndDeselect();
            return false;
        }
        this.challengeIndexToThingIndexes = new int[challenges.Length];

        for (int i = 0; i < this.things.Length; i++)
        {
            this.challengeIndexToThingIndexes[i] = i;
        }
        for (int i = this.things.Length; i < this.challenges.Length; i++)
        {
            this.challengeIndexToThingIndexes[i] = 0;
        }
        PrepareSpecific();
        return true;
    }

    /// <summary>
    /// Schedules Display through game time; the returned timer is kept so DesactivateAndDeselect
    /// can stop it.
    /// </summary>
    public void Display(float delay)
    {
        if (IsDone())
        {
            return;
        }

        displayDelayTimer = Game.instance.time.DelayAction(delay, Display);
    }

    /// <summary>
    /// Does nothing once done. Desired positions are refreshed before each box is forced to its
    /// target and shown, and any previous position coroutine is stopped so only one runs.
    /// </summary>
    public virtual void Display()
    {
        if (IsDone())
        {
            return;
        }
        UpdateTypingBoxesDesiredPosition();
        for (int i = 0; i < this.typingBoxes.Length; i++)
        {
            Game.instance.typingBoxesDirector.ForceBoxTargetPosition(this.typingBoxes[i]);
            this.typingBoxes[i].Display();
        }

        if (updateBoxesRoutine != null)
        {
            Game.instance.typingChallengesDirector.StopCoroutine(updateBoxesRoutine);
        }
        updateBoxesRoutine = UpdateBoxes();
        Game.instance.typingChallengesDirector.StartCoroutine(updateBoxesRoutine);
        status = Status.Active;
    }

    /// <summary>
    /// Loops until stopped by DesactivateAndDeselect or a later Display, refreshing positions once
    /// per frame.
    /// </summary>
    public virtual IEnumerator<YieldInstruction> UpdateBoxes()
    {
        while (true)
        {
            UpdateTypingBoxesDesiredPosition();
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Hides the boxes only; the context status is unchanged.
    /// </summary>
    public virtual void Hide()
    {
        for (int i = 0; i < typingBoxes.Length; i++)
        {
            typingBoxes[i].Hide();
        }
    }

    /// <summary>
    /// Passes false as the flag, whereas Complete passes true to every thing.
    /// </summary>
    public virtual void Hit(int playerIndex, int challengeIndex)
    {
        things[challengeIndexToThingIndexes[challengeIndex]].Hit(playerIndex, false);
    }

    public void Cancel()
    {
        if (IsDone())
        {
            return;
        }
        // The status is set first, so a second call returns at once.
        status = Status.Cancelled;
        DesactivateAndDeselect();
        for (int i = 0; i < challenges.Length; i++)
        {
            if (challengeStatuses[i] != TypingChallengeStatus.Completed)
            {
                typingBoxes[i].PlayCancelFeedbacks();
            }
        }
        CancelSpecific();
        displayDelayTimer.Stop(false);
    }

    public void Fail(int playerIndex, int failedChallengeIndex)
    {
        if (IsDone())
        {
            return;
        }
        status = Status.Completed;
        DesactivateAndDeselect();
        // The challenge that caused the failure gets the fail sound, then every uncompleted box
        // plays the fail scale-out.
        typingBoxes[failedChallengeIndex].PlayFailSourceFeedbacks();
        for (int i = 0; i < challenges.Length; i++)
        {
            if (challengeStatuses[i] != TypingChallengeStatus.Completed)
            {
                typingBoxes[i].PlayFailFeedbacks();
            }
        }
        for (int i = 0; i < things.Length; i++)
        {
            things[challengeIndexToThingIndexes[i]].OnContextFail();
        }
        FailSpecific(playerIndex, failedChallengeIndex);
    }

    /// <summary>
    /// Uncompleted boxes fade out with the cancel feedback rather than the fail one, and every
    /// mapped thing is hit with the true flag.
    /// </summary>
    public virtual void Complete(int playerIndex)
    {
        if (IsDone())
        {
            return;
        }
        status = Status.Completed;
        DesactivateAndDeselect();
        for (int i = 0; i < challenges.Length; i++)
        {
            if (challengeStatuses[i] != TypingChallengeStatus.Completed)
            {
                typingBoxes[i].PlayCancelFeedbacks();
            }
        }
        for (int i = 0; i < things.Length; i++)
        {
            things[challengeIndexToThingIndexes[i]].Hit(playerIndex, true);
        }
        CompleteSpecific(playerIndex);
    }

    public bool IsDone()
    {
        return status != Status.Active && status != Status.Inactive;
    }
}
