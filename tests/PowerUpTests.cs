/*
 * Drives the power-up manager through the example's scene. Timed fury and money buttons appear on
 * their own timers, count down and return at random. Collecting from a pop-up with x1, or with x3
 * after a video, starts an effect that changes multipliers, rage mode and indicators for its
 * duration. Persistent power-ups, added through Persistent and unlocked by PowerUp cards whose
 * level comes from PlayerPrefs, drain while in use, refill afterwards and queue their pop-ups. The
 * speed boost fills on Press and raises Time.timeScale. Everything is checked after simulated time
 * runs.
 */
using System.Collections.Generic;
using GunBreaker.Gameplay.Player;
using GunBreaker.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Timed power-ups, persistent power-ups and the speed boost.</summary>
public class PowerUpTests : EngineTest
{
    [Fact]
    public void FuryButtonAppearsAndCollectedFuryRunsItsDurationThenEnds()
    {
        GameScene s = Scene();
        PowerUpManager p = s.PowerUps;
        // The fury button first appears between 7.9 s and 8.1 s, with its tap hint.
        Run(7.9f);
        Assert.False(p.FuryPowerUpButton.gameObject.activeSelf);
        Run(0.2f);
        Assert.True(p.FuryPowerUpButton.gameObject.activeSelf && p.TapHand.gameObject.activeSelf);

        p.FuryButtonWasTapped();
        var popUp = p.PowerUpPopUp.GetComponent<PowerUpPopUp>();
        Assert.False(p.FuryPowerUpButton.gameObject.activeSelf);
        Assert.Equal(("10", "20"), (popUp.CollectText.text, popUp.CollectX3Text.text));
        // The fury runs for the 10 s shown by CollectText. Halfway through, the indicator fill is
        // 0.5 and both multipliers are 2.
        popUp.Collect(false);
        Run(5f);
        Assert.True(!popUp.gameObject.activeSelf && p.FuryPowerUpIndicaror.gameObject.activeSelf);
        Assert.Equal(0.5f, p.FuryPowerUpIndicaror.GetComponentInChildren<Image>().fillAmount, 1);
        Assert.Equal((2f, 2f), (p.fireRateMultipliyer, p.damageMultipliyer));
        Assert.True(ShieldRaised(s));

        // At 10.1 s after collection the fury has ended, and the multipliers, indicator and shield
        // are all reset.
        Run(5.1f);
        Assert.Equal((1f, 1f), (p.fireRateMultipliyer, p.damageMultipliyer));
        Assert.False(p.furyPowerUpOn || p.FuryPowerUpIndicaror.gameObject.activeSelf || ShieldRaised(s));
    }

    [Fact]
    public void MoneyFirstWhenItsFirstStartDelayIsSmaller()
    {
        // Shortening the money delay to 5 s makes money the first button to appear, with fury
        // still hidden.
        GameScene s = Scene(x => x.PowerUps.MoneyFirstStartDelay = 5f);
        Run(4.9f);
        Assert.False(s.PowerUps.MoneyPowerUpButton.gameObject.activeSelf);
        Run(0.2f);
        Assert.Equal((true, false), (s.PowerUps.MoneyPowerUpButton.gameObject.activeSelf, s.PowerUps.FuryPowerUpButton.gameObject.activeSelf));
    }

    [Fact]
    public void ButtonCountsDownHidesAndReturnsAtRandomWithHintsUpToTapHandCount()
    {
        GameScene s = Scene();
        PowerUpManager p = s.PowerUps;
        Run(10.6f);
        // The button appeared near 8 s, so about 2.5 s into its countdown the fill is 0.5.
        Assert.Equal(0.5f, p.FuryPowerUpButton.GetComponent<Image>().fillAmount, 1);
        Run(2.5f);
        Assert.False(p.FuryPowerUpButton.gameObject.activeSelf || p.TapHand.gameObject.activeSelf);

        // Each later appearance: its time and whether the hint came with it.
        var shown = new List<(float time, bool hint)>();
        bool was = false;
        // Unscaled time is used so that the loop's end does not depend on Time.timeScale.
        while (Time.unscaledTime < 80f)
        {
            EngineHost.Step();
            bool on = p.FuryPowerUpButton.gameObject.activeSelf || p.MoneyPowerUpButton.gameObject.activeSelf;
            if (on && !was)
                shown.Add((Time.unscaledTime, p.TapHand.gameObject.activeSelf));
            was = on;
        }
        Assert.InRange(shown[0].time, 23f, 33.1f);
        Assert.InRange(shown[1].time, shown[0].time + 15f, shown[0].time + 25.1f);
        // Only the first of these later appearances brings the hint.
        Assert.Equal((true, false), (shown[0].hint, shown[1].hint));
    }

