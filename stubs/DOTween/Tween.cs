// Stand-in for DOTween: tweens, callbacks, chain settings, DOTween.To, DOVirtual.DelayedCall and the frame runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>Reads the tweened value.</summary>
    public delegate T DOGetter<out T>();

    /// <summary>Writes the tweened value.</summary>
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    /// <summary>Called by a tween, e.g. when it completes.</summary>
    public delegate void TweenCallback();

    /// <summary>
    /// A running animation, advanced by TweenRunner once per engine frame. It starts playing when
    /// created and reads its start value on its first update.
    /// </summary>
    public class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool isIndependentUpdate;
        internal bool isPlaying = true;
        internal bool started;
        internal AnimationCurve easeCurve;
        internal TweenCallback onComplete;
        /// <summary>The object animated, or null for free tweens; once destroyed the tween stops.</summary>
        internal UnityEngine.Object target;
        /// <summary>Runs on the first update (reads start values).</summary>
        internal Action onStartup;
        /// <summary>Receives the eased progress (0 at start, the curve's value at 1 at the end).</summary>
        internal Action<float> apply;

        internal Tween(float duration, UnityEngine.Object target)
        {
            this.duration = duration;
            this.target = target;
            TweenRunner.Add(this);
        }

        /// <summary>Default ease is DOTween's OutQuad; SetEase(curve) replaces it.</summary>
        internal float Ease(float p)
        {
            if (easeCurve != null)
                return easeCurve.Evaluate(p);
            return 1f - (1f - p) * (1f - p);
        }

        internal void Update(float dt)
        {
            // A destroyed target stops the tween without completing it.
            if ((object)target != null && target == null)
            {
                isPlaying = false;
                return;
            }
            try
            {
                if (!started)
                {
                    started = true;
                    if (onStartup != null) onStartup();
                }
                elapsed += dt;
                bool done = elapsed >= duration;
                float p = done ? 1f : elapsed / duration;
                if (apply != null) apply(Ease(p));
                if (!done)
                    return;
                isPlaying = false;
                if (onComplete != null) onComplete();
            }
            catch (Exception e)
            {
                // Like DOTween's safe mode: the error is reported and the tween is dropped.
                isPlaying = false;
                Debug.LogWarning("DOTween stand-in: a tween was stopped by an error: " + e);
            }
        }
    }

    /// <summary>A tween that animates a value.</summary>
    public class Tweener : Tween
    {
        internal Tweener(float duration, UnityEngine.Object target) : base(duration, target) { }
    }

    /// <summary>Advances every tween once per engine frame (called by EngineHost after coroutines).</summary>
    internal static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        /// <summary>
        /// Updates the tweens in creation order. Ones created during this call (e.g. in an
        /// OnComplete) wait for the next frame.
        /// </summary>
        internal static void Tick(float scaledDt, float unscaledDt)
        {
            int count = tweens.Count;
            for (int i = 0; i < count && i < tweens.Count; i++)
            {
                Tween t = tweens[i];
                if (t.isPlaying)
                    t.Update(t.isIndependentUpdate ? unscaledDt : scaledDt);
            }
            tweens.RemoveAll(t => !t.isPlaying);
        }

        /// <summary>Kills every tween (EngineHost.Reset).</summary>
        internal static void Clear()
        {
            foreach (Tween t in tweens)
                t.isPlaying = false;
            tweens.Clear();
        }
    }

    /// <summary>Chain settings; each returns the tween it was given.</summary>
    public static class TweenSettingsExtensions
    {
        /// <summary>Maps normalized progress through the curve.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve;
            return t;
        }

        /// <summary>Sets the callback run once when the tween completes.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>true: the tween runs on unscaled time, ignoring Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }
    }

    /// <summary>Queries on a tween.</summary>
    public static class TweenExtensions
    {
        /// <summary>True until the tween completes or is killed.</summary>
        public static bool IsPlaying(this Tween t)
        {
            return t.isPlaying;
        }
    }

    /// <summary>Entry point.</summary>
    public static class DOTween
    {
        /// <summary>Nothing to set up: the runner is driven by the engine's frame.</summary>
        public static void Init()
        {
        }

        /// <summary>Tweens a float from the getter's value (read when the tween starts) to endValue.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return To(getter, setter, endValue, duration, null);
        }

        /// <summary>The same, stopped when target is destroyed (the one-axis shortcut tweens).</summary>
        internal static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, UnityEngine.Object target)
        {
            Tweener t = new Tweener(duration, target);
            float start = 0f;
            t.onStartup = () => start = getter();
            t.apply = e => setter(start + (endValue - start) * e);
            return t;
        }
    }

    /// <summary>Tweens with no target.</summary>
    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds of unscaled time.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            Tween t = new Tween(delay, null);
            t.isIndependentUpdate = true;
            t.onComplete = callback;
            return t;
        }
    }
}
