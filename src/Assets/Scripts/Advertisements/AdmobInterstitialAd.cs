/*
 * Wraps a single AdMob InterstitialAd that Request creates and that is destroyed again when it
 * fails to load or closes, so each shown ad needs a fresh Request. The wrapper's events forward
 * the AdMob callbacks with this wrapper as the argument. IsShowing tracks the time from opening to
 * closing.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System;

namespace Solitaire.Advertisements {    
	public class AdmobInterstitialAd : IInterstitialAd {
        string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

        public event Action<IInterstitialAd> OnAdClosed;

        public event Action<IInterstitialAd> OnAdFailedToLoad;

        public event Action<IInterstitialAd> OnAdLoaded;

        public event Action<IInterstitialAd> OnAdOpening;

        public AdmobInterstitialAd() {
            DebugOut.Log("ADMOB AdUnitId: {0}", adUnitId);
        }

        /// <summary>
        /// Null means no ad is loading or loaded. Request creates it, and the failure and close
        /// handlers destroy and clear it.
        /// </summary>
        InterstitialAd interstitial;

        public bool IsLoaded {
            // The null check covers the time before the first Request and after each failure or
            // close.
            get { return interstitial != null && interstitial.IsLoaded(); }
        }

        public bool IsShowing {
            get; private set;
        }

        public void Show() {
            if (IsLoaded) {
                interstitial.Show();
            }
        }

        public void Request() {
            // Returns while an ad object exists, whether it is still loading or already loaded, so
            // a second Request cannot start a parallel load.
            if (interstitial != null) {
                return;
            }

            DebugOut.Log("REQUEST ADMOB");
            interstitial = new InterstitialAd(adUnitId);
            interstitial.OnAdClosed += Interstitial_OnAdClosed;
            interstitial.OnAdFailedToLoad += Interstitial_OnAdFailedToLoad;
            interstitial.OnAdOpening += Interstitial_OnAdOpening;
            interstitial.OnAdLoaded += Interstitial_OnAdLoaded;

            AdRequest request = new AdRequest.Builder().Build();
            interstitial.LoadAd(request);
        }

        private void Interstitial_OnAdLoaded(object sender, EventArgs e) {
            DebugOut.Log("ADMOB LOADED");
            OnAdLoaded.SafeInvoke(this);
        }

        void Interstitial_OnAdOpening(object sender, EventArgs e) {
            DebugOut.Log("ADMOB OPENING");
            IsShowing = true;
            OnAdOpening.SafeInvoke(this);
        }

        void Interstitial_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
            DebugOut.Log("ADMOB FAILED TO LOAD {0}", e.Message);
            // Cleared before the event is raised, so a listener that calls Request from the
            // handler gets a new ad object instead of returning early.
            interstitial.Destroy();
            interstitial = null;
            OnAdFailedToLoad.SafeInvoke(this);            
        }

        void Interstitial_OnAdClosed(object sender, EventArgs e) {
            DebugOut.Log("ADMOB CLOSED");
            IsShowing = false;
            // Same order as on failure: the AdController's auto request on close reaches Request
            // after the field is null, so it can load a new ad.
            interstitial.Destroy();
            interstitial = null;
            OnAdClosed.SafeInvoke(this);
        }
	}
}
