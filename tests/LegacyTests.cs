/*
 * Exercises small gameplay components one at a time. Each test builds only the objects a component
 * reads, activates it, advances simulated time with Run or Step, and then checks positions, saved
 * PlayerPrefs, destruction and sounds. Private serialized fields are filled by reflection, and
 * prefabs are registered with the host before the component that clones them is activated, so the
 * order of setup matters. The cube-row tests run inside the example's scene so that the power-up
 * manager and session saving are present; the other tests use bare objects.
 */
#pragma warning disable CS0618 // the legacy cube row is marked obsolete
using System.Collections.Generic;
using System.Reflection;
using GunBreaker.Gameplay.FX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The legacy cube row, floating text and the walker, small components.</summary>
public class LegacyTests : EngineTest
{
    /// <summary>Sets a serialized private field, as the scene's saved values do.</summary>
    static void Set(object target, string field, object value)
    {
        // GetField returns null when no non-public instance field has that name, so a misspelt
        // name throws a NullReferenceException here instead of quietly leaving the default value.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    /// <summary>A new object with the component, set up, then activated.</summary>
    static T On<T>(System.Action<T> setUp = null) where T : Component
    {
        // Make returns the component on an inactive object, so setUp runs before activation and
        // Awake or OnEnable already see the values it assigns.
        T c = Make<T>();
        setUp?.Invoke(c);
        c.gameObject.SetActive(true);
        return c;
    }

    static GameObject Prefab(string name, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        EngineHost.MarkPrefab(go);
        return go;
    }

    /// <summary>A cube spawner in the example's scene, its cubes 1.5 apart, moving in 0.5 s after a 0.5 s delay.</summary>
    static CubeSpawner Row(GameScene s)
    {
        var white = Prefab("WhiteCube").AddComponent<WhiteCube>();
        white.StartHP = 50;
        var cube = Prefab("Cube", typeof(MeshRenderer)).AddComponent<Cube>();
        cube.ParticlesPrefab = Prefab("CubeParticles", typeof(ParticleSystem));
        cube.WhiteCubePrefab = white.gameObject;
        cube.MovementSpeed = 2f;
        cube.MovementDelay = 0.5f;
        cube.MovementEase = AnimationCurve.EaseInOut(0, 0, 1, 1);
        cube.HP = 100;
        cube.WhitePercentRemaining = 0.5f;
        cube.GetComponent<MeshRenderer>().material.color = Color.green;
        // The spawner is parented under the scene root so it is loaded together with the rest of
        // the scene.
        var row = new GameObject("CubeSpawner").AddComponent<CubeSpawner>();
        row.transform.SetParent(s.Root.transform);
        row.CubePrefab = cube.gameObject;
        row.CubesDistance = 1.5f;
        return row;
    }

    [Fact]
    public void CubeRowTakesDamageAtItsFrontAndMovesUpWhenTheFrontFalls()
    {
        CubeSpawner row = null;
        // Row runs inside configure, before Load, and hands the spawner out through the captured
        // variable.
        Scene(x => row = Row(x));
        row.Spawn();
        Run(0.1f);
        Assert.Equal(10, row.CurrentCubes.Count);
        // Ten cubes spaced 1.5 apart put the last one at 9 × 1.5 = 13.5.
        Assert.Equal(13.5f, row.CurrentCubes[9].transform.localPosition.x, 3);

        Cube front = row.CurrentCubes[0], second = row.CurrentCubes[1];
        front.Damage(60); // 40 of 100 left: a fifth of the way from its green to white
        Assert.Equal(0.2f, front.GetComponent<MeshRenderer>().material.color.r, 3);
        // Only the front cube takes damage: the second one returns 0 even for a huge hit and
        // survives it.
        Assert.Equal(0.0, second.Damage(1e6));
        Assert.True(second != null);
        front.Damage(1e6);
        // Unity's == treats a destroyed object as null even though the C# reference is still held,
        // so this checks destruction.
        Assert.True(front == null);
        // The second cube is still immune right after the front one falls; it becomes damageable
        // only once it has moved up.
        Assert.Equal(0.0, second.Damage(1e6));

        // 1.1 s covers the 0.5 s MovementDelay plus a 0.5 s move. After that the last cube sits at
        // 8 × 1.5 = 12, one slot forward.
        Run(1.1f);
        Assert.Equal(0f, second.transform.localPosition.x, 3);
        Assert.Equal(12f, row.CurrentCubes[9].transform.localPosition.x, 3);
        // The list now begins with the new front cube, so index 2 is third in line and still takes
        // no damage.
        Assert.Equal(0.0, row.CurrentCubes[2].Damage(1e6));
        second.Damage(1e6);
        Assert.True(second == null);
        Assert.True(row.CurrentCubes[2] != null);
    }

    [Fact]
    public void CubeRowIsSavedAndRebuiltAndItsLastCubeResistsFuryThenLeavesTheWhiteCube()
    {
        CubeSpawner row = null;
        GameScene s = Scene(x => row = Row(x));
        // These keys are set before Spawn, so the row is rebuilt from the saved session as one
        // cube with 10 HP instead of a full row.
        PlayerPrefs.SetInt("LastSessionCubes", 1);
        PlayerPrefs.SetFloat("LastSessionCubeHP", 10f);
        row.Spawn();
        Run(0.1f);
        Cube last = Assert.Single(row.CurrentCubes);
        s.PowerUps.FuryPowerUpOn(10f);
        // While fury is on, a 4-point hit returns 2 and leaves 8 HP, which is the value saved on
        // quit below.
        Assert.Equal(2.0, last.Damage(4));
        EngineHost.Quit();
        Assert.Equal(1, PlayerPrefs.GetInt("LastSessionCubes"));
        Assert.Equal(8f, PlayerPrefs.GetFloat("LastSessionCubeHP"));

        Scene(x => row = Row(x));
        row.Spawn();
        Run(0.1f);
        last = Assert.Single(row.CurrentCubes);
        Assert.Equal(8.0, last.HP);
        // Killing the last cube leaves a white cube. Its StartHP is then changed so the saved 20
        // can be told apart from the prefab's 50.
        last.Damage(1e6);
        Assert.True(WhiteCube.CurrentWhiteCube != null);
        WhiteCube.CurrentWhiteCube.StartHP = 20;
        EngineHost.Quit();
        Assert.Equal(20f, PlayerPrefs.GetFloat("LastSessionWhiteCube"));

        // Because a white cube was saved, the third start spawns no cubes and restores the white
        // cube at 20.
        Scene(x => row = Row(x));
        row.Spawn();
        Run(0.1f);
        Assert.Empty(row.CurrentCubes);
        Assert.Equal(20.0, WhiteCube.CurrentWhiteCube.StartHP);
    }

    [Fact]
    public void TitleTapWithAWhiteCubeResumesFiringInsteadOfStartingALine()
    {
        // A white cube placed in the scene before it loads sends the title tap down the
        // resume-firing path.
        GameScene s = Scene(x => new GameObject("WhiteCube").AddComponent<WhiteCube>().transform.SetParent(x.Root.transform));
        Run(2.1f);
        s.BlockLine.CreateBlockLine();
        Run(0.1f);
        s.Actions.StopContinuosFiring();
        Run(0.5f);
        // Firing is stopped before this count is taken, so any later haptic trigger comes from
        // firing that the tap resumed.
        int shots = iOSHapticFeedback.Instance.Triggered.Count;

        s.Ads.TitleScreenTapped();
        Run(0.5f);
        Assert.False(s.Ads.PreloadingScreen.gameObject.activeSelf);
        Assert.Equal(4, s.BlockLine.CurrentLineBlocksCount);
        Assert.True(iOSHapticFeedback.Instance.Triggered.Count > shots);
    }

    [Fact]
    public void TriggerZoneShowsAHealNumberOverThePlayerEachTick()
    {
        var cam = new GameObject("Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        // The prefab carries a Text with an Outline and an Image as children;
        // GetComponentInChildren below finds the Text.
        var prefab = Prefab("Text", typeof(RectTransform)).AddComponent<FloatingTextComponent>();
        new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(Outline)).transform.SetParent(prefab.transform);
        new GameObject("Icon", typeof(RectTransform), typeof(Image)).transform.SetParent(prefab.transform);
        var style = ScriptableObject.CreateInstance<ScriptableText>();
        style._colorGradient = new Gradient();
        var types = ScriptableObject.CreateInstance<ScriptableTextTypeList>();
        types.scriptableText.Add(style);
        var texts = On<FloatingText>(t => { t.TextPrefab = prefab; t.TextTypes = types; });

        var player = new GameObject("Player", typeof(Collider));
        player.layer = 9;
        player.transform.position = new Vector3(1, 2, 0);
        var zone = On<OnTrigger>(z => { Set(z, "value", 5); Set(z, "heal", true); });
        // Each frame steps the engine and then delivers one trigger-stay message, as physics would
        // with the player standing in the zone.
        void Stay(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Step();
                zone.gameObject.SendMessage("OnTriggerStay", player.GetComponent<Collider>());
            }
        }

        Stay(10);
        // Ten ticks show nothing and the number appears within the next ten, so the zone acts on a
        // count of ticks, not on every contact.
        Assert.Null(texts.GetComponentInChildren<Text>());
        Stay(10);
        Text shown = texts.GetComponentInChildren<Text>();
        // The text is a plus sign and one digit from 0 to 4, so the shown amount is not simply the
        // zone's value of 5.
        Assert.Matches("^\\+[0-4]$", shown.text);
        // The text's parent is placed at the player's screen point as seen by the tagged camera at
        // z = -10.
        Assert.Equal(cam.WorldToScreenPoint(player.transform.position), shown.transform.parent.position);
        Run(1.1f);
        Assert.Null(texts.GetComponentInChildren<Text>());
    }

