// Small working replacement of DOTween, written for running the project outside Unity: tweens, sequences,
// settings, controls and the Penner ease curves, advanced each frame by UnityEngine.HostLoop.Tick.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening.Core.Enums
{
    /// <summary>Life state of a tween.</summary>
    public enum TweenPhase
    {
        Waiting,
        Playing,
        Killed,
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T newValue);

    /// <summary>Keeps the root tweens and advances them once per host frame.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool subscribed;

        internal static void Add(Tween tween)
        {
            if (!subscribed)
            {
                subscribed = true;
                HostLoop.Tick += Update;
            }
            tweens.Add(tween);
        }

        private static void Update(float deltaTime)
        {
            // Tweens created during this update (in callbacks) start on the next frame.
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.parent == null && tween.phase != TweenPhase.Killed)
                {
                    try
                    {
                        tween.Advance(deltaTime);
                    }
                    catch (Exception exception)
                    {
                        // Safe mode: a failing tween is logged and killed; the others go on.
                        Debug.LogException(exception);
                        tween.KillNow(false);
                    }
                }
            }
            tweens.RemoveAll(t => t.phase == TweenPhase.Killed || t.parent != null);
        }

        internal static int KillByTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.parent == null && tween.phase != TweenPhase.Killed && ReferenceEquals(tween.target, target))
                {
                    tween.KillNow(complete);
                    count++;
                }
            }
            return count;
        }
    }
}

namespace DG.Tweening.Core.Easing
{
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public static class EaseManager
    {
        private const float HalfPi = MathF.PI / 2f;
        private const float TwoPi = MathF.PI * 2f;

        /// <summary>
        /// Eased progression (0 at time 0, 1 at time == duration; Back and Elastic go outside 0..1 in
        /// between). Back uses overshootOrAmplitude as its overshoot; Elastic uses it as amplitude and
        /// period as a fraction of the duration (0 for the default). A custom ease, when given, is used.
        /// </summary>
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration,
            float overshootOrAmplitude, float period)
        {
            if (customEase != null)
            {
                return customEase(time, duration, overshootOrAmplitude, period);
            }
            float p = duration <= 0f ? 1f : Math.Clamp(time / duration, 0f, 1f);
            float q = p * 2f;
            float s = overshootOrAmplitude;
            switch (easeType)
            {
                case Ease.Linear:
                    return p;
                case Ease.InSine:
                    return 1f - MathF.Cos(p * HalfPi);
                case Ease.OutSine:
                    return MathF.Sin(p * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * (MathF.Cos(MathF.PI * p) - 1f);
                case Ease.InQuad:
                    return p * p;
                case Ease.Unset:
                case Ease.OutQuad:
                    return -p * (p - 2f);
                case Ease.InOutQuad:
                    return q < 1f ? 0.5f * q * q : -0.5f * ((q - 1f) * (q - 3f) - 1f);
                case Ease.InCubic:
                    return p * p * p;
                case Ease.OutCubic:
                    return Pow(p - 1f, 3) + 1f;
                case Ease.InOutCubic:
                    return q < 1f ? 0.5f * Pow(q, 3) : 0.5f * (Pow(q - 2f, 3) + 2f);
                case Ease.InQuart:
                    return Pow(p, 4);
                case Ease.OutQuart:
                    return 1f - Pow(p - 1f, 4);
                case Ease.InOutQuart:
                    return q < 1f ? 0.5f * Pow(q, 4) : -0.5f * (Pow(q - 2f, 4) - 2f);
                case Ease.InQuint:
                    return Pow(p, 5);
                case Ease.OutQuint:
                    return Pow(p - 1f, 5) + 1f;
                case Ease.InOutQuint:
                    return q < 1f ? 0.5f * Pow(q, 5) : 0.5f * (Pow(q - 2f, 5) + 2f);
                case Ease.InExpo:
                    return p <= 0f ? 0f : MathF.Pow(2f, 10f * (p - 1f));
                case Ease.OutExpo:
                    return p >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * p);
                case Ease.InOutExpo:
                    if (p <= 0f || p >= 1f)
                    {
                        return p;
                    }
                    return q < 1f ? 0.5f * MathF.Pow(2f, 10f * (q - 1f)) : 0.5f * (2f - MathF.Pow(2f, -10f * (q - 1f)));
                case Ease.InCirc:
                    return 1f - MathF.Sqrt(1f - p * p);
                case Ease.OutCirc:
                    return MathF.Sqrt(1f - (p - 1f) * (p - 1f));
                case Ease.InOutCirc:
                    return q < 1f ? -0.5f * (MathF.Sqrt(1f - q * q) - 1f) : 0.5f * (MathF.Sqrt(1f - (q - 2f) * (q - 2f)) + 1f);
                case Ease.InBack:
                    return p * p * ((s + 1f) * p - s);
                case Ease.OutBack:
                    return Pow(p - 1f, 2) * ((s + 1f) * (p - 1f) + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f;
                    return q < 1f
                        ? 0.5f * (q * q * ((s + 1f) * q - s))
                        : 0.5f * (Pow(q - 2f, 2) * ((s + 1f) * (q - 2f) + s) + 2f);
                case Ease.InElastic:
                case Ease.OutElastic:
                case Ease.InOutElastic:
                    return Elastic(easeType, p, s, period);
                case Ease.InBounce:
                    return 1f - OutBounce(1f - p);
                case Ease.OutBounce:
                    return OutBounce(p);
                case Ease.InOutBounce:
                    return p < 0.5f ? 0.5f * (1f - OutBounce(1f - q)) : 0.5f * OutBounce(q - 1f) + 0.5f;
                default:
                    return p;
            }
        }

        private static float Pow(float value, int power)
        {
            float result = 1f;
            for (int i = 0; i < power; i++)
            {
                result *= value;
            }
            return result;
        }

        private static float Elastic(Ease easeType, float p, float amplitude, float period)
        {
            if (p <= 0f || p >= 1f)
            {
                return p;
            }
            bool inOut = easeType == Ease.InOutElastic;
            if (period <= 0f)
            {
                period = inOut ? 0.45f : 0.3f;
            }
            float shift;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                shift = period / 4f;
            }
            else
            {
                shift = period / TwoPi * MathF.Asin(1f / amplitude);
            }
            if (easeType == Ease.InElastic)
            {
                float r = p - 1f;
                return -(amplitude * MathF.Pow(2f, 10f * r) * MathF.Sin((r - shift) * TwoPi / period));
            }
            if (easeType == Ease.OutElastic)
            {
                return amplitude * MathF.Pow(2f, -10f * p) * MathF.Sin((p - shift) * TwoPi / period) + 1f;
            }
            float t = p * 2f - 1f;
            float wave = amplitude * MathF.Sin((t - shift) * TwoPi / period);
            return t < 0f ? -0.5f * MathF.Pow(2f, 10f * t) * wave : 0.5f * MathF.Pow(2f, -10f * t) * wave + 1f;
        }

