// Stand-in for Unity's Time, Input, KeyCode, Debug, Application and the script attributes: plain values that Host advances.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            unscaledTime += frame;
            realtimeSinceStartup += frame;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            fixedTime = deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, KeypadEnter, Mouse0, Mouse1
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> previous = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> nextFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> holding = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
        static Dictionary<string, bool> previousButtons = new Dictionary<string, bool>();

        public static Vector3 mousePosition;

        /// <summary>Stand-in only: the key is down for the next frame (then up).</summary>
        public static void Press(KeyCode key) { nextFrame.Add(key); }

        /// <summary>Stand-in only: the key stays down from the next frame until Release.</summary>
        public static void Hold(KeyCode key) { holding.Add(key); }

        public static void Release(KeyCode key) { holding.Remove(key); }

        internal static void Advance()
        {
            previous = held;
            previousButtons = new Dictionary<string, bool>(buttons);
            held = new HashSet<KeyCode>(holding);
            held.UnionWith(nextFrame);
            nextFrame.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            previous.Clear();
            nextFrame.Clear();
            holding.Clear();
            axes.Clear();
            buttons.Clear();
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && previous.Contains(key); }

        /// <summary>
        /// An axis that was never set reads 0 here, while Unity throws an ArgumentException for an
        /// axis that is not set up in its input settings. The same holds for buttons.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

        static bool Button(string name) { return buttons.TryGetValue(name, out bool b) && b; }

        public static bool GetButton(string buttonName) { return Button(buttonName); }

        public static bool GetButtonDown(string buttonName) { return Button(buttonName) && !(previousButtons.TryGetValue(buttonName, out bool b) && b); }

        public static bool GetButtonUp(string buttonName) { return !Button(buttonName) && previousButtons.TryGetValue(buttonName, out bool b) && b; }
    }

    public static class Debug
    {
        /// <summary>Stand-in only: every line logged, for tests to read.</summary>
        public static readonly List<string> lines = new List<string>();

        static void Write(string line)
        {
            lines.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }

        /// <summary>
        /// Unity logs the bare message at warning or error level, while this stub writes one list
        /// of plain text lines, so the prefix is the only mark of the level.
        /// </summary>
        public static void LogWarning(object message) { Write("Warning: " + message); }

        public static void LogError(object message) { Write("Error: " + message); }

        public static void LogException(Exception exception) { Write("Exception: " + exception); }
    }

    public static class Application
    {
        static string dataPath;

        public static bool isPlaying = true;

        /// <summary>Where the game keeps its saves: settable, so that tests and runs use their own folder (UNITY_PERSISTENT_DATA_PATH, else the user's data folder).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MonumentalFailure");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static void Quit()
        {
            foreach (GameObject g in Host.liveObjects.ToArray())
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour && c.awoken)
                        Host.Send(c, "OnApplicationQuit", null);
            // The process keeps running and only this flag is raised, while Unity's Quit ends a
            // built player.
            Host.quitRequested = true;
        }

        /// <summary>No renderer here: the screenshot is a blank one-pixel image.</summary>
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, Texture2DPng.Blank);
        }
    }

    static class Texture2DPng
    {
        // A valid 1x1 transparent PNG.
        internal static readonly byte[] Blank = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
