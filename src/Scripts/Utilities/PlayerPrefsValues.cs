using System;
using UnityEngine;

namespace Solitaire.Utilities
{
    public class PlayerPrefsBool
    {
        private readonly string key;
        private readonly bool defaultValue;

        public PlayerPrefsBool(string key, bool defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }

        public bool Value
        {
            get { return PlayerPrefs.GetInt(this.key, this.defaultValue ? 1 : 0) != 0; }
            set { PlayerPrefs.SetInt(this.key, value ? 1 : 0); }
        }
    }

    public class PlayerPrefsInt
    {
        private readonly string key;
        private readonly int defaultValue;

        public PlayerPrefsInt(string key, int defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }

        public int Value
        {
            get { return PlayerPrefs.GetInt(this.key, this.defaultValue); }
            set { PlayerPrefs.SetInt(this.key, value); }
        }
    }

    public class PlayerPrefsFloat
    {
        private readonly string key;
        private readonly float defaultValue;

        public PlayerPrefsFloat(string key, float defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }

        public float Value
        {
            get { return PlayerPrefs.GetFloat(this.key, this.defaultValue); }
            set { PlayerPrefs.SetFloat(this.key, value); }
        }
    }

    public class PlayerPrefsString
    {
        private readonly string key;
        private readonly string defaultValue;

        public PlayerPrefsString(string key, string defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }

        public string Value
        {
            get { return PlayerPrefs.GetString(this.key, this.defaultValue); }
            set { PlayerPrefs.SetString(this.key, value); }
        }
    }

    public class PlayerPrefsClass<T> where T : class
    {
        private readonly string key;
        private T value;

        public PlayerPrefsClass(string key, T defaultValue)
        {
            this.key = key;
            try
            {
                this.value = JsonUtility.FromJson<T>(PlayerPrefs.GetString(key, string.Empty));
            }
            catch (Exception)
            {
            }
            if (this.value == null)
            {
                this.value = defaultValue;
            }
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

        public void Save()
        {
            PlayerPrefs.SetString(this.key, JsonUtility.ToJson(this.value));
        }
    }
}
