/*
 * Walks a graph of floors. Reset forgets the current floor. Each NextFloor call moves to the first
 * floor or along the chosen branch, then generates that floor's map.
 */
using UnityEngine;
using XNode;

[CreateAssetMenu]
public class WorldGraph : NodeGraph
{
    [SerializeField] protected WorldNode firstFloorNode;

    protected WorldNode currentFloor;

    public void Reset()
    {
        currentFloor = null;
    }

    public void NextFloor(int branchingIndex = 0)
    {
        if(currentFloor == null)
        {
            currentFloor = firstFloorNode;
        }
        else
        {
            currentFloor = currentFloor.GetNextFloor(branchingIndex);
        }

        // A missing floor stops here without generating a map.
        if(currentFloor == null)
        {
            Debug.Log("Bug or Game over");
            return;
        }

        Game.instance.mapDirector.GenerateMap(currentFloor);
    }
}
