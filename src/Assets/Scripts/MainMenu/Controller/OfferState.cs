/*
 * Shows a timed offer screen when billing reports an offer, and returns to the previous state when
 * the offer is dismissed or bought. Init wires the view's buttons and countdown, the billing login
 * response and scene changes. A response with an offer of zero or more stores the index in the
 * view, asks billing to show the offer and waits for its success or error. Success switches to
 * this state. OnEnter shows the view, starts its timer and clears the pending offer. Buying raises
 * a purchase whose receipt returns to the previous state.
 */
using Solitaire.Game.View;
using Solitaire.Global.Controller;
using Solitaire.Global.Model;
using Solitaire.Global.Sound;
using Solitaire.MainMenu.View;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solitaire.MainMenu.Controller
{
	public class OfferState : State
	{
		public OfferView OfferView;
		/// <summary>
		/// Offer index from the last billing response that carried one, used both for the view and
		/// to pick the purchased product.
		/// </summary>
		int index;

		public static string StateName { get { return "OfferState"; } }
		public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			OfferView.Show();
			OfferView.Timer.Play(60, 1f);
			// Resets the offer on the last response to -1, which is below the zero-or-more check
			// in the billing handler.
			StaticModel.Billing.LastResponse.offer = -1;
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            OfferView.Hide();
        }

        public override void Init()
        {
            base.Init();
            OfferView.OnBuyPressed += OfferView_OnBuyPressed;
            OfferView.OnContinuePressed += OfferView_OnContinuePressed;
            OfferView.OnCountdownEnd += OfferView_OnCountdownEnd;

			StaticModel.Billing.OnLoggedBilling += StaticModel_Billing_OnLoggedBilling;
			SceneManager.activeSceneChanged += ActiveSceneChanged;
        }

		private void OfferView_OnCountdownEnd()
		{
			// The countdown can finish after the state was left another way; only the active state
			// navigates back.
			if (Active)
			{
				GoToPreviousState();
			}
		}

		void OnDestroy()
		{
			StaticModel.Billing.OnLoggedBilling -= StaticModel_Billing_OnLoggedBilling;
		}

		/// <summary>
		/// Runs once: it detaches itself first, then drops the billing subscription, so a later
		/// scene load no longer drives this state.
		/// </summary>
		void ActiveSceneChanged(Scene arg0, Scene arg1)
		{
			SceneManager.activeSceneChanged -= ActiveSceneChanged;
			OnDestroy();
		}

		void StaticModel_Billing_OnLoggedBilling(Global.Model.Protocol.AuthenticationProtocol.Response user)
		{
			DebugOut.Log("BILLING OFFER UPDATE");
			if (user.offer >= 0)
			{
				index = user.offer;
				OfferView.InitIndex(index);
				DebugOut.Log("Offer index {0}", index);
				StaticModel.Billing.ShowOffer();
				// Success and error each detach both handlers, so every offer shown gets at most
				// one response.
				StaticModel.Billing.OnOfferSuccess += StaticModel_Billing_OnOfferSuccess;
				StaticModel.Billing.OnOfferError += StaticModel_Billing_OnOfferError;
			}
		}

		void StaticModel_Billing_OnOfferError(string error)
		{
			StaticModel.Billing.OnOfferSuccess -= StaticModel_Billing_OnOfferSuccess;
			StaticModel.Billing.OnOfferError -= StaticModel_Billing_OnOfferError;
		}

		void StaticModel_Billing_OnOfferSuccess()
		{
			GoToState(StateName);
			StaticModel.Billing.OnOfferSuccess -= StaticModel_Billing_OnOfferSuccess;
			StaticModel.Billing.OnOfferError -= StaticModel_Billing_OnOfferError;
		}

        void OfferView_OnContinuePressed()
        {
			GoToPreviousState();
        }

		void OfferView_OnBuyPressed()
		{
			// Both purchase handlers are attached on every press, and whichever result arrives
			// detaches both.
			IAP.IAPComponent.Instance.OnPurchaseReceipt += IAPComponent_Instance_OnPurchaseReceipt;
			IAP.IAPComponent.Instance.OnPurchaseFailedEvent += IAPComponent_Instance_OnPurchaseFailedEvent;
			// Offer products come after the store's quantity products, so an offer index of 1 with
			// 4 quantities buys product 5.
			IAP.IAPComponent.Instance.BuyConsumable(index + IAP.IAPComponent.Quantities.Length);
        }

		void IAPComponent_Instance_OnPurchaseFailedEvent(string obj)
		{
			IAP.IAPComponent.Instance.OnPurchaseReceipt -= IAPComponent_Instance_OnPurchaseReceipt;
			IAP.IAPComponent.Instance.OnPurchaseFailedEvent -= IAPComponent_Instance_OnPurchaseFailedEvent;
		}

		void IAPComponent_Instance_OnPurchaseReceipt(string obj)
		{
			IAP.IAPComponent.Instance.OnPurchaseReceipt -= IAPComponent_Instance_OnPurchaseReceipt;
			IAP.IAPComponent.Instance.OnPurchaseFailedEvent -= IAPComponent_Instance_OnPurchaseFailedEvent;
			// The receipt can arrive after the user left; navigation happens only while this state
			// is active.
			if (Active)
			{
				GoToPreviousState();
			}
		}
    }
}
