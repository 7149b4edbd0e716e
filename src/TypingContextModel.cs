/// <summary>
/// Plain data for a typing context: ordering and reuse rules for its challenges, the collections it
/// draws from, failure thresholds and a minimum challenge count.
/// </summary>
public class TypingContextModel
{
    public string name;
    public string type;
    public string description;
    public bool alwaysShowDescription;
    public bool areChallengesOrdered;
    public bool areLinkedChallengesOrdered;
    public string[] relatedCollections;
    public int errorCountToFail;
    public int speedToFail;
    public int minChallengeCount;
    public bool areLinkedChallengesUsedAtOnce;
}

/// <summary>
/// Adds box counts and wrong-answer handling; challenge groups handed to this type are always used
/// up whole.
/// </summary>
public class TypingContextModelInstruction : TypingContextModel
{
    public int instructionBoxCount;
    public int validBoxCount;
    public bool contextFailOnCompletingInvalid;
    public bool killThingsAttachedToWrongAnswers;
}
