/*
 * Wraps the Unity Ads rewarded video placement behind IRewardedAd. IsLoaded and IsShowing are read
 * from the Advertisement API on every call, while the private loaded flag only gates the
 * OnAdLoaded event that Update raises when the placement becomes ready. Show clears that flag, so
 * Update announces the next ready video again. The show result reaches ResultCallback, which
 * raises OnAdClosed whatever the outcome was.
 */
using UnityEngine;
using System;
using UnityEngine.Advertisements;

namespace Solitaire.Advertisements {
    public class UnityRewardedAd : MonoBehaviour, IRewardedAd {
        public UnityRewardedAd() {

        }

        public event Action<IRewardedAd> OnAdClosed;

        public event Action<IRewardedAd> OnAdFailedToLoad;

        public event Action<IRewardedAd> OnAdLoaded;

        public event Action<IRewardedAd> OnAdOpening;

        string GetUID() {
            // The gamerSid sent with each show is the device UID with ":coins" appended.
            return string.Format("{0}:coins", DeviceID.GenerateDeviceUID());
        }

        public void Show() {
            if (IsLoaded) {
                loaded = false;
                OnAdOpening.SafeInvoke(this);

                var options = new ShowOptions {
                    resultCallback = ResultCallback,
                    gamerSid = GetUID()
                };
                Advertisement.Show("rewardedVideo", options);
            }
        }

        void ResultCallback(ShowResult result) {
            OnAdClosed.SafeInvoke(this);
        }

        public void Request() {
            if (IsLoaded) {
                OnAdLoaded.SafeInvoke(this);
            } else {
                OnAdFailedToLoad.SafeInvoke(this);
            }
        }

        public bool IsLoaded {
            get {
                return Advertisement.IsReady("rewardedVideo");
            }
        }

        public bool IsShowing {
            get {
                return Advertisement.isShowing;
            }
        }

        bool loaded = false;
        void Update() {
            if (!loaded && Advertisement.IsReady("rewardedVideo")) {
                loaded = true;
                OnAdLoaded.SafeInvoke(this);
            }
        }
    }
}
