/*
 * Stores named sets of typing challenges and hands out groups of them without repeats. Init splits
 * the challenge array into linked groups by each entry's linkedChallengeCount, and
 * typingChallengesStatus marks the entries already used. GetTypingChallenges looks for the first
 * group that can still supply enough unused, unfiltered challenges, scanning either in order or
 * from a random group and wrapping round. It then copies the group's leading static entries in
 * order and fills the rest. Init must run before any other call, and ResetIsUsedStatus clears all
 * marks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct TypingChallenge
{
    public string displayText;
    public string referenceText;
    public int linkedChallengeCount;
    public string definition;
    public int difficultyModifier;

    /// <summary>
    /// Stays 0 until ComputeDifficulty has run.
    /// </summary>
    int difficulty;

    public int GetDifficulty()
    {
        return difficulty;
    }

    /// <summary>
    /// Difficulty is the modifier plus the length plus the count of characters that are not spaces
    /// or ASCII letters, so those characters count twice. Example: reference "ab-1" with modifier 2
    /// gives length 4 and two special characters, for a difficulty of 8.
    /// </summary>
    public void ComputeDifficulty()
    {
        var contentLength = referenceText.Length;
        var specialCharCount = contentLength - System.Text.RegularExpressions.Regex.Matches(referenceText, @"[ A-Za-z]").Count;
        difficulty = difficultyModifier + contentLength + specialCharCount;
    }
}

[Serializable]
public struct TypingChallengeCollection
{
    public string name;
    public string[] compatibleLanguages;
    public string[] contextKeys;
    public TypingChallenge[] typingChallenges;

    int[][] linkedChallengeIndexes;
    bool[] typingChallengesStatus;
    bool isUsed;

    /// <summary>
    /// Sums the difficulty of every challenge in every group and divides by the number of groups
    /// with integer division, so it is a per-group average. Example: groups {4, 6} and {5} give 15
    /// / 2 = 7. With no groups the division throws.
    /// </summary>
    public int GetAverageDifficulty()
    {
        int difficultySum = 0;

        for (int i = 0; i < linkedChallengeIndexes.Length; i++)
        {
            for (int j = 0; j < linkedChallengeIndexes[i].Length; j++)
            {
                var index = linkedChallengeIndexes[i][j];
                difficultySum += typingChallenges[index].GetDifficulty();
            }
        }

        return difficultySum / linkedChallengeIndexes.Length;
    }

    /// <summary>
    /// Each group starts at i and takes the linkedChallengeCount entries after it, and the loop
    /// then skips past them, so counts on those entries are ignored. Example: counts [1, 0, 0, 2,
    /// 0, 0] give the groups {0,1}, {2} and {3,4,5}. A fresh status array marks every challenge as
    /// unused.
    /// </summary>
    public void Init()
    {
        typingChallengesStatus = new bool[typingChallenges.Length];

        List<int[]> groupedIndexes = new List<int[]>();
        for (int i = 0; i < typingChallenges.Length; i++)
        {
            var linkedChallengeCount = typingChallenges[i].linkedChallengeCount;
            var indexes = new int[linkedChallengeCount + 1];

            for (int j = 0; j < indexes.Length; j++)
            {
                indexes[j] = i + j;
            }

            groupedIndexes.Add(indexes);

            i += linkedChallengeCount;
        }
        linkedChallengeIndexes = groupedIndexes.ToArray();
    }

    public void ResetIsUsedStatus()
    {
        for (int i = 0; i < typingChallengesStatus.Length; i++)
        {
            typingChallengesStatus[i] = false;
        }

        isUsed = false;
    }

    /// <summary>
    /// Counts unused challenges that pass the text input filter across the whole collection,
    /// ignoring groups, and stops at challengeCount. On failure it sets isUsed, so
    /// GetTypingChallenges rejects this collection until ResetIsUsedStatus runs.
    /// </summary>
    public bool HasEnoughTcAvailable(int challengeCount, char[] filteredChars)
    {
        var tcCount = 0;
        for (int i = 0; i < typingChallenges.Length; i++)
        {
            if (typingChallengesStatus[i] == false && Game.instance.textInputDirector.IsChallengeFiltered(typingChallenges[i].referenceText, filteredChars) == false)
            {
                tcCount++;

                if (tcCount >= challengeCount)
                {
                    return true;
                }
            }
        }

        isUsed = true;

        return false;
    }

    /// <summary>
    /// The first staticTcCount entries (negative counts as zero) must all be unused, whether or not
    /// they are filtered, and they count toward the total; later entries count only if they are
    /// unused and unfiltered. Example: a group of 4 with static 1 and challengeCount 3 needs entry
    /// 0 unused plus two qualifying entries among 1 to 3.
    /// </summary>
    bool IsLinkedChallengesAvailable(int[] linkedChallenges, int staticTcCount, int challengeCount, char[] filteredChars)
    {
        if (staticTcCount < 0)
        {
            staticTcCount = 0;
        }

        for (int i = 0; i < staticTcCount; i++)
        {
            if (typingChallengesStatus[linkedChallenges[i]])
            {
                return false;
            }
        }

        int tcCount = staticTcCount;
        if (tcCount >= challengeCount)
        {
            return true;
        }

        for (int i = staticTcCount; i < linkedChallenges.Length; i++)
        {
            if (typingChallengesStatus[linkedChallenges[i]] == false && Game.instance.textInputDirector.IsChallengeFiltered(typingChallenges[linkedChallenges[i]].referenceText, filteredChars) == false)
            {
                tcCount++;

                if (tcCount >= challengeCount)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Resolves the group by its position in linkedChallengeIndexes.
    /// </summary>
    bool IsLinkedChallengesAvailable(int index, int mandatoryNonRandomTcCount, int challengeCount, char[] filteredChars)
    {
        return IsLinkedChallengesAvailable(linkedChallengeIndexes[index], mandatoryNonRandomTcCount, challengeCount, filteredChars);
    }

    public bool GetTypingChallenges(TypingContextModel model, ref TypingChallenge[] selectedChallenges, int challengeCount, int staticTcCount, char[] filteredChars)
    {
        // Set by a failed HasEnoughTcAvailable and cleared only by ResetIsUsedStatus.
        if (isUsed)
        {
            return false;
        }

        int startIndex = -1;

        if (model.areChallengesOrdered)
        {
            for (int i = 0; i < linkedChallengeIndexes.Length; i++)
            {
                if (IsLinkedChallengesAvailable(i, staticTcCount, challengeCount, filteredChars))
                {
                    startIndex = i;
                    break;
                }
            }
        }
        else
        {
            // on commence au hasard, si on a rien, on reprend au début du tableau
            var start = UnityEngine.Random.Range(0, linkedChallengeIndexes.Length);
            // On a hit, start becomes -1 so the wrap-around loop below is skipped; otherwise that
            // loop scans the groups before the random start. Example: with 5 groups and start 3,
            // groups 3 and 4 are checked, then 0, 1 and 2.
            for (int i = start; i < linkedChallengeIndexes.Length; i++)
            {
                if (IsLinkedChallengesAvailable(i, staticTcCount, challengeCount, filteredChars))
                {
                    start = -1;
                    startIndex = i;
                    break;
                }
            }

            for (int i = 0; i < start; i++)
            {
                if (IsLinkedChallengesAvailable(i, staticTcCount, challengeCount, filteredChars))
                {
                    startIndex = i;
                    break;
                }
            }
        }

        if (startIndex == -1)
        {
            Debug.LogError("No group of linked TCs found... please check your TCC's Data.");
            return false;
        }

        // Copied so that shuffling cannot reorder the stored group.
        var chosenIndexes = new int[linkedChallengeIndexes[startIndex].Length];

        for (int i = 0; i < chosenIndexes.Length; i++)
        {
            chosenIndexes[i] = linkedChallengeIndexes[startIndex][i];
        }

        // At most challengeCount challenges are returned, even from a larger group.
        var challengesToDisplayCount = (chosenIndexes.Length > challengeCount ? challengeCount : chosenIndexes.Length);

        selectedChallenges = new TypingChallenge[challengesToDisplayCount];

        int j = 0;

        // Static entries are taken in stored order and marked used without a filter check.
        if (staticTcCount > 0)
        {
            j = staticTcCount;

            for (int i = 0; i < j; i++)
            {
                selectedChallenges[i] = typingChallenges[chosenIndexes[i]];
                typingChallengesStatus[chosenIndexes[i]] = true;
            }
        }


        // Only the copied index list is shuffled, and j, the number of static entries already
        // placed, is passed along with it.
        if (chosenIndexes.Length > 1 && model.areLinkedChallengesOrdered == false)
        {
            ArrayExtensions.Shuffle(chosenIndexes, j);
        }

        // Fills the remaining slots from the rest of the group, taking only unused, unfiltered
        // entries and marking each one as used.
        for (int i = j; i < chosenIndexes.Length && j < selectedChallenges.Length; i++)
        {
            int index = chosenIndexes[i];

            if (typingChallengesStatus[index] == false && Game.instance.textInputDirector.IsChallengeFiltered(typingChallenges[index].referenceText, filteredChars) == false)
            {
                selectedChallenges[j] = typingChallenges[index];
                typingChallengesStatus[index] = true;

                j++;

                if (j >= selectedChallenges.Length)
                {
                    break;
                }
            }
        }

        // Contexts that use linked challenges at once, and instruction contexts, mark the whole
        // group as used, including entries that were not returned.
        if (model.areLinkedChallengesUsedAtOnce || model.GetType() == typeof(TypingContextModelInstruction))
        {
            for (int i = 0; i < chosenIndexes.Length; i++)
            {
                typingChallengesStatus[chosenIndexes[i]] = true;
            }
        }

        // On success selectedChallenges has been replaced through the ref parameter.
        return true;
    }
}
