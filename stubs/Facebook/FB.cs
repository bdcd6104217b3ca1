// Stand-in for the Facebook SDK's static entry point (Facebook.Unity.FB). Each call is logged and
// recorded; Init completes at once and calls back; nothing leaves the machine.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Records Init, ActivateApp and app events in Calls.
    /// </summary>
    public static class FB
    {
        private static readonly List<SdkCall> calls = new List<SdkCall>();

        /// <summary>Every call received, in order (parameter dictionaries are copies).</summary>
        public static IReadOnlyList<SdkCall> Calls { get { return calls; } }

        public static bool IsInitialized { get; private set; }

        /// <summary>Marks the SDK initialized, then calls onInitComplete.</summary>
        public static void Init(Action onInitComplete)
        {
            SdkStandIns.Record(calls, "FB", "Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            SdkStandIns.Record(calls, "FB", "ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
            SdkStandIns.Record(calls, "FB", "LogAppEvent", logEvent, valueToSum, parameters);
        }

        internal static void Reset()
        {
            calls.Clear();
            IsInitialized = false;
        }
    }
}
