// Stands in for DOTween's shortcut extensions (ShortcutExtensions, DOTweenModuleUI) on engine objects.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static readonly System.Random random = new System.Random(0);

        static float[] A(Vector3 v) { return new[] { v.x, v.y, v.z }; }
        static Vector3 V(float[] a) { return new Vector3(a[0], a[1], a[2]); }

        internal static Tweener To(object target, float duration, float[] start, float[] end, Action<float[]> set)
        {
            return TweenManager.Add(new Tweener { target = target, duration = duration, start = start, end = end, set = set });
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.ForTarget(target, t => { if (complete) t.Complete(); t.active = false; });
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return TweenManager.ForTarget(target, t => t.Complete());
        }

        public static int DORestart(this Component target, bool includeDelay = true)
        {
            return TweenManager.ForTarget(target, t => t.Restart());
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, A(target.localScale), A(endValue), a => target.localScale = V(a));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(target, duration, A(target.localPosition), A(endValue), a => target.localPosition = V(a));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return To(target, duration, new[] { target.localPosition.y }, new[] { endValue }, a =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, a[0], p.z);
            });
        }

        // Fast: each angle takes the short way round; FastBeyond360: goes to the angles as given,
        // full turns included; SetRelative turns by the given angles.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            float[] s = A(target.rotation.eulerAngles), e = A(endValue);
            if (mode == RotateMode.Fast)
                for (int i = 0; i < 3; i++) e[i] = s[i] + ((e[i] - s[i]) % 360 + 540) % 360 - 180;
            Tweener t = To(target, duration, s, e, a => target.rotation = Quaternion.Euler(a[0], a[1], a[2]));
            t.by = A(endValue);
            return t;
        }

        // Swings towards punch and back vibrato times, fading out; elasticity scales the back swings.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            float[] s = A(target.localScale), p = A(punch);
            float back = Math.Min(elasticity, 1);
            Tweener t = To(target, duration, s, s, a => target.localScale = V(a));
            t.offset = x =>
            {
                float k = (float)Math.Sin(x * Math.PI * vibrato) * (1 - x);
                if (k < 0) k *= back;
                return new[] { p[0] * k, p[1] * k, p[2] * k };
            };
            return t;
        }

        // Moves through vibrato-per-second random points in the XY plane, then back to the start.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var points = new float[n + 1][];
            points[0] = points[n] = new float[3];
            for (int i = 1; i < n; i++)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                float r = fadeOut ? strength * (n - i) / n : strength;
                points[i] = new[] { (float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, 0f };
            }
            float[] s = A(target.localPosition);
            Tweener t = To(target, duration, s, s, a => target.localPosition = V(a));
            t.offset = x =>
            {
                int i = Math.Min((int)(x * n), n - 1);
                float u = x * n - i;
                float[] a = points[i], b = points[i + 1];
                return new[] { a[0] + (b[0] - a[0]) * u, a[1] + (b[1] - a[1]) * u, 0f };
            };
            return t;
        }

        public static Tweener DOVector(this Material target, Vector4 endValue, string property, float duration)
        {
            Vector4 v = target.GetVector(property);
            return To(target, duration, new[] { v.x, v.y, v.z, v.w }, new[] { endValue.x, endValue.y, endValue.z, endValue.w },
                a => target.SetVector(property, new Vector4(a[0], a[1], a[2], a[3])));
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.To(target, duration, new[] { target.alpha }, new[] { endValue }, a => target.alpha = a[0]);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.To(target, duration, new[] { target.color.a }, new[] { endValue }, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a[0]);
            });
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.To(target, duration, new[] { target.anchoredPosition.x }, new[] { endValue }, a =>
                target.anchoredPosition = new Vector2(a[0], target.anchoredPosition.y));
        }
    }
}
