// Stand-in for Unity's static services: Time, Input, Application, Screen, PlayerPrefs, Resources and
// SceneManager. Their state is simulated and set by the host (EngineHost), never read from the machine.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Simulated clocks: scaled and unscaled time advance only when the host runs a frame.
    /// </summary>
    public static class Time
    {
        internal static double timeValue;
        internal static double unscaledTimeValue;
        internal static long frame;
        private static float _fixedDeltaTime = 0.02f;

        public static float time { get { return (float)timeValue; } }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get { return (float)unscaledTimeValue; } }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)unscaledTimeValue; } }
        public static float fixedDeltaTime { get { return _fixedDeltaTime; } }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frame++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTimeValue += dt;
            timeValue += deltaTime;
        }

        internal static void Clear()
        {
            timeValue = unscaledTimeValue = 0;
            frame = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        Space = 32
    }

    /// <summary>
    /// Input as the host feeds it: keys pressed this frame, axes and touches.
    /// </summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static int touchCount { get { return EngineHost.TouchCount; } }
    }

    public static class Application
    {
        public static bool isEditor { get { return EngineHost.IsEditor; } }

        public static RuntimePlatform platform { get { return EngineHost.Platform; } }

        public static int targetFrameRate { get; set; } = -1;
    }

    /// <summary>The platforms the game tells apart.</summary>
    public enum RuntimePlatform { IPhonePlayer, Android }

    public static class Screen
    {
        public static int width { get { return EngineHost.ScreenWidth; } }

        public static int height { get { return EngineHost.ScreenHeight; } }
    }

    /// <summary>
    /// Saved preferences, held in memory; the host may load them from and save them to a file.
    /// </summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static float GetFloat(string key)
        {
            return values.TryGetValue(key, out object v) && v is float f ? f : 0f;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }
    }

    /// <summary>
    /// The assets the host registered under a Resources path.
    /// </summary>
    public static class Resources
    {
        internal static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (var asset in assets.Where(a => a.Key == path || a.Key.StartsWith(path.TrimEnd('/') + "/")).Select(a => a.Value))
            {
                if (asset is T t) found.Add(t);
                else if (asset is GameObject go && go.GetComponent<T>() is T c) found.Add(c);
            }
            return found.ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Records the scene asked for; the host decides what loading it means.</summary>
        public static void LoadScene(string sceneName)
        {
            EngineHost.RequestedScene = sceneName;
        }
    }
}
