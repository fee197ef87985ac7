/*
 * Covers coins, the store, offers and ads on top of a guest login. Menu sets the billing server's
 * balance and offer through Program.Run, logs in and waits for the menu or the offer screen with
 * that balance. Tests press store and offer buttons and change account balances directly. They
 * also switch static test flags on the purchasing module and ad requests, resetting them in
 * finally blocks so later tests are not affected. Ad tests poll AdController flags for a loaded or
 * showing interstitial.
 */
using System;
using GoogleMobileAds.Api;
using Solitaire;
using Solitaire.Advertisements;
using Solitaire.Game.Controller;
using Solitaire.Global.Model;
using Solitaire.Global.Model.Protocol;
using Solitaire.MainMenu.Controller;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Example.Program;

namespace Tests
{
    public class StoreTests
    {
        /// <summary>
        /// An offer of -1 lands on the main menu and any other value on the offer screen. Both wait
        /// up to 60 for the reported balance to match.
        /// </summary>
        static Harness Menu(int balance = BillingServer.StartingBalance, int offer = -1)
        {
            var h = new Harness();
            Run("billing balance=" + balance + " offer=" + offer);
            h.Call("LoginView.CallOnGuestPress");
            h.Until(() => h.State == (offer < 0 ? MainMenuState.StateName : OfferState.StateName)
                && StaticModel.Billing.LastResponse.balance == balance, 60);
            return h;
        }

        /// <summary>
        /// Returns the account the billing server keeps for this device.
        /// </summary>
        static BillingServer.Account Account(Harness h) => h.Billing.GetAccount(DeviceID.GenerateDeviceUID());

        /// <summary>
        /// Returns true only if an active, interactable Button in the scene has exactly this name.
        /// </summary>
        static bool Interactable(string button) =>
            Array.Exists(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.name == button && b.gameObject.activeInHierarchy && b.interactable);

        [Fact]
        public void StoreFromUnaffordableTableRefusesPurchaseAndAsksBillingAfterFreeCoinsAndRestore()
        {
            using (var h = Menu(balance: 50))
            {
                // Table "2" is too dear for 50 coins, so the store opens. Buying pack "1" then
                // leaves both the state and the account balance unchanged.
                h.Call("MainMenuView.CallOnMultiplayerPressed", "2");
                h.Until(() => h.State == StoreState.StateName);
                h.Call("StoreView.CallOnBuyCoins", "1");
                h.Frames(1);
                Assert.Equal(StoreState.StateName, h.State);
                Assert.Equal(50, Account(h).Balance);

                // The free-coins button turns off while the rewarded ad is showing. It comes back
                // only after a billing answer carrying the new balance of 150 arrives.
                h.Until(() => Interactable("FreeCoinsButton"));
                h.Call("StoreView.CallOnFreeCoins");
                h.Frames(0.2f);
                Assert.True(AdController.Instance.IsRewardedShowing);
                Assert.False(Interactable("FreeCoinsButton"));
                Account(h).Balance = 150;
                h.Until(() => StaticModel.Billing.LastResponse.balance == 150);
                Assert.True(Interactable("FreeCoinsButton"));

                // Restore purchases asks billing again, so the balance set on the account must
                // arrive within 4 and the menu then shows it.
                Account(h).Balance = 300;
                h.Call("StoreView.CallOnRestorePurchases");
                h.Until(() => StaticModel.Billing.LastResponse.balance == 300, 4);
                h.Call("StoreView.CallOnContinue");
                h.Until(() => h.State == MainMenuState.StateName);
                Assert.Contains("text Coins: 300", Show());
            }
        }

