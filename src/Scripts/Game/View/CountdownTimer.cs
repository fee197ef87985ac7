/*
 * Turns the base Timer into a countdown. Play stores the duration before starting, TotalSeconds
 * reports the time left, and every time update checks for expiry, stops the timer, then raises
 * OnCountdownEnd.
 */
using System;
using UnityEngine;

namespace Solitaire.Game.View
{
    public class CountdownTimer : Timer, ITimer
    {
        public event Action<ITimer> OnCountdownEnd;

        public override float TotalSeconds
        {
            get
            {
                // Clamped at zero: with CountdownTime 10 and totalElapsed 12 this returns 0, not
                // -2.
                return Mathf.Max(0, CountdownTime - totalElapsed);
            }
        } //TotalSeconds

        public float CountdownTime
        {
            get; private set;
        }

        public void Play(float totalTime, float step)
        {
            CountdownTime = totalTime;
            Play(step);
        } //Play

        protected override void updateTime()
        {
            base.updateTime();
            
            if(TotalSeconds <= 0)
            {
                Stop();
                OnCountdownEnd.SafeInvoke(this);
            } //if
        } //updateTime
    } //CountdownTimer
} //namespace
