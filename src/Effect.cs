/*
 * Plays pooled visual and sound effects. The AnimateFrom methods are called on a template effect:
 * each gets an instance from the effects director, places it, and calls Animate. Animate starts a
 * timer for duration that fires doneCallback. When an onEndSubEffect is set, that callback plays
 * the sub-effect instead, and the sub-effect's end then runs this effect's Done. Done stops
 * timers, optionally detaches, and returns the instance to the director through Cache, after
 * doneDelay when one is set.
 */
using System;
using UnityEngine;

public class Effect : MonoBehaviour
{
	public enum Status
	{
		Cached,
		Active
	}

	protected Status status;

	[HideInInspector]
	public Transform mTransform;

	protected GameObject mGameObject;

	protected AudioSource audioSource;

	[SerializeField]
	protected float duration;

	[SerializeField]
	protected Effect onEndSubEffect;

	protected Thing relatedThing;

	[SerializeField]
	protected AudioAsset onStartSoundEffect;

	[SerializeField]
	protected bool doneIsDetach;

	[Header("Delay on caching - to let stuff to finish nicely")]
	[SerializeField]
	protected float doneDelay;

	[SerializeField]
	protected ParticleSystem[] delayedParticleSystems;

	protected Action doneCallback;

	protected GameTime.Timer timer = new GameTime.Timer();

	private void Awake()
	{
		mTransform = base.transform;
		mGameObject = base.gameObject;
		audioSource = GetComponent<AudioSource>();
	}

	private void Start()
	{
		if (onEndSubEffect != null)
		{
			onEndSubEffect.Hide();
		}
		if (audioSource && onStartSoundEffect)
		{
			audioSource.Play(onStartSoundEffect);
		}
	}

	/// <summary>
	/// This is called on the template, and the returned instance, not this, is the one that plays.
	/// </summary>
	public Effect AnimateFromPosition(Vector3 worldPosition)
	{
		Effect effectInstance = Game.instance.effectsDirector.GetEffectInstance(this);
		effectInstance.mTransform.position = worldPosition;
		effectInstance.Animate();
		return effectInstance;
	}

	public Effect AnimateFromAttachPoint(Thing thing, Thing.AttachPoint attachPoint, bool isChild, Vector3 offset)
	{
		Effect effectInstance = Game.instance.effectsDirector.GetEffectInstance(this);
		thing.PlaceToAttachPoint(effectInstance.mTransform, attachPoint, isChild, offset);
		effectInstance.Animate();
		if (isChild)
		{
			effectInstance.relatedThing = thing;
			// A child effect ends with its thing, because the thing's death calls Done.
			effectInstance.relatedThing.OnDeathEvent += effectInstance.Thing_OnDeathEvent;
		}
		return effectInstance;
	}

	private void Thing_OnDeathEvent()
	{
		Done();
	}

	public Effect AnimateFromTransform(Transform fromTransform, bool isChild, Vector3 offset)
	{
		Effect effectInstance = Game.instance.effectsDirector.GetEffectInstance(this);
		if (isChild)
		{
			effectInstance.mTransform.SetParent(fromTransform);
			effectInstance.mTransform.localPosition = offset;
		}
		else
		{
			effectInstance.mTransform.localPosition = fromTransform.TransformPoint(offset);
		}
		effectInstance.Animate();
		return effectInstance;
	}

	public void Done()
	{
		// This guard makes repeated Done calls do nothing once the instance is back in the cache.
		if (status != Status.Cached)
		{
			if (relatedThing != null)
			{
				relatedThing.OnDeathEvent -= Thing_OnDeathEvent;
			}
			StopTimers();
			if (doneIsDetach)
			{
				mTransform.SetParent(null);
			}
			// With a delay, the listed particle systems stop emitting but keep their live
			// particles, so those fade out before Cache runs.
			if (doneDelay > 0f)
			{
				for (int i = 0; i < delayedParticleSystems.Length; i++)
				{
					delayedParticleSystems[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
				}
				timer = Game.instance.time.DelayAction(doneDelay, Cache);
			}
			else
			{
				Cache();
			}
		}
	}

	protected void DoneSubEffect()
	{
		Hide();
	}

	protected void StopTimers()
	{
		timer.Stop(false);
		if (onEndSubEffect != null)
		{
			onEndSubEffect.StopTimers();
		}
	}

	protected void Cache()
	{
		if (status != Status.Cached)
		{
			status = Status.Cached;
			Game.instance.effectsDirector.CacheEffect(this);
		}
	}

	protected void Hide()
	{
		mGameObject.SetActive(value: false);
	}

	protected void Animate()
	{
		if (!mGameObject.activeSelf)
		{
			mGameObject.SetActive(value: true);
		}
		status = Status.Active;
		if (onEndSubEffect != null)
		{
			if (doneCallback == null)
			{
				// The sub-effect's end then finishes this effect; if a doneCallback is already
				// set, that callback is handed down instead.
				onEndSubEffect.doneCallback = Done;
			}
			else
			{
				onEndSubEffect.doneCallback = doneCallback;
			}
			doneCallback = onEndSubEffect.Animate;
		}
		else if (doneCallback == null)
		{
			doneCallback = Done;
		}
		// With a duration of zero or less no timer runs, so the effect lasts until Done is called
		// from outside.
		if (duration > 0f)
		{
			timer = Game.instance.time.DelayAction(duration, delegate
			{
				doneCallback();
			});
		}
	}
}
