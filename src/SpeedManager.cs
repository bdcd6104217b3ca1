/*
 * Turns player presses into a fill meter that sets the game speed. While the meter is above zero
 * or a power-up is active, Time.timeScale and both multipliers use FilledSpeed; otherwise they use
 * DefaultSpeed. Presses add FillRate plus the speed upgrade once per tap with TapToFill, or every
 * frame while held. After ResetDelay seconds without filling, the meter drains by ResetSpeed per
 * second. Start also sets the frame rate that PowerUpManager uses to time its coin bursts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class SpeedManager : Singleton<SpeedManager>
{
    [HideInInspector] public float fireRateMultipliyer;

    public float CurrentResetSpeed{
        get {
            return ResetSpeed;
        }
    }
    [HideInInspector] public float particleSpeedMultipliyer;
	
	public bool TapToFill;
	public float FillRate;
    public float ResetSpeed;
    public float ResetDelay;
    public float FilledSpeed;
    public float DefaultSpeed;
    public Image FillImage;

	float currentFill;
	float delayStartTime;
	bool isPressed = false;
	#region Initial

	void Start () {
		Application.targetFrameRate = 60;
		fireRateMultipliyer = DefaultSpeed;
		particleSpeedMultipliyer = DefaultSpeed; 
	}

	#endregion

	#region commonMethods

	public void Press(){
		isPressed = true;
		if(TapToFill)
			Fill();
	}

	/// <summary>
	/// On devices the press is cleared in Update once no touches remain.
	/// </summary>
	public void Release(){
        if (Application.isEditor) {
            isPressed = false;
        }
	}

	void UpdateUI(){
		FillImage.fillAmount = currentFill;
	}

    internal bool IgnoreNextTap;

	void Fill(){

		// FillRate 0.1 with a 0.05 upgrade adds 0.15 per call, capped at 1.
		currentFill += FillRate + Upgrade.GetEffect (UpgradeType.Speed);
		if(currentFill > 1){
			currentFill=1;
		}
		delayStartTime = Time.time;
		UpdateUI();
	}

	#endregion

	void Update(){
        //Release If Can't detect release Input (Needed for Editor + Device Support)
        if (!Application.isEditor) {
            if (isPressed && Input.touchCount == 0) {
                isPressed = false;
            }
        }
        // While an ad plays, the meter and the time scale stay as they are.
        if (Singleton<AdManager>.I.AdPlaying)
            return;

		if(isPressed && !TapToFill)
			Fill();

		if(PowerUpManager.I.furyPowerUpOn || PowerUpManager.I.moneyPowerUpOn){
			currentFill = 1;
			UpdateUI();

			Time.timeScale = FilledSpeed;
			fireRateMultipliyer = FilledSpeed;
			particleSpeedMultipliyer  = FilledSpeed;

		}else{
			if(currentFill>0){
				if(Time.time - delayStartTime > ResetDelay){
					// Time.deltaTime and Time.time are scaled, so at FilledSpeed 2 both the drain
					// and ResetDelay run twice as fast in real time.
					currentFill -= CurrentResetSpeed * Time.deltaTime;
					if(currentFill < 0){
						currentFill = 0;
					}
					UpdateUI();
				}

				Time.timeScale = FilledSpeed;
				fireRateMultipliyer = FilledSpeed;
				particleSpeedMultipliyer  = FilledSpeed;

			}else{
				Time.timeScale = DefaultSpeed;
				fireRateMultipliyer = DefaultSpeed;
				particleSpeedMultipliyer  = DefaultSpeed;
			}

		}



	}
}
