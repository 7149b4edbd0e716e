// Small working replacement of DOTween, written for running the project outside Unity: the shortcut
// extension methods (tweens targeting engine objects) that the project calls.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener FloatTween(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(target, getter, setter, endValue, duration, ValueOps.Float);
        }

        private static Tweener ColorTween(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(target, getter, setter, endValue, duration, ValueOps.Color);
        }

        private static Tweener Vector3Tween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, getter, setter, endValue, duration, ValueOps.Vector3);
        }

        public static Tweener DOColor(this Light target, Color endValue, float duration)
        {
            return ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return FloatTween(target, () => target.intensity, x => target.intensity = x, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return FloatTween(target, () => target.color.a, x =>
            {
                Color color = target.color;
                color.a = x;
                target.color = color;
            }, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return FloatTween(target, () => target.fillAmount, x => target.fillAmount = Math.Clamp(x, 0f, 1f), endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return FloatTween(target, () => target.alpha, x => target.alpha = x, endValue, duration);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return FloatTween(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Vector3Tween(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return FloatTween(target, () => target.localScale.x, x =>
            {
                Vector3 scale = target.localScale;
                scale.x = x;
                target.localScale = scale;
            }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return FloatTween(target, () => target.localScale.y, x =>
            {
                Vector3 scale = target.localScale;
                scale.y = x;
                target.localScale = scale;
            }, endValue, duration);
        }

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
        {
            return FloatTween(target, () => target.localScale.z, x =>
            {
                Vector3 scale = target.localScale;
                scale.z = x;
                target.localScale = scale;
            }, endValue, duration);
        }

        /// <summary>Rotates the local euler angles, each axis the short way round.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localEulerAngles, x => target.localEulerAngles = x,
                endValue, duration, ValueOps.Vector3,
                (from, to) => new Vector3(from.x + DeltaAngle(from.x, to.x), from.y + DeltaAngle(from.y, to.y), from.z + DeltaAngle(from.z, to.z)));
        }

        /// <summary>
        /// Rotates by the given euler angles, applying each frame only the change since the last one,
        /// so several of these tweens on one transform add together.
        /// </summary>
        public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode)
        {
            // This stub ignores the mode argument, whereas DOTween's DOBlendableRotateBy uses the
            // given rotate mode.
            Vector3 applied = default;
            return new ValueTweener<Vector3>(target, () => applied, x =>
            {
                target.localRotation = target.localRotation * Quaternion.Inverse(Quaternion.Euler(applied)) * Quaternion.Euler(x);
                applied = x;
            }, byValue, duration, ValueOps.Vector3);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<Vector2>(target, () => target.sizeDelta, x =>
            {
                target.sizeDelta = snapping ? new Vector2(MathF.Round(x.x), MathF.Round(x.y)) : x;
            }, endValue, duration, ValueOps.Vector2);
        }

        /// <summary>Shakes the local position around its start (strength in units per axis), ending on it.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool snapping, bool fadeOut)
        {
            return new ShakeTweener(target, () => target.localPosition, x => target.localPosition = x, duration,
                strength, vibrato, randomness, snapping, fadeOut);
        }

        /// <summary>Shakes the local euler angles around their start (strength in degrees per axis), ending on them.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool fadeOut)
        {
            return new ShakeTweener(target, () => target.localEulerAngles, x => target.localEulerAngles = x, duration,
                strength, vibrato, randomness, false, fadeOut);
        }

        /// <summary>Kills every tween whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }

        /// <summary>Kills every tween whose target is this material; returns how many.</summary>
        public static int DOKill(this Material target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }

        private static float DeltaAngle(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }
            return delta;
        }
    }
}
