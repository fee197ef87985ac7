/*
 * Lazily creates a persistent singleton that owns one AdMob interstitial and one rewarded ad (a
 * UnityRewardedAd component on its own object), and re-raises their callbacks as parameterless
 * events. Init runs once, guarded by didInit, whether it is reached through Instance or through
 * Unity's Start. A failed load hands the matching Request method to an AutoRetry helper when that
 * retry flag is set and no retry is pending. Closing a rewarded ad polls billing info and, if
 * AutoRequestRewarded is set, requests another ad. The stored AdsEnabled preference gates only the
 * interstitial show and request paths.
 */
using UnityEngine;
using System.Collections;

namespace Solitaire.Advertisements {

    public class AdController : MonoBehaviour {
        static AdController instance;

        /// <summary>
        /// Returns the stored instance without creating it; the field is set only inside Instance,
        /// so this stays null until Instance has been read once.
        /// </summary>
        public static AdController UnsafeInstance {
            get { return instance; }
        }

        /// <summary>
        /// On first access, builds a GameObject named AdController, adds this component,
        /// initializes it at once rather than waiting for Start, and keeps it across scene loads.
        /// </summary>
        public static AdController Instance {
            get {
                if (instance == null) {
                    var obj = new GameObject("AdController");
                    instance = obj.AddComponent<AdController>();
                    instance.Init();

                    DontDestroyOnLoad(instance);
                }

                return instance;
            }
        }

        /// <summary>
        /// Makes the later Start call do nothing when Instance has already run Init.
        /// </summary>
        bool didInit = false;

        /// <summary>
        /// Defaults: interstitials are not re-requested after closing, but rewarded ads are; both
        /// retry after failed loads.
        /// </summary>
        public bool AutoRequestInterstitial = false;
        public bool AutoRequestRewarded = true;

        public bool AutoRetryInterstitial = true;
        public bool AutoRetryRewarded = true;
        /// <summary>
        /// Seconds passed both to the AutoRetry constructors in Init and to each Retry call.
        /// </summary>
        public float InterstitialRetryTime = 40f;
        public float RewardedRetryTime = 20f;
        AutoRetry interstitialRetry;
        AutoRetry rewardedRetry;

        /// <summary>
        /// Created in Init under the key "AdsEnabled" with a default of true, so AdsEnabled needs
        /// Init to have run first.
        /// </summary>
        Solitaire.Utilities.PlayerPrefsBool adsEnabled;

        IInterstitialAd interstitialAd;
        IRewardedAd rewardedAd;

        void Start() {
            Init();
        }

        public bool AdsEnabled {
            get {
                return adsEnabled.Value;
            }

            set {
                adsEnabled.Value = value;
            }
        }

        public event System.Action OnInterstitialClosed;
        public event System.Action OnInterstitialFailedToLoad;
        public event System.Action OnInterstitialOpening;
        public event System.Action OnInterstitialLoaded;

        public event System.Action OnRewardedClosed;
        public event System.Action OnRewardedFailedToLoad;
        public event System.Action OnRewardedOpening;
        public event System.Action OnRewardedLoaded;

        /// <summary>
        /// Handlers are attached before any request can be made. The retry helpers read by the
        /// Request methods exist once this returns, so those methods need Init first.
        /// </summary>
        public void Init() {
            if (didInit) {
                return;
            }

            interstitialAd = new Solitaire.Advertisements.AdmobInterstitialAd();
            adsEnabled = new Solitaire.Utilities.PlayerPrefsBool("AdsEnabled", true);

            DontDestroyOnLoad(this);

            interstitialAd.OnAdClosed += InterstitialAd_OnAdClosed;
            interstitialAd.OnAdFailedToLoad += InterstitialAd_OnAdFailedToLoad;
            interstitialAd.OnAdLoaded += InterstitialAd_OnAdLoaded;
            interstitialAd.OnAdOpening += InterstitialAd_OnAdOpening;

            // The rewarded ad is a component on this object, while the interstitial is a plain
            // object.
            rewardedAd = gameObject.AddComponent<UnityRewardedAd>();
            rewardedAd.OnAdClosed += RewardedAd_OnAdClosed;
            rewardedAd.OnAdFailedToLoad += RewardedAd_OnAdFailedToLoad;
            rewardedAd.OnAdLoaded += RewardedAd_OnAdLoaded;
            rewardedAd.OnAdOpening += RewardedAd_OnAdOpening;

            interstitialRetry = new AutoRetry(InterstitialRetryTime);
            rewardedRetry = new AutoRetry(RewardedRetryTime);

            didInit = true;
        }

