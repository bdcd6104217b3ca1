// The host's side of the stand-in engine (not a Unity API): runs frames on simulated time, sends the application
// messages, feeds input and device state, marks prefabs, registers Resources and keeps PlayerPrefs in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Drives the world for the example and the tests, as the Unity player does for a scene.
    /// </summary>
    public static class EngineHost
    {
        public static int TouchCount;
        public static bool IsEditor;
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static int ScreenWidth = 1080, ScreenHeight = 1920;

        /// <summary>The scene SceneManager.LoadScene last asked for.</summary>
        public static string RequestedScene { get; internal set; }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            Input.down.Clear();
            Input.down.UnionWith(Input.pending);
            Input.pending.Clear();

            foreach (var mb in World.behaviours.ToList())
            {
                if (World.Live(mb) && mb.enabled && !mb.started)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
            }

            _fixedClock += Time.deltaTime;
            while (_fixedClock >= Time.fixedDeltaTime)
            {
                _fixedClock -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate", true);
            }

            Broadcast("Update", true);
            SdkStandIns.Tick();

            foreach (var c in World.coroutines.ToList())
            {
                if (!c.done && c.Ready()) c.Step();
            }
            World.coroutines.RemoveAll(c => c.done);

            DG.Tweening.TweenRunner.Tick(Time.deltaTime, Time.unscaledDeltaTime);

            foreach (var c in World.coroutines.Where(c => c.WaitsForEndOfFrame).ToList())
            {
                if (!c.done) c.Step();
            }
            World.coroutines.RemoveAll(c => c.done);

            World.DestroyPending();
            Input.down.Clear();
        }

        private static double _fixedClock;

        /// <summary>Runs frames of dt seconds for the given span.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++) Step(dt);
        }

        private static void Broadcast(string message, bool enabledAndStartedOnly, object arg = null, bool withArg = false)
        {
            foreach (var mb in World.behaviours.ToList())
            {
                if (World.Live(mb) && (!enabledAndStartedOnly || mb.enabled && mb.started))
                {
                    Messages.Send(mb, message, arg, withArg);
                }
            }
        }

        /// <summary>The player quits: OnApplicationQuit to every live behaviour, then the scene unloads: every
        /// live behaviour is disabled and every scene object destroyed, with their messages.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", false);
            foreach (var mb in World.behaviours.Where(World.Live).ToList()) World.Disable(mb, true);
            foreach (var go in World.gameObjects.Where(g => g.transform.parentValue == null && !g.IsAsset).ToList())
            {
                World.DestroyNow(go);
            }
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", false, paused, true);
        }

        public static void Focus(bool focused)
        {
            Broadcast("OnApplicationFocus", false, focused, true);
        }

        /// <summary>Key pressed for the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.pending.Add(key);
        }

        public static void SetAxis(string axisName, float value)
        {
            Input.axes[axisName] = value;
        }

        /// <summary>Makes the object a prefab asset: it gets no messages and Find* skips it; its clones live in the scene.</summary>
        public static void MarkPrefab(GameObject prefab)
        {
            prefab.prefabRoot = true;
        }

        /// <summary>Registers an asset for Resources.LoadAll under the given path.</summary>
        public static void RegisterResource(string path, Object asset)
        {
            Resources.assets.Add(new KeyValuePair<string, Object>(path, asset));
        }

        /// <summary>Destroys every object and clears time, input, device state, PlayerPrefs, tweens and the SDK stand-ins.</summary>
        public static void Reset()
        {
            World.Clear();
            Time.Clear();
            _fixedClock = 0;
            Input.pending.Clear();
            Input.down.Clear();
            Input.axes.Clear();
            TouchCount = 0;
            IsEditor = false;
            Platform = RuntimePlatform.Android;
            ScreenWidth = 1080;
            ScreenHeight = 1920;
            AudioListener.volume = 1f;
            PlayerPrefs.values.Clear();
            Resources.assets.Clear();
            RequestedScene = null;
            Application.targetFrameRate = -1;
            DG.Tweening.TweenRunner.Clear();
            SdkStandIns.Reset();
        }

        /// <summary>Loads PlayerPrefs saved by SavePrefs; a missing file leaves them empty.</summary>
        public static void LoadPrefs(string path)
        {
            if (!File.Exists(path)) return;
            var saved = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
            foreach (var pair in saved)
            {
                JsonElement v = pair.Value.GetProperty("v");
                switch (pair.Value.GetProperty("t").GetString())
                {
                    case "i": PlayerPrefs.values[pair.Key] = v.GetInt32(); break;
                    case "f": PlayerPrefs.values[pair.Key] = v.GetSingle(); break;
                    default: PlayerPrefs.values[pair.Key] = v.GetString(); break;
                }
            }
        }

        public static void SavePrefs(string path)
        {
            var saved = PlayerPrefs.values.ToDictionary(p => p.Key,
                p => new { t = p.Value is int ? "i" : p.Value is float ? "f" : "s", v = p.Value });
            File.WriteAllText(path, JsonSerializer.Serialize(saved));
        }
    }
}
