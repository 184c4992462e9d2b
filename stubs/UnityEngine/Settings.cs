// Stand-in for Unity's settings (Screen, Resolution, QualitySettings and its enums, PlayerPrefs, Cursor): plain values held in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution { get; private set; } = modes[1];

        public static Resolution[] resolutions
        {
            get { return (Resolution[])modes.Clone(); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            currentResolution = new Resolution { width = width, height = height, refreshRate = 60 };
        }

        internal static void Reset()
        {
            SetResolution(1920, 1080, true);
        }
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    // The levels are the presets that the options screen names; each one sets the values below.
    public static class QualitySettings
    {
        private struct Preset
        {
            public AnisotropicFiltering anisotropic;
            public int antiAliasing;
            public int cascades;
            public float distance;
            public float nearPlane;
            public ShadowProjection projection;
            public ShadowResolution resolution;
            public int vSync;
        }

        private static readonly string[] levelNames = { "Simple", "Good", "Best", "Custom" };

        private static readonly Preset[] presets =
        {
            new Preset { anisotropic = AnisotropicFiltering.Disable, antiAliasing = 0, cascades = 0, distance = 40f, nearPlane = 3f, projection = ShadowProjection.StableFit, resolution = ShadowResolution.Low, vSync = 0 },
            new Preset { anisotropic = AnisotropicFiltering.Enable, antiAliasing = 2, cascades = 2, distance = 70f, nearPlane = 3f, projection = ShadowProjection.StableFit, resolution = ShadowResolution.Medium, vSync = 1 },
            new Preset { anisotropic = AnisotropicFiltering.ForceEnable, antiAliasing = 8, cascades = 4, distance = 150f, nearPlane = 3f, projection = ShadowProjection.StableFit, resolution = ShadowResolution.VeryHigh, vSync = 1 },
            new Preset { anisotropic = AnisotropicFiltering.Enable, antiAliasing = 2, cascades = 2, distance = 70f, nearPlane = 3f, projection = ShadowProjection.StableFit, resolution = ShadowResolution.Medium, vSync = 1 }
        };

        private const int DefaultLevel = 1;
        private static int level;

        static QualitySettings()
        {
            Reset();
        }

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int antiAliasing { get; set; }
        public static int shadowCascades { get; set; }
        public static float shadowDistance { get; set; }
        public static float shadowNearPlaneOffset { get; set; }
        public static ShadowProjection shadowProjection { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static int vSyncCount { get; set; }

        public static int GetQualityLevel()
        {
            return level;
        }

        // An index outside the levels is ignored, as in Unity.
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index < 0 || index >= presets.Length)
            {
                return;
            }
            level = index;
            Preset p = presets[index];
            anisotropicFiltering = p.anisotropic;
            antiAliasing = p.antiAliasing;
            shadowCascades = p.cascades;
            shadowDistance = p.distance;
            shadowNearPlaneOffset = p.nearPlane;
            shadowProjection = p.projection;
            shadowResolution = p.resolution;
            vSyncCount = p.vSync;
        }

        internal static void Reset()
        {
            SetQualityLevel(DefaultLevel);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> values = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        public static void Save()
        {
        }

        internal static void Reset()
        {
            values.Clear();
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
        }
    }
}
