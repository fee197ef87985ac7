/*
 * Counts play time by adding up each frame's delta and publishing it in step-sized chunks. Play
 * sets the step, starts counting and raises OnTimeUpdate at once. Update adds the frame delta to
 * elapsed; once elapsed reaches step, it is moved into totalElapsed, Hours, Minutes and Seconds
 * are recomputed, and listeners are notified. Nothing accumulates while the application is paused,
 * and after a pause five frames are skipped before counting resumes.
 */
using System;
using UnityEngine;

namespace Solitaire.Game.View
{
    public class Timer : MonoBehaviour, ITimer
    {
        /// <summary>
        /// Time gathered since the last publish, not yet part of totalElapsed.
        /// </summary>
        private float elapsed = 0f;
        protected float totalElapsed = 0f;
        private float step = 0;
        private bool isRunning = false;
        private bool applicationPause = false;
        private int skipFrames = 0;

        public bool UseUnscaledTime { get; set; }

        public event Action<ITimer> OnTimeUpdate;

        public virtual float TotalSeconds
        {
            get
            {
                return this.totalElapsed;
            }
        }

        public int Hours
        {
            get;
            protected set;
        }

        public int Minutes
        {
            get;
            protected set;
        }

        public int Seconds
        {
            get;
            protected set;
        }

        public void Play(float step = 1f)
        {
            this.step = step;
            isRunning = true;
            updateTime();
            CallOnTimeUpdate();
        }

        public void Stop()
        {
            this.isRunning = false;
        }

        public void Restart()
        {
            Restart(0f);
        }

        /// <summary>
        /// Discards any partial elapsed time but keeps the running state and raises no event.
        /// </summary>
        public void Restart(float time)
        {
            this.elapsed = 0;
            this.totalElapsed = time;
            updateTime();
        }

        protected virtual void updateTime()
        {
            // For example, 3725.7 seconds floors to 3725, giving 1 hour, a remainder of 125, then
            // 2 minutes and 5 seconds.
            var sec = (int)Math.Floor(this.TotalSeconds);
            this.Hours = sec / (60 * 60);
            sec %= 60 * 60;
            this.Minutes = sec / 60;
            this.Seconds = sec % 60;
        }

        private void OnApplicationPause(bool pauseStatus)
        {

            DebugOut.Log("Application pause {0}", pauseStatus);
            this.applicationPause = pauseStatus;
            // Set only when pausing, so the skipped frames are used up after resuming.
            if(pauseStatus)
                this.skipFrames = 5;
        }

        protected void CallOnTimeUpdate()
        {
            if(OnTimeUpdate != null)
                OnTimeUpdate(this);
        }

        private void Update()
        {
            if(!isRunning)
                return;
            if(applicationPause)
                return;
            if(this.skipFrames > 0)
            {
                skipFrames--;
                return;
            }
            elapsed += this.UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            // The whole of elapsed is added, overshoot included: with step 1, deltas of 0.4 add
            // 1.2 on the third frame.
            if(elapsed >= step)
            {
                this.totalElapsed += elapsed;
                updateTime();
                elapsed = 0;
                CallOnTimeUpdate();
            }
        }
    }
}
