// Stand-in for Unity's UnityEngine.SceneManagement: the level scenes are Unity assets that this repo doesn't hold, so a scene is
// what the host (or a test) builds for its name with SceneManager.AddScene, as Unity's build would hold it; any other name loads empty.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public bool loaded = true;
    }

    public struct Scene
    {
        internal SceneData data;

        public string name { get { return data?.name; } }

        public bool isLoaded { get { return data != null && data.loaded; } }

        public bool IsValid() { return data != null; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Host.liveObjects.Where(g => g.transform.parent == null && g.sceneValue.data == d && d != null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }

        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }

        public override bool Equals(object other) { return other is Scene s && s.data == data; }

        public override int GetHashCode() { return data == null ? 0 : data.GetHashCode(); }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builds = new Dictionary<string, Action>();
        static readonly List<Scene> scenes = new List<Scene>();
        static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();
        internal static Scene activeScene;
        internal static Scene? loadingScene;
        internal static Scene dontDestroyScene = new Scene { data = new SceneData { name = "DontDestroyOnLoad" } };

        static SceneManager() { Reset(); }

        /// <summary>Stand-in only: what a scene holds, built when it loads (the objects its builder creates are its roots).</summary>
        public static void AddScene(string name, Action build) { builds[name] = build; }

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            builds.Clear();
            loadingScene = null;
            activeScene = new Scene { data = new SceneData { name = "Boot" } };
            scenes.Add(activeScene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            activeScene = scene;
            return true;
        }

        public static Scene GetSceneByName(string name) { return scenes.LastOrDefault(s => s.name == name); }

        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) { Load(name, mode); }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Stays pending until Advance runs on a frame at least two past this call with
            // allowSceneActivation set. That is a fixed delay, where Unity's depends on the load.
            AsyncOperation op = new AsyncOperation { readyFrame = Time.frameCount + 2 };
            pending.Add(new KeyValuePair<string, AsyncOperation>(name + "|" + mode, op));
            return op;
        }

        internal static void Advance()
        {
            foreach (var load in pending.ToList())
            {
                if (load.Value.readyFrame <= Time.frameCount && load.Value.allowSceneActivation)
                {
                    pending.Remove(load);
                    string[] parts = load.Key.Split('|');
                    Load(parts[0], (LoadSceneMode)Enum.Parse(typeof(LoadSceneMode), parts[1]));
                }
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene s in scenes.ToList())
                    Unload(s);
            }
            Scene scene = new Scene { data = new SceneData { name = name } };
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single)
                activeScene = scene;
            // A name with no builder still loads, as an empty scene. Unity refuses a scene that is
            // not in the build settings and logs an error.
            if (builds.TryGetValue(name, out Action build))
            {
                loadingScene = scene;
                try { build(); }
                finally { loadingScene = null; }
            }
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (GameObject g in sourceScene.GetRootGameObjects())
                g.SetScene(destinationScene);
            Unload(sourceScene);
        }

        static bool Unload(Scene scene)
        {
            if (!scene.IsValid() || !scenes.Remove(scene))
                return false;
            foreach (GameObject g in scene.GetRootGameObjects())
                Host.DestroyNow(g);
            scene.data.loaded = false;
            if (activeScene == scene)
                activeScene = scenes.FirstOrDefault();
            return true;
        }

        public static bool UnloadScene(string name) { return Unload(GetSceneByName(name)); }
    }
}
