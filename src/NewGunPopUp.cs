/*
 * Shows a newly reachable gun's sprite at its native size. Equip selects that gun and then
 * continues; Continue hides the pop-up and spawns the next line after LineSpawnDelay.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewGunPopUp : MonoBehaviour
{
    public Image GunImage;
    public float LineSpawnDelay = 2f;
    Gun gun;

    public void Show(Gun gun)
    {
        this.gun = gun;
        GunImage.sprite = gun.GunSprite;
        GunImage.SetNativeSize();
        gameObject.SetActive(true);
    }

    public void Equip()
    {
        gun.Select();
        Continue();
    }

    public void Continue()
    {
        gameObject.SetActive(false);
        Singleton<LevelsManager>.I.SpawnNextLine(false, LineSpawnDelay);
    }
}
