using System.Collections.Generic;
using GunBreaker.Managers;
using UnityEngine;

/// <summary>
/// A gun the player can equip: its model, its icon and the level that unlocks it. Only the
/// equipped (or previewed) gun's model is shown.
/// </summary>
public class Gun : MonoBehaviour
{
    /// <summary>
    /// The equipped gun, set on Start by the gun whose ID was saved.
    /// </summary>
    public static Gun SelectedGun { get; private set; }

    public int ID;
    public int UnlockLevel;
    public Sprite GunSprite;
    public GameObject GunObject;

    /// <summary>
    /// Every gun that has come to life or been previewed, so showing one model can hide the
    /// others.
    /// </summary>
    static List<Gun> _guns = new List<Gun>();
    const string _selectedGunKey = "SelectedGun";

    void Awake()
    {
        if (!_guns.Contains(this))
            _guns.Add(this);
    }

    void OnDestroy()
    {
        _guns.Remove(this);
    }

    void Start()
    {
        // A first run has no saved key, so the gun with ID 0 is equipped.
        if (PlayerPrefs.GetInt(_selectedGunKey, 0) == ID)
        {
            Select();
        }
    }

    /// <summary>
    /// Shows this gun's model and hides the other guns' models, without equipping it.
    /// </summary>
    public void SelectTemporarily()
    {
        // A gun still inactive in the scene (a reward gun) has had no Awake, so it joins here.
        if (!_guns.Contains(this))
            _guns.Add(this);

        foreach (Gun gun in _guns)
        {
            if (gun)
                gun.GunObject.SetActive(gun == this);
        }
    }

    /// <summary>
    /// Shows and equips this gun, saves its ID and raises WeaponManager.OnGunSelected.
    /// </summary>
    public void Select()
    {
        SelectTemporarily();

        SelectedGun = this;
        PlayerPrefs.SetInt(_selectedGunKey, ID);

        WeaponManager.Instance.SelectGun(this);
    }
}
