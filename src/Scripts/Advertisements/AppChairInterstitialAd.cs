/*
 * Interstitial ad that always reports itself as loaded. Request only raises OnAdLoaded, and Show
 * raises OnAdOpening and then OnAdClosed within the same call.
 */
using UnityEngine;
using System;

namespace Solitaire.Advertisements {
    public class AppChairInterstitialAd : IInterstitialAd {
        private int user_id = 1;

        public AppChairInterstitialAd() {
            DebugOut.Log("AppChair user_id: {0}", user_id);
        }

        public event Action<IInterstitialAd> OnAdClosed;

        public event Action<IInterstitialAd> OnAdFailedToLoad;

        public event Action<IInterstitialAd> OnAdLoaded;

        public event Action<IInterstitialAd> OnAdOpening;

        public bool IsLoaded {
            get { return true; }
        }

        public bool IsShowing {
            get; private set;
        }

        public void Show() {
            if (IsLoaded) {
                OnAdOpening.SafeInvoke(this);
                IsShowing = true;
                // IsShowing is false again before OnAdClosed runs, so no handler ever observes it
                // as true.
                IsShowing = false;
                OnAdClosed.SafeInvoke(this);
            }
        }

        public void Request() {
            OnAdLoaded.SafeInvoke(this);
        }
    }
}
