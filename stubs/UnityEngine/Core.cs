// Stand-in for the Unity engine (UnityEngine core): objects, game objects, components, assets, life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public class Object
    {
        static readonly SortedDictionary<int, Object> live = new();
        static int nextId;
        internal int _id;
        internal bool _dead;
        string _name;

        public Object() { Register(); }
        internal void Register() { _id = ++nextId; _dead = false; live[_id] = this; }
        internal void Kill() { _dead = true; live.Remove(_id); }
        internal static IEnumerable<Object> All => live.Values;
        internal static List<Object> Snapshot() => live.Values.ToList();
        internal object ShallowCopy() => MemberwiseClone();

        public virtual string name { get => _name ?? ""; set => _name = value; }
        public int GetInstanceID() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object o) => o is Object b ? this == b : o is null && !Alive(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        static bool Alive(Object o) => o is not null && !o._dead;
        public static bool operator ==(Object a, Object b) { bool x = Alive(a), y = Alive(b); return x && y ? ReferenceEquals(a, b) : x == y; }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);
        /// <summary>
        /// Destruction happens at once and the delay t is ignored; Unity waits t seconds and never
        /// destroys before the end of the current frame, so there the object still tests as alive
        /// until then.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) => Life.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Life.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) { }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => All.OfType<T>().Where(o => o switch
        {
            GameObject g => g.activeInHierarchy,
            Behaviour b => b.isActiveAndEnabled,
            Component c => c.gameObject.activeInHierarchy,
            _ => true
        }).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> _comps = new();
        internal Transform _tr;
        internal bool _active = true, _asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; _tr = new Transform { _go = this }; _comps.Add(_tr); }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform => _tr;
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !_asset && (_tr._parent is null || _tr._parent._go.activeInHierarchy);
        public void SetActive(bool value) { if (_active == value) return; _active = value; Life.SyncTree(this); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) { if (type == typeof(RectTransform)) Life.ToRect(this); return _tr; }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in rc.types)
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            if (Life.NeedsRect(type)) Life.ToRect(this);
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            _comps.Add(c);
            if (c is MonoBehaviour m) Life.Sync(m);
            return c;
        }

        public Component GetComponent(Type type) { foreach (var c in _comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => _comps.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var r = new List<T>(); Walk(this, includeInactive, r); return r.ToArray(); }
        static void Walk<T>(GameObject g, bool inc, List<T> r)
        {
            if (!inc && !g.activeInHierarchy) return;
            r.AddRange(g._comps.OfType<T>());
            foreach (var ch in g._tr._children) Walk(ch._go, inc, r);
        }

        public static GameObject Find(string name)
        {
            var parts = (name ?? "").Trim('/').Split('/');
            foreach (var o in All)
                if (o is GameObject g && g.activeInHierarchy && Matches(g, parts)) return g;
            return null;
        }
        static bool Matches(GameObject g, string[] parts)
        {
            var t = g._tr;
            for (int i = parts.Length - 1; i >= 0; i--, t = t._parent)
                if (t is null || t._go.name != parts[i]) return false;
            return true;
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?._tr;
        public override string name { get => _go != null ? _go.name : base.name; set { if (_go != null) _go.name = value; else base.name = value; } }
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour m) Life.Sync(m); } }
        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { internal bool _awoken, _on, _started; }
    /// <summary>
    /// The instance gets no Awake or OnEnable here, while Unity sends both when it creates a
    /// ScriptableObject.
    /// </summary>
    public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true); }
    public class Sprite : Object { }
    /// <summary>
    /// Always null in this stub; Unity returns the named shader when the build contains it.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => null; }
    public class Camera : Behaviour { }
    public class Animator : Behaviour
    {
        public static int StringToHash(string name) { unchecked { uint h = 2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return (int)h; } }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new();
        readonly Dictionary<string, Vector4> vectors = new();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : default;
    }

    public class AssetBundle : Object
    {
        readonly List<Object> assets = new();
        /// <summary>
        /// The stream is read to its end and discarded, and an empty bundle comes back whatever the
        /// bytes are, so LoadAsset on it always gives null; Unity builds the bundle from the data
        /// and returns null when the data is not a valid bundle.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream) { try { stream?.CopyTo(Stream.Null); } catch (Exception) { } return new AssetBundle(); }
        /// <summary>
        /// Gives an empty bundle for any bytes, where Unity returns null for data that is not a
        /// bundle.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle();
        /// <summary>
        /// Unity has no such method; it fills a bundle with the given objects and marks game
        /// objects among them as assets, which keeps them out of activeInHierarchy and
        /// FindObjectsOfType.
        /// </summary>
        public static AssetBundle Create(string name, params Object[] assets)
        {
            var b = new AssetBundle { name = name };
            foreach (var a in assets)
            {
                b.assets.Add(a);
                if (a is GameObject g) { g._asset = true; Life.SyncTree(g); }
            }
            return b;
        }
        public Object LoadAsset(string name, Type type)
        {
            foreach (var a in assets)
                if (a && type.IsInstanceOfType(a) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)) return a;
            return null;
        }
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets) Life.Destroy(a);
            assets.Clear();
            Kill();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.Error.WriteLine("[Error] " + message);
    }

    static class Life
    {
        static readonly Dictionary<(Type, string), MethodInfo> msgs = new();

        /// <summary>
        /// A message method that returns IEnumerator is only invoked, which in C# runs none of its
        /// body, while Unity starts such a method as a coroutine.
        /// </summary>
        internal static void Send(Object o, string name)
        {
            var key = (o.GetType(), name);
            if (!msgs.TryGetValue(key, out var mi))
            {
                for (var t = o.GetType(); t != null && mi == null; t = t.BaseType)
                    mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                msgs[key] = mi;
            }
            if (mi == null) return;
            try { mi.Invoke(o, null); }
            catch (TargetInvocationException e) { Debug.LogError($"{o.GetType().Name}.{name}: {e.InnerException}"); }
        }

        internal static void Sync(MonoBehaviour m)
        {
            if (!m || m._go is null) return;
            if (!m._awoken && m._go.activeInHierarchy) { m._awoken = true; Send(m, "Awake"); if (!m) return; }
            bool want = m._awoken && m.isActiveAndEnabled;
            if (want && !m._on) { m._on = true; Send(m, "OnEnable"); }
            else if (!want && m._on) { m._on = false; Send(m, "OnDisable"); }
        }

        internal static void Collect(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var c in g._tr._children) Collect(c._go, list);
        }

        internal static void SyncTree(GameObject root)
        {
            var list = new List<GameObject>();
            Collect(root, list);
            foreach (var g in list)
                if (g) foreach (var c in g._comps.ToArray()) if (c is MonoBehaviour m) Sync(m);
        }

        static void Down(MonoBehaviour m)
        {
            if (m._on) { m._on = false; Send(m, "OnDisable"); }
            if (m._awoken) { m._awoken = false; Send(m, "OnDestroy"); }
        }

        internal static void Destroy(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject g:
                    var list = new List<GameObject>();
                    Collect(g, list);
                    foreach (var x in list) foreach (var c in x._comps.ToArray()) if (c is MonoBehaviour m && m) Down(m);
                    g._tr._parent?._children.Remove(g._tr);
                    g._tr._parent = null;
                    foreach (var x in list) { foreach (var c in x._comps) c.Kill(); x.Kill(); }
                    break;
                case Transform:
                    Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) Down(mb);
                    c._go?._comps.Remove(c);
                    c.Kill();
                    break;
                default:
                    o.Kill();
                    break;
            }
        }

        internal static bool NeedsRect(Type t) =>
            typeof(UI.Graphic).IsAssignableFrom(t) || typeof(Canvas).IsAssignableFrom(t) ||
            typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) && t.Namespace is "UnityEngine.UI" or "TMPro";

        internal static void ToRect(GameObject g)
        {
            var old = g._tr;
            if (old is RectTransform) return;
            var rt = new RectTransform { _go = g, _parent = old._parent, _children = old._children, localPosition = old.localPosition, localScale = old.localScale };
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var c in rt._children) c._parent = rt;
            g._comps[g._comps.IndexOf(old)] = rt;
            g._tr = rt;
            old._children = new List<Transform>();
            old.Kill();
        }
    }

    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fields = new();

        static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var r)) return r;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                l.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fields[type] = l.ToArray();
        }

        internal static Object Clone(Object orig, Transform parent, bool stays)
        {
            if (!orig) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = orig as GameObject ?? (orig as Component)?._go;
            if (src is null)
            {
                var c = (Object)orig.ShallowCopy();
                c.Register();
                c.name = orig.name + "(Clone)";
                return c;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var gos = new List<GameObject>();
            Life.Collect(src, gos);
            foreach (var g in gos)
            {
                map[g] = New(g);
                foreach (var c in g._comps) map[c] = New(c);
            }
            foreach (var kv in map)
                foreach (var f in Fields(kv.Key.GetType())) f.SetValue(kv.Value, Map(f.GetValue(kv.Key), map, true));
            foreach (var o in map.Values)
            {
                o.Register();
                if (o is GameObject g) g._asset = false;
                if (o is MonoBehaviour m) m._awoken = m._on = m._started = false;
            }
            var root = (GameObject)map[src];
            root._tr._parent = null;
            root.name = src.name + "(Clone)";
            if (parent)
            {
                if (stays) root._tr.localPosition = src._tr.position;
                root._tr.Attach(parent, stays);
            }
            Life.SyncTree(root);
            return map[orig];
        }

        static Object New(Object o) => (Object)RuntimeHelpers.GetUninitializedObject(o.GetType());

        static bool Own(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsPointer && (t.IsValueType ? t.Assembly != typeof(Cloner).Assembly : (t.Attributes & TypeAttributes.Serializable) != 0) &&
            !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");

        static object Map(object v, Dictionary<Object, Object> map, bool full)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // Every UnityEvent field in a copy becomes a new event with no listeners; Unity
                // keeps the persistent listeners set up in the inspector and drops only those
                // added at runtime.
                case UnityEventBase e: return full ? Activator.CreateInstance(e.GetType(), true) : e;
                case string or Delegate: return v;
            }
            var t = v.GetType();
            // The engine does not serialize dictionaries, so a copy starts with an empty one.
            if (full && v is IDictionary) return Activator.CreateInstance(t);
            if (full && v is Array a)
            {
                var n = (Array)a.Clone();
                if (a.Rank == 1 && !t.GetElementType().IsPrimitive)
                    for (int i = 0; i < a.Length; i++) n.SetValue(Map(a.GetValue(i), map, true), i);
                return n;
            }
            if (full && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) l.Add(Map(x, map, true));
                return l;
            }
            if (Own(t) && (full || t.IsValueType))
            {
                var c = ShallowBox(v);
                foreach (var f in Fields(t)) f.SetValue(c, Map(f.GetValue(v), map, false));
                return c;
            }
            return v;
        }

        static readonly Func<object, object> mwc = (Func<object, object>)Delegate.CreateDelegate(typeof(Func<object, object>),
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));
        static object ShallowBox(object v) => mwc(v);
    }
}
