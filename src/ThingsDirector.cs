/*
 * Creates and destroys Thing instances and broadcasts stop and destroy to them through events.
 * GetThingInstance subscribes each new instance to both events and to kill counting, and
 * DestroyThing removes those subscriptions before destroying it. StopAllThings and
 * DestroyAllThings therefore reach every instance created here and not yet destroyed through
 * DestroyThing.
 */
using UnityEngine;

public class ThingsDirector : MonoBehaviour
{
	[SerializeField] protected AttackModel fallbackAttackModel;
	protected int thingCount = 0;
	
	public delegate void OnDestroyAllDelegate();
	public event OnDestroyAllDelegate OnDestroyAllEvent;

	public delegate void OnStopAllDelegate();
	public event OnStopAllDelegate OnStopAllEvent;

	public Thing GetThingInstance(ThingModel thingModel)
	{
		Thing thingInstance = Instantiate(thingModel.prefab);
		// The running count makes names unique; the fourth instance created gets 3 appended to its
		// name.
		thingInstance.name += thingCount;
		thingCount++;
		OnStopAllEvent += thingInstance.PauseBehavior;
		OnDestroyAllEvent += thingInstance.Destroy;
		thingInstance.OnKillEvent += Game.instance.statsDirector.OnThingKill;
		thingInstance.SetModel(thingModel);
		thingInstance.Hide();
		return thingInstance;
	}

	public void DestroyThing(Thing thing)
	{
		if (thing == null) { return; }
		OnStopAllEvent -= thing.PauseBehavior;
		OnDestroyAllEvent -= thing.Destroy;
		thing.OnKillEvent -= Game.instance.statsDirector.OnThingKill;
		Destroy(thing.gameObject);
	}

	public void CacheThing(Thing thing)
	{
		// Caching goes through DestroyThing, so the thing is unsubscribed and destroyed.
		DestroyThing(thing);
	}

	public AttackModel GetFallbackAttackModel()
	{
		return fallbackAttackModel;
	}
	
	public void StopAllThings()
	{
		OnStopAllEvent?.Invoke();
	}
	public void DestroyAllThings()
	{
		OnDestroyAllEvent?.Invoke();
	}


}