    [Fact]
    public void MoneyX3AfterTheVideoBurstsForItsDurationThenStops()
    {
        GameScene s = Scene();
        PowerUpManager p = s.PowerUps;
        Run(0.1f);
        p.MoneyButtonWasTapped();
        var popUp = p.CoinsBurstPopUp.GetComponent<CoinBurstPopUp>();
        Assert.Equal(("10", "20"), (popUp.CollectText.text, popUp.CollectX3Text.text));
        popUp.Collect(true);
        // During the video the effect has not started yet; it starts after the ad, by 2.1 s.
        Run(1f);
        Assert.False(p.moneyPowerUpOn);
        Run(1.1f);
        Assert.True(p.MoneyPowerUpIndicaror.gameObject.activeSelf);

        var bursts = new HashSet<ExplosionParticlesMoneyBonus>();
        // 23 s of default steps at 60 per second, gathering each distinct burst object seen.
        for (int i = 0; i < 23 * 60; i++)
        {
            EngineHost.Step();
            bursts.UnionWith(Object.FindObjectsOfType<ExplosionParticlesMoneyBonus>());
        }
        // About twenty bursts fit the effect's duration, and both the effect and its indicator are
        // off by the end.
        Assert.InRange(bursts.Count, 19, 21);
        Assert.False(p.moneyPowerUpOn || p.MoneyPowerUpIndicaror.gameObject.activeSelf);
    }

    [Fact]
    public void HintCancelledByAPowerUpStartDoesNotAppearLater()
    {
        GameScene s = Scene();
        Run(1f);
        var popUp = s.PowerUps.PowerUpPopUp.GetComponent<PowerUpPopUp>();
        popUp.Show();
        popUp.Collect(false);
        // A fury started from the pop-up at 1 s cancels the 8 s appearance, so neither the button
        // nor the hint shows later.
        Run(8f);
        Assert.False(s.PowerUps.FuryPowerUpButton.gameObject.activeSelf || s.PowerUps.TapHand.gameObject.activeSelf);
    }

    [Fact]
    public void PersistentFuryShownFromItsLevelRagesUntilDepleted()
    {
        PlayerPrefs.SetString("Coins", "1000");
        PowerUpV2Card card = null;
        PowerUpV2 fury = null;
        PowerUpV2PopUp popUp = null;
        GameScene s = Scene(x =>
        {
            // A PowerUp1 card is needed because the persistent fury stays hidden until that card
            // has a level.
            card = GameScene.Card<PowerUpV2Card>(UpgradeType.PowerUp1, 1f, 1f, 100, x.Root.transform);
            (fury, popUp) = Persistent(x, PowerUpV2.PowerUpTypes.Fury);
        });
        Run(0.1f);
        // Before the card is bought, the power-up is hidden and the card offers the purchase.
        Assert.Equal((false, "BUY POWERUP"), (fury.gameObject.activeSelf, card.EffectText.text));

        // Buying with the seeded 1000 coins raises the card to level 1, which shows the fury.
        card.Buy();
        Run(0.1f);
        Assert.Equal((true, "1"), (fury.gameObject.activeSelf, card.EffectText.text));

        fury.ActivatePowerUp();
        Run(0.1f);
        Assert.True(popUp.gameObject.activeSelf);
        // The x3 text is 1.3 times the base: 10 × 1.3 = 13.
        Assert.Equal(("10", "13"), (popUp.CollectText.text, popUp.CollectX3Text.text));
        popUp.Collect(false);
        Run(5f);
        // Rage mode uses CustomProjectileIndex 1 as the bomb type and doubles damage; the use fill
        // has drained to half.
        Assert.Equal((false, true, 1, 2f), (popUp.gameObject.activeSelf, s.Actions.RageMode, s.Actions.MainProjectileActor.bombType, s.PowerUps.damageMultipliyer));
        Assert.Equal(0.5f, fury.FillToUseImage.fillAmount, 1);

        Run(5.2f);
        // After 10 s the rage ends and the use fill is empty.
        Assert.Equal((false, 0, 1f, 0f), (s.Actions.RageMode, s.Actions.MainProjectileActor.bombType, s.PowerUps.damageMultipliyer, fury.FillToUseImage.fillAmount));
    }

