// Stand-in for the Unity engine (UnityEngine), not Unity's code: objects, components, behaviours
// and the player loop, with only the members the game's scripts call. Host is what Unity's player
// does: each Host.Step() advances one fixed step of 0.02 s, and Host.Reset() ends the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // Unity's null check: a destroyed object compares equal to null and is false.
        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Host.CloneTree(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToArray())
                Host.CopyFields(pair.Key, pair.Value, map);
            clone.name = source.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.SetActive(source.activeSelf);
            return map[original];
        }

        /// <summary>
        /// The object is destroyed at once here, and the argument is cast to GameObject, so passing
        /// a Component throws. Unity also destroys components, and delays the destruction until
        /// after the current update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = (GameObject)obj;
            if (!go) return;
            if (go.activeInHierarchy) Host.Propagate(go, false);
            if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
            Host.Destroyed(go);
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal bool activeSelfFlag = true;
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { owner = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy { get { return activeSelfFlag && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy) Host.Propagate(this, !was);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { owner = this };
            components.Add(component);
            if (activeInHierarchy && component is Behaviour behaviour) Host.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }

        public static GameObject Find(string name) { return Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
        /// <summary>
        /// A tag that is not defined just gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return Host.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        [NonSerialized] internal bool awoken, started;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy) Host.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)Host.Message(GetType(), methodName).Invoke(this, null));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Host.routines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        object wait;
        float until;
        int lastStep = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool Ready
        {
            get
            {
                if (lastStep == Host.steps) return false;
                if (wait is WaitForSeconds) return Time.time >= until - 0.0001f;
                if (wait is WWW www) return www.isDone;
                return true;
            }
        }

        internal void Resume()
        {
            lastStep = Host.steps;
            done = !routine.MoveNext();
            wait = done ? null : routine.Current;
            if (wait is WaitForSeconds seconds) until = Time.time + seconds.seconds;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        /// <summary>
        /// Always 0.02 in this stub. In Unity, deltaTime outside FixedUpdate is the length of the
        /// last frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get { return Host.steps * deltaTime; } }
    }

    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static int steps;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>One fixed step: pending Starts, FixedUpdate, the Rigidbodies, the coroutines, LateUpdate.</summary>
        public static void Step()
        {
            // No Update message is ever sent in this stub, unlike Unity, which calls Update every
            // frame.
            steps++;
            foreach (var b in Live<MonoBehaviour>())
                if (!b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in Live<MonoBehaviour>()) Send(b, "FixedUpdate");
            foreach (var rb in Live<Rigidbody>()) rb.Simulate(Time.deltaTime);
            foreach (var c in routines.ToArray())
            {
                if (c.done || !c.owner) routines.Remove(c);
                else if (c.Ready) c.Resume();
            }
            foreach (var b in Live<MonoBehaviour>()) Send(b, "LateUpdate");
        }

        /// <summary>Ends the scene as a restart of the program would: every object is destroyed, the clock restarts
        /// and PlayerPrefs that were not saved are dropped.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parentT == null).ToArray()) Object.Destroy(go);
            routines.Clear();
            steps = 0;
            PlayerPrefs.Forget();
        }

        // Components read afresh before each call, so one that an earlier call turned off is passed over.
        static IEnumerable<T> Live<T>() where T : Component
        {
            foreach (var c in objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<T>().ToArray())
                if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || (b.enabled && b.awoken)))
                    yield return c;
        }

        internal static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var method)) return method;
            for (Type t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = method;
        }

        internal static void Send(Component c, string message)
        {
            Message(c.GetType(), message)?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Propagate(GameObject go, bool activating)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToArray())
            {
                if (activating) Wake(b);
                else
                {
                    if (b.awoken && b.enabled) Send(b, "OnDisable");
                    routines.RemoveAll(r => r.owner == b);
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Propagate(child.gameObject, activating);
        }

        internal static void Destroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                c.destroyed = true;
            }
            foreach (var child in go.transform.children.ToArray()) Destroyed(child.gameObject);
        }

        internal static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, activeSelfFlag = parent != null && source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        // Copies what Unity serializes (public and [SerializeField] fields, and the engine's own state),
        // pointing references into the cloned hierarchy at their counterparts.
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Host).Assembly))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            Type type = value?.GetType();
            if (type != null && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}

namespace UnityEngine.UI
{
    // Placeholder so that `using UnityEngine.UI;` resolves; no script uses a type from it.
    public sealed class Placeholder { }
}
