using CYVELIA.Animation;
using UnityEngine;

/// <summary>
/// Holds an enemy's channeled projectiles on its attach points and animates them while the attack
/// channels.
/// </summary>
public class ChanneledProjectileGroup : MonoBehaviour
{
    [SerializeField] protected Transform[] attachPoints;
    [SerializeField] protected AnimationSystem animationSystem;

    public void AttachProjectile(Projectile projectile, int index)
    {
        projectile.transform.SetParent(this.attachPoints[index]);
        projectile.transform.localPosition = Vector3.zero;
    }

    public void PlaceToAttachPoint(Thing thing, Thing.AttachPoint attachPoint, bool isChild, Vector3 offset)
    {
        thing.PlaceToAttachPoint(this.transform, attachPoint, isChild, offset);
    }

    public void PlayAnimation(SvAnimation animation)
    {
        this.animationSystem.PlayAnimation(animation);
    }

    public void StopAnimation()
    {
        this.animationSystem.StopAnimations(false);
    }
}
