/*
 * Store panel that turns UI button callbacks into events: each Call method plays the button sound
 * and then raises its matching event. Buying, free coins and restoring purchases are left entirely
 * to subscribers.
 */
using System;
using Solitaire.Global;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.MainMenu.View
{
    public class StoreView : SlidingMenuWithCards
    {
		public Button[] BuyCoinsButtons;
		public Button FreeCoinsButton;
		public Button CloseButton;
		public Button RestorePurchasesButton;

        public event Action OnContinuePressed;
		public event Action<int> OnBuyCoinsPressed;
		public event Action OnFreeCoinsPressed;
		public event Action OnRestorePurchasesPressed;

		
		public void CallOnRestorePurchases()
        {
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnRestorePurchasesPressed.SafeInvoke();
        }

		public void CallOnContinue()
        {
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnContinuePressed.SafeInvoke();
        }

		/// <summary>
		/// The pack number is logged and then forwarded unchanged to OnBuyCoinsPressed subscribers,
		/// so the value each buy button passes decides which pack is requested.
		/// </summary>
		public void CallOnBuyCoins(int num)
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			DebugOut.Log("Buy coins {0}", num);
			OnBuyCoinsPressed.SafeInvoke(num);
		}

		public void CallOnFreeCoins()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnFreeCoinsPressed.SafeInvoke();
		}
    }
}
