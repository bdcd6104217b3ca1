/*
 * Level-complete pop-up. Show works out the coin reward from the current level, fills the three
 * labels, removes the current block line and stops continuous firing. Collect(false) grants the
 * base reward, after an interstitial when the level has reached the ad manager's minimum and one
 * can be shown. Collect(true) grants three times the reward once a rewarded video finishes. Every
 * grant ends in AddCoins.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPopUp : MonoBehaviour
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

    public int StartReward;
    public int DecimalPlaces;
    public float RewardIncreasePerLevel;

    public HorizontalLayoutGroup[] LayoutGroups;
    public float LineSpawnDelay = 2f;
    public NewGunPopUp NewGunPopUp;

    double earned;

    public void Show()
    {
        // Compound growth: StartReward times (1 + RewardIncreasePerLevel) to the power of
        // CurrentLevel, e.g. 100 at 0.1 on level 2 gives about 121. It is computed before LevelUp
        // runs, so it uses the level just finished.
        earned = StartReward * Mathf.Pow(1 + RewardIncreasePerLevel, Singleton<LevelsManager>.I.CurrentLevel);

        gameObject.SetActive(true);

        EarnedText.text = NumberLabelConverter.Convert(earned, DecimalPlaces, EarnedLetterSize, EarnedSpaceSize, false);
        CollectText.text = NumberLabelConverter.Convert(earned, DecimalPlaces, CollectLetterSize, CollectSpaceSize, false);
        // The triple label matches the multiplier of 3 that the rewarded path passes to AddCoins.
        CollectX3Text.text = NumberLabelConverter.Convert(earned * 3, DecimalPlaces, CollectX3LetterSize, CollectX3SpaceSize, false);

        foreach (HorizontalLayoutGroup LayoutGroup in LayoutGroups)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutGroup.transform as RectTransform);
        }

        // The current line is removed here; the next one is spawned only after a grant, by
        // AddCoins or by the new-gun pop-up.
        Singleton<LevelsManager>.I.BlockLineManager.DestroyBlockLine();
        GunBreaker.Managers.PlayerActionManager.Instance.StopContinuosFiring();
    }

    public void Collect(bool x3)
    {
        if (!x3)
        {
            // The interstitial needs both the level minimum and an available video; otherwise the
            // coins are granted at once with no ad.
            if (Singleton<LevelsManager>.I.CurrentLevel >= Singleton<AdManager>.I.SkippableAdMinLevelRequired && Singleton<AdManager>.I.CanShowInterstitialVideo())
            {
                StartCoroutine(ShowInterstitialAdThenAddCoins());
            }
            else
            {
                AddCoins(1);
            }
        }
        else
        {
            StartCoroutine(ShowRewardedAdThenAddCoins());
        }
    }

    private System.Collections.IEnumerator ShowRewardedAdThenAddCoins()
    {
        MNP.ShowPreloader("", "");
        yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
        MNP.HidePreloader();
        // With no rewarded video available after the wait, the coroutine ends with the preloader
        // hidden, the pop-up still open and nothing granted.
        if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
        Singleton<AdManager>.I.ShowRewardedVideo();
        StartCoroutine(WaitForRewardedVideoIsFinished(3));
    }

    private System.Collections.IEnumerator ShowInterstitialAdThenAddCoins()
    {
        Debug.Log("Level Up: Show Interstitial");
        MNP.ShowPreloader("", "");
        yield return new WaitUntil(() => true);
        MNP.HidePreloader();
        Singleton<AdManager>.I.ShowInterstitial();
        // The interstitial path passes 1, so it grants the same amount as the plain collect.
        StartCoroutine(WaitForInterstitialVideoIsFinished(1));
    }

    private System.Collections.IEnumerator WaitForInterstitialVideoIsFinished(int multiplier)
    {
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasInterstitialVideoFinished());
        Debug.Log("LevelUp: Interstitial Video Finished");
        AddCoins(multiplier);
    }

    private System.Collections.IEnumerator WaitForRewardedVideoIsFinished(int multiplier)
    {
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasRewardedVideoFinished());
        Debug.Log("LevelUp: Rewarded Video Finished");
        AddCoins(multiplier);
    }

    public void AddCoins(int multiplier)
    {      
        // Grants earned as computed in Show, then hides, levels up and spawns the next line after
        // LineSpawnDelay. LevelUp comes after the grant. A gun that becomes reachable at the new
        // level (UnlockLevel - 1, as GunPanel counts) is offered first; its pop-up spawns the line.
        Singleton<CoinsManager>.I.AddCoins(earned * multiplier);

        gameObject.SetActive(false);
        Singleton<LevelsManager>.I.LevelUp();
        // If several scene guns match, whichever FindObjectsOfType returns first is offered; with
        // no NewGunPopUp assigned the search is skipped.
        Gun newGun = NewGunPopUp ? FindObjectsOfType<Gun>().FirstOrDefault(g => g.UnlockLevel - 1 == Singleton<LevelsManager>.I.CurrentLevel) : null;
        if (newGun)
            NewGunPopUp.Show(newGun);
        else
            Singleton<LevelsManager>.I.SpawnNextLine(false, LineSpawnDelay);
    }
}
