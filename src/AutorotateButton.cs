using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows whether gun autorotation is on.
/// </summary>
public class AutorotateButton : MonoBehaviour
{
    public Image ButtonImage;
    public Sprite OnSprite, OffSprite;

    public void Toggle(bool on)
    {
        ButtonImage.sprite = on ? OnSprite : OffSprite;
    }
}
