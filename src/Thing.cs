/*
 * Base for pooled game objects driven by a model. SetModel must come first, because StartThing and
 * every later step read thingModel. StartThing, either at once or after a game-time delay, builds
 * health, starts the behavior node graph, prepares the inherent typing context, shows the object
 * and calls the subclass start hook. Hit lowers health and may call Kill. Kill marks the state
 * Dead, cancels the typing context and runs KillSpecific. It then schedules OnDeath after the
 * model's delay, which raises OnDeathEvent, notifies the room node and returns the object to the
 * things director's cache.
 */
using UnityEngine;
using System;

public abstract class Thing : MonoBehaviour
{
	// Model
	protected CreateThingRoomNode node;
	protected Thing[] inherentTypingContextThings;
	protected TypingContext inherentTypingContext;

	// References
	protected GameObject mGameObject;
	[HideInInspector] public Transform mTransform;
	
	// Local state
	[HideInInspector] public Vector3 position;
	[HideInInspector] public Stat health;
	protected ThingModel thingModel;
	public HitData lastHit;
	protected ThingNodeGraph.ThingRuntimeData behaviorRtData;
	protected Coroutine faceTargetCoroutine;
	/// <summary>
	/// The state goes Inactive in StartThing and Hide, Active in Show, and Dead in Kill.
	/// </summary>
	protected State state = State.Cached;
	protected AudioSource audioSource;
	protected bool isInvincible;
	protected bool isPaused;

	// Events
	public delegate void OnKillDelegate(Thing thing);
	public event OnKillDelegate OnKillEvent;
	public delegate void OnDeathDelegate();
	public event OnDeathDelegate OnDeathEvent;
	
	// Timers
	protected GameTime.Timer onDeathTimer = new GameTime.Timer();
	protected GameTime.Timer inherehentContextDisplayVisibilityTimer = new GameTime.Timer();

	// Datastructures
	public struct HitData
	{
		public Vector3 origin;
		public float intensity;
	}

	public enum State { Cached, Inactive, Active, Dead }
	
	public enum AttachPoint { None, Random, Head, Torso, Feet, LeftHand, RightHand, Other1, Other2, Other3, Other4, Other5 }



	protected void Awake()
    {
		// Get local references
		this.mTransform = transform;
		this.mGameObject = gameObject;
		this.audioSource = GetComponent<AudioSource>();
    }

    protected void Start()
    {

	}

	/// <summary>
	/// Stops subclass movement and flags the graph so Update skips UpdateGraph until
	/// ResumeBehavior.
	/// </summary>
	public void PauseBehavior()
	{
		Stop();
		this.isPaused = true;
        if (behaviorRtData != null)
        {
			behaviorRtData.isStopped = true;
        }
	}

	public void ResumeBehavior()
	{
		// Resume only acts after PauseBehavior. behaviorRtData exists only when the model has a
		// node graph; without one, only the paused flag is cleared.
		if (behaviorRtData?.isStopped == false)
		{
			return;
		}
		this.isPaused = false;
		if (behaviorRtData != null)
		{
			behaviorRtData.isStopped = false;
		}
		// Restarts the node that was current when paused, from the node it was reached from.
		if (thingModel.nodeGraph != null)
		{
			thingModel.nodeGraph.RunNode(behaviorRtData.currentBehaviorNode, behaviorRtData, behaviorRtData.fromNode);
		}
	}

	public virtual ThingModel GetModel()
    {
        return this.thingModel;
    }

    public void SetModel(ThingModel model)
    {
        this.thingModel = model;
        this.SetModelSpecific();
    }

	public void SetPositionAndRotation(Vector3 worldPos, Quaternion rotation)
	{
		this.mTransform.SetPositionAndRotation(worldPos, rotation);
	}

	/// <summary>
	/// The state goes Inactive at once, while setup and the Active state wait for the delay; a
	/// delay of zero or less starts in this same call.
	/// </summary>
	public void StartThing(float delay = 0f, CreateThingRoomNode node = null)
	{
		this.state = State.Inactive;

		// Delay?
		if (delay <= 0f)
        {
			this.StartThingDelayed(node);
        }
        else
        {
			Game.instance.time.DelayAction(delay, () =>
			{
				this.StartThingDelayed(node);
			});
        }
	}

	private void StartThingDelayed(CreateThingRoomNode node = null)
    {
        this.node = node;

        // Values
        this.health = new Stat(this.thingModel.baseHealth, false);

        // Behavior graph
        if (thingModel.nodeGraph != null)
        {
			behaviorRtData = new ThingNodeGraph.ThingRuntimeData(this);
			thingModel.nodeGraph.Run(behaviorRtData);
        }

		// Typing challenge
		this.PrepareInherentTypingContext();

        // Show
        this.Show();

        // Specific start
        this.StartThingSpecific();

        // Runs one Update right away so position and the graph are current before the next frame.
        this.Update();
    }

