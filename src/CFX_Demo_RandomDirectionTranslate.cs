/*
 * Moves the object every frame along a direction picked at random on start, optionally adding a
 * gravity drift.
 */
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour
{
	public float speed = 30f;
	public Vector3 baseDir = Vector3.zero;
	public Vector3 axis = Vector3.forward;
	public bool gravity = false;
	Vector3 dir;

	void Start()
	{
		dir = new Vector3(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f)).normalized;
		// The axis vector masks or scales each component of the normalized vector, and baseDir is
		// then added; with the default axis only z survives.
		dir.Scale(axis);
		dir += baseDir;
	}

	void Update()
	{
		transform.Translate(dir * speed * Time.deltaTime);

		if (gravity)
			transform.Translate(Physics.gravity * Time.deltaTime);
	}
}
