/*
 * A base destructible block. In Start it sets up HP, restoring a damaged state when MaxHP exceeds
 * InitialHP. It takes damage through its modifier list and tints toward a damage colour as HP
 * drops. At zero HP it raises events, plays particles and destroys itself or its pivot parent.
 * Each modifier stage can be switched off through ModifiersToDisable. Damage is refused while the
 * block is destroyed, NoDamage is set, or a Move tween is running.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Unify;
using GunBreaker.Gameplay.Blocks.Modifiers;
using GunBreaker.Managers;

namespace GunBreaker.Gameplay.Blocks
{
    public class Block : MonoBehaviour
    {
        [Header("Warning: This ID must be unique across the different block prefabs.")]
        public int IDType;
        [Header("Block Properties")]
        public float InitialHP;
        /// <summary>
        /// -1 means unset, and Start sets it to InitialHP after the InitialHP modifiers. Set it above
        /// InitialHP to restore a damaged block.
        /// </summary>
        [HideInInspector]
        public float MaxHP = -1;
        
        public Color DamageFXBaseColor = Color.white;
        /// <summary>
        /// A fraction of InitialHP: tinting happens only while current HP is below it.
        /// </summary>
        [Range(0, 1)]
        public float DamageFXThreshold;
        [Range(0, 1)]
        public float DamageFXColorStrenght = 1;

        public AnimationCurve DamageFXColorCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        
        [HideInInspector]
        public Transform ParentForPivoting; // it can be filled at runtime, or manually via editor
        [HideInInspector]
        public bool DestroyParentForPivotingOnDestroy;

        public List<BaseBlockModifier> Modifiers = new List<BaseBlockModifier>();
        public List<BlockModifierTypes> ModifiersToDisable = new List<BlockModifierTypes>();

        #region Events

        protected BlockEvent _onBlockCreation;
        public event BlockEvent OnBlockCreation {
            // Removing before adding means a handler subscribed repeatedly is called once.
            add { _onBlockCreation -= value; _onBlockCreation += value; }
            remove { _onBlockCreation -= value; }
        }
        protected BlockSubBlockEvent _onSubBlockCreation;
        public event BlockSubBlockEvent OnSubBlockCreation
        {
            add { _onSubBlockCreation -= value; _onSubBlockCreation += value; }
            remove { _onSubBlockCreation -= value; }
        }
        protected BlockEvent _onBlockAfterDamageFX;
        public event BlockEvent OnBlockAfterDamageFX {
            add { _onBlockAfterDamageFX -= value; _onBlockAfterDamageFX += value; }
            remove { _onBlockAfterDamageFX -= value; }
        }
        protected BlockEvent _onBlockHPRunOut;
        public event BlockEvent OnBlockHPRunOut{
            add { _onBlockHPRunOut -= value; _onBlockHPRunOut += value; }
            remove { _onBlockHPRunOut -= value; }
        }
        protected BlockEvent _onBlockDestroy;
        public event BlockEvent OnBlockDestroy {
            add { _onBlockDestroy -= value; _onBlockDestroy += value; }
            remove { _onBlockDestroy -= value; }
        }

        #endregion

        bool _noDamage;
        public virtual bool NoDamage
        {
            get { return _noDamage; }
            set
            {
                _noDamage = value;
            }
        }
        
        #region Properties

        virtual public Color Color
        {
            // The first read samples the renderer's material colour. The setter writes the
            // material only when the colour changes or hasn't been sampled yet.
            get { if (!_colorSampled) Color = _meshRenderer.material.color; return _baseColor; }
            set { if (_baseColor != value || !_colorSampled) {
                    _baseColor = value; _meshRenderer.material.color = _baseColor; _colorSampled = true; }
            }
        }

        /// <summary>
        /// The colour the block had before any damage tint.
        /// </summary>
        public Color InitialColor
        {
            get { return _InitialColor; }
        }

        public Color DamageFXColor
        {
            // Initial red, white base and strength 0.5 give a pink halfway between them.
            get { return Color.Lerp(_InitialColor, DamageFXBaseColor, DamageFXColorStrenght); }
        }

        protected float _currentHP = 1;
        public float CurrentHP{get{return _currentHP;}}

        /// <summary>
        /// _currentHP starts at 1, so a block doesn't count as destroyed before Start sets its HP.
        /// </summary>
        public bool IsDestroyed{get { return _currentHP <= 0; }}
        #endregion

        protected virtual MeshRenderer _meshRenderer
        {
            get
            {
                if (!m_meshRenderer)
                {
                    m_meshRenderer = GetComponentInChildren<MeshRenderer>();
                }
                return m_meshRenderer;
            }
        }
        protected MeshRenderer m_meshRenderer;
        protected bool _colorSampled = false;

        #region Color

        protected Color _baseColor = Color.white;
        protected virtual Color _InitialColor
        {
            get
            {
                // Captured on the first read and fixed after that, so the value is the colour as
                // it was at that moment.
                if (!_initialColorSampled)
                {
                    m_InitialColor = Color;
                    _initialColorSampled = true;
                }
                return m_InitialColor;
            }
        }
        protected Color m_InitialColor = Color.white;
        protected bool _initialColorSampled = false;

        #endregion


        #region Rotation.

        public virtual void Orientate(Vector3 rotation)
        {
            Transform theTransform = ParentForPivoting ? ParentForPivoting : transform;

            theTransform.rotation = Quaternion.Euler(rotation);
        }

        #endregion

        #region Start/Damage

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            // Reading _InitialColor here captures the untinted colour before ProcessDamageFX below
            // can change Color.
            Debug.Log("Block Initial Color: " + _InitialColor);
            if ( MaxHP < 0 )
                MaxHP = InitialHP;

            // Object modifiers run before _damageDealt is computed, so any change they make to
            // MaxHP or InitialHP is counted.
            if (!ModifiersToDisable.Contains(BlockModifierTypes.ObjectModifier))
            {
                foreach (var _modifier in Modifiers)
                {
                    if (_modifier)
                        _modifier.ModifyObject(this);
                }
            }

            // Restore case: MaxHP 100 and InitialHP 40 give damageDealt 60 and current HP 40, and
            // InitialHP becomes 100. When MaxHP was unset, the result is 0 and the initial-HP
            // modifiers below apply instead.
            _damageDealt = MaxHP - InitialHP;

            // new block map position system - preserve HP and color
            if (_damageDealt > 0)
            {
                _currentHP = InitialHP;

                InitialHP = MaxHP;
            }
            else
            {
                if (!ModifiersToDisable.Contains(BlockModifierTypes.InitialHPModifier))
                {
                    foreach (var _modifier in Modifiers)
                    {
                        if (_modifier)
                            _modifier.ModifyInitialHealth(ref InitialHP);
                    }
                }

                _currentHP = InitialHP;
                MaxHP = InitialHP;
            }

            // For a restored block with threshold 0.5, 40 < 100 × 0.5, so the tint is applied
            // straight away.
            if (_currentHP < InitialHP * DamageFXThreshold)
                ProcessDamageFX(_damageDealt);

            if(_onBlockCreation != null)
                _onBlockCreation(this);
        }

        protected float _damageDealt;
        protected bool _moving;

        /// <summary>
        /// Returns the damage after modifiers, not clamped to the HP left: HP 10 and 25 damage
        /// leave HP at -15 and return 25. The order is modify, subtract, tint, FX modifiers, the
        /// after-FX event, then the run-out check.
        /// </summary>
        public virtual float Damage(float damage)
        {
            if (IsDestroyed || NoDamage || _moving)
                return 0;

            damage = ModifyDamage(damage);

            _currentHP -= damage;
            _damageDealt += damage;

            if (_currentHP < InitialHP * DamageFXThreshold)
                ProcessDamageFX(damage);

            ModifyDamageFX(damage);
            
            if(_onBlockAfterDamageFX != null)
                _onBlockAfterDamageFX(this);

            if (_currentHP <= 0)
                ProcessBlockHPRunOut();

            return damage;
        }

        protected virtual float ModifyDamage(float damage )
        {
            if (!ModifiersToDisable.Contains(BlockModifierTypes.DamageModifier))
            {
                foreach (var _modifier in Modifiers)
                {
                    if (_modifier)
                        _modifier.ModifyDamage(ref damage, this);
                }
            }

            return damage;
        }

        protected virtual void ProcessDamageFX(float damage)
        {
            // MaxHP 100 and HP 25 give a ratio of 0.25, so the curve is read at 0.75, about 0.84
            // on the default ease. The lerp starts from the current, already tinted Color, so the
            // tint builds up over successive hits.
            float ratio = Mathf.Clamp01(_currentHP / MaxHP);

            float curvePosition = DamageFXColorCurve.Evaluate(1 - ratio);

            Color = Color.Lerp(Color, DamageFXColor, curvePosition);
        }

        protected virtual void ModifyDamageFX(float damage)
        {
            if (!ModifiersToDisable.Contains(BlockModifierTypes.DamageFXModifier))
            {
                foreach (var _modifier in Modifiers)
                {
                    if (_modifier)
                        _modifier.ModifyDamageFX(ref damage, this);
                }
            }
        }

        protected virtual void ProcessBlockHPRunOut()
        {
            if(_onBlockHPRunOut != null)
                _onBlockHPRunOut(this);

            // The run-out event fires before the destroy steps, while the object still exists.
            ProcessBlockDestroy();
        }

        protected virtual void ProcessBlockDestroy()
        {
            if (Toolbox.Instance.ResolveComponent<DeviceManager>().EnableHaptics)
                iOSHapticFeedback.Instance.Trigger(WeaponManager.Instance.OnTargetExplodesHaptic);

            ProcessDestroyFX();

            if(_onBlockDestroy != null)
                _onBlockDestroy(this);
            
            // The pivot parent is destroyed only when it is set and the flag is on. Otherwise only
            // this object goes. The destroy event handlers run before this.
            GameObject theGameObject = ParentForPivoting && DestroyParentForPivotingOnDestroy ? ParentForPivoting.gameObject : gameObject;
            DestroyImmediate(theGameObject);
        }

        protected virtual void ProcessDestroyFX()
        {
            ParticleSystem ps = Instantiate(DestroyParticlesPrefab, transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
            ParticleSystem.ColorOverLifetimeModule psCol = ps.colorOverLifetime;
            Gradient grad = psCol.color.gradient;
            GradientColorKey[] gradColors = grad.colorKeys;
            GradientAlphaKey[] gradAlphas = grad.alphaKeys;
            // The final gradient key uses the untinted initial colour rather than the current
            // tint.
            gradColors[gradColors.Length - 1].color = _InitialColor;
            
            grad.SetKeys(gradColors, gradAlphas);

            psCol.color = grad;
        }
        
        public enum BlockModifierTypes
        {
            ObjectModifier,
            InitialHPModifier,
            DamageModifier,
            DamageFXModifier
        }

        #endregion

        #region Movement

        public GameObject DestroyParticlesPrefab;
        public AnimationCurve MovementEase;

        Tween _moveTween;

        public void ClearAnimation()
        {
            _moveTween = null;
        }

        /// <summary>
        /// _moving blocks Damage until the tween completes. The tween lasts 1 / speed seconds, so
        /// speed 4 gives 0.25 s, and it moves the pivot parent when there is one.
        /// </summary>
        public void Move(Vector3 movement, float speed)
        {
            _moving = true;

            Transform theTransform = ParentForPivoting ? ParentForPivoting : transform;

            _moveTween = theTransform.DOBlendableLocalMoveBy(movement, 1 / speed).SetEase(MovementEase).OnComplete(() =>
            {
                _moving = false;
            });
        }

        #endregion
    }
}
