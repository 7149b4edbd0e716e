/// <summary>
/// How a typed char matches a challenge char.
/// </summary>
public enum CharCompareResult
{
    Correct,
    Wrong,
    Skip
}
