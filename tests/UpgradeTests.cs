/*
 * Drives the upgrade shop and the rewarded-video upgrades through a running scene. Coins and
 * upgrade levels are seeded in PlayerPrefs before Scene builds it, and Run advances time so
 * components start. Income is measured by firing one fragment hit and reading how the coin counter
 * changes.
 */
using System.Linq;
using GunBreaker.UI;
using UnityEngine;
using Xunit;

/// <summary>The upgrade shop and the rewarded upgrade.</summary>
public class UpgradeTests : EngineTest
{
    [Fact]
    public void BuyingALevelSpendsCoinsSavesItAndRaisesWhatAFragmentPays()
    {
        PlayerPrefs.SetString("Coins", "300");
        GameScene s = Scene();
        Run(0.1f);
        Upgrade card = Object.FindObjectsOfType<Upgrade>().Single(c => c.Type == UpgradeType.Coins);
        Assert.Equal(("0", "1", "100"), (card.EffectText.text, card.LevelText.text, card.PriceText.text));

        // The price goes from 100 to 150 after one purchase, a factor of 1.5, and the saved key
        // holds the new level 2.
        card.Buy();
        Assert.Equal("200", s.Coins.TotalCoinsText.text);
        Assert.Equal(("1", "2", "150"), (card.EffectText.text, card.LevelText.text, card.PriceText.text));
        Assert.Equal(2, PlayerPrefs.GetInt("UpgradeCoins"));

        // With the Coins effect at 1, one fragment pays 2 and takes the counter from 200 to 202.
        Fragment(s);
        Assert.Equal("202", s.Coins.TotalCoinsText.text);
    }

    [Fact]
    public void BuyNeedsThePriceInWholeCoins()
    {
        PlayerPrefs.SetString("Coins", "112");
        PlayerPrefs.SetInt("UpgradePower", 3);
        GameScene s = Scene();
        Run(0.1f);
        Assert.Equal("113", s.PowerCard.PriceText.text); // 50 x 1.5 x 1.5 = 112.5, rounded up
        // 112 coins fall short of the rounded price of 113, so neither the coins nor the level
        // change.
        s.PowerCard.Buy();
        Assert.Equal(("112", "3"), (s.Coins.TotalCoinsText.text, s.PowerCard.LevelText.text));

        // Without a Coins upgrade, one fragment pays exactly 1, reaching 113, which covers the
        // price and leaves 0.
        Fragment(s);
        s.PowerCard.Buy();
        Assert.Equal(("0", "4"), (s.Coins.TotalCoinsText.text, s.PowerCard.LevelText.text));
        Assert.Equal(4, PlayerPrefs.GetInt("UpgradePower"));
    }

    [Fact]
    public void SavedLevelsFeedEveryReader()
    {
        PlayerPrefs.SetInt("UpgradeCoins", 3);
        PlayerPrefs.SetInt("UpgradeSpeed", 3);
        PlayerPrefs.SetInt("UpgradeFuryDurationPowerUp", 2);
        GameScene s = Scene(x =>
        {
            // The Fury card has a saved level of 2 and the Money card a different first value, so
            // their popups must show different collect texts.
            GameScene.Card<Upgrade>(UpgradeType.FuryDurationPowerUp, 1f, 1f, 100, x.Root.transform);
            GameScene.Card<Upgrade>(UpgradeType.MoneyDurationPowerUp, 3f, 1f, 100, x.Root.transform);
        });
        Run(0.1f);

        // Saved Coins level 3 makes one fragment pay 3 from an empty purse, and saved Speed level
        // 3 fills the meter to 0.3 on one press.
        Fragment(s);
        Assert.Equal("3", s.Coins.TotalCoinsText.text);
        s.Speed.Press();
        Assert.Equal(0.3f, s.Speed.FillImage.fillAmount, 4);

        s.PowerUps.FuryButtonWasTapped();
        var fury = s.PowerUps.PowerUpPopUp.GetComponent<PowerUpPopUp>();
        Assert.Equal(("12", "22"), (fury.CollectText.text, fury.CollectX3Text.text));
        s.PowerUps.MoneyButtonWasTapped();
        var money = s.PowerUps.CoinsBurstPopUp.GetComponent<CoinBurstPopUp>();
        Assert.Equal(("13", "23"), (money.CollectText.text, money.CollectX3Text.text));
    }

    [Fact]
    public void DoubleCoinsTakesEffectAfterTheRewardedVideo()
    {
        RewardedVideoUpgrade reward = null;
        // Rewarded components are added inside the Scene callback so they exist before the first
        // Run starts them.
        GameScene s = Scene(x => reward = Rewarded(x, RewardedUpgradeType.DoubleCoins, 30f));
        Run(0.1f);
        reward.Watch();
        Run(1f);
        Assert.Equal(IronSourceAdUnits.REWARDED_VIDEO, IronSource.Agent.PlayingAdUnit);
        // One second after Watch, the video is playing but coins are not doubled yet, so a
        // fragment pays 1.
        Fragment(s);
        Assert.Equal("1", s.Coins.TotalCoinsText.text);

        Run(1.5f);
        // By 2.5 seconds a fragment pays 2, and once the 30-second duration has passed it pays 1
        // again.
        Fragment(s);
        Assert.Equal("3", s.Coins.TotalCoinsText.text);

        Run(30f);
        Fragment(s);
        Assert.Equal("4", s.Coins.TotalCoinsText.text);
    }

    [Fact]
    public void RewardedSkipLevelLevelsUpAndMegaFuryTurnsFuryOnForItsDuration()
    {
        RewardedVideoUpgrade skip = null, fury = null;
        GameScene s = Scene(x =>
        {
            skip = Rewarded(x, RewardedUpgradeType.SkipLevel, 0f);
            fury = Rewarded(x, RewardedUpgradeType.MegaFury, 10f);
        });
        Run(0.1f);
        skip.Watch();
        // Skip level raises the level to 2 within 2.5 seconds and leaves fury off.
        Run(2.5f);
        Assert.Equal("2", s.Levels.CurrentLevelText.text);
        Assert.False(s.PowerUps.furyPowerUpOn);

        fury.Watch();
        Run(2.5f);
        Assert.True(s.PowerUps.furyPowerUpOn);
        // Fury stays on for its 10-second duration and then turns off, with the level unchanged.
        Run(10f);
        Assert.False(s.PowerUps.furyPowerUpOn);
        Assert.Equal("2", s.Levels.CurrentLevelText.text);
    }

    /// <summary>One block fragment hits something: it pays the fragment rate plus the Coins upgrade.</summary>
    static void Fragment(GameScene s)
    {
        // The collision message goes to a fresh explosion instance, with the scene root as the
        // object that was hit.
        Object.Instantiate(s.BulletPrefab.ExplosionPrefab).gameObject.SendMessage("OnParticleCollision", s.Root);
    }

    static RewardedVideoUpgrade Rewarded(GameScene s, RewardedUpgradeType type, float duration)
    {
        var reward = GameScene.Add<RewardedVideoUpgrade>(type.ToString(), s.Root.transform);
        reward.Type = type;
        reward.Duration = duration;
        return reward;
    }
}
