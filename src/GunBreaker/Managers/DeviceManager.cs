/*
 * Persists a haptics on/off setting in PlayerPrefs, defaulting to on. The getter rereads storage
 * on each access, so the backing field mirrors the last read or write.
 */
using UnityEngine;

namespace GunBreaker.Managers
{
    public class DeviceManager : MonoBehaviour
    {
        const string PLAYER_PREFS_HAPTICS_ENABLED = "HAPTICS_ENABLED";
        bool _enableHaptics = true;
        public bool EnableHaptics
        {
            get
            {
                _enableHaptics = PlayerPrefs.GetInt(PLAYER_PREFS_HAPTICS_ENABLED, 1) > 0 ? true : false;
                return _enableHaptics;
            }
            set
            {
                _enableHaptics = value;
                PlayerPrefs.SetInt(PLAYER_PREFS_HAPTICS_ENABLED, value ? 1 : 0);
            }
        }

        private void Start()
        {
            // Writes the stored value back so the key exists from the first run.
            EnableHaptics = EnableHaptics;
        }
    }
}
