/*
 * Pop-up that offers a timed money power-up. Show labels the two buttons with their durations,
 * MoneyDuration1 or MoneyDuration2 each plus the MoneyDurationPowerUp upgrade effect, and stops
 * continuous firing. Collect(false) starts the shorter bonus at once. Collect(true) waits for a
 * rewarded video, shows it and starts the longer bonus only after AdManager reports it finished.
 * LaunchBonus hides the pop-up, resumes continuous firing and turns on the money power-up for the
 * given duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinBurstPopUp:MonoBehaviour
{
    public Text DamageText;
    public int EarnedLetterSize;
    public int EarnedSpaceSize;

    public Text CollectText;
    public int CollectLetterSize;
    public int CollectSpaceSize;

    public Text CollectX3Text;
    public int CollectX3LetterSize;
    public int CollectX3SpaceSize;

    public int StartReward;
    public int DecimalPlaces;
    public float RewardIncreasePerLevel;

    public HorizontalLayoutGroup[] LayoutGroups;
    public float LineSpawnDelay = 2f;
    public NewGunPopUp NewGunPopUp;

    public void Show()
    {
        gameObject.SetActive(true);
        // Labels show the summed durations with plain ToString, e.g. a duration of 10 with an
        // upgrade effect of 5 shows 15.
        CollectText.text = (PowerUpManager.I.MoneyDuration1 + Upgrade.GetEffect(UpgradeType.MoneyDurationPowerUp)).ToString();
        CollectX3Text.text = (PowerUpManager.I.MoneyDuration2 + Upgrade.GetEffect(UpgradeType.MoneyDurationPowerUp)).ToString();


        foreach (HorizontalLayoutGroup LayoutGroup in LayoutGroups)
        {
            // Forces the groups to re-measure in this frame so they fit the new label text.
            LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutGroup.transform as RectTransform);
        }

        GunBreaker.Managers.PlayerActionManager.Instance.StopContinuosFiring();
    }

    public void Collect(bool x3)
    {
        if (!x3)
        {
            LaunchBonus(PowerUpManager.I.MoneyDuration1 + Upgrade.GetEffect(UpgradeType.MoneyDurationPowerUp));
        }
        else
        {
            StartCoroutine(ShowRewardedAdThenStartBonus());
        }
    }

    private System.Collections.IEnumerator ShowRewardedAdThenStartBonus()
    {
        MNP.ShowPreloader("", "");
        yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
        MNP.HidePreloader();
        // With no rewarded video available after the wait, the coroutine ends with the preloader
        // hidden, the pop-up still open and no bonus started.
        if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
        Singleton<AdManager>.I.ShowRewardedVideo();
        // The longer duration is worked out here, before the video plays, and handed to the
        // waiting coroutine.
        StartCoroutine(WaitForRewardedVideoIsFinished(PowerUpManager.I.MoneyDuration2 + Upgrade.GetEffect(UpgradeType.MoneyDurationPowerUp)));
    }

    private System.Collections.IEnumerator WaitForRewardedVideoIsFinished(float duration)
    {
        Debug.Log("CoinBurst: Waiting for Rewarded Video");
        // Polled every frame; the bonus starts only once AdManager reports the rewarded video
        // finished.
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasRewardedVideoFinished());
        Debug.Log("CoinBurst: Rewarded Video Finished");

        LaunchBonus(duration);
    }


    private System.Collections.IEnumerator ShowInterstitialAdThenStartBonus()
    {
        MNP.ShowPreloader("", "");
        yield return new WaitUntil(() => true);
        MNP.HidePreloader();
        Singleton<AdManager>.I.ShowInterstitial();
        StartCoroutine(WaitForInterstitialVideoIsFinished(PowerUpManager.I.MoneyDuration1 + Upgrade.GetEffect(UpgradeType.MoneyDurationPowerUp)));
    }

    private System.Collections.IEnumerator WaitForInterstitialVideoIsFinished(float duration)
    {
        Debug.Log("CoinBurst: Waiting for Interstitial Video");
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasInterstitialVideoFinished());
        Debug.Log("CoinBurst: Interstitial Video Finished");
        LaunchBonus(duration);
    }

    private void LaunchBonus(float duration)
    {
        // Hides the pop-up before resuming the firing stopped in Show and starting the money
        // power-up.
        gameObject.SetActive(false);

        GunBreaker.Managers.PlayerActionManager.Instance.StartContinuosFiring();
        PowerUpManager.I.MoneyPowerUpOn(duration);
    }
}
