// Stand-in for DOTween (DG.Tweening): tweens, sequences and the engine component that advances them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween defines many more eases than these six.
    /// </summary>
    public enum Ease { Linear, InOutSine, InCubic, OutCubic, InBack, OutBack }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { LocalAxisAdd }

    public enum PathType { CatmullRom }

    public enum PathMode { Ignore }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        public float timeScale = 1;
        internal UnityEngine.Object target;
        internal float duration, delay, elapsed, lastPos = -1;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool playing = true, killed;
        internal TweenCallback onComplete, onUpdate;

        protected Tween()
        {
            DOTween.Add(this);
        }

        internal float FullDuration
        {
            get { return this.duration * this.loops; }
        }

        protected abstract void Apply(float progress);

        internal bool Step(float pos)
        {
            bool done = this.duration <= 0 || (this.loops >= 0 && pos >= this.FullDuration);
            int loop = done ? Math.Max(this.loops, 1) - 1 : (int)(pos / this.duration);
            float t = done ? this.duration : pos - loop * this.duration;
            if (this.loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                t = this.duration - t;
            }
            this.Apply(this.duration > 0 ? t / this.duration : 1);
            if (this.killed)
            {
                return false;
            }
            if (this.onUpdate != null)
            {
                this.onUpdate();
            }
            return done;
        }

        internal void Update(float deltaTime)
        {
            if (!this.playing || this.killed)
            {
                return;
            }
            this.elapsed += deltaTime * this.timeScale;
            if (this.elapsed >= this.delay && this.Step(this.elapsed - this.delay))
            {
                this.Finish();
            }
        }

        internal void Goto(float to)
        {
            this.elapsed = this.delay + to;
            if (this.Step(to))
            {
                this.Finish();
            }
        }

        internal void Kill(bool complete)
        {
            if (complete && this.loops >= 0)
            {
                this.Goto(this.FullDuration);
            }
            this.killed = true;
            DOTween.Tweens.Remove(this);
        }

        private void Finish()
        {
            if (this.killed)
            {
                return;
            }
            this.Kill(false);
            if (this.onComplete != null)
            {
                this.onComplete();
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly Func<Vector3> getter;
        private readonly Action<Vector3> setter;
        private readonly Func<Vector3, float, Vector3> interpolate;
        private Vector3 start;
        private bool started;

        internal Tweener(Component target, float duration, Func<Vector3> getter, Action<Vector3> setter, Func<Vector3, float, Vector3> interpolate)
        {
            this.target = target;
            this.duration = duration;
            this.getter = getter;
            this.setter = setter;
            this.interpolate = interpolate;
        }

        /// <summary>
        /// Unlike DOTween, whose ChangeStartValue also takes an optional new duration and rewinds
        /// the tween, this stub only stores the start value and leaves the elapsed time as it is. A
        /// float is turned into the x of a vector.
        /// </summary>
        public Tweener ChangeStartValue(object newStartValue)
        {
            this.start = newStartValue is float f ? new Vector3(f, 0, 0) : (Vector3)newStartValue;
            this.started = true;
            return this;
        }

        protected override void Apply(float progress)
        {
            if (this.target == null)
            {
                this.Kill(false);
                return;
            }
            if (!this.started)
            {
                this.start = this.getter();
                this.started = true;
            }
            this.setter(this.interpolate(this.start, progress));
        }
    }

    public class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        public Sequence Append(Tween t)
        {
            return this.Insert(this.duration, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Tweens.Remove(t);
            this.children.Add(new KeyValuePair<float, Tween>(atPosition, t));
            this.duration = Math.Max(this.duration, atPosition + t.FullDuration);
            return this;
        }

        protected override void Apply(float progress)
        {
            float pos = progress * this.duration;
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var child in this.children)
                {
                    Tween t = child.Value;
                    float local = pos - child.Key;
                    bool inside = local >= 0 && local <= t.FullDuration;
                    float clamped = Math.Clamp(local, 0, t.FullDuration);
                    if (inside == (pass == 1) && !t.killed && (inside || ((t.lastPos >= 0 || local > 0) && clamped != t.lastPos)))
                    {
                        t.lastPos = clamped;
                        t.Step(clamped);
                    }
                }
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            Tweens.Add(t);
            DOTweenComponent.Ensure();
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static void KillAll()
        {
            foreach (Tween t in Tweens.ToArray())
            {
                t.Kill(false);
            }
        }

        /// <summary>
        /// DOTween's PauseAll, PlayAll and KillAll return the number of tweens they affected; in
        /// this stub they return nothing.
        /// </summary>
        public static void PauseAll()
        {
            Tweens.ForEach(t => t.playing = false);
        }

        public static void PlayAll()
        {
            Tweens.ForEach(t => t.playing = true);
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private static DOTweenComponent instance;

        internal static void Ensure()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DOTweenComponent>();
            }
        }

        private void Update()
        {
            foreach (Tween t in DOTween.Tweens.ToArray())
            {
                t.Update(Time.deltaTime);
            }
        }
    }
}
