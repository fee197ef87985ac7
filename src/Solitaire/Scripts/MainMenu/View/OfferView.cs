/*
 * Timed coin-offer popup. Init subscribes to the countdown timer, each tick shows the remaining
 * time, and OnCountdownEnd is raised when the timer finishes. InitIndex fills the texts and colors
 * for one offer from the IAP tables, and the buy and close buttons raise events for a controller.
 */
using Solitaire.Game.View;
using Solitaire.Global;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using Solitaire.IAP;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.MainMenu.View
{
	public class OfferView : SlidingMenuWithCards
	{
		public Button BuyButton;
		public Button CloseButton;
		public Text TimeText;
		public CountdownTimer Timer;
		public Text TitleText;
		public Text OldQuantity;
		public Text NewQuantity;
		public Text ButtonText;
		public Image Background;
		public Image Cross;

		public Color[] BackgroundColors;
		public Color[] CrossColors;

		public event System.Action OnContinuePressed;
		public event System.Action OnBuyPressed;
		public event System.Action OnCountdownEnd;

		public void CallOnContinue()
        {
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnContinuePressed.SafeInvoke();
		}

		public void CallOnBuyPressed()
        {
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnBuyPressed.SafeInvoke();
		}

		void Start()
		{
			Init();
		}

		protected override bool Init()
		{
			// The timer handlers are attached only when the base Init reports success.
			if (!base.Init())
				return false;
			Timer.OnTimeUpdate += Timer_OnTimeUpdate;
			Timer.OnCountdownEnd += Timer_OnCountdownEnd;
			return true;
		}

		private void Timer_OnCountdownEnd(ITimer obj)
		{
			DebugOut.Log("TIMER END");
			OnCountdownEnd.SafeInvoke();
		}

		private void Timer_OnTimeUpdate(ITimer obj)
		{
			TimeText.text = TimerHelper.GetFormattedTime(obj);
		}

		/// <summary>
		/// index selects the same entry in the IAP quantity, offer quantity and price tables, and
		/// index 0 gets the first-time title. Colors are clamped to the last entry, so index 3 with
		/// two background colors uses color 1.
		/// </summary>
		public void InitIndex(int index)
		{
			TitleText.text = index == 0 ? TextManager.GetString("*FIRST TIME OFFER!") : TextManager.GetString("*GET MORE COINS NOW!");
			OldQuantity.text = IAPComponent.Quantities[index].ToString();
			NewQuantity.text = IAPComponent.OfferQuantities[index].ToString();
			ButtonText.text = string.Format(TextManager.GetString("*BUY NOW FOR ${0}"), IAPComponent.Prices[index]);
			Background.color = BackgroundColors[Mathf.Min(index, BackgroundColors.Length - 1)];
			Cross.color = CrossColors[Mathf.Min(index, CrossColors.Length - 1)];
		}
	}
}
