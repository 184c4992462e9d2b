// Stand-in for Unity's settings (Screen, Resolution, QualitySettings and its enums, PlayerPrefs, Cursor): plain values held in memory,
// PlayerPrefs kept in a file as Unity keeps them.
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

    // As Unity's player at launch, the first use after a start takes the size and mode kept in PlayerPrefs (the "Screenmanager" keys).
    public static class Screen
    {
        private static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 144 }
        };

        private static bool launched;
        private static bool full;
        private static Resolution current;

        public static int width { get { Launch(); return current.width; } }
        public static int height { get { Launch(); return current.height; } }

        public static bool fullScreen
        {
            get { Launch(); return full; }
            set { Launch(); full = value; }
        }

        public static Resolution currentResolution { get { Launch(); return current; } }

        public static Resolution[] resolutions
        {
            // Unity gives the modes the display reports; here it is always the same five. Each get
            // returns a new copy, so changing the array leaves this list as it was.
            get { return (Resolution[])modes.Clone(); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Launch();
            full = fullscreen;
            // The refresh rate is always 60 here, whatever the display offers.
            current = new Resolution { width = width, height = height, refreshRate = 60 };
        }

        private static void Launch()
        {
            if (launched)
            {
                return;
            }
            launched = true;
            full = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 1) != 0;
            current = new Resolution { width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920), height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080), refreshRate = 60 };
        }

        internal static void Reset()
        {
            launched = false;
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
            // Unity takes these names from the project's quality settings; here they are fixed.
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

    // Kept in PlayerPrefs.json under Application.persistentDataPath (read at the first use after a start, written at each change), so that a
    // run or a test keeps its own.
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;

        private static string FilePath
        {
            get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = System.IO.File.Exists(FilePath)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, int>>(System.IO.File.ReadAllText(FilePath))
                        : new Dictionary<string, int>();
                }
                return values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Each SetInt writes the whole file at once. Unity writes PlayerPrefs to disk only on
            // Save or when the application quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void Save()
        {
            System.IO.File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
        }

        internal static void Reset()
        {
            values = null;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        internal static void Reset()
        {
            visible = true;
        }
    }
}
