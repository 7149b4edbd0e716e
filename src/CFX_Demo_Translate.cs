/*
 * Gives the object a random local rotation on start, then moves it along its local axis at speed
 * units per second.
 */
using UnityEngine;

public class CFX_Demo_Translate : MonoBehaviour
{
	public float speed = 30f;
	public Vector3 rotation = Vector3.forward;
	public Vector3 axis = Vector3.forward;
	public bool gravity = false;
	Vector3 dir;

	void Start()
	{
		// Set rotation
		dir = new Vector3(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f));
		// Scales each random angle by rotation, so with the default forward vector only the z
		// angle is random.
		dir.Scale(rotation);
		transform.localEulerAngles = dir;
	}

	void Update()
	{
		transform.Translate(axis * speed * Time.deltaTime, Space.Self);
	}
}
