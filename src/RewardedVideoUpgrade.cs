using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An upgrade earned by watching a rewarded video. After the video its Effect applies to its Type
/// for Duration real seconds; otherwise the type's effect is 1. SkipLevel levels up once and
/// MegaFury turns fury on for Duration.
/// </summary>
public class RewardedVideoUpgrade : MonoBehaviour
{
    public RewardedUpgradeType Type;
    public float Effect = 2;
    public float Duration;

    /// <summary>
    /// The last upgrade of each type to come to life, for GetEffect. A destroyed one compares
    /// false.
    /// </summary>
    static readonly Dictionary<RewardedUpgradeType, RewardedVideoUpgrade> upgrades = new Dictionary<RewardedUpgradeType, RewardedVideoUpgrade>();

    /// <summary>
    /// Unscaled time at which the upgrade turns off, so ads and speed-ups do not stretch it.
    /// </summary>
    float endTime;

    /// <summary>
    /// The effect of that type while it is on, else 1. CoinsManager multiplies coin gains by the
    /// DoubleCoins one.
    /// </summary>
    public static float GetEffect(RewardedUpgradeType type)
    {
        RewardedVideoUpgrade upgrade;
        if (upgrades.TryGetValue(type, out upgrade) && upgrade && Time.unscaledTime < upgrade.endTime)
        {
            return upgrade.Effect;
        }
        return 1;
    }

    void Awake()
    {
        upgrades[Type] = this;
    }

    /// <summary>
    /// Button handler: the upgrade turns on only after the rewarded video reports finished. The
    /// coroutine runs on this object, so it must stay active until then.
    /// </summary>
    public void Watch()
    {
        StartCoroutine(ShowRewardedAdThenTurnOn());
    }

    IEnumerator ShowRewardedAdThenTurnOn()
    {
        MNP.ShowPreloader("", "");
        yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
        MNP.HidePreloader();
        if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
        Singleton<AdManager>.I.ShowRewardedVideo();
        // Waits for the video to close, so one closed before its reward leaves no wait behind
        // that a later video, watched for something else, would end.
        yield return new WaitUntil(() => !Singleton<AdManager>.I.AdPlaying);
        if (!Singleton<AdManager>.I.WasRewardedVideoFinished()) yield break;

        endTime = Time.unscaledTime + Duration;

        // DoubleCoins is read through GetEffect; the other types act once, now.
        if (Type == RewardedUpgradeType.SkipLevel)
            Singleton<LevelsManager>.I.LevelUp();
        else if (Type == RewardedUpgradeType.MegaFury)
            Singleton<PowerUpManager>.I.FuryPowerUpOn(Duration);
    }
}
