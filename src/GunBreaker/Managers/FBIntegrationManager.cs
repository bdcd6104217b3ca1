/*
 * Logs reward events to the Facebook SDK and activates the app with it at startup and on each
 * resume. When the SDK is not yet initialized it calls Init first, and activation waits for Init's
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace GunBreaker.Managers
{
    public class FBIntegrationManager : Singleton<FBIntegrationManager>
    {
        public FBIntegrationManager() { }

        /// <summary>
        /// Sends one "Reward Acquired" event with no value to sum, carrying the reward name under
        /// the key Reward.
        /// </summary>
        public void LogRewardAcquiredEvent(string rewardName)
        {
            var parameters = new Dictionary<string, object>();
            parameters["Reward"] = rewardName;
            // Log the event
            FB.LogAppEvent(
                "Reward Acquired",
                null,
                parameters
                );
        }

        protected override void Awake()
        {
            base.Awake();
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                //Handle FB.Init
                FB.Init(() => {
                    FB.ActivateApp();
                });
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Only a resume (pauseStatus false) triggers activation; pausing does nothing.
            if (!pauseStatus)
            {
                // app resume
                if (FB.IsInitialized)
                {
                    FB.ActivateApp();
                }
                else
                {
                    //Handle FB.Init
                    FB.Init(() => {
                        FB.ActivateApp();
                    });
                }
            }
        }
    }
}
