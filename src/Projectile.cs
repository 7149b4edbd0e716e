/*
 * A thing that, once cast, flies at constant speed to a target and then ends itself. A SetTarget
 * method picks the target first: a fixed position, a transform followed every frame, or a player's
 * camera position read once. Cast does nothing without a target. Cast arms a player damage
 * callback, starts the movement and optional spin coroutines, and schedules the typing context's
 * cast sign. On arrival, MoveCoroutine deals the damage, plays the arrival effect, raises
 * OnArrivedEvent and kills the projectile. KillSpecific then tells arrival apart from being shot
 * down, which releases a rigidbody with random impulses.
 */
using UnityEngine;
using System;

public class Projectile : Thing
{
    // Structures
    public enum MoveType { Straight, Lob }
    public enum TargetType { None, Position, Transform, Player }



    // Internal state
    protected TargetType targetType = TargetType.None;
    protected Transform targetTransform;
    protected Vector3 targetPos;
    protected int targetPlayerIndex;
    protected ProjectileModel model;
    protected Action onArrivedCallback;
    protected Coroutine moveCoroutine;
    protected Coroutine rotateCoroutine;

    // References
    [SerializeField] protected GameObject[] gameObjectsToDisableOnDeath;
    [SerializeField] protected Rigidbody rigidbodyToEnableOnDeath;
    [SerializeField] protected Transform rotatingTransform;

    // Public state
    [SerializeField] protected Vector3 rotationSpeed;
    protected bool isArrived;
    
    // Events
    public delegate void OnArrivedDelegate();
    public event OnArrivedDelegate OnArrivedEvent;

    // Timers
    private GameTime.Timer inherentContextTimer = new GameTime.Timer();



    protected void Awake()
    {
        base.Awake();
    }

	public override void SetModelSpecific()
	{
        model = (ProjectileModel)this.thingModel;
	}

    public override void Move(Vector3 target, Action<bool> onDoneCallback) { }
    public override void Stop() { }

	/// <summary>
	/// Resets a reused projectile: parts hidden by an earlier death are shown again, and the debris
	/// rigidbody is made kinematic so physics does not move it in flight.
	/// </summary>
	protected override void StartThingSpecific()
	{
        for (int i = 0; i < this.gameObjectsToDisableOnDeath.Length; i++)
        {
            this.gameObjectsToDisableOnDeath[i].SetActive(true);
        }

        if (this.rigidbodyToEnableOnDeath != null)
        {
            rigidbodyToEnableOnDeath.isKinematic = true;
        }
	}

    protected override void HitSpecific(bool isContextComplete)
    {
        // A completed typing context stops the timer that would switch to the cast sign.
        if (isContextComplete)
        {
            inherentContextTimer.Stop();
        }
    }

	/// <summary>
	/// isArrived is set only by MoveCoroutine. The arrived branch below covers reaching the target,
	/// and the other branch covers any kill before that.
	/// </summary>
	protected override void KillSpecific()
	{
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }

        if (rotateCoroutine != null)
        {
            StopCoroutine(rotateCoroutine);
        }

        // The projectile is unparented before any debris physics, so the pieces do not follow a
        // former parent.
        if (this.mTransform.parent != null)
        {
            this.mTransform.SetParent(null);
        }

        this.inherentContextTimer.Stop();