    [Fact]
    public void WalkerMovesAndTurnsFromInputAndSoundsWhenItHitsAWall()
    {
        var audio = On<AudioManager>(a =>
        {
            // Four clips are added so that index 3, the clip played on the wall hit, exists.
            for (int i = 0; i < 4; i++) a.Clips.Add(new AudioClip());
            a.Source = new GameObject("Source").AddComponent<AudioSource>();
        });
        var walker = On<PlayerMovement>(w => w.gameObject.AddComponent<Rigidbody>());

        // One fixed step per 0.02 s frame; input read in a frame's Update moves the next one, 5 units/s.
        // The mouse turns in a short frame with no fixed step of its own, and counts once.
        EngineHost.SetAxis("Vertical", 1);
        // Eleven frames yield ten fixed steps that use input already read: 10 × 0.02 s × 5 = 1
        // unit along z.
        for (int i = 0; i < 11; i++) EngineHost.Step(0.02f);
        EngineHost.SetAxis("Mouse X", 18);
        // This short frame reads the mouse axis of 18, which turns the walker to 90°.
        EngineHost.Step(0.01f);
        EngineHost.SetAxis("Mouse X", 0);
        EngineHost.Step(0.02f);
        // The two following fixed steps move along the turned heading: 2 × 0.02 × 5 = 0.2 along x,
        // while z stays at 1.
        EngineHost.Step(0.02f);
        Assert.Equal(90f, walker.transform.eulerAngles.y, 2);
        Assert.Equal(0.2f, walker.transform.position.x, 3);
        Assert.Equal(1f, walker.transform.position.z, 3);

        // Colliding with an object on the default layer plays nothing; only the layer-8 wall below
        // starts the sound.
        walker.gameObject.SendMessage("OnCollisionEnter", new Collision(new GameObject("Floor")));
        Assert.False(audio.Source.isPlaying);
        var wall = new GameObject("Wall");
        wall.layer = 8;
        walker.gameObject.SendMessage("OnCollisionEnter", new Collision(wall));
        Assert.True(audio.Source.isPlaying);
        Assert.Same(audio.Clips[3], audio.Source.clip);
        Assert.Equal(walker.transform.position, audio.Source.transform.position);
    }

