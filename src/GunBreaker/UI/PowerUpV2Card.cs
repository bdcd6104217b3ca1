/*
 * Upgrade card whose effect label reads BuyPowerUpLabel at level 1 and otherwise formats
 * EffectLabelTemplate with one less than the level, e.g. level 4 shows 3.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace GunBreaker.UI
{
    public class PowerUpV2Card : Upgrade
    {
        public string BuyPowerUpLabel = "BUY POWERUP";

        protected override void UpdateUI()
        {
            base.UpdateUI();
            if (currentLevel == 1)
            {
                EffectText.text = BuyPowerUpLabel;
            }
            else
            {
                EffectText.text = string.Format(EffectLabelTemplate, (currentLevel -1));
            }
        }
    }
}
