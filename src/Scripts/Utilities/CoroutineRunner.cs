/*
 * Runs coroutines for callers that have no MonoBehaviour of their own. It uses a single host
 * object that is created on the first call and kept across scene loads.
 */
using System.Collections;
using UnityEngine;

namespace Solitaire.Utilities
{
    public class CoroutineRunner : MonoBehaviour
    {
        private static CoroutineRunner instance;

        public static void RunCoroutine(IEnumerator routine)
        {
            if (instance == null)
            {
                GameObject host = new GameObject("CoroutineRunner");
                DontDestroyOnLoad(host);
                instance = host.AddComponent<CoroutineRunner>();
            }
            instance.StartCoroutine(routine);
        }
    }
}
