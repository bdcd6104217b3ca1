// Stand-in for the IronSource ads SDK's agent (IronSource.Agent). Nothing is fetched or shown:
// the ads "play" for AdDuration seconds of the engine's unscaled time and then report closing; a rewarded
// video played to its end reports its reward first.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ads agent. init makes the rewarded video available and interstitials loadable;
/// loadInterstitial readies one; loadBanner reports the banner loaded on the next frame;
/// a shown ad closes after AdDuration of unscaled time, raising its closed event on the engine's frame.
/// </summary>
public class IronSource
{
    /// <summary>How long a shown ad plays, in unscaled (real) seconds.</summary>
    public const float AdDuration = 2f;

    private static IronSource agent = new IronSource();

    public static IronSource Agent { get { return agent; } }

    private readonly List<string> adUnits = new List<string>();
    private bool bannerRequested;
    private float bannerRequestTime;
    private float adEndTime;
    private bool closedEarly;

    // ---- Readable state for the host and tests (not part of the SDK) ----

    /// <summary>The app key init was given; null before init.</summary>
    public string AppKey { get; private set; }
    /// <summary>The ad units init was given.</summary>
    public IReadOnlyList<string> AdUnits { get { return adUnits; } }
    public bool AdaptersDebug { get; private set; }
    public bool BannerLoaded { get; private set; }
    public bool BannerDisplayed { get; private set; }
    public IronSourceBannerSize BannerSize { get; private set; }
    /// <summary>The position loadBanner was given (the game's IronSourceBannerPosition).</summary>
    public Enum BannerPosition { get; private set; }
    /// <summary>The last state onApplicationPause reported.</summary>
    public bool ApplicationPaused { get; private set; }
    /// <summary>The unit of the ad playing now (IronSourceAdUnits.INTERSTITIAL or REWARDED_VIDEO), or null.</summary>
    public string PlayingAdUnit { get; private set; }
    /// <summary>How many ads were shown to the end.</summary>
    public int AdsCompleted { get; private set; }

    private bool interstitialReady;

    /// <summary>Host side: the player closes the playing ad before its end; it closes on the next frame, unrewarded.</summary>
    public void CloseEarly()
    {
        closedEarly = PlayingAdUnit != null;
        adEndTime = Time.unscaledTime;
    }

    private bool Has(string unit) { return adUnits.Contains(unit); }

    // ---- SDK members ----

    public void init(string appKey, params string[] adUnits)
    {
        if (AppKey != null)
        {
            Debug.LogWarning("IronSource: init called again, ignored");
            return;
        }
        AppKey = appKey;
        this.adUnits.AddRange(adUnits);
        Debug.Log("IronSource: init(" + appKey + ", " + string.Join(", ", adUnits) + ")");
    }

    public void validateIntegration()
    {
        Debug.Log("IronSource: validateIntegration (stand-in, no adapters)");
    }

    public void setAdaptersDebug(bool enabled)
    {
        AdaptersDebug = enabled;
    }

    public void loadInterstitial()
    {
        if (!Has(IronSourceAdUnits.INTERSTITIAL))
        {
            Debug.LogWarning("IronSource: loadInterstitial without the interstitial unit initialised");
            return;
        }
        interstitialReady = true;
    }

    public bool isInterstitialReady()
    {
        return interstitialReady;
    }

    public void showInterstitial()
    {
        if (!interstitialReady || PlayingAdUnit != null)
        {
            Debug.LogWarning("IronSource: showInterstitial failed (no interstitial ready or an ad is playing)");
            return;
        }
        interstitialReady = false;
        Play(IronSourceAdUnits.INTERSTITIAL);
    }

    public bool isRewardedVideoAvailable()
    {
        return Has(IronSourceAdUnits.REWARDED_VIDEO) && PlayingAdUnit == null;
    }

    public void showRewardedVideo()
    {
        if (!isRewardedVideoAvailable())
        {
            Debug.LogWarning("IronSource: showRewardedVideo failed (not available)");
            return;
        }
        Play(IronSourceAdUnits.REWARDED_VIDEO);
    }

    /// <summary>The position type is the game's own enum, so any enum is taken.</summary>
    public void loadBanner(IronSourceBannerSize size, Enum position)
    {
        if (!Has(IronSourceAdUnits.BANNER))
        {
            Debug.LogWarning("IronSource: loadBanner without the banner unit initialised");
            return;
        }
        BannerSize = size;
        BannerPosition = position;
        bannerRequested = true;
        bannerRequestTime = Time.unscaledTime;
    }

    public void displayBanner()
    {
        if (!BannerLoaded)
        {
            Debug.LogWarning("IronSource: displayBanner with no banner loaded");
            return;
        }
        BannerDisplayed = true;
    }

    public void hideBanner()
    {
        BannerDisplayed = false;
    }

    public void onApplicationPause(bool isPaused)
    {
        ApplicationPaused = isPaused;
    }

    // ---- Engine side ----

    private void Play(string unit)
    {
        PlayingAdUnit = unit;
        adEndTime = Time.unscaledTime + AdDuration;
        Debug.Log("IronSource: playing " + unit);
    }

    internal void Tick()
    {
        // Raised on a later frame than the request (unscaled time has moved on since it).
        if (bannerRequested && Time.unscaledTime > bannerRequestTime)
        {
            bannerRequested = false;
            BannerLoaded = true;
            IronSourceEvents.RaiseBannerAdLoaded();
        }

        if (PlayingAdUnit != null && Time.unscaledTime >= adEndTime)
        {
            string unit = PlayingAdUnit;
            PlayingAdUnit = null;
            bool completed = !closedEarly;
            closedEarly = false;
            if (completed) AdsCompleted++;
            Debug.Log("IronSource: closed " + unit);
            if (unit == IronSourceAdUnits.INTERSTITIAL)
                IronSourceEvents.RaiseInterstitialAdClosed();
            else
            {
                if (completed) IronSourceEvents.RaiseRewardedVideoAdRewarded(new IronSourcePlacement());
                IronSourceEvents.RaiseRewardedVideoAdClosed();
            }
        }
    }

    internal static void ResetAgent()
    {
        agent = new IronSource();
    }
}
