// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): plain ads that load and close after a second of engine time; AdRequest.FailLoading makes loading fail.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public static bool FailLoading;

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; internal set; }
    }

    public abstract class MobileAd
    {
        const float Delay = 1f;
        bool loaded, showing;
        float wait;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public bool IsLoaded() { return loaded; }

        protected void Load()
        {
            if (!showing)
            {
                Wait();
            }
        }

        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                showing = true;
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                Wait();
            }
        }

        public void Destroy() { EngineHost.OnFrame -= Frame; }

        void Wait()
        {
            wait = Delay;
            EngineHost.OnFrame -= Frame;
            EngineHost.OnFrame += Frame;
        }

        void Frame()
        {
            // Loading and showing each end after one second of frame time here, unlike the SDK,
            // where the network and the user decide.
            if ((wait -= Time.deltaTime) > 0)
            {
                return;
            }
            Destroy();
            if (showing)
            {
                showing = false;
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            }
            else if (AdRequest.FailLoading)
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
            else
            {
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class InterstitialAd : MobileAd
    {
        /// <summary>
        /// The ad unit ID is ignored here, unlike the SDK, which loads ads for that unit.
        /// </summary>
        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request) { Load(); }
    }

    public class RewardBasedVideoAd : MobileAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public void LoadAd(AdRequest request, string adUnitId) { Load(); }
    }
}