    /// <summary>The example's scene with a persistent fury whose PowerUp1 card is saved at the given level.</summary>
    static GameScene PersistentFuryScene(int level, out PowerUpV2 fury, out PowerUpV2PopUp popUp)
    {
        // The level is written before Scene loads so the card reads it. out parameters cannot be
        // captured in a lambda, so the pair comes back through the local made.
        PlayerPrefs.SetInt("UpgradePowerUp1", level);
        (PowerUpV2, PowerUpV2PopUp) made = default;
        GameScene s = Scene(x =>
        {
            GameScene.Card<PowerUpV2Card>(UpgradeType.PowerUp1, 1f, 1f, 100, x.Root.transform);
            made = Persistent(x, PowerUpV2.PowerUpTypes.Fury);
        });
        (fury, popUp) = made;
        return s;
    }

    [Fact]
    public void DepletedPowerUpRefillsThenX3RefillsAfterTheVideo()
    {
        GameScene s = PersistentFuryScene(3, out PowerUpV2 fury, out PowerUpV2PopUp popUp);
        Run(0.1f);
        fury.ActivatePowerUp();
        Run(0.1f);
        popUp.Collect(false);
        // At card level 3 the fury lasts 15 s (the base of 15 shown later), so by 15.1 s rage mode
        // has ended.
        Run(15.1f);
        Assert.False(s.Actions.RageMode);

        // Power-up level 1 (card level 3) refills at 12 a second to 100; no pop-up while refilling.
        Run(4f);
        // 4 s × 12 = 48 of 100, roughly half.
        Assert.Equal(0.5f, fury.FillToReadyImage.fillAmount, 1);
        // Activating while the bar refills opens no pop-up.
        fury.ActivatePowerUp();
        Run(4.5f);
        // 8.5 s × 12 is over 100, so the bar clamps to full.
        Assert.Equal((false, 1f), (popUp.gameObject.activeSelf, fury.FillToReadyImage.fillAmount));

        fury.ActivatePowerUp();
        Run(0.1f);
        // 15 × 1.3 = 19.5.
        Assert.Equal(("15", "19.5"), (popUp.CollectText.text, popUp.CollectX3Text.text));
        popUp.Collect(true);
        Run(1f);
        Assert.False(s.Actions.RageMode);
        Run(1.5f);
        Assert.True(s.Actions.RageMode);
        // With x3 the use bar starts at 19.5 of a 15 base, a fill of 1.3.
        Assert.Equal(1.3f, fury.FillToUseImage.fillAmount, 1);
    }

    [Fact]
    public void RefillPopUpsShowOneAtATimeNewestFirst()
    {
        PlayerPrefs.SetInt("UpgradePowerUp1", 2);
        PlayerPrefs.SetInt("UpgradePowerUp2", 2);
        PowerUpV2 fury = null, money = null;
        PowerUpV2PopUp furyPopUp = null, moneyPopUp = null;
        Scene(x =>
        {
            GameScene.Card<PowerUpV2Card>(UpgradeType.PowerUp1, 1f, 1f, 100, x.Root.transform);
            GameScene.Card<PowerUpV2Card>(UpgradeType.PowerUp2, 1f, 1f, 100, x.Root.transform);
            (fury, furyPopUp) = Persistent(x, PowerUpV2.PowerUpTypes.Fury);
            (money, moneyPopUp) = Persistent(x, PowerUpV2.PowerUpTypes.Money);
        });
        Run(0.1f);
        fury.ActivatePowerUp();
        money.ActivatePowerUp();
        Run(0.1f);
        // Fury was activated first and money second, but money's pop-up shows first while fury's
        // waits.
        Assert.Equal((true, false), (moneyPopUp.gameObject.activeSelf, furyPopUp.gameObject.activeSelf));

        moneyPopUp.Collect(false);
        Run(0.1f);
        // Collecting money then brings up fury's queued pop-up.
        Assert.Equal((false, true), (moneyPopUp.gameObject.activeSelf, furyPopUp.gameObject.activeSelf));
    }

