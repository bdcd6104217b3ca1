/*
 * Grants the power-up's coins-per-particle amount on each particle collision. SetSimulationSpeed
 * scales from the defaults cached in Awake, so calls don't stack. The destroyMe timer is divided
 * by the same multiplier.
 */
using UnityEngine;

public class ExplosionParticlesMoneyBonus : MonoBehaviour 
{
    private ParticleSystem ps;
    private float defaultSimulationSpeed;
    private destroyMe ds;
    private float defaultDestroyTime;

    void Awake() 
    {
        ps = GetComponent<ParticleSystem>();
        ds = GetComponent<destroyMe>();
        defaultSimulationSpeed = ps.main.simulationSpeed;
        defaultDestroyTime = ds.deathtimer;
    }

    void OnParticleCollision(GameObject other) 
    {
        CoinsManager.I.AddCoins(PowerUpManager.I.CoinsPerParticlePowerUp);
    }

    public void SetSimulationSpeed(float multiplier)
    {
        var main = ps.main;

        main.simulationSpeed = defaultSimulationSpeed * multiplier;

        // For example, multiplier 0.5 halves the speed and doubles the lifetime before
        // destruction.
        ds.deathtimer = defaultDestroyTime / multiplier;
    }
}
