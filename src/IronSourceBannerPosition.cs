/// <summary>
/// Banner placement choices, numbered from one: TOP is 1, BOTTOM 2.
/// </summary>
public enum IronSourceBannerPosition
{
	TOP = 1,
	BOTTOM,
}
