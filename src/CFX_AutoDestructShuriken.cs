/*
 * Removes a particle effect's GameObject once its particles are done, by destroying it or, with
 * OnlyDeactivate set, by deactivating it so it can be reused.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;

	void OnEnable()
	{
		StartCoroutine("CheckIfAlive");
	}

	IEnumerator CheckIfAlive()
	{
		ParticleSystem ps = GetComponent<ParticleSystem>();
		while (ps != null)
		{
			yield return new WaitForSeconds(0.5f);
			// Polled every half second; IsAlive(true) also counts child systems, so the object
			// stays until all of them are done.
			if (!ps.IsAlive(true))
			{
				if (OnlyDeactivate)
				{
					this.gameObject.SetActive(false);
					break;
				}
				else
				{
					GameObject.Destroy(this.gameObject);
					break;
				}
			}
		}
	}
}
