namespace GunBreaker.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using GunBreaker.Managers;

    /// <summary>
    /// Hides itself once the reward for RewardKeyToCheck has been given.
    /// </summary>
    public class GiftButton : MonoBehaviour
    {
        public RewardsManager.RewardKeys RewardKeyToCheck;

        // Use this for initialization
        void Start()
        {
            // Hidden at once if the reward was given earlier; the handler subscribed below hides
            // it when it is given later.
            if (Unify.Singleton<RewardsManager>.Instance.IsRewardGiven(RewardKeyToCheck))
                gameObject.SetActive(false);

            Unify.Singleton<RewardsManager>.Instance.OnRewardGiven += RewardsManager_OnRewardGiven;
        }

        private void RewardsManager_OnRewardGiven(RewardsManager sender, RewardsManager.RewardBundle target)
        {
            // Rewards with any other key leave the button alone.
            if (target.RewardKey == RewardKeyToCheck)
                gameObject.SetActive(false);

        }

        /// <summary>
        /// The rewards manager may outlive this button, so the handler is removed with it. The manager
        /// is looked up, not created, since it may be gone already.
        /// </summary>
        void OnDestroy()
        {
            RewardsManager manager = FindObjectOfType<RewardsManager>();
            if (manager)
                manager.OnRewardGiven -= RewardsManager_OnRewardGiven;
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
