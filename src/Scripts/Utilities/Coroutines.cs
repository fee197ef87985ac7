/*
 * Gives a coroutine that waits the given seconds of scaled game time, then runs the action.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Solitaire.Utilities
{
    public static class Coroutines
    {
        public static IEnumerator WaitAndDo(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
