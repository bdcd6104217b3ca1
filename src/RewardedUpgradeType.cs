/// <summary>
/// Three rewarded upgrade choices: double coins, mega fury, or skipping a level.
/// </summary>
public enum RewardedUpgradeType
{
    DoubleCoins,
    MegaFury,
    SkipLevel
}
