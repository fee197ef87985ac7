/*
 * Converts classes that derive from this one, with themselves as T, to and from JSON through
 * JsonUtility; Deserialize returns null for null, empty or unparsable text instead of throwing.
 */
using System;
using UnityEngine;

namespace Solitaire.Utilities
{
    [Serializable]
    public abstract class SerializableBase<T> where T : SerializableBase<T>
    {
        public string Serialize()
        {
            return JsonUtility.ToJson(this);
        }

        public static T Deserialize(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
