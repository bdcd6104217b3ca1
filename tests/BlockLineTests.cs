/*
 * Drives the block line manager in a running scene and checks what the player would see: the first
 * line and its replacement, which pool entries a line draws at a given level, block colours, HP
 * growth, shuffling, the container's turn with the camera mode, and saving and restoring an
 * unfinished line. Each test sets the scene's settings in the lambda passed to Scene, advances the
 * engine with Run or RunUntil, and then inspects CurrentAliveBlocks. Extra pool entries come from
 * Entry, whose very high rate makes them fill their capped slots first. The restore tests carry
 * only PlayerPrefs across an engine reset, through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Gameplay.Blocks.Modifiers;
using GunBreaker.Managers;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

/// <summary>The block line and its restore.</summary>
public class BlockLineTests : EngineTest
{
    /// <summary>
    /// The PlayerPrefs key read at start for a saved line; both restore tests expect it to be gone
    /// once a scene has started, whether or not the save could be used.
    /// </summary>
    const string Session = "last_blockline_session";
    /// <summary>
    /// Marker colours found in no default setting: Cyan is set as the normal colour in one test,
    /// and Magenta is the ColorToApply of every Entry.
    /// </summary>
    static readonly Color Cyan = new Color(0, 1, 1), Magenta = new Color(1, 0, 1);

    [Fact]
    public void LineIsBuiltShotFrontFirstRealignedAndReplaced()
    {
        // Counters fed by the three line events; the handlers ignore both event arguments.
        int lines = 0, destroyed = 0, all = 0;
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        s.BlockLine.OnLineCreation += (m, b) => lines++;
        s.BlockLine.OnBlockDestroy += (m, b) => destroyed++;
        s.BlockLine.OnAllBlocksDestroy += (m, b) => all++;
        Run(0.1f);
        List<Block> line = Line(s);
        // The default line is three normal blocks of type 1 and then the end block of type 2,
        // spaced 2.5 apart along local x; only the front block accepts damage.
        Assert.Equal(new[] { 1, 1, 1, 2 }, line.Select(b => b.IDType));
        Assert.Equal(new[] { Color.white, Color.green, Color.white, Color.yellow }, line.Select(b => b.Color));
        Assert.Equal(new[] { false, true, true, true }, line.Select(b => b.NoDamage));
        Assert.Equal(new[] { 0f, 2.5f, 5f, 7.5f }, line.Select(b => b.transform.localPosition.x));
        Assert.Equal(1, lines);

        // line was taken before this wait and is not changed by it, so line[1] is still the
        // original second block and line[3] the end block.
        RunUntil(() => destroyed == 1);
        Assert.Equal(3, s.BlockLine.CurrentAliveBlocks.Count);
        Assert.Same(line[1], s.BlockLine.CurrentActiveBlock);
        Assert.Equal(10f, line[1].CurrentHP);
        Assert.True(line[2].NoDamage);
        // Within 0.3 s the survivors slide forward one 2.5 slot: the second block goes from 2.5 to
        // 0 and the end block from 7.5 to 5.
        Run(0.3f);
        Assert.Equal(0f, line[1].transform.localPosition.x, 3);
        Assert.Equal(5f, line[3].transform.localPosition.x, 3);

        RunUntil(() => all == 1);
        Assert.Equal(4, destroyed);
        Assert.Empty(s.BlockLine.CurrentAliveBlocks);
        // A second line appears within 1.1 s of the last block falling, and it again has four
        // blocks.
        Run(1.1f);
        Assert.Equal(2, lines);
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
    }

    [Theory]
    [InlineData(BlockLineManager.BlockPoolLevelAdditionModes.AddLevelBlocksToPool, new[] { 1, 3, 4, 4 })]
    [InlineData(BlockLineManager.BlockPoolLevelAdditionModes.CopyLevelBlocksToPool, new[] { 1, 1, 4, 4 })]
    public void PoolTakesTheLevelsEntriesUpToTheirCaps(BlockLineManager.BlockPoolLevelAdditionModes mode, int[] normals)
    {
        PlayerPrefs.SetInt("CurrentLevel", 1);
        GameScene s = Scene(x =>
        {
            x.Ads.TitleScreenOff = true;
            x.BlockLine.BlockPoolLevelAdditionMode = mode;
            x.BlockLine.Levels[0].BlocksToAddToPool.Add(Entry(3, 1));
            x.BlockLine.Levels[0].BlocksToAddToPool.Add(Entry(6, 3, rate: 0)); // never drawn
            x.BlockLine.Levels[1].BlocksToAddToPool.Add(Entry(4, 2));
            x.BlockLine.Levels[2].BlocksToAddToPool.Add(Entry(5, 3));
        });
        for (int i = 0; i < 2; i++)
        {
            // Each pass checks one line: first the line built at start, then the one built by
            // CreateBlockLine.
            Run(0.1f);
            List<int> ids = Line(s).Select(b => b.IDType).ToList();
            Assert.Equal(2, ids.Last());
            // With CurrentLevel 1, adding mode draws level 0's type 3 (cap 1) and level 1's type 4
            // (cap 2) plus one normal block; copying mode keeps only level 1's entries, so type 4
            // twice and two normals. Level 2's type 5 is in neither line.
            Assert.Equal(normals, ids.Take(4).OrderBy(id => id));
            s.BlockLine.CreateBlockLine(); // the caps hold again for the next line
        }
    }

    [Fact]
    public void ColoursCycleThePatternOrComeFromTheEntryOrThePrefab()
    {
        GameScene s = Scene(x =>
        {
            x.Ads.TitleScreenOff = true;
            x.BlockLine.NormalBlockColor = Cyan;
            BlockLineManager.BlockLineLevelMeta level = x.BlockLine.Levels[0];
            level.BlocksPerLine = 7;
            // The seven slots are four normal blocks, the two single-capped entries and the end
            // block, so the three-colour pattern wraps once and the fourth normal block is red
            // again.
            level.BlockColorsPattern = new List<Color> { Red, Color.green, Blue };
            level.BlocksToAddToPool.Add(Entry(3, 1, true, BlockLineManager.ColorizeMethod.PREDEFINED));
            level.BlocksToAddToPool.Add(Entry(4, 1));
            x.BlockLine.Levels[1].BlockColorsPattern.Clear();
        });
        Run(0.1f);
        List<Block> line = Line(s);
        Assert.Equal(new[] { Red, Color.green, Blue, Red }, line.Where(b => b.IDType == 1).Select(b => b.Color));
        // The PREDEFINED entry takes its ColorToApply; the entry without Colorize keeps its
        // prefab's grey material colour.
        Assert.Equal(Magenta, line.Single(b => b.IDType == 3).Color);
        Assert.Equal(Color.gray, line.Single(b => b.IDType == 4).Color);
        Assert.Equal(Color.yellow, line.Last().Color);

        s.Levels.LevelUp(); // level 1 has no pattern of its own
        s.BlockLine.CreateBlockLine();
        Run(0.1f);
        // Level 1's pattern is emptied above, so its two normal blocks fall back to
        // NormalBlockColor.
        Assert.Equal(new[] { Cyan, Cyan }, Line(s).Where(b => b.IDType == 1).Select(b => b.Color));
    }

    [Fact]
    public void HpGrowsWithTheLevelOnlyForBlocksWithoutModifiers()
    {
        PlayerPrefs.SetInt("CurrentLevel", 2);
        BlockLineManager.BlockCreationMeta modified = Entry(3, 1);
        // The modifier is added to the entry's prefab before the scene is built, so the block
        // drawn from this entry carries it.
        modified.BlockPrefab.GetComponent<Block>().Modifiers.Add(modified.BlockPrefab.AddComponent<EndBlockModifier>());
        GameScene s = Scene(x =>
        {
            x.Ads.TitleScreenOff = true;
            x.BlockLine.BlockHPIncreasePercent = 0.1f;
            x.BlockLine.Levels[0].BlocksToAddToPool.Add(modified);
        });
        Run(0.1f);
        List<Block> line = Line(s);
        // Six slots: the single type 3 block, the end block last, and normal blocks in the rest.
        Assert.Equal(6, line.Count);
        // With CurrentLevel 2 and 0.1 growth a level, a normal block's 10 HP becomes 10 × (1 + 0.1
        // × 2) = 12.
        Assert.All(line.Where(b => b.IDType == 1), b => Assert.Equal(12f, b.CurrentHP, 3));
        // blocks with a modifier grow by the modifier's own 2.5% a level only
        Assert.Equal(10.5f, line.Single(b => b.IDType == 3).CurrentHP, 3);
        Assert.Equal(21f, line[5].CurrentHP, 3);
    }

    [Fact]
    public void BatchIsShuffled()
    {
        GameScene s = Scene(x => { x.Ads.TitleScreenOff = true; x.BlockLine.Levels[0].BlocksToAddToPool.Add(Entry(3, 1)); });
        Run(0.1f);
        var places = new HashSet<int>();
        for (int seed = 0; seed < 8; seed++)
        {
            // Seeding UnityEngine.Random makes each line repeatable, while the eight different
            // seeds must move the type 3 block to more than one index.
            Random.InitState(seed);
            s.BlockLine.CreateBlockLine();
            Run(0.05f);
            places.Add(Line(s).FindIndex(b => b.IDType == 3));
        }
        // An index of -1 would mean a line without the type 3 block, which its huge rate should
        // always bring in.
        Assert.DoesNotContain(-1, places);
        Assert.True(places.Count > 1); // unshuffled, the capped entry always leads
    }

    [Fact]
    public void ContainerTurnsWithTheCameraMode()
    {
        GameScene s = Scene(x => { x.Ads.TitleScreenOff = true; x.BlockLine.CameraSwitchBlockAlignment = new Vector3(0, 30, 0); });
        Run(0.1f);
        Transform container = s.BlockLine.BlockLineContainer;
        // In the starting camera mode the container stands at 270° about z; one switch turns it to
        // 0 within 0.05 s and a second switch turns it back.
        Assert.Equal(270f, container.eulerAngles.z, 3);
        s.Cameras.SwitchCamera();
        Run(0.05f);
        Assert.Equal(0f, container.eulerAngles.z, 3);
        s.Cameras.SwitchCamera();
        Run(0.05f);
        Assert.Equal(270f, container.eulerAngles.z, 3);
        // After the round trip every block faces the 30° about y set in
        // CameraSwitchBlockAlignment.
        Assert.All(Line(s), b => Assert.Equal(30f, b.transform.eulerAngles.y, 3));
    }

    [Fact]
    public void QuitSavesTheAliveBlocksAndTheNextStartRebuildsThem()
    {
        PlayerPrefs.SetInt("CurrentLevel", 1);
        GameScene s = Scene(x => x.Ads.TitleScreenOff = true);
        Run(0.1f);
        List<Block> line = Line(s);
        // The wait stops with a block partly damaged and tinted, so HP, maximum HP and colour all
        // have to survive the round trip, not just the block types.
        RunUntil(() => line[1].CurrentHP < line[1].MaxHP / 2); // under half HP, so tinted
        string saved = Describe(Line(s));
        Assert.Equal(4, Line(s).Count);

        // Two restarts in a row: the restored blocks come back as they were each time.
        for (int restart = 0; restart < 2; restart++)
        {
            // Quit, then only PlayerPrefs pass through the file into a reset engine; the second
            // pass checks that a line rebuilt from a save is itself saved again the same way.
            EngineHost.Quit();
            string file = Path.GetTempFileName();
            EngineHost.SavePrefs(file);
            EngineHost.Reset();
            EngineHost.LoadPrefs(file);
            File.Delete(file);

            s = Scene(x => x.Ads.TitleScreenOff = true);
            Run(0.1f);
            Assert.Equal(saved, Describe(Line(s)));
        }
        // The first saved block is a normal block at 4.25 of 10.25 HP, tinted, so its colour is no
        // longer the plain colour of its slot.
        Assert.StartsWith("1 4.25/10.25 RGBA(0.627, 1.000, 0.627", saved);
        Assert.False(PlayerPrefs.HasKey(Session));
    }

    [Theory]
    [InlineData("Prefabs/Blocks", 1)]
    [InlineData("Missing", 4)]
    public void SavedSessionIsUsedOnceAndDroppedWithoutResourceBlocks(string folder, int firstLine)
    {
        // A single normal block at 4 of 10 HP, coloured red, with its InitialHPModifier switched
        // off.
        PlayerPrefs.SetString(Session, "{\"BlockMetas\":[{\"BlockType\":1,\"BlockHP\":4,\"BlockMaxHP\":10,\"Colorize\":true," +
            "\"BlockColor\":{\"r\":1,\"g\":0,\"b\":0,\"a\":1},\"DisabledModifiers\":[\"InitialHPModifier\"]}]}");
        // The folder decides whether the saved block's prefab can be loaded; with Missing it
        // can't, and the test expects a fresh four-block line instead.
        GameScene s = Scene(x => { x.Ads.TitleScreenOff = true; x.BlockLine.BlocksResourcesFolder = folder; });
        Run(0.1f);
        // A usable save gives a first line of just the one saved block; in both cases the
        // following line is an ordinary one of four.
        Assert.Equal(firstLine, s.BlockLine.CurrentLineBlocksCount);
        Assert.False(PlayerPrefs.HasKey(Session));
        s.BlockLine.CreateBlockLine();
        Run(0.1f);
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
    }

    static List<Block> Line(GameScene s) => s.BlockLine.CurrentAliveBlocks;

    /// <summary>
    /// Formatted with the invariant culture, HP to at most three decimals and the colour in its
    /// RGBA text, so two lines match only if type, HP, maximum HP, colour to three decimals and the
    /// lock flag all agree.
    /// </summary>
    static string Describe(List<Block> line) => string.Join(" | ", line.Select(b => FormattableString.Invariant($"{b.IDType} {b.CurrentHP:0.###}/{b.MaxHP:0.###} {b.Color} {b.NoDamage}")));

    static void RunUntil(Func<bool> done)
    {
        // Gives up after 600 engine steps; the assert then fails the test if the condition never
        // became true.
        for (int i = 0; i < 600 && !done(); i++) EngineHost.Step();
        Assert.True(done());
    }

    /// <summary>A pool entry for a grey block prefab of the given type. Its default rate is far above the normal
    /// block's 1, so it takes the line's slots first, up to its cap.</summary>
    static BlockLineManager.BlockCreationMeta Entry(int id, int cap, bool colorize = false,
        BlockLineManager.ColorizeMethod method = BlockLineManager.ColorizeMethod.AUTO, float rate = 1e6f)
    {
        var go = new GameObject("Block" + id);
        EngineHost.MarkPrefab(go);
        // Grey is the colour a block from this entry keeps when it isn't colourised, as the colour
        // test checks.
        go.AddComponent<MeshRenderer>().material.color = Color.gray;
        Block block = go.AddComponent<Block>();
        block.IDType = id;
        block.InitialHP = 10f;
        return new BlockLineManager.BlockCreationMeta
        {
            BlockPrefab = go, MaxBlocksPerLine = cap, Colorize = colorize, ColorizeMethod = method, ColorToApply = Magenta, CreationRate = rate,
        };
    }
}
