using DG.Tweening;

namespace CYVELIA.Animation
{
    /// <summary>
    /// One step of an SvAnimation: after delay, the transforms move to keyFrame over duration with
    /// the easing. overshoot and period shape the Back and Elastic easings.
    /// </summary>
    [System.Serializable]
    public class SvAnimationStep
    {
        public float delay;
        public float duration;
        public float overshoot;
        public float period;
        public Ease easing = Ease.Linear;
        public SvAnimationKeyFrame keyFrame;
    }
}
