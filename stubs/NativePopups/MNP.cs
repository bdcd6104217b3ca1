// Stand-in for the native pop-ups plugin's preloader (static MNP): a modal spinner the game shows
// while it waits for an ad. Nothing is drawn; the shown state is readable.
/// <summary>
/// Shows and hides the native preloader.
/// </summary>
public static class MNP
{
    /// <summary>Whether the preloader is on screen.</summary>
    public static bool PreloaderShown { get; private set; }

    public static void ShowPreloader(string title, string message)
    {
        PreloaderShown = true;
    }

    public static void HidePreloader()
    {
        PreloaderShown = false;
    }

    internal static void Reset() { PreloaderShown = false; }
}
