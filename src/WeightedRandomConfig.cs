/*
 * Holds a weighted list as an asset. On enable, it loads the outcomes from GetOutcomes, which
 * subclasses override, into its own WeightedRandom, and GetRandomElement draws from that
 * randomizer; if GetOutcomes returns null, no weights are built.
 */
using UnityEngine;

[System.Serializable]
public class WeightedRandomConfig<T> : ScriptableObject
{
    WeightedRandom<T> randomizer = new WeightedRandom<T>();

    public virtual Outcome<T>[] GetOutcomes()
    {
        Debug.LogError("A child class must override the GetOutcomes method... please fix it.");
        return null;
    }

    private void OnEnable()
    {
        randomizer.UseOutcomeConfig(this);
    }

    public T GetRandomElement()
    {
        return randomizer.GetRandomElement();
    }
}
