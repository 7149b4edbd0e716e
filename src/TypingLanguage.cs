/// <summary>
/// A language read from a mod's TypingLanguages folder with JsonUtility. The has*Rule flags tell
/// whether the language allows the text input's skip and case flags.
/// </summary>
[System.Serializable]
public class TypingLanguage
{
    public string id;
    public bool hasSkipSpacingRule;
    public bool hasSkipSymbolsRule;
    public bool hasSkipPunctuationRule;
    public bool hasSkipNumbersRule;
    public bool hasCaseReplacementRule;
    public TypingLanguageRule[] rules;
}

/// <summary>
/// Only forced rules are applied by the text input.
/// </summary>
[System.Serializable]
public class TypingLanguageRule
{
    public bool isForced;
    public CharReplacement[] replacements;
}

/// <summary>
/// rc is the char typed in place of each target char of tcs.
/// </summary>
[System.Serializable]
public class CharReplacement
{
    public string rc;
    public string tcs;
}
