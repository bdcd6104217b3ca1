using System;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Gameplay.Weapons;
using GunBreaker.Managers;
using Unify;
using UnityEngine;

namespace GunBreaker.Gameplay.Player
{
    /// <summary>
    /// Launches the active projectile at the line's active block, one shot at a time or
    /// continuously at the projectile's fire rate.
    /// </summary>
    public class GBProjectileActor : MonoBehaviour
    {
        /// <summary>
        /// A projectile preset: the shot prefab and the time between two rapid-fire shots.
        /// </summary>
        [Serializable]
        public class projectile
        {
            public string name;
            public GBExplodingProjectile bombPrefab;
            public float rapidFireCooldown;
        }

        public projectile[] bombList;
        /// <summary>
        /// Index of the active projectile in bombList.
        /// </summary>
        public int bombType = 0;

        [Header("Shot Options")]
        public bool AffectDamageWithMultiplier = true;
        public bool DisplayDamage = true;
        public bool EnableActorHapticFeedback = true;
        /// <summary>
        /// Kept for the scene's settings: this actor has no shell to eject.
        /// </summary>
        public bool EnableShellDisplay = true;

        bool _firing = false;
        float _timeToNextShot = 0;

        /// <summary>
        /// The projectile bombType points at, or null when it points outside bombList.
        /// </summary>
        public projectile ActiveProjectile
        {
            get { return bombType >= 0 && bombType < bombList.Length ? bombList[bombType] : null; }
        }

        /// <summary>
        /// Starts rapid fire; the first shot leaves on the next frame. Calling it while firing
        /// keeps the current rhythm.
        /// </summary>
        public void StartFiring()
        {
            if (!_firing)
            {
                _firing = true;
                _timeToNextShot = 0;
            }
        }

        public void StopFiring()
        {
            _firing = false;
        }

        /// <summary>
        /// Fires one shot of the active projectile at the current active block. Does nothing while
        /// the line has no active block.
        /// </summary>
        public void Fire()
        {
            Block target = Unify.Singleton<BlockLineManager>.Instance.CurrentActiveBlock;
            if (target == null || ActiveProjectile == null)
            {
                return;
            }

            GBExplodingProjectile shot = Instantiate(ActiveProjectile.bombPrefab, transform.position, transform.rotation);
            shot.Launch(target, this);

            if (EnableActorHapticFeedback && Toolbox.Instance.ResolveComponent<DeviceManager>().EnableHaptics)
            {
                iOSHapticFeedback.Instance.Trigger(WeaponManager.Instance.OnFireHaptic);
            }
        }

        void Update()
        {
            if (!_firing || ActiveProjectile == null)
            {
                return;
            }

            // Scaled time, so SpeedManager's boost speeds the fire up through the time scale; fury
            // divides the cooldown by its fire-rate multiplier. Example: 0.3 s with a multiplier
            // of 3 gives a shot every 0.1 s.
            float cooldown = ActiveProjectile.rapidFireCooldown / PowerUpManager.I.fireRateMultipliyer;

            _timeToNextShot -= Time.deltaTime;

            // A cooldown shorter than the frame fires several shots in that frame, so the rate
            // does not depend on the frame rate. A cooldown of 0 fires once per frame.
            while (_timeToNextShot <= 0)
            {
                Fire();
                if (cooldown <= 0)
                {
                    _timeToNextShot = 0;
                    break;
                }
                _timeToNextShot += cooldown;
            }
        }
    }
}
