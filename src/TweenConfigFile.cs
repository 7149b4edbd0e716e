using UnityEngine;

/// <summary>
/// Assets holding one tween config, so that several prefabs share it.
/// </summary>
[CreateAssetMenu]
public class TweenConfigFileFloat : ScriptableObject
{
    public TweenConfigFloat config;
}

[CreateAssetMenu]
public class TweenConfigFileVector3 : ScriptableObject
{
    public TweenConfigVector3 config;
}

[CreateAssetMenu]
public class TweenConfigFileColor : ScriptableObject
{
    public TweenConfigColor config;
}

[CreateAssetMenu]
public class TweenConfigFileShake : ScriptableObject
{
    public TweenConfigShake config;
}
