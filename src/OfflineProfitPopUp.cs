/*
 * Shows the profit earned while away, with labels for the plain and the triple amount.
 * Collect(false) collects at once with multiplier 1. Collect(true) waits for a rewarded video,
 * shows it and collects with multiplier 3 once AdManager reports it finished. The collected amount
 * is worked out by OfflineManager from the multiplier, not from the profit value passed to Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfflineProfitPopUp : MonoBehaviour
{
    public Text EarnedText;
    public int EarnedLetterSize;
    public int EarnedSpaceSize;

    public Text CollectText;
    public int CollectLetterSize;
    public int CollectSpaceSize;

    public Text CollectX3Text;
    public int CollectX3LetterSize;
    public int CollectX3SpaceSize;

    public int DecimalPlaces;

    public HorizontalLayoutGroup[] LayoutGroups;

    public void Show(double profit)
    {
        gameObject.SetActive(true);

        EarnedText.text = NumberLabelConverter.Convert(profit, DecimalPlaces, EarnedLetterSize, EarnedSpaceSize, false);
        CollectText.text = NumberLabelConverter.Convert(profit, DecimalPlaces, CollectLetterSize, CollectSpaceSize, false);
        // The triple label is profit * 3, e.g. a profit of 250 is shown as 750 before formatting.
        CollectX3Text.text = NumberLabelConverter.Convert(profit * 3, DecimalPlaces, CollectX3LetterSize, CollectX3SpaceSize, false);

        foreach (HorizontalLayoutGroup LayoutGroup in LayoutGroups)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutGroup.transform as RectTransform);
        }
    }

    public void Collect(bool x3)
    {
        if(!x3)
        {
            CollectProfit(1);
        }
        else
        {
            StartCoroutine(ShowAdThenCollectProfit());
        }
    }

    private System.Collections.IEnumerator ShowAdThenCollectProfit()
    {
        MNP.ShowPreloader("","");
        yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
        MNP.HidePreloader();
        // With no rewarded video available, the pop-up stays open and nothing is collected.
        if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
        Singleton<AdManager>.I.ShowRewardedVideo();
        StartCoroutine(WaitForVideoIsFinished(3));
    }

    private System.Collections.IEnumerator WaitForVideoIsFinished(int multiplier)
    {
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasRewardedVideoFinished());
        CollectProfit(multiplier);
    }

    private void CollectProfit(int multiplier)
    {
        Singleton<OfflineManager>.I.CollectProfit(multiplier);
        gameObject.SetActive(false);
    }
}
