/*
 * A block driven by an Animator. Setting NoDamage fires the Hide trigger when true and Show when
 * false. Color paints every MeshRenderer in the children instead of only the first one found.
 * Start applies AnimationSpeed before the base setup runs. InstantiateParticles plays the destroy
 * particle effect on demand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unify;
using GunBreaker.Gameplay.Blocks;
using GunBreaker.Managers;

namespace GunBreaker.Gameplay.Blocks
{
	public class AnimatedBlock : Block
	{
		public Animator Animator;

		const string ANIMATOR_SHOW = "Show";
		const string ANIMATOR_HIDE = "Hide";

		public float AnimationSpeed = 1;

        public override bool NoDamage
        {
            set
            {
                base.NoDamage = value;

				if (Animator)
					Animator.SetTrigger(value ? ANIMATOR_HIDE : ANIMATOR_SHOW);
            }
        }

        public override Color Color
        {
            get
            {
                // The first read samples the first child renderer's material colour through the
                // setter. That also applies it to all renderers.
                if (!_colorSampled)
                    Color = _meshRenderer.material.color;
                return _baseColor;
            }
            set
            {
                if (_baseColor != value || !_colorSampled)
                {
                    _baseColor = value;
                    foreach (MeshRenderer meshRenderer in _meshRenderers)
                    {
                        meshRenderer.material.color = _baseColor;
                    }
                    _colorSampled = true;
                }
            }
        }

        protected virtual List<MeshRenderer> _meshRenderers
        {
            get
            {
                // The children are searched on first use. If none are found, the search repeats on
                // every call.
                if (m_meshRenderers.Count == 0)
                {
                    m_meshRenderers = GetComponentsInChildren<MeshRenderer>().ToList();
                }
                return m_meshRenderers;
            }
        }

		protected List<MeshRenderer> m_meshRenderers = new List<MeshRenderer>();
		
		public void InstantiateParticles()
		{
			ProcessDestroyFX();
		}

		protected override void Start()
		{
			if ( Animator )
				Animator.speed = AnimationSpeed;

			base.Start();
		}
	}
}
