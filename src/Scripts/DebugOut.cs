/*
 * Thin wrappers over Unity's log: Log can be silenced through DebugLogEnabled, while LogError
 * always writes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solitaire
{
    public static class DebugOut
    {
        public static bool DebugLogEnabled = true;

        public static void Log(string format, params object[] args)
        {
            if (DebugLogEnabled)
            {
                // With no arguments the text is written as is, so braces in a plain message never
                // reach string.Format.
                Debug.Log(args.Length == 0 ? format : string.Format(format, args));
            }
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }

        public static string Concat<T>(string separator, IEnumerable<T> items)
        {
            return string.Join(separator, items);
        }
    }
}
