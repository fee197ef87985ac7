/*
 * Plays a sound, unless the settings turn sounds off, through one AudioSource made on first use
 * and kept across scene loads; the clip is loaded from Resources/Sounds by the enum name and
 * replaces any clip still playing.
 */
using Solitaire.Global.Model;
using UnityEngine;

namespace Solitaire.Global.Sound
{
    public static class SoundManager
    {
        public enum Sounds
        {
            Button, Card, Win, Lose
        }

        private static AudioSource source;

        public static void PlaySound(Sounds sound)
        {
            if (!StaticModel.Settings.SoundsEnabled)
            {
                return;
            }
            if (source == null)
            {
                GameObject host = new GameObject("SoundManager");
                Object.DontDestroyOnLoad(host);
                source = host.AddComponent<AudioSource>();
            }
            source.clip = Resources.Load<AudioClip>("Sounds/" + sound);
            source.Play();
        }
    }
}
