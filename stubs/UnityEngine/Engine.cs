// Stand-in for the Unity engine, not the engine: the frame loop that the player and the tests
// step (Awake, Start, Update, OnDestroy, coroutines, deferred Destroy, scene loading), with
// Debug, Application, SceneManager, Time, Random and Mathf.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> started = new List<MonoBehaviour>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static int? sceneToLoad;

        /// <summary>The objects with no parent: the current scene.</summary>
        public static List<GameObject> roots => objects.Where(o => o.transform.parent == null).ToList();

        /// <summary>Builds scene <paramref name="index"/> when SceneManager.LoadScene asks for it.</summary>
        public static void RegisterScene(int index, Action build) => scenes[index] = build;

        /// <summary>True while a web request is under way, or a start or a scene load waits.</summary>
        public static bool busy => coroutines.Count > 0 || sceneToLoad != null || toStart.Any(b => b.gameObject.activeInHierarchy);

        /// <summary>One frame: Start for the components that became active, Update, coroutines, then
        /// the end of the frame (deferred destroys, a scene load).</summary>
        public static void Step()
        {
            foreach (var b in toStart.ToList())
            {
                if (!b.destroyed && !b.gameObject.activeInHierarchy)
                    continue;
                toStart.Remove(b);
                if (b.destroyed)
                    continue;
                started.Add(b);
                call(b, "Start");
            }
            started.RemoveAll(b => b.destroyed);
            foreach (var b in started.ToList())
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                    call(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.routine.Current is AsyncOperation op && !op.isDone && !c.owner.destroyed)
                    continue;
                if (c.owner.destroyed || !run(c.routine.MoveNext))
                    coroutines.Remove(c);
            }
            while (toDestroy.Count > 0)
            {
                destroyNow(toDestroy[0]);
                toDestroy.RemoveAt(0);
            }
            if (sceneToLoad is int scene)
            {
                sceneToLoad = null;
                roots.ForEach(destroyNow);
                scenes[scene]();
            }
        }

        /// <summary>Runs frames until the web replies have arrived (at most 20 s), then
        /// <paramref name="frames"/> more.</summary>
        public static void Settle(int frames = 30)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (busy && DateTime.Now < until)
            {
                Step();
                Thread.Sleep(1);
            }
            for (int i = 0; i < frames; i++)
                Step();
        }

        /// <summary>Destroys every object and forgets every pending start and coroutine.</summary>
        public static void Reset()
        {
            roots.ForEach(destroyNow);
            toStart.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            sceneToLoad = null;
        }

        // An exception in a script is logged and the frame goes on, as in the engine.
        internal static bool run(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                e = (e as TargetInvocationException)?.InnerException ?? e;
                Application.log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
                return false;
            }
        }

        // Found by name on the runtime type, walking up to base classes.
        static void call(Component c, string name)
        {
            MethodInfo m = null;
            for (var t = c.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (m != null)
                run(() => { m.Invoke(c, null); return true; });
        }

        internal static void awake(Component c)
        {
            c.awoken = true;
            if (c is MonoBehaviour b)
            {
                toStart.Add(b);
                call(b, "Awake");
            }
        }

        internal static void activate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (!c.awoken)
                    awake(c);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    activate(child.gameObject);
        }

        internal static void startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (run(routine.MoveNext))
                coroutines.Add((owner, routine));
        }

        internal static void destroyLater(Object obj)
        {
            if (obj)
                toDestroy.Add(obj);
        }

        internal static void destroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                    destroyNow(child.gameObject);
                go.components.ToList().ForEach(destroyNow);
                go.destroyed = true;
                go.transform.attachTo(null);
                objects.Remove(go);
                return;
            }
            var component = (Component)obj;
            if (component.awoken && component is MonoBehaviour)
                call(component, "OnDestroy");
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        /// <summary>
        /// Clones the subtree with its components. Public and [SerializeField] fields are copied;
        /// those that point into the subtree point to the clones.
        /// </summary>
        internal static GameObject clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = copyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component)
                    copyFields(pair.Key, pair.Value, map);
            copy.active = false;
            copy.transform.attachTo(parent);
            copy.SetActive(original.activeSelf);
            return copy;
        }

        static GameObject copyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, active = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Skip(1))
                map[c] = copy.attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (var child in original.transform.children)
                copyTree(child.gameObject, map).transform.attachTo(copy.transform);
            return copy;
        }

        static void copyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly)
                        f.SetValue(to, remap(f.GetValue(from), map));
        }

        static object remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var copy) ? copy : o;
            if (value is Object[] array)
            {
                var copies = (Object[])array.Clone();
                for (int i = 0; i < copies.Length; i++)
                    copies[i] = (Object)remap(array[i], map);
                return copies;
            }
            return value;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Application.log(message?.ToString() ?? "Null", "", LogType.Log);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Raised by Quit: the player ends.</summary>
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();

        internal static void log(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Time
    {
        /// <summary>The player's fixed frame time.</summary>
        public static float deltaTime => 1f / 60;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The current scene is destroyed at the end of the frame, then the registered
        /// loader builds scene <paramref name="sceneBuildIndex"/>.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = sceneBuildIndex;
    }
}
