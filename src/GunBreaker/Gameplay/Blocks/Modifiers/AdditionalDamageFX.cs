/*
 * Spawns hit effects when a block takes damage, going through DamageFXPrefabs in order and
 * limiting spawns with a cooldown that Update counts down each frame. Start resolves the anchor
 * once: the assigned one, else the first object tagged FindAnchorWithTag, else this object's own
 * transform. Each effect copies the anchor's placement, has every collider in it disabled, and can
 * be fitted to the damaged block's transform. Only ModifyDamageFX has a body; the other modifier
 * hooks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GunBreaker.Gameplay.Blocks.Modifiers
{
    public class AdditionalDamageFX : BaseBlockModifier
    {
        [Header("Warning: This script disables all colliders within the DamageFXPrefabs after instantiating.")]
        public List<GameObject> DamageFXPrefabs = new List<GameObject>();
        public Transform DamageFXAnchor;
        public string FindAnchorWithTag = string.Empty;
        public bool ParentToDamageFXAnchor;

        [Range(0f, 10f)] public float DamageFXDelay;
        int _currentDamageFXIndex;
        /// <summary>
        /// Starts at zero, so the first hit spawns at once; between hits it keeps falling below
        /// zero, which still counts as ready.
        /// </summary>
        float _timeToNextFXDelay;

        void Start()
        {
            if (!DamageFXAnchor)
            {
                if (!string.IsNullOrEmpty(FindAnchorWithTag))
                {
                    GameObject fxAnchorObj = GameObject.FindGameObjectWithTag(FindAnchorWithTag);
                    if (fxAnchorObj)
                    {
                        DamageFXAnchor = fxAnchorObj.transform;
                    }
                }

                if (!DamageFXAnchor)
                {
                    DamageFXAnchor = this.transform;
                }
            }

        }

        void Update()
        {
            _timeToNextFXDelay -= Time.deltaTime;
        }

        public override void ModifyDamage(ref float damage, Block sender)
        {
        }

        public override void ModifyDamageFX(ref float damage, Block sender)
        {
            // A destroyed sender gets no effect; a null sender still gets one, only without the
            // fit to the block.
            if (sender && sender.IsDestroyed)
                return;
            
            if (_timeToNextFXDelay <= 0f && DamageFXPrefabs.Count > 0)
            {
                // Wraps the index into the list, e.g. with 3 prefabs, index 3 becomes 0; this also
                // keeps it in range if the list shrinks while running.
                _currentDamageFXIndex = _currentDamageFXIndex % DamageFXPrefabs.Count;
                GameObject damageFXInst = Instantiate(DamageFXPrefabs[_currentDamageFXIndex]);

                if (ParentToDamageFXAnchor)
                {
                    damageFXInst.transform.SetParent(DamageFXAnchor);
                }

                damageFXInst.transform.position = DamageFXAnchor.transform.position;
                damageFXInst.transform.rotation = DamageFXAnchor.transform.rotation;
                // The anchor's local scale is copied as the effect's local scale, so a parented
                // effect is scaled twice by the anchor's chain.
                damageFXInst.transform.localScale = DamageFXAnchor.transform.localScale;

                //Disable child colliders
                var childColliders = damageFXInst.GetComponentsInChildren<Collider>();
                if(childColliders!=null)
                    foreach (var c in childColliders)
                    {
                        c.enabled = false;
                    }

                //Parent scale
                var particleBlockTF = damageFXInst.GetComponentInChildren<FX.ParticleBlockTransformHandler>();
                if (particleBlockTF && sender)
                {
                    particleBlockTF.ScaleTargets(sender.transform);
                }

                _currentDamageFXIndex++;
                // e.g. DamageFXDelay 0.5: hits within about 0.5 s of a spawn produce nothing; with
                // 0 every hit spawns.
                _timeToNextFXDelay = DamageFXDelay;
            }
        }

        public override void ModifyInitialHealth(ref float initialHP)
        {
            
        }

        public override void ModifyObject(Block sender)
        {
           
        }
    }
}
