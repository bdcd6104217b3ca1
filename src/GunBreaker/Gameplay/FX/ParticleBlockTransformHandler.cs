/*
 * Fits parts of an effect to a block: for each TransformMeta, ScaleTargets can snap the Target to
 * the block's world position and rotation, and sets its local scale from the block's local scale
 * by one of four methods, multiplied by ScaleRatio. Entries are handled one by one; an exception
 * on one, such as an unset Target, is logged and the loop goes on to the next. Start and Update
 * are empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GunBreaker.Gameplay.FX
{
    public class ParticleBlockTransformHandler : MonoBehaviour
    {
        public List<TransformMeta> TransformMetas;

        [Serializable]
        public class TransformMeta
        {
            public GameObject Target;
            public ScaleMethods ScaleMethods;
            public bool AlignToBlockPosition;
            public bool AlignToBlockRotation;
            /// <summary>
            /// Multiplies whichever scale the method produces; 1 keeps it unchanged.
            /// </summary>
            public float ScaleRatio = 1f;
        }

        /// <summary>
        /// For a block scale of (1,2,4): same components gives (1,2,4), min gives 1 on every axis,
        /// max gives 4, and magnitude gives about 4.58, each times ScaleRatio.
        /// </summary>
        public enum ScaleMethods
        {
            SameAsBlockScaleComponents,
            MinBlockScaleComponent,
            MaxBlockScaleComponent,
            BlockScaleMagnitude
        }

        public void ScaleTargets(Transform blockReference)
        {
            foreach (var meta in TransformMetas)
            {
                try
                {
                    //Align position
                    if (meta.AlignToBlockPosition)
                    {
                        // Position and rotation are matched in world space, while scale below is
                        // copied from the block's local scale.
                        meta.Target.transform.position = blockReference.transform.position;
                    }
                    //Align rotation
                    if (meta.AlignToBlockRotation)
                    {
                        meta.Target.transform.rotation = blockReference.transform.rotation;
                    }
                    //Align scale
                    switch (meta.ScaleMethods)
                    {
                        case ScaleMethods.SameAsBlockScaleComponents:
                        {
                            // The only method that keeps the block's proportions; the others give
                            // a uniform scale.
                            meta.Target.transform.localScale = new Vector3(
                                blockReference.transform.localScale.x * meta.ScaleRatio,
                                blockReference.transform.localScale.y * meta.ScaleRatio,
                                blockReference.transform.localScale.z * meta.ScaleRatio);
                            break;
                        }
                        case ScaleMethods.BlockScaleMagnitude:
                        {
                            // A unit block (1,1,1) has length about 1.73, so this method makes
                            // effects larger than the others for the same block.
                            float refScale = blockReference.localScale.magnitude;
                            meta.Target.transform.localScale = new Vector3(
                                refScale * meta.ScaleRatio,
                                refScale * meta.ScaleRatio,
                                refScale * meta.ScaleRatio);
                            break;
                        }
                        case ScaleMethods.MinBlockScaleComponent:
                        {
                            float refScale = Mathf.Min(blockReference.transform.localScale.x,
                                blockReference.transform.localScale.y, blockReference.transform.localScale.z);
                            meta.Target.transform.localScale = new Vector3(
                                refScale * meta.ScaleRatio,
                                refScale * meta.ScaleRatio,
                                refScale * meta.ScaleRatio);
                            break;
                        }
                        case ScaleMethods.MaxBlockScaleComponent:
                        {
                            float refScale = Mathf.Max(blockReference.transform.localScale.x,
                                blockReference.transform.localScale.y, blockReference.transform.localScale.z);
                            meta.Target.transform.localScale = new Vector3(
                                refScale * meta.ScaleRatio,
                                refScale * meta.ScaleRatio,
                                refScale * meta.ScaleRatio);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // The log carries neither the exception nor the failing entry, and earlier
                    // steps of that entry stay applied.
                    Debug.LogError("ParticleBlockTransformHandler => Error while setting up transform");
                }
            }
        }

        void Start()
        {

        }

        void Update()
        {

        }
    }
}
