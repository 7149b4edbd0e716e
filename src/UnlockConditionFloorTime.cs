/*
 * Unlock condition asset that names a floor node and a time value.
 */
using UnityEngine;

[CreateAssetMenu]
public class UnlockConditionFloorTime : UnlockCondition
{
    public WorldNode floor;
    public float time;
}
