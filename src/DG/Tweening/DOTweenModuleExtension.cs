/*
 * Extension methods that start DOTween tweens from a config object instead of separate arguments.
 * Each method takes the end value and duration from the config, calls the matching DOTween
 * shortcut or DOTween.To, and passes the returned tweener through SetConfig, which applies the
 * remaining shared settings. The Graphic color variant can also interpolate in HSV space instead
 * of RGB.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleExtension
    {
        /// <summary>
        /// Applies ease, loop count and type, delay, relative mode and speed-based mode in one
        /// chain and returns the same tweener, so callers can keep chaining. Any method in this
        /// class can be followed by further DOTween settings.
        /// </summary>
        public static Tweener SetConfig(this Tweener target, TweenConfig config) 
        {
            return target.SetEase(config.ease).SetLoops(config.loop, config.loopType)
                .SetDelay(config.delay).SetRelative(config.isRelative)
                .SetSpeedBased(config.isSpeedBased);
        }

        public static Tweener DOColor(this Light target, TweenConfigColor config)
        {
            return target.DOColor(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DORange(this Light target, TweenConfigFloat config)
        {
            // Light has no range shortcut, so a generic getter/setter tween reads and writes
            // Light.range directly.
            return DOTween.To(() => target.range, x => target.range = x, config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOIntensity(this Light target, TweenConfigFloat config)
        {
            return target.DOIntensity(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOScaleX(this RectTransform target, TweenConfigFloat config) 
        {
            return target.DOScaleX(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOScaleY(this RectTransform target, TweenConfigFloat config)
        {
            return target.DOScaleY(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOScaleZ(this RectTransform target, TweenConfigFloat config)
        {
            return target.DOScaleZ(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOScale(this RectTransform target, TweenConfigVector3 config)
        {
            return target.DOScale(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOShakePosition(this Transform target, TweenConfigShake config)
        {
            // Shake tweens take their strength from config.value, and vibrato, randomness,
            // snapping and fadeOut come from the config.
            return target.DOShakePosition(config.duration , config.value , config.vibrato , config.randomness , config.snapping , config.fadeOut).SetConfig(config);
        }

        public static Tweener DOShakeRotation(this RectTransform target, TweenConfigShake config)
        {
            return target.DOShakeRotation(config.duration, config.value, config.vibrato, config.randomness, config.fadeOut).SetConfig(config);
        }

        public static Tweener DOScale(this Transform target, TweenConfigFloat config)
        {
            return target.DOScale(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOFloat(this Material target, TweenConfigFloat config , string propName)
        {
            return target.DOFloat(config.value, propName, config.duration).SetConfig(config);
        }

        public static Tweener DOSizeDelta(this RectTransform target, TweenConfigVector3 config)
        {
            // The snapping flag rounds the size to whole values during the tween.
            return target.DOSizeDelta(config.value, config.duration , config.snapping).SetConfig(config);
        }

        public static Tweener DOFade(this CanvasGroup target, TweenConfigFloat config)
        {
            return target.DOFade(config.value, config.duration).SetConfig(config).SetConfig(config);
        }

        public static Tweener DOFade(this Graphic target, TweenConfigFloat config)
        {
            return target.DOFade(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOFillAmount(this Image target, TweenConfigFloat config)
        {
            return target.DOFillAmount(config.value, config.duration).SetConfig(config);
        }

        public static Tweener DOColor(this Graphic target, TweenConfigColor config)
        {
            // In HSV mode, the hue, saturation and value of the target colour become the tween's
            // end vector, and the colour is interpolated on those axes.
            if (config.isHSV)
            {
                Vector3 newValue = Vector3.zero;
                Color.RGBToHSV(config.value, out newValue.x, out newValue.y, out newValue.z);

                // The getter converts the graphic's current colour to HSV when the tween needs a
                // start value, so the tween starts from the colour at that moment.
                return DOTween.To(() => {
                    Vector3 hsvNum = Vector3.zero;
                    Color.RGBToHSV(target.color, out hsvNum.x, out hsvNum.y, out hsvNum.z);
                    
                    return hsvNum;
                }, x =>
                {
                    // Each update converts the interpolated vector back to RGB. Hue moves in a
                    // straight line, so going from red (hue 0) to blue (hue about 0.667) passes
                    // through green (about 0.333).
                    target.color = Color.HSVToRGB(x.x, x.y, x.z);

                }, newValue, config.duration).SetConfig(config);
            }


            // The normal case is a plain RGB colour tween using DOTween's Graphic shortcut.
            return target.DOColor(config.value, config.duration).SetConfig(config);
        }
    }
}
