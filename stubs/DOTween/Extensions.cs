// Stand-in for DOTween (DG.Tweening): the settings and shortcut extension methods the game calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Both SetEase overloads ignore the ease and return the tween unchanged, unlike DOTween,
        /// which applies it.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            // A target that is not a UnityEngine.Object becomes null in this stub, while DOTween
            // keeps any object as the target.
            t.target = target as UnityEngine.Object;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.playing = true;
            return t;
        }

        public static T Goto<T>(this T t, float to, bool andPlay = false) where T : Tween
        {
            t.Goto(to);
            t.playing = andPlay;
            return t;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenWait(t);
        }

        private class TweenWait : CustomYieldInstruction
        {
            private readonly Tween tween;

            public TweenWait(Tween tween)
            {
                this.tween = tween;
            }

            public override bool keepWaiting
            {
                get { return !this.tween.killed; }
            }
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener To(Component target, float duration, Func<Vector3> getter, Action<Vector3> setter, Vector3 end)
        {
            return new Tweener(target, duration, getter, setter, (s, p) => s + (end - s) * p);
        }

        public static Tweener DOMove(this Transform t, Vector3 end, float duration)
        {
            return To(t, duration, () => t.position, v => t.position = v, end);
        }

        public static Tweener DOMoveX(this Transform t, float end, float duration)
        {
            return To(t, duration, () => t.position, v => t.position = new Vector3(v.x, t.position.y, t.position.z), new Vector3(end, 0, 0));
        }

        public static Tweener DOMoveY(this Transform t, float end, float duration)
        {
            return To(t, duration, () => t.position, v => t.position = new Vector3(t.position.x, v.y, t.position.z), new Vector3(0, end, 0));
        }

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
        {
            return To(t, duration, () => t.localPosition, v => t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z), new Vector3(0, end, 0));
        }

        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
        {
            return To(t, duration, () => t.localScale, v => t.localScale = v, end);
        }

        /// <summary>
        /// The RotateMode argument is ignored in this stub; DOTween uses it to decide how the
        /// rotation is applied.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode)
        {
            Vector3 done = Vector3.zero;
            return To(t, duration, () => Vector3.zero, v => { t.Rotate(v - done); done = v; }, end);
        }

        /// <summary>
        /// The elasticity argument is ignored here, unlike DOTween, where it sets how far the punch
        /// swings back past the start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return new Tweener(t, duration, () => t.localScale, v => t.localScale = v, (s, p) => s + punch * ((1 - p) * (float)Math.Sin(p * Math.PI * vibrato)));
        }

        /// <summary>
        /// pathType, pathMode, resolution and gizmoColor are ignored and the path is followed in
        /// straight segments, whereas DOTween can follow a curved path.
        /// </summary>
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution, Color gizmoColor)
        {
            return new Tweener(t, duration, () => t.position, v => t.position = v, (s, p) =>
            {
                float left = p * Vector3.Distance(s, path[0]);
                for (int i = 1; i < path.Length; i++)
                {
                    left += p * Vector3.Distance(path[i - 1], path[i]);
                }
                Vector3 from = s;
                foreach (Vector3 to in path)
                {
                    float length = Vector3.Distance(from, to);
                    if (left <= length && length > 0)
                    {
                        return from + (to - from) * (left / length);
                    }
                    left -= length;
                    from = to;
                }
                return from;
            });
        }

        public static Tweener DOFade(this CanvasGroup g, float end, float duration)
        {
            return To(g, duration, () => new Vector3(g.alpha, 0, 0), v => g.alpha = v.x, new Vector3(end, 0, 0));
        }

        public static Tweener DOFade(this Graphic g, float end, float duration)
        {
            return To(g, duration, () => new Vector3(g.color.a, 0, 0), v => g.color = new Color(g.color.r, g.color.g, g.color.b, v.x), new Vector3(end, 0, 0));
        }

        public static void DOKill(this Component target, bool complete = false)
        {
            DOTween.Tweens.FindAll(t => t.target == target).ForEach(t => t.Kill(complete));
        }

        public static void DOComplete(this Component target)
        {
            DOTween.Tweens.FindAll(t => t.target == target && t.loops >= 0).ForEach(t => t.Kill(true));
        }

        public static void DOPause(this Component target)
        {
            DOTween.Tweens.FindAll(t => t.target == target).ForEach(t => t.playing = false);
        }

        public static void DOPlay(this Component target)
        {
            DOTween.Tweens.FindAll(t => t.target == target).ForEach(t => t.playing = true);
        }
    }
}