    [Fact]
    public void CrocodilePatrolsUpThenDownPausingAtEachEnd()
    {
        // A fixed seed makes Unity's random sequence repeat on every run, so the step indices
        // below hold.
        Random.InitState(3);
        var croc = On<Crocodile2>(c =>
        {
            c.transform.position = new Vector3(4, 0, 1);
            c.crocodileGraphic = new GameObject("Graphic").transform;
            c.reachArea = 0.5f;
        });
        var ys = new List<float>();
        for (int i = 0; i < 600; i++)
        {
            EngineHost.Step();
            ys.Add(croc.crocodileGraphic.position.y);
        }
        int top = ys.FindIndex(y => y >= 4.5f), bottom = ys.FindIndex(y => y <= -4.5f);
        Assert.InRange(top, 0, 115);
        // The same height 115 steps after first reaching the top shows the crocodile paused there.
        Assert.Equal(ys[top], ys[top + 115]);
        Assert.InRange(bottom, top + 120, top + 240);
        Assert.All(ys, y => Assert.InRange(y, -5f, 5f));
        // x and z keep the object's 4 and 1; only the graphic's y changes.
        Assert.Equal(new Vector3(4, ys[599], 1), croc.crocodileGraphic.position);
    }

    [Fact]
    public void SmallComponentsLoadSpinAndDestroyOnTime()
    {
        On<LoadScene>(l => l.Scene = "Game");
        // Activating the component is enough to request the scene.
        Assert.Equal("Game", EngineHost.RequestedScene);
        var spin = On<RotateStuff>(r => r.rotationVector = new Vector3(0, 0, 10));
        var timed = On<destroyMe>(d => d.deathtimer = 1f);
        var label = On<AnimatedText>();

        for (int i = 0; i < 3; i++) EngineHost.Step();
        Assert.Equal(40f, spin.transform.eulerAngles.z, 2);
        label.DoOnAnimationEnd();
        EngineHost.Step();
        // Destroy is deferred to the end of a frame, so the label reads as null only after the
        // next step.
        Assert.True(label == null);
        Run(0.9f);
        // With deathtimer 1, the object is still alive at 0.9 s and gone by 1.0 s.
        Assert.True(timed != null);
        Run(0.1f);
        Assert.True(timed == null);
    }

    [Fact]
    public void ButtonPressesDownOnLeftPressOrSubmitOnlyWhileUsable()
    {
        int presses = 0;
        var button = On<ButtonPointerDown>(b => b.onPressDown.AddListener(() => presses++));
        button.OnPointerDown(new PointerEventData { button = PointerEventData.InputButton.Left });
        Assert.Equal(1, presses);
        button.OnPointerDown(new PointerEventData { button = PointerEventData.InputButton.Right });
        // Right and middle presses are ignored; only a left press counts.
        button.OnPointerDown(new PointerEventData { button = PointerEventData.InputButton.Middle });
        Assert.Equal(1, presses);

        button.interactable = false;
        // A default PointerEventData has button Left, so only the interactable flag blocks this
        // press.
        button.OnPointerDown(new PointerEventData());
        button.OnSubmit(new BaseEventData());
        Assert.Equal(1, presses);
        button.interactable = true;
        button.OnSubmit(new BaseEventData());
        Assert.Equal(2, presses);
        button.gameObject.SetActive(false);
        // An inactive button ignores presses even though it is interactable.
        button.OnPointerDown(new PointerEventData());
        Assert.Equal(2, presses);
    }
}
