/*
 * Checks the shooting ring, which judges taps by where a turning needle stands against a green
 * zone and the red zone that follows it. Also checks the shots each judgement fires, rage and fury
 * modes, and the turrets. Ring and Wrap turn rotations into clockwise angles in 0–360, and Aim
 * uses them to stop the needle a chosen number of degrees past the green start. Judge picks out
 * the single text indicator an action spawns, Shots counts light haptic impacts as fired shots,
 * and Flying names the projectiles in the air.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Gameplay.FX;
using GunBreaker.Gameplay.Weapons;
using GunBreaker.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The shooting ring, the guns firing and the turrets.</summary>
public class ShootingTests : EngineTest
{
    /// <summary>The angle a ring part is drawn at (the ring turns clockwise).</summary>
    static float Ring(Transform t) { return Wrap(-t.eulerAngles.z); }

    /// <summary>
    /// Maps any angle into [0, 360): -30 becomes 330 and 370 becomes 10.
    /// </summary>
    static float Wrap(float degrees) { return (degrees % 360f + 360f) % 360f; }

    static void Wait(float t)
    {
        // Steps in 1/60 s frames and then the remainder, so the engine sees normal frame times
        // rather than one long step.
        const float f = 1 / 60f;
        for (; t > f; t -= f) EngineHost.Step(f);
        EngineHost.Step(t);
    }

    /// <summary>Lets any burst end, then turns the needle, through the ring's Update, to offset degrees past the green zone's start.</summary>
    static void Aim(PlayerActionManager a, float offset)
    {
        Run(2f);
        // Step(0) runs Update without moving time, so each angle is read after the needle has been
        // placed.
        EngineHost.Step(0);
        float from = Ring(a.RingNeedle);
        Wait(0.1f);
        EngineHost.Step(0);
        float to = Ring(a.RingNeedle);
        // The speed is measured over 0.1 s; at 20 RPM that is 12 degrees. The wait is the
        // remaining clockwise distance divided by that speed, so a target 60 degrees away takes 60
        // × 0.1 / 12 = 0.5 s.
        Wait(Wrap(Ring(a.RingGreenZone.transform) + offset - to) * 0.1f / Mathf.DeltaAngle(from, to));
    }

    /// <summary>The text indicator the action spawned.</summary>
    static Text Judge(Action act)
    {
        var before = UnityEngine.Object.FindObjectsOfType<AnimatedText>();
        act();
        // Single fails the test unless the action spawned exactly one new indicator.
        return UnityEngine.Object.FindObjectsOfType<AnimatedText>().Except(before).Single().TextComponent;
    }

    static int Shots()
    {
        return iOSHapticFeedback.Instance.Triggered.Count(t => t == iOSHapticFeedback.iOSFeedbackType.ImpactLight);
    }

    /// <summary>Names of the shots in flight whose x passes the filter, after the older ones have landed.</summary>
    static string[] Flying(Func<float, bool> x = null)
    {
        // Waits half a second so shots fired before a change have landed. Distinct reduces the
        // rest to the kinds in flight.
        Run(0.5f);
        return UnityEngine.Object.FindObjectsOfType<GBExplodingProjectile>()
            .Where(p => x == null || x(p.transform.position.x)).Select(p => p.name).Distinct().ToArray();
    }

    /// <summary>Line started, continuous fire stopped, so only the ring's shots fly.</summary>
    static GameScene RingScene(Action<GameScene> configure = null)
    {
        GameScene s = Scene(x =>
        {
            x.Actions.RingNeedleRPM = 20f;
            // Blocks with 1000 HP survive the shots, so the line stays in place while the ring is
            // tested.
            x.NormalBlockPrefab.GetComponent<Block>().InitialHP = 1000f;
            configure?.Invoke(x);
        });
        Run(0.1f);
        s.Ads.TitleScreenTapped();
        EngineHost.Step();
        // Stopping continuous fire after the tap leaves the ring's bursts as the only shots.
        s.Actions.StopContinuosFiring();
        EngineHost.Step();
        return s;
    }

    [Fact]
    public void RingTapsAndSpaceJudgeAndPerfectCombosGrowBurstsAndShrinkZones()
    {
        PlayerActionManager a = RingScene().Actions;
        Action tap = a.TriggerArea.onClick.Invoke;

        // 28 degrees past the green start is a nice shot and fires 3. At 63 a perfect fires 6 and
        // starts a combo of 1, shrinking the 56-degree green and 14-degree red zones to 90 %.
        Aim(a, 28);
        Text nice = Judge(tap);
        Assert.Equal("Nice Shot!", nice.text);
        Assert.Equal(a.GoodTextIndicatorColor, nice.color);
        Run(2f);
        Assert.Equal(3, Shots());

        Aim(a, 63);
        Assert.Equal("Perfect Shot!", Judge(tap).text);
        Run(2f);
        Assert.Equal(3 + 6, Shots());
        Assert.Equal("1", a.PerfectTimesIndicator.text);
        Assert.Equal(56f * 0.9f / 360f, a.RingGreenZone.fillAmount, 4);
        Assert.Equal(14f * 0.9f / 360f, a.RingRedZone.fillAmount, 4);

        // With the zones shrunk, 57 is a perfect. The second combo fires 7 and shrinks the zones
        // to 80 %.
        Aim(a, 57);
        Assert.Equal("Perfect Shot!", Judge(tap).text);
        Run(2f);
        Assert.Equal(3 + 6 + 7, Shots());
        Assert.Equal("2", a.PerfectTimesIndicator.text);
        Assert.Equal(56f * 0.8f / 360f, a.RingGreenZone.fillAmount, 4);

        Aim(a, 200);
        // Space acts like a tap. The extra frame lets the miss clear the combo label and restore
        // the green zone to its full 56 degrees.
        Text miss = Judge(() => { EngineHost.PressKey(KeyCode.Space); EngineHost.Step(0); });
        Assert.Equal("Miss", miss.text);
        Assert.Equal(a.MissTextIndicatorColor, miss.color);
        EngineHost.Step(0);
        Assert.Equal("", a.PerfectTimesIndicator.text);
        Assert.Equal(56f / 360f, a.RingGreenZone.fillAmount, 4);
    }

    [Fact]
    public void RingJudgesAcrossTheWrapAndAMissLeavesTheZones()
    {
        // Green and red 175 degrees each: after a move the zones always cross 0/360.
        PlayerActionManager a = Scene(x =>
        {
            x.Actions.RingNeedleRPM = 20f;
            x.Actions.RingGreenZoneSize = 350f;
            x.Actions.RingRedZonePercentFromGreenZone = 50f;
        }).Actions;
        Action tap = a.TriggerArea.onClick.Invoke;

        // 87 lies inside the 175-degree green zone. At 345 the needle has wrapped past 0 and reads
        // below the green start, yet it is a perfect in the red zone. Once that perfect shrinks
        // both zones to 157.5 degrees, 340 lies beyond them and misses; the zones then keep their
        // angle and return to 175 degrees.
        Aim(a, 87);
        Assert.Equal("Nice Shot!", Judge(tap).text);
        Aim(a, 345);
        float green = Ring(a.RingGreenZone.transform);
        Assert.InRange(green, 90f, 270f);
        Assert.True(Ring(a.RingNeedle) < green);
        Assert.Equal("Perfect Shot!", Judge(tap).text);

        Aim(a, 340);
        green = Ring(a.RingGreenZone.transform);
        Assert.Equal("Miss", Judge(tap).text);
        Run(1f);
        Assert.Equal(green, Ring(a.RingGreenZone.transform), 3);
        Assert.Equal(175f / 360f, a.RingGreenZone.fillAmount, 4);
    }

    [Fact]
    public void TimedModePerfectFiresForTheComboDurationThenStops()
    {
        PlayerActionManager a = RingScene(x => x.Actions.ShootActionMode = PlayerActionManager.ShootActionModes.TimeWithVariableShots).Actions;
        Aim(a, 63);
        Assert.Equal("Perfect Shot!", Judge(a.TriggerArea.onClick.Invoke).text);
        Run(3.6f);
        // In this mode a perfect keeps firing for the combo's duration: 15 or 16 shots in 3.6 s,
        // and none in the 2 s after.
        Assert.InRange(Shots(), 15, 16);
        Run(2f);
        Assert.InRange(Shots(), 15, 16);
    }

    [Fact]
    public void GunsFireAtTheActiveBlockAndBreakIt()
    {
        GameScene s = Scene();
        Run(0.1f);
        s.Ads.TitleScreenTapped();
        Run(1.1f);
        // After the first hits the front block has 1 HP left; its break 0.3 s later leaves three
        // blocks.
        Assert.Equal(new[] { 1f, 10f, 10f, 20f }, s.BlockLine.CurrentAliveBlocks.Select(b => b.CurrentHP));
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<ExplosionParticles>());
        Run(0.3f);
        Assert.Equal(3, s.BlockLine.CurrentAliveBlocks.Count);
    }

    [Fact]
    public void RageModeSwapsAndRestoresShotsAndSwitchProjectileSetsTheRestoredOne()
    {
        GameScene s = RingScene();
        PlayerActionManager a = s.Actions;
        a.StartContinuosFiring();
        Assert.Equal(new[] { "Bullet(Clone)" }, Flying());

        // Enabling rage twice and then disabling once brings back the plain bullet, so the second
        // enable does not replace the shot to restore.
        a.EnableRageMode(s.RagePrefab, s.RagePrefab);
        a.EnableRageMode(s.RagePrefab, s.RagePrefab);
        Assert.Equal(new[] { "RageBullet(Clone)" }, Flying());
        a.DisableRageMode();
        Assert.Equal(new[] { "Bullet(Clone)" }, Flying());

        // SwitchProjectile outside rage sets the shot that rage mode restores afterwards.
        a.SwitchProjectile("RageBullet");
        Assert.Equal(new[] { "RageBullet(Clone)" }, Flying());
        a.EnableRageMode(s.BulletPrefab, s.BulletPrefab);
        Assert.Equal(new[] { "Bullet(Clone)" }, Flying());
        a.DisableRageMode();
        Assert.Equal(new[] { "RageBullet(Clone)" }, Flying());
    }

    [Fact]
    public void FuryMultipliesMainGunDamageButNotTurretDamage()
    {
        PlayerPrefs.SetInt("UpgradeLeftTurret", 2);
        GameScene s = RingScene();
        s.PowerUps.QuickFuryPowerUpOn();
        Block front = s.BlockLine.CurrentActiveBlock;
        float hp = front.CurrentHP;

        s.Actions.MainProjectileActor.Fire();
        Run(1f);
        // Fury doubles the main gun's 3 damage to 6, while the level-2 left turret still deals 3.
        Assert.Equal(hp - 3f * 2f, front.CurrentHP);
        s.Actions.LeftTurretActor.Fire();
        Run(1f);
        Assert.Equal(hp - 3f * 2f - 3f, front.CurrentHP);
    }

    [Fact]
    public void BuyingTurretLevelsShowsItAimedAtTheBlockFiringItsTiersWhitelistedShot()
    {
        // The rage shot added to the whitelist is what the turret fires after its second level.
        GameScene s = Scene(x => x.Weapons.TurretProjectilesWhitelist.Add(x.RagePrefab));
        GameObject left = s.Actions.LeftTurretActor.gameObject, right = s.Actions.RightTurretActor.gameObject;
        Run(0.1f);
        s.Ads.TitleScreenTapped();
        Run(0.1f);
        Assert.False(left.activeSelf);
        Assert.False(right.activeSelf);

        s.Coins.AddCoins(1000);
        s.LeftTurretCard.Buy();
        EngineHost.Step(); // shown on this frame, it fires from the next
        Assert.Equal(new[] { "Bullet(Clone)" }, Flying(x => x < -0.01f));
        Assert.True(left.activeSelf);
        Assert.False(right.activeSelf);
        Vector3 block = s.BlockLine.CurrentActiveBlock.transform.position, turret = left.transform.position;
        Vector3 aim = left.transform.TransformDirection(Vector3.forward);
        // The turret's forward axis, extended by the distance to the front block, ends within 0.01
        // of it, so the turret is aimed at the block.
        Assert.True(Vector3.Distance(turret + aim * Vector3.Distance(turret, block), block) < 0.01f);

        s.LeftTurretCard.Buy();
        Assert.Equal(new[] { "RageBullet(Clone)" }, Flying(x => x < -0.01f));
    }

    [Fact]
    public void TurretsWithNoWhitelistedShotFireTheFirstOneNotBlacklisted()
    {
        PlayerPrefs.SetInt("UpgradeLeftTurret", 2);
        PlayerPrefs.SetInt("UpgradeRightTurret", 2);
        GameScene s = Scene(x =>
        {
            // With the whitelist empty and shot 0 blacklisted, both level-2 turrets fire the rage
            // shot. The sign of x tells the left turret's shots from the right's.
            x.Weapons.TurretProjectilesWhitelist.Clear();
            x.Weapons.TurrentProjectilesBlacklist = new List<int> { 0 };
        });
        Run(0.1f);
        s.Ads.TitleScreenTapped();
        Assert.Equal(new[] { "RageBullet(Clone)" }, Flying(x => x < -0.01f));
        Assert.Equal(new[] { "RageBullet(Clone)" }, Flying(x => x > 0.01f));
    }
}