        // Arrived, no hurt
        if (this.isArrived)
        {
            if (this.model.disableGameObjectsOnArrived)
            {
                for (int i = 0; i < this.gameObjectsToDisableOnDeath.Length; i++)
                {
                    this.gameObjectsToDisableOnDeath[i].SetActive(false);
                }
            }
        }
        // Killed
        else
        {
            for (int i = 0; i < this.gameObjectsToDisableOnDeath.Length; i++)
            {
                this.gameObjectsToDisableOnDeath[i].SetActive(false);
            }
            if (this.rigidbodyToEnableOnDeath != null)
            {
                rigidbodyToEnableOnDeath.isKinematic = false;
                if (model.isDeflectedOnDeath)
                {
                    // Each axis is drawn between the x and y of its range vector; for example, a Y
                    // range of (2, 5) gives an upward impulse between 2 and 5.
                    var forceVector = new Vector3(
                        UnityEngine.Random.Range(model.deflectionForceX.x, model.deflectionForceX.y),
                        UnityEngine.Random.Range(model.deflectionForceY.x, model.deflectionForceY.y),
                        UnityEngine.Random.Range(model.deflectionForceZ.x, model.deflectionForceZ.y)
                    );
                    rigidbodyToEnableOnDeath.AddForce(forceVector, ForceMode.Impulse);
                    var torqueVector = new Vector3(
                        UnityEngine.Random.Range(model.torqueForceX.x, model.torqueForceX.y),
                        UnityEngine.Random.Range(model.torqueForceY.x, model.torqueForceY.y),
                        UnityEngine.Random.Range(model.torqueForceZ.x, model.torqueForceZ.y)
                    );
                    rigidbodyToEnableOnDeath.AddTorque(torqueVector, ForceMode.Impulse);
                }
            }
        }
	}

    public override void OnContextFail()
    {
    }

    public void SetTargetPlayerIndex(int targetPlayerIndex)
    {
        this.targetType = TargetType.Player;
        this.targetPlayerIndex = targetPlayerIndex;
        // The camera position is read once here. MoveCoroutine refreshes targetPos only for
        // transform targets, so a moving player is not followed.
        this.targetPos = Game.instance.playerDirector.GetPlayerCameraPosition(targetPlayerIndex);
    }

    public void SetTargetPosition(Vector3 targetPos)
    {
        this.targetType = TargetType.Position;
        this.targetPos = targetPos;
    }

    public void SetTargetTransform(Transform targetTransform)
    {
        this.targetType = TargetType.Transform;
        this.targetTransform = targetTransform;
    }

    public void Cast(Enemy.Attack originAttack)
    {
        // Safety checks
        if (this.state == State.Dead)
        {
            return;
        }
        if (targetType == TargetType.None)
        {
            return;
        }
        if (this.mTransform.parent != null)
        {
            this.mTransform.SetParent(null);
        }

        // Prepare hit
        if (this.targetType == TargetType.Player)
        {
            // The damage is built at cast time with the launch position, and it is only applied
            // when the projectile arrives.
            var damage = new Enemy.Attack.Damage(originAttack, this.targetPlayerIndex, this, this.mTransform.position, true);
            this.onArrivedCallback = () =>
            {
                Game.instance.playerDirector.DamagePlayer(damage);
            };
        }

        // Special effect (VFX, SFX, dialogue...)
        this.PlayEffect(this.model.onCastEffect);

        // Move to target
        moveCoroutine = StartCoroutine(MoveCoroutine());

        // Rotate
        if (this.rotatingTransform != null)
        {
            if (this.rotationSpeed.x != 0f || this.rotationSpeed.y != 0f || this.rotationSpeed.z != 0f)
            {
                rotateCoroutine = StartCoroutine(RotateCoroutine());
            }
        }

        if (this.inherentTypingContext != null)
        {
            // The channel sign shows for 70% of the travel time. For example, 14 units at speed 10
            // take 1.4 s, so the cast sign follows after 0.98 s unless the context is already
            // done.
            var displayAttackTime = (this.targetPos - this.position).magnitude / this.model.speed * 0.7f;
            this.inherentTypingContext.DisplayChannelAttackSign(displayAttackTime, 0f);
            // Any earlier timer is stopped before being replaced, so a second cast leaves only one
            // pending switch.
            this.inherentContextTimer.Stop();
            this.inherentContextTimer = Game.instance.time.DelayAction(displayAttackTime, () =>
            {
                if (!this.inherentTypingContext.IsDone())
                {
                    this.inherentTypingContext.DisplayCastAttackSign();
                }
            });
        }
    }

    /// <summary>
    /// Runs until KillSpecific stops it. rotationSpeed is in degrees per second of game time,
    /// applied in the rotating transform's own space.
    /// </summary>
    protected System.Collections.IEnumerator RotateCoroutine()
    {
        while(true)
        {
            rotatingTransform.Rotate(this.rotationSpeed * Game.instance.time.GetDeltaTime(), Space.Self);

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// After arriving, it deals the damage, plays the effect and raises OnArrivedEvent before
    /// calling Kill. Arrival listeners therefore run before OnKillEvent and can tell an arrival
    /// from a shot-down kill.
    /// </summary>
    protected System.Collections.IEnumerator MoveCoroutine()
    {
        this.isArrived = false;
        while (!this.isArrived)
        {
            if (this.targetType == TargetType.Transform)
            {
                this.targetPos = this.targetTransform.position;
            }

            // Adjust this frame position delta
            var positionDelta = this.targetPos - this.mTransform.position;
            var sqrDistanceLeft = positionDelta.sqrMagnitude;
            // Each frame moves speed times game delta time toward the target. When the remaining
            // distance is no longer than that step, it snaps onto the target. Example: 0.3 left at
            // speed 10 and delta 0.05 gives a 0.5 step; 0.09 <= 0.25, so the projectile arrives.
            positionDelta = positionDelta.normalized * this.model.speed * Game.instance.time.GetDeltaTime();
            if (sqrDistanceLeft <= positionDelta.sqrMagnitude)
            {
                positionDelta = this.targetPos - this.mTransform.position;
                this.isArrived = true;
            }

            // Move
            this.mTransform.Translate(positionDelta, Space.World);

            // Align forward
            this.mTransform.LookAt(this.mTransform.position + positionDelta);

            yield return new WaitForEndOfFrame();
        }

        // Callback
        this.onArrivedCallback?.Invoke();
        
        // VFX and others
        this.PlayEffect(this.model.onArrivedEffect);

        // Event (to deactivate)
        OnArrivedEvent?.Invoke();

        // Deal with it
        this.Kill(this.model.onArrivedSkipOnDeathEffect);
    }

    protected override void DestroyMaterials() { }
}
