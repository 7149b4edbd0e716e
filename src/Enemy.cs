using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Enemy : Thing {

	[System.Serializable]
	public struct Limb {
		public Transform transform;
		public Thing.AttachPoint attachPoint;
		//can't hit it and doesn't show
		public bool isDummy;
		public BoxCollider collider;
		public Rigidbody rigidbody;
		public Renderer renderer;
		[HideInInspector] public Material[] materials;
		[HideInInspector] public Sequence tween;
	}

	NavMeshAgent navMeshAgent;
    public Transform limbsRoot;
    public Limb[] limbs;
    public Transform headJoint;
    public Transform hitJoint;
    private Vector3 originRot;
    private Sequence hitTween;
	private EngagementStatus engagementStatus;
	protected EnemyState enemyState;
	private Coroutine moveCoroutine;
	[SerializeField] protected ChanneledProjectileGroup projectileGroup;
	private EnemyModel model;
	private CYVELIA.Animation.AnimationSystem animSystem;

	public override void SetModelSpecific () {
		model = (EnemyModel) thingModel;
	}
	protected override void StartThingSpecific ()
	{
		
	}

	protected void Awake()
	{
		base.Awake();
		mTransform = transform;
        navMeshAgent = GetComponent<NavMeshAgent>();
		animSystem = GetComponent<CYVELIA.Animation.AnimationSystem>();

		//initialize limb tween
		for (int i=0; i < limbs.Length; i++)
		{
			if (limbs[i].isDummy == true)
				continue;

            limbs[i].tween = DOTween.Sequence();
		}

        hitTween = DOTween.Sequence();

		attack.ClearAll();
	}

	protected new void Start()
	{
		base.Start();

		for (int i = 0; i < limbs.Length; i++)
		{
			//DummyLimb mesh are not rendered
			if (limbs[i].isDummy == true)
				continue;

			limbs[i].materials = limbs[i].renderer.materials;
		}

		ChangeState(EnemyState.Idle);
    }

	protected new void Update()
	{
		base.Update();

		LookAtPlayers();
	}

	void LookAtPlayers ()
	{
		headJoint.LookAt(Game.instance.playerDirector.GetEngagementLineTargetPositionFromPos(position));
	}

	public void EngagePlayers (AttackModel attackModel, System.Action onDoneCallback)
	{
		// A melee attack keeps its place on the engagement line, while a distance attack gives it
		// up because it is cast from where the enemy stands.
		CancelEngageAndAttack(attackModel.isDistance == false);
		attack.onDone = onDoneCallback;
		attack.model = attackModel;
		attack.ClearProjectiles();
		attack.ClearEffects();

		if (attackModel.isDistance == true)
		{
			if (Game.instance.playerDirector.IsThingInPlayersLineOfSight(this) == false)
			{
				//if enemy CANNOT see the players, will switch to fallback attack. when it CAN see the players again, it will switch back
				EngagePlayers(Game.instance.thingsDirector.GetFallbackAttackModel(), null);
				attackFallbackTimer.Stop();
				// The check repeats every 0.5s until line of sight returns. The original model and
				// callback are captured, so the fallback attack is replaced by the intended one
				// once the players can be seen.
				attackFallbackTimer = Game.instance.time.DelayAction(0.5f, delegate
				{
					if (Game.instance.playerDirector.IsThingInPlayersLineOfSight(this) == true)
					{
						CancelEngageAndAttack();
						CancelMove();
						EngagePlayers(attackModel, onDoneCallback);
						attackFallbackTimer.Stop();
					}
				}).SetLoops(-1);
				
				return;
			}

			ChangeState (Enemy.EnemyState.Engaged);

			ChannelAttack();
		}
		else
		{
			if (attackModel.typingContextName != "")
			{
				attack.typingContextThings = new Thing[]{this};
				attack.typingContext = Game.instance.typingChallengesDirector.GetContext(attackModel.typingContextName, ref attack.typingContextThings);

				if (attack.typingContext == null)
				{
					Debug.LogError(attackModel + "'s doesn't have a valid typing context... Check the data." );

				}
				else
				{
					attack.typingContext.Display(attackModel.contextDisplayDelay);
				}
			}

			attack.coroutine = StartCoroutine(EngagePlayersCoroutine());
		}
		
	}

	void ChannelAttack ()
	{
		FacePlayers ();

		attack.status = Attack.Status.Channel;

		animSystem.PlayAnimation(attack.model.channelAnim, null, true, false, false, true);

		audioSource.Play(attack.model.channelAudioAsset);

		//create and attach any projectile before they do channeling animation

		for (int i = 0; i < attack.model.castActions.Length; i++)
		{
			if (attack.model.castActions[i].projectile == null)
				continue;

			Projectile projectile = Game.instance.thingsDirector.GetThingInstance(attack.model.castActions[i].projectile) as Projectile;
			//by default, projectiles are spawn at the attack point of the caster. They are set to be on parent as long as the cast hits, any additional placement must happen after the cast hit
			projectile.SetPositionAndRotation(mTransform.position, mTransform.rotation);

			//determine which player the projectile should target. 
			int playerIndex = Game.instance.playerDirector.GetPlayerIndexFromPosition(position);
			projectile.SetTargetPlayerIndex(playerIndex);
			
			attack.projectiles.Add(projectile);
		}

		//ChanneledProjectileGroup animation usually play slightly before attack animation plays, to provide a visual cue if the player needs to clear a type
		float contextDisplayDelay = attack.model.contextChannelSignDelay;

		if (attack.model.isDistance == true)
		{
			if (attack.model.areProjectilesChanneled == true)
			{
				if (attack.model.channeledProjectileGroupAnimation == null)
				{
					Debug.LogError(attack.model.name + "'s Channeled Projectiles doesn't have animation...");
				}

				if (projectileGroup == null)
				{
					Debug.LogError(mGameObject.name + " is trying to use an attack with channeled projectiles but doesn't have a channeled projectile group attached. Fix the enemy prefab.");
				}

				//may require more time to attack with multiple projectiles. Like attacking at every 0.5s
				contextDisplayDelay += 0.5f;

				// Slot 0 holds the enemy and slot i+1 holds projectile i, so the context and the
				// group attachment indexes stay aligned with attack.projectiles.
				attack.typingContextThings = new Thing[1+attack.projectiles.Count];
				attack.typingContextThings[0] = this;

				// Projectile i belongs to the i-th cast action that has a projectile.
				int castIndex = -1;
				for (int i = 0; i < attack.projectiles.Count; i++)
				{
					attack.typingContextThings[i+1] = attack.projectiles[i];
					projectileGroup.AttachProjectile(attack.projectiles[i], i);
					
					castIndex = System.Array.FindIndex(attack.model.castActions, castIndex + 1, castAction => castAction.projectile != null);
					float timeInChannelForCastAction = attack.model.areProjectilesChanneled == true ? attack.model.castActions[castIndex].projectileChannelDelay : 0f;
					attack.projectiles[i].StartThing(timeInChannelForCastAction);
				}

				attack.typingContext = Game.instance.typingChallengesDirector.GetContext(attack.model.typingContextName, ref attack.typingContextThings);

				if (attack.typingContext != null)
				{
					attack.typingContext.Display(attack.model.contextDisplayDelay);
					contextDisplayDelay += attack.model.contextDisplayDelay;
				}

				projectileGroup.PlaceToAttachPoint(this, attack.model.channeledProjectileGroupAttachPoint, attack.model.channeledProjectileGroupIsChild, attack.model.channeledProjectileGroupOffset);
				projectileGroup.PlayAnimation(attack.model.channeledProjectileGroupAnimation);
			}
		}
		
		// Dividing by the run's channel difficulty factor shortens the channel as the factor
		// grows, e.g. a 3s channel with factor 1.5 lasts 2s.
		float channelDuration = attack.model.channelDuration / Game.instance.runDirector.GetChannelDifficultyFactor();
		
		if (model.contextDifficultyForBaseChannelDuration > 0)
		{
			int typingContextDifficulty = 0;

			if (attack.typingContext != null)
			{
				typingContextDifficulty += attack.typingContext.GetChallengesTotalDifficulty();
			}

			if (inherentTypingContext != null)
			{
				typingContextDifficulty += inherentTypingContext.GetChallengesTotalDifficulty();
			}

			if (typingContextDifficulty > 0)
			{
				// Scales the channel by how hard the typing is relative to the model's baseline,
				// e.g. total difficulty 6 against a baseline of 4 turns 2s into 3s. It is skipped
				// when the baseline is 0, so nothing is ever divided by zero.
				channelDuration *= (float)typingContextDifficulty/(float)model.contextDifficultyForBaseChannelDuration;
			}
		}
		

		// The cast fires only after the context has been displayed and the channel has run, so
		// both delays are added together.
		attack.timer = Game.instance.time.DelayAction(contextDisplayDelay + channelDuration, delegate
		{
			CastAttack();
		});

		if (attack.typingContext != null)
		{
			attack.typingContext.DisplayChannelAttackSign(channelDuration, contextDisplayDelay);
		}

		if (inherentTypingContext != null)
		{
			inherentTypingContext.DisplayChannelAttackSign(channelDuration, contextDisplayDelay);
		}
	}

	void CastAttack ()
	{
		attack.status = Attack.Status.Cast;
		
		animSystem.PlayAnimation(attack.model.castAnim, CastAttackAnimationCallback, true, attack.model.isCastAnimMirror, attack.model.isCastAnimMirror, true);

		audioSource.Play(attack.model.castAudioAsset);

		if (attack.typingContext != null)
		{
			attack.typingContext.DisplayCastAttackSign();
		}

		if (inherentTypingContext != null)
		{
			inherentTypingContext.DisplayCastAttackSign();
		}

		if (attack.model.isDistance == false)
		{
			//launch melee attack in tandem with the projectile animation. they can be offset by cast delay on each cast action
			attack.coroutine = StartCoroutine(CastAttackCoroutine());
		}
		else
		{
			attack.coroutine = StartCoroutine(CastAttackDistanceCoroutine());
		}

		//time it takes to wait for the last cast action
		float timeTillLastCast = attack.model.castActions[attack.model.castActions.Length-1].castDelay;

		attack.timer = Game.instance.time.DelayAction(timeTillLastCast, delegate
		{
			RecoverFromAttack();
		});
	}

	void CastAttackAnimationCallback ()
	{
		//reset back to engaged state after the cast animation played once
		ChangeState(EnemyState.Engaged);

		animSystem.PlayAnimation(attack.model.recoveryAnim, null, false, false, false, true);
	}

	IEnumerator CastAttackDistanceCoroutine ()
	{
		float time = 0f;
		int castIndex = 0;
		int projectileCount = 0; //how many projectiles have been called so far

		// Only one cast action fires per frame. When several actions share a delay, they fire on
		// consecutive frames.
		while (castIndex < attack.model.castActions.Length)
		{
			if (time >= attack.model.castActions[castIndex].castDelay)
			{
				AttackModel.CastAction castAction = attack.model.castActions[castIndex];

				if (castAction.projectile != null)
				{
					//projectiles cast after the enemy has died will not appear or do anything
					if (attack.projectiles[projectileCount].GetState() ==  Thing.State.Dead && attack.model.areProjectilesChanneled == true)
					{
						projectileCount += 1;
					}
					else
					{
						if (castAction.hasInstantDamage == true)
						{
							int playerIndex = Game.instance.playerDirector.GetPlayerIndexFromPosition(position);
							Game.instance.playerDirector.DamagePlayer(new Attack.Damage(attack, playerIndex, this, position, false));
						}

						if (castAction.hasContextCancel == true)
						{
							attack.CancelContext();
						}
						
						if (castAction.effect != null)
						{
							Effect effect = castAction.effect.AnimateFromAttachPoint(this, castAction.attachPoint, castAction.isChild, castAction.offset);
							attack.effects.Add(effect);
						}

						// Projectiles that are not channeled were never started during the
						// channel, so they are placed and started here at cast time.
						if (attack.model.areProjectilesChanneled == false)
						{
							if (castAction.attachPoint != AttachPoint.None)
							{
								PlaceToAttachPoint(attack.projectiles[projectileCount].mTransform, castAction.attachPoint, false, castAction.offset);
							}
							
							float timeInChannelForCastAction = attack.model.areProjectilesChanneled == true ? castAction.projectileChannelDelay : 0f;
							attack.projectiles[projectileCount].StartThing(timeInChannelForCastAction);
						}

						attack.projectiles[projectileCount].Cast(attack);
						projectileCount += 1;
					}
				}
				else
				{
					//not all distance cast actions have projectiles. some may cast instant damage or animation instead

					if (castAction.hasInstantDamage == true)
					{
						int playerIndex = Game.instance.playerDirector.GetPlayerIndexFromPosition(position);
						Game.instance.playerDirector.DamagePlayer(new Attack.Damage(attack, playerIndex, this, position, false));
					}

					if (castAction.hasContextCancel == true)
					{
						attack.CancelContext();
					}

					if (castAction.effect != null)
					{
						Effect effect = castAction.effect.AnimateFromAttachPoint(this, castAction.attachPoint, castAction.isChild, castAction.offset);
						attack.effects.Add(effect);
					}
				}

				castIndex += 1;
			}

			time += Game.instance.time.GetDeltaTime();
			yield return new WaitForEndOfFrame();
		}

		StopChanneledProjectileGroupAnimation();
	}

	void StopChanneledProjectileGroupAnimation ()
	{
		if (attack.model == null)
			return;

		if (attack.model.isDistance == false || attack.model.areProjectilesChanneled == false)
			return;

		if (projectileGroup == null)
		{
			Debug.LogError(mGameObject.name + " is trying to use an attack with channeled projectiles but doesn't have a channeled projectile group attached. Fix the enemy prefab.");
		}

		//channeled projectiles group will stop animation after it has launched the last projectile
		projectileGroup.StopAnimation();
	}

	IEnumerator CastAttackCoroutine ()
	{
		float time = 0f;
		int castIndex = 0;

		while (castIndex < attack.model.castActions.Length)
		{
			if (time >= attack.model.castActions[castIndex].castDelay)
			{
				AttackModel.CastAction castAction = attack.model.castActions[castIndex];
				
				if (castAction.effect != null)
				{
					Effect effect = castAction.effect.AnimateFromAttachPoint(this, castAction.attachPoint, castAction.isChild, castAction.offset);
					attack.effects.Add(effect);
				}

				if (castAction.hasInstantDamage == true)
				{
					// Melee damage targets the player tied to the engagement line, while distance
					// damage resolves the player from the enemy's position.
					int playerIndex = Game.instance.playerDirector.GetPlayerIndexFromEngagementLineIndex(attack.engagementLineIndex);
					Game.instance.playerDirector.DamagePlayer(new Attack.Damage(attack, playerIndex, this, position, false));
				}

				if (castAction.hasContextCancel == true)
				{
					attack.CancelContext();
				}
				
				castIndex += 1;
			}
			
			time += Game.instance.time.GetDeltaTime();
			yield return new WaitForEndOfFrame();
		}
	}

	void RecoverFromAttack ()
	{
		attack.status = Attack.Status.Recover;

		if (inherentTypingContext != null)
		{
			inherentTypingContext.DisplayRecoverSign(attack.model.recoveryDuration);
		}

		attack.CancelContext();

		attack.timer = Game.instance.time.DelayAction(attack.model.recoveryDuration, delegate
		{
			attack.status = Attack.Status.None;

			if (attack.onDone != null)
				attack.onDone();
		});
	}

	void RecoverFromStun (EnemyState previousState)
	{
		attack.status = Attack.Status.Recover;
		ChangeState(previousState == EnemyState.Engaged ? EnemyState.Engaged : EnemyState.Idle);
		RefreshInherentTypingContext();

		attack.timer = Game.instance.time.DelayAction(model.stunRecoveryDelay, delegate
		{
			attack.status = Attack.Status.None;

			if (attack.onDone != null)
				attack.onDone();

			if (isPaused == true)
			{
				ResumeBehavior();
			}
		});
	}

	IEnumerator EngagePlayersCoroutine ()
	{
		attack.status = Attack.Status.Engage;

		MoveToEngagementLine();

		while (true)
		{
			switch (engagementStatus)
			{
				// Waits one frame, then starts the channel only once the arrival callback has
				// switched the enemy to Engaged.
				case EngagementStatus.Attacking:
					yield return new WaitForEndOfFrame();
					if (enemyState == EnemyState.Engaged)
					{
						ChannelAttack();
						yield break;
					}
				break;

				case EngagementStatus.Waiting:
					//check every half second if the enemy can move up the line
					yield return new WaitForSeconds(0.5f);

					if (Game.instance.playerDirector.HasFreeAttackPosition() == false)
						continue;

					//if the enemy is moving, it normally means that it's only waiting at the back of the line
					if (enemyState == EnemyState.Moving)
					{
						//LD doesn't want the enemy to prefer moving to waiting if it's already walking, until it has space to be at the front (avoiding ping-pong)
						if (Game.instance.playerDirector.GetOccupiedWaitingPositionCount() > 1)
							continue; 
					}

					Debug.Log("FUCK");
					MoveToEngagementLine();
					break;

					//this status requires the enemy to stop moving and wait for a clear path to the target
				case EngagementStatus.Blocked:
					yield return new WaitForSeconds(1f);

					if (Game.instance.playerDirector.HasFreeAttackPosition() == true)
					{
						//if all waiting position is occupied, don't override the blocking
						if (Game.instance.playerDirector.GetOccupiedWaitingPositionCount() > 0)
							continue;
					}
					
					MoveToEngagementLine();

					break;
			}
		}
	}

	void MoveToEngagementLine ()
	{
		// An enemy that is already attacking keeps its slot, so this never asks for a new one.
		if (engagementStatus == EngagementStatus.Attacking)
			return;

		engagementStatus = Game.instance.playerDirector.EngagePlayers(mTransform.position, false, ref attack.engagementLineIndex, ref attack.engagementPositionIndex);

		if (engagementStatus == EngagementStatus.Waiting)
			return;

		Vector3 destination = Game.instance.playerDirector.GetEngagementLinePosition(attack.engagementLineIndex, attack.engagementPositionIndex);

		Move(destination, delegate (bool isPathValid) {
			
			if (isPathValid == true)
			{
				ChangeState(EnemyState.Engaged);
				FacePlayers();
			}
			else
			{
				//this enemy cannot reach the players because of direct path blocked
				Debug.LogWarning(model.name + " was spawn in a location that prevent it to engage the players with a melee attack. Check the level data.");
				// An enemy that cannot reach its slot is removed without sending a death message,
				// and OnDeath runs directly afterward.
				Kill(skipEffect:true);
				OnDeath();
			}
		});
	}

	public override void Move (Vector3 target, System.Action<bool> onArrivedCallback)
	{
		if (moveCoroutine != null)
			StopCoroutine(moveCoroutine);

		moveCoroutine = StartCoroutine(MoveToCoroutine(target, onArrivedCallback));
	}

	IEnumerator MoveToCoroutine (Vector3 destination, System.Action<bool> onArrivedCallback)
	{
		//resets all paths ahead of schedule
		navMeshAgent.ResetPath();
		//sets new path to provided destination, if a path exists, this will return TRUE. 
		bool hasDestination = navMeshAgent.SetDestination(destination);


		// If no path exists, the destination is snapped to the nearest NavMesh point within 1 unit
		// and tried again. When that also fails, the callback reports false without ever entering
		// Moving.
		if (hasDestination == false)
		{
			//a path doesn't exist between current position to desired position. Attempt to find the closest point along the mesh to sample
			if (Game.instance.roomDirector.SampleNavMeshPos(destination, out destination, 1f) == true)
			{
				hasDestination = navMeshAgent.SetDestination(destination);
				
				if (hasDestination == false)
				{
					onArrivedCallback(false);
					yield break;
				}
			}
			else
			{
                onArrivedCallback(false);
                yield break;
			}
		}

		//update current state
		ChangeState(EnemyState.Moving);

		//reset movement
		if (navMeshAgent.isStopped == true)
		{
			navMeshAgent.isStopped = false;
		}

		while (true)
		{
			if (hasDestination == true)
			{
				//check if enemy has reach a close enough distance of the destination
				if (navMeshAgent.pathPending == false && navMeshAgent.remainingDistance <= 0.1f)
				{
					//if the path is to the exact position we requested (otherwise, it has been sampled somewhere along the way)
					bool isSuccess = navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete; 
					onArrivedCallback(isSuccess);
					yield break;
				}
			}

			yield return new WaitForEndOfFrame();
		}
	}

	void ChangeState (EnemyState nState)
	{
		EnemyState previousState = enemyState;
		enemyState = nState;
		
		switch (enemyState)
		{
			case EnemyState.Moving:
				animSystem.PlayAnimation(model.moveAnim, null, true, false, false, true);
				break;
			
			case EnemyState.Idle:
			case EnemyState.Engaged:
				animSystem.PlayAnimation(model.idleAnim, null, true, false, false, true);
				break;
			
			case EnemyState.Stun:
				// The stun lasts as long as its animation. Recovery is told the state from before
				// the stun so it can return to Engaged or Idle.
				animSystem.PlayAnimation(model.stunAnim, delegate{RecoverFromStun(previousState);}, true, false, false, true);
			break;

			case EnemyState.Dead:
				animSystem.StopAnimations(false, false);
				break;
		}
	}

	void HitFeedback ()
	{
		Vector3 direction = (lastHit.origin - mTransform.position);
		//randomize towards a slight direction to prevent yOffset
		direction += UnityEngine.Random.insideUnitSphere * 0.5f;
        direction.y = 0;
		direction.Normalize();

		Quaternion newRot = MathHelper.Direction2LocalRotation(direction, hitJoint, 40f);

		// When a hit tween is interrupted, the stored origin is kept, so overlapping hits still
		// rotate back to the true rest pose rather than to a mid-tween angle.
		if (hitTween.IsActive() == true)
		{
			hitTween.Kill();
		}
		else
		{
			originRot = hitJoint.localEulerAngles;
		}

        hitTween = DOTween.Sequence();
        hitTween.Append(hitJoint.DOLocalRotate(newRot.eulerAngles, 0.09f));
        hitTween.Append(hitJoint.DOLocalRotate(originRot, 0.2f));


        int randomLimbIndex = UnityEngine.Random.Range(0, limbs.Length);

		DissolveLimbBriefly(randomLimbIndex);
	}


	/// <summary>
	/// Plays a quick dissolve hit effect on the specified limb index
	/// </summary>
	/// <param name="limbIndex">Limb index.</param>
	void DissolveLimbBriefly (int limbIndex)
	{
		if (limbs[limbIndex].isDummy == true)
			return;

		// The dissolve texture offset is only randomised when no tween is running, which keeps a
		// repeated hit from jumping the pattern.
		if (limbs[limbIndex].tween.IsActive() == true)
		{
			limbs[limbIndex].tween.Kill();
		}
		else
		{
			Vector2 dissolveTextureOrigin = new Vector2(UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f,1f));

			//apply a random texture and amount to the material
			for (int i=0; i < limbs[limbIndex].materials.Length; i++)
			{
				limbs[limbIndex].materials[i].SetTextureOffset("_DissolveTex", dissolveTextureOrigin);
			}
		}

		// Each pass replaces the sequence, so only the last material's tween stays referenced on
		// the limb.
		for (int i=0; i < limbs[limbIndex].materials.Length; i++)
		{
			limbs[limbIndex].tween = DOTween.Sequence();
			limbs[limbIndex].tween.Append(limbs[limbIndex].materials[i].DOFloat(0.5f, "_DissolveAmount", 0.2f));
			limbs[limbIndex].tween.Append(limbs[limbIndex].materials[i].DOFloat(0.0f, "_DissolveAmount", 0.6f));
		}
	}

	void KillFeedback ()
	{
		Vector3 explosiveOffset = position;
		explosiveOffset.y += model.height * 0.5f; //raised the explosive force source from body-base to mid-body
        explosiveOffset += mTransform.forward * 2f; //move the source of the explosion forward back a little (i don't know why)

		//stop hit material feedback
		if (hitTween.IsActive() == true)
		{
			hitTween.Kill();
		}

		//enter death state
		for (int i=0; i < limbs.Length; i++)
		{
			if (limbs[i].isDummy == true)
				continue;
			
			if (limbs[i].tween.IsActive() == true)
			{
				limbs[i].tween.Kill();
			}

			//apply rigibody, explosive force, and collider to limbs
			limbs[i].collider.transform.SetParent(limbsRoot);
			limbs[i].collider.enabled = true;
			limbs[i].rigidbody.isKinematic = false;
			limbs[i].rigidbody.AddExplosionForce(5f, explosiveOffset, 6f, 0.5f, ForceMode.Impulse);
			
			//limbs quickly shrink as they bounce from their force
			int limbIndex = i;
			// The loop index is copied because the lambdas read it later, after the loop variable
			// has moved on.
			DOTween.To(() => limbs[limbIndex].collider.size, x => limbs[limbIndex].collider.size = x, limbs[limbIndex].collider.size*0.175f, 2.5f);
            
            //fade off material
            for (int j = 0; j < limbs[i].materials.Length; j++)
            {
                limbs[i].materials[j].DOFloat(1, "_DissolveAmount", model.onDeathDelay);
            }
		}
    }

	protected override void HitSpecific (bool isContextComplete)
	{
		if (enemyState == EnemyState.Dead)
			return;
		
		if (isContextComplete == true)
		{
			Stun();
		}
		
		HitFeedback();
	}

	protected override void KillSpecific ()
	{
		ChangeState(EnemyState.Dead);
		CancelEngageAndAttack();
		CancelMove();
        navMeshAgent.enabled = false;

        KillFeedback();

		attackFallbackTimer.Stop();
	}

	public override void Stop ()
	{
		if (enemyState == EnemyState.Dead)
		{
			return;
		}

		//in case the enemy hasn't engaged the players yet: does not alter their engagement position in the engagement line
		if (attack.model != null)
		{
			CancelEngageAndAttack(attack.model.isDistance == false);
		}
		else if (attack.coroutine != null)
		{
			StopCoroutine(attack.coroutine);
		}

		if (faceTargetCoroutine != null)
		{
			StopCoroutine(faceTargetCoroutine);
		}
		
		CancelMove();

		if (enemyState == EnemyState.Moving)
		{
			ChangeState(EnemyState.Idle);
		}
		
		//cancel everything (attack timers, fallback timers, etc)
		attack.timer.Stop(complete:false);
		attackFallbackTimer.Stop();

		attack.CacheUnusedProjectiles();
	}

	protected void Stun ()
	{
		// A stun while walking marks the enemy Blocked. The position is preserved, so it resumes
		// from the same slot.
		if (enemyState == EnemyState.Moving)
		{
			engagementStatus = EngagementStatus.Blocked;
		}


		CancelEngageAndAttack(true);
		CancelMove();

		ChangeState(EnemyState.Stun);
		
		attackFallbackTimer.Stop();
	}

	protected void CancelEngageAndAttack (bool preserveEngagementPosition = false)
	{
		if (preserveEngagementPosition == false)
		{
			// The slot is freed with the current indexes before they are reset to -1, which means
			// "no slot".
			Game.instance.playerDirector.FreeEngagementPosition(attack.engagementLineIndex, attack.engagementPositionIndex);
			engagementStatus = EngagementStatus.Blocked;
			attack.engagementLineIndex = -1;
			attack.engagementPositionIndex = -1;
		}
		
		if (attack.coroutine != null)
		{
			StopCoroutine(attack.coroutine);
		}

		attack.timer.Stop(false);
		attack.status = Attack.Status.None;
		attack.CancelContext();
		attack.StopEffects();
		attack.ClearProjectiles();
		audioSource.Stop();

		StopChanneledProjectileGroupAnimation();
	}

	protected void CancelMove ()
	{
		if (moveCoroutine != null)
			StopCoroutine(moveCoroutine);

		navMeshAgent.isStopped = true;
		navMeshAgent.ResetPath();
	}

	protected override void DestroyMaterials ()
	{
		for (int i = 0; i < limbs.Length; i++)
		{
			for (int j = 0; j < limbs[i].materials.Length; j++)
			{
				Destroy(limbs[i].materials[j]);
			}
		}
	}

	public override void OnContextFail ()
	{
		//failing the typing context while channeling casts the attack right away
		if (attack.status == Attack.Status.Channel)
		{
			// Stopping the timer with its callback invoked casts the attack immediately.
			attack.timer.Stop(true);
		}
	}

	public override Transform GetAttachPoint (Thing.AttachPoint attachPoint)
	{
		if (attachPoint == Thing.AttachPoint.None)
			return null;

		// Random may pick a dummy limb, because every limb has a transform.
		if (attachPoint == Thing.AttachPoint.Random)
			return limbs[UnityEngine.Random.Range(0, limbs.Length)].transform;

		for (int i = 0; i < limbs.Length; i++)
		{
			if (limbs[i].attachPoint == attachPoint)
				return limbs[i].transform;
		}

		// Points with no matching limb fall back to the enemy's own transform.
		return mTransform;
	}

	GameTime.Timer attackFallbackTimer = new GameTime.Timer();

	public class Attack
	{
		public GameTime.Timer timer = new GameTime.Timer();
		public Coroutine coroutine;
		public System.Action onDone;
		public AttackModel model;
		
		
		public TypingContext typingContext;
		public Thing[] typingContextThings;

		public List<Projectile> projectiles = new List<Projectile>();
		public List<Effect> effects =new List<Effect>();

		public int engagementLineIndex = -1;
		public int engagementPositionIndex = -1;
		public enum Status {None, Engage, Channel, Cast, Recover}
		public Status status;

		public void ClearAll()
		{
			timer.Stop(false);
			// A fresh timer is created so stale callbacks from the old one cannot act on the
			// cleared attack.
			timer = new GameTime.Timer();
			coroutine = null;
			onDone = null;
			model = null;
			typingContext = null;
			status = Status.None;
			ClearEffects();
			ClearProjectiles();
		}

		public void CancelContext ()
		{
			if (typingContext != null)
			{
				typingContext.Cancel();
				typingContext = null;
			}
		}

		public void CacheUnusedProjectiles ()
		{
			for (int i = 0; i < projectiles.Count; i++)
			{
				// Only projectiles that never became active go back to the cache. Launched ones
				// are left to finish.
				if (projectiles[i].GetState() == Thing.State.Inactive)
				{
					Game.instance.thingsDirector.CacheThing(projectiles[i]);
				}
			}
		}

		public void ClearProjectiles ()
		{
			CacheUnusedProjectiles();
			projectiles.Clear();
		}

		public void ClearEffects ()
		{
			effects.Clear();
		}

		public void StopEffects ()
		{
			for (int i = 0; i < effects.Count; i++)
			{
				effects[i].Done();
			}

			ClearEffects();
		}

		public struct Damage
		{
			public AttackModel attackModel;
			public bool isProjectile;
			public int engagementLineIndex;
			public int engagementPositionIndex;
			public int targetPlayerIndex; //this is used to determine which player gets damaged by this particular attack. should only be 0-1.
			public Vector3 sourcePosition;
			public Thing sourceThing;

			public Damage (Attack attack, int targetPlayerIndex, Thing sourceThing, Vector3 sourcePosition, bool isProjectile)
			{
				attackModel = attack.model;
				this.isProjectile = isProjectile;
				engagementLineIndex = attack.engagementLineIndex;
				engagementPositionIndex = attack.engagementPositionIndex;
				this.targetPlayerIndex = targetPlayerIndex;
				this.sourcePosition = sourcePosition;
				this.sourceThing = sourceThing;
			}
		}
	}

	private Attack attack = new Attack();


	public enum EnemyState{Idle, Moving, Engaged, Stun, Dead}
}
