/*
 * On start, tweens the assigned light's color from one config, then chains the intensity configs
 * into one sequence and the range configs into another. Each list plays its steps in order, and
 * the two lists run side by side.
 */
using UnityEngine;
using DG.Tweening;

public class LightEffect : MonoBehaviour
{
    // Exposed
    [SerializeField] protected Light mLight;
    [SerializeField] protected TweenConfigColor colorConfig;
    [SerializeField] protected TweenConfigFloat[] intensityConfigs;
    [SerializeField] protected TweenConfigFloat[] rangeConfigs;



    private void Start()
    {
        // With no light assigned, none of the tweens are built.
        if (mLight == null)
        {
            return;
        }

        if (colorConfig.isEnabled)
        {
            mLight.DOColor(colorConfig);
        }

        if (intensityConfigs.Length > 0)
        {
            var sequence = DOTween.Sequence();
            for (int i = 0; i < intensityConfigs.Length; i++)
            {
                sequence.Append(mLight.DOIntensity(intensityConfigs[i]));
            }
        }

        if (rangeConfigs.Length > 0)
        {
            var sequence = DOTween.Sequence();
            for (int i = 0; i < rangeConfigs.Length; i++)
            {
                sequence.Append(mLight.DORange(rangeConfigs[i]));
            }
        }
    }
}
