/*
 * Orbits this object around rotationCenter about the world up axis at speed degrees per second;
 * the static rotating flag is shared, so clearing it pauses every instance at once.
 */
using UnityEngine;

public class CFX_Demo_RotateCamera : MonoBehaviour
{
	public static bool rotating = true;

	public float speed = 30f;
	public Transform rotationCenter;

	void Update()
	{
		if (rotating)
		{
			transform.RotateAround(rotationCenter.position, Vector3.up, speed * Time.deltaTime);
		}
	}
}
