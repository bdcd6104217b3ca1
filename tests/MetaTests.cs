/*
 * Covers the systems around gameplay: offline earnings, gun previews with selection and unlocks
 * that persist, ad playback and its hold on time scale, and SDK start-up. Tests build the
 * example's scene, optionally add UI it lacks through MetaScene before Load, and seed PlayerPrefs
 * to stand for an earlier session. Time is driven with Run, Step, Focus and Pause. The SDK stubs
 * record SdkCall lists, which are joined into strings so a whole call sequence is compared at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Objects the example's scene lacks, added under its root before it loads.</summary>
static class MetaScene
{
    public static T Ui<T>(GameScene s, bool active = true) where T : Component
    {
        // The RectTransform is added at construction so the UI component has a rect. Passing
        // active as false lets a pop-up start hidden.
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(s.Root.transform);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The sprite and model child are filled so pop-ups and previews have something to show; the
    /// model's activeSelf is what the tests check.
    /// </summary>
    public static Gun AddGun(GameScene s, int id, int unlockLevel = 0, bool active = true)
    {
        Gun gun = Ui<Gun>(s, active);
        gun.ID = id;
        gun.UnlockLevel = unlockLevel;
        gun.GunSprite = new Sprite();
        gun.GunObject = new GameObject("Model");
        gun.GunObject.transform.SetParent(gun.transform);
        return gun;
    }
}

/// <summary>Offline profit, guns, ads, analytics start-up.</summary>
public class MetaTests : EngineTest
{
    /// <summary>
    /// The absence is subtracted in seconds before converting to an OLE date, which counts days as
    /// a double. The string uses the current culture, the same one double.Parse uses below.
    /// </summary>
    static string Ago(double seconds) => DateTime.UtcNow.AddSeconds(-seconds).ToOADate().ToString();

    [Fact]
    public void OfflineProfitShowsThenCollectsX1AndAfterAVideoX3()
    {
        // Level 1 with 245 s away: 4 whole minutes × 0.5 = 2, times level 2 = 4, and ×3 gives 12.
        // The same stored-plus-one level appears in the theory below.
        PlayerPrefs.SetInt("CurrentLevel", 1);
        PlayerPrefs.SetString("OfflineTime", Ago(4 * 60 + 5));
        GameScene s = Scene();
        Run(0.1f);
        OfflineProfitPopUp popUp = s.Offline.OfflineProfitPopUp;
        Assert.Equal("4", popUp.EarnedText.text);
        Assert.Equal("12", popUp.CollectX3Text.text);
        popUp.Collect(false);
        Assert.Equal(4, s.Coins.Coins);
        Assert.False(popUp.gameObject.activeSelf);

        EngineHost.Focus(false); // the time left is saved, then moved 4 min 5 s back
        double left = double.Parse(PlayerPrefs.GetString("OfflineTime", "0"));
        // 245 / 86400 turns 245 s into the days an OLE date counts.
        PlayerPrefs.SetString("OfflineTime", (left - 245 / 86400.0).ToString());
        EngineHost.Focus(true);
        Assert.True(popUp.gameObject.activeSelf);
        popUp.Collect(true);
        // The half second lets the video start before it is closed.
        Run(0.5f);
        IronSource.Agent.CloseEarly(); // closed before its end: no reward, the pop-up stays
        Run(0.5f);
        Assert.True(popUp.gameObject.activeSelf);
        popUp.Collect(true);
        EngineHost.Pause(true); // the video pauses the app for under a minute
        EngineHost.Pause(false);
        Run(1f);
        // One second in, the coins are still 4; the reward comes only at the video's end, giving 4
        // + 12 = 16.
        Assert.Equal(4, s.Coins.Coins); // the video plays
        Run(1.5f);
        Assert.Equal(16, s.Coins.Coins);
        Assert.False(popUp.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(30 * 60, "50")] // 30 periods x 0.5 = 15, capped to 10, x level 5
    [InlineData(59, null)]      // under MinOfflineSeconds: no pop-up, the time is still cleared
    public void OfflineProfitIsCappedAndNeedsTheMinimumAbsence(int secondsAway, string earned)
    {
        PlayerPrefs.SetInt("CurrentLevel", 4);
        PlayerPrefs.SetString("OfflineTime", Ago(secondsAway));
        OfflineProfitPopUp popUp = Scene().Offline.OfflineProfitPopUp;
        Run(0.1f);
        // The pop-up is shown exactly when an earned text is expected.
        Assert.Equal(earned != null, popUp.gameObject.activeSelf);
        Assert.Equal(earned ?? "", popUp.EarnedText.text ?? "");
        // The key remains but is set to "", since a removed key would return the "unset" default.
        Assert.Equal("", PlayerPrefs.GetString("OfflineTime", "unset"));
    }

    [Fact]
    public void GunsPreviewRotateThroughReachableOnesAndEquipFromThePopUp()
    {
        Gun gun1 = null, gun2 = null;
        GunPanel panel = null;
        NewGunPopUp popUp = null;
        GameScene s = Scene(x =>
        {
            gun1 = MetaScene.AddGun(x, 1, 1);
            gun2 = MetaScene.AddGun(x, 2, 5);
            panel = MetaScene.Ui<GunPanel>(x);
            panel.Guns = new List<Gun> { x.Gun, gun1, gun2 };
            panel.ScrollGunsDelay = panel.AutorotateDelay = 1f;
            panel.OpenDistance = 300;
            panel.ChangeStateDuration = panel.ArrowRotationDuration = 0.5f;
            panel.ChangeStateEase = panel.ArrowRotationEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
            panel.ArrowImage = MetaScene.Ui<Image>(x).rectTransform;
            panel.AutorotateButton = MetaScene.Ui<AutorotateButton>(x);
            panel.AutorotateButton.ButtonImage = panel.AutorotateButton.gameObject.AddComponent<Image>();
            popUp = MetaScene.Ui<NewGunPopUp>(x, false);
            popUp.GunImage = popUp.gameObject.AddComponent<Image>();
            popUp.LineSpawnDelay = 1f;
        });
        var selected = new List<Gun>();
        s.Weapons.OnGunSelected += (sender, gun) => selected.Add(gun);
        Run(0.1f);
        panel.ChangeState();
        Run(0.2f);
        // The first slide started 0.2 s earlier and lasts 0.5 s, so this call lands mid-slide.
        panel.ChangeState(); // mid-slide: ignored
        Run(0.5f);
        // The panel ends at the full OpenDistance of 300 downward, and the arrow ends at 90°.
        Assert.Equal(-300f, ((RectTransform)panel.transform).anchoredPosition.y, 2);
        Assert.Equal(90f, panel.ArrowImage.eulerAngles.z, 1);

        // The preview shows gun1's model and hides the current gun's model; 2.1 s later the
        // current gun is shown again.
        panel.ScrollGuns();
        Assert.True(gun1.GunObject.activeSelf);
        Assert.False(s.Gun.GunObject.activeSelf);
        Run(2.1f);
        Assert.True(s.Gun.GunObject.activeSelf);

        // After the 1 s delay, autorotation selects and saves gun1. A second later it skips gun2,
        // which needs level 5, and returns to the default gun.
        panel.Autorotate();
        Run(1.1f);
        Assert.Equal(1, PlayerPrefs.GetInt("SelectedGun"));
        Run(1f);
        Assert.Same(s.Gun, Gun.SelectedGun); // gun2 needs level 5
        panel.CancelAutorotate();

        popUp.Show(gun2);
        Assert.Same(gun2.GunSprite, popUp.GunImage.sprite);
        popUp.Equip();
        Assert.False(popUp.gameObject.activeSelf);
        Assert.True(gun2.GunObject.activeSelf);
        // The recorded order is the default gun, gun1 and the default gun again from autorotation,
        // then gun2 from the pop-up.
        Assert.Equal(new[] { s.Gun, gun1, s.Gun, gun2 }, selected);
        Run(1.1f);
        // After LineSpawnDelay of 1 s, a line of 4 blocks is spawned.
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
    }

    [Fact]
    public void TheSelectedGunAndUnlocksComeBackNextStart()
    {
        Gun gun1 = null;
        GameScene s = Scene(x => gun1 = MetaScene.AddGun(x, 1));
        Run(0.1f);
        gun1.Select();
        s.Weapons.UnlockGun(1);
        // Destroying the root ends the first scene while PlayerPrefs remain, so the second load
        // reads what was saved.
        Object.DestroyImmediate(s.Root);

        s = Scene(x => gun1 = MetaScene.AddGun(x, 1));
        Run(0.1f);
        Assert.Same(gun1, Gun.SelectedGun);
        Assert.False(s.Gun.GunObject.activeSelf);
        Assert.True(s.Weapons.IsGunUnlocked(0) && s.Weapons.IsGunUnlocked(1));
    }

    [Fact]
    public void AdsShowTheBannerAndPauseTimeWhileVideosPlay()
    {
        // A default speed of 0.5 lets the restored scale be told apart from 1.
        GameScene s = Scene(x => x.Speed.DefaultSpeed = 0.5f);
        Run(0.1f);
        Assert.True(IronSource.Agent.BannerDisplayed);

        s.Ads.ShowRewardedVideo();
        Run(1f);
        Assert.Equal(IronSourceAdUnits.REWARDED_VIDEO, IronSource.Agent.PlayingAdUnit);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(s.Ads.WasRewardedVideoFinished());
        // Stepping one frame at a time stops on the first frame after the ad ends, before any
        // later Update could change the scale again.
        while (s.Ads.AdPlaying)
            EngineHost.Step();
        Assert.Equal(0.5f, Time.timeScale); // restored at the close, before SpeedManager's next Update
        Assert.True(s.Ads.WasRewardedVideoFinished());
        Assert.False(s.Ads.HasTimeFromLastAdPassed());
        Run(5.1f);
        Assert.True(s.Ads.HasTimeFromLastAdPassed());

        s.Ads.ShowInterstitial();
        Assert.Equal(IronSourceAdUnits.INTERSTITIAL, IronSource.Agent.PlayingAdUnit);
        Run(2.1f);
        Assert.True(s.Ads.WasInterstitialVideoFinished() && s.Ads.CanShowInterstitialVideo());
        // Pausing the app is forwarded to the ad SDK.
        EngineHost.Pause(true);
        Assert.True(IronSource.Agent.ApplicationPaused);
    }

    static string Calls(IEnumerable<SdkCall> calls) => string.Join("; ", calls);

    [Fact]
    public void AnalyticsStartThenLogRewardsAndProgression()
    {
        GameScene s = Scene();
        Run(0.1f);
        // These are the default scene's AppsFlyer values. The first check shows that each SDK
        // starts once during load.
        Assert.Equal("setAppsFlyerKey(\"DEV_KEY\"); setAppID(\"com.example.gunbreaker\"); init(\"DEV_KEY\", \"AppsFlyerTrackerCallbacks\")",
            Calls(AppsFlyer.Calls));
        Assert.Equal("Init(); ActivateApp()", Calls(FB.Calls));
        Assert.Equal("Initialize()", Calls(GameAnalytics.Calls));

        s.Ads.TitleScreenTapped();
        Run(0.1f);
        s.Levels.LevelUp();
        s.Levels.LevelUp();
        // The title tap logs Start "game". The two LevelUp calls log a single Complete, for
        // "level2".
        Assert.Equal("Initialize(); NewProgressionEvent(Start, \"game\"); NewProgressionEvent(Complete, \"level2\")", Calls(GameAnalytics.Calls));

        s.Rewards.GiveReward(GunBreaker.Managers.RewardsManager.RewardKeys.GunBreakerMoney);
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        // The reward is logged with its key as the Reward parameter, and resuming from pause logs
        // one more ActivateApp.
        Assert.Equal("Init(); ActivateApp(); LogAppEvent(\"Reward Acquired\", null, {Reward=\"GunBreakerMoney\"}); ActivateApp()", Calls(FB.Calls));
    }

    [Theory]
    [InlineData("DEV_KEY", "", false, "setAppsFlyerKey(\"DEV_KEY\")")]
    [InlineData("", "com.example.gunbreaker", false, "")]
    [InlineData("DEV_KEY", "com.example.gunbreaker", true, "setAppsFlyerKey(\"DEV_KEY\"); setAppID(\"123456789\"); init(\"DEV_KEY\", \"AppsFlyerTrackerCallbacks\")")]
    public void AppsFlyerInitsOnlyWithKeyAndThePlatformsAppID(string key, string package, bool iPhone, string calls)
    {
        // The platform is set before the scene loads, so AppsFlyer start-up reads it.
        if (iPhone) EngineHost.Platform = RuntimePlatform.IPhonePlayer;
        Scene(x =>
        {
            var appsFlyer = x.Root.GetComponentInChildren<AppsFlyerManager>();
            appsFlyer.AppsFlyersKey = key;
            appsFlyer.AndroidPackageName = package;
            appsFlyer.iOSAppID = "123456789";
        });
        Run(0.1f);
        // A key with no package sets only the key, no key makes no calls, and on iPhone the
        // iOSAppID replaces the package name.
        Assert.Equal(calls, Calls(AppsFlyer.Calls));
    }

    [Fact]
    public void FacebookAlreadyInitializedIsOnlyActivatedOnStartAndResume()
    {
        // Calling Init before the scene leaves FB already initialised, so start-up activates it
        // but does not initialise it again.
        FB.Init(null);
        Scene();
        Run(0.1f);
        EngineHost.Pause(true);
        EngineHost.Pause(false);
        Assert.Equal("Init(); ActivateApp(); ActivateApp()", Calls(FB.Calls));
    }
}
