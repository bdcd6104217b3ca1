// Stand-in for Unity's Debug, Gizmos, AudioListener and UISystemProfilerApi statics.
using System;

namespace UnityEngine
{
    /// <summary>Writes log lines to the console's error stream, as the player's log, apart from what a program
    /// prints; warnings and errors carry a prefix.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));

        private static string Text(object message) => message == null ? "Null" : message.ToString();
    }

    /// <summary>Editor gizmo drawing; nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    /// <summary>The global audio volume, held as a value (no sound is played).</summary>
    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>UI profiler markers; a no-op here.</summary>
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }
}
