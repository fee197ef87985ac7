/*
 * Pause menu whose continue, restart, end-game and exit handlers each play the button sound and
 * then raise their own event. SoundEnabled reads and writes the sound setting in
 * StaticModel.Settings, and Start sets the toggle from the stored value.
 */
using System;
using DG.Tweening;
using Solitaire.Game.Model;
using Solitaire.Global.Model;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class PauseMenuView : SlidingMenuWithCards
    {
        public Button ContinueButton;
        public Button RestartButton;
        public Button EndGameButton;
        public Button ExitButton;
        public Button CloseButton;
        public Toggle SoundToggle;

        public event Action OnContinuePressed;
        public event Action OnRestartPressed;
        public event Action OnEndGamePressed;
        public event Action OnExitPressed;

        /// <summary>
        /// Keeps no state of its own; every read and write goes straight to StaticModel.Settings.
        /// </summary>
        public bool SoundEnabled
        {
            get
            {
                return StaticModel.Settings.SoundsEnabled;
            }
            set
            {
                StaticModel.Settings.SoundsEnabled = value;
            }
        }

        private void Start()
        {
            // Unity's Toggle raises onValueChanged when isOn actually changes, so any handler
            // bound to the toggle can run here.
            SoundToggle.isOn = SoundEnabled;
        }


        public void CallOnContinue()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnContinuePressed.SafeInvoke();
        }

        public void CallOnRestart()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnRestartPressed.SafeInvoke();
        }

        public void CallOnExit()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnExitPressed.SafeInvoke();
        }

        public void CallOnEndGame()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnEndGamePressed.SafeInvoke();
        }
    }
}
