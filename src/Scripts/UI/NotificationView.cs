/*
 * Shows a sliding card panel with a title, a message and up to two optional buttons, and turns
 * presses into events after playing the button sound. Init decides which buttons exist from their
 * label text and then makes any shown button clickable. Handlers subscribe to OnAcceptPressed and
 * OnDeclinePressed. The button methods are public so the UI can call them on click.
 */
using System;
using Solitaire.Game.View;
using Solitaire.Global.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    public class NotificationView : SlidingMenuWithCards
    {
        public Button AcceptButton;
        public Button DeclineButton;

        public Text MessageText;
        public Text AcceptText;
        public Text DeclineText;
        public Text TitleText;

        public void Init(string title, string message, string okText, string cancelText)
        {
            TitleText.text = title;
            MessageText.text = message;
            // A null or empty label hides that button entirely rather than showing it blank; for
            // example, passing only cancelText gives a single-button dialog.
            if (String.IsNullOrEmpty(okText))
            {
                AcceptButton.gameObject.SetActive(false);
            }
            else
            {
                AcceptText.text = okText;
                AcceptButton.gameObject.SetActive(true);
            }
            if (String.IsNullOrEmpty(cancelText))
            {
                DeclineButton.gameObject.SetActive(false);
            }
            else
            {
                DeclineText.text = cancelText;
                DeclineButton.gameObject.SetActive(true);
            }


            // Clears any lock left by an earlier SetButtonsInteractable(false) when the panel is
            // reused.
            SetButtonsInteractable(true);
        }

        public event Action OnAcceptPressed;
        public event Action OnDeclinePressed;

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

        /// <summary>
        /// Locks or unlocks both buttons together, including ones hidden by Init.
        /// </summary>
        public void SetButtonsInteractable(bool interactable)
        {
            AcceptButton.interactable = interactable;
            DeclineButton.interactable = interactable;
        }
    }
}
