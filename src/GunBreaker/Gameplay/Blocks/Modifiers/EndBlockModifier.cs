/*
 * Makes a block tougher as levels rise and while fury is active: initial health grows by
 * HPPercentIncreaseByLevel for each level, and during fury only the extra damage that fury adds is
 * cut by FuryDamageResist. Its other hooks and Start and Update are empty.
 */
using GunBreaker.Gameplay.Blocks.Modifiers;
using UnityEngine;

namespace GunBreaker.Gameplay.Blocks.Modifiers
{
public class EndBlockModifier : BaseBlockModifier
{
    [Range(0f, 1f)]
    public float HPPercentIncreaseByLevel = 0.025f;

    public override void ModifyInitialHealth(ref float initialHP)
    {
        // e.g. 100 HP at level 8 with 0.025: 100 + 100 × 8 × 0.025 = 120.
        initialHP = initialHP + (initialHP * LevelsManager.I.CurrentLevel * HPPercentIncreaseByLevel);
    }

    public override void ModifyDamage(ref float damage, Block sender)
    {
        if (PowerUpManager.I.furyPowerUpOn)
        {
            // Splits the hit into base and fury parts, e.g. damage 30, multiplier 3, resist 0.5:
            // base 10, fury part 20 cut to 10, total 20.
            float damageWithoutFury = damage / PowerUpManager.I.damageMultipliyer;
            float damageWithFury = damage - damageWithoutFury;
            damageWithFury *= 1 - PowerUpManager.I.FuryDamageResist;
            damage = damageWithoutFury + damageWithFury;

        }
    }

    public override void ModifyDamageFX(ref float damage, Block sender)
    {

    }

    void Start()
    {
        
    }

	void Update()
    {
	
	}

    public override void ModifyObject(Block sender)
    {
        
    }
}
}
