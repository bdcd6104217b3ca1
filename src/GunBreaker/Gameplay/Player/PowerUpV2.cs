/*
 * Runs one timed power-up with two meters. A use meter drains at one unit per unscaled second
 * while the power is on, and a restore meter fills toward 100 once the use meter runs out. Refill
 * loads the use meter, marks the power-up ready and calls ActivatePowerUp. That call turns off
 * every other PowerUpV2, switches on the matching PowerUpManager mode and enables rage mode; if
 * the power-up is not ready, it queues itself with PowerUpManager instead. Update moves the state
 * forward each frame and mirrors both meters onto the two indicator images.
 */
using System.Linq;
using GunBreaker.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace GunBreaker.Gameplay.Player
{
    public class PowerUpV2 : MonoBehaviour
    {
        public enum PowerUpTypes
        {
            Fury,
            Money
        }

        [Header("General Properties")]
        public PowerUpTypes PowerUpType;
        public int CurrentLevel;

        /// <summary>
        /// With the defaults, level 2 gives 10 + 10 * (2 * 0.5) = 20 seconds of use.
        /// </summary>
        public float InitialDuration = 10f;
        public float DurationPercentIncreasePerLevel = 0.50f;

        public float RefillRatePerSecond = 10f;
        public float RefillRateIncreasePerLevel = 0.20f;

        [Header("Indicator Properties")]
        public Image FillToReadyImage;
        public Image FillToUseImage;

        /// <summary>
        /// Passed unchanged to EnableRageMode; -1 unless set in the Inspector.
        /// </summary>
        public int CustomProjectileIndex = -1;
        public int CustomTurretProjectileIndex = -1;

        private float _maxFillToRestorePowerUp = 100f;
        private float _depletionRatePerSecond = 1f;

        public float MaxDuration
        {
            get
            {
                // Mathf.Abs makes a negative level lengthen the duration just as a positive one
                // does.
                return InitialDuration + (InitialDuration * (Mathf.Abs(CurrentLevel) * DurationPercentIncreasePerLevel));
            }
        }

        private float _currentFillToUsePowerUp = 0;
        private float _currentFillToRestorePowerUp = 0;

        private bool _isRefilling;
        private bool _isReadyToUse;
        private bool _isUsingPower;

        public void Refill(float factor = 1f)
        {
            // A factor of 0.5 at level 2 loads 10 seconds instead of 20.
            _currentFillToUsePowerUp = MaxDuration * factor;
            _currentFillToRestorePowerUp = 0;

            _isReadyToUse = true;

            ActivatePowerUp();
        }

        public void ActivatePowerUp()
        {
            // When rage mode is already on, nothing happens. After Refill, this leaves the
            // power-up ready but not in use.
            if (Unify.Singleton<PlayerActionManager>.Instance.RageMode)
                return;

            if (_isReadyToUse)
            {
                var powerups = FindObjectsOfType<PowerUpV2>().ToList();

                foreach (var item in powerups)
                {
                    if (item == this)
                        continue;

                    // Every other instance is switched off, including ones not in use. This must
                    // happen before EnableRageMode below, because each of those calls runs
                    // DisableRageMode.
                    item.DeactivatePowerUp();
                }

                if (PowerUpType == PowerUpTypes.Fury)
                {
                    Singleton<PowerUpManager>.I.QuickFuryPowerUpOn();
                }
                else
                {
                    Singleton<PowerUpManager>.I.QuickMoneyPowerUpOn();
                }

                _isUsingPower = true;

                Unify.Singleton<PlayerActionManager>.Instance.EnableRageMode(CustomProjectileIndex, CustomTurretProjectileIndex);
            }
            else if (!_isRefilling)
            {
                // Send to power up manager
                Singleton<PowerUpManager>.I.AddPowerUpToRestoreQueue(this);
            }
        }

        public void DeactivatePowerUp()
        {
            _isUsingPower = false;

            Unify.Singleton<PlayerActionManager>.Instance.DisableRageMode();

            if (PowerUpType == PowerUpTypes.Fury)
            {
                Singleton<PowerUpManager>.I.QuickFuryPowerUpOff();
            }
            else
            {
                Singleton<PowerUpManager>.I.QuickMoneyPowerUpOff();
            }
        }

        private void Start()
        {
            _isRefilling = false;

            _currentFillToUsePowerUp = MaxDuration;
            _isReadyToUse = false;
        }

        private void Update()
        {
            // Refilling is checked before use, so a power-up never drains and refills in the same
            // frame.
            if (_isRefilling)
            {
                if (_currentFillToRestorePowerUp >= _maxFillToRestorePowerUp)
                {
                    // The restore meter is clamped so the ready image never exceeds full. The use
                    // meter is refilled, but _isReadyToUse stays false, and only Refill sets it to
                    // true again.
                    _currentFillToRestorePowerUp = _maxFillToRestorePowerUp;
                    _currentFillToUsePowerUp = MaxDuration;
                    _isRefilling = false;
                    return;
                }
                else
                {
                    // With the defaults at level 2 this is 10 + 10 * 0.2 * 2 = 14 per second, so
                    // filling to 100 takes about 7.1 seconds.
                    var refillRate = RefillRatePerSecond + (RefillRatePerSecond * RefillRateIncreasePerLevel *
                                     Mathf.Abs(CurrentLevel));

                    // Unscaled time keeps the meters moving when Time.timeScale is slowed or zero.
                    _currentFillToRestorePowerUp += refillRate * Time.unscaledDeltaTime;
                }
            }
            else if (_isUsingPower)
            {
                if (_currentFillToUsePowerUp <= 0)
                {
                    _isReadyToUse = false;

                    DeactivatePowerUp();
                    _isRefilling = true;
                }
                _currentFillToUsePowerUp -= _depletionRatePerSecond * Time.unscaledDeltaTime;
            }

            if (FillToReadyImage)
            {
                FillToReadyImage.fillAmount = _currentFillToRestorePowerUp / _maxFillToRestorePowerUp;
            }

            if (FillToUseImage)
            {
                // While refilling, the use bar shows empty whatever value the use meter holds.
                if (_isRefilling)
                {
                    FillToUseImage.fillAmount = 0;
                }
                else
                {
                    FillToUseImage.fillAmount = _currentFillToUsePowerUp / MaxDuration;
                }
            }
        }
    }
}
