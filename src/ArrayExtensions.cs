using UnityEngine;
using System;

public static class ArrayExtensions
{
    /// <summary>
    /// Return a random index for a valid element in this array for a given condition.
    /// If none are valid, returns a negative number.
    /// </summary>
    public static int GetRandomIndex<T>(this T[] array, Func<T, bool> test)
    {

        int randomIndex = UnityEngine.Random.Range(0, array.Length);
        int result = -1;
        //Check if we can spawn from this index until the end of the array
        for (int i = randomIndex; i < array.Length; i++)
        {
            if (test(array[i]))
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
                if (test(array[i]))
                {
                    result = i;
                    break;
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// A Fisher-Yates shuffle of the elements from startingIndex onward. A startingIndex past the
    /// end does nothing.
    /// </summary>
    public static void Shuffle<T>(this T[] array, int startingIndex = 0)
    {
        if (array == null)
        {
            Debug.LogWarning("You can't shuffle a non initialized array!");
            return;
        }
        for (int i = startingIndex; i < array.Length; i++)
        {
            T temp = array[i];
            int randomIndex = UnityEngine.Random.Range(i, array.Length);
            array[i] = array[randomIndex];
            array[randomIndex] = temp;
        }
    }
}