        [Fact]
        public void BillingOfferShowsOfferThatStaysWhenBuyIsRefusedUntilContinue()
        {
            using (var h = Menu(offer: 2))
            {
                // Offer 2 shows 7000 raised to 14000 for $4.99, and after 1.5 its countdown still
                // starts with 00:5. Buy is refused without a paying store, so the offer stays
                // until Continue.
                h.Frames(1.5f);
                string screen = Show();
                Assert.Contains("TitleText: GET MORE COINS NOW!", screen);
                Assert.Contains("OldQuantity: 7000", screen);
                Assert.Contains("NewQuantity: 14000", screen);
                Assert.Contains("ButtonText: BUY NOW FOR $4.99", screen);
                Assert.Contains("TimeText: 00:5", screen);
                h.Call("OfferView.CallOnBuyPressed");
                h.Frames(1);
                Assert.Equal(OfferState.StateName, h.State);
                h.Call("OfferView.CallOnContinue");
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        [Fact]
        public void OfferGoesBackWhenTheCountdownEnds()
        {
            using (var h = Menu(offer: 0))
            {
                Assert.Contains("TitleText: FIRST TIME OFFER!", Show());
                // The offer is still shown after 55, and its countdown must end and return to the
                // menu within the next 10.
                h.Frames(55);
                Assert.Equal(OfferState.StateName, h.State);
                h.Until(() => h.State == MainMenuState.StateName, 10);
            }
        }

        [Fact]
        public void PaidOfferSendsTheReceiptAndGoesBack()
        {
            using (var h = Menu(offer: 1))
            {
                // TestPays lets the purchase go through. The finally block turns it off even if
                // the call throws, so no later test pays by accident.
                StandardPurchasingModule.TestPays = true;
                try
                {
                    h.Call("OfferView.CallOnBuyPressed");
                }
                finally
                {
                    StandardPurchasingModule.TestPays = false;
                }
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        [Fact]
        public void InterstitialIsRequestedInGameAndShownOnRestartAndExit()
        {
            using (var h = Menu())
            {
                // No interstitial is loaded during the first 2.5 of a new game, and the first
                // restart shows nothing. One then loads within 3 and is shown on the next restart.
                // The one loaded after that is shown on exit.
                h.Call("MainMenuView.CallOnOnNewGamePressed");
                h.Until(() => h.State == GameState.StateName);
                h.Frames(2.5f);
                Assert.False(AdController.Instance.IsInterstitialLoaded);
                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnRestart");
                Assert.False(AdController.Instance.IsInterstitialShowing);
                h.Until(() => AdController.Instance.IsInterstitialLoaded, 3);
                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnRestart");
                Assert.True(AdController.Instance.IsInterstitialShowing);
                h.Until(() => AdController.Instance.IsInterstitialLoaded, 6);
                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnExit");
                Assert.True(AdController.Instance.IsInterstitialShowing);
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        [Fact]
        public void InterstitialIsShownAtTheEndOfAnOnlineGame()
        {
            using (var h = Menu())
            {
                h.Call("MainMenuView.CallOnMultiplayerPressed", "0");
                h.Until(() => h.State == GameState.StateName, 60);
                // Once an interstitial is loaded, ending the online game must show it within 2 of
                // reaching the end screen.
                h.Until(() => AdController.Instance.IsInterstitialLoaded, 5);
                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnEndGame");
                h.Until(() => h.State == OnlineEndState.StateName, 60);
                h.Until(() => AdController.Instance.IsInterstitialShowing, 2);
            }
        }

        [Fact]
        public void FailedInterstitialLoadIsRetriedAfterTheRetryTime()
        {
            using (var h = Menu())
            {
                var ads = AdController.Instance;
                // With a retry time of 5, loading fails for the first 2. Running 3 more (5 - 2)
                // still finds nothing loaded, and the retry must load one within the following 3.
                ads.InterstitialRetryTime = 5;
                AdRequest.FailLoading = true;
                try
                {
                    ads.RequestInterstitial();
                    h.Frames(2);
                }
                finally
                {
                    AdRequest.FailLoading = false;
                }
                h.Frames(ads.InterstitialRetryTime - 2);
                Assert.False(ads.IsInterstitialLoaded);
                h.Until(() => ads.IsInterstitialLoaded, 3);
            }
        }

        [Fact]
        public void WithAdsOffNoInterstitialIsShown()
        {
            using (var h = Menu())
            {
                // With ads off, a request loads nothing, and Show does nothing even though an
                // interstitial is loaded.
                AdController.Instance.AdsEnabled = false;
                AdController.Instance.RequestInterstitial();
                h.Frames(2);
                Assert.False(AdController.Instance.IsInterstitialLoaded);
                AdController.Instance.AdsEnabled = true;
                AdController.Instance.RequestInterstitial();
                h.Until(() => AdController.Instance.IsInterstitialLoaded, 2);
                AdController.Instance.AdsEnabled = false;
                AdController.Instance.ShowInterstitial();
                h.Frames(0.1f);
                Assert.False(AdController.Instance.IsInterstitialShowing);
            }
        }

        [Fact]
        public void ReceiptOfAnUnknownStoreGoesAsWp()
        {
            // An unrecognised store name is sent as "wp", and the receipt JSON is parsed so its
            // json field reads "order".
            var request = new StoreReceiptProtocol.Request("SomeStore", "{\"json\":\"order\",\"signature\":\"sig\"}");
            Assert.Equal("wp", request.store);
            Assert.Equal("order", request.receipt.json);
        }

        [Fact]
        public void AlternativeAdsLoadOpenAndCloseThroughTheInterfaces()
        {
            using (var h = new Harness())
            {
                // Each ad, whether interstitial or rewarded, is requested, waited on until loaded
                // and shown. Its handlers append letters in firing order, so the events must read
                // exactly "LOC" within 2.
                foreach (var ad in new object[] { new DummyInterstitialAd(), new AppChairInterstitialAd(), new DummyRewardedAd(), new AdMobRewarded() })
                {
                    string events = "";
                    Action show, request;
                    Func<bool> loaded;
                    // Both interfaces have the same events and members, so the show, request and
                    // loaded delegates let one loop body drive either kind.
                    if (ad is IInterstitialAd i)
                    {
                        i.OnAdLoaded += a => events += "L";
                        i.OnAdOpening += a => events += "O";
                        i.OnAdClosed += a => events += "C";
                        (show, request, loaded) = (i.Show, i.Request, () => i.IsLoaded);
                    }
                    else
                    {
                        var r = (IRewardedAd)ad;
                        r.OnAdLoaded += a => events += "L";
                        r.OnAdOpening += a => events += "O";
                        r.OnAdClosed += a => events += "C";
                        (show, request, loaded) = (r.Show, r.Request, () => r.IsLoaded);
                    }
                    request();
                    h.Until(loaded, 2);
                    show();
                    h.Until(() => events == "LOC", 2);
                }
            }
        }
    }
}
