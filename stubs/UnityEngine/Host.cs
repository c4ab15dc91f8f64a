// Stands in for the Unity engine: the frame loop (Host, not a Unity API), Time, Input, Screen, Application, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own engine loop and settings, driven by the example and the tests.
    /// </summary>
    public static class Host
    {
        public static float step = 1f / 60f;
        public static event Action Tick;
        public static event Action<string> Logged;
        public static string resourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string prefsFile = Path.Combine(AppContext.BaseDirectory, "playerprefs.json");
        public static string wwwFolder = Path.Combine(AppContext.BaseDirectory, "crosspromo");
        public static bool quitRequested;
        public static Vector3 mousePosition;

        internal struct Pending { public MonoBehaviour owner; public string method; public double at; }

        internal static double now;
        internal static int frame;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Pending> invokes = new List<Pending>();
        internal static List<Object> doomed = new List<Object>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        // Input.GetKeyDown(key) is true during the next frame only.
        public static void KeyDown(KeyCode key) { nextKeys.Add(key); }

        public static void Run(float seconds)
        {
            var end = now + seconds - 1e-6;
            while (now < end && !quitRequested) Frame();
        }

        public static void Frame()
        {
            frame++;
            now += step;
            (keys, nextKeys) = (nextKeys, keys);
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
            }
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
            }
            foreach (var c in routines.ToArray())
            {
                if (!c.done && c.frame != frame && (c.wait == null || !c.wait.KeepWaiting)) c.Step();
            }
            routines.RemoveAll(c => c.done);
            var due = invokes.FindAll(i => i.at <= now + 1e-6);
            due.Sort((a, b) => a.at.CompareTo(b.at));
            invokes.RemoveAll(i => i.at <= now + 1e-6);
            foreach (var i in due)
            {
                if (i.owner.destroyed) continue;
                if (Method(i.owner.GetType(), i.method) == null)
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.owner, i.method);
            }
            try { Tick?.Invoke(); }
            catch (Exception ex) { Debug.LogError(ex.ToString()); }
            keys.Clear();
            var d = doomed.ToArray();
            doomed.Clear();
            foreach (var o in d) DestroyNow(o);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // Calls OnApplicationPause(bool) on every behaviour active in the hierarchy that declares it.
        public static void SendApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!b.destroyed && b.go.activeInHierarchy) Call(b, "OnApplicationPause", paused);
            }
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) { if (g.rt.p == null) DestroyNow(g); }
            objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); doomed.Clear();
            keys.Clear(); nextKeys.Clear();
            now = 0; frame = 0;
            quitRequested = false;
            mousePosition = Vector3.zero;
            SetScreen(1080, 1920);
            Application.platform = RuntimePlatform.Android;
            Application.systemLanguage = SystemLanguage.English;
            PlayerPrefs.Forget();
            Random.InitState(0);
        }

        internal static void Print(string line)
        {
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }

        // Finds a parameterless (or one-bool) message method declared anywhere in the game's class chain.
        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var args = name == "OnApplicationPause" ? new[] { typeof(bool) } : Type.EmptyTypes;
            for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType) m = t.GetMethod(name, f, null, args, null);
            return methods[(type, name)] = m;
        }

        // Exceptions are logged and the loop goes on, as in Unity.
        static object Call(MonoBehaviour b, string name, params object[] args)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException.ToString()); return null; }
        }

        internal static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void StopRoutines(MonoBehaviour b)
        {
            foreach (var c in routines) { if (c.owner == b) c.done = true; }
        }

        // After activity changes under t: Awake what became active, stop routines of what became inactive.
        internal static void Activation(Transform t)
        {
            var on = t.go.activeInHierarchy;
            foreach (var c in t.go.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                if (!on) StopRoutines(b);
                else if (!b.awoken) Awake(b);
            }
            foreach (var ch in t.children.ToArray()) Activation(ch);
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.rt.p != null) g.rt.p.children.Remove(g.rt);
                g.rt.p = null;
                foreach (var c in g.components.ToArray()) DestroyNow(c);
                foreach (var ch in g.rt.children.ToArray()) DestroyNow(ch.go);
                g.destroyed = true;
                objects.Remove(g);
                return;
            }
            o.destroyed = true;
            if (o is Component comp && !(o is Transform)) comp.go.components.Remove(comp);
            if (o is MonoBehaviour b)
            {
                StopRoutines(b);
                invokes.RemoveAll(i => i.owner == b);
                if (b.awoken) Call(b, "OnDestroy");
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get { return Host.step; } }
        public static float time { get { return (float)Host.now; } }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Host.mousePosition; } }
        public static bool GetKeyDown(KeyCode key) { return Host.keys.Contains(key); }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string productName { get { return "BlockPuzzle"; } }
        public static string version { get { return "1.0"; } }
        public static void OpenURL(string url) { Debug.Log("[url] " + url); }
        public static void Quit() { Debug.Log("[app] Quit"); Host.quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Print(Text(message)); }
        public static void LogError(object message) { Host.Print("Error: " + Text(message)); }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
