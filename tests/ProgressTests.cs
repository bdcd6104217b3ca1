/*
 * Drives whole game scenes through the test engine to check level progress, the level-up pop-up
 * and its reward, coin gains and spending, how coins are saved and labelled, and the rating
 * prompt. Each test seeds PlayerPrefs, builds a scene with Scene, advances time with Run or
 * RunUntil, and reads UI text and transforms. Reload carries the prefs across an engine reset, so
 * a test can check what a fresh start reads back. SavedCoins reads the stored coin string
 * directly.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Levels, the level-up reward and coins.</summary>
public class ProgressTests : EngineTest
{
    /// <summary>
    /// The part the coin label puts after millions: a small space, then a large M. The billions
    /// case in the data spells out its own B.
    /// </summary>
    const string MillionSuffix = "<size=30> </size><size=45>M</size>";

    [Fact]
    public void ClearedLineFillsProgressSavesAndLevelsUp()
    {
        // Counts destroy events so the waits can end first on one block and then on the whole
        // line.
        int destroyed = 0, all = 0;
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        s.BlockLine.OnBlockDestroy += (m, b) => destroyed++;
        s.BlockLine.OnAllBlocksDestroy += (m, b) => all++;
        RunUntil(() => destroyed == 1);
        Run(0.4f);
        Assert.Equal("1", s.Levels.CurrentLevelText.text);
        Assert.Equal("3 blocks to go", s.Levels.CurrentLevelTarget.text);
        // Destroying one block of the four-block line fills a quarter, so the bar's x scale is
        // 0.25 and the label counts 3 left. The level-up button stays off until the line is
        // complete.
        Assert.Equal(0.25f, s.Levels.LinesProgressFill.localScale.x, 3);
        Assert.False(s.Levels.LevelUpButton.interactable);

        RunUntil(() => all == 1);
        // The reload below expects the full bar back, so the progress has to be in the prefs once
        // the pause has happened.
        EngineHost.Pause(true);
        Run(0.4f);
        Assert.Equal("0 blocks to go", s.Levels.CurrentLevelTarget.text);
        Assert.Equal(1f, s.Levels.LinesProgressFill.localScale.x, 3);
        Assert.True(s.Levels.LevelUpButton.interactable);
        // A filled bar does not level up by itself: a new four-block line spawns at the same
        // level.
        Run(0.7f);
        Assert.Equal(4, s.BlockLine.CurrentAliveBlocks.Count);

        s = Reload();
        Run(0.4f);
        Assert.Equal(1f, s.Levels.LinesProgressFill.localScale.x, 3);
        Assert.True(s.Levels.LevelUpButton.interactable);
        // LevelUp moves the saved level from 0 to 1, which is shown one higher as "2", and empties
        // the bar.
        s.Levels.LevelUp();
        Run(0.4f);
        Assert.Equal("2", s.Levels.CurrentLevelText.text);
        Assert.Equal(1, s.BlockLine.CurrentLevel);
        Assert.Equal(0f, s.Levels.LinesProgressFill.localScale.x, 3);
        Assert.False(s.Levels.LevelUpButton.interactable);
    }

    [Fact]
    public void LevelUpRewardTripledAfterRewardedVideoThenTheNewGunThenNextLevel()
    {
        int all = 0;
        // The stored level 2 is shown as "3". The collect below moves it on, shown as "4".
        PlayerPrefs.SetInt("CurrentLevel", 2);
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        s.BlockLine.OnAllBlocksDestroy += (m, b) => all++;
        RunUntil(() => all == 1);
        Run(0.4f);
        // A left-button press opens the pop-up. The tripled offer, 363, is 3 × 121.
        s.Levels.LevelUpButton.OnPointerDown(new PointerEventData { button = PointerEventData.InputButton.Left });
        Assert.True(s.LevelUpPopUp.gameObject.activeSelf);
        Assert.Equal("121", s.LevelUpPopUp.EarnedText.text);
        Assert.Equal("363", s.LevelUpPopUp.CollectX3Text.text);
        // While the pop-up is open, no new line spawns.
        Run(1.5f);
        Assert.Equal(0, s.BlockLine.CurrentLineBlocksCount);

        // Collect(true) plays a rewarded video first. The coins stay at 0 while it plays, and the
        // tripled 363 is credited only after it ends, when the pop-up closes and the level
        // advances.
        s.LevelUpPopUp.Collect(true);
        Run(1f);
        Assert.Equal(IronSourceAdUnits.REWARDED_VIDEO, IronSource.Agent.PlayingAdUnit);
        Assert.Equal("0", s.Coins.CurrentCoinsText.text);
        Run(1.1f);
        Assert.Equal("363", s.Coins.CurrentCoinsText.text);
        Assert.False(s.LevelUpPopUp.gameObject.activeSelf);
        Assert.Equal("4", s.Levels.CurrentLevelText.text);
        Assert.Equal(0, s.BlockLine.CurrentLineBlocksCount);

        // Gun1 is reachable at level 4: its pop-up comes before the next line.
        NewGunPopUp newGun = s.LevelUpPopUp.NewGunPopUp;
        Assert.True(newGun.gameObject.activeSelf);
        Run(1.1f);
        Assert.Equal(0, s.BlockLine.CurrentLineBlocksCount);
        // Equip selects Gun1 and lets the held line spawn, six blocks at this level.
        newGun.Equip();
        Assert.Equal("Gun1", Gun.SelectedGun.name);
        Run(1.1f);
        Assert.Equal(6, s.BlockLine.CurrentAliveBlocks.Count);
    }

    [Fact]
    public void FragmentsPayCoinsSpentAndSavedOnPauseFocusAndQuit()
    {
        // Coins are stored as a string and shown with thousands separators.
        PlayerPrefs.SetString("Coins", "1000");
        PlayerPrefs.SetInt("UpgradeCoins", 3);
        GameScene s = Scene();
        Run(0.1f);
        Assert.Equal("1,000", s.Coins.CurrentCoinsText.text);
        var fragments = UnityEngine.Object.Instantiate(s.BulletPrefab.ExplosionPrefab);
        // Each fragment collision pays 3 coins here, so two give 1,006. The money particles below
        // add 5 more.
        fragments.gameObject.SendMessage("OnParticleCollision", s.Root);
        fragments.gameObject.SendMessage("OnParticleCollision", s.Root);
        Assert.Equal("1,006", s.Coins.CurrentCoinsText.text);
        UnityEngine.Object.Instantiate(s.PowerUps.MoneyParticlesPrefab).SendMessage("OnParticleCollision", s.Root);
        Assert.Equal("1,011", s.Coins.CurrentCoinsText.text);
        Assert.Equal("1,011", s.Coins.TotalCoinsText.text);

        // Unpausing and gaining focus do not save, so the stored value is still 1000. Pausing
        // writes 1011, and losing focus writes again after the 11 are spent.
        EngineHost.Pause(false);
        EngineHost.Focus(true);
        Assert.Equal("1000", SavedCoins());
        EngineHost.Pause(true);
        Assert.Equal("1011", SavedCoins());
        s.Coins.AddCoins(-11);
        Assert.Equal("1,000", s.Coins.CurrentCoinsText.text);
        EngineHost.Focus(false);
        Assert.Equal("1000", SavedCoins());
        s.Coins.AddCoins(2000.5);
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma decimal separator from here on
            // Quitting stores 3000.5 with a dot even though the culture uses a comma. The next
            // scene parses it back to the same number, so the stored form does not depend on the
            // culture.
            EngineHost.Quit();
            Assert.Equal("3000.5", SavedCoins());
            s = Scene();
            Run(0.1f);
            Assert.Equal(3000.5, s.Coins.Coins);
        }
        finally
        {
            // Restores the culture so later tests format numbers as before.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void LevelFactorsCompoundAndStartRebuildsThemFromTheLevel()
    {
        // Reload builds a fresh scene, so the same factor settings are kept in one delegate and
        // applied to both scenes.
        Action<GameScene> factors = x =>
        {
            x.Levels.StartCoinsPerFragment = 4;
            x.Levels.ProfitPointsIncrease = 0.5f;
            x.Levels.CoinsPerFragmentIncrease = 0.25f;
        };
        GameScene s = Scene(x => { x.Ads.TitleScreenOff = true; factors(x); });
        Run(0.1f);
        for (int i = 0; i < 3; i++) s.Levels.LevelUp();
        // Three level-ups compound each factor: 1.5 × 1.5 × 1.5 = 3.375 for profit points, and 4 ×
        // 1.25³ = 7.8125 coins per fragment.
        Assert.Equal(3.375, s.Levels.CurrentProfitPointsFactor);
        Assert.Equal(7.8125, s.Levels.CurrentCoinsPerFragment);
        EngineHost.Quit();

        // After the reload only the saved level is left, shown as "4". Starting rebuilds both
        // factors from it to the same values.
        s = Reload(factors);
        Run(0.1f);
        Assert.Equal("4", s.Levels.CurrentLevelText.text);
        Assert.Equal(3.375, s.Levels.CurrentProfitPointsFactor);
        Assert.Equal(7.8125, s.Levels.CurrentCoinsPerFragment);
    }

    [Theory]
    [InlineData(MNRateUsPopup.Button.Rate, false)]
    [InlineData(MNRateUsPopup.Button.Decline, false)]
    [InlineData(MNRateUsPopup.Button.Dismiss, false)]
    [InlineData(MNRateUsPopup.Button.Remind, true)]
    public void ReviewPromptEveryNLinesUntilAnswered(MNRateUsPopup.Button answer, bool again)
    {
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        Run(0.1f);
        // The prompt opens on the fifth line spawned. Only Remind brings it back five lines later,
        // and only Remind leaves AskForReview at 0 after quitting; every other answer saves it as
        // 1.
        for (int i = 0; i < 4; i++) s.Levels.SpawnNextLine();
        Assert.Empty(MNRateUsPopup.Open);
        s.Levels.SpawnNextLine();
        Assert.Equal("Enjoying the game?", Assert.Single(MNRateUsPopup.Open).Title);

        MNRateUsPopup.Open[0].Answer(answer);
        for (int i = 0; i < 5; i++) s.Levels.SpawnNextLine();
        Assert.Equal(again ? 1 : 0, MNRateUsPopup.Open.Count);
        EngineHost.Quit();
        Assert.Equal(again ? 0 : 1, PlayerPrefs.GetInt("AskForReview"));
    }

    [Fact]
    public void DoubleCoinsDoublesGainsNeverSpendingUntilItEnds()
    {
        GameScene s = Scene();
        // A rewarded-video upgrade built by hand, set to double coins for 10 seconds.
        var upgrade = Make<RewardedVideoUpgrade>();
        upgrade.Type = RewardedUpgradeType.DoubleCoins;
        upgrade.Duration = 10f;
        upgrade.gameObject.SetActive(true);
        Run(0.1f);
        upgrade.Watch();
        // After the video, a gain of 100 adds 200 while spending 50 removes only 50. Once the 10
        // seconds pass, a gain of 100 adds just 100: 150 + 100 = 250.
        Run(2.5f);
        s.Coins.AddCoins(100);
        Assert.Equal("200", s.Coins.CurrentCoinsText.text);
        s.Coins.AddCoins(-50);
        Assert.Equal("150", s.Coins.CurrentCoinsText.text);
        Run(10f);
        s.Coins.AddCoins(100);
        Assert.Equal("250", s.Coins.CurrentCoinsText.text);
    }

    [Theory]
    [InlineData("999999", 0, "999,999")]
    [InlineData("1234567", 0, "1.23" + MillionSuffix)]
    [InlineData("500000", 1, "0.50" + MillionSuffix)]
    [InlineData("2500000000", 0, "2.50<size=30> </size><size=45>B</size>")]
    [InlineData("999999999", 0, "1.00<size=30> </size><size=45>B</size>")]
    public void CoinsLabelSeparatesThousandsThenShowsMillionsAndUp(string coins, int millionReached, string label)
    {
        // Below a million the label uses thousands separators. From a million it shows two
        // decimals and a suffix, so 1234567 reads 1.23 M and 999999999 rounds up to 1.00 B. With
        // CoinsMillionReached set, 500000 is also shown in millions, as 0.50 M.
        PlayerPrefs.SetString("Coins", coins);
        PlayerPrefs.SetInt("CoinsMillionReached", millionReached);
        GameScene s = Scene();
        Run(0.1f);
        Assert.Equal(label, s.Coins.CurrentCoinsText.text);
    }

    [Fact]
    public void MillionFlagSticksAfterSpending()
    {
        PlayerPrefs.SetString("Coins", "999999");
        GameScene s = Scene();
        Run(0.1f);
        // One more coin reaches 1,000,000 and saves CoinsMillionReached as 1. After spending
        // 600000, the current label stays in millions as 0.40 M, while the total label shows plain
        // 400,000.
        s.Coins.AddCoins(1);
        Assert.Equal("1.00" + MillionSuffix, s.Coins.CurrentCoinsText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("CoinsMillionReached"));
        s.Coins.AddCoins(-600000);
        Assert.Equal("0.40" + MillionSuffix, s.Coins.CurrentCoinsText.text);
        Assert.Equal("400,000", s.Coins.TotalCoinsText.text);
    }

    [Theory]
    [InlineData(0, 0, false)]
    [InlineData(1, 0, true)]
    [InlineData(1, 1, false)]
    public void PlainCollectShowsInterstitialFromTheMinimumLevel(int level, int adsDisabled, bool ad)
    {
        // A stored level of 0 is shown as "1", so after the level-up the label reads level + 2. An
        // interstitial plays from stored level 1 unless AdsDisabled is 1. While it plays the coins
        // stay at 0, and the earned amount is credited within the next 2 seconds.
        PlayerPrefs.SetInt("CurrentLevel", level);
        PlayerPrefs.SetInt("AdsDisabled", adsDisabled);
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        Run(0.1f);
        s.LevelUpPopUp.Show();
        s.LevelUpPopUp.Collect(false);
        Run(0.5f);
        Assert.Equal(ad ? IronSourceAdUnits.INTERSTITIAL : null, IronSource.Agent.PlayingAdUnit);
        Assert.Equal(ad ? "0" : s.LevelUpPopUp.EarnedText.text, s.Coins.CurrentCoinsText.text);
        Run(2f);
        Assert.Equal(s.LevelUpPopUp.EarnedText.text, s.Coins.CurrentCoinsText.text);
        Assert.Equal((level + 2).ToString(), s.Levels.CurrentLevelText.text);
    }

    [Fact]
    public void ResetAllProgressStartsFromScratch()
    {
        PlayerPrefs.SetString("Coins", "5000");
        PlayerPrefs.SetInt("CurrentLevel", 2);
        PlayerPrefs.SetFloat("CurrentExperieance", 3);
        // ResetAllProgress set before start drops the stored coins, level and experience, so play
        // begins at level "1" with an empty bar and a four-block line.
        GameScene s = Scene(x => { x.Ads.TitleScreenOff = true; x.Levels.ResetAllProgress = true; });
        Run(0.4f);
        Assert.Equal("0", s.Coins.CurrentCoinsText.text);
        Assert.Equal("1", s.Levels.CurrentLevelText.text);
        Assert.Equal(0f, s.Levels.LinesProgressFill.localScale.x, 3);
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
    }

    static GameScene Reload(Action<GameScene> configure = null)
    {
        // Saving the prefs to a temporary file around Reset carries them over a full engine reset,
        // much like an app restart. The file is deleted once loaded.
        string path = Path.GetTempFileName();
        EngineHost.SavePrefs(path);
        EngineHost.Reset();
        EngineHost.LoadPrefs(path);
        File.Delete(path);
        // Reloaded scenes always skip the title screen; configure lets a test apply its own
        // settings on top.
        return Scene(x => { x.Ads.TitleScreenOff = true; configure?.Invoke(x); });
    }

    static string SavedCoins()
    {
        // Returns null when no coins have been saved.
        return PlayerPrefs.GetString("Coins", null);
    }

    static void RunUntil(Func<bool> done, float limit = 30f)
    {
        // Steps time in 0.1 s slices until done holds, failing once the limit is reached: 300
        // slices at the 30 s default.
        for (float t = 0; !done(); t += 0.1f)
        {
            Assert.True(t < limit, "timed out");
            Run(0.1f);
        }
    }
}
