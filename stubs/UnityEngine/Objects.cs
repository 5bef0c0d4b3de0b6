// Stand-in for the game engine's object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour (plain stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Base of every engine object. A destroyed object compares equal to null and is false.</summary>
    public partial class Object
    {
        static int nextId;
        [NonSerialized] internal int instanceId = ++nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName = "";

        public string name
        {
            get => this is Component c ? (c.gameObject is GameObject g ? g.objName : "") : objName;
            set { if (this is Component c) { if (c.gameObject != null) c.gameObject.objName = value ?? ""; } else objName = value ?? ""; }
        }

        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && this == o;
        }
        public override int GetHashCode() => instanceId;

        /// <summary>Destroys the object at the end of the frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// Does nothing in this stub; Unity marks the target so that it survives the next scene
        /// load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>What a plain copy of a non-scene object (material, mesh, texture) looks like.</summary>
        internal virtual Object CloneAsset()
        {
            var o = (Object)MemberwiseClone();
            o.instanceId = ++nextId;
            o.destroyed = false;
            return o;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, true, position, rotation);

        /// <summary>Live components (or GameObjects) of type T on active objects, enabled or not.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T), false).Cast<T>().ToArray();
        /// <summary>With includeInactive, objects that are not active in the hierarchy are included too.</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => (T)Find(typeof(T), false).FirstOrDefault();

        static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in Engine.LiveObjects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.comps.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }

    /// <summary>A node in the scene (or, made with CreatePrefab, an asset outside it).</summary>
    public partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool asset, listed, dying;
        [NonSerialized] internal bool activeSelfField = true;
        [NonSerialized] int layerField;
        [NonSerialized] string tagField = "Untagged";
        [NonSerialized] Transform transformField;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asAsset)
        {
            this.name = name;
            asset = asAsset;
            transformField = new Transform();
            transformField.go = this;
            comps.Add(transformField);
            if (!asAsset) Engine.AddLive(this);
        }

        /// <summary>Makes an asset root (a prefab): outside the scene, no callbacks, not found by queries.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        public Transform transform => transformField;
        public int layer { get => layerField; set => layerField = value; }
        /// <summary>
        /// Any string is accepted here, and null becomes "Untagged"; Unity throws when the tag
        /// being set is not defined in its tag list.
        /// </summary>
        public string tag { get => tagField; set => tagField = value ?? "Untagged"; }
        public bool CompareTag(string t) => tagField == t;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformField; t != null; t = t.parentField)
                    if (!t.go.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // In this stub a destroyed object is silently ignored, while Unity throws
            // MissingReferenceException when SetActive is called on a destroyed GameObject.
            if (destroyed || activeSelfField == value) return;
            activeSelfField = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            if (type == typeof(Transform)) return transformField;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            c.OnAttached();
            Engine.Refresh(this, false);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (!c.destroyed && c is T t) return t; return default; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in comps) if (!c.destroyed && c is T t) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Walk(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            foreach (var go in Walk(includeInactive)) foreach (var c in go.comps) if (!c.destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transformField; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>This object and its descendants, depth first, skipping inactive branches unless asked.</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(transformField);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.destroyed) continue;
                yield return t.go;
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    var ch = t.children[i];
                    if (includeInactive || ch.go.activeSelfField) stack.Push(ch);
                }
            }
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool registered;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }

        /// <summary>Runs right after the component is attached (engine bookkeeping).</summary>
        internal virtual void OnAttached() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
    }

    /// <summary>Position, rotation, scale and place in the hierarchy. World position is the parent's
    /// position plus localPosition (translation only); rotation is parent rotation times localRotation.</summary>
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] Vector3 localPos;
        [NonSerialized] Quaternion localRot = Quaternion.identity;
        [NonSerialized] Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            // This stub ignores the parent's rotation and scale, so children of a rotated or
            // scaled parent land elsewhere than in Unity, which rotates and scales localPosition
            // by the parent before adding the parent's position.
            get => parentField != null ? parentField.position + localPos : localPos;
            set => localPos = parentField != null ? value - parentField.position : value;
        }
        public Quaternion rotation
        {
            get => parentField != null ? parentField.rotation * localRot : localRot;
            set => localRot = parentField != null ? Quaternion.Inverse(parentField.rotation) * value : value;
        }
        public Vector3 lossyScale
        {
            get
            {
                var s = localScl;
                for (var p = parentField; p != null; p = p.parentField) s = Vector3.Scale(s, p.localScl);
                return s;
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentField != null ? parentField.children.IndexOf(this) : 0;

        public bool IsChildOf(Transform p)
        {
            if (p is null) return false;
            for (var t = this; t != null; t = t.parentField) if (ReferenceEquals(t, p)) return true;
            return false;
        }

        /// <summary>A direct child by name; "a/b" walks down a path.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (!c.destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (destroyed) return;
            if (p is not null && p.IsChildOf(this)) return;
            var wp = position; var wr = rotation;
            RawSetParent(p);
            if (worldPositionStays) { position = wp; rotation = wr; }
            Engine.Refresh(go);
        }

        internal void RawSetParent(Transform p)
        {
            if (p is not null && p.destroyed) p = null;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
        }

        internal void CopyLocalFrom(Transform o) { localPos = o.localPos; localRot = o.localRot; localScl = o.localScl; }
    }

    /// <summary>A component that can be switched on and off.</summary>
    public partial class Behaviour : Component
    {
        [NonSerialized] internal bool enabledField = true;
        [NonSerialized] internal bool awoken, started, enableState;

        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; if (go != null) Engine.Refresh(go, false); }
        }
        public bool isActiveAndEnabled => !destroyed && enabledField && go != null && !go.asset && go.activeInHierarchy;
    }

    /// <summary>Base of scripts; callbacks (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI,
    /// OnDisable, OnDestroy) are found by name at any access level.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            return Coroutines.Start(this, routine);
        }
    }

    /// <summary>Unity's "coroutine handle": what StartCoroutine returns and what can be yielded to wait for it.</summary>
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal int steppedFrame = -1;
        internal List<Coroutine> waiters;
        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Instantiate: copies a whole hierarchy with every component's fields. References into the
    /// copied hierarchy point at the copies; references outside are kept; arrays, List&lt;T&gt; and
    /// [Serializable] objects (UnityEvent too) are copied the same way; [NonSerialized] fields keep the
    /// new component's own initial value.</summary>
    internal static partial class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject g) return CloneTree(g, parent, worldStays, pos, rot, out _);
            if (original is Component c)
            {
                CloneTree(c.gameObject, parent, worldStays, pos, rot, out var map);
                return (Object)map[c];
            }
            var copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot,
            out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = Build(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (a, b) in pairs)
            {
                CopyFields(a, b, a.GetType(), map, true);
                if (a is Behaviour ba) ((Behaviour)b).enabledField = ba.enabledField;
            }

            var t = root.transform;
            if (parent is not null && parent.destroyed) parent = null;
            if (parent is not null)
            {
                t.RawSetParent(parent);
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot ?? Quaternion.identity; }
                else if (worldStays) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            }
            else
            {
                t.position = pos ?? src.transform.position;
                t.rotation = rot ?? src.transform.rotation;
                root.asset = false;
            }
            Engine.Refresh(root);
            return root;
        }

        static GameObject Build(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var ng = new GameObject(src.name, true);
            ng.layer = src.layer;
            ng.tag = src.tag;
            ng.activeSelfField = src.activeSelfField;
            ng.transform.CopyLocalFrom(src.transform);
            map[src] = ng;
            map[src.transform] = ng.transform;
            foreach (var c in src.comps)
            {
                if (c.destroyed || c is Transform) continue;
                Component nc;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (MissingMethodException) { nc = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType()); }
                nc.go = ng;
                ng.comps.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in src.transform.children)
            {
                if (ch.destroyed) continue;
                var nch = Build(ch.gameObject, map, pairs);
                nch.transform.RawSetParent(ng.transform);
            }
            return ng;
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, bool component)
        {
            for (var t = type; t != null && !(component ? IsEngineBase(t) : t == typeof(object)); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    // In this stub private fields without [SerializeField] are copied as well,
                    // unlike Unity, whose Instantiate copies only serialized fields (public ones
                    // or those marked [SerializeField]) and leaves all other fields at the copy's
                    // initial values.
                    if (NotCopied(f) || f.IsLiteral) continue;
                    var fresh = f.GetValue(dst);
                    f.SetValue(dst, CopyValue(f.GetValue(src), fresh, map));
                }
        }

        static object CopyValue(object v, object fresh, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is decimal || v is Type) return v;
            if (type.IsValueType)
            {
                if (IsPlain(type)) return v;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!NotCopied(f)) f.SetValue(v, CopyValue(f.GetValue(v), null, map));
                return v;
            }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                if (arr.Rank != 1) return arr.Clone();
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), null, map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(CopyValue(e, null, map));
                return nl;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                object n;
                try { n = Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(type); }
                map[v] = n;
                CopyFields(v, n, type, map, false);
                return n;
            }
            // Anything else (dictionaries, sets, plain classes): the new component's own value if it
            // made one in its field initialiser, else the same reference.
            return fresh ?? v;
        }

#pragma warning disable SYSLIB0050
        static bool NotCopied(FieldInfo f) => f.IsNotSerialized;
#pragma warning restore SYSLIB0050

        static bool IsPlain(Type t)
        {
            var ns = t.Namespace ?? "";
            if (ns == "UnityEngine" || ns.StartsWith("System")) return true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !(f.FieldType.IsValueType && IsPlain(f.FieldType))) return false;
            return true;
        }
    }
}
