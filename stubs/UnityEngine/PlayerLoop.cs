// Stand-in for Unity (UnityEngine): the player loop, coroutines and scene loading on a fixed simulated time step.
// The host (example/ or a test) registers scene builders, presses keys and runs frames through PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { internal float seconds; }
    public class WaitForSeconds : YieldInstruction { public WaitForSeconds(float s) { seconds = s; } }
    /// <summary>
    /// Waits on the simulated Step clock like WaitForSeconds, not on real time as in Unity.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction { public WaitForSecondsRealtime(float s) { seconds = s; } }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal bool done;
    }

    public static class PlayerLoop
    {
        public const float Step = 0.02f;

        internal static List<GameObject> Objects = new List<GameObject>();
        internal static List<Coroutine> Coroutines = new List<Coroutine>();
        internal static List<Object> ToDestroy = new List<Object>();
        internal static HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string ActiveScene = string.Empty;
        static string PendingScene;

        /// <summary>Called once a frame after Update and coroutines (the tween library hooks in here).</summary>
        public static event Action LateUpdate;
        public static bool Quitting { get; internal set; }
        public static List<Exception> Errors { get; } = new List<Exception>();

        public static void RegisterScene(string name, Action build) { Scenes[name] = build; }

        /// <summary>Destroys every object, kept ones too, and clears input and coroutines.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray()) { Object.DestroyImmediate(go); }
            Objects.Clear();
            Coroutines.Clear();
            ToDestroy.Clear();
            Pressed.Clear();
            Errors.Clear();
            PendingScene = null;
            ActiveScene = string.Empty;
            Quitting = false;
        }

        internal static void LoadScene(string name)
        {
            if (Scenes.ContainsKey(name)) { PendingScene = name; }
            else { Debug.LogError("Scene '" + name + "' couldn't be loaded: not registered"); }
        }

        public static void Press(KeyCode key) { Pressed.Add(key); }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - Step / 2 && !Quitting; t += Step) { Frame(); }
        }

        public static void Frame()
        {
            Time.time += Step;
            Input.Down = Pressed;
            Pressed = new HashSet<KeyCode>();

            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.started && b.enabled && !b.destroyed && b.gameObject.IsLive) { b.started = true; Call(b, "Start"); }
            }
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && b.enabled && !b.destroyed && b.gameObject.IsLive) { Call(b, "Update"); }
            }
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed || !c.owner.gameObject.IsLive) { c.done = true; }
                else if (Time.time + 0.0001f >= c.resumeAt) { Advance(c); }
            }
            Coroutines.RemoveAll(c => c.done);
            Guard(() => LateUpdate?.Invoke());

            foreach (Object o in ToDestroy.ToArray()) { Object.DestroyImmediate(o); }
            ToDestroy.Clear();
            Input.Down = new HashSet<KeyCode>();
            if (PendingScene != null)
            {
                string name = PendingScene;
                PendingScene = null;
                foreach (GameObject go in Objects.ToArray())
                {
                    if (go.transform.parent == null && !go.IsKept && !go.asset) { Object.DestroyImmediate(go); }
                }
                ActiveScene = name;
                Scenes[name]();
            }
        }

        static MonoBehaviour[] Behaviours()
        {
            return Objects.ToArray().SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
        }

        internal static void Added(Component c)
        {
            // Awake is sent even when the object is inactive, and no OnEnable follows, whereas
            // Unity waits for activation and then sends both.
            if (c is MonoBehaviour mb && !mb.gameObject.InAsset) { Call(mb, "Awake"); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Coroutines.Where(c => c.routine == routine)) { c.done = true; }
        }

        static void Advance(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more) { c.done = true; return; }
            // Any other yielded value, such as a Coroutine or a nested enumerator, resumes next
            // frame instead of being waited for as Unity does.
            float wait = c.routine.Current is YieldInstruction y ? y.seconds : 0;
            c.resumeAt = Time.time + Math.Max(wait, 0.0001f);
        }

        internal static void Call(Component c, string method)
        {
            Type t = c.GetType();
            if (!Messages.TryGetValue((t, method), out MethodInfo m))
            {
                for (Type x = t; m == null && x != null; x = x.BaseType)
                {
                    m = x.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(t, method)] = m;
            }
            if (m != null) { Guard(() => m.Invoke(c, null)); }
        }

        // As in Unity, an exception in a script is logged and the loop goes on.
        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Errors.Add(inner);
                Debug.LogError(inner);
            }
        }
    }

    internal static class Serialization
    {
        // Unity's serialized defaults: a public List, array, string or [Serializable] class field is never null.
        internal static void FillDefaults(object o, int depth)
        {
            if (depth > 7) { return; }
            // Only public fields are filled, while Unity also serializes private fields marked
            // SerializeField.
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                if (f.IsInitOnly || f.GetValue(o) != null) { continue; }
                object v = null;
                if (t == typeof(string)) { v = string.Empty; }
                else if (t.IsArray) { v = Array.CreateInstance(t.GetElementType(), 0); }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { v = Activator.CreateInstance(t); }
#pragma warning disable SYSLIB0050
                else if (t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    v = Activator.CreateInstance(t);
                    FillDefaults(v, depth + 1);
                }
#pragma warning restore SYSLIB0050
                if (v != null) { f.SetValue(o, v); }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { PlayerLoop.LoadScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = PlayerLoop.ActiveScene }; }
    }
}
