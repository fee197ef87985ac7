/*
 * Store screen state: Init ties the view's buttons to a direct consumable purchase, a rewarded ad,
 * restoring purchases with a billing info refresh, and a return to the main menu. Entering and
 * leaving only show and hide the view.
 */
using Solitaire.Advertisements;
using Solitaire.Game;
using Solitaire.Global.Controller;
using Solitaire.Global.Sound;
using Solitaire.IAP;
using Solitaire.MainMenu.View;

namespace Solitaire.MainMenu.Controller
{
    public class StoreState : State
	{
		public StoreView StoreView;

		public static string StateName { get { return "StoreState"; } }
        public override string Name { get { return StateName; } }

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            StoreView.Show();
        }

		public override void OnExit(State newState)
        {
            base.OnExit(newState);
            StoreView.Hide();
        }

        public override void Init()
        {
            base.Init();
			StoreView.OnBuyCoinsPressed += StoreView_OnBuyCoinsPressed;
			StoreView.OnContinuePressed += StoreView_OnContinuePressed;
			StoreView.OnFreeCoinsPressed += StoreView_OnFreeCoinsPressed;
			StoreView.OnRestorePurchasesPressed += StoreView_OnRestorePurchasesPressed;
			// The restore button starts hidden; its handler stays wired for when it is shown.
			StoreView.RestorePurchasesButton.gameObject.SetActive(false);
		}

		void StoreView_OnRestorePurchasesPressed()
		{
			IAPComponent.Instance.RestorePurchases();
			Global.Model.StaticModel.Billing.GetInfo();

		}

		void StoreView_OnFreeCoinsPressed()
		{
			AdController.Instance.ShowRewarded();
		}

		void StoreView_OnContinuePressed()
		{
			GoToState(MainMenuState.StateName);
		}

		void StoreView_OnBuyCoinsPressed(int num)
		{
			// The button's number is the product index as is, with no offset; the offer products
			// are numbered after these.
			IAPComponent.Instance.BuyConsumable(num);
		}
	}
}
