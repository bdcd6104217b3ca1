/*
 * Grants configured reward bundles of coins and guns at most once per key and keeps a saved record
 * of which keys were given. GiveReward picks the first bundle with the key and pays it only if the
 * key is not yet recorded. It then notifies subscribers, records the key and logs the event. Awake
 * loads the record from PlayerPrefs JSON and OnDestroy writes it back. Start re-activates the guns
 * of bundles already given, so Awake must run before any GiveReward or IsRewardGiven call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unify;
using UnityEngine;

namespace GunBreaker.Managers
{
    public class RewardsManager : Unify.Singleton<RewardsManager>
    {

        public enum RewardKeys
        {
            GunChristmasRewardKey, GunBreakerCollection1, GunBreakerMoney
        }

        public delegate void RewardEvent (RewardsManager sender, RewardBundle target);
        
        [Serializable]
        public class RewardsManagerSession
        {
            public List<string> GivenRewards = new List<string> ();
        }

        [Serializable]
        public class RewardBundle {
            public RewardKeys RewardKey;
            public RewardContent Reward = new RewardContent ();
        }

        [Serializable]
        public class RewardContent
        {
            public int Money;
            public List<Gun> Guns = new List<Gun> ();
        }

        public List<RewardBundle> Rewards = new List<RewardBundle>();
        RewardEvent _onRewardGiven;

        /// <summary>
        /// Removing before adding means a handler subscribed twice is still called only once per
        /// reward.
        /// </summary>
        public event RewardEvent OnRewardGiven {
            add {
                _onRewardGiven -= value;
                _onRewardGiven += value;
            }
            remove {
                _onRewardGiven -= value;
            }
        }

        RewardsManagerSession _currentSession = new RewardsManagerSession ();
        const string _currentSessionDataKey = "rewards_session_key";

        public void GiveReward (int rewardID)
        {
            // The int maps to the enum by declaration order: 0 is GunChristmasRewardKey, 1
            // GunBreakerCollection1, 2 GunBreakerMoney.
            GiveReward ((RewardKeys)rewardID);
        }

        public void GiveReward (RewardKeys key)
        {
            // When several bundles share a key, only the first in list order is ever paid.
            RewardBundle bundle = Rewards
                .Where (meta => meta.RewardKey == key)
                .FirstOrDefault ();
            if (bundle != null && !IsRewardGiven (bundle.RewardKey)) {
                CoinsManager.I.AddCoins (bundle.Reward.Money);
                foreach (Gun gun in bundle.Reward.Guns) {
                    gun.gameObject.SetActive (true);
                    WeaponManager.Instance.UnlockGun (gun.ID);
                    gun.Select ();
                }
                if (_onRewardGiven != null) {
                    _onRewardGiven.Invoke (this, bundle);
                }

            }
            // The key is recorded even when no bundle matched. IsRewardGiven then returns true for
            // it. Keys are stored by enum name, so renaming a member leaves its old records
            // unmatched.
            if (!_currentSession.GivenRewards.Contains (key.ToString ())) {
                _currentSession.GivenRewards.Add (key.ToString ());
            }

            // Logged on every call, including repeat calls that paid nothing.
            FBIntegrationManager.I.LogRewardAcquiredEvent (key.ToString ());
        }

        public bool IsRewardGiven (RewardKeys key)
        {
            return _currentSession.GivenRewards.Contains (key.ToString ());
        }

        void Awake ()
        {
            string json = PlayerPrefs.GetString (_currentSessionDataKey, string.Empty);
            try {
                if (!string.IsNullOrEmpty (json)) {
                    // Malformed saved text makes FromJson throw, and the catch below falls back to
                    // an empty record.
                    _currentSession = JsonUtility.FromJson<RewardsManagerSession> (json);
                }
            } catch (Exception ex) {
                Debug.LogError ("RewardsManager => Unable to retrieve previous session of RewardManager. Cause: " + ex.Message + "\n" + ex.StackTrace);
                _currentSession = new RewardsManagerSession ();
            }
        }

        void Start ()
        {
            // Guns from earlier rewards are only shown here; their unlock state is held by
            // WeaponManager.
            foreach (RewardBundle bundle in Rewards) {
                if (IsRewardGiven (bundle.RewardKey)) {
                    foreach (Gun gun in bundle.Reward.Guns) {
                        gun.gameObject.SetActive (true);
                    }
                }
            }
        }

        void Update ()
        {
        }

        /// <summary>
        /// A suspended app may be killed without OnDestroy, so the record is also saved on pause.
        /// </summary>
        void OnApplicationPause (bool pause)
        {
            if (pause)
                OnDestroy ();
        }

        void OnDestroy ()
        {
            // Saved on destroy and on pause; a session that ends with neither, such as a crash,
            // loses the rewards given in it.
            PlayerPrefs.SetString (_currentSessionDataKey, JsonUtility.ToJson (_currentSession));
        }
    }
}
