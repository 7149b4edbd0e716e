/*
 * Unlock condition asset that names a biome and a completion count.
 */
using UnityEngine;

[CreateAssetMenu]
public class UnlockConditionBiomeCompletionCount : UnlockCondition
{
    public BiomeModel biome;
    public int count;
}
