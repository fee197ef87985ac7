/*
 * Wraps the Google Mobile Ads rewarded video singleton behind IRewardedAd and re-raises its
 * loaded, failed, opening and closed callbacks as events that pass this wrapper. The constructor
 * subscribes to the shared singleton. Request loads with the fixed unit id unless an ad is already
 * loaded, and Show plays only a loaded ad. IsShowing is set when the ad opens and cleared when it
 * closes.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

namespace Solitaire.Advertisements {
    public class AdMobRewarded : IRewardedAd {
        /// <summary>
        /// Taken from RewardBasedVideoAd.Instance, so every wrapper shares one underlying ad
        /// object, and each constructed wrapper adds its own handlers to it.
        /// </summary>
        private RewardBasedVideoAd rewardAd;
        private string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX~XXXXXXXXXX";

        public AdMobRewarded() {
            this.rewardAd = RewardBasedVideoAd.Instance;
            this.rewardAd.OnAdClosed += RewardAd_OnAdClosed;
            this.rewardAd.OnAdFailedToLoad += RewardAd_OnAdFailedToLoad;
            this.rewardAd.OnAdOpening += RewardAd_OnAdOpening;
            this.rewardAd.OnAdLoaded += RewardAd_OnAdLoaded;
        }

        string GetUID() {
            return string.Format("{0}:coins", DeviceID.GenerateDeviceUID());
        }

        public event Action<IRewardedAd> OnAdClosed;

        public event Action<IRewardedAd> OnAdFailedToLoad;

        public event Action<IRewardedAd> OnAdLoaded;

        public event Action<IRewardedAd> OnAdOpening;

        public bool IsLoaded {
            get { return rewardAd.IsLoaded(); }
        }

        /// <summary>
        /// False until the opening callback arrives, so it does not cover the time between Show and
        /// opening.
        /// </summary>
        public bool IsShowing { get; private set; }

        public void Show() {
            if (IsLoaded) {
                rewardAd.Show();
            }
        }

        public void Request() {
            // Skips a new load while an ad is already ready to show.
            if (IsLoaded) {
                return;
            }

            AdRequest request = new AdRequest.Builder()
                    .Build();

            this.rewardAd.LoadAd(request, adUnitId);
        }

        private void RewardAd_OnAdLoaded(object sender, EventArgs e) {
            
            OnAdLoaded.SafeInvoke(this);
        }

        private void RewardAd_OnAdOpening(object sender, EventArgs e) {
            
            IsShowing = true;
            OnAdOpening.SafeInvoke(this);
        }

        private void RewardAd_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
            
            OnAdFailedToLoad.SafeInvoke(this);
        }

        private void RewardAd_OnAdClosed(object sender, EventArgs e) {
            
            IsShowing = false;
            OnAdClosed.SafeInvoke(this);
        }
    }
}
