// Stand-in for Unity's player loop: what the engine does each frame (Awake / OnEnable / Start / FixedUpdate / Update / the animators'
// OnAnimatorIK / LateUpdate / OnDisable / OnDestroy found by name, coroutines, deferred Destroy, Instantiate's copy). Host is the
// stand-in-only entry that the example and the tests call in place of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> liveObjects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Seconds that one frame lasts (unscaled).</summary>
        public static float frameTime = 0.02f;

        /// <summary>Set by Application.Quit: the host's loop ends.</summary>
        public static bool quitRequested;

        /// <summary>When true, an exception in a script stops the frame (tests); Unity itself logs it and goes on.</summary>
        public static bool rethrowExceptions;

        /// <summary>Called once a frame before the scripts, for the input stand-ins (InControl advances its devices).</summary>
        public static event Action BeforeFrame;

        public static void Frame()
        {
            Time.Advance(frameTime);
            Input.Advance();
            BeforeFrame?.Invoke();
            SceneManager.Advance();
            foreach (Component c in Behaviours())
            {
                if (!c.started && c.awoken && ((Behaviour)c).isActiveAndEnabled)
                {
                    c.started = true;
                    Run(c, "Start");
                }
            }
            // Exactly one fixed step runs per frame while timeScale is above zero, whatever
            // fixedDeltaTime and frameTime are. Unity instead runs FixedUpdate zero or more times
            // a frame, catching up with the elapsed time. For example, with frameTime 0.02 and
            // fixedDeltaTime 0.01, Unity would make two fixed steps a frame, while this stub makes
            // one and advances fixedTime by 0.01.
            if (Time.timeScale > 0f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                ResumeCoroutines(typeof(WaitForFixedUpdate));
            }
            CallAll("Update");
            ResumeCoroutines(null);
            // OnAnimatorIK is sent once per active animator with layer index 0, to every started
            // script on the animator's object. Unity calls it once for each layer that has its IK
            // pass turned on, and not at all when no layer does.
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
                if (animator.isActiveAndEnabled)
                    foreach (MonoBehaviour c in animator.GetComponents<MonoBehaviour>())
                        if (c.started && c.isActiveAndEnabled)
                            Send(c, "OnAnimatorIK", 0);
            CallAll("LateUpdate");
            ResumeCoroutines(typeof(WaitForEndOfFrame));
            ProcessDestroys();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !quitRequested; i++)
                Frame();
        }

        /// <summary>Runs frames for this many seconds of unscaled time.</summary>
        public static void Run(float seconds) { Frames(Mathf.CeilToInt(seconds / frameTime)); }

        /// <summary>Runs frames until the condition holds; false when it didn't within maxSeconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            for (float t = 0f; t < maxSeconds && !quitRequested; t += frameTime)
            {
                if (condition())
                    return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Wipes every object, coroutine, key and scene: a new start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject g in liveObjects)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                    c.destroyed = true;
            }
            liveObjects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            PlayerPrefs.Reset();
            Cursor.Reset();
            Physics.Reset();
            AudioListener.Reset();
            Steamworks.SteamAPI.Reset();
            InControl.InputManager.Reset();
        }

        static List<Component> Behaviours()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject g in liveObjects.ToList())
                if (g.activeInHierarchy)
                    list.AddRange(g.components.Where(c => c is MonoBehaviour));
            return list;
        }

        static void CallAll(string message)
        {
            foreach (Component c in Behaviours())
                if (c.started && !c.destroyed && ((Behaviour)c).isActiveAndEnabled)
                    Run(c, message);
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= args && !m.IsGenericMethodDefinition)
                    .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
            }
            methods[key] = found;
            return found;
        }

        /// <summary>Calls a message by name as Unity does (private too, with or without its argument); an IEnumerator result runs as a coroutine when it is Start.</summary>
        internal static object Send(Component c, string name, object arg)
        {
            MethodInfo m = Find(c.GetType(), name, 1);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        static void Run(Component c, string name)
        {
            object result = Send(c, name, null);
            if (result is IEnumerator routine && name == "Start")
                StartCoroutine((MonoBehaviour)c, routine, null);
        }

        internal static void Report(Exception e)
        {
            if (rethrowExceptions)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            Debug.LogException(e);
        }

        static void Wake(Component c)
        {
            if (c.destroyed)
                return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                    Send(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabled && !c.onEnabled && !c.destroyed && c.owner.activeInHierarchy)
            {
                c.onEnabled = true;
                if (c is MonoBehaviour)
                    Send(c, "OnEnable", null);
            }
        }

        static void Sleep(Component c)
        {
            if (c.onEnabled)
            {
                c.onEnabled = false;
                if (c is MonoBehaviour)
                    Send(c, "OnDisable", null);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.owner.activeInHierarchy)
                Wake(c);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.owner == null || !b.owner.activeInHierarchy)
                return;
            if (b.enabled)
                Wake(b);
            else
                Sleep(b);
        }

        // The objects under root whose own flags are on, root's own flag aside.
        static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    foreach (GameObject g in Subtree(child.gameObject))
                        yield return g;
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || go.destroyed || wasActive == go.activeInHierarchy)
                return;
            foreach (GameObject g in Subtree(go).ToList())
            {
                foreach (Component c in g.components.ToList())
                {
                    if (wasActive)
                    {
                        Sleep(c);
                        if (c is MonoBehaviour mb)
                            StopCoroutines(mb, co => true);
                    }
                    else
                    {
                        Wake(c);
                    }
                }
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null))
                pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            foreach (var pair in pendingDestroys.ToList())
            {
                if (pair.Value <= Time.time)
                {
                    pendingDestroys.Remove(pair);
                    DestroyNow(pair.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Descendants(true).ToList())
                {
                    foreach (Component c in g.components.ToList())
                        DestroyComponent(c);
                    g.destroyed = true;
                    liveObjects.Remove(g);
                }
                if (go.transform.parentValue != null)
                    go.transform.parentValue.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                    DestroyNow(c.gameObject);
                else
                {
                    DestroyComponent(c);
                    c.owner.components.Remove(c);
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            Sleep(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, co => true);
                if (c.awoken)
                    Send(c, "OnDestroy", null);
            }
            c.destroyed = true;
        }

        /// <summary>Unity's Instantiate: copies the object, its components' serialized fields and its children; references inside the copy point into the copy.</summary>
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>();
            List<GameObject> sources = source.Descendants(true).ToList();
            foreach (GameObject g in sources)
            {
                GameObject copy = new GameObject(g.name, true, g.transform.GetType()) { tag = g.tag, layer = g.layer, activeSelfValue = g.activeSelfValue };
                map[g] = copy;
                map[g.transform] = copy.transform;
                foreach (Component c in g.components.Skip(1))
                {
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.owner = copy;
                    copy.components.Add(cc);
                    map[c] = cc;
                }
            }
            foreach (GameObject g in sources)
            {
                foreach (Component c in g.components)
                    CopyFields(c, (Component)map[c], map, c is Transform || c.GetType().Assembly == typeof(Object).Assembly);
                foreach (Transform child in g.transform.children)
                {
                    Transform childCopy = (Transform)map[child];
                    childCopy.parentValue = (Transform)map[g.transform];
                    childCopy.parentValue.children.Add(childCopy);
                }
            }
            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            foreach (GameObject g in sources)
                ((GameObject)map[g]).isAsset = false;
            root.SetScene(SceneManager.loadingScene ?? SceneManager.activeScene);
            Transform rt = root.transform;
            if (parent != null)
            {
                rt.parentValue = parent;
                parent.children.Add(rt);
            }
            if (position.HasValue)
                rt.position = position.Value;
            if (rotation.HasValue)
                rt.rotation = rotation.Value;
            liveObjects.AddRange(sources.Select(g => (GameObject)map[g]));
            if (root.activeInHierarchy)
                foreach (GameObject g in root.Descendants(false).ToList())
                    foreach (Component c in g.components.ToList())
                        Wake(c);
            return (Object)map[original];
        }

        static readonly HashSet<string> bookkeeping = new HashSet<string> { "instanceID", "destroyed", "owner", "awoken", "onEnabled", "started", "parentValue", "children" };

        static void CopyFields(object from, object to, Dictionary<object, object> map, bool allFields)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = allFields || t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (bookkeeping.Contains(f.Name) || f.IsDefined(typeof(NonSerializedAttribute)))
                        continue;
                    if (!engineType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType)))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsGenericType)
                return false;
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map));
                return copy;
            }
            if (t.Assembly == typeof(object).Assembly)
            {
                if (t.IsValueType)
                    return value;
                try { return Activator.CreateInstance(t, value); }
                catch (MissingMethodException) { return value; }
            }
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = t.IsValueType ? value : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, copy, map, true);
                return copy;
            }
            return value;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    Report(e);
                    return;
                }
                if (co.done)
                    return;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object wait = top.Current;
                if (wait is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = wait;
                co.resumeFrame = Time.frameCount + 1;
                if (wait is WaitForSeconds w)
                    co.until = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, Type phase)
        {
            object w = co.wait;
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame)
                return w.GetType() == phase;
            if (phase != null)
                return false;
            if (w is WaitForSeconds)
                return Time.time >= co.until;
            if (w is Coroutine c)
                return c.done;
            if (w is AsyncOperation op)
                return op.isDone;
            if (w is CustomYieldInstruction custom)
                return !custom.keepWaiting;
            return Time.frameCount >= co.resumeFrame;
        }

        static void ResumeCoroutines(Type phase)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done)
                    continue;
                if (co.owner.destroyed)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    continue;
                }
                if (Ready(co, phase))
                    Step(co);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int resumeFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int readyFrame;

        public bool allowSceneActivation = true;

        public bool isDone { get { return Time.frameCount >= readyFrame && allowSceneActivation; } }

        /// <summary>
        /// Progress here is computed from the frames left until readyFrame, not from real loading
        /// work. With two frames left it gives 0, with one left 0.45, and from readyFrame on 0.9.
        /// It stays at 0.9 while allowSceneActivation is false, as in Unity, and becomes 1 once
        /// isDone holds.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0.9f * Mathf.Clamp01(1f - (readyFrame - Time.frameCount) / 2f); } }
    }
}
