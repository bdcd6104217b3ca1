/*
 * Grants coins for each particle that collides with something, using the level's per-fragment rate
 * plus the Coins upgrade effect. SetSimulationSpeed scales playback against values cached in Awake
 * and shortens the destroyMe timer to match, so repeated calls never compound.
 */
using UnityEngine;

public class ExplosionParticles : MonoBehaviour 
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
        CoinsManager.I.AddCoins(LevelsManager.I.CurrentCoinsPerFragment + Upgrade.GetEffect(UpgradeType.Coins));
    }

    public void SetSimulationSpeed(float multiplier)
    {
        var main = ps.main;

        main.simulationSpeed = defaultSimulationSpeed * multiplier;

        // A multiplier of 2 doubles the speed and halves the timer, so 3 s becomes 1.5 s.
        ds.deathtimer = defaultDestroyTime / multiplier;
    }
}
