/*
 * Adds a projectile's move type, speed, and cast and arrival effects to the shared thing data,
 * plus death options: disabling objects on arrival, deflection, and two-component force and torque
 * values for each axis.
 */
using UnityEngine;

[CreateAssetMenu]
public class ProjectileModel : ThingModel
{
	public Projectile.MoveType moveType;
	public float speed;
	public ThingEffect onCastEffect;

	public ThingEffect onArrivedEffect;
	public bool onArrivedSkipOnDeathEffect;

	[Header("On Death")]
	public bool disableGameObjectsOnArrived;
	public bool isDeflectedOnDeath;
	public Vector2 deflectionForceX;
	public Vector2 deflectionForceY;
	public Vector2 deflectionForceZ;
	public Vector2 torqueForceX;
	public Vector2 torqueForceY;
	public Vector2 torqueForceZ;
}
