// Stand-in for the IronSource SDK's static event hub (IronSourceEvents) and its IronSourcePlacement. The ad stand-in raises
// these from the engine's frame; the engine host's Reset clears their subscribers.
using System;

/// <summary>
/// Ad lifecycle events. Handlers stay subscribed until the host resets the stand-ins.
/// </summary>
public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdClosedEvent;
    /// <summary>Raised when a rewarded video has played to its end, before it closes.</summary>
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;

    internal static void RaiseRewardedVideoAdClosed() { onRewardedVideoAdClosedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdRewarded(IronSourcePlacement placement) { onRewardedVideoAdRewardedEvent?.Invoke(placement); }
    internal static void RaiseInterstitialAdClosed() { onInterstitialAdClosedEvent?.Invoke(); }
    internal static void RaiseBannerAdLoaded() { onBannerAdLoadedEvent?.Invoke(); }

    internal static void Clear()
    {
        onRewardedVideoAdClosedEvent = null;
        onRewardedVideoAdRewardedEvent = null;
        onInterstitialAdClosedEvent = null;
        onBannerAdLoadedEvent = null;
    }
}

/// <summary>The placement a rewarded video was watched in; the game reads nothing of it.</summary>
public class IronSourcePlacement { }
