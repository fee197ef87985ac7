// Stand-in for Unity's engine (UnityEngine): the frame loop a host drives, plus time, input, application, screen and log.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<(string name, AsyncOperation operation)> loads = new List<(string, AsyncOperation)>();
        internal static int frame;

        public static event Action OnFrame;

        public static bool QuitRequested { get; internal set; }

        public static void PressKey(KeyCode key) => Input.next.Add(key);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>
        /// Keys passed to PressKey show up in GetKeyDown only during the next Frame call, and Frame
        /// clears them at its end.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            (Input.down, Input.next) = (Input.next, Input.down);
            while (loads.Count > 0)
            {
                var load = loads[0];
                loads.RemoveAt(0);
                SceneManager.Load(load.name, load.operation);
            }
            var behaviours = objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
            foreach (var b in behaviours)
                if (b.isActiveAndEnabled && b.started)
                    b.Send("Update");
            foreach (var c in coroutines.ToArray())
                c.Step();
            coroutines.RemoveAll(c => c.done);
            try
            {
                OnFrame?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Input.down.Clear();
        }

        public static void Reset()
        {
            foreach (var o in objects.ToArray())
                if (o.transform.parent is null)
                    o.Kill();
            objects.Clear();
            coroutines.Clear();
            scenes.Clear();
            loads.Clear();
            SceneManager.Reset();
            Time.time = Time.deltaTime = 0;
            frame = 0;
            Input.down.Clear();
            Input.next.Clear();
            QuitRequested = false;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        /// <summary>
        /// This stub returns deltaTime here, unlike Unity, where unscaledDeltaTime ignores
        /// Time.timeScale.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public enum SystemLanguage
    {
        Belarusian = 3,
        English = 10,
        Russian = 30,
    }

    public static class Application
    {
        /// <summary>
        /// This stub always returns "1.0", unlike Unity, which returns the version set in the
        /// project's Player Settings.
        /// </summary>
        public static string version => "1.0";

        // As Unity reads it from the system: the machine's UI language (.NET follows LANG), English unless Russian or Belarusian.
        public static SystemLanguage systemLanguage => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "ru" => SystemLanguage.Russian,
            "be" => SystemLanguage.Belarusian,
            _ => SystemLanguage.English,
        };

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// This stub uses a fixed portrait size of 1080 by 1920, unlike Unity, which reports the
        /// real screen or window size in pixels.
        /// </summary>
        public static int width => 1080;

        public static int height => 1920;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarning(object message) => Log("Warning: " + message);

        public static void LogError(object message) => Log("Error: " + message);

        public static void LogException(Exception exception) => Log("Exception: " + exception);
    }
}
