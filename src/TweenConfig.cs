using DG.Tweening;
using UnityEngine;

/// <summary>
/// Settings of one tween, read by the config overloads of DOTweenModuleExtension.
/// </summary>
[System.Serializable]
public class TweenConfig
{
    public bool isEnabled = true;
    public float duration;
    public float delay;
    public Ease ease = Ease.Linear;
    public int loop = 1;
    public LoopType loopType;
    public bool isRelative;
    public bool isSpeedBased;
    public bool snapping;
}

[System.Serializable]
public class TweenConfigFloat : TweenConfig
{
    public float value;
}

[System.Serializable]
public class TweenConfigVector3 : TweenConfig
{
    public Vector3 value;
}

/// <summary>
/// With isHSV the colour is tweened in hue, saturation and value.
/// </summary>
[System.Serializable]
public class TweenConfigColor : TweenConfig
{
    public Color value;
    public bool isHSV;
}

/// <summary>
/// value is the shake strength on each axis.
/// </summary>
[System.Serializable]
public class TweenConfigShake : TweenConfig
{
    public Vector3 value;
    public int vibrato = 10;
    public float randomness = 90;
    public bool fadeOut = true;
}
