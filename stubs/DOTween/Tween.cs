// Stand-in for DOTween (DG.Tweening): a tween moves a value from where it is when it starts (after its delay)
// to an end value over a duration, eased, looped, relative or speed-based as set, and calls its OnStart,
// OnUpdate and OnComplete callbacks. Tweens play as soon as they are made and advance once a frame with the
// engine stand-in's Time; a finished or killed tween is dropped. A Sequence plays the tweens inserted into it
// at their positions on its own timeline.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InOutSine, OutQuad, InOutQuad, OutCubic, OutBack, OutBounce }

    public enum LoopType { Restart, Yoyo }

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool speedBased, relative, unscaledTime, started, complete, killed;
        internal Sequence parent;
        internal TweenCallback onStart, onUpdate, onComplete;
        float elapsed;

        protected Tween()
        {
            TweenRunner.Add(this);
        }

        public bool IsActive() => !killed && !complete;

        public Tween Play() => this;

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !this.complete) GoTo(float.MaxValue);
            killed = true;
        }

        public CustomYieldInstruction WaitForCompletion() => new WaitUntil(() => !IsActive());

        // Called by the runner for a tween that is not inside a sequence.
        internal void Advance(float deltaTime)
        {
            elapsed += deltaTime;
            GoTo(elapsed);
        }

        // Puts the tween where it is at the given time since it began playing, its delay included.
        internal void GoTo(float time)
        {
            if (killed || complete || time < delay) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float position = time - delay;
            bool done = duration <= 0f || (loops >= 0 && position >= duration * loops);
            int loop = 0;
            float t = 1f;
            if (done)
                loop = Math.Max(loops, 1) - 1;
            else
            {
                loop = (int)(position / duration);
                t = (position - loop * duration) / duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            Render(t);
            onUpdate?.Invoke();
            if (done)
            {
                complete = true;
                onComplete?.Invoke();
            }
        }

        internal abstract void Startup();

        // Shows the tween at t (0 = start, 1 = end) of one loop.
        internal abstract void Render(float t);

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.OutBack:
                    const float c1 = 1.70158f;
                    return 1f + (c1 + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
                case Ease.OutBounce:
                    const float n = 7.5625f, d = 2.75f;
                    if (t < 1f / d) return n * t * t;
                    if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
                    if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
                    return n * (t -= 2.625f / d) * t + 0.984375f;
                default:
                    return t;
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener() { }

        internal Action startup;
        internal Action<float> render;

        internal override void Startup() => startup?.Invoke();

        internal override void Render(float t) => render(Evaluate(ease, t));
    }

    // A tween of a value of type T between the value the getter gives at start and the end value.
    public sealed class TweenerCore<T> : Tweener
    {
        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance)
        {
            this.duration = duration;
            T start = default, end = endValue;
            startup = () =>
            {
                start = getter();
                if (relative) end = add(start, endValue);
                if (speedBased) this.duration = duration > 0f ? distance(start, end) / duration : 0f;
            };
            render = t => setter(lerp(start, end, t));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> children = new List<(float, Tween)>();

        public Sequence Insert(float atPosition, Tween t)
        {
            t.parent = this;
            children.Add((atPosition, t));
            duration = Math.Max(duration, atPosition + t.delay + (t.loops > 0 ? t.duration * t.loops : 0f));
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void Render(float t)
        {
            foreach (var (at, tween) in children)
                tween.GoTo(t * duration - at);
        }
    }

    public static class DOTween
    {
        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => Math.Abs(b - a));

        public static TweenerCore<int> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b, (a, b) => Math.Abs(b - a));

        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => (b - a).magnitude);

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => (b - a).magnitude);

        public static Sequence Sequence() => new Sequence();

        // Kills the playing tweens whose target is the given object; returns how many.
        public static int Kill(object targetOrId, bool complete = false) => TweenRunner.Kill(targetOrId, complete);
    }

    // Advances the playing tweens once a frame.
    class TweenRunner : MonoBehaviour
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static TweenRunner instance;

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
            if (instance) return;
            var go = new GameObject("[DOTween]");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<TweenRunner>();
        }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.IsActive() && Equals(t.target, target))
                {
                    t.Kill(complete);
                    count++;
                }
            return count;
        }

        void Update()
        {
            foreach (Tween t in tweens.ToArray())
                if (t.parent == null) t.Advance(t.unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            tweens.RemoveAll(t => !t.IsActive() || (t.parent != null && !t.parent.IsActive()));
        }
    }
}
