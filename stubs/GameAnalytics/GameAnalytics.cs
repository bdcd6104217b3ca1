// Stand-in for the GameAnalytics SDK's static entry point (GameAnalyticsSDK.GameAnalytics).
// Each call is logged and recorded; nothing leaves the machine. The GA* enums it takes are the
// game's own (src/GameAnalyticsSDK), so the status parameter is typed Enum.
using System;
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Records initialisation and progression events in Calls.
    /// </summary>
    public static class GameAnalytics
    {
        private static readonly List<SdkCall> calls = new List<SdkCall>();

        /// <summary>Every call received, in order (the status argument is the game's GAProgressionStatus).</summary>
        public static IReadOnlyList<SdkCall> Calls { get { return calls; } }

        public static void Initialize()
        {
            SdkStandIns.Record(calls, "GameAnalytics", "Initialize");
        }

        public static void NewProgressionEvent(Enum progressionStatus, string progression01)
        {
            SdkStandIns.Record(calls, "GameAnalytics", "NewProgressionEvent", progressionStatus, progression01);
        }

        public static void NewProgressionEvent(Enum progressionStatus, string progression01, string progression02)
        {
            SdkStandIns.Record(calls, "GameAnalytics", "NewProgressionEvent", progressionStatus, progression01, progression02);
        }

        internal static void Reset() { calls.Clear(); }
    }
}
