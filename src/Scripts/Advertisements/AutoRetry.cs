/*
 * Schedules a single delayed call of an action as a coroutine on a MonoBehaviour the caller
 * supplies, with at most one retry pending at a time. IsRetrying is true from scheduling until the
 * wait ends or Stop is called.
 */
using UnityEngine;
using System.Collections;

namespace Solitaire.Advertisements {
    public class AutoRetry {
        Coroutine retryCoroutine = null;

        public AutoRetry(float retryWaitTime = 40f) {
            this.RetryWaitTime = retryWaitTime;
        }

        public bool IsRetrying {
            get {
                return retryCoroutine != null;
            }
        }

        public float RetryWaitTime { get; set; }

        public void Retry(MonoBehaviour mono, System.Action retryAction, float waitTime) {
            this.RetryWaitTime = waitTime;
            Retry(mono, retryAction);
        }

        public void Retry(MonoBehaviour mono, System.Action retryAction) {
            // Cancels any pending retry first, so a new call replaces the old wait instead of
            // adding a second one.
            Stop(mono);
            retryCoroutine = mono.StartCoroutine(retry(RetryWaitTime, retryAction));
        }

        public void Stop(MonoBehaviour mono) {
            if (retryCoroutine != null) {
                mono.StopCoroutine(retryCoroutine);
                retryCoroutine = null;
            }
        }

        IEnumerator retry(float waitTime, System.Action retryAction) {
            yield return new WaitForSeconds(waitTime);
            // The handle is cleared before the action runs, so the action can itself call Retry to
            // schedule another wait.
            retryCoroutine = null;
            retryAction.SafeInvoke();
        }
    }
}
