/*
 * Represents one block in a row built by CubeSpawner. It takes damage only when it is the front
 * cube and no move tween is playing. As its HP falls below a fraction of its starting HP, it tints
 * toward white. When HP runs out it sends out particles in its own colour, may spawn a white cube,
 * asks the spawner to slide the row forward, and destroys itself at once. Move and ClearAnimation
 * set and clear the tween that gates damage.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Unify;
using GunBreaker.Managers;

[Obsolete("Deprecated: Please use Block component instead.")]
public class Cube : MonoBehaviour
{
    [HideInInspector] public double HP;
    public float WhitePercentRemaining;
    public int WhiteHits;
    [HideInInspector] public float MovementSpeed;
    public float MovementDelay;
    public GameObject ParticlesPrefab;
    [HideInInspector] public CubeSpawner CubeSpawner;
    [HideInInspector] public bool LastCube;

    public GameObject WhiteCubePrefab;
    public AnimationCurve MovementEase;
    
    /// <summary>
    /// Set by the spawner only for index 0. It lets the first cube take hits before any move tween
    /// exists.
    /// </summary>
    internal bool FirstCube;

    /// <summary>
    /// Null until Move runs and again after ClearAnimation. While it is null, a cube that is not
    /// first rejects damage.
    /// </summary>
    Tween moveTween;
    MeshRenderer renderer;
    double startHP;
    Color startColor;

    int lastHits = -1;
    
    void Start()
    {
        // startHP is the HP the cube was built with. The first cube whose Start runs takes the
        // saved HP and deletes the key, so the other cubes use startHP.
        startHP = HP;
        if (PlayerPrefs.HasKey("LastSessionCubeHP"))
        {
            HP = PlayerPrefs.GetFloat("LastSessionCubeHP");
            PlayerPrefs.DeleteKey("LastSessionCubeHP");
        }
        else
        {
            HP = startHP;
        }

        renderer = GetComponent<MeshRenderer>();
        startColor = renderer.material.color;
        
        // With startHP 100 and WhitePercentRemaining 0.3, tinting starts once HP drops below 30.
        if (HP < startHP * WhitePercentRemaining)
            UpdateWhitePercentColor();
    }

    /// <summary>
    /// Returns the damage this cube absorbed, or 0 when it refuses the hit. The loop finds the
    /// first non-null entry in CurrentCubes and refuses unless that entry is this cube. On a kill
    /// it returns damage + HP, which is only what was needed to reach zero: HP 30 and damage 50
    /// leave HP at -20 and return 30.
    /// </summary>
    public double Damage(double damage)
    {
        if ((moveTween == null && !FirstCube) || (moveTween != null && moveTween.IsPlaying()))
            return 0;
        
        for (int i = 0; i < CubeSpawner.CurrentCubes.Count; i++)
        {
            if (CubeSpawner.CurrentCubes[i] != null)
            {
                if (CubeSpawner.CurrentCubes[i] == this)
                    break;
                else
                    return 0;
            }
        }

        // Fury scales the hit down. For example, FuryDamageResist 0.25 turns 40 damage into 30.
        if (LastCube && PowerUpManager.I.furyPowerUpOn)
            damage *= 1 - PowerUpManager.I.FuryDamageResist;

        HP -= damage;

        if (HP < startHP * WhitePercentRemaining)
        {
            UpdateWhitePercentColor();

            if (HP <= 0)
            {
                if (Toolbox.Instance.ResolveComponent<DeviceManager>().EnableHaptics)
                    iOSHapticFeedback.Instance.Trigger(WeaponManager.Instance.OnTargetExplodesHaptic);

                var ps = Instantiate(ParticlesPrefab, transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
                var psCol = ps.colorOverLifetime;
                var grad = psCol.color.gradient;
                var gradColors = grad.colorKeys;
                var gradAlphas = grad.alphaKeys;
                // The last gradient key takes the cube's untinted colour, so the particles end in
                // it.
                gradColors[gradColors.Length - 1].color = startColor;

                grad.SetKeys(gradColors, gradAlphas);

                psCol.color = grad;

                if (LastCube)
                    InstantiateWhiteCube();

                CubeSpawner.MoveForward(MovementDelay);

                // DestroyImmediate makes this list entry compare equal to null straight away, so
                // the front-cube check in Damage moves on to the next cube.
                DestroyImmediate(gameObject);

                return damage + HP;
            }
            else
                return damage;
        }
        else
            return damage;
    }

    void UpdateWhitePercentColor()
    {
        // t = 1 - HP / (startHP × WhitePercentRemaining). With startHP 100, 0.3 and HP 15, t is
        // 0.5, halfway to white. Color.Lerp clamps t, so HP at or below 0 gives full white.
        renderer.material.color = Color.Lerp(startColor, Color.white, 1 - (float)(HP / (startHP * WhitePercentRemaining)));
    }

    public void InstantiateWhiteCube()
    {
        GameObject.Instantiate(WhiteCubePrefab, transform.position, WhiteCubePrefab.transform.rotation);
    }

    public void ClearAnimation()
    {
        moveTween = null;
    }

    public void Move(Vector3 movement)
    {
        // The move lasts 1 / MovementSpeed seconds, so a MovementSpeed of 2 gives 0.5 s, moving
        // relative to the current local position.
        moveTween = transform.DOBlendableLocalMoveBy(movement, 1 / MovementSpeed)
            .SetEase(MovementEase);
    }
}
