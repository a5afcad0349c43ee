// Stand-in for the Unity engine (UnityEngine): Object with Instantiate/Destroy/Find, GameObject,
// Component, Behaviour and MonoBehaviour, the message methods found by name and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>
        /// Gives only the name here, whereas Unity's ToString adds the type in parentheses after
        /// the name.
        /// </summary>
        public override string ToString() { return name; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(original, position, rotation);
        }

        /// <summary>Acts at the end of the frame, or after t seconds of game time.</summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (!IsNull(obj))
            {
                FrameLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    var c = go.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (var c in go.components)
                    {
                        if (c is T t)
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        bool active = true;
        Transform trans;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] componentTypes) : this(name, false, componentTypes) { }

        internal GameObject(string name, bool rect, params Type[] componentTypes)
        {
            this.name = name;
            rect |= Array.IndexOf(componentTypes, typeof(RectTransform)) >= 0;
            trans = rect ? new RectTransform() : new Transform();
            trans.Attach(this);
            components.Add(trans);
            all.Add(this);
            foreach (var t in componentTypes)
            {
                if (t != typeof(RectTransform))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get { return trans; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string t) { return tag == t; }

        internal void SetActiveSilently(bool value) { active = value; }

        internal bool asset;

        /// <summary>
        /// Host: makes this new, still empty object a prefab asset. It is never active itself, so
        /// nothing in it runs; Instantiate gives active copies.
        /// </summary>
        public GameObject AsPrefab()
        {
            asset = true;
            active = false;
            return this;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (activeInHierarchy)
            {
                Lifecycle.Wake(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        /// <summary>The object itself always counts; children only while active, unless asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive, true);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive, bool self)
        {
            if (!self && !includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.trans.children)
            {
                Collect(child.gameObject, list, includeInactive, false);
            }
        }

        /// <summary>
        /// Parents are searched here whether or not their objects are active, whereas Unity by
        /// default returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = trans; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        /// <summary>OnEnable/OnDisable run when this changes whether the object is active in the hierarchy.</summary>
        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            Lifecycle.HierarchyChanged(this, was);
        }

        /// <summary>
        /// A tag that is not defined just gives null here, unlike Unity, which throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in all.ToArray())
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// The name is matched whole against each object, so a parent and child name joined by a
        /// slash finds nothing here, whereas Unity's Find accepts such a path.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in all.ToArray())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        GameObject owner;

        internal void Attach(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public bool CompareTag(string t) { return owner.tag == t; }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        internal bool awoken;
        internal bool onEnabled;
        internal bool started;

        /// <summary>Whether Update-like messages reach this component now.</summary>
        internal bool Running
        {
            get { return !destroyed && onEnabled && owner.activeInHierarchy; }
        }

        /// <summary>The stand-in's own per-component hooks, run beside the script messages.</summary>
        internal virtual void OnWake() { }
        internal virtual void OnGone() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        Lifecycle.Enable(this);
                    }
                    else
                    {
                        Lifecycle.Disable(this);
                    }
                }
            }
        }

    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine starts and takes its first step even when this object is inactive,
            // unlike Unity, which refuses to start a coroutine on an inactive GameObject and logs
            // it.
            var co = new Coroutine(this, routine);
            FrameLoop.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in FrameLoop.coroutines)
            {
                if (co.owner == this)
                {
                    co.done = true;
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A running routine; the frame loop resumes it when what it yielded comes due.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal object waitingFor;
        internal double resumeAt;
        internal int lastPhase = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            lastPhase = FrameLoop.phase;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                return;
            }
            waitingFor = routine.Current;
            if (waitingFor is WaitForSeconds w)
            {
                resumeAt = FrameLoop.time + w.seconds;
            }
        }

        /// <summary>Which yield kind this routine waits on: 0 frame or time, 1 fixed step, 2 end of frame.</summary>
        internal int Kind
        {
            get { return waitingFor is WaitForFixedUpdate ? 1 : waitingFor is WaitForEndOfFrame ? 2 : 0; }
        }

        internal bool Due
        {
            get
            {
                if (waitingFor is WaitForSeconds)
                {
                    return FrameLoop.time >= resumeAt - 1e-9;
                }
                // A yielded IEnumerator that is not a Coroutine is neither run nor waited for
                // here, so the routine resumes at the next pass for frame waits, as after a
                // yielded null, whereas Unity runs such an IEnumerator as a nested routine and
                // resumes only after it ends.
                var inner = waitingFor as Coroutine;
                return inner == null || inner.done;
            }
        }
    }

    /// <summary>Awake, OnEnable, OnDisable, OnDestroy and the other messages, found by name up the class chain.</summary>
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            MethodInfo m;
            if (cache.TryGetValue((type, name), out m))
            {
                return m;
            }
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsAbstract)
                    {
                        m = mi;
                        break;
                    }
                }
                if (m != null)
                {
                    break;
                }
            }
            cache[(type, name)] = m;
            return m;
        }

        /// <summary>Calls the message on a script; a thrown exception is logged, as the engine does.</summary>
        internal static void Send(Component c, string message, object arg = null)
        {
            if (!(c is MonoBehaviour))
            {
                return;
            }
            var m = Find(c.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                var result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine)
                {
                    ((MonoBehaviour)c).StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!c.destroyed)
                {
                    Send(c, message, arg);
                }
            }
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                c.OnWake();
                Send(c, "Awake");
            }
            var b = c as Behaviour;
            if (b != null && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                Enable(b);
            }
        }

        internal static void Enable(Behaviour b)
        {
            if (!b.onEnabled)
            {
                b.onEnabled = true;
                if (!b.started)
                {
                    FrameLoop.pendingStarts.Add(b);
                }
                Send(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b.onEnabled)
            {
                b.onEnabled = false;
                Send(b, "OnDisable");
            }
        }

        static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children.ToArray())
            {
                Subtree(child.gameObject, list);
            }
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            var list = new List<GameObject>();
            Subtree(go, list);
            foreach (var g in list)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (now && g.activeInHierarchy)
                    {
                        Wake(c);
                    }
                    else if (!now && c is Behaviour b)
                    {
                        Disable(b);
                    }
                }
                if (!now)
                {
                    foreach (var co in FrameLoop.coroutines)
                    {
                        if (co.owner.gameObject == g)
                        {
                            co.done = true;
                        }
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            var c = obj as Component;
            if (c != null)
            {
                Remove(c);
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (GameObject)obj;
            var list = new List<GameObject>();
            Subtree(go, list);
            foreach (var g in list)
            {
                foreach (var comp in g.components.ToArray())
                {
                    Remove(comp);
                }
            }
            foreach (var g in list)
            {
                g.destroyed = true;
                GameObject.all.Remove(g);
            }
            go.transform.Detach();
        }

        static void Remove(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c is Behaviour b)
            {
                Disable(b);
            }
            if (c.awoken)
            {
                Send(c, "OnDestroy");
                c.OnGone();
            }
            c.destroyed = true;
            foreach (var co in FrameLoop.coroutines)
            {
                if (co.owner == c)
                {
                    co.done = true;
                }
            }
        }
    }

    /// <summary>
    /// Instantiate: copies a GameObject with its children and components. Each component is
    /// constructed (field initialisers run) and its public and [SerializeField] fields copied;
    /// references into the original point at their copies.
    /// </summary>
    internal static class Cloner
    {
        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // An original that is neither a GameObject nor a Component comes back as the same
                // instance here, unlike Unity, whose Instantiate returns a new copy of it.
                return original;
            }
            var map = new Dictionary<Object, Object>();
            var root = Build(src, null, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
                }
            }
            root.transform.position = position ?? src.transform.position;
            root.transform.rotation = rotation ?? src.transform.rotation;
            root.SetActiveSilently(false);
            root.SetActive(src.activeSelf || src.asset);
            return (T)map[original];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform);
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (parent != null)
            {
                dst.SetActiveSilently(src.activeSelf);
                dst.transform.SetParentSilently(parent);
                dst.transform.localPosition = src.transform.localPosition;
                dst.transform.localRotation = src.transform.localRotation;
            }
            foreach (var c in src.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(dst);
                    dst.components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (var child in src.transform.children)
            {
                Build(child.gameObject, dst.transform, map);
            }
            return dst;
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Serialized(f))
                    {
                        f.SetValue(to, Copy(f.GetValue(from), map));
                    }
                }
            }
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            // A null field stays null in the copy, whereas Unity's serializer gives a null field
            // whose type is a [Serializable] class a new default instance.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list)
                {
                    copy.Add(Copy(item, map));
                }
                return copy;
            }
            if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, type, map);
                return copy;
            }
            return value;
        }
    }
}
