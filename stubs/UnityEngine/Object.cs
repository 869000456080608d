// Stand-in for Unity (UnityEngine): objects, components and the scene tree as the game's scripts use them.
// Not the engine: no rendering, physics or assets, only the members the scripts and the host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // Unity's "fake null": a destroyed object equals null.
        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) || !Alive(b)) { return !Alive(a) && !Alive(b); }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        /// <summary>
        /// Unlike Unity, where a destroyed object's Equals(null) is true, this Equals compares
        /// references only, so only == and != give the fake-null result.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject go = CloneTree(src, map);
            foreach (var pair in map)
            {
                if (pair.Value is Component c) { Remap(c, map); }
            }
            go.transform.SetParent(parent);
            foreach (var pair in map)
            {
                if (pair.Value is Component c) { PlayerLoop.Added(c); }
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = (GameObject)src.MemberwiseClone();
            go.asset = false;
            go.keep = false;
            go.components = new List<Component>();
            map[src] = go;
            foreach (Component c in src.components)
            {
                var cc = (Component)c.MemberwiseClone();
                cc.gameObject = go;
                if (cc is Transform t) { t.children = new List<Transform>(); t.parentT = null; go.transform = t; }
                if (cc is MonoBehaviour mb) { mb.started = false; }
                go.components.Add(cc);
                map[c] = cc;
            }
            PlayerLoop.Objects.Add(go);
            foreach (Transform ch in src.transform.children)
            {
                CloneTree(ch.gameObject, map).transform.SetParent(go.transform);
            }
            return go;
        }

        // References into the cloned tree point at the clone; a Button gets its own listeners.
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object clone)) { f.SetValue(c, clone); }
                }
            }
            if (c is UI.Button b) { b.onClick = b.onClick.Copy(); }
        }

        public static void Destroy(Object o) { PlayerLoop.ToDestroy.Add(o); }

        /// <summary>
        /// Unlike Unity, no OnDisable or OnDestroy message reaches the destroyed behaviours, and a
        /// Transform can be removed from its object without an error.
        /// </summary>
        public static void DestroyImmediate(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) { return; }
            if (o is GameObject go)
            {
                foreach (Transform ch in go.transform.children.ToArray()) { DestroyImmediate(ch.gameObject); }
                go.transform.SetParent(null);
                foreach (Component c in go.components) { c.destroyed = true; }
                PlayerLoop.Objects.Remove(go);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? ((Component)o).gameObject;
            go.keep = true;
        }

        public static Object FindObjectOfType(Type t) { return Live(t).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return Live(typeof(T)).OfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Live(typeof(T)).OfType<T>().ToArray(); }

        /// <summary>
        /// Only components on live objects are searched, so a GameObject or ScriptableObject type
        /// is never found here, unlike Unity.
        /// </summary>
        static IEnumerable<Component> Live(Type t)
        {
            return PlayerLoop.Objects.ToArray().Where(g => g.IsLive).SelectMany(g => g.components).Where(t.IsInstanceOfType);
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool keep;
        internal bool asset;

        public Transform transform { get; internal set; }

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            PlayerLoop.Objects.Add(this);
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) { AddComponent(t); }
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Unlike Unity, changing the flag sends no OnEnable or OnDisable and no deferred Awake.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        Transform Root { get { Transform t = transform; while (t.parent != null) { t = t.parent; } return t; } }
        internal bool InAsset { get { return Root.gameObject.asset; } }
        internal bool IsLive { get { return !destroyed && activeInHierarchy && !InAsset; } }
        internal bool IsKept { get { return Root.gameObject.keep; } }

        // For the host: a prefab asset stays out of the scene (no Awake, Start, Update or Find) until instantiated.
        public static GameObject Prefab(string name, params Type[] types)
        {
            var go = new GameObject(name, types.Where(t => t == typeof(RectTransform)).ToArray());
            go.asset = true;
            foreach (Type t in types.Where(t => t != typeof(RectTransform))) { go.AddComponent(t); }
            return go;
        }

        public static GameObject Find(string name)
        {
            return PlayerLoop.Objects.ToArray().FirstOrDefault(g => g.IsLive && g.name == name);
        }

        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c.gameObject = this;
            Serialization.FillDefaults(c, 0);
            components.Add(c);
            PlayerLoop.Added(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }

        void Collect<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy) { return; }
            result.AddRange(components.OfType<T>());
            foreach (Transform ch in transform.children) { ch.gameObject.Collect(includeInactive, result); }
        }

        /// <summary>
        /// A component without the method is skipped silently, whereas Unity's default SendMessage
        /// logs an error when there is no receiver.
        /// </summary>
        public void SendMessage(string method)
        {
            foreach (Component c in components.ToArray()) { PlayerLoop.Call(c, method); }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { gameObject.GetComponentsInChildren(includeInactive, result); }
        public void GetComponentsInChildren<T>(List<T> result) { gameObject.GetComponentsInChildren(false, result); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here, while Unity sends OnEnable or OnDisable when it changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }
        public void StopCoroutine(System.Collections.IEnumerator routine) { PlayerLoop.StopCoroutine(routine); }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 lossyScale
        {
            get { Vector3 s = parentT == null ? new Vector3(1, 1, 1) : parentT.lossyScale; return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z); }
        }
        /// <summary>
        /// World position comes from parent positions and scales only, with no rotation, unlike
        /// Unity.
        /// </summary>
        public Vector3 position
        {
            get
            {
                if (parentT == null) { return localPosition; }
                Vector3 s = parentT.lossyScale, p = localPosition;
                return parentT.position + new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
            }
            set
            {
                if (parentT == null) { localPosition = value; return; }
                Vector3 s = parentT.lossyScale, d = value - parentT.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public Transform parent { get { return parentT; } set { SetParent(value); } }

        /// <summary>
        /// The local position is kept and the world position moves, whereas Unity's SetParent and
        /// parent setter keep the world position by default.
        /// </summary>
        public void SetParent(Transform p)
        {
            if (!ReferenceEquals(parentT, null)) { parentT.children.Remove(this); }
            parentT = p;
            if (!ReferenceEquals(p, null)) { p.children.Add(this); }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // Unlike Unity, CreateInstance calls no Awake or OnEnable on the new object.
            var so = new T();
            Serialization.FillDefaults(so, 0);
            return so;
        }
    }
}
