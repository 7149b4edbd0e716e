/*
 * Models one engagement line as three slots, index 0 starting at the attack point, with a parallel
 * flag array that marks which slots are occupied.
 */
using UnityEngine;

[System.Serializable]
public struct EngagementLine
{
    public Vector3 targetPosition;
    public Vector3[] positions;
    public bool[] occupationStatus;

    public EngagementLine(Vector3 attackPointPos)
    {
        targetPosition = attackPointPos;
        positions = new Vector3[3];
        occupationStatus = new bool[3];
        positions[0] = attackPointPos;
    }

    /// <summary>
    /// Scans the slots in order, so a free slot 0 wins; index is left untouched when all three are
    /// taken.
    /// </summary>
    public bool GetFirstFreePositionIndex(ref int index)
    {
        for (int i = 0; i < 3; i++)
        {
            if (occupationStatus[i] == false)
            {
                index = i;
                return true;
            }
        }

        return false;
    }
}
