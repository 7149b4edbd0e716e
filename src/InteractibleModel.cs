/*
 * Adds an interactible type and idle, interacting and used effects to the shared thing data.
 */
using UnityEngine;

[CreateAssetMenu]
public class InteractibleModel : ThingModel
{
    [Header("Interactible related parameters")]
    public Interactible.Type type;

    public ThingEffect onIdleEffect;
    public ThingEffect onInteractingEffect;
    public ThingEffect onUsedEffect;
}
