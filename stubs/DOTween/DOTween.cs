// Stand-in for DOTween (DG.Tweening), written for this project from what its code calls; not the
// package's code. Tweens take their start values on their first step and advance once per frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType { Yoyo, Incremental }
    public enum Ease { Linear, InOutQuad, OutQuad }
    public enum RotateMode { Fast, LocalAxisAdd }

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease
        internal bool relative, started;
        internal Action<bool> startup;      // takes the start value (argument: relative)
        internal Action<float, int> apply;  // eased position in the loop, incremental loops done
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        public static bool IsTweening(object targetOrId) => tweens.Exists(t => Equals(t.target, targetOrId));

        internal static Tweener Add(Component target, float duration, Action<bool> startup, Action<float, int> apply)
        {
            var t = new Tweener { target = target, duration = duration, startup = startup, apply = apply };
            tweens.Add(t);
            return t;
        }

        internal static int Kill(Component target) => tweens.RemoveAll(t => ReferenceEquals(t.target, target));

        internal static void EngineReset() => tweens.Clear();

        internal static void EngineStep(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!tweens.Contains(t)) continue; // killed during this step
                if (t.target is UnityEngine.Object o && o == null) { tweens.Remove(t); continue; }
                if (!t.started) { t.started = true; t.startup(t.relative); }
                t.elapsed += deltaTime;
                float d = Math.Max(t.duration, 1e-6f);
                int total = t.loops < 0 ? int.MaxValue : Math.Max(1, t.loops), done = (int)Math.Min(t.elapsed / d, int.MaxValue - 1);
                float p = t.elapsed / d - done;
                bool finished = done >= total;
                if (finished) { done = total - 1; p = 1; }
                if (t.loopType == LoopType.Yoyo && done % 2 == 1) p = 1 - p;
                t.apply(Eased(t.ease, p), t.loopType == LoopType.Incremental ? done : 0);
                if (finished) tweens.Remove(t);
            }
        }

        static float Eased(Ease ease, float p) => ease switch
        {
            Ease.InOutQuad => p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p),
            Ease.OutQuad => 1 - (1 - p) * (1 - p),
            _ => p,
        };
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>loops -1 repeats forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>The end value is taken as a change from the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component.</summary>
        public static int DOKill(this Component target) => DOTween.Kill(target);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0, change = 0;
            // This stub ignores SetRelative here, and in DOScale and DOJump as well: endValue is
            // always the absolute target, whereas DOTween treats it as an offset added to the
            // start value.
            return DOTween.Add(target, duration, rel => { from = target.localPosition.y; change = endValue - from; },
                (e, n) => { Vector3 p = target.localPosition; p.y = from + change * (n + e); target.localPosition = p; });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default, change = default;
            return DOTween.Add(target, duration, rel => { from = target.localScale; change = endValue - from; },
                (e, n) => target.localScale = from + change * (n + e));
        }

        /// <summary>Fast turns by the shortest way (each angle within 180 degrees, unless relative);
        /// LocalAxisAdd adds the rotation on local axes.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            Vector3 from = default, change = default;
            Quaternion fromQ = default;
            return DOTween.Add(target, duration, rel =>
            {
                from = target.localEulerAngles; fromQ = target.localRotation;
                change = rel || mode == RotateMode.LocalAxisAdd ? endValue : endValue - from;
                if (mode == RotateMode.Fast && !rel) change = new Vector3(Wrap(change.x), Wrap(change.y), Wrap(change.z));
            }, (e, n) =>
            {
                Quaternion add = Quaternion.Euler(change * (n + e));
                target.localRotation = mode == RotateMode.LocalAxisAdd ? fromQ * add : Quaternion.Euler(from + change * (n + e));
            });
        }

        /// <summary>Moves to the world position endValue while hopping numJumps times, jumpPower high.</summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            Vector3 from = default, change = default;
            return DOTween.Add(target, duration, rel => { from = target.position; change = endValue - from; }, (e, n) =>
            {
                float u = e * Math.Max(1, numJumps) % 1f;
                target.position = from + change * (n + e) + Vector3.up * (jumpPower * 4 * u * (1 - u));
            });
        }

        static float Wrap(float a) { a %= 360; return a > 180 ? a - 360 : a < -180 ? a + 360 : a; }
    }
}
