/// <summary>
/// Lists fifteen upgrade kinds, from Power and Coins through turrets and six PowerUp slots.
/// </summary>
public enum UpgradeType
{
    Power,
    Coins,
    Speed,
    FuryMaxSpawnPowerUp,
    MoneyMaxSpawnPowerUp,
    FuryDurationPowerUp,
    MoneyDurationPowerUp,
    LeftTurret,
    RightTurret,
    PowerUp1,
    PowerUp2,
    PowerUp3,
    PowerUp4,
    PowerUp5,
    PowerUp6
}
