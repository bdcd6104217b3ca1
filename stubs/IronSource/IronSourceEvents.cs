// Stand-in for the IronSource SDK's static event hub (IronSourceEvents). The ad stand-in raises
// these from the engine's frame; the engine host's Reset clears their subscribers.
using System;

/// <summary>
/// Ad lifecycle events. Handlers stay subscribed until the host resets the stand-ins.
/// </summary>
public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;

    internal static void RaiseRewardedVideoAdClosed() { onRewardedVideoAdClosedEvent?.Invoke(); }
    internal static void RaiseInterstitialAdClosed() { onInterstitialAdClosedEvent?.Invoke(); }
    internal static void RaiseBannerAdLoaded() { onBannerAdLoadedEvent?.Invoke(); }

    internal static void Clear()
    {
        onRewardedVideoAdClosedEvent = null;
        onInterstitialAdClosedEvent = null;
        onBannerAdLoadedEvent = null;
    }
}
