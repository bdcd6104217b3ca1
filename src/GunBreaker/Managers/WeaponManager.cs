/*
 * Tracks unlocked gun IDs, saved as JSON in PlayerPrefs, and relays gun selection to subscribers.
 * Awake loads the saved list; on a first run it starts empty and unlocks PreUnlockedWeapons, which
 * saves at once. Every unlock call saves, even when nothing new was added. The projectile lists
 * and haptic types are only held here as settings.
 */
using System;
using System.Collections.Generic;
using Unify;
using UnityEngine;
using GunBreaker.Gameplay.Weapons;

namespace GunBreaker.Managers {
	public class WeaponManager : Unify.Singleton<WeaponManager> {

		[Serializable]
		public class WeaponData {
			public List<int> UnlockedWeaponsIDs = new List<int>();
		}

		[Header ("Default Settings")]
		public List<int> PreUnlockedWeapons = new List<int> () { 0 };
		public List<GBExplodingProjectile> TurretProjectilesWhitelist;
		public List<int> TurrentProjectilesBlacklist;
		public iOSHapticFeedback.iOSFeedbackType OnFireHaptic = iOSHapticFeedback.iOSFeedbackType.ImpactLight;
		public iOSHapticFeedback.iOSFeedbackType OnTargetExplodesHaptic = iOSHapticFeedback.iOSFeedbackType.ImpactMedium;

		WeaponEvent _onGunSelected;
		WeaponData _localWeaponData = null;
		const string _localWeaponDataKey = "weapons_data";

		/// <summary>
		/// Removing before adding keeps each handler subscribed at most once.
		/// </summary>
		public event WeaponEvent OnGunSelected {
			add {
				_onGunSelected -= value;
				_onGunSelected += value;
			}
			remove {
				_onGunSelected -= value;
			}
		}

		void Awake ()
		{
			string data = PlayerPrefs.GetString (_localWeaponDataKey, string.Empty);
			if (string.IsNullOrEmpty (data)) {
				_localWeaponData = new WeaponData ();
				UnlockGuns (PreUnlockedWeapons);
			} else {
				_localWeaponData = JsonUtility.FromJson<WeaponData> (data);
			}
		}

		#region Use this for initialization

		void Start () {
		}
		#endregion

		#region Update is called once per frame

		void Update () {
		}
		#endregion


		public void SelectGun (Gun target) {
			if (_onGunSelected != null) {
				_onGunSelected (this, target);
			}
		}

		public void UnlockGun (int id)
		{
			// A duplicate ID is not added twice, but the data is still saved.
			if (!_localWeaponData.UnlockedWeaponsIDs.Contains (id))
				_localWeaponData.UnlockedWeaponsIDs.Add (id);
			SaveData ();
		}

		public void UnlockGuns (List<int> ids)
		{
			// Null is treated as an empty list, so the call only saves.
			ids = ids ?? new List<int> ();
			foreach (int id in ids) {
				if (!_localWeaponData.UnlockedWeaponsIDs.Contains (id))
					_localWeaponData.UnlockedWeaponsIDs.Add (id);
			}
			SaveData ();
		}

		public bool IsGunUnlocked (int id)
		{
			// Returns false until Awake has created or loaded the data.
			if (_localWeaponData != null)
				return _localWeaponData.UnlockedWeaponsIDs.Contains (id);
			return false;
		}

		void SaveData ()
		{
			if (_localWeaponData != null)
				PlayerPrefs.SetString (_localWeaponDataKey, JsonUtility.ToJson (_localWeaponData));
		}
	}
}
