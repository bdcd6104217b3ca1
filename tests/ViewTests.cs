/*
 * Checks the camera switch and its tap hint, the field-of-view stepper, the iPhone X layout
 * offsets and the haptics and audio settings. Tests either run a full scene or build one component
 * with Make, activate it and Run it. EngineHost fields fake the platform and screen, and
 * PlayerPrefs carries saved settings across starts.
 */
using GunBreaker.Managers;
using Unify;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Camera and view, settings.</summary>
public class ViewTests : EngineTest
{
    [Fact]
    public void SwitchCameraFlipsRigsAndButtonAndEndsTheTapHint()
    {
        CameraManager c = Scene().Cameras;
        // The tap hint appears between 2.9 and 3.1 seconds after start, not before.
        Run(2.9f);
        Assert.False(c.CameraTapHandGO.activeSelf);
        Run(0.2f);
        Assert.True(c.CameraTapHandGO.activeSelf);

        // Switching swaps the active rig, shows the matching button sprite, hides the hint and
        // saves CameraTapHand as 1.
        c.SwitchCamera();
        Assert.False(c.ThirdPersonCamera.gameObject.activeSelf);
        Assert.True(c.CircleCamera.gameObject.activeSelf);
        Assert.Same(c.CircleCameraButtonSprite, c.CameraButtonImage.sprite);
        Assert.False(c.CameraTapHandGO.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("CameraTapHand"));

        // The white-cube hint follows the cube through the active rig's camera.
        Transform cube = new GameObject("WhiteCube").transform;
        cube.position = new Vector3(2, 10, 0);
        c.ManageTapHand(cube);
        Assert.True(c.TapHandWhiteCube.gameObject.activeSelf);
        // After one switch, the active rig is the circle rig, so the expected point comes from the
        // camera under it.
        Assert.Equal(c.CircleCamera.GetComponentInChildren<Camera>().WorldToScreenPoint(cube.position), c.TapHandWhiteCube.position);

        c.SwitchCamera();
        Assert.True(c.ThirdPersonCamera.gameObject.activeSelf);
        Assert.False(c.CircleCamera.gameObject.activeSelf);
        Assert.Same(c.TPCameraButtonSprite, c.CameraButtonImage.sprite);
        Assert.Equal(CameraMode.RightSide, CameraManager.CameraMode);
    }

    [Fact]
    public void TapHintDoesNotReturnAfterAnEarlySwitchNorOnLaterStarts()
    {
        GameScene s = Scene();
        Run(1f);
        // A switch at 1 second, before the hint's 3-second appearance, keeps it from ever showing.
        s.Cameras.SwitchCamera();
        Run(3f);
        Assert.False(s.Cameras.CameraTapHandGO.activeSelf);

        EngineHost.Reset();
        // CameraMode is static, so it is set by hand after the reset, and the saved CameraTapHand
        // of 1 keeps the hint hidden through a second start.
        CameraManager.CameraMode = CameraMode.RightSide;
        PlayerPrefs.SetInt("CameraTapHand", 1);
        s = Scene();
        Run(4f);
        Assert.False(s.Cameras.CameraTapHandGO.activeSelf);
    }

    [Fact]
    public void FovStepsStopAtTheLimitsAndDisableTheirButton()
    {
        FOVControl f = Make<FOVControl>();
        Camera cam = f.gameObject.AddComponent<Camera>();
        // Steps of 8 overshoot both limits, so reaching 70 after two increases and 50 after three
        // decreases shows clamping, with the button on the reached side turned off.
        f.MinFOV = 50; f.MaxFOV = 70; f.FOVStep = 8;
        f.IncreaseButton = Make<Button>();
        f.DecreaseButton = Make<Button>();
        f.gameObject.SetActive(true);
        Run(0.1f);

        f.IncreaseFOV();
        f.IncreaseFOV();
        Assert.Equal(70f, cam.fieldOfView);
        Assert.False(f.IncreaseButton.interactable);
        f.DecreaseFOV();
        f.DecreaseFOV();
        f.DecreaseFOV();
        Assert.Equal(50f, cam.fieldOfView);
        Assert.True(f.IncreaseButton.interactable);
        Assert.False(f.DecreaseButton.interactable);
        f.ResetFOV();
        Assert.Equal(60f, cam.fieldOfView);
        Assert.True(f.DecreaseButton.interactable);
    }

    /// <summary>
    /// Both tall screens, one in the editor and one on a device, move the top UI from 50 to -100
    /// and the bottom UI from 20 to 120, while the 1080x1920 screen leaves both in place.
    /// </summary>
    [Theory]
    [InlineData(1125, 2436, true, -100f, 120f)]
    [InlineData(1242, 2688, false, -100f, 120f)] // on an iPhone
    [InlineData(1080, 1920, false, 50f, 20f)]
    public void IphoneXScreenMovesTheTopAndBottomUI(int width, int height, bool editor, float top, float bottom)
    {
        EngineHost.IsEditor = editor;
        EngineHost.Platform = RuntimePlatform.IPhonePlayer;
        EngineHost.ScreenWidth = width;
        EngineHost.ScreenHeight = height;
        IphoneXHandler h = Make<IphoneXHandler>();
        h.LevelUINGuns = new GameObject("LevelUI").AddComponent<RectTransform>();
        h.LevelUINGuns.localPosition = new Vector3(0, 50, 0);
        h.BottomUI = new GameObject("BottomUI").AddComponent<RectTransform>();
        h.BottomUI.localPosition = new Vector3(0, 20, 0);
        h.gameObject.SetActive(true);
        Run(0.1f);
        EngineHost.ScreenWidth = 1080;
        EngineHost.ScreenHeight = 1920;
        Assert.Equal(top, h.LevelUINGuns.localPosition.y, 3);
        Assert.Equal(bottom, h.BottomUI.localPosition.y, 3);
    }

    [Fact]
    public void HapticsAndAudioTogglesAreSavedAndApplied()
    {
        AudioListener.volume = 1f;
        // Audio saved as off mutes the listener at start, and the haptics key reads 1 rather than
        // the default -1, which shows it was saved as enabled.
        PlayerPrefs.SetInt("AUDIO_OUTPUT_ENABLED", 0);
        Scene(x => x.Ads.TitleScreenOff = true);
        Run(1f);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("HAPTICS_ENABLED", -1));
        int felt = iOSHapticFeedback.Instance.Triggered.Count;
        Assert.True(felt > 0);

        // After the managers from the Toolbox are changed, no new haptic fires in the next second
        // and both new values are saved and applied.
        Toolbox.Instance.ResolveComponent<DeviceManager>().EnableHaptics = false;
        Toolbox.Instance.ResolveComponent<SoundManager>().EnableAudioOutput = true;
        Run(1f);
        Assert.Equal(felt, iOSHapticFeedback.Instance.Triggered.Count);
        Assert.Equal(0, PlayerPrefs.GetInt("HAPTICS_ENABLED"));
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("AUDIO_OUTPUT_ENABLED"));
    }
}
