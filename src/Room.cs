using UnityEngine;

/// <summary>
/// Sits on a room prefab and marks the children that are points, not room elements.
/// </summary>
public class Room : MonoBehaviour
{
    public Transform[] roomPoints;
    public Transform cameraStartPoint;
    public Transform[] cameraPoints;
}
