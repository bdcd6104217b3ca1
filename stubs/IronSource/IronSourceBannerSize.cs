// Stand-in for the IronSource SDK's banner size (IronSourceBannerSize), passed to loadBanner.
/// <summary>
/// A banner size; only the standard BANNER is used.
/// </summary>
public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");

    private readonly string description;

    private IronSourceBannerSize(string description)
    {
        this.description = description;
    }

    public override string ToString() { return description; }
}
