/*
 * Runs the fury and money power-ups. Their buttons are scheduled after random real-time delays and
 * then count down until tapped or expired. An active fury raises the fire-rate and damage
 * multipliers and adds a force field; an active money power-up spawns coin particles periodically.
 * Tapping a button or activating a power-up stops the pending button and hint coroutines.
 * Activation schedules the next button after the power-up's duration plus a random delay. Update
 * also shows refill pop-ups for queued persistent power-ups one at a time, and shows or hides
 * those power-ups by upgrade level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GunBreaker.Gameplay.Player;

public class PowerUpManager : Singleton<PowerUpManager>
{
    [System.Serializable]
    public class PersistentPowerUpPopUpLink
    {
        public PowerUpV2 PowerUp;
        public PowerUpV2PopUp PopUp;
    }

	[Header ("References to tapHand")]
	public RectTransform TapHand;
	public RectTransform PowerUpPopUp;
	public RectTransform CoinsBurstPopUp;

    public PowerUpV2PopUp PowerUpV2PopUp;
    public PowerUpV2PopUp CoinsBurstV2PopUp;

	[Header ("References to buttons and indicators")]
	public RectTransform FuryPowerUpButton;
	public RectTransform MoneyPowerUpButton;
	public RectTransform FuryPowerUpIndicaror;
	public RectTransform MoneyPowerUpIndicaror;
    public GameObject MoneyParticlesPrefab;
    public Transform MoneyParticlesPrefabAnchor;

    [Header("Persistent PowerUps")]
    public List<PersistentPowerUpPopUpLink> PersistentPowerUpsAndPopUps = new List<PersistentPowerUpPopUpLink>();

    [Header("General powerUp params")]
	[HideInInspector]public float MinSpawnTimer;
	[HideInInspector]public float MaxSpawnTimer;
    public int TapHandCount;

    [Header("Fury powerUp params")]
    public float FuryDuration1;
    public float FuryDuration2;
    /// <summary>
    /// Random.value at or below this picks fury, otherwise money; 0.3 gives fury about 30% of the
    /// time.
    /// </summary>
    [Range (0, 1)] public float FurySpawnChance;
	public float FuryFirstStartDelay;
	/// <summary>
	/// Seconds a fury button stays visible while its fill drains from 1 to 0.
	/// </summary>
	public int FuryCountDownTimer;
	[HideInInspector]public float FuryPowerUpDuration;
    [Range (0, 30)] public float FireRatePowerUp;
    [Range (0, 30)] public float DamagePowerUp;

    [Range (0, 1)] public float FuryDamageResist;

    [Header("Money powerUp params")]
    public float MoneyDuration1;
    public float MoneyDuration2;
    [Range (0, 1)] public float MoneySpawnChance;
    public float MoneyFirstStartDelay;
    public int MoneyCountDownTimer;
	[HideInInspector]public float MoneyPowerUpDuration;
    [Range (0, 100)] public float CoinsPerParticlePowerUp;
	/// <summary>
	/// Coin particles spawn every targetFrameRate times this many frames of an active money
	/// power-up.
	/// </summary>
	[Range (1, 60)] public int MoneyExplodesEveryXSeconds;

    /// <summary>
    /// These are all Time.unscaledTime readings, so the timeScale changes made by SpeedManager do
    /// not stretch the countdowns.
    /// </summary>
    float furyButtonStartTime;
    float furyPowerUpStartTime;
    float moneyButtonStartTime;
    float moneyPowerUpStartTime;

    /// <summary>
    /// Each flag is true while its coroutine is still waiting and is cleared when it fires. The
    /// flags guard the StopCoroutine calls and block a second pending button.
    /// </summary>
    bool isFuryButtonScheduled = false;
    bool isMoneyButtonScheduled = false;
    bool tapHandScheduled = false;

    [HideInInspector]public float fireRateMultipliyer;
    [HideInInspector]public float damageMultipliyer;

	int furyButtonCountDown = 0;
	int furyPowerUpCountDown = 0;
	bool furyButtonOn = false;
	[HideInInspector]public bool furyPowerUpOn = false;
	int moneyButtonCountDown = 0;
	int moneyPowerUpCountDown = 0;
	bool moneyButtonOn = false;
	[HideInInspector]public bool moneyPowerUpOn = false;

    /// <summary>
    /// The running enumerators are kept so StopCoroutine can cancel that exact instance.
    /// </summary>
    IEnumerator furyLastTimeScheduler;
    IEnumerator moneyLastTimeScheduler;
    IEnumerator tapHandLastTimeScheduler;

	/// <summary>
	/// Starts at 0 on each run; the PlayerPrefs copy is only written here.
	/// </summary>
	int currentTapHand = 0;

    public float NormalFuryMaxRefillFactor = 1.0f;
    public float ExtraFuryMaxRefillFactor = 1.3f;

    /// <summary>
    /// Handled last-in first-out: Update always offers the most recently added power-up.
    /// </summary>
    List<PowerUpV2> _powerUpsToRefillQueue = new List<PowerUpV2> ();
    /// <summary>
    /// The persistent power-up whose refill pop-up is open; null when none is open.
    /// </summary>
    PowerUpV2 _currentFuryPowerUp;

	#region Initial

	void Start () {
		fireRateMultipliyer = 1;
		damageMultipliyer = 1;

		InitilalPowerButtonsOff();

		FuryPowerUpIndicaror.gameObject.SetActive(false);
		MoneyPowerUpIndicaror.gameObject.SetActive(false);

		// The power-up with the shorter first-start delay gets the first button.
		ScheduleInitialPowerUpButton();
	}
	#endregion


	#region CommonMethods
	public bool IsAnyPowerUpActive(){
		return moneyPowerUpOn || furyPowerUpOn;
	}

#endregion

#region FuryPowerUp

    public void AddPowerUpToRestoreQueue (PowerUpV2 powerup)
    {
        _powerUpsToRefillQueue.Add (powerup);
    }

/// <summary>
/// Cancels every pending button and hint and shows the fury pop-up. It hides the button without
/// scheduling a new one.
/// </summary>
public void FuryButtonWasTapped(){

		if(isFuryButtonScheduled){
			StopCoroutine(furyLastTimeScheduler);
		}

		if(isMoneyButtonScheduled){
			StopCoroutine(moneyLastTimeScheduler);
		}

		if(tapHandScheduled){
			StopCoroutine(tapHandLastTimeScheduler);
		}

		PowerUpPopUp.GetComponent<PowerUpPopUp>().Show();
		FuryPowerUpButtonOff(false);
    
	}

	/// <summary>
	/// Sets only the multipliers and force field and hides the timed indicator, so a timed fury's
	/// end does not cut it short; it leaves scheduling and start time alone.
	/// </summary>
	public void QuickFuryPowerUpOn(){
		Gun.SelectedGun.GunObject.GetComponent<ForceField>().CreateForceField();
		FuryPowerUpIndicaror.gameObject.SetActive(false);
		fireRateMultipliyer = 1 + FireRatePowerUp;
		damageMultipliyer = 1 + DamagePowerUp;
		furyPowerUpOn = true;
        // Zeroed for symmetry with the timed version; fury never reads this counter.
        furyPowerUpCountDown = 0;
	}

	public void QuickFuryPowerUpOff(){
		Gun.SelectedGun.GunObject.GetComponent<ForceField>().DestroyForceField();
		fireRateMultipliyer = 1;
		damageMultipliyer = 1;
        FuryPowerUpIndicaror.gameObject.SetActive(false);
		furyPowerUpOn = false;
	}

	/// <summary>
	/// Steps run in order: stop the pending coroutines, queue the next button, start the force
	/// field and timer, hide the button, show the indicator, then set the multipliers.
	/// </summary>
	public void FuryPowerUpOn(float duration){


		if(isFuryButtonScheduled){
			StopCoroutine(furyLastTimeScheduler);
		}

		if(isMoneyButtonScheduled){
			StopCoroutine(moneyLastTimeScheduler);
		}

		if(tapHandScheduled){
			StopCoroutine(tapHandLastTimeScheduler);
		}

		// The delay is the duration plus a random spawn time, so the next button waits until this
		// power-up is over. For example, duration 10 and a random 5 give 15 real seconds.
		ScheduleNextPowerUpButtonAtRandom(duration);

		Gun.SelectedGun.GunObject.GetComponent<ForceField>().CreateForceField();
		FuryPowerUpDuration = duration;

        furyPowerUpStartTime = Time.unscaledTime;

		// Passes false: the scheduling above has queued the next button, of either type, so this
		// call only hides the button.
		if(furyButtonOn){
			FuryPowerUpButtonOff(false);
		}
		FuryPowerUpIndicaror.gameObject.SetActive(true);

		// Both multipliers are 1 plus the setting, so FireRatePowerUp 2 gives triple fire rate.
		fireRateMultipliyer = 1 + FireRatePowerUp;
		damageMultipliyer = 1 + DamagePowerUp;
		furyPowerUpOn = true;
        furyPowerUpCountDown = 0;
    }

	/// <summary>
	/// Resets everything a fury changes, whether it was timed or quick.
	/// </summary>
	public void FuryPowerUpOff(){

		Gun.SelectedGun.GunObject.GetComponent<ForceField>().DestroyForceField();

        fireRateMultipliyer = 1;
		damageMultipliyer = 1;
        FuryPowerUpIndicaror.gameObject.SetActive(false);
		furyPowerUpOn = false;
			
	}



	#endregion
	
	#region scheduleFuryPowerUpButton

	/// <summary>
	/// Before FuryFirstStartDelay only money can be scheduled, and before MoneyFirstStartDelay only
	/// fury. If neither delay has passed, money wins because it is checked first.
	/// Time.realtimeSinceStartup counts seconds since the app started.
	/// </summary>
	private float ScheduleNextPowerUpButtonAtRandom(float additionTime = 0){

        if(Time.realtimeSinceStartup < FuryFirstStartDelay){
            ///Force Money PowerUp
            return ScheduleNextMoneyPowerUpButtonAtRandom(additionTime);
        }
        if(Time.realtimeSinceStartup < MoneyFirstStartDelay){
            ///Force Fury PowerUp
            return ScheduleNextFuryPowerUpButtonAtRandom(additionTime);
        }
        
		float rnd = Random.value;

        if (rnd <= FurySpawnChance) {
            return ScheduleNextFuryPowerUpButtonAtRandom (additionTime);
        } else {
            return ScheduleNextMoneyPowerUpButtonAtRandom (additionTime);
        }

    }

    /// <summary>
    /// The smaller first-start delay goes first, and a tie goes to fury. With fury 20 and money 40,
    /// the fury button appears after 20 seconds.
    /// </summary>
    private void ScheduleInitialPowerUpButton()
    {
        if (FuryFirstStartDelay > MoneyFirstStartDelay)
        {
            ScheduleNextMoneyPowerUpButton(MoneyFirstStartDelay);
        }
        else
        {
            ScheduleNextFuryPowerUpButton(FuryFirstStartDelay);
        }
    }

	
	private float ScheduleNextFuryPowerUpButtonAtRandom(float additionTime = 0){
        // The returned value is the random part only, without additionTime.
        float rnd = Random.Range(MinSpawnTimer, MaxSpawnTimer - Upgrade.GetEffect(UpgradeType.FuryMaxSpawnPowerUp));
		ScheduleNextFuryPowerUpButton(rnd + additionTime);
        return rnd;
	}
	
	private void ScheduleNextFuryPowerUpButton(float time = 0){
		
		// Flag is set before the coroutine starts so a tap that comes in first can still stop it.
		isFuryButtonScheduled = true;
		furyLastTimeScheduler = FuryPowerUpButtonOn(time);
		StartCoroutine(furyLastTimeScheduler);

		// The coroutine is created and started only while fewer than TapHandCount hints have been
		// shown, so the one held is the last started; the count is also written to PlayerPrefs.
		if(currentTapHand < TapHandCount){
			tapHandLastTimeScheduler = LaunchTapHand(time, FuryPowerUpButton.transform);
			StartCoroutine(tapHandLastTimeScheduler);
			tapHandScheduled = true;
            currentTapHand++;
            PlayerPrefs.SetInt ("ShowTapHand", currentTapHand);
        }


	}

    /// <summary>
    /// Waits in real seconds, then shows the button at full fill and starts timing its countdown.
    /// </summary>
    private IEnumerator FuryPowerUpButtonOn (float rnd)
    {


        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(rnd));

 
        isFuryButtonScheduled = false;
        furyButtonStartTime = Time.unscaledTime;
        FuryPowerUpButton.gameObject.SetActive(true);
        furyButtonOn = true;
        SetFuryFill(1);
        furyButtonCountDown = 0;
    }

	/// <summary>
	/// Hides both buttons and the tap hand without scheduling anything.
	/// </summary>
	public void InitilalPowerButtonsOff()
	{
		TapHand.gameObject.SetActive(false);
		FuryPowerUpButton.gameObject.SetActive(false);
		furyButtonOn = false;

		TapHand.gameObject.SetActive(false);
		MoneyPowerUpButton.gameObject.SetActive(false);
		moneyButtonOn = false;

	}

	/// <summary>
	/// Only the timeout path in Update passes true. The method returns the random delay it
	/// scheduled, or 0 if it scheduled none.
	/// </summary>
	public float FuryPowerUpButtonOff(bool schedule = false){

		TapHand.gameObject.SetActive(false);
		FuryPowerUpButton.gameObject.SetActive(false);
		furyButtonOn = false;
		// Skips scheduling while a button is already pending, so at most one is queued.
		if(!isFuryButtonScheduled && schedule){
			return ScheduleNextPowerUpButtonAtRandom();
		}

		return 0;

	}

	public void SetFuryFill(float fill){
		FuryPowerUpButton.GetComponent<Image>().fillAmount = fill;
	}
	#endregion

	#region MoneyPowerUp

	/// <summary>
	/// Mirrors FuryButtonWasTapped: cancels pending coroutines and opens the coin pop-up without
	/// rescheduling.
	/// </summary>
	public void MoneyButtonWasTapped(){

		if(isFuryButtonScheduled){
			StopCoroutine(furyLastTimeScheduler);
		}

		if(isMoneyButtonScheduled){
			StopCoroutine(moneyLastTimeScheduler);
		}

		if(tapHandScheduled){
			StopCoroutine(tapHandLastTimeScheduler);
		}
		
		CoinsBurstPopUp.GetComponent<CoinBurstPopUp>().Show();
		MoneyPowerUpButtonOff(false);
    }
	
	/// <summary>
	/// Keeping the indicator hidden stops Update from ending this power-up by fill. Coin bursts
	/// still spawn until QuickMoneyPowerUpOff.
	/// </summary>
	public void QuickMoneyPowerUpOn(){
        moneyPowerUpStartTime = Time.unscaledTime;
		MoneyPowerUpIndicaror.gameObject.SetActive(false);
		moneyPowerUpOn = true;
        moneyPowerUpCountDown = 0;
	}
	
	/// <summary>
	/// Only the flag needs clearing, because the quick variant never showed the indicator.
	/// </summary>
	public void QuickMoneyPowerUpOff(){
		moneyPowerUpOn = false;
	}
	
	/// <summary>
	/// Follows the same order as FuryPowerUpOn but sets no multipliers; its effect is the particle
	/// spawning in Update.
	/// </summary>
	public void MoneyPowerUpOn(float duration){
		
		if(isMoneyButtonScheduled){
			StopCoroutine(moneyLastTimeScheduler);
		}


		if(isFuryButtonScheduled){
			StopCoroutine(furyLastTimeScheduler);
		}

		if(tapHandScheduled){
			StopCoroutine(tapHandLastTimeScheduler);
		}

		ScheduleNextPowerUpButtonAtRandom(duration);
		
		MoneyPowerUpDuration = duration;
        moneyPowerUpStartTime = Time.unscaledTime;

		// Passes false, as in FuryPowerUpOn: the next button is already queued above.
		if(moneyButtonOn){
			MoneyPowerUpButtonOff(false);
		}
		
		MoneyPowerUpIndicaror.gameObject.SetActive(true);

		moneyPowerUpOn = true;
        // Resetting to 0 makes the first coin burst spawn on the next frame.
        moneyPowerUpCountDown = 0;
	}
	
	public void MoneyPowerUpOff(){
		MoneyPowerUpIndicaror.gameObject.SetActive(false);
		moneyPowerUpOn = false;
	}
	#endregion
	
	#region scheduleMoneyPowerUpButton
	
	/// <summary>
	/// Money version of ScheduleNextFuryPowerUpButtonAtRandom, using the money spawn upgrade.
	/// </summary>
	private float ScheduleNextMoneyPowerUpButtonAtRandom(float additionTime = 0){
        float rnd = Random.Range(MinSpawnTimer, MaxSpawnTimer - Upgrade.GetEffect(UpgradeType.MoneyMaxSpawnPowerUp));
		ScheduleNextMoneyPowerUpButton(rnd + additionTime);
        return rnd;
    }
	
	private void ScheduleNextMoneyPowerUpButton(float time = 0){
		isMoneyButtonScheduled = true;
		moneyLastTimeScheduler = MoneyPowerUpButtonOn(time);
		StartCoroutine(moneyLastTimeScheduler);

		if(currentTapHand < TapHandCount){
			tapHandLastTimeScheduler = LaunchTapHand(time,MoneyPowerUpButton.transform);
			StartCoroutine(tapHandLastTimeScheduler);
			tapHandScheduled = true;
            currentTapHand++;
            PlayerPrefs.SetInt ("ShowTapHand", currentTapHand);
        }


	}
	
	/// <summary>
	/// Same as FuryPowerUpButtonOn, for the money button.
	/// </summary>
	private IEnumerator MoneyPowerUpButtonOn (float rnd)
	{
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(rnd));

		isMoneyButtonScheduled = false;
		moneyButtonStartTime = Time.unscaledTime;
		MoneyPowerUpButton.gameObject.SetActive(true);
		moneyButtonOn = true;
		SetMoneyFill(1);
		moneyButtonCountDown = 0;
	}
	
	public float MoneyPowerUpButtonOff(bool schedule = false){

		TapHand.gameObject.SetActive(false);
		MoneyPowerUpButton.gameObject.SetActive(false);
		moneyButtonOn = false;
		if(!isMoneyButtonScheduled && schedule){
			return ScheduleNextPowerUpButtonAtRandom();

		}
		return 0;
	}

	public void SetMoneyFill(float fill){
		MoneyPowerUpButton.GetComponent<Image>().fillAmount = fill;
	}
	#endregion
	#region scheduleTapHand

	/// <summary>
	/// Copies localPosition, so the hand lines up with the anchor only if both share a parent
	/// space.
	/// </summary>
	private IEnumerator LaunchTapHand(float rnd, Transform anchor){
		yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(rnd));

		tapHandScheduled = false;
		TapHand.localPosition = anchor.localPosition;
		TapHand.gameObject.SetActive(true);
	}

	#endregion

	/// <summary>
	/// Each frame this drains the visible button fills, ends the timed power-ups, spawns coins,
	/// offers one queued refill pop-up, and updates the persistent power-ups.
	/// </summary>
	void Update(){

		if(furyButtonOn){
			
			furyButtonCountDown ++;

            // With a 5-second timer and 2 seconds gone, the fill below is (5 - 2) / 5 = 0.6.
            bool timedOut = Time.unscaledTime - furyButtonStartTime >= FuryCountDownTimer;
            
            if(timedOut){
				FuryPowerUpButtonOff(true);
			}else{
                float fill = (FuryCountDownTimer - (Time.unscaledTime - furyButtonStartTime)) / FuryCountDownTimer;
				SetFuryFill(fill);
			}
			
		}


		if(moneyButtonOn){
			
			moneyButtonCountDown ++;
            bool timedOut = Time.unscaledTime - moneyButtonStartTime >= MoneyCountDownTimer;
            if (timedOut){
				MoneyPowerUpButtonOff(true);
			}else{				
                float fill = (MoneyCountDownTimer - (Time.unscaledTime - moneyButtonStartTime)) / MoneyCountDownTimer;
				SetMoneyFill(fill);
			}
		}

		// Only the timed power-ups show their indicator; they end once its fill runs out. The
		// Quick variants are ended by PowerUpV2.
		if(furyPowerUpOn && FuryPowerUpIndicaror.gameObject.activeSelf){
			// The fill goes negative once the time is up, and that is what ends the timed fury.
			float fill = (FuryPowerUpDuration - (Time.unscaledTime - furyPowerUpStartTime)) / FuryPowerUpDuration;
			FuryPowerUpIndicaror.GetComponentInChildren<FillPowerUpIndicator>().SetFill(fill);
			if(fill <= 0){
				FuryPowerUpOff();
			}
		}

		if(moneyPowerUpOn){

			// Unlike the button fills, this is not clamped; the timed power-up ends once it
			// reaches 0.
			float fill = (MoneyPowerUpDuration - (Time.unscaledTime - moneyPowerUpStartTime)) / MoneyPowerUpDuration;
			MoneyPowerUpIndicaror.GetComponentInChildren<FillPowerUpIndicator>().SetFill(fill);
			if(fill <= 0 && MoneyPowerUpIndicaror.gameObject.activeSelf){
				MoneyPowerUpOff();
			}

			// With targetFrameRate 60 and 3 seconds, this spawns every 180 frames, starting on the
			// first frame.
			if(moneyPowerUpCountDown % (Application.targetFrameRate * MoneyExplodesEveryXSeconds) == 0){
				Instantiate(MoneyParticlesPrefab, MoneyParticlesPrefabAnchor.position, Quaternion.identity);
			}
			moneyPowerUpCountDown++;
		}

        if (_powerUpsToRefillQueue.Count > 0) {
            PowerUpV2 nextPowerUp = _powerUpsToRefillQueue [_powerUpsToRefillQueue.Count - 1];
            PowerUpV2PopUp popup = PersistentPowerUpsAndPopUps
                .Where (l => l.PowerUp == nextPowerUp)
                .Select (l => l.PopUp)
                .FirstOrDefault ();
            // A pop-up opens only when none is open and the power-up has a linked pop-up.
            if (popup && _currentFuryPowerUp == null && _currentFuryPowerUp != nextPowerUp) {
                popup.Show (nextPowerUp);
                _currentFuryPowerUp = nextPowerUp;
                // Subscribed on each show and removed inside the handler, so it fires once per
                // pop-up.
                popup.OnPowerUpV2Refill += PopUp_OnPowerUpV2Refill;
            }
        }
        UpdatePowerUps ();
    }

    /// <summary>
    /// Clears the open pop-up and drops the refilled power-up from the queue, so the next one can
    /// show on a later Update.
    /// </summary>
    void PopUp_OnPowerUpV2Refill (PowerUpV2PopUp sender, PowerUpV2 target)
    {
        _currentFuryPowerUp = null;
        if (target && _powerUpsToRefillQueue.Contains (target)) {
            _powerUpsToRefillQueue.Remove (target);
        }
        sender.OnPowerUpV2Refill -= PopUp_OnPowerUpV2Refill;
    }

    /// <summary>
    /// List index i uses upgrade PowerUp(i+1), and indices past 5 fall back to PowerUp1.
    /// </summary>
    void UpdatePowerUps()
    {
        for (int i = 0; i < PersistentPowerUpsAndPopUps.Count; i++) {

            double level = 0;

            switch (i)
            {
                case 0:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp1);
                    break;
                case 1:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp2);
                    break;
                case 2:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp3);
                    break;
                case 3:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp4);
                    break;
                case 4:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp5);
                    break;
                case 5:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp6);
                    break;
                default:
                    level = Upgrade.GetEffect(UpgradeType.PowerUp1);
                    break;
            }

            PowerUpV2 powerup = PersistentPowerUpsAndPopUps[i].PowerUp; 

            // Effects below 2 hide the power-up, so an effect of 3 gives level 1.
            level -= 2;
            
            if (powerup) {
                if (level < 0) {
                    if (powerup.gameObject.activeSelf)
                        powerup.gameObject.SetActive (false);
                } else {
                    if (!powerup.gameObject.activeSelf)
                        powerup.gameObject.SetActive (true);
                    // The cast truncates, so 1.7 becomes level 1.
                    powerup.CurrentLevel = (int)level;
                }
            }
        }
    }
}
