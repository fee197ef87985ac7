/*
 * Contract for a full-screen ad that is first requested, then shown once loaded; each event passes
 * back the ad that raised it.
 */
using System;

namespace Solitaire.Advertisements
{
    public interface IInterstitialAd
    {
        event Action<IInterstitialAd> OnAdClosed;
        event Action<IInterstitialAd> OnAdFailedToLoad;
        event Action<IInterstitialAd> OnAdLoaded;
        event Action<IInterstitialAd> OnAdOpening;

        bool IsLoaded { get; }
        bool IsShowing { get; }

        void Show();
        void Request();
    }
}
