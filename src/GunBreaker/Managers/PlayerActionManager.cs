/*
 * Runs a timing-ring shooting mechanic for the player. Each frame, while the player is ready to
 * shoot, `Update` redraws the ring, advances the needle, and aims the side turrets at the current
 * block. A Space press or a click on `TriggerArea` calls `EvaluateRingAction`, which checks where
 * the needle sits against the red and green zones and starts a burst through `Shoot` or
 * `StartShooting`. The `_readyToShoot` flag is cleared while a burst runs, which freezes the ring
 * and blocks further evaluation until the burst coroutine sets it again. Rage mode swaps the
 * actors' projectile indices, remembers the originals for `DisableRageMode`, and suspends the
 * per-frame turret projectile selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GunBreaker.Gameplay.FX;
using GunBreaker.Gameplay.Player;
using UnityEngine;
using UnityEngine.UI;

namespace GunBreaker.Managers
{
    public class PlayerActionManager : Unify.Singleton<PlayerActionManager>
    {
        #region Variables

        /// <summary>
        /// Selects how a hit turns into fire. Both fixed modes fire a set count: the first spaces
        /// shots by `UniversalShootRate`, the second by the active projectile's
        /// `rapidFireCooldown`. `TimeWithVariableShots` holds continuous fire for a duration
        /// instead.
        /// </summary>
        public enum ShootActionModes
        {
            FixedShootsWithUniversalRate,
            FixedShootsWithGunRate,
            TimeWithVariableShots
        }

        [Header("Main Options")]
        public GBProjectileActor MainProjectileActor;
        public GBProjectileActor LeftTurretActor;
        public GBProjectileActor RightTurretActor;
        public ShootActionModes ShootActionMode;
        /// <summary>
        /// In `Start` its click is wired to `EvaluateRingAction`; when it is unassigned, only the
        /// Space key triggers evaluation.
        /// </summary>
        public Button TriggerArea;

        [Header("Action Ring Options")]
        public Transform RingNeedle;
        public Image RingGreenZone;
        public Image RingRedZone;

        [Header("Indicator Options")]
        public Text PerfectTimesIndicator;
        public Transform TextIndicatorsPlaceHolder;
        public GameObject TextIndicatorPrefab;

        #region Hidden control variables (DO NOT TOUCH)

        /// <summary>
        /// Ensures `Update` logs only the first exception in a run of failing frames; it is cleared
        /// again after any frame that completes without error.
        /// </summary>
        private bool _printedErrorLog = false;
        /// <summary>
        /// Set by a green or red hit; the next ready frame relocates the green zone and clears it.
        /// </summary>
        private bool _shouldMoveZones = false;
        /// <summary>
        /// Needle angle in degrees, kept in 0..360 by modulo after each advance.
        /// </summary>
        private float _needleDegrees = 0.0f;
        private float _greenZoneDegrees = 0.0f;
        /// <summary>
        /// Count of consecutive perfect hits. It raises shot count, burst duration and needle
        /// speed, and shrinks both zones; any non-perfect result resets it to 0.
        /// </summary>
        private int _perfectCombo = 0;
        /// <summary>
        /// False while a multi-shot or timed burst runs; during that time the needle, zone movement
        /// and input are all frozen.
        /// </summary>
        private bool _readyToShoot = true;
        private bool _rageMode = false;
        /// <summary>
        /// Both ranges hold start (x) and end (y) angles in degrees; the end may exceed 360 because
        /// only the start is wrapped.
        /// </summary>
        private Vector2 _greenZoneRange = new Vector2();
        private Vector2 _redZoneRange = new Vector2();
        /// <summary>
        /// A value of -1 means nothing is saved. `EnableRageMode` saves `bombType` only while the
        /// value is negative, and `DisableRageMode` does not reset it, so the first saved value
        /// persists until `SwitchProjectile` overwrites it.
        /// </summary>
        private int _mainProjectileActorOriginalProjectile = -1;
        private int _leftTurretOriginalProjectile = -1;
        private int _rightTurretOriginalProjectile = -1;

        #endregion

        #region Configurable action variables

        [Header("FixedShot Options")]
        public int PerfectShotQty = 5;
        public int ShotQty = 3;
        [Range(1f, 100f)]
        public float ShotQtyIncreasePercent = 25f;

        [Header("TimeWithVariableShots Options")]
        public float PerfectShootDuration = 3.0f;
        public float ShootDuration = 1.0f;
        [Range(1f, 100f)]
        public float ShootDurationIncreasePercent = 25f;

        public Color PerfectTextIndicatorColor = Color.yellow;
        public Color GoodTextIndicatorColor = Color.green;
        public Color MissTextIndicatorColor = Color.gray;

        #endregion

        #region Configurable ring variables

        [Range(1f, 360f)]
        public float RingGreenZoneSize = 70f;
        [Range(1f, 100f)]
        public float RingRedZonePercentFromGreenZone = 20f;
        /// <summary>
        /// Each combo step removes this percentage of the original zone sizes. At 10% the factor
        /// reaches zero at combo 10.
        /// </summary>
        [Range(1f, 99f)]
        public float RingGreenZoneShrinkPercent = 10f;
        /// <summary>
        /// Revolutions per minute. At 5 RPM the needle turns 5 × 360 / 60 = 30 degrees per second.
        /// </summary>
        public float RingNeedleRPM = 5f;
        [Range(1f, 100f)]
        public float RingNeedleRPMIncreasePercent = 10f;

        #endregion

        /// <summary>
        /// The universal shoot rate. Used by the player if the ShootActionMode is set to FixedShootsWithUniversalRate,
        /// or when no projectile is active.
        /// </summary>
        public float UniversalShootRate = 0.25f;

        #region Getters

        public bool ReadyToShoot
        {
            get { return _readyToShoot; }
        }

        public bool RageMode
        {
            get { return _rageMode; }
        }

        #endregion

        #region Property Getters

        /// <summary>
        /// The int cast truncates. With 5 shots and 25%, combo 1 gives 6.25, which becomes 6 shots;
        /// combo 2 gives 7.5, which becomes 7.
        /// </summary>
        private int _totalPerfectShotQty
        {
            get
            {
                return (int)(PerfectShotQty + (PerfectShotQty * (((ShotQtyIncreasePercent / 100) * _perfectCombo))));
            }
        }

        /// <summary>
        /// With 3 s and 25%, combo 2 gives 3 + 3 × 0.5 = 4.5 seconds.
        /// </summary>
        private float _totalPefectShootingDuration
        {
            get
            {
                return PerfectShootDuration + (PerfectShootDuration * (((ShootDurationIncreasePercent / 100) * _perfectCombo)));
            }
        }

        /// <summary>
        /// With the defaults, 70 − 14 = 56 degrees at combo 0; at combo 1 the shrink factor 0.9
        /// gives 50.4 degrees.
        /// </summary>
        private float _greenZoneTotalSize
        {
            get
            {
                return (RingGreenZoneSize - (RingGreenZoneSize * (RingRedZonePercentFromGreenZone / 100))) * (1 - (RingGreenZoneShrinkPercent / 100) * _perfectCombo);
            }
        }

        /// <summary>
        /// With the defaults, 70 × 0.2 = 14 degrees at combo 0 and 12.6 degrees at combo 1.
        /// </summary>
        private float _redZoneTotalSize
        {
            get
            {
                return (RingGreenZoneSize * (RingRedZonePercentFromGreenZone / 100)) * (1 - (RingGreenZoneShrinkPercent / 100) * _perfectCombo);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Starts the continuos firing.
        /// </summary>
        public void StartContinuosFiring()
        {
            // The main actor is used without a null check; only the turrets are optional here.
            MainProjectileActor.StartFiring();
            if (LeftTurretActor) {
                LeftTurretActor.StartFiring();

                // Turret output is started with damage display, damage multiplier, haptics and
                // shell display switched off on both turrets.
                LeftTurretActor.DisplayDamage = false;
                LeftTurretActor.AffectDamageWithMultiplier = false;
                LeftTurretActor.EnableActorHapticFeedback = false;
                LeftTurretActor.EnableShellDisplay = false;
            }
            if (RightTurretActor) {
                RightTurretActor.StartFiring();

                RightTurretActor.DisplayDamage = false;
                RightTurretActor.AffectDamageWithMultiplier = false;
                RightTurretActor.EnableActorHapticFeedback = false;
                RightTurretActor.EnableShellDisplay = false;
            }
        }

        /// <summary>
        /// Stops the continuos firing.
        /// </summary>
        public void StopContinuosFiring()
        {
            MainProjectileActor.StopFiring();
            if (LeftTurretActor) {
                LeftTurretActor.StopFiring();
            }
            if (RightTurretActor) {
                RightTurretActor.StopFiring();
            }
        }

        /// <summary>
        /// Enables the rage mode.
        /// </summary>
        /// <param name="projectile">bomb template.</param>
        /// <param name="turretProjectile">turret bomb template.</param>
        public void EnableRageMode(Gameplay.Weapons.GBExplodingProjectile projectile, Gameplay.Weapons.GBExplodingProjectile turretProjectile)
        {
            // -1 marks "not found"; the int overload then leaves that actor's projectile unchanged
            // but still enters rage mode.
            int _projectile = -1;
            int _turretProjectile = -1;

            if (MainProjectileActor)
            {
                for (int i = 0; i < MainProjectileActor.bombList.Length; i++)
                {
                    GBProjectileActor.projectile p = MainProjectileActor.bombList[i];
                    // Matches by prefab GameObject identity, not by name.
                    if (p.bombPrefab.gameObject == projectile.gameObject)
                    {
                        _projectile = i;
                        break;
                    }
                }
            }

            if (LeftTurretActor || RightTurretActor)
            {
                // Only one turret's list is searched (the left one when present), and the found
                // index is applied to both turrets by the int overload.
                GBProjectileActor actor = LeftTurretActor != null ? LeftTurretActor : RightTurretActor;

                for (int i = 0; i < actor.bombList.Length; i++)
                {
                    GBProjectileActor.projectile p = actor.bombList[i];
                    if (p.bombPrefab.gameObject == turretProjectile.gameObject)
                    {
                        _turretProjectile = i;
                        break;
                    }
                }
            }

            EnableRageMode(_projectile, _turretProjectile);
        }

        /// <summary>
        /// Enables the rage mode.
        /// </summary>
        /// <param name="projectileIndex">bomb template index.</param>
        /// <param name="turrentProjectileIndex">turret bomb template index.</param>
        public void EnableRageMode(int projectileIndex, int turrentProjectileIndex)
        {
            if (MainProjectileActor)
            {
                // Saves the pre-rage projectile only on first use, so repeated calls do not
                // overwrite it with a rage projectile.
                if (_mainProjectileActorOriginalProjectile < 0)
                {
                    _mainProjectileActorOriginalProjectile = MainProjectileActor.bombType;
                }

                // Out-of-range indices, including -1, are ignored and keep the current projectile.
                if (projectileIndex >= 0 && projectileIndex < MainProjectileActor.bombList.Length)
                {
                    MainProjectileActor.bombType = projectileIndex;
                }
            }

            if (LeftTurretActor)
            {
                if (_leftTurretOriginalProjectile < 0)
                {
                    _leftTurretOriginalProjectile = LeftTurretActor.bombType;
                }

                if (turrentProjectileIndex >= 0 && turrentProjectileIndex < LeftTurretActor.bombList.Length)
                {
                    LeftTurretActor.bombType = turrentProjectileIndex;
                }
            }

            if (RightTurretActor)
            {
                if (_rightTurretOriginalProjectile < 0)
                {
                    _rightTurretOriginalProjectile = RightTurretActor.bombType;
                }

                if (turrentProjectileIndex >= 0 && turrentProjectileIndex < RightTurretActor.bombList.Length)
                {
                    RightTurretActor.bombType = turrentProjectileIndex;
                }
            }

            // Set even if no index was applied; this stops `UpdateTurrets` from reselecting turret
            // projectiles.
            _rageMode = true;
        }

        /// <summary>
        /// Disables the rage mode.
        /// </summary>
        public void DisableRageMode()
        {
            // Returns early outside rage mode, so a stray call cannot overwrite projectiles chosen
            // by other code.
            if (!_rageMode)
            {
                return;
            }

            // The saved index is checked against the current list length before it is restored.
            if (MainProjectileActor && _mainProjectileActorOriginalProjectile >= 0 && _mainProjectileActorOriginalProjectile < MainProjectileActor.bombList.Length)
            {
                MainProjectileActor.bombType = _mainProjectileActorOriginalProjectile;
            }

            if (LeftTurretActor && _leftTurretOriginalProjectile >= 0 && _leftTurretOriginalProjectile < LeftTurretActor.bombList.Length)
            {
                LeftTurretActor.bombType = _leftTurretOriginalProjectile;
            }

            if (RightTurretActor && _rightTurretOriginalProjectile >= 0 && _rightTurretOriginalProjectile < RightTurretActor.bombList.Length)
            {
                RightTurretActor.bombType = _rightTurretOriginalProjectile;
            }

            _rageMode = false;
        }

        #region Shooter Methods

        /// <summary>
        /// Shoot using the configured shoot mode.
        /// </summary>
        /// <param name="qty">Quantity.</param>
        public void Shoot(int qty)
        {
            // Any exception, including a missing main actor, is logged here instead of reaching
            // `EvaluateRingAction`.
            try
            {
                if (!MainProjectileActor) {
                    throw new NullReferenceException ("No ProjectileActor assingned.");
                }

                // Falls back to the universal rate when no projectile is active.
                float turretShootingRate = MainProjectileActor.ActiveProjectile != null ? MainProjectileActor.ActiveProjectile.rapidFireCooldown : UniversalShootRate;
                float shootingRate = ShootActionMode == ShootActionModes.FixedShootsWithUniversalRate ? UniversalShootRate : turretShootingRate;

                StartCoroutine(DoShootByQty(qty, shootingRate));
            }
            catch (Exception ex)
            {
                Debug.LogError("PlayerActionManager => Unable to shoot. Cause: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts shooting for the specified duration.
        /// </summary>
        /// <param name="duration">Duration.</param>
        public void StartShooting(float duration)
        {
            // No readiness check is made here; `DoShootByTime` itself clears `_readyToShoot`.
            StartCoroutine(DoShootByTime(duration));
        }

        public void SwitchProjectile (string projectileName)
        {
            if (MainProjectileActor) {
                // The first entry whose name matches is used; if none matches, nothing changes.
                GBProjectileActor.projectile p = MainProjectileActor.bombList.FirstOrDefault (b => b.name == projectileName);
                if (p != null) {
                    MainProjectileActor.bombType = Array.IndexOf (MainProjectileActor.bombList, p);
                    // Also becomes the saved original, so a later `DisableRageMode` restores this
                    // choice instead of the earlier one.
                    _mainProjectileActorOriginalProjectile = MainProjectileActor.bombType;
                }
            }
        }

        #endregion

        #region MonoBehaviours

        private void Awake ()
        {
            // Needle speed is scaled by `Time.deltaTime`, so this frame cap does not change ring
            // timing.
            Application.targetFrameRate = 60;
        }

        private void Start ()
        {
            if (TriggerArea) {
                // Click evaluation follows the same readiness gate as the Space key.
                TriggerArea.onClick.AddListener (() => {
                    EvaluateRingAction ();
                });
            } else {
                Debug.LogWarning ("PlayerActionManager => No TriggerArea assigned. Won't be able to trigger shoot.");
            }
        }

        private void Update()
        {
            try
            {
                // Ring first, then turrets: an exception in the ring skips turret updates for that
                // frame.
                UpdateActionRing ();

                UpdateTurrets ();

                // Cleared only after both steps succeed, so a later failure is logged again.
                _printedErrorLog = false;
            }
            catch (Exception ex)
            {
                if (!_printedErrorLog) {
                    Debug.LogError ("PlayerActionManager => Unable to process update. Cause: " + ex.Message + "\n" + ex.StackTrace);
                    _printedErrorLog = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Updates the action ring and accept user input.
        /// </summary>
        private void UpdateActionRing()
        {
            try
            {
                // Ranges are recomputed every frame so that changes to combo or inspector values
                // take effect at once. The red zone starts where the green zone ends.
                _greenZoneRange.x = _greenZoneDegrees;
                _greenZoneRange.y = _greenZoneDegrees + _greenZoneTotalSize;

                _redZoneRange.x = _greenZoneRange.y;
                _redZoneRange.y = _redZoneRange.x + _redZoneTotalSize;

                // While a burst runs, the zones, needle and UI stay where they were at the moment
                // of the hit.
                if (!_readyToShoot)
                {
                    return;
                }

                // Drawn before the zone move and the needle advance below, so those changes appear
                // on the next frame.
                UpdateActionRingUI();

                if (_shouldMoveZones)
                {
                    // Moves the zone by 90 to 270 degrees. For example, a random value of 0.75
                    // gives 180 + 45 = 225 degrees.
                    _greenZoneDegrees += 180.0f + (UnityEngine.Random.value - 0.5f) * 180.0f;
                    _greenZoneDegrees %= 360.0f;
                    _shouldMoveZones = false;
                }

                if (Input.GetKeyDown(KeyCode.Space))
                {
                    EvaluateRingAction();
                }

                // Speed grows with combo. At 5 RPM and 10%, combo 2 gives 6 RPM, or 36 degrees per
                // second.
                _needleDegrees += (RingNeedleRPM + (RingNeedleRPM * (((RingNeedleRPMIncreasePercent / 100) * _perfectCombo)))) * (Time.deltaTime / 60) * 360.0f;
                _needleDegrees %= 360.0f;
            }
            catch (Exception ex)
            {
                // Rethrown so that `Update`'s catch does the logging.
                throw ex;
            }
        }

        /// <summary>
        /// Update the action ring UI
        /// </summary>
        private void UpdateActionRingUI()
        {
            try
            {
                // Missing references throw; `Update` catches them and logs once per failing run.
                if (!RingNeedle)
                {
                    throw new NullReferenceException("No RingNeedle assigned. Please assign it on the inspector.");
                }

                if (!RingGreenZone)
                {
                    throw new NullReferenceException("No RingGreenZone assinged. Please assign it on the inspector.");
                }

                if (!RingRedZone)
                {
                    throw new NullReferenceException("No RingRedZone assigned. Please assign it on the inspector.");
                }

                // Angles are negated around z, so increasing degrees turn the needle and zones the
                // opposite way from Unity's positive z rotation.
                RingNeedle.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -_needleDegrees);
                RingGreenZone.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -_greenZoneRange.x);
                RingGreenZone.fillMethod = Image.FillMethod.Radial360;
                // The fill is the zone's fraction of a full circle; for example, 56 degrees gives
                // about 0.156.
                RingGreenZone.fillAmount = _greenZoneTotalSize / 360.0f;
                RingRedZone.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -_redZoneRange.x);
                RingRedZone.fillMethod = Image.FillMethod.Radial360;
                RingRedZone.fillAmount = _redZoneTotalSize / 360.0f;

                if (PerfectTimesIndicator)
                {
                    // Hidden at combo 0 so no "0" is shown.
                    PerfectTimesIndicator.text = _perfectCombo > 0 ? string.Empty + _perfectCombo : string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Update turret target
        /// </summary>
        private void UpdateTurrets()
        {
            try
            {
                // Without an active block, turrets are neither shown, hidden, aimed nor given a
                // new projectile this frame.
                Gameplay.Blocks.Block target = Unify.Singleton<BlockLineManager>.Instance.CurrentActiveBlock;
                if (target != null)
                {
                    if (LeftTurretActor != null)
                    {
                        // A level below 0 hides the turret. For example, an effect of 4 gives
                        // level 2.
                        double turretLevel = Upgrade.GetEffect(UpgradeType.LeftTurret) - 2;

                        if (turretLevel < 0) {
                            if (LeftTurretActor.gameObject.activeSelf) {
                                LeftTurretActor.gameObject.SetActive (false);
                            }
                        } else {
                            if (!LeftTurretActor.gameObject.activeSelf) {
                                LeftTurretActor.gameObject.SetActive (true);
                            }

                            LeftTurretActor.transform.LookAt (target.transform);
                        }

                        // Skipped in rage mode so the rage projectile is not replaced every frame.
                        // Otherwise selection runs each frame, even while the turret is hidden.
                        if (!_rageMode)
                        {
                            bool needsFallback = true;
                            // With an empty whitelist the clamp yields -1, but the index is used
                            // only after the count check below. Level 2 picks entry 2, or the last
                            // entry if the list is shorter.
                            int upgradeIndex = Mathf.Clamp((int)turretLevel, 0, GunBreaker.Managers.WeaponManager.Instance.TurretProjectilesWhitelist.Count-1);
                            if(GunBreaker.Managers.WeaponManager.Instance.TurretProjectilesWhitelist.Count > 0)
                            {
                                Gameplay.Weapons.GBExplodingProjectile neededProjectile = GunBreaker.Managers.WeaponManager.Instance.TurretProjectilesWhitelist[upgradeIndex];

                                for (int i = 0; i < LeftTurretActor.bombList.Length; i++)
                                {
                                    GBProjectileActor.projectile p = LeftTurretActor.bombList[i];
                                    // Null entries are skipped; matching is by prefab GameObject
                                    // identity.
                                    if (p != null && p.bombPrefab.gameObject == neededProjectile.gameObject)
                                    {
                                        LeftTurretActor.bombType = i;
                                        needsFallback = false;
                                        break;
                                    }
                                }
                            }

                            //Default enable a projectile other than the blacklisted
                            if(needsFallback && LeftTurretActor.bombList.Length > 0)
                            {

                                // Copies the list so that blacklisted entries can be removed
                                // without changing the actor's own list.
                                List<GBProjectileActor.projectile> posibilities = LeftTurretActor.bombList.ToList();
                                List<GBProjectileActor.projectile> blackListed = new List<GBProjectileActor.projectile>();
                                if (GunBreaker.Managers.WeaponManager.Instance.TurrentProjectilesBlacklist.Count > 0)
                                {
                                    // Blacklist values are positions in `bombList`; out-of-range
                                    // positions give null and are ignored.
                                    foreach (int i in GunBreaker.Managers.WeaponManager.Instance.TurrentProjectilesBlacklist)
                                    {
                                        GBProjectileActor.projectile p = posibilities.ElementAtOrDefault(i);
                                        if (p != null)
                                        {
                                            blackListed.Add(p);
                                        }
                                    }

                                    foreach (GBProjectileActor.projectile p in blackListed)
                                    {
                                        posibilities.Remove(p);
                                    }
                                }
                                // The clamped id counts within the filtered list; the chosen
                                // entry is set by its index in the unfiltered bombList.
                                int id = Mathf.Clamp((int)turretLevel, 0, posibilities.Count - 1);
                                // If every entry is blacklisted, the lookup yields null and
                                // `IndexOf` returns -1, which becomes `bombType`.
                                LeftTurretActor.bombType = Array.IndexOf(LeftTurretActor.bombList, posibilities.ElementAtOrDefault(id));
                            }
                        }
                    }
                    // Mirrors the left-turret logic, driven by the right turret's own upgrade
                    // effect.
                    if (RightTurretActor != null)
                    {

                        double turretLevel = Upgrade.GetEffect(UpgradeType.RightTurret) - 2;

                        if (turretLevel < 0) {
                            if (RightTurretActor.gameObject.activeSelf) {
                                RightTurretActor.gameObject.SetActive (false);
                            }
                        } else {
                            if (!RightTurretActor.gameObject.activeSelf) {
                                RightTurretActor.gameObject.SetActive (true);
                            }
                            RightTurretActor.transform.LookAt (target.transform);
                        }

                        if (!_rageMode)
                        {
                            bool needsFallback = true;

                            // Same clamp and empty-list guard as for the left turret.
                            int upgradeIndex = Mathf.Clamp((int)turretLevel, 0, Unify.Singleton<WeaponManager>.Instance.TurretProjectilesWhitelist.Count - 1);
                            if (Unify.Singleton<WeaponManager>.Instance.TurretProjectilesWhitelist.Count > 0)
                            {
                                Gameplay.Weapons.GBExplodingProjectile neededProjectile = Unify.Singleton<WeaponManager>.Instance.TurretProjectilesWhitelist[upgradeIndex];

                                for (int i = 0; i < RightTurretActor.bombList.Length; i++)
                                {
                                    GBProjectileActor.projectile p = RightTurretActor.bombList[i];
                                    if (p != null && p.bombPrefab.gameObject == neededProjectile.gameObject)
                                    {
                                        RightTurretActor.bombType = i;
                                        needsFallback = false;
                                        break;
                                    }
                                }
                            }

                            //Default enable a projectile other than the blacklisted
                            if (needsFallback && RightTurretActor.bombList.Length > 0)
                            {

                                // Same blacklist filtering as for the left turret, so fallback
                                // choices for the two sides stay consistent.
                                List<GBProjectileActor.projectile> posibilities = RightTurretActor.bombList.ToList();
                                List<GBProjectileActor.projectile> blackListed = new List<GBProjectileActor.projectile>();
                                if (Unify.Singleton<WeaponManager>.Instance.TurrentProjectilesBlacklist.Count > 0)
                                {
                                    foreach (int i in Unify.Singleton<WeaponManager>.Instance.TurrentProjectilesBlacklist)
                                    {
                                        GBProjectileActor.projectile p = posibilities.ElementAtOrDefault(i);
                                        if (p != null)
                                        {
                                            blackListed.Add(p);
                                        }
                                    }

                                    foreach (GBProjectileActor.projectile p in blackListed)
                                    {
                                        posibilities.Remove(p);
                                    }
                                }
                                int id = Mathf.Clamp((int)turretLevel, 0, posibilities.Count - 1);
                                RightTurretActor.bombType = Array.IndexOf(RightTurretActor.bombList, posibilities.ElementAtOrDefault(id));
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Rethrown so that `Update` logs it once.
                throw ex;
            }
        }

        /// <summary>
        /// Evaluates the action ring and triggers the Player shooting.
        /// </summary>
        public void EvaluateRingAction()
        {
            // Hits are ignored while a burst runs.
            if (!_readyToShoot)
            {
                return;
            }

            // Angles become unit vectors so that `SignedAngle` returns the angle from the needle
            // to each zone end in the range -180..180.
            Vector2 needlePosition = new Vector2((float)Math.Cos(_needleDegrees * Mathf.Deg2Rad), (float)Math.Sin(_needleDegrees * Mathf.Deg2Rad));
            Vector2 greenZoneRangePosition = new Vector2((float)Math.Cos(_greenZoneRange.y * Mathf.Deg2Rad), (float)Math.Sin(_greenZoneRange.y * Mathf.Deg2Rad));
            Vector2 redZoneRangePosition = new Vector2((float)Math.Cos(_redZoneRange.y * Mathf.Deg2Rad), (float)Math.Sin(_redZoneRange.y * Mathf.Deg2Rad));
            // A positive result means the zone end lies counterclockwise ahead of the needle. The
            // needle is inside a zone when this value is below the zone's width.
            float angleDiferenceFromGreenZone = Vector2.SignedAngle(needlePosition, greenZoneRangePosition);
            float angleDiferenceFromRedZone = Vector2.SignedAngle(needlePosition, redZoneRangePosition);
            string text = string.Empty;
            Color color = Color.white;

            // Example: green 0–56, red 56–70, needle at 60 gives a red difference of 10, which is
            // below 14, so the hit is perfect. With the needle at 30 the red difference is 40, and
            // the green difference of 26 is below 56, so the hit is good.
            if (angleDiferenceFromRedZone >= 0 && angleDiferenceFromRedZone < Mathf.DeltaAngle(_redZoneRange.x, _redZoneRange.y))
            {
                _shouldMoveZones = true;
                // Incremented before the shot size is computed, so the first perfect hit already
                // gets one bonus step: 6 shots instead of 5 with the defaults.
                _perfectCombo += 1;

                if (ShootActionMode == ShootActionModes.TimeWithVariableShots)
                {
                    StartShooting(_totalPefectShootingDuration);
                }
                else
                {
                    Shoot(_totalPerfectShotQty);
                }
                
                text = "Perfect Shot!";
                color = PerfectTextIndicatorColor;
            }
            else if (angleDiferenceFromGreenZone >= 0 && angleDiferenceFromGreenZone < Mathf.DeltaAngle(_greenZoneRange.x, _greenZoneRange.y))
            {
                _shouldMoveZones = true;
                // A good hit fires the base amount and ends the combo.
                _perfectCombo = 0;

                if (ShootActionMode == ShootActionModes.TimeWithVariableShots)
                {
                    StartShooting(ShootDuration);
                }
                else
                {
                    Shoot(ShotQty);
                }
                
                text = "Nice Shot!";
                color = GoodTextIndicatorColor;
            }
            else
            {
                // A miss fires nothing and leaves the zones in place.
                _perfectCombo = 0;

                text = "Miss";
                color = MissTextIndicatorColor;
            }

            if (TextIndicatorPrefab)
            {
                // The prefab is checked for `AnimatedText` before anything is instantiated.
                AnimatedText textIndicatorComponent = TextIndicatorPrefab.GetComponent<AnimatedText>();
                if (textIndicatorComponent)
                {
                    GameObject instance = Instantiate(TextIndicatorPrefab);
                    // Local position, scale and rotation are reset after parenting so the text
                    // appears at the placeholder's origin.
                    instance.transform.SetParent(TextIndicatorsPlaceHolder);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localScale = TextIndicatorPrefab.transform.localScale;
                    instance.transform.localRotation = Quaternion.identity;

                    AnimatedText instanceTextIndicatorComponent = instance.GetComponent<AnimatedText>();
                    // If the component has no text target, the indicator still appears but keeps
                    // its prefab text.
                    if (instanceTextIndicatorComponent.TextComponent)
                    {
                        instanceTextIndicatorComponent.TextComponent.text = text;
                        instanceTextIndicatorComponent.TextComponent.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Shoots the coroutine that iterates as many times as qty param is.
        /// </summary>
        /// <returns>The coroutine IEnumerator.</returns>
        /// <param name="qty">Qty.</param>
        private IEnumerator DoShootByQty(int qty, float rate)
        {
            // A single shot is the one fired below, after which the ring is ready again at once;
            // more shots follow one rate apart.
            _readyToShoot = qty <= 1;

            // Quantities of 0 or less still fire the one shot below and leave the player ready.
            bool shooting = qty > 1;

            MainProjectileActor.Fire();

            // Counts the first shot. For example, qty 3 at a rate of 0.25 fires at 0, 0.25 and 0.5
            // s, and the player becomes ready at 0.5 s.
            int currentShots = 1;

            while (shooting)
            {
                yield return new WaitForSeconds(rate);

                MainProjectileActor.Fire();

                currentShots++;
                if (currentShots >= qty)
                {
                    shooting = false;
                    // Readiness returns with the last shot, not one rate interval after it.
                    _readyToShoot = true;
                }
            }
        }

        /// <summary>
        /// Shoots for the specified duration.
        /// </summary>
        /// <returns>The routine IEnumerator.</returns>
        /// <param name="duration">Duration.</param>
        private IEnumerator DoShootByTime(float duration)
        {
            _readyToShoot = false;

            bool shooting = true;

            // Fire stays on for the whole wait; the loop runs exactly once.
            MainProjectileActor.StartFiring();

            while (shooting)
            {
                yield return new WaitForSeconds(duration);

                MainProjectileActor.StopFiring();
                shooting = false;

                // Readiness returns as soon as firing stops, which unfreezes the ring.
                _readyToShoot = true;
            }
        }
    }
}
