/*
 * Shows IronSource ads and runs the preloading title screen. A "no ads" flag is stored in
 * PlayerPrefs and decides which ad units are initialised and whether banner and interstitial calls
 * do anything. Awake reads the flag. Start shows the title screen, initialises the SDK, subscribes
 * the close and reward callbacks, and tweens the progress bar. Each show method saves
 * Time.timeScale, sets it to 0, marks AdPlaying and reports an AppsFlyer event. The matching close
 * callback restores the saved scale, records the close time and sets the flags that callers poll.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;

using DG.Tweening;





/// <summary>

/// Singleton that handles ads interactions

/// </summary>

public class AdManager : Singleton<AdManager>

{
    #region Declarations

    /// <summary>
    /// Handler type for listeners to a completed rewarded video; it takes no arguments, so
    /// listeners read any other state themselves.
    /// </summary>
    public delegate void RewardedVideoShownHandler();

    public static event RewardedVideoShownHandler OnRewardedVideoShown;



    [Header("Minimum level to display skippable ads")]

    public int SkippableAdMinLevelRequired = 1;



    [Header("Preloading Title screen references")]

    public RectTransform PreloadingScreen;

    public RectTransform PreloadingTapToPlay;

    public Image PreloadingProgress;



    /// <summary>
    /// Counted in unscaled seconds by WaitForRewardedVideo, so it still runs out while an ad holds
    /// the time scale at 0.
    /// </summary>
    [Header("Seconds to wait for a rewarded video before giving up")]

    public float RewardedVideoWaitTime = 10f;



    /// <summary>
    /// HasTimeFromLastAdPassed compares this against unscaled seconds since the last ad closed.
    /// </summary>
    [Header("Skip ad countdown")]

    public float SkipAdCountDownTimer;



    [Header("Test mode for android/ios target builds")]

    [Rename("Using test")]

    public bool UseTestForMobile;



    /// <summary>
    /// When set, FillProgressBar skips the tween and calls TitleScreenTapped straight away.
    /// </summary>
    [Rename("Turn title screen off")]

    public bool TitleScreenOff;



    /// <summary>
    /// Duration of the tween that takes the fill from 0, as set in Start, to 1.
    /// </summary>
    [Header("Progress bar time to fill up")]

    public float PreloadingTime;

    [Header("Trigger review request after X amount of lines")]

    [Rename("Amount")]

    public int EnoughForTriggerReviewRequest;



    [Space(20)]

    [Header("Android application url for rate redirection")]

    public string AndroidAppUrl = "market://details?id=com.google.earth";



    [Space(20)]

    [Header("Text placed in title of rate pop up window")]

    [Rename("Title")]

    public string RatePopUpTitle;



    [Header("Text placed in body request of rate pop up window")]

    [Rename("Message")]

    public string RatePopUpMessage;



    [Header("Text placed in button to submit rate request")]

    [Rename("Ok button")]

    public string RatePopUpRateButton;



    [Header("Text placed in button to decline rate request")]

    [Rename("Decline button")]

    public string RatePopUpDeclineButton;



    [Header("Text placed in later button")]

    [Rename("Remind later")]

    public string RatePopUpRemindButton;



    public GameObject NoAdsButtonGO;



    /// <summary>
    /// Set by the show methods on device and cleared by the close callbacks; the editor paths never
    /// set it.
    /// </summary>
    public bool AdPlaying { get; private set; }





    /// <summary>
    /// Guards every banner and interstitial path; rewarded videos stay available when it is set.
    /// </summary>
    private bool adsDisabled;



    /// <summary>
    /// Set only when OnBannerLoaded displays a banner, so DisableAds hides only a banner that is
    /// showing.
    /// </summary>
    private bool bannerShown;



    /// <summary>
    /// Unscaled time of the last ad close; it starts at 0, so before any ad the skip check measures
    /// from app start.
    /// </summary>
    private float adShownTime;



    private float progressFillAmount;

    /// <summary>
    /// Time scale saved just before a show call freezes the game; the close callbacks write it
    /// back.
    /// </summary>
    private float timeScale;



    private bool wasRewardedVideoFinished;

    /// <summary>
    /// Cleared at each rewarded show and set by the reward callback; the closed callback copies it
    /// into the finished flag.
    /// </summary>
    private bool wasRewardedVideoRewarded;

    private bool wasInterstitialVideoFinished;

    private bool initialStart;



    #endregion



    protected override void Awake()

    {

        base.Awake();



        initialStart = true;



        // A missing key reads as 0, so a fresh install has ads on.
        adsDisabled = PlayerPrefs.GetInt("AdsDisabled", 0) == 1;



        if (adsDisabled)

        {

            NoAdsButtonGO.SetActive(false);

        }



        // Runs in Awake, before Start's FillProgressBar creates the first tween.
        DOTween.Init();

    }



    /// <summary>
    /// The stored flag makes the next launch initialise only the rewarded unit; for this session
    /// the adsDisabled checks stop further banners and interstitials.
    /// </summary>
    public void DisableAds()

    {

        adsDisabled = true;



        PlayerPrefs.SetInt("AdsDisabled", 1);



        NoAdsButtonGO.SetActive(false);



        if (bannerShown)

        {

            // bannerShown is cleared so a second call does not hide the banner again.
            IronSource.Agent.hideBanner();



            bannerShown = false;

        }

    }



    #region Core

    /// <summary>
    /// Order matters: the screen is shown with the prompt hidden and the bar empty before the SDK
    /// starts and the tween begins.
    /// </summary>
    void Start()

    {

        PreloadingScreen.gameObject.SetActive(true);

        PreloadingTapToPlay.gameObject.SetActive(false);



        progressFillAmount = 0f;

        PreloadingProgress.fillAmount = 0f;



        Initialize();



        FillProgressBar();

    }



    /// <summary>

    /// Initialize all reference to ads callbaks

    /// </summary>

    private void Initialize()

    {

        if (adsDisabled)

        {

            // With ads turned off, only rewarded video is initialised, so purchases still leave
            // rewarded videos working.
            IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO);

        }

        else

        {

            IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL,

                        IronSourceAdUnits.BANNER);

        }



        IronSource.Agent.validateIntegration();

        IronSource.Agent.setAdaptersDebug(true);



        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoFinished;

        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoRewarded;

        IronSourceEvents.onInterstitialAdClosedEvent += OnInterstitialClosed;

        IronSourceEvents.onBannerAdLoadedEvent += OnBannerLoaded;



        if (!adsDisabled)

        {

            // This only requests a banner; it appears when OnBannerLoaded fires.
            ShowBanner();

            // Preloads one interstitial so the first ShowInterstitial can have one ready;
            // OnInterstitialClosed requests the next.
            CacheInterstitial();

        }

    }
    /// <summary>

    /// Loads an interstitial ad in the background

    /// </summary>

    public void CacheInterstitial()

    {

        IronSource.Agent.loadInterstitial();

    }



    public void ShowInterstitial()

    {

        // No ad is shown here, but the finished flag is set at once so code polling
        // WasInterstitialVideoFinished moves on.
        if (Application.isEditor || adsDisabled)

        {

            wasInterstitialVideoFinished = true;

            return;

        }



        IronSource.Agent.showInterstitial();



        AdPlaying = true;



        // For example, a scale of 1 is saved, the game runs at 0 during the ad, and 1 returns on
        // close.
        timeScale = Time.timeScale;

        Time.timeScale = 0f;



        wasInterstitialVideoFinished = false;



        var eventsDict = new Dictionary<string, string>();

        eventsDict.Add("ad_type", "Skippable");

        // The event is sent right after the show request, whether or not the SDK actually displays
        // an ad.
        AppsFlyer.trackRichEvent("ad_watched", eventsDict);

    }



    public void ShowBanner()

    {
        if (adsDisabled)
        {

            return;

        }
        IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);

    }
    #region Checkers

    /// <summary>

    /// Can we show a rewarded-type video?

    /// </summary>

    public bool CanShowRewardedVideo()

    {

        // Unlike the interstitial check, this ignores adsDisabled, because rewarded video stays on
        // after ads are disabled.
        return IronSource.Agent.isRewardedVideoAvailable();

    }



    public bool CanShowInterstitialVideo()

    {

        if (adsDisabled)

        {

            return false;

        }



        return IronSource.Agent.isInterstitialReady();

    }

    #endregion



    /// <summary>

    /// Waits until a rewarded video can be shown, or until RewardedVideoWaitTime real seconds have passed

    /// </summary>

    public System.Collections.IEnumerator WaitForRewardedVideo()

    {

        // Unscaled time is used because the time scale may be 0. Starting at 5 s with a wait of
        // 10, it gives up at 15. It ends the same way on success or timeout, so callers must check
        // CanShowRewardedVideo again.
        float giveUpTime = Time.unscaledTime + RewardedVideoWaitTime;

        yield return new WaitUntil(() => CanShowRewardedVideo() || Time.unscaledTime >= giveUpTime);

    }



    public void ShowRewardedVideo()

    {

        // In the editor the video counts as watched and listeners fire at once, without freezing
        // time.
        if (Application.isEditor)

        {

            wasRewardedVideoFinished = true;



            if (OnRewardedVideoShown != null)

            {

                OnRewardedVideoShown();

            }



            return;

        }



        IronSource.Agent.showRewardedVideo();



        AdPlaying = true;



        timeScale = Time.timeScale;

        Time.timeScale = 0f;



        // Both flags are cleared so results from an earlier video cannot carry over.
        wasRewardedVideoFinished = false;

        wasRewardedVideoRewarded = false;



        var eventsDict = new Dictionary<string, string>();

        eventsDict.Add("ad_type", "Reward");

        AppsFlyer.trackRichEvent("ad_watched", eventsDict);

    }



    /// <summary>

    /// Determines if we can skip currently displyed ad or not

    /// </summary>

    public bool HasTimeFromLastAdPassed()

    {

        // With a timer of 5 and a close at 20 unscaled seconds, this returns false until 25.
        return Time.unscaledTime - adShownTime >= SkipAdCountDownTimer;

    }



    public bool WasRewardedVideoFinished()

    {

        return wasRewardedVideoFinished;

    }



    public bool WasInterstitialVideoFinished()

    {

        return wasInterstitialVideoFinished;

    }



    private void OnApplicationPause(bool isPaused)

    {

        IronSource.Agent.onApplicationPause(isPaused);

    }



    private void FillProgressBar()

    {

        if (!TitleScreenOff)

        {

            // Tweens from the current fill to 1 over PreloadingTime; the tap prompt appears only
            // when the tween completes.
            DOTween.To(

               () => {

                   return PreloadingProgress.fillAmount;

               },

               x => {

                   PreloadingProgress.fillAmount = x;

               },

               1f, PreloadingTime).OnComplete(() =>

               {

                   PreloadingTapToPlay.gameObject.SetActive(true);

               });

        }

        else

        {

            TitleScreenTapped();

        }

    }



    public void TitleScreenTapped()

    {

        PreloadingTapToPlay.gameObject.SetActive(false);

        PreloadingScreen.gameObject.SetActive(false);



        // With no current WhiteCube, play starts by creating a block line; otherwise continuous
        // firing resumes.
        if (WhiteCube.CurrentWhiteCube == null)

        {

            LevelsManager.I.BlockLineManager.CreateBlockLine();

        }

        else

        {

            GunBreaker.Managers.PlayerActionManager.Instance.StartContinuosFiring();

        }

    }

    private void OnBannerLoaded()
    {
        Debug.Log("Banner loaded");

        // DisableAds may run after loadBanner but before the load completes, so the flag is
        // checked again here.
        if (!adsDisabled)
        {

            bannerShown = true;

            IronSource.Agent.displayBanner();
        }
    }

    private void OnRewardedVideoRewarded(IronSourcePlacement placement)
    {
        // This only records the reward; OnRewardedVideoFinished decides what it grants.
        Singleton<AdManager>.I.wasRewardedVideoRewarded = true;
    }

    private void OnRewardedVideoFinished()
    {
        Debug.Log("Rewarded finished");
        // The closed callback restores the time scale saved when the ad was shown; if two ads
        // overlap, the second show overwrites the saved value with 0 and the game stays frozen.
        // The video counts as finished, and listeners are told, only when it was watched to its
        // reward; one closed before then grants nothing.
        Singleton<AdManager>.I.wasRewardedVideoFinished = Singleton<AdManager>.I.wasRewardedVideoRewarded;

        // The close time is stored for HasTimeFromLastAdPassed.
        Singleton<AdManager>.I.adShownTime = Time.unscaledTime;



        Singleton<AdManager>.I.AdPlaying = false;



        Time.timeScale = Singleton<AdManager>.I.timeScale;



        if (Singleton<AdManager>.I.wasRewardedVideoFinished && OnRewardedVideoShown != null)

        {

            OnRewardedVideoShown.Invoke();

        }
    }

    private void OnInterstitialClosed()
    {
        Debug.Log("Interstitial closed");
        Singleton<AdManager>.I.wasInterstitialVideoFinished = true;



        Singleton<AdManager>.I.adShownTime = Time.unscaledTime;



        // The next interstitial is requested straight after the close so another can be ready.
        Singleton<AdManager>.I.CacheInterstitial();



        Singleton<AdManager>.I.AdPlaying = false;

        Time.timeScale = Singleton<AdManager>.I.timeScale;
    }

    #endregion

}
