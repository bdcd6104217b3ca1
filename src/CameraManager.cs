/*
 * Switches between two camera rigs, a third-person one and a circling one, and keeps a first-run
 * tap-hand hint on the camera button until the player uses it. The active camera is tracked in the
 * static CameraMode and read again in ManageTapHand to project a world object onto the screen.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CameraManager : Singleton<CameraManager>
{
    public Transform ThirdPersonCamera;
    public Transform CircleCamera;
    public Image CameraButtonImage;
    public Sprite TPCameraButtonSprite, CircleCameraButtonSprite;

    public RectTransform TapHandWhiteCube;
    public GameObject CameraTapHandGO;
    public float TapHandDelay;

    /// <summary>
    /// True from when Start schedules the hint until the first SwitchCamera call clears it.
    /// </summary>
    bool tapHandActive;

    [HideInInspector]
    public Vector3 WhiteCubeScreenPos;

    /// <summary>
    /// Shared across instances: 0 means the third-person camera is active, 1 means the circle
    /// camera is.
    /// </summary>
    public static int CameraMode = 0;

    // Start is called before the first frame update
    void Start()
    {
        TapHandWhiteCube.gameObject.SetActive(false);

        // The key stays 0 until SwitchCamera stores 1, so the hint appears only until the first
        // switch.
        if (PlayerPrefs.GetInt("CameraTapHand", 0) == 0)
        {
            tapHandActive = true;
            DOVirtual.DelayedCall(TapHandDelay, ShowTapHand);
        }
    }

    void ShowTapHand()
    {
        // Rechecked because the player may switch cameras before TapHandDelay elapses, which would
        // have cleared the flag.
        if (tapHandActive)
            CameraTapHandGO.SetActive(true);
    }

    public void SwitchToCircleCamera()
    {
        ThirdPersonCamera.gameObject.SetActive(false);
        CircleCamera.gameObject.SetActive(true);
        CameraMode = 1;
    }

    public void SwitchToThirdPersonCamera()
    {
        ThirdPersonCamera.gameObject.SetActive(true);
        CircleCamera.gameObject.SetActive(false);
        CameraMode = 0;
    }

    /// <summary>
    /// Change Camera
    /// </summary>
    public void SwitchCamera()
    {
        // Each object's active state is flipped on its own, which relies on exactly one camera
        // being active beforehand.
        ThirdPersonCamera.gameObject.SetActive(!ThirdPersonCamera.gameObject.activeSelf);
        CircleCamera.gameObject.SetActive(!CircleCamera.gameObject.activeSelf);

        // Flips the mode: 0 becomes 1 and 1 becomes 0.
        CameraMode = CameraMode == 0 ? CameraMode = 1 : CameraMode = 0;

        CameraButtonImage.sprite = CameraMode == 0 ? TPCameraButtonSprite : CircleCameraButtonSprite;

        if (tapHandActive)
        {
            CameraTapHandGO.SetActive(false);
            PlayerPrefs.SetInt("CameraTapHand", 1);
            tapHandActive = false;
        }
    }

    /// <summary>
    /// Like gizmos UI
    /// </summary>
    public void ManageTapHand(Transform whiteCube)
    {
        if (!TapHandWhiteCube.gameObject.activeSelf)
            TapHandWhiteCube.gameObject.SetActive(true);

        //Change Depending on camera
        if (ThirdPersonCamera.gameObject.activeSelf)
            TapHandWhiteCube.transform.position = ThirdPersonCamera.GetComponent<Camera>().WorldToScreenPoint(whiteCube.position);
        else
            TapHandWhiteCube.transform.position = CircleCamera.GetComponentInChildren<Camera>().WorldToScreenPoint(whiteCube.position);
    }

    public void TurnOffTapHand()
    {
        TapHandWhiteCube.gameObject.SetActive(false);
    }
}
