/*
 * Upgrade card: level 1 shows BuyTorretLabel, later levels format EffectLabelTemplate with
 * currentLevel - 1, e.g. level 2 shows 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GunBreaker.UI
{
    public class TurretCard : Upgrade
    {
        public string BuyTorretLabel = "BUY TURRET";

        protected override void UpdateUI()
        {
            base.UpdateUI();
            if (currentLevel == 1)
            {
                EffectText.text = BuyTorretLabel;
            }
            else
            {
                EffectText.text = string.Format(EffectLabelTemplate, (currentLevel - 1));
            }
        }
    }
}
