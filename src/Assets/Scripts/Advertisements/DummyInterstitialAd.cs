/*
 * Stands in for an interstitial ad without showing anything. Request marks it loaded and raises
 * OnAdLoaded. Show acts only when loaded: it raises OnAdOpening, clears the flag and raises
 * OnAdClosed straight away.
 */
using UnityEngine;
using System;

namespace Solitaire.Advertisements {
    public class DummyInterstitialAd : IInterstitialAd {
        public DummyInterstitialAd() {

        }

        public event Action<IInterstitialAd> OnAdClosed;

        public event Action<IInterstitialAd> OnAdFailedToLoad;

        public event Action<IInterstitialAd> OnAdLoaded;

        public event Action<IInterstitialAd> OnAdOpening;

        public void Show() {
            if (loaded) {
                OnAdOpening.SafeInvoke(this);
                // The flag is cleared before OnAdClosed, so a close handler already sees IsLoaded
                // as false and must Request again.
                loaded = false;
                OnAdClosed.SafeInvoke(this);
            }
        }

        public void Request() {
            loaded = true;
            OnAdLoaded.SafeInvoke(this);
        }

        bool loaded = false;
        public bool IsLoaded {
            get { return loaded; }
        }

        public bool IsShowing {
            get { return false; }
        }
    }
}
