// Stand-in for Unity's player state fed by the host: Time, Application, Input, KeyCode, Screen, Cursor, QualitySettings, SystemInfo, XR.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 1f / 60f;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            deltaTime = step;
            time += step;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 1f / 60f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static string dataPath => Host.DataPath;
        public static string persistentDataPath => Host.PersistentDataPath;
        /// <summary>
        /// This value is only stored. Frames run when the host calls RunFrame, whereas Unity paces
        /// its frames by this rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Asked before quitting; a handler returning false cancels the quit.</summary>
        public static event Func<bool> wantsToQuit;
        /// <summary>Every message, warning, error and exception logged through Debug.</summary>
        public static event LogCallback logMessageReceived;

        public static void Quit() => Host.Quit();

        internal static bool AskToQuit()
        {
            bool quit = true;
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList()) quit &= handler();
            }
            return quit;
        }

        internal static void Log(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);

        internal static void Reset()
        {
            wantsToQuit = null;
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }

    public enum KeyCode
    {
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323
    }

    /// <summary>Keyboard, mouse and axes as the host set them, sampled at the start of each frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        internal static Vector3 nextMouse;
        internal static Vector2 nextScroll;
        static Vector3 lastMouse;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        /// <summary>A value the host set, else "Mouse X"/"Mouse Y" from the mouse movement and "Mouse ScrollWheel" from the scroll.</summary>
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out float v)) return v;
            switch (axisName.ToLowerInvariant())
            {
                case "mouse x": return (mousePosition.x - lastMouse.x) * 0.1f;
                case "mouse y": return (mousePosition.y - lastMouse.y) * 0.1f;
                case "mouse scrollwheel": return mouseScrollDelta.y * 0.1f;
                // Unity throws for an axis name it has not set up, and its default Horizontal and
                // Vertical axes follow the arrow and WASD keys. Here any such name reads 0 unless
                // the host set it.
                default: return 0f;
            }
        }

        internal static void Set(KeyCode key, bool pressed)
        {
            if (pressed) next.Add(key);
            else next.Remove(key);
        }

        internal static void NextFrame()
        {
            held = new HashSet<KeyCode>(next);
            lastMouse = mousePosition;
            mousePosition = nextMouse;
            mouseScrollDelta = nextScroll;
            nextScroll = Vector2.zero;
        }

        internal static void Reset()
        {
            next.Clear();
            held = new HashSet<KeyCode>();
            axes.Clear();
            nextMouse = lastMouse = mousePosition = Vector3.zero;
            nextScroll = mouseScrollDelta = Vector2.zero;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static bool fullScreen { get; set; }
        /// <summary>The desktop's resolution.</summary>
        public static Resolution currentResolution { get; internal set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The size changes at once, whereas Unity applies a new resolution at the end of the
            // frame.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            SetResolution(1280, 720, false);
            currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum AnisotropicFiltering
    {
        Enable
    }

    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static float shadowDistance { get; set; } = 150f;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static int maxQueuedFrames { get; set; } = 2;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        /// <summary>
        /// Does nothing, whereas Unity switches to that quality level and applies its settings.
        /// </summary>
        public static void SetQualityLevel(int index)
        {
        }

        internal static void Reset()
        {
            vSyncCount = 1;
            shadowDistance = 150f;
            shadowNearPlaneOffset = 3f;
            maxQueuedFrames = 2;
            anisotropicFiltering = AnisotropicFiltering.Enable;
            antiAliasing = 0;
            shadows = ShadowQuality.All;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true here, whereas Unity reports what the graphics device supports.
        /// </summary>
        public static bool supportsInstancing => true;
    }
}

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftHand,
        RightHand
    }

    public enum TrackingSpaceType
    {
        Stationary
    }

    public static class XRSettings
    {
        public static string loadedDeviceName => Host.XRDeviceName;
        public static bool enabled => Host.XRDeviceName != "";
    }

    public static class XRDevice
    {
        public static bool isPresent => XRSettings.enabled;
        public static string model => "";
        /// <summary>
        /// A fixed 90 while a device is loaded, not the headset's own rate as Unity reports it.
        /// </summary>
        public static float refreshRate => isPresent ? 90f : 0f;
        public static bool SetTrackingSpaceType(TrackingSpaceType trackingSpaceType) => isPresent;
    }

    /// <summary>No tracked node: every pose is the origin.</summary>
    public static class InputTracking
    {
        public static void Recenter()
        {
        }

        public static Vector3 GetLocalPosition(XRNode node) => Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => Quaternion.identity;
    }
}