    public State GetState()
	{
		return this.state;
	}

	public void Hide()
	{
		this.state = State.Inactive;
		if (this.mGameObject.activeSelf)
		{
			this.mGameObject.SetActive(false);
		}
	}

    protected void Show()
	{
		this.state = State.Active;
		if (!this.mGameObject.activeSelf)
		{
			this.mGameObject.SetActive(true);
		}

		// VFX and others
		this.PlayEffect(this.thingModel.onAppearEffect);
	}



	// State based methods : can be overriden to add more specific functions or states
	public abstract void SetModelSpecific();

	/// <summary>
	/// Refreshes the public position copy, which FacePlayers and projectile attack timing read. It
	/// then steps the graph; behaviorRtData exists whenever the model has a graph, because
	/// StartThingDelayed created it.
	/// </summary>
	protected void Update()
	{
		this.position.x = this.mTransform.position.x;
		this.position.y = this.mTransform.position.y;
		this.position.z = this.mTransform.position.z;


        // Behavior graph
        if (thingModel.nodeGraph != null && !behaviorRtData.isStopped)
        {
			thingModel.nodeGraph.UpdateGraph(behaviorRtData);
        }
	}

    /// <summary>
    /// Runs from the timer that Kill sets up. Destroy stops that timer, so a destroyed thing never
    /// reaches the cache.
    /// </summary>
    protected void OnDeath()
    {
		// Deal with timers
		onDeathTimer.Stop();

        // Event
        OnDeathEvent?.Invoke();

		// Room callback
		if (this.node != null)
        {
			node.RunOnDeathPort(Game.instance.roomDirector.GetCurrentRoomBehaviorRtData());
        }

		// Cache it
		Game.instance.thingsDirector.CacheThing(this);
    }



    // Typing contexts
    public void PrepareInherentTypingContext()
	{
		// An empty context name means the thing has no typing challenge.
		if (this.thingModel.inherentTypingContextName == "")
		{
			return;
		}

		inherentTypingContextThings = new Thing[] { this };

		// The things array is passed by reference, so the director can replace it.
		this.inherentTypingContext = Game.instance.typingChallengesDirector.GetContext(this.thingModel.inherentTypingContextName, ref this.inherentTypingContextThings);
		if (this.inherentTypingContext == null)
		{
			return;
		}

		// Display if on screen
		this.inherehentContextDisplayVisibilityTimer = Game.instance.time.DelayAction(0.5f, () =>
		{
			// Checked every 0.5 s in a looping timer. The context is displayed once a player sees
			// the thing, and the timer then stops itself.
			if (Game.instance.playerDirector.IsThingInPlayersLineOfSight(this))
			{
				this.inherentTypingContext.Display();
				this.inherehentContextDisplayVisibilityTimer.Stop();
			}
		}).SetLoops(-1);
	}

	/// <summary>
	/// Cancels the current context and its visibility polling before building a fresh one, so only
	/// one display timer remains.
	/// </summary>
	public void RefreshInherentTypingContext()
	{
		this.inherentTypingContext?.Cancel();
		this.inherehentContextDisplayVisibilityTimer.Stop();
		this.PrepareInherentTypingContext();
	}




	// Interactions
	public void Kill(bool skipEffect = false)
	{
		// Death and caching wait for the model's onDeathDelay. OnKillEvent fires at once at the
		// end, after KillSpecific.
		this.state = State.Dead;

		// Deal with timers
		if (faceTargetCoroutine != null)
        {
			StopCoroutine(faceTargetCoroutine);
		}
		if (this.inherentTypingContext != null)
        {
			this.inherentTypingContext.Cancel();
		}
		this.inherehentContextDisplayVisibilityTimer.Stop();

		// Special effect (VFX, SFX, dialogue...)
		if (!skipEffect)
        {
			PlayEffect(thingModel.onKillEffect);
		}

		// Custom handling
		this.KillSpecific();

		// Death and cache the NPC
		onDeathTimer = Game.instance.time.DelayAction(thingModel.onDeathDelay, () => { OnDeath(); });

		// Event
		OnKillEvent?.Invoke(this);
	}

	public abstract void Stop();

	public void Destroy()
	{
		// Deal with timers
		this.onDeathTimer.Stop();

		// Destroy itself
		Game.instance.thingsDirector.DestroyThing(this);
	}

