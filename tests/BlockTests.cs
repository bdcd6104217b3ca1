/*
 * Checks single blocks and their modifiers in a running scene: refusing damage while locked,
 * moving or destroyed, tinting and its easing as HP falls, switching single modifier hooks off,
 * the animated, sub-block and sphere variants, scaling, and damage effects. Most tests build a
 * prefab with BlockPrefab or adjust one of the scene's own, then create an instance with Spawn,
 * whose setup action runs before the engine takes its next step. Expected tints are eased lerps,
 * so colours are compared with AssertColor's small tolerance where the value is computed and
 * exactly where it is a plain colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Gameplay.Blocks.Modifiers;
using GunBreaker.Gameplay.FX;
using UnityEngine;
using Xunit;
using M = GunBreaker.Gameplay.Blocks.Block.BlockModifierTypes;
using Object = UnityEngine.Object;

/// <summary>Blocks and modifiers.</summary>
public class BlockTests : EngineTest
{
    [Fact]
    public void GunFireTintsTheFrontBlockThenItFallsInItsFirstColour()
    {
        GameScene s = Scene(x =>
        {
            x.Ads.TitleScreenOff = true;
            Block prefab = x.NormalBlockPrefab.GetComponent<Block>();
            prefab.DamageFXBaseColor = Red;
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Black, 0), new GradientColorKey(Black, 1) }, new GradientAlphaKey[0]);
            // The destroy particles' gradient is set to black at both ends, so the last asserts
            // can tell which of its keys the block replaced.
            var col = prefab.DestroyParticlesPrefab.GetComponent<ParticleSystem>().colorOverLifetime;
            col.color = g;
        });
        Block front = null;
        var hits = new List<(float hp, Color c)>();
        var events = new List<string>();
        Gradient sprayed = null;
        s.BlockLine.OnLineCreation += (m, first) =>
        {
            front = first;
            first.OnBlockAfterDamageFX += b => hits.Add((b.CurrentHP, b.Color));
            first.OnBlockHPRunOut += b => events.Add("run-out");
            first.OnBlockDestroy += b =>
            {
                events.Add("destroy");
                sprayed = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "BlockParticles(Clone)").colorOverLifetime.color.gradient;
            };
        };
        Run(1.3f);

        // Each hit of the scene's fire takes 3 from the front block's 10 HP; the fourth leaves -2
        // and makes it fall.
        Assert.Equal(new[] { 7f, 4f, 1f, -2f }, hits.Select(h => h.hp));
        Assert.Equal(Color.white, hits[0].c);
        // White lerped toward red by 0.648, the eased value for 4 HP of 10 in the tint test below,
        // gives (1, 0.352, 0.352).
        AssertColor(new Color(1, 0.352f, 0.352f), hits[1].c);
        Assert.True(hits[2].c.g < 0.02f);
        Assert.Equal(new[] { "run-out", "destroy" }, events);
        Assert.True(front == null);
        // The spray keeps the prefab's black as its first key but ends in white, the block's
        // colour before any tint, not the red it had reached when it fell.
        Assert.Equal(Black, sprayed.colorKeys[0].color);
        Assert.Equal(Color.white, sprayed.colorKeys.Last().color);
        Assert.Contains(iOSHapticFeedback.iOSFeedbackType.ImpactMedium, iOSHapticFeedback.Instance.Triggered);
    }

    [Fact]
    public void LockedMovingOrFallenBlockRefusesDamage()
    {
        GameScene s = Scene();
        Block b = Spawn(s.NormalBlockPrefab);
        b.NoDamage = true;
        Assert.Equal(0f, b.Damage(3));
        b.NoDamage = false;
        b.Move(Vector3.left, 10);
        Assert.Equal(0f, b.Damage(3));
        Assert.Equal(10f, b.CurrentHP);

        Run(0.2f);
        Assert.Equal(3f, b.Damage(3));
        Assert.Equal(15f, b.Damage(15));
        Assert.True(b == null);
        Assert.Equal(0f, b.Damage(3));
    }

    [Fact]
    public void TintStartsBelowTheThresholdOrAtOnceForARestoredBlock()
    {
        PlayerPrefs.SetInt("CurrentLevel", 2);
        GameScene s = Scene();
        Block b = Spawn(s.NormalBlockPrefab, x => { x.Color = Color.green; x.DamageFXBaseColor = Red; x.DamageFXColorStrenght = 0.5f; });
        // At 5 of 10 HP the colour is still untouched; the tint starts with the next hit.
        b.Damage(5);
        Assert.Equal(Color.green, b.Color);

        // Target (0.5, 0.5, 0); ease-in-out of the HP lost: 0.648 at 4 HP, 0.896 at 2 HP.
        b.Damage(1);
        // 0.648 is the eased 0.6 of HP lost: 3 × 0.36 − 2 × 0.216. Each tint lerps from the
        // current colour, so the 2 HP step starts from at4, not from green.
        Color at4 = Color.Lerp(Color.green, new Color(0.5f, 0.5f, 0), 0.648f);
        AssertColor(at4, b.Color);
        b.Damage(2);
        AssertColor(Color.Lerp(at4, new Color(0.5f, 0.5f, 0), 0.896f), b.Color);

        // A restored end block keeps its HP, skips the level's HP bonus and is tinted for 6 of 20.
        b = Spawn(s.EndBlockPrefab, x => { x.InitialHP = 6; x.MaxHP = 20; x.Color = Color.green; x.DamageFXBaseColor = Red; });
        // InitialHP and MaxHP are set before the first step, so the block starts from the saved 6
        // HP and takes 20 as its full value.
        Assert.Equal(6f, b.CurrentHP);
        Assert.Equal(20f, b.InitialHP);
        // 0.784 is the eased 0.7 of HP lost (14 of 20): 3 × 0.49 − 2 × 0.343; the target is plain
        // red here.
        AssertColor(Color.Lerp(Color.green, Red, 0.784f), b.Color);
    }

    [Theory]
    [InlineData(null)]
    [InlineData(M.ObjectModifier)]
    [InlineData(M.InitialHPModifier)]
    [InlineData(M.DamageModifier)]
    [InlineData(M.DamageFXModifier)]
    public void ModifiersToDisableSwitchesOffOneHookAtLevelTwoUnderFury(M? off)
    {
        PlayerPrefs.SetInt("CurrentLevel", 2);
        GameScene s = Scene();
        GameObject prefab = s.EndBlockPrefab;
        var scaler = prefab.AddComponent<BlockScaler>();
        scaler.AutoScaleIncreasePerLevel = new Vector3(0.1f, 0.1f, 0.1f);
        var fx = prefab.AddComponent<AdditionalDamageFX>();
        fx.DamageFXPrefabs.Add(GameScene.Prefab("Spark"));
        prefab.GetComponent<Block>().Modifiers.AddRange(new BaseBlockModifier[] { scaler, fx });
        EngineHost.Step();
        s.PowerUps.QuickFuryPowerUpOn();

        // The disabled hook is added before Spawn's engine step, while the block is still
        // unstepped.
        Block b = Spawn(prefab, x => { x.InitialHP = 10; if (off != null) x.ModifiersToDisable.Add(off.Value); });

        // At level 2 the scaler's 0.1 a level gives 1 + 0.1 × 2 = 1.2; with ObjectModifier off the
        // scale stays 1.
        Assert.Equal(off == M.ObjectModifier ? 1f : 1.2f, b.transform.localScale.y, 4);
        // 10 × (1 + 0.025 × 2) = 10.5 with the initial HP hook on; 10 with it off.
        Assert.Equal(off == M.InitialHPModifier ? 10f : 10.5f, b.InitialHP, 4);
        Assert.Equal(b.InitialHP, b.MaxHP, 4); // a fresh block's maximum is its HP after the modifiers
        // Fury doubles the shot; the end block resists half of the extra.
        Assert.Equal(off == M.DamageModifier ? 4f : 3f, b.Damage(4), 4);
        // One hit spawns one spark clone, and none with the damage effect hook off.
        Assert.Equal(off == M.DamageFXModifier ? 0 : 1, Count("Spark(Clone)"));
    }

    [Fact]
    public void AnimatedBlocksHideWhileLockedAndShowWhenTheirTurnComes()
    {
        GameScene s = Scene(x =>
        {
            x.Ads.TitleScreenOff = true;
            GameObject p = BlockPrefab<AnimatedBlock>("Animated", x);
            p.GetComponent<AnimatedBlock>().Animator = p.AddComponent<Animator>();
            var shell = new GameObject("Shell");
            shell.transform.SetParent(p.transform);
            shell.AddComponent<MeshRenderer>();
            x.BlockLine.NormalBlockPrefab = p;
        });
        Run(0.1f);
        var line = s.BlockLine.CurrentAliveBlocks.OfType<AnimatedBlock>().ToList();
        Assert.Equal(new[] { "Show" }, Triggers(line[0].Animator));
        Assert.Equal(new[] { "Hide" }, Triggers(line[1].Animator));
        // Green is the second slot's colour in the default line; here it must also reach the
        // renderer on the Shell child.
        Assert.All(line[1].GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(Color.green, r.material.color));

        // Within 2 s the front block falls to the scene's fire, and the next block gets Show after
        // its earlier Hide.
        Run(2f);
        Assert.True(line[0] == null);
        Assert.Equal(new[] { "Hide", "Show" }, Triggers(line[1].Animator));
    }

    [Fact]
    public void SubBlockTakesTheFallenBlocksSlotInsteadOfReportingIt()
    {
        GameScene s = Scene(x =>
        {
            x.Ads.TitleScreenOff = true;
            GameObject p = BlockPrefab<BlockWithSubBlock>("Shell", x);
            var shell = p.GetComponent<BlockWithSubBlock>();
            shell.SubBlock = BlockPrefab<Block>("Core", x);
            // The core prefab's position and scale differ from the slot's, so the asserts below
            // can see both replaced.
            shell.SubBlock.transform.position = new Vector3(0, 9, 0);
            shell.SubBlock.transform.localScale = new Vector3(3, 3, 3);
            shell.SubBlockColor = Blue;
            x.BlockLine.NormalBlockPrefab = p;
        });
        int destroyed = 0;
        s.BlockLine.OnBlockDestroy += (m, b) => destroyed++;
        Run(0.1f);
        Vector3 slot = s.BlockLine.CurrentActiveBlock.transform.localPosition;

        Run(1.2f);
        Block core = s.BlockLine.CurrentActiveBlock;
        Assert.Equal("Core(Clone)", core.name);
        // Vector3's == tolerates about 1e-5 of difference, where Assert.Equal would use the exact
        // Equals.
        Assert.True(slot == core.transform.localPosition);
        Assert.Equal(Vector3.one, core.transform.localScale);
        Assert.Equal(Blue, core.Color);
        // No OnBlockDestroy is counted: the core takes the shell's place, and the block behind it
        // stays locked.
        Assert.Equal(0, destroyed);
        Assert.True(s.BlockLine.CurrentAliveBlocks[1].NoDamage);
    }

    [Fact]
    public void SphereSwellsBlinksAndReportsCompletionAfterFullSize()
    {
        GameScene s = Scene();
        GameObject p = BlockPrefab<SphereBlock>("Sphere", s);
        var sphere = p.GetComponent<SphereBlock>();
        sphere.DamageFXThreshold = 1;
        sphere.Blink = true;
        sphere.BlinkColor = Red;
        sphere.BlinkFadeTime = 0.5f;
        sphere.BlinkFadeGraph = AnimationCurve.EaseInOut(0, 0, 1, 1);
        Block b = Spawn(p, x => x.Color = Color.green);

        b.Damage(6);
        // Right after the hit the sphere shows BlinkColor; 0.55 s later, past the 0.5 s fade, it
        // is back to green.
        Assert.Equal(Red, b.Color);
        Run(0.25f);
        Assert.Equal(1.648f, b.transform.localScale.x, 3);
        Run(0.3f);
        Assert.Equal(Color.green, b.Color);

        // The tap hint follows the sphere until its destroy; the next sphere shows none.
        Assert.Equal(s.Cameras.ThirdPersonCamera.GetComponent<Camera>().WorldToScreenPoint(b.transform.position), s.Cameras.TapHandWhiteCube.position);
        Assert.True(s.Cameras.TapHandWhiteCube.gameObject.activeSelf);
        b.Damage(4);
        // The killing hit doesn't remove the sphere at once; it is gone within 0.2 s.
        Assert.True(b != null);
        Run(0.2f);
        Assert.True(b == null);
        Spawn(p);
        Assert.False(s.Cameras.TapHandWhiteCube.gameObject.activeSelf);
        // The completion event names the progression "game" and carries the coin total as text.
        Assert.Contains(GameAnalytics.Calls, c => c.Method == "NewProgressionEvent" && c.Args.SequenceEqual(new object[] { GAProgressionStatus.Complete, "game", s.Coins.Coins.ToString() }));
    }

    [Fact]
    public void ScalerUsesTheLastEntryPastTheListAndPivotsTheOffsetBlock()
    {
        PlayerPrefs.SetInt("CurrentLevel", 2);
        GameScene s = Scene();
        EngineHost.Step();
        GameObject p = BlockPrefab<Block>("Scaled", s);
        var scaler = p.AddComponent<BlockScaler>();
        scaler.ScaleSettingsForLevel.Add(new BlockScaler.BlockScaleMeta { Scale = Vector3.one });
        scaler.ScaleSettingsForLevel.Add(new BlockScaler.BlockScaleMeta { Scale = new Vector3(2, 3, 4), PositionOffset = Vector3.up });
        p.GetComponent<Block>().Modifiers.Add(scaler);
        Transform container = s.BlockLine.BlockLineContainer;
        // The block is placed in the container at x 5 before the first step, so the scaler's pivot
        // takes over that place.
        Block b = Spawn(p, x => { x.transform.SetParent(container); x.transform.localPosition = new Vector3(5, 0, 0); });

        Transform pivot = b.ParentForPivoting;
        // CurrentLevel 2 is past the two entries, so the last one, (2, 3, 4) with an upward
        // offset, applies.
        Assert.Equal(new Vector3(2, 3, 4), b.transform.localScale);
        Assert.Equal(container, pivot.parent);
        Assert.Equal(new Vector3(5, 0, 0), pivot.localPosition);
        // The pivot holds the slot's position, and the block sits at the offset inside it; ==
        // compares within about 1e-5.
        Assert.True(Vector3.up == b.transform.localPosition);

        b.Damage(100);
        // Destroying the block removes the pivot object as well.
        Assert.True(pivot == null);

        GameObject auto = BlockPrefab<Block>("AutoScaled", s); // no entries: grows by level up to AutoMaxScale (3)
        auto.AddComponent<BlockScaler>().AutoScaleIncreasePerLevel = new Vector3(0.5f, 2f, 0.5f);
        auto.GetComponent<Block>().Modifiers.Add(auto.GetComponent<BlockScaler>());
        // At level 2 the increase gives (1 + 0.5 × 2, 1 + 2 × 2, 1 + 0.5 × 2) = (2, 5, 2), and the
        // y of 5 is cut to 3.
        Assert.Equal(new Vector3(2, 3, 2), Spawn(auto).transform.localScale);
    }

    [Fact]
    public void DamageFxCyclesAtMostOncePerDelayAndFitsTheBlock()
    {
        GameScene s = Scene();
        var anchor = new GameObject("Anchor") { tag = "FXAnchor" };
        anchor.transform.position = new Vector3(0, 5, 0);
        GameObject sparkA = GameScene.Prefab("SparkA"), sparkB = GameScene.Prefab("SparkB");
        sparkA.AddComponent<Collider>();
        var fit = sparkA.AddComponent<ParticleBlockTransformHandler>();
        // One child target for each scale method, named after it, so target() below finds each one
        // by the enum name.
        fit.TransformMetas = Enum.GetValues<ParticleBlockTransformHandler.ScaleMethods>().Select(m =>
        {
            var t = new GameObject(m.ToString());
            t.transform.SetParent(sparkA.transform);
            return new ParticleBlockTransformHandler.TransformMeta { Target = t, ScaleMethods = m, ScaleRatio = 0.5f, AlignToBlockPosition = true };
        }).ToList();
        GameObject p = BlockPrefab<Block>("Sparkling", s);
        var fx = p.AddComponent<AdditionalDamageFX>();
        fx.DamageFXPrefabs.AddRange(new[] { sparkA, sparkB });
        fx.DamageFXDelay = 0.5f;
        fx.FindAnchorWithTag = "FXAnchor";
        fx.ParentToDamageFXAnchor = true;
        p.GetComponent<Block>().Modifiers.Add(fx);
        Block b = Spawn(p, x => { x.InitialHP = 100; x.transform.localScale = new Vector3(1, 2, 3); x.transform.position = new Vector3(7, 0, 0); });

        // With a 0.5 s delay the second hit right after the first spawns nothing; the hits after
        // each 0.6 s wait spawn SparkB and then SparkA again, so the list is cycled.
        b.Damage(1);
        b.Damage(1);
        Run(0.6f);
        b.Damage(1);
        Run(0.6f);
        b.Damage(1);
        Assert.Equal(2, Count("SparkA(Clone)"));
        Assert.Equal(1, Count("SparkB(Clone)"));

        Transform clone = Object.FindObjectsOfType<Transform>().First(t => t.name == "SparkA(Clone)");
        Func<string, Transform> target = n => clone.GetComponentsInChildren<Transform>().Single(t => t.name == n);
        Assert.Equal(anchor.transform, clone.parent);
        // The clone is parented to the tagged anchor and placed on it, not on the block.
        Assert.Equal(new Vector3(0, 5, 0), clone.position);
        Assert.False(clone.GetComponent<Collider>().enabled);
        // With ratio 0.5 on the block scale (1, 2, 3): each component halved gives (0.5, 1, 1.5),
        // the smallest 0.5, the largest 1.5, and the magnitude √(1 + 4 + 9) = √14 halved.
        Assert.Equal(new Vector3(0.5f, 1, 1.5f), target("SameAsBlockScaleComponents").localScale);
        Assert.Equal(0.5f, target("MinBlockScaleComponent").localScale.y, 4);
        Assert.Equal(1.5f, target("MaxBlockScaleComponent").localScale.y, 4);
        Assert.Equal(0.5f * (float)Math.Sqrt(14), target("BlockScaleMagnitude").localScale.y, 4);
        // AlignToBlockPosition moves this target onto the block at (7, 0, 0), although the clone
        // itself sits on the anchor.
        Assert.Equal(b.transform.position, target("BlockScaleMagnitude").position);
    }

    static readonly Color Black = new Color(0, 0, 0);

    static Block Spawn(GameObject prefab, Action<Block> set = null)
    {
        // The Block is searched in children too, so a prefab whose root lacks the component still
        // yields its block.
        Block b = Object.Instantiate(prefab).GetComponentInChildren<Block>();
        set?.Invoke(b);
        // The setup action runs before this step, so fields set there are already in place when
        // the engine first steps the block.
        EngineHost.Step();
        return b;
    }

    static GameObject BlockPrefab<T>(string name, GameScene s) where T : Block
    {
        GameObject go = GameScene.Prefab(name);
        go.AddComponent<MeshRenderer>();
        T b = go.AddComponent<T>();
        b.InitialHP = 10;
        b.DamageFXThreshold = 0.5f;
        // Destroy particles are borrowed from the scene's normal block prefab, so the tests' own
        // prefabs can fall like normal blocks.
        b.DestroyParticlesPrefab = s.NormalBlockPrefab.GetComponent<Block>().DestroyParticlesPrefab;
        b.MovementEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
        return go;
    }

    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    static List<string> Triggers(Animator a) => a.triggers;

    static void AssertColor(Color expected, Color actual)
    {
        // Sums the absolute red, green and blue differences and ignores alpha; a failure message
        // shows the actual colour.
        Assert.True(Math.Abs(expected.r - actual.r) + Math.Abs(expected.g - actual.g) + Math.Abs(expected.b - actual.b) < 0.003f, $"{actual}");
    }
}
