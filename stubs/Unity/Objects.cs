// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform, MonoBehaviour, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object
    {
        static int _nextId = 1;
        readonly int _id = _nextId++;
        internal bool _destroyed;
        public virtual string name { get; set; } = "";
        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && _destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float delay)
        {
            if (IsNull(obj)) return;
            if (delay > 0f) { EngineLoop.Schedule(Time.time + delay, () => DestroyImmediate(obj)); return; }
            EngineLoop.Schedule(-1f, () => DestroyImmediate(obj));
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            // Passing a Transform destroys its whole GameObject here, while Unity refuses to
            // destroy a Transform and logs an error instead.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) t.gameObject.DestroyTree();
            else if (obj is Component c) c.gameObject?.RemoveComponent(c);
            else obj._destroyed = true;
        }
        public static void DestroyImmediate(Object obj, bool allowAssets) => DestroyImmediate(obj);
        /// <summary>
        /// Does nothing here, while Unity moves the root object into a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null);
        /// <summary>
        /// worldPositionStays is ignored, so the clone always keeps the original's local position
        /// and rotation under the new parent; Unity does that only for false and keeps the world
        /// position for true.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, position, rotation);

        /// <summary>
        /// The sort mode is ignored: results come in hierarchy order from the root list and are not
        /// sorted by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
            => EngineLoop.Roots.ToArray().SelectMany(g => g.GetComponentsInChildren<T>(false)).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
        public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        bool _activeSelf = true;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        Transform _transform;
        public Transform transform => _transform;
        public GameObject gameObject => this;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }
        GameObject(string name, bool root)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineLoop.Roots.Add(this);
        }
        internal GameObject(string name, Transform customTransform)
        {
            this.name = name;
            _transform = customTransform;
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineLoop.Roots.Add(this);
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
        public static GameObject Find(string name) => EngineLoop.Roots.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponentsInChildren<Transform>(false)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Deactivating sends no OnDisable here. Reactivating reaches only EngineLoop.Awake, which
        /// exits early for behaviours already awoken, so OnEnable is not sent again. Unity sends
        /// OnDisable and OnEnable on each change.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!was && activeInHierarchy) EngineLoop.Activate(this);
        }
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = type == typeof(RectTransform) ? ConvertToRect() : (Component)Activator.CreateInstance(type, true);
            if (c is Transform) return c;
            c._gameObject = this;
            c.name = name;
            _components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (activeInHierarchy && c is Behaviour b) EngineLoop.Awake(b);
            return c;
        }
        RectTransform ConvertToRect()
        {
            if (_transform is RectTransform r) return r;
            Transform old = _transform;
            r = new RectTransform { _gameObject = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            Transform parent = old.parent;
            foreach (Transform child in old._children.ToArray()) child.SetParent(r, false);
            _components[_components.IndexOf(old)] = r;
            _transform = r;
            old.SetParent(null, false);
            EngineLoop.Roots.Remove(this);
            if (parent != null) r.SetParent(parent, false); else EngineLoop.Roots.Add(this);
            return r;
        }
        internal void RemoveComponent(Component c)
        {
            // Only OnDestroy is sent here, while Unity first sends OnDisable to an enabled
            // behaviour on an active object.
            if (c is Behaviour b) EngineLoop.SendMessage(b, "OnDestroy");
            c._destroyed = true;
            _components.Remove(c);
        }
        internal void DestroyTree()
        {
            if (_destroyed) return;
            foreach (Transform child in transform._children.ToArray()) child.gameObject.DestroyTree();
            // As in RemoveComponent, no OnDisable comes before OnDestroy, unlike Unity.
            foreach (Component c in _components.ToArray()) if (c is Behaviour b) EngineLoop.SendMessage(b, "OnDestroy");
            foreach (Component c in _components) c._destroyed = true;
            _destroyed = true;
            transform.SetParent(null);
            EngineLoop.Roots.Remove(this);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => _components.FirstOrDefault(c => t.IsInstanceOfType(c));
        public Component GetComponent(string typeName) => _components.FirstOrDefault(c => c.GetType().Name == typeName);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => GetComponentsInChildren<Component>(includeInactive).Where(t.IsInstanceOfType).ToArray();
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go._components.OfType<T>());
            foreach (Transform child in go.transform._children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        /// <summary>
        /// includeInactive is ignored, and the walk in the parameterless overload also checks
        /// inactive parents, while Unity's default call skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>()
        {
            List<T> list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject._components.OfType<T>());
            return list.ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        /// <summary>A component goes by its GameObject's name.</summary>
        public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => _gameObject.GetComponent(t);
        public Component GetComponent(string typeName) => _gameObject.GetComponent(typeName);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> _children = new List<Transform>();
        Transform _parent;
        public virtual Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 wp = position; Quaternion wr = rotation;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this);
            else EngineLoop.Roots.Remove(gameObject);
            _parent = p;
            if (p != null) p._children.Add(this);
            else if (gameObject != null && !gameObject._destroyed) EngineLoop.Roots.Add(gameObject);
            if (worldPositionStays) { position = wp; rotation = wr; }
            if (!wasActive && gameObject != null && gameObject.activeInHierarchy) EngineLoop.Activate(gameObject);
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }
        public void LookAt(Vector3 target) { Vector3 d = target - position; if (d.sqrMagnitude > 1e-8f) rotation = Quaternion.LookRotation(d); }
        public void LookAt(Transform target) => LookAt(target.position);
        public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
        public void Rotate(Vector3 axis, float angle, Space space) { if (space == Space.World) rotation = Quaternion.AngleAxis(angle, axis) * rotation; else Rotate(axis, angle); }
        /// <summary>
        /// This moves along world axes, while Unity's one-argument Translate defaults to Space.Self
        /// and moves along the object's own rotated axes.
        /// </summary>
        public void Translate(Vector3 d) { position += d; }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        /// <summary>
        /// Setting false sends no OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get => _enabled; set { bool was = _enabled; _enabled = value; if (value && !was && gameObject != null && gameObject.activeInHierarchy) EngineLoop.SendMessage(this, "OnEnable"); } }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
        internal bool _awoken, _started;
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator _routine;
        internal MonoBehaviour _owner;
        internal bool _done;
        internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float _seconds;
        public WaitForSecondsRealtime(float seconds) { _seconds = seconds; }
    }
    /// <summary>
    /// Step has no case for WaitForFixedUpdate, so it acts like yield null and resumes after the
    /// next Update, while Unity resumes it after FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { _routine = routine, _owner = this };
            c._stack.Push(routine);
            EngineLoop.Coroutines.Add(c);
            EngineLoop.Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) { c._done = true; EngineLoop.Coroutines.Remove(c); } }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in EngineLoop.Coroutines.Where(c => c._routine == routine).ToList()) StopCoroutine(c); }
        public void Invoke(string method, float delay) => EngineLoop.Schedule(Time.time + delay, () => { if (this) EngineLoop.SendMessage(this, method); });
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The frame loop of this stand-in: the host calls <see cref="Frame"/> once per frame, which advances
    /// the clock and calls the life-cycle methods (Start, FixedUpdate, Update, LateUpdate, OnGUI) of every
    /// active behaviour, steps the coroutines and runs the scheduled (delayed) destroys.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(float at, Action act)> Scheduled = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Raised once per frame after the life cycle but before OnGUI, for the stand-in world's own upkeep.</summary>
        public static event Action BeforeGUI;

        internal static void Schedule(float at, Action act) => Scheduled.Add((at, act));

        public static bool SendMessage(Behaviour b, string method)
        {
            Type t = b.GetType();
            if (!Messages.TryGetValue((t, method), out MethodInfo mi))
            {
                for (Type k = t; k != null && mi == null; k = k.BaseType)
                    mi = k.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(t, method)] = mi;
            }
            if (mi == null) return false;
            try { mi.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Awake(Behaviour b)
        {
            if (b._awoken) return;
            b._awoken = true;
            SendMessage(b, "Awake");
            if (b.enabled && b.gameObject != null && b.gameObject.activeInHierarchy) SendMessage(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(false)) Awake(b);
        }

        static IEnumerable<Behaviour> Live() => Roots.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponentsInChildren<Behaviour>(false)).Where(b => b.enabled && !b._destroyed).ToList();

        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.fixedDeltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.BeginFrame();
            List<Behaviour> live = Live().ToList();
            foreach (Behaviour b in live) if (!b._started && !b._destroyed) { b._started = true; SendMessage(b, "Start"); }
            // FixedUpdate runs exactly once per frame, with fixedDeltaTime set to that frame's dt,
            // while Unity runs it zero or more times per frame at its own fixed step.
            foreach (Behaviour b in live) if (!b._destroyed) SendMessage(b, "FixedUpdate");
            foreach (Behaviour b in live) if (!b._destroyed) SendMessage(b, "Update");
            foreach (Coroutine c in Coroutines.ToList()) Step(c);
            foreach (Behaviour b in live) if (!b._destroyed) SendMessage(b, "LateUpdate");
            BeforeGUI?.Invoke();
            GUI.BeginFrame();
            foreach (Behaviour b in Live()) if (!b._destroyed) SendMessage(b, "OnGUI");
            RunScheduled();
            Input.EndFrame();
        }

        static void RunScheduled()
        {
            var due = Scheduled.Where(s => s.at <= Time.time).ToList();
            foreach (var s in due) Scheduled.Remove(s);
            foreach (var s in due) s.act();
        }

        internal static void Step(Coroutine c)
        {
            if (c._done) return;
            if (!c._owner || !c._owner.gameObject.activeInHierarchy) { c._done = true; Coroutines.Remove(c); return; }
            while (c._stack.Count > 0)
            {
                IEnumerator top = c._stack.Peek();
                if (top.Current is WaitForSeconds w && WaitUntil(top, w._seconds)) return;
                // The wait is measured on Time.time, the frame-driven clock, and not on real
                // elapsed time as in Unity.
                if (top.Current is WaitForSecondsRealtime wr && WaitUntil(top, wr._seconds)) return;
                if (top.Current is Coroutine inner && !inner._done) return;
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; c._stack.Clear(); break; }
                if (!more) { c._stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator nested) { c._stack.Push(nested); continue; }
                if (cur is WaitForSeconds ws) WaitStart[top] = Time.time;
                if (cur is WaitForSecondsRealtime wsr) WaitStart[top] = Time.time;
                return;
            }
            c._done = true;
            Coroutines.Remove(c);
        }

        static readonly Dictionary<IEnumerator, float> WaitStart = new Dictionary<IEnumerator, float>();
        static bool WaitUntil(IEnumerator e, float seconds)
        {
            if (!WaitStart.TryGetValue(e, out float start)) return false;
            if (Time.time - start < seconds) return true;
            WaitStart.Remove(e);
            return false;
        }
    }

    /// <summary>Copies an object the way Instantiate does: the whole hierarchy, components and their data, references inside it pointed at the copies.</summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)DeepCopy(original, new Dictionary<object, object>());
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyTree(source, map);
            foreach (var pair in map.ToList()) if (pair.Key is Component) FixFields(pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (clone.activeInHierarchy) EngineLoop.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            Transform t = source.transform is RectTransform ? new RectTransform() : new Transform();
            GameObject copy = new GameObject(source.name, t);
            if (!source.activeSelf) copy.SetActive(false);
            copy.layer = source.layer; copy.tag = source.tag;
            map[source] = copy;
            CopyFields(source.transform, t);
            map[source.transform] = t;
            foreach (Component c in source._components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                CopyFields(c, cc);
                cc._gameObject = copy;
                cc._destroyed = false;
                if (cc is Behaviour b) { b._awoken = false; b._started = false; }
                copy._components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.SetParent(t, false);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (Type k = t; k != null && k != typeof(Object); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly || k.Assembly != typeof(Object).Assembly) yield return f;
        }

        static void CopyFields(object from, object to)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                if (f.DeclaringType == typeof(Transform) && f.Name.Contains("_children")) continue;
                if (f.DeclaringType == typeof(Transform) && f.Name == "_parent") continue;
                if (f.DeclaringType == typeof(GameObject) || f.DeclaringType == typeof(Component)) continue;
                // Every instance field is copied, private ones included, while Unity's Instantiate
                // copies only serialised fields.
                f.SetValue(to, f.GetValue(from));
            }
        }

        static void FixFields(object obj, Dictionary<object, object> map)
        {
            var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var kv in map) seen[kv.Key] = kv.Value;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (f.DeclaringType == typeof(Transform) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Behaviour)) continue;
                f.SetValue(obj, DeepCopy(f.GetValue(obj), seen));
            }
        }

        // Unity objects outside the copied hierarchy stay shared; plain serialisable data is copied.
        static object DeepCopy(object v, Dictionary<object, object> seen)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsValueType) return v;
            if (seen.TryGetValue(v, out object done)) return done;
            if (v is Object && !(v is ScriptableObject)) return v;
            if (t.IsArray)
            {
                Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
                seen[v] = b;
                for (int i = 0; i < a.Length; i++) b.SetValue(DeepCopy(a.GetValue(i), seen), i);
                return b;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList a = (IList)v, b = (IList)Activator.CreateInstance(t);
                seen[v] = b;
                foreach (object o in a) b.Add(DeepCopy(o, seen));
                return b;
            }
            if (!t.IsSerializable && !(v is ScriptableObject)) return v;
            object copy = v is ScriptableObject ? Activator.CreateInstance(t, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            seen[v] = copy;
            foreach (FieldInfo f in AllFields(t)) f.SetValue(copy, DeepCopy(f.GetValue(v), seen));
            return copy;
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral) yield return f;
        }

        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }

    public static class Debug
    {
        /// <summary>Where log lines go; the host prints them.</summary>
        public static event Action<string> Logged;
        public static void Log(object m) => Logged?.Invoke("[Info] " + m);
        public static void LogWarning(object m) => Logged?.Invoke("[Warning] " + m);
        public static void LogError(object m) => Logged?.Invoke("[Error] " + m);
        public static void LogException(Exception e) => Logged?.Invoke("[Error] " + e);
    }
}
