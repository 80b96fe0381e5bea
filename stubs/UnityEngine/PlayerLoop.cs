// Stand-in for the Unity engine's player loop: the simulated clock, frames, lifecycle messages sent
// by name, coroutines, end-of-frame destroys, scene builders and loading. The host (host/) and the
// tests drive it with PlayerLoop.Frame/Run; nothing here renders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal float waitUntil;
        internal bool done;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float s) { seconds = s; }
    }

    public static class PlayerLoop
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static List<MonoBehaviour> pendingAwake;
        /// <summary>
        /// deltaTime stays a fixed 0.02 seconds per frame, unlike Unity, where Time.deltaTime is
        /// measured from real frame time; so n frames advance time by n × 0.02 (50 frames give 1
        /// second), and with the default fixedDeltaTime each frame runs exactly one FixedUpdate
        /// step.
        /// </summary>
        internal static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f, fixedTime;
        internal static int frameCount;
        static string sceneToLoad;
        internal static string activeScene = string.Empty;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>Exceptions the engine logged from callbacks; a run that has any has failed.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Forget every object, scene, pref cache and clock value (a new process).</summary>
        public static void Reset()
        {
            roots.Clear(); coroutines.Clear(); destroyQueue.Clear(); builders.Clear(); Errors.Clear();
            pendingAwake = null; time = 0; fixedTime = 0; frameCount = 0; sceneToLoad = null; activeScene = string.Empty;
            deltaTime = 0.02f; fixedDeltaTime = 0.02f;
            methodCache.Clear();
            PlayerPrefs.Reload();
            Resources.Reset();
            Application.Reset();
            Input.Reset();
            Physics.Reset();
            AnimationEvents.Reset();
            AsyncOperation.Clear();
            Random.InitState(Environment.TickCount);
            ResetHook?.Invoke();
        }
        /// <summary>Other stand-ins clear their state here when the engine resets.</summary>
        public static event Action ResetHook;

        // ---- objects ----
        internal static void AddRoot(GameObject g) { if (!roots.Contains(g)) roots.Add(g); }
        internal static void RemoveRoot(GameObject g) { roots.Remove(g); }
        internal static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject g in roots.ToArray()) if (!g.destroyed && !g.isAsset) yield return g;
        }
        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject r in Roots()) foreach (GameObject g in Walk(r)) yield return g;
        }
        static IEnumerable<GameObject> Walk(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToArray())
                if (!c.destroyed) foreach (GameObject x in Walk(c.gameObject)) yield return x;
        }
        internal static List<T> FindAll<T>() where T : Object
        {
            List<T> l = new List<T>();
            foreach (GameObject g in AllObjects())
            {
                if (!g.activeInHierarchy) continue;
                if (g is T) l.Add((T)(Object)g);
                foreach (Component c in g.components)
                    if (c is T && !c.destroyed) l.Add((T)(Object)c);
            }
            return l;
        }

        /// <summary>Finds a scene object by name or path ("A/B"), active or not (for the host and tests).</summary>
        public static GameObject FindAny(string nameOrPath, int nth = 0)
        {
            foreach (GameObject g in AllObjects())
            {
                if (g.name == nameOrPath && nth-- == 0) return g;
                if (nameOrPath.Contains("/") && nameOrPath.EndsWith("/" + g.name))
                {
                    string path = g.name;
                    for (Transform t = g.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
                    if (path.EndsWith(nameOrPath) && nth-- == 0) return g;
                }
            }
            return null;
        }

        /// <summary>Marks an object made by the host as an asset (a prefab): it stays out of the loop until instantiated.</summary>
        public static GameObject MakeAsset(GameObject g)
        {
            foreach (GameObject x in Walk(g)) x.isAsset = true;
            roots.Remove(g);
            return g;
        }

        internal static void ComponentAdded(Component c)
        {
            if ((c is Animation || c is Animator) && pendingAwake != null) animated.Add((Behaviour)c);
            MonoBehaviour m = c as MonoBehaviour;
            if (m == null || c.gameObject.isAsset) return;
            if (pendingAwake != null) { pendingAwake.Add(m); return; }
            if (c.gameObject.activeInHierarchy) Wake(m);
        }

        internal static void Instantiated(GameObject g)
        {
            List<MonoBehaviour> l = new List<MonoBehaviour>();
            List<Behaviour> anim = new List<Behaviour>();
            foreach (GameObject x in Walk(g))
                foreach (Component c in x.components)
                {
                    if (c is MonoBehaviour) l.Add((MonoBehaviour)c);
                    if (c is Animation || c is Animator) anim.Add((Behaviour)c);
                }
            if (pendingAwake != null) { pendingAwake.AddRange(l); animated.AddRange(anim); return; }
            foreach (MonoBehaviour m in l) if (m.gameObject.activeInHierarchy && !m.destroyed) Wake(m);
            foreach (Behaviour b in anim) if (b.isActiveAndEnabled) b.Activated();
        }

        static void Wake(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake", null);
            }
            if (m._enabled && !m.onEnableSent && !m.destroyed && m.gameObject.activeInHierarchy)
            {
                m.onEnableSent = true;
                Call(m, "OnEnable", null);
            }
        }

        internal static void ActiveChanged(GameObject g, bool now)
        {
            if (g.isAsset || pendingAwake != null) return;
            foreach (GameObject x in Walk(g))
            {
                if (now && !x.activeInHierarchy) continue;
                foreach (Component c in x.components.ToArray())
                {
                    if (now && (c is Animation || c is Animator) && ((Behaviour)c)._enabled) ((Behaviour)c).Activated();
                    MonoBehaviour m = c as MonoBehaviour;
                    if (m == null || m.destroyed) continue;
                    if (now) Wake(m);
                    else if (m.onEnableSent)
                    {
                        m.onEnableSent = false;
                        StopCoroutines(m, null);
                        Call(m, "OnDisable", null);
                    }
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour m, bool value)
        {
            if (m.gameObject.isAsset || pendingAwake != null) return;
            if (value) Wake(m);
            else if (m.onEnableSent) { m.onEnableSent = false; Call(m, "OnDisable", null); }
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject g = o as GameObject;
            if (g != null)
            {
                foreach (Transform c in g.transform.children.ToArray()) DestroyNow(c.gameObject);
                foreach (Component c in g.components.ToArray()) DestroyNow(c);
                g.destroyed = true;
                if (g.transform._parent != null) g.transform._parent.children.Remove(g.transform);
                roots.Remove(g);
                return;
            }
            Component comp = o as Component;
            if (comp != null)
            {
                MonoBehaviour m = comp as MonoBehaviour;
                if (m != null && m.onEnableSent) { m.onEnableSent = false; Call(m, "OnDisable", null); }
                if (m != null && m.awoken) Call(m, "OnDestroy", null);
                comp.destroyed = true;
                if (m != null) StopCoroutines(m, null);
                return;
            }
            o.destroyed = true;
        }

        // ---- messages ----
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static MethodInfo Method(Type t, string name)
        {
            Dictionary<string, MethodInfo> d;
            if (!methodCache.TryGetValue(t, out d)) methodCache[t] = d = new Dictionary<string, MethodInfo>();
            MethodInfo mi;
            if (d.TryGetValue(name, out mi)) return mi;
            for (Type b = t; b != null && mi == null; b = b.BaseType)
                foreach (MethodInfo x in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == name) { mi = x; break; }
            d[name] = mi;
            return mi;
        }

        /// <summary>Calls a method by name as the engine sends a message; an exception is logged and the frame goes on.</summary>
        public static object Call(MonoBehaviour m, string name, object[] args)
        {
            MethodInfo mi = Method(m.GetType(), name);
            if (mi == null) return null;
            ParameterInfo[] ps = mi.GetParameters();
            object[] a = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                a[i] = args != null && i < args.Length ? Convert(args[i], ps[i].ParameterType) : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
            try
            {
                return mi.Invoke(m, a);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }
        static object Convert(object v, Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            if (t.IsEnum) return v is string ? Enum.Parse(t, (string)v) : Enum.ToObject(t, v);
            if (v is string && t != typeof(string)) return System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
            return v;
        }

        public static void LogException(Exception e)
        {
            Errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>Sends a message to every active behaviour in the scene (as PUN and the engine do).</summary>
        public static void Broadcast(string name, params object[] args)
        {
            foreach (MonoBehaviour m in Live()) if (Method(m.GetType(), name) != null) Call(m, name, args);
        }

        static List<MonoBehaviour> Live()
        {
            List<MonoBehaviour> l = new List<MonoBehaviour>();
            foreach (GameObject g in AllObjects())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components)
                        if (c is MonoBehaviour && !c.destroyed && ((MonoBehaviour)c)._enabled) l.Add((MonoBehaviour)c);
            return l;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine c = new Coroutine { owner = owner, name = name };
            c.stack.Push(routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in coroutines) if (c.owner == (object)owner && (name == null || c.name == name)) c.done = true;
        }

        static bool Ready(Coroutine c)
        {
            object w = c.waiting;
            if (w == null) return true;
            if (w is WaitForSeconds) return time >= c.waitUntil;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            // Any other yielded object resumes at the next coroutine pass in this stub. That
            // includes a CustomYieldInstruction such as WaitUntil or WaitWhile, WaitForEndOfFrame
            // and WaitForFixedUpdate. Unity instead polls keepWaiting for the first two and
            // resumes the last two at end of frame or after FixedUpdate.
            return true;
        }

        static void Step(Coroutine c)
        {
            c.waiting = null;
            while (c.stack.Count > 0)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { LogException(ex); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                c.waiting = y;
                if (y is WaitForSeconds) c.waitUntil = time + ((WaitForSeconds)y).seconds;
                return;
            }
            c.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                // A coroutine started in Start or Update that yields null is already in the list
                // and Ready here, so it steps again in the same frame, unlike Unity, which resumes
                // a yield of null after Update on the next frame.
                if (Ready(c)) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- scenes ----
        /// <summary>Registers the code that builds a scene, by the scene's name.</summary>
        public static void RegisterScene(string name, Action builder) { builders[name] = builder; }

        internal static void RequestLoad(string name) { sceneToLoad = name; }

        /// <summary>Builds a scene now: objects not kept with DontDestroyOnLoad are removed first.</summary>
        public static void LoadSceneNow(string name)
        {
            Action b;
            if (!builders.TryGetValue(name, out b)) throw new ArgumentException("Scene '" + name + "' is not registered");
            foreach (GameObject g in roots.ToArray()) if (!g.dontDestroy && !g.isAsset) DestroyNow(g);
            coroutines.RemoveAll(c => c.owner.destroyed);
            activeScene = name;
            Build(b);
        }

        /// <summary>Runs a builder the way the engine loads a scene: Awake and OnEnable wait until every field is set.</summary>
        public static void Build(Action builder)
        {
            List<MonoBehaviour> outer = pendingAwake;
            pendingAwake = new List<MonoBehaviour>();
            List<MonoBehaviour> mine = pendingAwake;
            try { builder(); }
            finally { pendingAwake = outer; }
            foreach (MonoBehaviour m in mine)
                if (!m.destroyed && !m.gameObject.isAsset && m.gameObject.activeInHierarchy) Wake(m);
            foreach (Behaviour b in animated.ToArray()) if (!b.destroyed && b.isActiveAndEnabled && !b.gameObject.isAsset) b.Activated();
            animated.Clear();
        }
        static readonly List<Behaviour> animated = new List<Behaviour>();

        // ---- the loop ----
        public static void Frame()
        {
            frameCount++;
            time += deltaTime;
            foreach (MonoBehaviour m in Live())
                if (!m.started && !m.destroyed && m.isActiveAndEnabled) { m.started = true; Call(m, "Start", null); }
            while (fixedTime + fixedDeltaTime <= time + 1e-6f)
            {
                fixedTime += fixedDeltaTime;
                foreach (MonoBehaviour m in Live()) if (m.started && m.isActiveAndEnabled) Call(m, "FixedUpdate", null);
                Physics.Step();
            }
            AnimationEvents.Step(deltaTime);
            foreach (MonoBehaviour m in Live()) if (m.started && m.isActiveAndEnabled) Call(m, "Update", null);
            RunCoroutines();
            foreach (MonoBehaviour m in Live()) if (m.started && m.isActiveAndEnabled) Call(m, "LateUpdate", null);
            AsyncOperation.StepAll();
            while (destroyQueue.Count > 0)
            {
                Object[] q = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in q) DestroyNow(o);
            }
            if (sceneToLoad != null)
            {
                string s = sceneToLoad;
                sceneToLoad = null;
                if (builders.ContainsKey(s)) LoadSceneNow(s);
                else Debug.LogError("Scene '" + s + "' couldn't be loaded because it has not been added to the build settings");
            }
            Input.EndFrame();
            FrameHook?.Invoke();
        }
        /// <summary>Other stand-ins (the Photon cloud) run their part of each frame here.</summary>
        public static event Action FrameHook;

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Frame(); }

        /// <summary>Runs frames until the condition holds or the limit passes; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Frame();
            }
            return cond();
        }

        /// <summary>Sends a lifecycle message with no arguments to every live behaviour (pause, focus, quit).</summary>
        public static void SendApplicationMessage(string name, bool arg)
        {
            foreach (MonoBehaviour m in Live())
            {
                MethodInfo mi = Method(m.GetType(), name);
                if (mi != null) Call(m, name, mi.GetParameters().Length == 1 ? new object[] { arg } : null);
            }
        }
    }
}
