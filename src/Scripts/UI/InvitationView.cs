/*
 * Fills a sliding card panel from a room invite and forwards its two buttons as events, each press
 * playing the button sound first. Init writes a message that includes the bet only when the invite
 * carries one, then enables both buttons. InitNotification reuses the same panel as a one-button
 * notice. Calling SetButtonsInteractable(false) locks both buttons, then re-enables decline after
 * a delay, so the player can always back out eventually.
 */
using Solitaire.Global.Model;
using UnityEngine;
using System.Collections;
using System;
using Solitaire.Game.View;
using Solitaire.Global.Sound;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    public class InvitationView : SlidingMenuWithCards
    {
        public event Action OnAcceptPressed;
        public event Action OnDeclinePressed;

        public Button AcceptButton;
        public Button DeclineButton;

        public Text MessageText;
        public Text AcceptText;
        public Text DeclineText;
        public Text TitleText;        

        public void CallOnAcceptPressed()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnAcceptPressed.SafeInvoke();
        }

        public void CallOnDeclinePressed()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnDeclinePressed.SafeInvoke();
        }

        public void Init(RoomInvite invite)
        {
            if (!invite.Bet.HasValue)
            {
                // With no bet, only the player name fills the format placeholder.
                MessageText.text = string.Format(TextManager.GetString("*{0} invites you to a game.\nWill you accept?"), invite.PlayerName);
            }
            else
            {
                // With a bet, the name fills {0} and the bet value fills {1}.
                MessageText.text = string.Format(TextManager.GetString("*{0} invites you to a {1} bet game.##Will you accept?"), invite.PlayerName, invite.Bet.Value);
            }

            AcceptText.text = TextManager.GetString("*Accept");
            DeclineText.text = TextManager.GetString("*Decline");

            SetButtonsInteractable(true);
        }

        public void InitNotification(string text, string buttonText)
        {
            MessageText.text = text;

            DeclineText.text = buttonText;

            // Accept stays disabled, so the relabelled decline button is the only way to dismiss
            // the notice.
            AcceptButton.interactable = false;
            DeclineButton.interactable = true;
        }

        public void SetButtonsInteractable(bool interactable)
        {
            AcceptButton.interactable = interactable;
            DeclineButton.interactable = interactable;
            if (!interactable)
            {
                // Each false call starts its own coroutine, so several pending re-enables can
                // overlap.
                StartCoroutine(ShowDeclineAfterTime());
            }
        }

        /// <summary>
        /// Restores only the decline button; accept stays locked until something calls
        /// SetButtonsInteractable(true).
        /// </summary>
        IEnumerator ShowDeclineAfterTime(float seconds = 3f)
        {
            yield return new WaitForSeconds(seconds);
            DeclineButton.interactable = true;
        }
    }
}
