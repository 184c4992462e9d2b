// Stand-in for Unity's Resources and its prefabs: a view is a JSON file under Resources/ (the game's src/Resources, copied beside the
// program) that describes a GameObject tree, its components and their fields; missing art (Sprite, Texture, AudioClip...) comes back
// as a blank placeholder (a clip of a second's silence), a missing menu as null. A view's objects carry RectTransforms.
//
// The views' format:
//   { "name": "...", "active": true, "tag": "...", "position": [x, y, z],
//     "components": [ { "$type": "TypeName", "field": value, ... } ],
//     "children": [ <the same, for each child> ] }
// A value is a JSON number, bool, string (an enum by its name), array (for an array or List, or the numbers of a Vector2/3, Color,
// Rect), object (a [Serializable] class) or a reference: "@" is the root, "@a/b" the object at that path, "@a/b:Type" a component
// of it, "res:Path" (or "res:Path:Type") another view or asset. An event field (a button's onClick, a slider's onValueChanged) takes
// a list of "@a/b:Type.Method" or { "call": "@a/b:Type.Method", "arg": value }. "$type": "RectTransform" sets the object's own one.
// A node with "view": "res:Path" is a copy of that view (a nested prefab): its "@" paths stay its own, and the node's name, active,
// position, children and components (fields set on the copy's component of that type, or a component added) override it.
// A folder's _default.json stands for each prefab of that folder that has no view of its own (e.g. Hat/: every hat carries a Hat).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Type[] art = { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(AudioClip), typeof(Material) };

        /// <summary>The folder that holds the views; by default Resources beside the program.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            if (!cache.TryGetValue(path, out Object asset))
            {
                string file = Path.Combine(root, path + ".json");
                if (!File.Exists(file))
                    file = Path.Combine(root, Path.GetDirectoryName(path), "_default.json");
                if (File.Exists(file))
                    asset = View.Read(path, File.ReadAllText(file));
                cache[path] = asset;
            }
            if (asset != null && type.IsInstanceOfType(asset))
                return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            if (asset != null || path.StartsWith("Menus/"))
                return null;
            // Unlike Unity, whose Resources.Load returns null when nothing is at the path, a miss
            // outside Menus/ gives a fresh placeholder on each call, since only the null is
            // cached. For an untyped load, or a type that no art type fits, the placeholder is a
            // GameObject with a Transform. Otherwise it is the first type in the art list that the
            // requested type accepts. A requested type the placeholder isn't still gets null.
            Type blank = art.FirstOrDefault(t => type.IsAssignableFrom(t) && type != typeof(Object)) ?? typeof(GameObject);
            Object placeholder = blank == typeof(GameObject) ? new GameObject(Path.GetFileName(path), true, typeof(Transform))
                : blank == typeof(AudioClip) ? AudioClip.Create(path, 44100, 1, 44100, false) : (Object)Activator.CreateInstance(blank, true);
            placeholder.name = Path.GetFileName(path);
            return type.IsInstanceOfType(placeholder) ? placeholder : null;
        }

        /// <summary>
        /// The load runs at once inside this call, so asset is already set when the request is
        /// returned. Unity's ResourceRequest fills asset in the background, and it is only
        /// meaningful once isDone.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }

        /// <summary>
        /// Frees nothing and keeps the cache. The operation only carries a ready frame one past the
        /// current one, whereas Unity unloads the assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { readyFrame = Time.frameCount + 1 }; }

        internal static Type FindType(string name)
        {
            if (!types.TryGetValue(name, out Type found))
            {
                string engine = typeof(Object).Assembly.GetName().Name;
                found = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetName().Name == engine || a.GetReferencedAssemblies().Any(r => r.Name == engine))
                    .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);
                types[name] = found ?? throw new ArgumentException("No type named " + name);
            }
            return found;
        }

        sealed class View
        {
            GameObject rootObject;
            Transform scope;
            readonly List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
            readonly List<Transform> scopes = new List<Transform>();
            readonly List<JsonDocument> nested = new List<JsonDocument>();
            string path;

            internal static GameObject Read(string path, string json)
            {
                View view = new View { path = path };
                using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    view.rootObject = view.Build(doc.RootElement, null, null);
                    for (int i = 0; i < view.fields.Count; i++)
                    {
                        view.scope = view.scopes[i];
                        view.SetFields(view.fields[i].Key, view.fields[i].Value);
                    }
                    view.nested.ForEach(d => d.Dispose());
                }
                return view.rootObject;
            }

            GameObject Build(JsonElement node, Transform parent, Transform within)
            {
                GameObject go;
                bool copy = node.TryGetProperty("view", out JsonElement view);
                if (copy)
                {
                    JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, view.GetString().Substring(4) + ".json")),
                        new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
                    nested.Add(doc);
                    go = Build(doc.RootElement, parent, null);
                    if (node.TryGetProperty("name", out JsonElement rename))
                        go.name = rename.GetString();
                    parent = null;
                }
                else
                    go = new GameObject(node.TryGetProperty("name", out JsonElement n) ? n.GetString() : Path.GetFileName(path), true, typeof(RectTransform));
                within = within ?? go.transform;
                if (node.TryGetProperty("active", out JsonElement active))
                    go.activeSelfValue = active.GetBoolean();
                if (node.TryGetProperty("tag", out JsonElement tag))
                    go.tag = tag.GetString();
                if (node.TryGetProperty("position", out JsonElement position))
                    go.transform.localPosition = (Vector3)Convert(position, typeof(Vector3));
                if (parent != null)
                {
                    go.transform.parentValue = parent;
                    parent.children.Add(go.transform);
                }
                if (node.TryGetProperty("components", out JsonElement components))
                {
                    foreach (JsonElement c in components.EnumerateArray())
                    {
                        Type type = FindType(c.GetProperty("$type").GetString());
                        Component component = typeof(Transform).IsAssignableFrom(type) ? go.transform : (copy ? go.GetComponent(type) : null) ?? go.AddComponent(type);
                        fields.Add(new KeyValuePair<Component, JsonElement>(component, c));
                        scopes.Add(within);
                    }
                }
                if (node.TryGetProperty("children", out JsonElement children))
                    foreach (JsonElement child in children.EnumerateArray())
                        Build(child, go.transform, within);
                return go;
            }

            void SetFields(Component component, JsonElement c)
            {
                foreach (JsonProperty p in c.EnumerateObject())
                {
                    if (p.Name == "$type")
                        continue;
                    MemberInfo member = Member(component.GetType(), p.Name)
                        ?? throw new ArgumentException(path + ": " + component.GetType().Name + " has no field " + p.Name);
                    Type memberType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                    object current = member is FieldInfo f2 ? f2.GetValue(component) : ((PropertyInfo)member).GetValue(component);
                    if (current != null && current.GetType().GetMethod("AddPersistentListener") != null)
                    {
                        foreach (JsonElement call in p.Value.EnumerateArray())
                            AddListener(current, call);
                        continue;
                    }
                    object value = Convert(p.Value, memberType);
                    if (member is FieldInfo field)
                        field.SetValue(component, value);
                    else
                        ((PropertyInfo)member).SetValue(component, value);
                }
            }

            static MemberInfo Member(Type type, string name)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null; t = t.BaseType)
                {
                    FieldInfo field = t.GetField(name, flags);
                    if (field != null)
                        return field;
                    PropertyInfo property = t.GetProperty(name, flags);
                    if (property != null && property.CanWrite)
                        return property;
                }
                return null;
            }

            void AddListener(object unityEvent, JsonElement call)
            {
                string target = call.ValueKind == JsonValueKind.String ? call.GetString() : call.GetProperty("call").GetString();
                int dot = target.LastIndexOf('.');
                object component = Reference(target.Substring(0, dot), typeof(Component));
                object argument = null;
                if (call.ValueKind == JsonValueKind.Object && call.TryGetProperty("arg", out JsonElement arg))
                {
                    MethodInfo m = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .First(x => x.Name == target.Substring(dot + 1) && x.GetParameters().Length == 1);
                    argument = Convert(arg, m.GetParameters()[0].ParameterType);
                }
                unityEvent.GetType().GetMethod("AddPersistentListener").Invoke(unityEvent, new[] { component, target.Substring(dot + 1), argument });
            }

            object Reference(string text, Type wanted)
            {
                if (text.StartsWith("res:"))
                {
                    string[] parts = text.Substring(4).Split(':');
                    Object asset = Load(parts[0], typeof(Object).IsAssignableFrom(wanted) && !typeof(Component).IsAssignableFrom(wanted) ? wanted : typeof(Object));
                    return parts.Length > 1 ? (asset as GameObject)?.GetComponent(FindType(parts[1])) : Pick(asset as GameObject, wanted) ?? asset;
                }
                string[] bits = text.Substring(1).Split(':');
                Transform t = bits[0].Length == 0 ? scope : scope.Find(bits[0])
                    ?? throw new ArgumentException(path + ": no object at " + bits[0]);
                if (bits.Length > 1)
                    return t.gameObject.GetComponent(FindType(bits[1])) ?? throw new ArgumentException(path + ": no " + bits[1] + " on " + bits[0]);
                return Pick(t.gameObject, wanted);
            }

            static object Pick(GameObject go, Type wanted)
            {
                if (go == null || wanted.IsInstanceOfType(go))
                    return go;
                return typeof(Component).IsAssignableFrom(wanted) ? go.GetComponent(wanted) : go;
            }

            object Convert(JsonElement v, Type type)
            {
                if (v.ValueKind == JsonValueKind.Null)
                    return null;
                if (v.ValueKind == JsonValueKind.String)
                {
                    string s = v.GetString();
                    if (type.IsEnum)
                        return Enum.Parse(type, s);
                    if (type != typeof(string) && (s.StartsWith("@") || s.StartsWith("res:")))
                        return Reference(s, type);
                    return s;
                }
                if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)
                    return v.GetBoolean();
                if (v.ValueKind == JsonValueKind.Number)
                    return type.IsEnum ? Enum.ToObject(type, v.GetInt32()) : System.Convert.ChangeType(v.GetDouble(), type == typeof(object) ? typeof(double) : type);
                if (v.ValueKind == JsonValueKind.Array)
                {
                    JsonElement[] items = v.EnumerateArray().ToArray();
                    if (type.IsArray)
                    {
                        Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                        for (int i = 0; i < items.Length; i++)
                            array.SetValue(Convert(items[i], type.GetElementType()), i);
                        return array;
                    }
                    if (typeof(IList).IsAssignableFrom(type))
                    {
                        IList list = (IList)Activator.CreateInstance(type);
                        foreach (JsonElement item in items)
                            list.Add(Convert(item, type.GetGenericArguments()[0]));
                        return list;
                    }
                    float[] n = items.Select(i => i.GetSingle()).Concat(new float[4]).ToArray();
                    if (type == typeof(Vector2))
                        return new Vector2(n[0], n[1]);
                    if (type == typeof(Vector3))
                        return new Vector3(n[0], n[1], n[2]);
                    if (type == typeof(Color))
                        return new Color(n[0], n[1], n[2], items.Length > 3 ? n[3] : 1f);
                    if (type == typeof(Rect))
                        return new Rect(n[0], n[1], n[2], n[3]);
                    throw new ArgumentException(path + ": can't read an array as " + type.Name);
                }
                object obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
                foreach (JsonProperty p in v.EnumerateObject())
                {
                    MemberInfo member = Member(type, p.Name) ?? throw new ArgumentException(path + ": " + type.Name + " has no field " + p.Name);
                    if (member is FieldInfo field)
                        field.SetValue(obj, Convert(p.Value, field.FieldType));
                    else
                        ((PropertyInfo)member).SetValue(obj, Convert(p.Value, ((PropertyInfo)member).PropertyType));
                }
                return obj;
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset;
    }
}
