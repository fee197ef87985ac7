/*
 * Gives typed handles on PlayerPrefs keys. The bool, int, float and string handles keep no copy:
 * each read of Value loads from PlayerPrefs, falling back to the key's default, and each write
 * stores at once. PlayerPrefsClass instead loads a JSON object once, when it is constructed, keeps
 * it in memory, and writes it back when Value is set or Save is called.
 */
using System;
using UnityEngine;

namespace Solitaire.Utilities
{
    public class PlayerPrefsValue<T>
    {
        private readonly Func<T> load;
        private readonly Action<T> store;

        protected PlayerPrefsValue(Func<T> load, Action<T> store)
        {
            this.load = load;
            this.store = store;
        }

        public T Value
        {
            get { return this.load(); }
            set { this.store(value); }
        }
    }

    public class PlayerPrefsBool : PlayerPrefsValue<bool>
    {
        /// <summary>
        /// Stored as 1 or 0, but any nonzero stored int reads as true, so 2 gives true.
        /// </summary>
        public PlayerPrefsBool(string key, bool defaultValue)
            : base(() => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0, v => PlayerPrefs.SetInt(key, v ? 1 : 0))
        {
        }
    }

    public class PlayerPrefsInt : PlayerPrefsValue<int>
    {
        public PlayerPrefsInt(string key, int defaultValue) : base(() => PlayerPrefs.GetInt(key, defaultValue), v => PlayerPrefs.SetInt(key, v))
        {
        }
    }

    public class PlayerPrefsFloat : PlayerPrefsValue<float>
    {
        public PlayerPrefsFloat(string key, float defaultValue) : base(() => PlayerPrefs.GetFloat(key, defaultValue), v => PlayerPrefs.SetFloat(key, v))
        {
        }
    }

    public class PlayerPrefsString : PlayerPrefsValue<string>
    {
        public PlayerPrefsString(string key, string defaultValue) : base(() => PlayerPrefs.GetString(key, defaultValue), v => PlayerPrefs.SetString(key, v))
        {
        }
    }

    public class PlayerPrefsClass<T> where T : SerializableBase<T>
    {
        private readonly string key;
        private T value;

        public PlayerPrefsClass(string key, T defaultValue)
        {
            this.key = key;
            // A missing key reads as an empty string, which Deserialize turns into null, so the
            // default is used; unparsable JSON ends the same way.
            this.value = SerializableBase<T>.Deserialize(PlayerPrefs.GetString(key)) ?? defaultValue;
        }

        public T Value
        {
            get { return this.value; }
            set
            {
                this.value = value;
                this.Save();
            }
        }

        /// <summary>
        /// Edits made to the held object's fields reach storage only through this call or by
        /// setting Value.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetString(this.key, JsonUtility.ToJson(this.value));
        }
    }
}
