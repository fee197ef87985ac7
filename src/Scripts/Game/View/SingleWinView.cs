/*
 * Win screen for a single-player game: the restart and exit handlers play the button sound and
 * then raise OnRestartPressed or OnExitPressed, and the class holds the score and time text
 * fields.
 */
using System;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class SingleWinView : SlidingMenuWithCards
    {
        public Button RestartButton;
        public Button ExitButton;
        public Text ScoreText;
        public Text TimeText;

        public event Action OnRestartPressed;
        public event Action OnExitPressed;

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
    }
}
