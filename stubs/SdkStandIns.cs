// Stand-in plumbing shared by the vendor SDK stand-ins (IronSource, GameAnalytics, AppsFlyer,
// Facebook, native pop-ups, haptics): the engine's per-frame hook, the reset hook, and the record
// of calls the analytics stand-ins keep. Not a Unity or vendor API.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Hooks the engine host calls: Tick once per frame (after Update, before coroutines), Reset from EngineHost.Reset().
/// </summary>
internal static class SdkStandIns
{
    /// <summary>Advances what the SDKs do over time: pending banner loads and ads playing.</summary>
    internal static void Tick()
    {
        IronSource.Agent.Tick();
    }

    /// <summary>Clears every stand-in's state, recorded calls and static events.</summary>
    internal static void Reset()
    {
        IronSource.ResetAgent();
        IronSourceEvents.Clear();
        GameAnalyticsSDK.GameAnalytics.Reset();
        AppsFlyer.Reset();
        Facebook.Unity.FB.Reset();
        MNP.Reset();
        MNRateUsPopup.Reset();
        iOSHapticFeedback.Reset();
    }

    /// <summary>Adds a call to an SDK's record and logs it through Debug.Log.</summary>
    internal static void Record(List<SdkCall> calls, string sdk, string method, params object[] args)
    {
        var call = new SdkCall(method, args.Select(Copy).ToArray());
        calls.Add(call);
        UnityEngine.Debug.Log(sdk + "." + call);
    }

    // Dictionaries are copied, so later changes by the caller do not rewrite the record.
    private static object Copy(object arg)
    {
        if (arg is Dictionary<string, string> s) return new Dictionary<string, string>(s);
        if (arg is Dictionary<string, object> o) return new Dictionary<string, object>(o);
        return arg;
    }
}

/// <summary>
/// One call an SDK stand-in received: the method name and its arguments (dictionaries copied).
/// </summary>
public sealed class SdkCall
{
    public string Method { get; }
    public IReadOnlyList<object> Args { get; }

    public SdkCall(string method, object[] args)
    {
        Method = method;
        Args = args;
    }

    public override string ToString()
    {
        return Method + "(" + string.Join(", ", Args.Select(Format)) + ")";
    }

    private static string Format(object arg)
    {
        if (arg == null) return "null";
        if (arg is string s) return "\"" + s + "\"";
        if (arg is IDictionary d)
        {
            var pairs = new List<string>();
            foreach (DictionaryEntry e in d) pairs.Add(e.Key + "=" + Format(e.Value));
            return "{" + string.Join(", ", pairs) + "}";
        }
        return arg.ToString();
    }
}
