// Stands in for DOTween (DG.Tweening): tweens, their per-frame manager, easing and the tween extensions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, InOutQuad, InOutSine, OutBack, InOutBack, OutBounce }
    public enum LoopType { Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1, loopsDone;     // every loop is Yoyo; -1 loops forever
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool active = true;
        internal float[] start, end, by;       // values at 0 and 1; DORotate's end value as given (for SetRelative)
        internal Func<float, float[]> offset;  // punch/shake: start + offset (their end is their start)
        internal Action<float[]> set;

        // p: progress 0..1 within a loop
        internal void Apply(float p)
        {
            if (p <= 0 || p >= 1) { set(p <= 0 ? start : end); return; }
            float e = Evaluate(p);
            float[] o = offset != null ? offset(e) : null;
            float[] v = new float[start.Length];
            for (int i = 0; i < v.Length; i++)
                v[i] = start[i] + (o != null ? o[i] : (end[i] - start[i]) * e);
            set(v);
        }

        internal void Update(float dt)
        {
            elapsed += dt;
            if (duration <= 0) { Finish(); return; }
            while (elapsed >= duration)
            {
                loopsDone++;
                if (loops >= 0 && loopsDone >= loops) { Finish(); return; }
                elapsed -= duration;
            }
            float f = elapsed / duration;
            Apply(loopsDone % 2 == 1 ? 1 - f : f);
        }

        internal void Finish()
        {
            Apply(loops % 2 == 0 ? 0 : 1);
            active = false;
        }

        internal void Restart()
        {
            elapsed = 0;
            loopsDone = 0;
            Apply(0);
        }

        float Evaluate(float p)
        {
            float s = overshoot;
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InOutQuad: return p < 0.5f ? 2 * p * p : -1 + (4 - 2 * p) * p;
                case Ease.InOutSine: return (float)(1 - Math.Cos(Math.PI * p)) / 2;
                case Ease.OutBack: p -= 1; return p * p * ((s + 1) * p + s) + 1;
                case Ease.InOutBack:
                    s *= 1.525f; p *= 2;
                    if (p < 1) return p * p * ((s + 1) * p - s) / 2;
                    p -= 2; return (p * p * ((s + 1) * p + s) + 2) / 2;
                case Ease.OutBounce:
                    if (p < 1 / 2.75f) return 7.5625f * p * p;
                    if (p < 2 / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
                    if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
                    p -= 2.625f / 2.75f; return 7.5625f * p * p + 0.984375f;
                default: return p * (2 - p);
            }
        }
    }

    public class Tweener : Tween { }

    // Steps every live tween once per engine frame, after the Updates and coroutines.
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static float lastTime;

        static TweenManager() { Host.Tick += Update; }

        internal static Tweener Add(Tweener t)
        {
            tweens.Add(t);
            return t;
        }

        // Runs act on each live tween of target; returns how many.
        internal static int ForTarget(object target, Action<Tween> act)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && t.target == target) { act(t); n++; }
            return n;
        }

        static void Update()
        {
            if (Time.time < lastTime) tweens.Clear(); // Host.Reset
            lastTime = Time.time;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.target is UnityEngine.Object o && o == null) t.active = false;
                if (t.active) t.Update(Time.deltaTime);
            }
            tweens.RemoveAll(t => !t.active);
        }
    }

    class WaitForTween : YieldInstruction
    {
        readonly Tween tween;
        internal WaitForTween(Tween tween) { this.tween = tween; }
        internal override bool KeepWaiting { get { return tween.active; } }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t.SetEase(ease, 1.70158f); }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            for (int i = 0; i < t.end.Length; i++) t.end[i] = t.start[i] + t.by[i];
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static YieldInstruction WaitForCompletion(this Tween t) { return new WaitForTween(t); }

        public static bool IsActive(this Tween t) { return t.active; }

        // Infinite loops never complete.
        public static void Complete(this Tween t)
        {
            if (t.active && t.loops >= 0) t.Finish();
        }
    }
}
