/*
 * Handles this block's destruction: haptics fire only when the device manager has haptics on,
 * destroy effects play, and then a new block may be spawned from the SubBlock prefab in its place.
 * The new block gets the same parent and local position and rotation, is tinted with
 * SubBlockColor, and is reported through the sub-block creation callback. The destroy callback is
 * raised only when nothing was spawned. The block's own game object is destroyed in every case.
 */
using UnityEngine;
using UnityEngine.UI;
using GunBreaker.Managers;
using Unify;

namespace GunBreaker.Gameplay.Blocks
{
    public class BlockWithSubBlock : Block
    {

        public GameObject SubBlock;
        public Color SubBlockColor = Color.white;
        protected override void ProcessBlockDestroy()
        {
            if (Toolbox.Instance.ResolveComponent<DeviceManager>().EnableHaptics)
            {
                iOSHapticFeedback.Instance.Trigger(WeaponManager.Instance.OnTargetExplodesHaptic);
            }

            ProcessDestroyFX();

            //try instantiate sub-block
            bool subBlockInstantiated = false;
            if (SubBlock)
            {
                // The prefab must hold a Block somewhere in its children; a prefab without one
                // spawns nothing, and the code falls through to the plain destroy callback.
                Block b = SubBlock.GetComponentInChildren<Block>();
                if (b)
                {
                    GameObject newBlockHolder =
                        Object.Instantiate(SubBlock, this.transform.parent);
                    newBlockHolder.transform.localPosition = this.transform.localPosition;
                    newBlockHolder.transform.localRotation = this.transform.localRotation;
                    // Scale is reset to one, not copied from this block, so the new block keeps no
                    // size changes made to the old one.
                    newBlockHolder.transform.localScale = Vector3.one;

                    Block newBlock = newBlockHolder.GetComponentInChildren<Block>();
                    newBlock.Color = SubBlockColor;

                    if (_onSubBlockCreation != null)
                        _onSubBlockCreation.Invoke(this, newBlock);

                    subBlockInstantiated = true;
                }
            }
            // Listeners get either the creation callback or the destroy callback for one
            // destruction, never both.
            if (!subBlockInstantiated)
                if (_onBlockDestroy != null)
                    _onBlockDestroy.Invoke(this);

            Object.Destroy(this.gameObject);
        }
    }
}
