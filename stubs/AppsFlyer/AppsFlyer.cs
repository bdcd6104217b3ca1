// Stand-in for the AppsFlyer attribution SDK (static AppsFlyer). Each call is logged and
// recorded; nothing leaves the machine.
using System.Collections.Generic;

/// <summary>
/// Records the key, app id, init and rich events in Calls.
/// </summary>
public static class AppsFlyer
{
    private static readonly List<SdkCall> calls = new List<SdkCall>();

    /// <summary>Every call received, in order (event dictionaries are copies).</summary>
    public static IReadOnlyList<SdkCall> Calls { get { return calls; } }

    public static void setAppsFlyerKey(string key)
    {
        SdkStandIns.Record(calls, "AppsFlyer", "setAppsFlyerKey", key);
    }

    public static void setAppID(string appID)
    {
        SdkStandIns.Record(calls, "AppsFlyer", "setAppID", appID);
    }

    public static void init(string devKey, string callbackObjectName)
    {
        SdkStandIns.Record(calls, "AppsFlyer", "init", devKey, callbackObjectName);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        SdkStandIns.Record(calls, "AppsFlyer", "trackRichEvent", eventName, eventValues);
    }

    internal static void Reset() { calls.Clear(); }
}