        private void RewardedAd_OnAdOpening(IRewardedAd obj) {
            OnRewardedOpening.SafeInvoke();
        }

        private void RewardedAd_OnAdLoaded(IRewardedAd obj) {
            OnRewardedLoaded.SafeInvoke();
        }

        private void RewardedAd_OnAdFailedToLoad(IRewardedAd obj) {
            OnRewardedFailedToLoad.SafeInvoke();
            // Hands RequestRewarded to rewardedRetry only when no retry is in progress, so
            // repeated failures don't queue extra retries; RequestRewarded itself also returns
            // early while IsRetrying is true.
            if (AutoRetryRewarded && !rewardedRetry.IsRetrying) {
                rewardedRetry.Retry(this, RequestRewarded, RewardedRetryTime);
            }
        }

        private void RewardedAd_OnAdClosed(IRewardedAd obj) {
            OnRewardedClosed.SafeInvoke();
            // Started before the optional auto request, so billing is polled after every rewarded
            // close regardless of AutoRequestRewarded.
            StartCoroutine(UpdateBilling());
            if (AutoRequestRewarded) {
                RequestRewarded();
            }
        }

        /// <summary>
        /// Polls billing info three times after a rewarded close: waits of 5, 5 and 15 seconds give
        /// calls at 5, 10 and 25 seconds.
        /// </summary>
        IEnumerator UpdateBilling() {
            yield return new WaitForSeconds(5);
            Solitaire.Global.Model.StaticModel.Billing.GetInfo();

            yield return new WaitForSeconds(5);
            Solitaire.Global.Model.StaticModel.Billing.GetInfo();

            yield return new WaitForSeconds(15);
            Solitaire.Global.Model.StaticModel.Billing.GetInfo();            
        }

        public bool IsInterstitialLoaded {
            get { return interstitialAd.IsLoaded; }
        }

        public bool IsInterstitialShowing {
            get { return interstitialAd.IsShowing; }
        }

        public bool IsRewardedLoaded {
            get { return rewardedAd.IsLoaded; }
        }

        public bool IsRewardedShowing {
            get { return rewardedAd.IsShowing; }
        }

        private void InterstitialAd_OnAdOpening(IInterstitialAd obj) {
            OnInterstitialOpening.SafeInvoke();
        }

        private void InterstitialAd_OnAdLoaded(IInterstitialAd obj) {
            OnInterstitialLoaded.SafeInvoke();
        }

        private void InterstitialAd_OnAdFailedToLoad(IInterstitialAd obj) {
            OnInterstitialFailedToLoad.SafeInvoke();
            if (AutoRetryInterstitial && !interstitialRetry.IsRetrying) {
                interstitialRetry.Retry(this, RequestInterstitial, InterstitialRetryTime);
            }
        }

        private void InterstitialAd_OnAdClosed(IInterstitialAd obj) {
            OnInterstitialClosed.SafeInvoke();
            if (AutoRequestInterstitial) {
                RequestInterstitial();
            }
        }

        /// <summary>
        /// Does nothing when ads are disabled; the ad's own Show then ignores the call unless an ad
        /// is loaded.
        /// </summary>
        public void ShowInterstitial() {
            if (!AdsEnabled) {
                return;
            }
            DebugOut.Log("Show interstitial");
            interstitialAd.Show();
        }

        public void RequestInterstitial() {
            if (!AdsEnabled) {
                return;
            }
            // Skipped while interstitialRetry reports a pending retry or an ad is already loaded.
            if (interstitialRetry.IsRetrying || interstitialAd.IsLoaded) {
                return;
            }
            DebugOut.Log("Request interstitial");
            interstitialAd.Request();
        }

        /// <summary>
        /// Unlike the interstitial paths, the rewarded show and request ignore AdsEnabled.
        /// </summary>
        public void ShowRewarded() {
            rewardedAd.Show();
        }

        public void RequestRewarded() {
            if (rewardedRetry.IsRetrying) {
                return;
            }
            rewardedAd.Request();
        }

        /// <summary>
        /// Stops both retry helpers, which were started on this component.
        /// </summary>
        public void StopRetrying() {
            interstitialRetry.Stop(this);
            rewardedRetry.Stop(this);
        }
    }
}
