using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers a timed fury power-up, the counterpart of CoinBurstPopUp. The plain choice uses
/// FuryDuration1; the x3 choice needs a rewarded video and uses FuryDuration2. Both add the
/// FuryDurationPowerUp upgrade effect.
/// </summary>
public class PowerUpPopUp : MonoBehaviour
{
    public Text CollectText;
    public Text CollectX3Text;

    public HorizontalLayoutGroup[] LayoutGroups;

    public void Show()
    {
        gameObject.SetActive(true);
        // The labels show the durations Collect starts fury for.
        CollectText.text = Duration(false).ToString();
        CollectX3Text.text = Duration(true).ToString();

        // Rebuilds the layout groups now so they fit the new label widths in this frame.
        foreach (HorizontalLayoutGroup LayoutGroup in LayoutGroups)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutGroup.transform as RectTransform);
        }

        // Firing stops while the pop-up is open. LaunchFury starts it again.
        GunBreaker.Managers.PlayerActionManager.Instance.StopContinuosFiring();
    }

    public void Collect(bool x3)
    {
        if (!x3)
        {
            LaunchFury(Duration(false));
        }
        else
        {
            // Fury starts only after the rewarded video. The coroutine runs on this object, so the
            // pop-up must stay active until then.
            StartCoroutine(ShowRewardedAdThenLaunchFury());
        }
    }

    private IEnumerator ShowRewardedAdThenLaunchFury()
    {
        MNP.ShowPreloader("", "");
        yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
        MNP.HidePreloader();
        if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
        Singleton<AdManager>.I.ShowRewardedVideo();
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasRewardedVideoFinished());

        LaunchFury(Duration(true));
    }

    /// <summary>
    /// Base duration plus upgrade effect. For example, a base of 10 and an effect of 2 give 12.
    /// </summary>
    private float Duration(bool x3)
    {
        float duration = x3 ? PowerUpManager.I.FuryDuration2 : PowerUpManager.I.FuryDuration1;
        return duration + Upgrade.GetEffect(UpgradeType.FuryDurationPowerUp);
    }

    private void LaunchFury(float duration)
    {
        // Deactivating stops this object's coroutines, but the rest of this method still runs.
        gameObject.SetActive(false);

        GunBreaker.Managers.PlayerActionManager.Instance.StartContinuosFiring();
        PowerUpManager.I.FuryPowerUpOn(duration);
    }
}
