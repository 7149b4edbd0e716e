using UnityEngine;
using System.Collections.Generic;
using System;

public static class ListExtensions
{
    /// <summary>
    /// Return a random index for a valid element in this array for a given condition.
    /// If none are valid, returns a negative number.
    /// </summary>
    public static int GetRandomIndex<T>(this List<T> list, Func<T, bool> test)
    {

        int randomIndex = UnityEngine.Random.Range(0, list.Count);
        int result = -1;
        //Check if we can spawn from this index until the end of the array
        for (int i = randomIndex; i < list.Count; i++)
        {
            if (test(list[i]))
            {
                result = i;
                break;
            }
        }

        //The previous test did not succeed, so we check from the beginning until the first index. Here, the result is forced to exit this method, unless, it will restart from the beginning.
        if (result < 0)
        {
            for (int i = 0; i < randomIndex; i++)
            {
                if (test(list[i]))
                {
                    result = i;
                    break;
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// A Fisher-Yates shuffle of the elements from startingIndex onward; the earlier ones are left
    /// in place. Range(i, Count) excludes Count, so i may swap with itself.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, int startingIndex = 0)
    {
        if (list == null)
        {
            Debug.LogWarning("You can't shuffle a non initialized list!");
            return;
        }
        for (int i = startingIndex; i < list.Count; i++)
        {
            T temp = list[i];
            int randomIndex = UnityEngine.Random.Range(i, list.Count);
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }
}
