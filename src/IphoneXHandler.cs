using UnityEngine;
using DG.Tweening;

public class IphoneXHandler : MonoBehaviour
{
    public RectTransform LevelUINGuns;
    public RectTransform BottomUI;

    bool DeviceIsIPhoneX;

	void Start ()
    {
        DeviceIsIPhoneX = false;

        // The check runs in the editor and on iPhones and compares exact screen sizes. Everywhere
        // else the flag stays false.
        if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            DeviceIsIPhoneX =
                Screen.width == 1125 && Screen.height == 2436 ||
                Screen.width == 828 && Screen.height == 1792 ||
                Screen.width == 1242 && Screen.height == 2688;
        }

        if (DeviceIsIPhoneX)
        {
            // Zero-duration tweens apply at once: the level and gun UI is set to local y -100, and
            // the bottom UI rises by 100.
            LevelUINGuns.transform.DOLocalMoveY(-100, 0);
            BottomUI.transform.DOBlendableLocalMoveBy(Vector3.up * 100, 0);
        }
	}
}
