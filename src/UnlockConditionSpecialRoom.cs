/*
 * Unlock condition asset that names a single room graph.
 */
using UnityEngine;

[CreateAssetMenu]
public class UnlockConditionSpecialRoom : UnlockCondition
{
    public RoomNodeGraph room;
}