    [Fact]
    public void PersistentFuryStartedDuringATimedOneOutlivesIt()
    {
        GameScene s = PersistentFuryScene(2, out PowerUpV2 fury, out PowerUpV2PopUp refill);
        Run(0.1f);
        var popUp = s.PowerUps.PowerUpPopUp.GetComponent<PowerUpPopUp>();
        popUp.Show();
        popUp.Collect(false);
        // The timed fury collected at 0.1 s would end at 10.1 s; the persistent one starts about 5
        // s in.
        Run(5f);
        fury.ActivatePowerUp();
        Run(0.1f);
        refill.Collect(false);
        Run(6f);
        // At 11.2 s the timed fury is past its end, yet rage, the fury flag, the doubled damage
        // and the shield remain from the persistent one.
        Assert.Equal((true, true, 2f, true), (s.Actions.RageMode, s.PowerUps.furyPowerUpOn, s.PowerUps.damageMultipliyer, ShieldRaised(s)));
    }

    [Fact]
    public void PressFillsTheBarSpeedsUpThenDrainsAfterTheDelay()
    {
        PlayerPrefs.SetInt("UpgradeSpeed", 2);
        GameScene s = Scene();
        Run(0.1f);
        s.Speed.Press();
        Run(0.3f);
        // After 0.3 s at Speed level 2, the bar is a quarter full and time runs at double speed.
        Assert.Equal(0.25f, s.Speed.FillImage.fillAmount, 4);
        Assert.Equal(2f, Time.timeScale);

        Run(0.5f);
        // Once pressing has stopped, the bar drains while the boost holds until the delay ends.
        Assert.InRange(s.Speed.FillImage.fillAmount, 0.05f, 0.2f);
        Assert.Equal(2f, Time.timeScale);
        Run(0.5f);
        // By now the bar is empty and time is back to normal speed.
        Assert.Equal((0f, 1f), (s.Speed.FillImage.fillAmount, Time.timeScale));
    }

    [Fact]
    public void SpeedFrozenWhileAnAdPlaysAndFullWhileAPowerUpIsOn()
    {
        GameScene s = Scene();
        Run(0.1f);
        s.Speed.Press();
        s.PowerUps.FuryButtonWasTapped();
        s.PowerUps.PowerUpPopUp.GetComponent<PowerUpPopUp>().Collect(true);
        Run(1f);
        // While the x3 video plays, time scale is 0 and the bar is frozen at 0.2.
        Assert.Equal((0.2f, 0f), (s.Speed.FillImage.fillAmount, Time.timeScale));

        Run(1.5f);
        // With the fury on, the bar is full and the boost is at 2.
        Assert.Equal((1f, 2f), (s.Speed.FillImage.fillAmount, Time.timeScale));
    }

    static bool ShieldRaised(GameScene s)
    {
        // Unity's implicit bool conversion on the found MeshRenderer is true only when one exists
        // under the gun model and has not been destroyed.
        return s.Gun.GunObject.GetComponentInChildren<MeshRenderer>();
    }

    /// <summary>A persistent power-up with its fills and refill pop-up, linked in the manager.</summary>
    static (PowerUpV2, PowerUpV2PopUp) Persistent(GameScene s, PowerUpV2.PowerUpTypes type)
    {
        // The objects are named after the type, so fury and money stay apart when both are added.
        var power = GameScene.Add<PowerUpV2>(type + "V2", s.Root.transform);
        power.PowerUpType = type;
        power.CustomProjectileIndex = 1;
        power.FillToUseImage = GameScene.Add<Image>("Use", power.transform);
        power.FillToReadyImage = GameScene.Add<Image>("Ready", power.transform);
        var popUp = GameScene.Add<PowerUpV2PopUp>(type + "V2PopUp", s.Root.transform);
        popUp.CollectText = GameScene.Add<Text>("Collect", popUp.transform);
        popUp.CollectX3Text = GameScene.Add<Text>("CollectX3", popUp.transform);
        // The pop-up starts hidden, and the manager link lets it show and queue it.
        popUp.gameObject.SetActive(false);
        s.PowerUps.PersistentPowerUpsAndPopUps.Add(new PowerUpManager.PersistentPowerUpPopUpLink { PowerUp = power, PopUp = popUp });
        return (power, popUp);
    }
}