        private static float OutBounce(float p)
        {
            if (p < 1f / 2.75f)
            {
                return 7.5625f * p * p;
            }
            if (p < 2f / 2.75f)
            {
                p -= 1.5f / 2.75f;
                return 7.5625f * p * p + 0.75f;
            }
            if (p < 2.5f / 2.75f)
            {
                p -= 2.25f / 2.75f;
                return 7.5625f * p * p + 0.9375f;
            }
            p -= 2.625f / 2.75f;
            return 7.5625f * p * p + 0.984375f;
        }
    }
}

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental,
    }

    public enum RotateMode
    {
        FastBeyond360 = 1,
    }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal TweenPhase phase = TweenPhase.Waiting;
        internal Sequence parent;
        internal float delay;
        internal float elapsed;
        internal TweenCallback onComplete;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        /// <summary>Advances by deltaTime; returns the time left over once the tween has ended.</summary>
        internal abstract float Advance(float deltaTime);

        /// <summary>Jumps to the end, calls OnComplete and kills the tween.</summary>
        internal abstract void CompleteNow();

        internal virtual void KillNow(bool complete)
        {
            if (complete)
            {
                CompleteNow();
            }
            phase = TweenPhase.Killed;
        }

        protected void FinishAndKill()
        {
            try
            {
                onComplete?.Invoke();
            }
            finally
            {
                phase = TweenPhase.Killed;
            }
        }
    }

    /// <summary>A tween of one value from its start (captured after the delay) to an end value.</summary>
    public abstract class Tweener : Tween
    {
        private const float DefaultOvershoot = 1.70158f;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal bool isRelative;
        internal bool isSpeedBased;

        /// <summary>Captures the start and end values; returns the distance between them.</summary>
        protected abstract float Startup();

        /// <summary>Sets the value at an eased progression, in the given (incremental) loop.</summary>
        protected abstract void Apply(float progression, int loop);

        private bool TargetDestroyed()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        private bool Start()
        {
            if (TargetDestroyed())
            {
                phase = TweenPhase.Killed;
                return false;
            }
            if (phase == TweenPhase.Waiting)
            {
                phase = TweenPhase.Playing;
                float distance = Startup();
                if (isSpeedBased)
                {
                    duration = duration > 0f ? distance / duration : 0f;
                }
            }
            return true;
        }

        internal override float Advance(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return 0f;
            }
            if (!Start())
            {
                return 0f;
            }
            float time = elapsed - delay;
            if (loops >= 0 && time >= duration * loops)
            {
                CompleteNow();
                return time - duration * loops;
            }
            if (duration <= 0f)
            {
                ApplyLoopEnd(0);
                return 0f;
            }
            int loop = (int)(time / duration);
            float local = time - loop * duration;
            bool backward = loopType == LoopType.Yoyo && loop % 2 == 1;
            float eased = EaseManager.Evaluate(easeType, null, backward ? duration - local : local, duration, DefaultOvershoot, 0f);
            Apply(eased, loopType == LoopType.Incremental ? loop : 0);
            return 0f;
        }

        internal override void CompleteNow()
        {
            if (phase == TweenPhase.Killed || !Start())
            {
                return;
            }
            // With infinite loops (-1), this stub sets the end of the loop reached so far and then
            // kills the tween, whereas DOTween's Complete has no effect on infinitely looping
            // tweens.
            int lastLoop = loops >= 0 ? Math.Max(loops - 1, 0) : (duration > 0f ? (int)((elapsed - delay) / duration) : 0);
            ApplyLoopEnd(Math.Max(lastLoop, 0));
            FinishAndKill();
        }

        private void ApplyLoopEnd(int loop)
        {
            bool backward = loopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(backward ? 0f : 1f, loopType == LoopType.Incremental ? loop : 0);
        }
    }

    /// <summary>Value arithmetic for the generic value tween.</summary>
    internal sealed class ValueOps<T>
    {
        public Func<T, T, float, T> lerpUnclamped;
        public Func<T, T, T> add;
        public Func<T, T, float> distance;
    }

    internal static class ValueOps
    {
        public static readonly ValueOps<float> Float = new ValueOps<float>
        {
            lerpUnclamped = (a, b, t) => a + (b - a) * t,
            add = (a, b) => a + b,
            distance = (a, b) => Math.Abs(b - a),
        };

        public static readonly ValueOps<Vector2> Vector2 = new ValueOps<Vector2>
        {
            lerpUnclamped = (a, b, t) => new UnityEngine.Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t),
            add = (a, b) => new UnityEngine.Vector2(a.x + b.x, a.y + b.y),
            distance = (a, b) => MathF.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y)),
        };

        public static readonly ValueOps<Vector3> Vector3 = new ValueOps<Vector3>
        {
            lerpUnclamped = (a, b, t) => new UnityEngine.Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t),
            add = (a, b) => new UnityEngine.Vector3(a.x + b.x, a.y + b.y, a.z + b.z),
            distance = (a, b) => MathF.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y) + (b.z - a.z) * (b.z - a.z)),
        };

        public static readonly ValueOps<Color> Color = new ValueOps<Color>
        {
            lerpUnclamped = (a, b, t) => new UnityEngine.Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
            add = (a, b) => new UnityEngine.Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            distance = (a, b) => MathF.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a)),
        };
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T endValue;
        private readonly ValueOps<T> ops;
        private readonly Func<T, T, T> adjustEnd;
        private T from;
        private T to;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            ValueOps<T> ops, Func<T, T, T> adjustEnd = null)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.ops = ops;
            this.adjustEnd = adjustEnd;
        }

        protected override float Startup()
        {
            from = getter();
            to = isRelative ? ops.add(from, endValue) : endValue;
            if (adjustEnd != null)
            {
                to = adjustEnd(from, to);
            }
            return ops.distance(from, to);
        }

        protected override void Apply(float progression, int loop)
        {
            // Incremental loop n runs from start + n * change to start + (n + 1) * change.
            setter(ops.lerpUnclamped(from, to, loop + progression));
        }
    }

    /// <summary>Moves a Vector3 randomly around its start value (strength per axis), ending on it.</summary>
    internal sealed class ShakeTweener : Tweener
    {
        private readonly DOGetter<Vector3> getter;
        private readonly DOSetter<Vector3> setter;
        private readonly Vector3 strength;
        private readonly int vibrato;
        private readonly float randomness;
        private readonly bool snapping;
        private readonly bool fadeOut;
        private Vector3 start;
        private Vector3[] offsets;

        internal ShakeTweener(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration,
            Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.duration = duration;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            this.snapping = snapping;
            this.fadeOut = fadeOut;
        }

        protected override float Startup()
        {
            start = getter();
            int count = Math.Max(2, (int)(vibrato * duration));
            offsets = new Vector3[count];
            float mix = Math.Clamp(randomness / 180f, 0f, 1f);
            Vector3 direction = RandomDirection();
            for (int i = 0; i < count - 1; i++)
            {
                float fade = fadeOut ? (float)(count - i) / count : 1f;
                offsets[i] = new Vector3(direction.x * strength.x * fade, direction.y * strength.y * fade, direction.z * strength.z * fade);
                // Each next point goes back across the start, turned by up to the randomness.
                Vector3 back = ValueOps.Vector3.lerpUnclamped(default, direction, -1f);
                direction = Normalized(ValueOps.Vector3.lerpUnclamped(back, RandomDirection(), mix));
            }
            offsets[count - 1] = default;
            return 0f;
        }

        protected override void Apply(float progression, int loop)
        {
            float position = Math.Clamp(progression, 0f, 1f) * offsets.Length;
            int index = Math.Min((int)position, offsets.Length - 1);
            Vector3 previous = index == 0 ? default : offsets[index - 1];
            Vector3 offset = ValueOps.Vector3.lerpUnclamped(previous, offsets[index], Math.Min(position - index, 1f));
            if (snapping)
            {
                offset = new Vector3(MathF.Round(offset.x), MathF.Round(offset.y), MathF.Round(offset.z));
            }
            setter(ValueOps.Vector3.add(start, offset));
        }

        private static Vector3 RandomDirection()
        {
            Vector3 direction;
            do
            {
                direction = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            }
            while (ValueOps.Vector3.distance(default, direction) < 0.01f);
            return Normalized(direction);
        }

        private static Vector3 Normalized(Vector3 v)
        {
            float length = ValueOps.Vector3.distance(default, v);
            return length < 1e-5f ? new Vector3(1f, 0f, 0f) : ValueOps.Vector3.lerpUnclamped(default, v, 1f / length);
        }
    }

    /// <summary>Runs its appended tweens one after another.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> children = new List<Tween>();
        private int current;

        internal Sequence()
        {
        }

        internal override float Advance(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
            {
                return 0f;
            }
            phase = TweenPhase.Playing;
            // Time left over by a finished tween carries into the next one.
            float time = Math.Min(deltaTime, elapsed - delay);
            for (; current < children.Count; current++)
            {
                Tween child = children[current];
                if (child.phase == TweenPhase.Killed)
                {
                    continue;
                }
                time = child.Advance(time);
                if (child.phase != TweenPhase.Killed)
                {
                    return 0f;
                }
            }
            FinishAndKill();
            return time;
        }

        internal override void CompleteNow()
        {
            if (phase == TweenPhase.Killed)
            {
                return;
            }
            for (; current < children.Count; current++)
            {
                children[current].CompleteNow();
            }
            FinishAndKill();
        }

        internal override void KillNow(bool complete)
        {
            base.KillNow(complete);
            foreach (Tween child in children)
            {
                child.phase = TweenPhase.Killed;
            }
        }

        public Sequence Append(Tween tween)
        {
            if (tween != null)
            {
                tween.parent = this;
                children.Add(tween);
            }
            return this;
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(null, getter, setter, endValue, duration, ValueOps.Float);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(null, getter, setter, endValue, duration, ValueOps.Vector3);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>Unset keeps the default ease (OutQuad).</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // This stub ignores the ease on a Sequence, unlike DOTween, which eases a whole
            // sequence's timeline.
            if (t is Tweener tweener)
            {
                tweener.easeType = ease == Ease.Unset ? Ease.OutQuad : ease;
            }
            return t;
        }

        /// <summary>-1 loops forever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // This stub ignores the loops on a Sequence, so the sequence plays once, unlike
            // DOTween, which loops sequences too.
            if (t is Tweener tweener)
            {
                tweener.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
                tweener.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>The end value is added to the start value.</summary>
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (t is Tweener tweener)
            {
                tweener.isRelative = isRelative;
            }
            return t;
        }

        /// <summary>The duration is read as units per second.</summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            if (t is Tweener tweener)
            {
                tweener.isSpeedBased = isSpeedBased;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    /// <summary>Controls; safe to call on a null tween.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && t.phase != TweenPhase.Killed)
            {
                t.KillNow(complete);
            }
        }

        public static void Complete(this Tween t)
        {
            if (t != null && t.phase != TweenPhase.Killed)
            {
                t.CompleteNow();
            }
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.phase != TweenPhase.Killed;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.IsActive();
        }
    }
}
