/*
 * Checks reward bundles and in-app purchases. RewardGun registers a bundle of money and an
 * inactive gun under a reward key. Handler and Button wire IAP buttons to an IAPHandler, and the
 * tests expect a processed purchase to pay through the button whose product id matches. Paid
 * builds a fixed-price product for a transaction id, and Purchases picks out the purchase events
 * sent to AppsFlyer. The tests check that each bundle and each transaction pays once, across runs
 * too, and what the no-ads purchase turns off.
 */
using System.Collections.Generic;
using System.Linq;
using GunBreaker.IAP;
using GunBreaker.Managers;
using GunBreaker.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Keys = GunBreaker.Managers.RewardsManager.RewardKeys;

/// <summary>Rewards and purchases.</summary>
public class StoreTests : EngineTest
{
    static Gun RewardGun(GameScene s, Keys key, int money, int gunId)
    {
        var bundle = new RewardsManager.RewardBundle { RewardKey = key };
        bundle.Reward.Money = money;
        // The gun starts inactive; giving the bundle activates and selects it, as asserted below.
        bundle.Reward.Guns.Add(MetaScene.AddGun(s, gunId, active: false));
        s.Rewards.Rewards.Add(bundle);
        return bundle.Reward.Guns[0];
    }

    [Fact]
    public void RewardBundlesAreGivenOnceAndHideTheirButtons()
    {
        Gun gun1 = null, gun2 = null;
        GiftButton gift = null;
        GunBreakerIAPCard card = null;
        ChristmasPopUp popUp = null;
        GameScene s = Scene(x =>
        {
            gun1 = RewardGun(x, Keys.GunChristmasRewardKey, 500, 1);
            gun2 = RewardGun(x, Keys.GunBreakerCollection1, 1000, 2);
            gift = MetaScene.Ui<GiftButton>(x); // keys default to GunChristmasRewardKey
            card = MetaScene.Ui<GunBreakerIAPCard>(x);
            card.RewardKeyToCheck = Keys.GunBreakerCollection1;
            popUp = MetaScene.Ui<ChristmasPopUp>(x, false);
            x.Ads.RewardedVideoWaitTime = 1f;
        });
        Run(0.1f);
        popUp.Show();
        // GetReward waits for a rewarded video. With an interstitial playing, none starts within
        // the 1 s RewardedVideoWaitTime, so no preloader shows and the pop-up stays open for
        // another try.
        s.Ads.ShowInterstitial(); // no rewarded video while it plays: the wait gives up
        popUp.GetReward();
        Run(1.1f);
        Assert.False(MNP.PreloaderShown);
        Run(1f);
        Assert.True(popUp.gameObject.activeSelf);
        popUp.GetReward();
        Run(1f);
        Assert.Equal(0, s.Coins.Coins); // the video plays
        Run(1.5f);
        Assert.Equal(500, s.Coins.Coins);
        Assert.Single(Facebook.Unity.FB.Calls, c => c.Method == "LogAppEvent"); // by RewardsManager alone
        Assert.False(popUp.gameObject.activeSelf || gift.gameObject.activeSelf);
        // The card checks the other bundle's key, so it stays shown until that bundle is given.
        Assert.True(card.gameObject.activeSelf);
        Assert.Same(gun1, Gun.SelectedGun);
        Assert.True(gun1.gameObject.activeSelf && s.Weapons.IsGunUnlocked(1));

        // The second bundle pays once whether it is passed as an int or as a key, and repeats pay
        // nothing: 500 + 1000 = 1500.
        s.Rewards.GiveReward((int)Keys.GunBreakerCollection1);
        s.Rewards.GiveReward(Keys.GunBreakerCollection1);
        s.Rewards.GiveReward(Keys.GunChristmasRewardKey);
        s.Rewards.GiveReward(Keys.GunBreakerMoney); // no bundle: recorded all the same
        Assert.Equal(1500, s.Coins.Coins);
        Assert.False(card.gameObject.activeSelf);
        Assert.Same(gun2, Gun.SelectedGun);
        EngineHost.Pause(true); // a suspended app may be killed with no OnDestroy
        // The saved session lists each given key once, in the order given.
        Assert.Equal(new[] { "GunChristmasRewardKey", "GunBreakerCollection1", "GunBreakerMoney" },
            JsonUtility.FromJson<RewardsManager.RewardsManagerSession>(PlayerPrefs.GetString("rewards_session_key", "")).GivenRewards);
        EngineHost.Quit();

        // The next start: the gift stays hidden and its bundle is not paid again.
        s = Scene(x =>
        {
            RewardGun(x, Keys.GunChristmasRewardKey, 500, 1);
            gift = MetaScene.Ui<GiftButton>(x);
        });
        Run(0.1f);
        Assert.False(gift.gameObject.activeSelf);
        s.Rewards.GiveReward(Keys.GunChristmasRewardKey);
        Assert.Equal(1500, s.Coins.Coins);
    }

