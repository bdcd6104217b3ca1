/*
 * Mutes or unmutes all audio through AudioListener.volume and saves the choice in PlayerPrefs as 1
 * or 0, defaulting to enabled.
 */
using UnityEngine;

namespace GunBreaker.Managers
{
    public class SoundManager : MonoBehaviour
    {
        const string PLAYER_PREFS_AUDIO_OUTPUT = "AUDIO_OUTPUT_ENABLED";

        bool _enableAudioOutput;

        public bool EnableAudioOutput {
            get {
                // The getter rereads PlayerPrefs on every access, so the cached field is never the
                // source of truth.
                _enableAudioOutput = PlayerPrefs.GetInt (PLAYER_PREFS_AUDIO_OUTPUT, 1) > 0 ? true : false; 
                return _enableAudioOutput;
            }

            set { 
                _enableAudioOutput = value;
                AudioListener.volume = value ? 1 : 0;
                PlayerPrefs.SetInt (PLAYER_PREFS_AUDIO_OUTPUT, value ? 1 : 0); 
            }
        }

        void Start ()
        {
            // Writes the saved value back through the setter so the listener volume matches it at
            // startup.
            EnableAudioOutput = EnableAudioOutput;
        }
    }
}
