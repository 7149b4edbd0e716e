/*
 * Extends the shared thing data with stun timing, a context difficulty for base channel duration,
 * and idle, move and stun animations.
 */
using UnityEngine;

[CreateAssetMenu]
public class EnemyModel : ThingModel
{
    [Header("Enemy related stats")]
    public float stunRecoveryDelay;
    public int contextDifficultyForBaseChannelDuration;

    public CYVELIA.Animation.SvAnimation idleAnim;
    public CYVELIA.Animation.SvAnimation moveAnim;
    public CYVELIA.Animation.SvAnimation stunAnim;
}
