/*
 * Base for unlock condition assets, with display text, an optional sub-condition and a save scope
 * of none, run or profile.
 */
using UnityEngine;

public abstract class UnlockCondition : ScriptableObject
{
    public string displayName;
    public string description;
    public UnlockCondition subCondition;
    public SaveType saveType;

    public enum SaveType
    {
        None,
        Run,
        Profile
    }
}
