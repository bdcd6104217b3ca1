/*
 * Declares the four hooks every block modifier component must fill in: adjusting initial health,
 * damage, damage effects, and the block object itself.
 */
using UnityEngine;

namespace GunBreaker.Gameplay.Blocks.Modifiers
{
    public abstract class BaseBlockModifier : MonoBehaviour
    {
        public abstract void ModifyInitialHealth(ref float initialHP);
        public abstract void ModifyDamage(ref float damage, Block sender);
        public abstract void ModifyDamageFX(ref float damage, Block sender);
        public abstract void ModifyObject(Block sender);
    }

}
