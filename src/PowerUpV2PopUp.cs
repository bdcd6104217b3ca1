/*
 * Pop-up that refills a PowerUpV2. Show stores the power-up, labels the two options with its
 * MaxDuration scaled by the normal and the extra refill factor, and stops continuous firing.
 * Collect(false) refills at once with the normal factor; Collect(true) refills with the extra
 * factor only after a rewarded video finishes. RefillPowerUp hides the pop-up, resumes firing,
 * refills the stored power-up and raises OnPowerUpV2Refill.
 */
using System.Collections;
using System.Collections.Generic;
using GunBreaker.Gameplay.Player;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpV2PopUp : MonoBehaviour
{
    public Text CollectText;
    public Text CollectX3Text;

    public delegate void PowerUpV2PopUpEvent(PowerUpV2PopUp sender, PowerUpV2 target);

    public event PowerUpV2PopUpEvent OnPowerUpV2Refill
    {
        add
        {
            // Removing before adding keeps a handler that subscribes twice from being stored
            // twice, so it runs once per refill; removing a handler that is not there does
            // nothing.
            _onPowerUpV2Refill -= value;
            _onPowerUpV2Refill += value;
        }
        remove { _onPowerUpV2Refill -= value; }
    }

    private PowerUpV2 _currentPowerUp;
    private PowerUpV2PopUpEvent _onPowerUpV2Refill;

    public void Show(PowerUpV2 powerUp)
    {
        gameObject.SetActive(true);
        // Label is factor times MaxDuration, e.g. a factor of 0.5 with MaxDuration 20 shows 10.
        CollectText.text = (PowerUpManager.I.NormalFuryMaxRefillFactor * powerUp.MaxDuration).ToString();
        CollectX3Text.text = (PowerUpManager.I.ExtraFuryMaxRefillFactor * powerUp.MaxDuration).ToString();

        GunBreaker.Managers.PlayerActionManager.Instance.StopContinuosFiring();

        // A later Show replaces the target, so a refill always goes to the power-up passed most
        // recently.
        _currentPowerUp = powerUp;
    }

    public void Collect(bool x3)
    {
        if (!x3)
        {
            RefillPowerUp(PowerUpManager.I.NormalFuryMaxRefillFactor);
        }
        else
        {
            StartCoroutine(ShowRewardedAdThenStartBonus());
        }
    }

    private System.Collections.IEnumerator ShowInterstitialAdThenStartBonus()
    {
        Debug.Log("Power Up: Show Interstitial");
        yield return new WaitUntil(() => true);
        Singleton<AdManager>.I.ShowInterstitial();
        StartCoroutine(WaitForInterstitialVideoIsFinished(PowerUpManager.I.NormalFuryMaxRefillFactor));
    }

    private System.Collections.IEnumerator ShowRewardedAdThenStartBonus()
    {
        MNP.ShowPreloader("", "");
        yield return StartCoroutine(Singleton<AdManager>.I.WaitForRewardedVideo());
        MNP.HidePreloader();
        // With no rewarded video available, nothing is refilled, the pop-up stays open and firing
        // stays stopped from Show.
        if (!Singleton<AdManager>.I.CanShowRewardedVideo()) yield break;
        Singleton<AdManager>.I.ShowRewardedVideo();
        StartCoroutine(WaitForRewardedVideoIsFinished(PowerUpManager.I.ExtraFuryMaxRefillFactor));
    }

    private System.Collections.IEnumerator WaitForRewardedVideoIsFinished(float factor)
    {
        Debug.Log("PowerUp: Waiting for Rewarded Video");
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasRewardedVideoFinished());
        Debug.Log("PowerUp: Rewarded Video Finished");

        RefillPowerUp(factor);
    }

    private System.Collections.IEnumerator WaitForInterstitialVideoIsFinished(float factor)
    {
        Debug.Log("PowerUp: Waiting for Interstitial Video");
        yield return new WaitUntil(() => Singleton<AdManager>.I.WasInterstitialVideoFinished());
        Debug.Log("PowerUp: Interstitial Video Finished");
        RefillPowerUp(factor);
    }

    private void RefillPowerUp(float factor)
    {
        gameObject.SetActive(false);

        GunBreaker.Managers.PlayerActionManager.Instance.StartContinuosFiring();

        // If no power-up was stored, or it has been destroyed, firing still resumes but no refill
        // happens and no event is raised.
        if (_currentPowerUp)
        {
            _currentPowerUp.Refill(factor);

            if (_onPowerUpV2Refill != null)
            {
                _onPowerUpV2Refill(this, _currentPowerUp);
            }
        }
    }
}
