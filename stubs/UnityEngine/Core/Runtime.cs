// Stand-in for Unity's runtime services: Time, Input, Screen, Application, Debug, SystemInfo, QualitySettings, RenderSettings (engine not available here).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool inFixed;
        private static float _deltaTime;

        public static float time { get; internal set; }
        public static float deltaTime
        {
            get => inFixed ? fixedDeltaTime : _deltaTime;
            internal set => _deltaTime = value;
        }

        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = 0f;
            _deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            inFixed = false;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        Mouse0 = 323,
        Mouse1 = 324,
    }

    public enum TouchPhase
    {
        Moved,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> queuedDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> releaseNext = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static Vector2 queuedScroll;
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        /// <summary>
        /// This stub never reports any touches because the count is fixed at 0, unlike Unity, which
        /// reports the active touches on touch devices.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key) || held.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        internal static void BeginFrame()
        {
            up.Clear();
            up.UnionWith(releaseNext);
            releaseNext.Clear();
            down.Clear();
            down.UnionWith(queuedDown);
            releaseNext.UnionWith(queuedDown);
            queuedDown.Clear();
            mouseScrollDelta = queuedScroll;
            queuedScroll = Vector2.zero;
        }

        internal static void Reset()
        {
            queuedDown.Clear();
            releaseNext.Clear();
            down.Clear();
            up.Clear();
            held.Clear();
            queuedScroll = mouseScrollDelta = Vector2.zero;
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        // NORSAVIO_DISPLAY_HZ sets the refresh rate of the first three modes (default 60).
        private static int Hz => Environment.GetEnvironmentVariable("NORSAVIO_DISPLAY_HZ") is { Length: > 0 } v ? int.Parse(v) : 60;

        /// <summary>
        /// This stub returns a fixed list of four modes, unlike Unity, which lists the modes the
        /// display supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = Hz },
            new Resolution { width = 1600, height = 900, refreshRate = Hz },
            new Resolution { width = 1920, height = 1080, refreshRate = Hz },
            new Resolution { width = 2560, height = 1440, refreshRate = 144 },
        };

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            fullScreen = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class Application
    {
        public static string version => Environment.GetEnvironmentVariable("NORSAVIO_APP_VERSION") is { Length: > 0 } v ? v : "1.0.0";
        public static string persistentDataPath => Engine.DataDir;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static void Quit() => Engine.RequestQuit();
        /// <summary>
        /// In this stub OpenURL only writes the URL to standard output, unlike Unity, which opens
        /// it with the platform's handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Here memory size and CPU frequency come from environment variables, or from fixed
        /// defaults of 8192 MB and 2400 MHz. Unity instead reads them from the hardware.
        /// </summary>
        public static int systemMemorySize => Environment.GetEnvironmentVariable("NORSAVIO_MEMORY_MB") is { Length: > 0 } v ? int.Parse(v) : 8192;
        public static int processorFrequency => Environment.GetEnvironmentVariable("NORSAVIO_CPU_MHZ") is { Length: > 0 } v ? int.Parse(v) : 2400;
    }

    public enum ShadowQuality
    {
        Disable,
        All,
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float lodBias { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public static class DynamicGI
    {
        /// <summary>
        /// This method does nothing in this stub, unlike Unity, where it refreshes the environment
        /// lighting after the skybox or ambient settings change.
        /// </summary>
        public static void UpdateEnvironment()
        {
        }
    }

    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Write(0, message);
        public static void LogWarning(object message) => Engine.Write(1, message);
        public static void LogError(object message) => Engine.Write(2, message);
        public static void LogException(Exception exception) => Engine.Write(3, exception);
    }
}
