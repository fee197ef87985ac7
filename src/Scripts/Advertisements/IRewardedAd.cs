/*
 * Contract for a rewarded ad with the same request, load and show cycle; every event hands back
 * the ad that fired it.
 */
using System;

namespace Solitaire.Advertisements
{
    public interface IRewardedAd
    {
        event Action<IRewardedAd> OnAdClosed;
        event Action<IRewardedAd> OnAdFailedToLoad;
        event Action<IRewardedAd> OnAdLoaded;
        event Action<IRewardedAd> OnAdOpening;

        bool IsLoaded { get; }
        bool IsShowing { get; }

        void Show();
        void Request();
    }
}
