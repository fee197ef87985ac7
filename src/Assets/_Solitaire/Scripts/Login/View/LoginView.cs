/*
 * Login screen view. It shows one of the two social login buttons, can lock all three buttons at
 * once, and turns button presses into events after playing a click sound.
 */
using Solitaire.Global.View;
using Solitaire.Global.Sound;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Login.View
{
    public class LoginView : MonoBehaviour
    {
        public event Action OnVKLogin;
        public event Action OnFBLogin;
        public event Action OnGuestPress;

        public Button VKLoginButton;
        public Button FBLoginButton;
        public Button GuestButton;
        public BlurredBackground BlurredBackground;

        /// <summary>
        /// True shows only the VK button; false shows only the Facebook button.
        /// </summary>
        public void InitSocial(bool VK)
        {
            FBLoginButton.gameObject.SetActive(!VK);
            VKLoginButton.gameObject.SetActive(VK);
        }

        /// <summary>
        /// Applies the same interactable flag to all three buttons, including the hidden social
        /// one.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            VKLoginButton.interactable = interactable;
            FBLoginButton.interactable = interactable;
            GuestButton.interactable = interactable;
        }

        /// <summary>
        /// With no subscriber, the press only plays the sound. The two methods below work the same
        /// way.
        /// </summary>
        public void CallOnVKLogin()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            if (OnVKLogin != null)
            {
                OnVKLogin();
            }
        }

        public void CallOnFBLogin()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            if (OnFBLogin != null)
            {
                OnFBLogin();
            }
        }

        public void CallOnGuestPress()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            if (OnGuestPress != null)
            {
                OnGuestPress();
            }
        }

    }
}
