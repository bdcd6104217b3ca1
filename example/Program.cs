using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GunBreaker.Gameplay.FX;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// The start: the host's part. It loads the saved game, builds the main scene, runs its frames with a player's
/// taps now and then, prints what the player would see once a simulated second, then quits and saves.
/// </summary>
public static class Program
{
    const int FramesPerSecond = 30;
    const float Frame = 1f / FramesPerSecond;
    const int Seconds = 60;
    const int FragmentsPerExplosion = 3;

    public static void Main()
    {
        string save = Path.Combine(AppContext.BaseDirectory, "save.prefs.json");
        EngineHost.LoadPrefs(save);
        GameScene scene = GameScene.Build().Load();
        scene.Weapons.OnGunSelected += (weapons, gun) => Console.WriteLine("equipped " + gun.name);
        var exploded = new HashSet<Object>();

        for (int second = 1; second <= Seconds; second++)
        {
            for (int f = 0; f < FramesPerSecond; f++)
            {
                EngineHost.Step(Frame);
                DeliverParticleCollisions(exploded);
            }
            Play(scene, second);
            Print(scene, second);
        }

        // The player leaves: pausing saves coins, progress, rewards and the time away; quitting saves the line.
        EngineHost.Pause(true);
        EngineHost.Quit();
        EngineHost.SavePrefs(save);
        Console.WriteLine("saved to " + save);
    }

    /// <summary>Particles are not simulated: each new explosion's fragments hit something once, as the engine
    /// would report with OnParticleCollision.</summary>
    static void DeliverParticleCollisions(HashSet<Object> exploded)
    {
        var explosions = Object.FindObjectsOfType<ExplosionParticles>().Select(e => e.gameObject)
            .Concat(Object.FindObjectsOfType<ExplosionParticlesMoneyBonus>().Select(e => e.gameObject));
        foreach (GameObject explosion in explosions.Where(exploded.Add).ToList())
        {
            for (int i = 0; i < FragmentsPerExplosion; i++) explosion.SendMessage("OnParticleCollision", explosion);
        }
    }

    /// <summary>What a player does at this moment: taps the title, the ring, the buttons that show up and the
    /// pop-ups' collect buttons, equips a new gun when offered, and buys upgrades when the coins allow.</summary>
    static void Play(GameScene scene, int second)
    {
        if (scene.Ads.PreloadingTapToPlay.gameObject.activeInHierarchy) scene.Ads.TitleScreenTapped();
        if (second % 2 == 0) scene.Actions.TriggerArea.onClick.Invoke();
        foreach (var text in Object.FindObjectsOfType<AnimatedText>()) text.gameObject.SendMessage("DoOnAnimationEnd");

        if (scene.LevelUpPopUp.NewGunPopUp.gameObject.activeSelf) scene.LevelUpPopUp.NewGunPopUp.Equip();
        if (scene.LevelUpPopUp.gameObject.activeSelf) scene.LevelUpPopUp.Collect(false);
        else if (scene.Levels.CurrentExperieance >= scene.Levels.RequiredExperience()) scene.Levels.LevelUpButton.OnPointerDown(new PointerEventData());
        if (scene.PowerUps.PowerUpPopUp.gameObject.activeSelf) scene.PowerUps.PowerUpPopUp.GetComponent<PowerUpPopUp>().Collect(false);
        if (scene.PowerUps.CoinsBurstPopUp.gameObject.activeSelf) scene.PowerUps.CoinsBurstPopUp.GetComponent<CoinBurstPopUp>().Collect(false);
        if (scene.PowerUps.FuryPowerUpButton.gameObject.activeSelf) scene.PowerUps.FuryButtonWasTapped();
        if (scene.PowerUps.MoneyPowerUpButton.gameObject.activeSelf) scene.PowerUps.MoneyButtonWasTapped();
        if (scene.Offline.OfflineProfitPopUp.gameObject.activeSelf) scene.Offline.OfflineProfitPopUp.Collect(false);
        scene.PowerCard.Buy();
        scene.LeftTurretCard.Buy();
    }

    static void Print(GameScene scene, int second)
    {
        var popUps = new[] { scene.LevelUpPopUp.gameObject, scene.LevelUpPopUp.NewGunPopUp.gameObject, scene.PowerUps.PowerUpPopUp.gameObject, scene.PowerUps.CoinsBurstPopUp.gameObject,
            scene.Offline.OfflineProfitPopUp.gameObject, scene.PowerUps.FuryPowerUpButton.gameObject, scene.PowerUps.MoneyPowerUpButton.gameObject };
        string open = string.Join(", ", popUps.Where(p => p.activeSelf).Select(p => p.name));
        Console.WriteLine("{0,3}s  level {1}  {2}  coins {3}  blocks {4}  damage {5}{6}{7}", second,
            scene.Levels.CurrentLevelText.text, scene.Levels.CurrentLevelTarget.text, scene.Coins.TotalCoinsText.text,
            scene.BlockLine.CurrentAliveBlocks.Count, scene.PowerCard.EffectText.text,
            scene.PowerUps.furyPowerUpOn ? "  FURY" : scene.PowerUps.moneyPowerUpOn ? "  MONEY" : "",
            open.Length > 0 ? "  [" + open + "]" : "");
    }
}
