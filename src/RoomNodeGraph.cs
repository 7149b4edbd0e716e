/*
 * Behavior graph asset for a room, tagged with its room type and prefab.
 */
using UnityEngine;
using XNode;

[CreateAssetMenu]
public class RoomNodeGraph : BehaviorNodeGraph
{
    public RoomType roomType;
    public Transform roomPrefab;
}
