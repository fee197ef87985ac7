/*
 * A sliding panel shown while waiting for a friend. It holds two player views and an exit button
 * that plays a click sound and raises OnExitPressed. Its timer text is redrawn on every timer
 * tick.
 */
namespace Solitaire.Friends.View
{
    using Game.View;
    using Global.Sound;
    using Global.View;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class FriendWaitingView : SlidingMenu
    {
        public Button ExitButton;

        public InGamePlayerView Player1;
        public InGamePlayerView Player2;
        public Timer Timer;
        public Text TimerText;

        public event Action OnExitPressed;

        public void CallOnExit()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnExitPressed.SafeInvoke();
        }

        private void Start()
        {
            // The handler is attached once, when the component starts.
            Timer.OnTimeUpdate += Timer_OnTimeUpdate;
        }

        private void Timer_OnTimeUpdate(ITimer obj)
        {
            TimerText.text = TimerHelper.GetFormattedTime(obj);
        }
    }
}
