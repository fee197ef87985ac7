/*
 * Counts down to an end time on the Photon server clock, in int milliseconds. Play(endTime, step)
 * pairs the current server timestamp with a fresh local Stopwatch, so ServerTime can be estimated
 * locally afterwards. A coroutine then polls every PrecisionSeconds; once more than interval
 * milliseconds of server time have passed, it recomputes the remaining duration and
 * Hours/Minutes/Seconds and raises OnTimeUpdate. If the end time is reached while running it
 * raises OnComplete; if Stop cleared the running flag first, it raises OnStopped instead.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

namespace Solitaire.Game.View
{
    public class NetworkCountdownTimerComponent : MonoBehaviour, ITimer
    {
        /// <summary>
        /// Polling period of the coroutine, in seconds.
        /// </summary>
        public const float PrecisionSeconds = 0.05f;
        private int interval;
        private int duration;
        private int endTime;
        private int lastTime;
        private float fStep;
        private int serverTimeOffset;
        private Stopwatch startupStopwatch;
        private bool isRunning;

        public int Interval
        {
            get { return interval; }
        }

        public float TotalSeconds
        {
            // duration is in milliseconds, e.g. 90500 gives 90.5 seconds.
            get { return duration * 0.001f; }
        }

        public int Hours { get; private set; }

        public int Minutes { get; private set; }

        public int Seconds { get; private set; }

        public int EndTime { get { return endTime; } }

        public event Action<ITimer> OnTimeUpdate;

        public event Action<ITimer> OnComplete;
        public event Action<ITimer> OnStopped;
        private Coroutine timerCoroutine;

        public void Restart()
        {
            Stop();
        }

        public bool IsRunning { get { return isRunning; } }

        /// <summary>
        /// Estimated server time is the local elapsed time plus the offset taken in Play; the
        /// stopwatch is created lazily, and an unstarted one reports 0 elapsed.
        /// </summary>
        private int ServerTime { get { if (startupStopwatch == null) { startupStopwatch = new Stopwatch(); } return (int)startupStopwatch.ElapsedMilliseconds + serverTimeOffset; } }

        /// <summary>
        /// This overload restarts the coroutine with the stored endTime; step is not read here and
        /// interval keeps its previous value.
        /// </summary>
        public void Play(float step = 1f)
        {
            if (isRunning)
            {
                return;
            }

            isRunning = true;
            timerCoroutine =  StartCoroutine(Timer(endTime));
        }

        public void Play(int endTime, float step = 1f)
        {
            if (timerCoroutine != null)
            {
                StopCoroutine(timerCoroutine);
            }
            this.endTime = endTime;
            isRunning = true;
            interval = (int)(step * 1000);
            startupStopwatch = new Stopwatch();
            startupStopwatch.Start();

            lastTime = PhotonNetwork.ServerTimestamp;
            // Subtracting the elapsed milliseconds could wrap below int.MinValue, so in that case
            // the raw timestamp is used as the offset; the stopwatch has only just started, so
            // elapsed is near 0.
            if (PhotonNetwork.ServerTimestamp > int.MinValue + (int)startupStopwatch.ElapsedMilliseconds)
            {
                serverTimeOffset = PhotonNetwork.ServerTimestamp - (int)startupStopwatch.ElapsedMilliseconds;
            }
            else
            {
                serverTimeOffset = PhotonNetwork.ServerTimestamp;
            }
            // Set from the current server timestamp so GetDurationLeft has a value before the
            // first timer step.
            duration = this.endTime - PhotonNetwork.ServerTimestamp;
            
            
            
            timerCoroutine = StartCoroutine(Timer(this.endTime));
        }

        public void Stop()
        {
            isRunning = false;
        }

        public int GetDurationLeft()
        {
            return duration;
        }

        private void updateTime()
        {
            // e.g. 3725400 ms is 3725.4 s, which rounds to 3725: 1 hour, 2 minutes, 5 seconds.
            int roundedDuration = (int)Math.Round(TotalSeconds);
            Hours = roundedDuration / 3600;
            roundedDuration %= 3600;
            Minutes = roundedDuration / 60;
            Seconds = roundedDuration % 60;
        }

        private void timerStep()
        {
            lastTime = ServerTime;
            duration = endTime - ServerTime;
            if (duration < 0)
            {
                // Clamped so the remaining time never shows a negative value once the end passes
                // between polls.
                duration = 0;
            }
            updateTime();
            OnTimeUpdate.SafeInvoke(this);
        }

        private IEnumerator Timer(int endTime)
        {
            timerStep();

            while (ServerTime < endTime && isRunning)
            {
                // With interval 1000, steps fire roughly every 1.0 to 1.05 s, because the check
                // only runs once per PrecisionSeconds.
                if (ServerTime > lastTime + interval)
                {
                    timerStep();
                }
                yield return new WaitForSeconds(PrecisionSeconds);
            }
            // Still running here means the end time was reached; the final step then reports zero
            // remaining before OnComplete.
            if (isRunning)
            {
                timerStep();
                OnComplete.SafeInvoke(this);
            }
            else
            {
                OnStopped.SafeInvoke(this);
            }
            isRunning = false;
            timerCoroutine = null;
            yield break;
        }
    }
}
