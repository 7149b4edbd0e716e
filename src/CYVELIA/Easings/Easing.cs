using DG.Tweening;
using DG.Tweening.Core.Easing;

namespace CYVELIA.Easings
{
    public static class Easing
    {
        /// <summary>
        /// Eased progression of t, where t goes from 0 to 1.
        /// </summary>
        public static float Interpolate(float t, Ease easing, float overshoot, float period)
        {
            return EaseManager.Evaluate(easing, null, t, 1f, overshoot, period);
        }
    }
}