	/// <summary>
	/// The damage comes from the hitting player. An invincible thing never dies here. A killing hit
	/// without a completed context leaves 0.01 health instead, so a later complete hit is needed;
	/// for example, 5 health and 8 damage leave 0.01.
	/// </summary>
	public void Hit(int playerIndex, bool isContextComplete)
	{
		var player = Game.instance.playerDirector.GetPlayer(playerIndex);
		var died = health.DecreaseCurrentValue(player.GetHitDamage(isContextComplete), false);
		if (this.isInvincible)
		{
			died = false;
		}
		if (died)
		{
			if (!isContextComplete)
			{
				// Default to hard hit, must hit again to kill
				this.health.SetCurrentValue(0.01f, true);
			}
			else
			{
				this.Kill();
			}
		}

		// Set data
		// - Determine origin
		Vector3 originPos = Game.instance.playerDirector.GetCameraPosition();
		// - Determine intensity
		float intensity = 1f;
		// - Set data
		lastHit.origin = originPos;
		// The origin is always the camera position and the intensity is fixed at 1. HitSpecific
		// runs after any Kill above, so subclasses see the hit even on a killing blow.
		lastHit.intensity = intensity;

		// Effects
		PlayEffect(thingModel.onHitEffect);

		// Callbacks
		HitSpecific(isContextComplete);
	}

	protected abstract void KillSpecific();
	protected abstract void HitSpecific(bool isContextComplete);

	protected abstract void StartThingSpecific();

	


	// Stepping
	public abstract void Move(Vector3 target, Action<bool> onDoneCallback);



	// Rotation
	public void FacePlayers(Action onDoneCallback = null)
    {
		this.FaceTarget(() => { return Game.instance.playerDirector.GetEngagementLineTargetPositionFromPos(this.position); }, onDoneCallback);
    }

	public void FaceTarget(Func<Vector3> getTargetDelegate, Action onDoneCallback)
	{
		// Only one facing coroutine runs at a time. A new request replaces the old one, whose
		// callback then never runs.
		if (faceTargetCoroutine != null)
        {
			StopCoroutine(faceTargetCoroutine);
        }

		faceTargetCoroutine = StartCoroutine(FaceTargetCoroutine(getTargetDelegate, onDoneCallback));
	}

	/// <summary>
	/// The target is evaluated every frame, so a moving target is tracked. The loop ends once a
	/// frame's turn is at most 1 degree, and then the callback runs.
	/// </summary>
	private System.Collections.IEnumerator FaceTargetCoroutine(Func<Vector3> getTargetDelegate, Action onDoneCallback)
	{
		while (true)
		{
			// Adjust this frame rotation
			var targetPos = getTargetDelegate.Invoke();
			var newRotation = MathHelper.RotateTowardTopDown(this.position, targetPos, this.mTransform.forward, 170f);
			var angleDiff = Quaternion.Angle(this.mTransform.rotation, newRotation);

			// Set new rotation
			this.mTransform.rotation = newRotation;

			// Success
			if (angleDiff <= 1f)
			{
				break;
			}

			yield return null;
		}

		onDoneCallback?.Invoke();
	}

	public abstract void OnContextFail();

	/// <summary>
	/// Any point other than None resolves to the root here; subclasses can override this to return
	/// specific points.
	/// </summary>
	public virtual Transform GetAttachPoint(AttachPoint attachPoint)
	{
		// None
		if (attachPoint == AttachPoint.None)
		{
			return null;
		}

		// Root
		return this.mTransform;
	}

	/// <summary>
	/// As a child, other is parented to the point, or to the root for None, and the offset becomes
	/// its local position. Otherwise, the offset is turned into a world position through the
	/// point's transform, or through the root's when there is no point.
	/// </summary>
	public void PlaceToAttachPoint(Transform other, AttachPoint attachPoint, bool isChild, Vector3 offset)
	{
		// Determine target
		var target = this.GetAttachPoint(attachPoint);

		// Parent
		if (isChild)
		{
			if (target == null)
			{
				target = this.mTransform;
			}
			other.SetParent(target);
			other.localPosition = offset;
		}

		// Position
		else
		{
			if (target == null)
			{
				other.position = this.mTransform.TransformPoint(offset);
			}
			else
			{
				other.position = target.TransformPoint(offset);
			}
		}
	}

	protected Effect PlayEffect(ThingEffect effect)
    {
		// The audio asset plays even when there is no visual effect, in which case null is
		// returned.
		this.audioSource.Play(effect.audioAsset);
		if (effect.effect == null)
        {
			return null;
        }
        return effect.effect.AnimateFromAttachPoint(this, effect.attachPoint, effect.isChild, effect.offset);
    }

	protected abstract void DestroyMaterials();
	protected void OnDestroy()
    {
		this.DestroyMaterials();
    }
}