    [Theory]
    [InlineData("{\"GivenRewards\":[\"GunChristmasRewardKey\"]}", 0)]
    [InlineData("not json", 500)] // unreadable: logged, a fresh session
    public void SavedRewardsHideTheirButtonAndAreNotGivenAgain(string saved, int coins)
    {
        // A readable session marks the gift's key as given, so its gun is active from the start,
        // the gift is hidden and no coins are paid. An unreadable one starts fresh and pays 500.
        PlayerPrefs.SetString("rewards_session_key", saved);
        Gun gun1 = null;
        GiftButton gift = null;
        GameScene s = Scene(x =>
        {
            gun1 = RewardGun(x, Keys.GunChristmasRewardKey, 500, 1);
            gift = MetaScene.Ui<GiftButton>(x);
        });
        Run(0.1f);
        Assert.Equal(coins == 0, gun1.gameObject.activeSelf);
        Assert.Equal(coins != 0, gift.gameObject.activeSelf);
        s.Rewards.GiveReward(Keys.GunChristmasRewardKey);
        Assert.Equal(coins, s.Coins.Coins);
    }

    static IAPHandler Handler(GameScene s, params IAPButton[] buttons)
    {
        var handler = MetaScene.Ui<IAPHandler>(s);
        handler.IAPButtons = buttons.ToList();
        return handler;
    }

    /// <summary>A button hidden by default, or shown under the given parent.</summary>
    static IAPButton Button(GameScene s, string product, UnityEngine.Events.UnityAction<Product> onComplete, Transform parent = null)
    {
        // Active only when a parent is given; otherwise hidden under the root.
        IAPButton button = MetaScene.Ui<IAPButton>(s, parent != null);
        button.transform.SetParent(parent ?? s.Root.transform);
        button.productId = product;
        button.onPurchaseComplete.AddListener(onComplete);
        return button;
    }

    /// <summary>
    /// Every product costs 0.99 USD and is named "Pack " plus its id, which the purchase event
    /// reports.
    /// </summary>
    static Product Paid(string id, string transaction) => new Product(id, transaction, "Pack " + id, "USD", 0.99m);

    /// <summary>
    /// Keeps only the AppsFlyer calls whose first argument is the purchase event name.
    /// </summary>
    static SdkCall[] Purchases() => AppsFlyer.Calls.Where(c => c.Args.FirstOrDefault() as string == "gb_purchase").ToArray();

