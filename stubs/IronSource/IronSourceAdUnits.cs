// Stand-in for the IronSource SDK's ad unit names (IronSourceAdUnits), passed to IronSource.Agent.init.
/// <summary>
/// Names of the ad units init can be given.
/// </summary>
public static class IronSourceAdUnits
{
    public static string REWARDED_VIDEO { get { return "rewardedvideo"; } }
    public static string INTERSTITIAL { get { return "interstitial"; } }
    public static string BANNER { get { return "banner"; } }
}
