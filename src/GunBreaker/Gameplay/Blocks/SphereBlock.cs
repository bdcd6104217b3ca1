/*
 * A block that swells as it loses health and ends at MaxScale before it is removed. Each hit can
 * restart a color blink, then tweens the scale to a point between the starting scale and MaxScale,
 * chosen by ScaleIncreaseCurve from the share of health lost. On destroy it first tweens up to
 * MaxScale if smaller, then runs the base destroy, clears the tap hint preference, hides the hint
 * and sends a completed progression event carrying the coin count. A non-zero CustomOrientation
 * replaces any requested orientation.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using GunBreaker.Gameplay.Blocks.Modifiers;
using GameAnalyticsSDK;

namespace GunBreaker.Gameplay.Blocks
{
    public class SphereBlock : Block
    {
        public Vector3 CustomOrientation = new Vector3(90,0,0);

        [Header("Blink FX Properties")]
        public bool Blink;
        public Color BlinkColor;
        public float BlinkFadeTime;
        public AnimationCurve BlinkFadeGraph;
        
        [Header("Scale Properties")]
        public Vector3 MaxScale=new Vector3(2,2,2);
        public AnimationCurve ScaleIncreaseCurve=AnimationCurve.EaseInOut(0, 0, 1, 1);

        private Vector3 _initialScale;
        private Coroutine _blinkRoutine;
        public override void Orientate(Vector3 rotation)
        {
            if (CustomOrientation == Vector3.zero)
            {
                base.Orientate(rotation);
            }
            else
            {
                base.Orientate(CustomOrientation);
            }
        }

        protected override void Start()
        {
            // Captured before base.Start runs; ProcessDamageFX uses it as the start point of its
            // scale lerp.
            _initialScale = this.transform.localScale;
            base.Start();
        }

        void Update()
        {
            // The tap hint follows the sphere until its first destroy clears the key; a first run
            // has no key, so the hint shows.
            if (PlayerPrefs.GetInt("ShowTapHandWhiteCube", 1) != 0)
                CameraManager.I.ManageTapHand(transform);
        }

        protected override void ProcessBlockDestroy()
        {

            // Compares lengths, not axes, e.g. scale (1,1,3) has length about 3.32, below 3.46 for
            // (2,2,2), so it still tweens.
            if (this.transform.localScale.magnitude < MaxScale.magnitude)
            {
                // The real destroy waits for this 0.1 s tween to finish.
                transform.DOScale(MaxScale, 0.1f).OnComplete(DoBlockDestroy);
            }
            else
            {
                DoBlockDestroy();
            }
        }

        private void DoBlockDestroy()
        {
            base.ProcessBlockDestroy();
            PlayerPrefs.SetInt("ShowTapHandWhiteCube",0);
            CameraManager.I.TurnOffTapHand();
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "game", CoinsManager.I.Coins.ToString());
        }
        protected override void ProcessDestroyFX()
        {
            Instantiate(DestroyParticlesPrefab, this.transform.position, Quaternion.identity);

        }

        protected override void ProcessDamageFX(float damage)
        {
            if (Blink)
            {
                // Stops the running blink so two coroutines don't both write Color.
                if (_blinkRoutine != null)
                    StopCoroutine(_blinkRoutine);
                _blinkRoutine = StartCoroutine(DoBlink());
            }

            // e.g. 25 of 100 HP: ratio 0.25, curve read at 0.75; the default ease gives about
            // 0.84, so the scale goes 84% of the way to MaxScale.
            float hpRatio = Mathf.Clamp01(_currentHP / InitialHP);
            float graphRatio = ScaleIncreaseCurve.Evaluate(1f - hpRatio);
            Vector3 maxScaleAtCurve = Vector3.Lerp(_initialScale, MaxScale, graphRatio);
            transform.DOScale(maxScaleAtCurve, 0.1f);
        }

        IEnumerator DoBlink()
        {
            Color = BlinkColor;
            float blinkStartTime = Time.time;

            while (true)
            {
                float timePassed = Time.time - blinkStartTime;
                float ratioPassed = Mathf.Clamp01(timePassed / BlinkFadeTime);
                
                // The last color is the lerp at curve(1), which is the initial color only if
                // BlinkFadeGraph ends at 1.
                Color = Color.Lerp(BlinkColor, _InitialColor, BlinkFadeGraph.Evaluate(ratioPassed));

                // The check follows the color write, so the final blend is applied before the loop
                // ends.
                if (ratioPassed >= 1f)
                {
                    break;
                }

                yield return null;
            }

        }
    }
}
