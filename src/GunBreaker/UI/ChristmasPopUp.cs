namespace GunBreaker.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Pop-up that grants RewardKey only after a rewarded video has finished.
    /// </summary>
    public class ChristmasPopUp : MonoBehaviour
    {
        public GunBreaker.Managers.RewardsManager.RewardKeys RewardKey;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void GetReward()
        {
            StartCoroutine(ShowRewardedAdThenGetReward());
        }

        IEnumerator ShowRewardedAdThenGetReward()
        {
            MNP.ShowPreloader("", "");
            // The preloader stays up while this waits for a rewarded video, for at most
            // AdManager.RewardedVideoWaitTime; with none by then it hides and nothing is shown.
            yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
            MNP.HidePreloader();
            if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
            Singleton<AdManager>.I.ShowRewardedVideo();
            StartCoroutine(WaitForRewardedVideoIsFinished(3));
        }

        private System.Collections.IEnumerator WaitForRewardedVideoIsFinished(int multiplier)
        {
            // The reward is granted only once the video reports finished. The multiplier argument
            // is not read.
            yield return new WaitUntil(() => Singleton<AdManager>.I.WasRewardedVideoFinished());
            Debug.Log("LevelUp: Rewarded Video Finished");
            RewardGun();
        }

        private void RewardGun()
        {
            // Grants the reward (RewardsManager logs its key through the Facebook integration),
            // then hides. The grant happens before Close deactivates this object.
            Unify.Singleton<Managers.RewardsManager>.Instance.GiveReward(this.RewardKey);
            Close();
        }
    }
}
