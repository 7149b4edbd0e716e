using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Outcome<T>
{
    public T element;
    public float weight;

    public Outcome(T element, float weight)
    {
        this.element = element;
        this.weight = weight;
    }

    //sort of hack as to not show the entry "element" in the inspector when the field state is empty
    public Outcome()
    {

    }
}

[System.Serializable]
public class WeightedRandom<T>
{
    protected List<Outcome<T>> outcomesList = new List<Outcome<T>>();

    protected float totalWeight;
    protected float[] cumulatedWeights;
    protected Outcome<T>[] outcomesArray;
    // Not serializable
    [System.NonSerialized]
    protected bool isInit;
    protected bool isPresetOutcomes = true;

    /// <summary>
    /// Custom init for switching randomizer modes in editor
    /// </summary>
    public void UseOutcomeConfig(WeightedRandomConfig<T> config)
    {
        // Sets the array directly and initializes it, so draws use the config's outcomes until
        // AddOutcome is called.
        outcomesArray = config.GetOutcomes();
        if (outcomesArray != null)
            Init();
    }

    /// <summary>
    /// For child class that perform real-time loading of random elements
    /// </summary>
    public virtual Outcome<T>[] GetPresetOutcomes()
    {
        Debug.LogError("A child class must override the GetOutcomes method... please fix it by creating a child class and overriding that method.");
        return null;
    }

    protected void UseDynamicOutcomes()
    {
        outcomesArray = outcomesList.ToArray();
        if (outcomesArray != null)
            Init();
    }

    protected void UsePresetOutcomes()
    {
        outcomesArray = GetPresetOutcomes();
        if (outcomesArray != null)
            Init();
    }

    public void AddOutcome(T element, float weight)
    {
        // After any outcome is added, draws use only the added list, and totals are rebuilt on the
        // next draw.
        isPresetOutcomes = false;
        outcomesList.Add(new Outcome<T>(element, weight));
        isInit = false;
    }

    protected void Init()
    {
        // Running totals: weights 1, 3 and 2 give 1, 4 and 6.
        cumulatedWeights = new float[outcomesArray.Length];
        float cumulatedWeight = 0;
        for (int i = 0; i < cumulatedWeights.Length; ++i)
        {
            Outcome<T> entry = outcomesArray[i];
            cumulatedWeight += entry.weight;
            cumulatedWeights[i] = cumulatedWeight;
        }

        totalWeight = cumulatedWeight;
        isInit = true;
    }

    public T GetRandomElement()
    {
        // isInit is not serialized, so after loading it is false and totals are rebuilt on the
        // first draw.
        if (!isInit)
        {
            if (isPresetOutcomes)
                UsePresetOutcomes();
            else
                UseDynamicOutcomes();

            if (outcomesArray == null)
                Debug.LogError("Something went wrong...");
        }

        // Range is from 0 to totalWeight.
        float rest = UnityEngine.Random.value * totalWeight;
        // Find the insert point using binary search.
        int i = Array.BinarySearch(cumulatedWeights, rest);
        // A miss returns the complement of the insertion point, and Abs(i) - 1 recovers it. With
        // totals 1, 4 and 6, a roll of 2.5 gives -2, so index 1. Random.value can be 1, and a roll
        // equal to totalWeight matches the last index exactly.
        if (i < 0)
            i = Mathf.Abs(i) - 1;
        return outcomesArray[i].element;
    }
}
