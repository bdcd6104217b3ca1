using GunBreaker.Gameplay.Blocks;
using GunBreaker.Gameplay.Player;
using UnityEngine;

namespace GunBreaker.Gameplay.Weapons
{
    /// <summary>
    /// A shot that flies at its target block, damages it on arrival by the Power upgrade and
    /// leaves an explosion whose fragments pay coins.
    /// </summary>
    public class GBExplodingProjectile : MonoBehaviour
    {
        /// <summary>
        /// World units per second of scaled time.
        /// </summary>
        public float Speed = 50f;
        public ExplosionParticles ExplosionPrefab;

        Block _target;
        GBProjectileActor _actor;

        /// <summary>
        /// Sends the shot at target. The actor's flags decide the fury multiplier and the damage
        /// number.
        /// </summary>
        public void Launch(Block target, GBProjectileActor actor)
        {
            _target = target;
            _actor = actor;
        }

        void Update()
        {
            // A block that fell to an earlier shot (or was replaced) takes no more hits, so the
            // shot just disappears.
            if (_target == null || _target.IsDestroyed)
            {
                Destroy(gameObject);
                return;
            }

            // The block's current position is followed, so a block sliding forward is still hit.
            Vector3 targetPosition = _target.transform.position;
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, Speed * Time.deltaTime);

            if (transform.position == targetPosition)
            {
                Hit(targetPosition);
            }
        }

        void Hit(Vector3 position)
        {
            float damage = Upgrade.GetEffect(UpgradeType.Power);
            if (_actor.AffectDamageWithMultiplier)
            {
                damage *= PowerUpManager.I.damageMultipliyer;
            }

            // Damage can destroy the block at once, so the position was taken before.
            float dealt = _target.Damage(damage);

            if (_actor.DisplayDamage && dealt > 0 && FloatingText.instance)
            {
                FloatingText.instance.InitializeScriptableText(position, "-" + dealt.ToString("0"));
            }

            // The explosion plays at the game's particle speed (faster while boosted).
            ExplosionParticles explosion = Instantiate(ExplosionPrefab, position, Quaternion.identity);
            explosion.SetSimulationSpeed(SpeedManager.I.particleSpeedMultipliyer);

            Destroy(gameObject);
        }
    }
}
