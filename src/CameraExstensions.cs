/*
 * Reports whether a world point projects in front of the camera and inside its viewport.
 */
using UnityEngine;

public static class CameraExstensions
{

    public static bool IsWithinCameraFieldOfView(this Camera camera, Vector3 point)
    {
        point = camera.WorldToViewportPoint(point);
        if (point.z <= 0)
            return false;

        // Edges at exactly 1 count as outside.
        if (point.x < 0 || point.x >= 1)
            return false;

        if (point.y < 0 || point.y >= 1)
            return false;

        return true;
    }
}
