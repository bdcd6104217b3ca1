/*
 * Resizes a block for the current level when the block passes itself to ModifyObject. With a
 * non-empty ScaleSettingsForLevel it applies the entry for the level and may shift the block
 * through a new pivot parent; with an empty list it grows the block's existing scale linearly per
 * level, capped per axis at AutoMaxScale. The damage, damage effect and health hooks do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GunBreaker.Gameplay.Blocks.Modifiers
{
    public class BlockScaler : BaseBlockModifier
    {
        [Header("Pre-defined scales per level. The element at 0 represents level 1.")]
        public List<BlockScaleMeta> ScaleSettingsForLevel = new List<BlockScaleMeta>();
        [System.Serializable]
        public class BlockScaleMeta
        {
            public Vector3 Scale;
            public Vector3 PositionOffset;
        }

        [Header("Auto scale per level.")]
        public Vector3 AutoScaleIncreasePerLevel;
        public Vector3 AutoMaxScale = new Vector3(3f, 3f, 3f);
        
        public override void ModifyDamage(ref float damage, Block sender)
        {
            
        }

        public override void ModifyDamageFX(ref float damage, Block sender)
        {
            
        }

        public override void ModifyInitialHealth(ref float initialHP)
        {
            
        }

        public override void ModifyObject(Block sender)
        {
            if (ScaleSettingsForLevel.Count > 0)
            {
                // The level is used directly as the index and clamped to the list, e.g. with 4
                // entries, level 7 picks index 3 and level 0 picks index 0.
                int currentLevel = Mathf.Clamp(LevelsManager.I.CurrentLevel, 0, ScaleSettingsForLevel.Count-1);
                var meta = ScaleSettingsForLevel[currentLevel];
                sender.transform.localScale = meta.Scale;

                //Position
                if (meta.PositionOffset != Vector3.zero)
                {
                    // The pivot parent takes over the block's old local position and rotation, so
                    // the block then sits at the parent's origin and the offset is measured from
                    // there.
                    GameObject parentForPivoting = new GameObject(sender.name + "<PivotParent>");
                    parentForPivoting.transform.SetParent(sender.transform.parent);
                    parentForPivoting.transform.localPosition = sender.transform.localPosition;
                    parentForPivoting.transform.localRotation = sender.transform.localRotation;
                    sender.transform.parent = parentForPivoting.transform;

                    sender.transform.localPosition = Vector3.zero;
                    sender.transform.localRotation = Quaternion.identity;

                    sender.ParentForPivoting = parentForPivoting.transform;
                    // Stores the pivot parent on the block and sets its
                    // DestroyParentForPivotingOnDestroy flag.
                    sender.DestroyParentForPivotingOnDestroy = true;
                    
                    // The offset moves along the block's own axes, so a rotated block is shifted
                    // along its rotated axes.
                    sender.transform.Translate(meta.PositionOffset, Space.Self);
                }
            }
            else if (LevelsManager.I.CurrentLevel > 0)
            {
                // Grows linearly, e.g. increase (0.1,0.1,0.1) at level 4 adds 0.4 on each axis, up
                // to AutoMaxScale on each axis.
                sender.transform.localScale = Vector3.Min(sender.transform.localScale +
                                              AutoScaleIncreasePerLevel*LevelsManager.I.CurrentLevel, AutoMaxScale);
            }
        }
    }

}
