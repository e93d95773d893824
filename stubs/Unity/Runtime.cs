// Part of the stand-in of the Unity engine (stubs/Unity): Application, Screen, Time, Debug (the console) and
// Input with KeyCode (keys and mouse buttons held by the device lines of StandInPlayer).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Time and Input change only through their internal Advance, NextFrame and Reset calls, not by
    /// themselves each frame as in Unity.
    /// </summary>
    public static class Application
    {
        static string Base { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static string streamingAssetsPath { get { return Path.Combine(Base, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                // Unlike Unity, this environment variable can set the path, and otherwise the
                // folder lies beside the program.
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Base, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only prints the url, where Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        /// <summary>
        /// Resizes at once and ignores fullscreen, unlike Unity, which applies the change at the
        /// end of the frame and also sets the fullscreen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        // The real time since the last frame, at least 1 ms and at most Unity's maximumDeltaTime (1/3 s).
        internal static void Advance()
        {
            double now = clock.Elapsed.TotalSeconds;
            deltaTime = (float)Math.Min(Math.Max(now - lastFrame, 0.001), 1.0 / 3);
            lastFrame = now;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            lastFrame = clock.Elapsed.TotalSeconds;
            deltaTime = 0;
            time = 0;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(Text(message)); }

        public static void LogError(object message) { Write("Error: " + Text(message)); }

        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogException(Exception exception) { Write(Text(exception)); }

        static string Text(object message)
        {
            if (message is Exception e)
                return e.GetType().FullName + ": " + e.Message + (e.TargetSite != null ? " (at " + e.TargetSite.DeclaringType + "." + e.TargetSite.Name + ")" : "");
            return message == null ? "Null" : message.ToString();
        }

        static void Write(string line) { Console.Out.WriteLine(line.Replace("\r", "").Replace('\n', ' ')); }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> released = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        // A pressed key is held for exactly the next frame (down on it, up on the one after).
        internal static void Press(KeyCode key) { pending.Add(key); }

        internal static void NextFrame()
        {
            released = held;
            held = new HashSet<KeyCode>(pending);
            pending.Clear();
        }

        internal static void Reset()
        {
            pending.Clear();
            held.Clear();
            released.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
