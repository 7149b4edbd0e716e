using UnityEngine;

/// <summary>
/// An effect a thing plays at a moment of its life: the sound, and the visual effect placed on an
/// attach point of the thing.
/// </summary>
[System.Serializable]
public struct ThingEffect
{
    public AudioAsset audioAsset;
    public Effect effect;
    public Thing.AttachPoint attachPoint;
    public bool isChild;
    public Vector3 offset;
}
