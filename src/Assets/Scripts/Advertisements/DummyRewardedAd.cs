/*
 * Simulates a rewarded ad without any network: Request marks it loaded and raises OnAdLoaded at
 * once, and Show raises opening and then closed in the same call.
 */
using UnityEngine;
using System;

namespace Solitaire.Advertisements {
    public class DummyRewardedAd : IRewardedAd {
        public DummyRewardedAd() {
        }

        public event Action<IRewardedAd> OnAdClosed;

        public event Action<IRewardedAd> OnAdFailedToLoad;

        public event Action<IRewardedAd> OnAdLoaded;

        public event Action<IRewardedAd> OnAdOpening;

        public void Show() {
            if (loaded) {
                OnAdOpening.SafeInvoke(this);
                // Cleared between the two events, so OnAdClosed listeners see IsLoaded as false
                // and can request again.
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

        /// <summary>
        /// Always false because the whole show completes inside Show.
        /// </summary>
        public bool IsShowing {
            get { return false; }
        }
    }
}
