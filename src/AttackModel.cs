/*
 * Holds one attack's tuning as an editor-created asset: damage and player hit feedback, the typing
 * context and its display delay, then animation, audio and timing for the channel, cast and
 * recovery phases. The channel and cast phases each carry an array of actions that are timed by a
 * delay, and cast actions can also spawn a projectile at an attach point and play an effect.
 */
using UnityEngine;

[CreateAssetMenu]
public class AttackModel : ScriptableObject
{
	public bool isDistance;
	public bool areProjectilesChanneled;

	[Header("Damage / Effects / Player feedbacks")]
	public int damage;
	public PlayerHitFeedbacks.Config playerHitFeedbacksConfig;

	[Header("Typing Context")]
	public string typingContextName;
	public float contextDisplayDelay;

	[Header("Engage Phase")]

	[Header("Channel Phase")]
	public CYVELIA.Animation.SvAnimation channelAnim;
	public AudioAsset channelAudioAsset;
	public float contextChannelSignDelay;
	public float channelDuration;
	public AttackModel.ChannelAction[] channelActions;

	[Header("Channel Phase - Projectiles")]
	public CYVELIA.Animation.SvAnimation channeledProjectileGroupAnimation;
	public Thing.AttachPoint channeledProjectileGroupAttachPoint;
	public bool channeledProjectileGroupIsChild;
	public Vector3 channeledProjectileGroupOffset;

	[Header("Cast Phase")]
	public CYVELIA.Animation.SvAnimation castAnim;
	public bool isCastAnimMirror;
	public AudioAsset castAudioAsset;
	public AttackModel.CastAction[] castActions;

	[Header("Recovery Phase")]
	public CYVELIA.Animation.SvAnimation recoveryAnim;
	public float recoveryDuration;

	/// <summary>
	/// One timed step of the cast phase; castDelay sets when it happens, attachPoint, isChild and
	/// offset place what it spawns, and projectile or effect say what is spawned.
	/// </summary>
	[System.Serializable]
	public struct CastAction
	{
		public bool hasInstantDamage;
		public bool hasContextCancel;

		[Header("Timing")]
		public float castDelay;

		[Header("Attach point")]
		public Thing.AttachPoint attachPoint;
		public bool isChild;
		public Vector3 offset;

		[Header("Projectile")]
		public ProjectileModel projectile;
		public float projectileChannelDelay;

		[Header("Effect")]
		public Effect effect;
	}

	/// <summary>
	/// An effect played during the channel phase after its own delay.
	/// </summary>
	[System.Serializable]
	public struct ChannelAction
	{
		public Effect effect;
		public float delay;
	}
}
