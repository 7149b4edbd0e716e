/*
 * Stops a looping particle effect and its children effectDuration seconds after each enable, and
 * at that moment turns off any CFX_Demo_Translate on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
	public float effectDuration = 2.5f;
	float startTime;

	void OnEnable()
	{
		// Holds the seconds left; the stop fires once, when this value crosses zero, and a
		// duration of zero or less never triggers it.
		startTime = effectDuration;
	}

	void Update()
	{
		if (startTime > 0)
		{
			startTime -= Time.deltaTime;

			if (startTime <= 0)
			{
				GetComponent<ParticleSystem>().Stop(true);

				// Automatically disable translation feature (if exists)
				CFX_Demo_Translate transl = gameObject.GetComponent<CFX_Demo_Translate>();
				if (transl != null)
					transl.enabled = false;
			}
		}
	}
}
