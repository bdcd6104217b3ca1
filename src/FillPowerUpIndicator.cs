/*
 * Sets the fill amount of the Image on this object, fetching the Image first if SetFill runs
 * before Start has cached it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FillPowerUpIndicator : MonoBehaviour
{
    Image image;

    void Start()
    {
        image = GetComponent<Image>();
    }

    public void SetFill(float fill)
    {
        if (image == null)
            Start();

        image.fillAmount = fill;
    }
}
