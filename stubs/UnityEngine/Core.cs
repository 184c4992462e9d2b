// Stand-in for Unity's core objects (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform): hierarchy and state only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextID;
        internal readonly int instanceID = ++nextID;
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return instanceID; }

        /// <summary>
        /// Only the short type name is used here; Unity writes the full one, such as
        /// UnityEngine.GameObject.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other == null ? destroyed : ReferenceEquals(this, other); }

        public override int GetHashCode() { return instanceID; }

        public static void Destroy(Object obj, float t = 0f) { Host.Destroy(obj, t); }

        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of any object is moved here; Unity only warns for an object that isn't a
            // root and leaves it in its scene.
            if (go != null)
                go.transform.root.gameObject.SetScene(SceneManager.dontDestroyScene);
        }

        public static Object Instantiate(Object original) { return Host.Clone(original, null, null, null); }

        public static Object Instantiate(Object original, Transform parent) { return Host.Clone(original, parent, null, null); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Host.Clone(original, null, null, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Host.Clone(original, null, position, rotation); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Host.liveObjects.Where(g => g.activeInHierarchy)
                .SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : g.components.Where(type.IsInstanceOfType).Cast<Object>())
                .ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
    }

    public enum SendMessageOptions { RequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal Scene sceneValue;
        /// <summary>
        /// Any string is accepted here; in Unity, setting a tag that isn't defined in the project
        /// throws.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            this.components.Add(new Transform { owner = this });
            SetScene(SceneManager.loadingScene ?? SceneManager.activeScene);
            Host.liveObjects.Add(this);
            foreach (Type t in components)
                AddComponent(t);
        }

        internal GameObject(string name, bool asset, Type transformType)
        {
            this.name = name;
            isAsset = asset;
            Transform t = (Transform)Activator.CreateInstance(transformType);
            t.owner = this;
            components.Add(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public Scene scene { get { return transform.parent == null ? sceneValue : transform.root.gameObject.sceneValue; } }

        internal void SetScene(Scene s) { sceneValue = s; }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy { get { return !isAsset && !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
                return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            Host.ActiveChanged(this, was);
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type.IsInstanceOfType(transform) ? transform : transform.BecomeRectTransform();
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (!isAsset && components.Count > 1)
                Host.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return Descendants(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy || t == transform)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                        return found;
                }
            }
            return default(T);
        }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeSelfValue)
                yield break;
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Descendants(includeInactive))
                    yield return g;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // options is ignored in this stub; Unity with RequireReceiver logs an error when no
            // component has the method.
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour)
                    Host.Send(c, methodName, value);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, onEnabled, started;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return owner.GetComponentsInChildren(type, includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue)
                    return;
                enabledValue = value;
                Host.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && owner != null && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            IEnumerator routine = (IEnumerator)Host.Send(this, methodName, value);
            return routine == null ? null : Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { Host.StopCoroutines(this, c => c == routine); }

        public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(this, c => c.root == routine); }

        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, c => c.methodName == methodName); }

        public void StopAllCoroutines() { Host.StopCoroutines(this, c => true); }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>
    /// Only Self is defined; Unity also has World, so the world-space branch of Rotate can't be
    /// chosen by name here.
    /// </summary>
    public enum Space { Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }

        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }

        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }

        public Transform root { get { return parentValue == null ? this : parentValue.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (parentValue != null)
                parentValue.children.Remove(this);
            else if (newParent != null)
                gameObject.sceneValue = newParent.gameObject.scene;
            parentValue = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (!gameObject.isAsset)
                Host.ActiveChanged(gameObject, was);
        }

        // Unity swaps a GameObject's Transform for a RectTransform when a UI component asks for one.
        internal RectTransform BecomeRectTransform()
        {
            RectTransform r = new RectTransform { owner = owner, parentValue = parentValue };
            r.localPositionValue = localPositionValue;
            r.localRotationValue = localRotationValue;
            r.localScaleValue = localScaleValue;
            r.children.AddRange(children);
            foreach (Transform child in children)
                child.parentValue = r;
            if (parentValue != null)
                parentValue.children[parentValue.children.IndexOf(this)] = r;
            owner.components[0] = r;
            destroyed = true;
            return r;
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left as it is here; Unity reorders the root objects of its
            // scene.
            if (parentValue == null)
                return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                localRotationValue = localRotationValue * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // Anchors and the parent rect are ignored: Unity measures anchoredPosition from the
            // anchor reference point, so it equals localPosition only when that point is the
            // parent's pivot.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }

        public Rect rect
        {
            // The size is sizeDelta alone; Unity adds the anchor span times the parent's size,
            // which gives the same only when anchorMin equals anchorMax.
            get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
        }
    }
}
