/*
 * Base data for placed things: the prefab, height, base health, typing box offset, node graph,
 * delay on death, inherent typing context name, and appear, hit and kill effects.
 */
using UnityEngine;

public abstract class ThingModel : ScriptableObject
{
    public Thing prefab;
    public float height;
    public float baseHealth;
    public float typingBoxOffsetY;
    public ThingNodeGraph nodeGraph;
    public float onDeathDelay;

    [Header("Typing Challenge")]
    public string inherentTypingContextName;

    [Header("Effects")]
    public ThingEffect onAppearEffect;
    public ThingEffect onHitEffect;
    public ThingEffect onKillEffect;
}