    [Fact]
    public void PurchasesPayOnceThroughTheHiddenButtonAndNoAdsStopsAds()
    {
        IAPHandler handler = null;
        GunBreakerIAPPopUp popUp = null;
        MicroIAPCard other = null;
        GameScene s = Scene(x =>
        {
            popUp = MetaScene.Ui<GunBreakerIAPPopUp>(x, false);
            other = MetaScene.Ui<MicroIAPCard>(x);
            var micro = MetaScene.Ui<MicroIAPCard>(x);
            micro.Money = 250;
            handler = Handler(x, Button(x, "coins", micro.OnPurchaseComplete, popUp.transform), Button(x, "no_ads", p => x.Ads.DisableAds()));
        });
        Run(0.1f);
        popUp.Show();
        // GetReward hides the pop-up on the next frame, so the coin button under it is hidden by
        // the time the purchases arrive.
        popUp.GetReward();
        Assert.True(popUp.gameObject.activeSelf);
        Run(0.02f);
        Assert.False(popUp.gameObject.activeSelf);
        // T1 pays the 250 once through the handler. The second card shares the record, so T1 pays
        // nothing there, while T3 pays that card's own amount: 10, going by the 260 total. Each
        // transaction is kept once, and one purchase event is sent.
        handler.OnProcessPurchase(Paid("coins", "T1"));
        handler.OnProcessPurchase(Paid("coins", "T1"));
        other.OnPurchaseComplete(Paid("coins", "T1")); // a second card adds to the same record
        other.OnPurchaseComplete(Paid("coins", "T3"));
        Assert.Equal(260, s.Coins.Coins);
        Assert.Equal("{\"Transactions\":[\"T1\",\"T3\"]}", PlayerPrefs.GetString("microiap_transactions", ""));
        var purchase = (Dictionary<string, string>)Purchases().Single().Args[1];
        Assert.Equal(new[] { "Pack coins", "USD", "0.99" }, new[] { "gb_product_name", "af_currency", "af_revenue" }.Select(k => purchase[k]));
        Assert.Contains("T1", PlayerPrefs.GetString("IAPHEvent_transactions", ""));

        Assert.True(IronSource.Agent.BannerDisplayed);
        // The hidden no_ads button still handles its purchase: the banner and its button go away,
        // interstitials are refused and AdsDisabled is saved.
        handler.OnProcessPurchase(Paid("no_ads", "T2"));
        Assert.False(IronSource.Agent.BannerDisplayed || s.Ads.NoAdsButtonGO.activeSelf);
        Assert.False(s.Ads.CanShowInterstitialVideo());
        Assert.Equal(1, PlayerPrefs.GetInt("AdsDisabled"));
    }

    [Fact]
    public void TransactionsPaidInAnEarlierRunOrWithoutAnIdPayNothing()
    {
        PlayerPrefs.SetString("microiap_transactions", "{\"Transactions\":[\"T1\"]}");
        PlayerPrefs.SetString("IAPHEvent_transactions", "{\"Transactions\":[\"T1\"]}");
        IAPHandler handler = null;
        MicroIAPCard micro = null;
        GameScene s = Scene(x =>
        {
            micro = MetaScene.Ui<MicroIAPCard>(x);
            handler = Handler(x, Button(x, "coins", micro.OnPurchaseComplete));
        });
        Run(0.1f);
        // T1 is already in both saved records, and an empty transaction id pays nothing, so no
        // coins are added and no event is sent.
        handler.OnProcessPurchase(Paid("coins", "T1"));
        handler.OnProcessPurchase(Paid("coins", ""));
        micro.OnPurchaseComplete(Paid("coins", "T1"));
        Assert.Equal(0, s.Coins.Coins);
        Assert.Empty(Purchases());
    }

    [Theory]
    [InlineData(true)]  // bought in an earlier run
    [InlineData(false)] // bought while the first banner loads
    public void NoAdsKeepsBannerAndInterstitialsOffButNotRewardedVideos(bool boughtEarlier)
    {
        if (boughtEarlier)
            PlayerPrefs.SetInt("AdsDisabled", 1);
        GameScene s = Scene();
        // One step lets the first banner start loading before DisableAds runs.
        EngineHost.Step();
        if (!boughtEarlier)
            s.Ads.DisableAds();
        Run(0.5f);
        Assert.False(IronSource.Agent.BannerDisplayed || s.Ads.NoAdsButtonGO.activeSelf);
        // A requested interstitial reports finished at once without playing anything, while
        // rewarded videos stay available.
        s.Ads.ShowInterstitial();
        Assert.True(s.Ads.WasInterstitialVideoFinished());
        Assert.Null(IronSource.Agent.PlayingAdUnit);
        Assert.True(s.Ads.CanShowRewardedVideo());
    }
}
