// Stand-in for Unity: the player loop that runs the scripts (scenes, messages, frames, coroutines, destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static string activeScene = "";
        internal static bool inFrame;
        private static bool loading;
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static string pendingScene;
        private static bool pendingQuit;
        private static double fixedAccumulator;

        public static bool QuitRequested { get; private set; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        internal static bool HasScene(string name) => name != null && scenes.ContainsKey(name);

        public static void LoadScene(string name)
        {
            if (!HasScene(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            pendingScene = null;
            // Every root object and its subtree is destroyed, with nothing kept across the load,
            // unlike Unity, which keeps objects marked DontDestroyOnLoad.
            DestroyAll();
            activeScene = name;
            loading = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                loading = false;
            }
            foreach (GameObject go in objects.ToArray())
            {
                Refresh(go);
            }
        }

        internal static void RequestLoad(string name)
        {
            if (!HasScene(name))
            {
                Debug.LogError("No scene named " + name);
                return;
            }
            pendingScene = name;
        }

        public static void Frame(float unscaledSeconds = FrameSeconds)
        {
            // A load asked for between frames happens before this frame runs.
            if (pendingScene != null)
            {
                LoadScene(pendingScene);
            }
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = unscaledSeconds;
                Time.unscaledTimeD += unscaledSeconds;
                // Neither deltaTime nor the fixed-step catch-up is capped, so one long frame runs
                // every fixed step that fits in it. Unity clamps deltaTime to
                // Time.maximumDeltaTime, which also bounds the fixed steps in a frame. For
                // example, a 1 s frame at the default 0.02 s fixed step gives 50 FixedUpdate calls
                // here.
                Time.deltaTime = unscaledSeconds * Time.timeScale;
                Time.timeD += Time.deltaTime;
                fixedAccumulator += Time.deltaTime;
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    // Unity starts a behaviour before its first FixedUpdate too.
                    StartPending();
                    Time.inFixedStep = true;
                    ForEachRunning("FixedUpdate");
                    Physics2DWorld.Step(Time.fixedDeltaTime);
                    Time.inFixedStep = false;
                }
                StartPending();
                ForEachRunning("Update");
                for (int i = 0; i < behaviours.Count; i++)
                {
                    foreach (Coroutine co in behaviours[i].coroutines.ToArray())
                    {
                        if (!co.done && co.lastStepFrame < Time.frameCount)
                        {
                            StepCoroutine(co);
                        }
                    }
                }
                // LateUpdate is never sent in this stub. Unity calls it after Update and the
                // coroutine pass, so code there does not run.
                ProcessDestroys();
            }
            finally
            {
                inFrame = false;
                Time.inFixedStep = false;
            }
            if (pendingScene != null)
            {
                LoadScene(pendingScene);
            }
            if (pendingQuit)
            {
                Quit();
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameSeconds - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Frame();
            }
        }

        public static void SetKey(Key key, bool isDown) => InputDevices.SetKey(key, isDown);
        public static void SetMouseButton(bool isDown) => InputDevices.SetMouseButton(isDown);
        public static void PointAt(GameObject target) => PointerInput.PointAt(target);
        public static void Click() => PointerInput.Click();

        internal static void RequestQuit()
        {
            if (inFrame)
            {
                pendingQuit = true;
            }
            else
            {
                Quit();
            }
        }

        public static void Quit()
        {
            pendingQuit = false;
            if (QuitRequested)
            {
                return;
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed)
                {
                    Send(mb, "OnApplicationQuit");
                }
            }
            // Only OnApplicationQuit is sent, and the objects stay alive. Unity also disables and
            // destroys every object on quit, which sends OnDisable and OnDestroy.
            QuitRequested = true;
        }

        public static void Reset()
        {
            DestroyAll();
            pendingScene = null;
            pendingQuit = false;
            QuitRequested = false;
            inFrame = false;
            loading = false;
            activeScene = "";
            fixedAccumulator = 0;
            Time.Reset();
            PlayerPrefs.Forget();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            InputDevices.Reset();
            PointerInput.Reset();
        }

        // Messages, found by name (private ones too) and cached per type.
        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            Type type = mb.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == message && m.GetParameters().Length <= 1)
                        {
                            method = m;
                            break;
                        }
                    }
                }
                methods[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(mb, method.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e, type.Name + "." + message);
            }
        }

        private static void LogException(Exception e, string where)
        {
            string trace = e.StackTrace ?? "";
            int end = trace.IndexOf('\n');
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + where + ")" +
                (trace.Length > 0 ? " " + (end > 0 ? trace.Substring(0, end) : trace).Trim() : ""));
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's state.
        private static void Apply(Component c)
        {
            bool active = c.owner.activeInHierarchy && !c.destroyed;
            if (c is Collider2D col && !(active && col.enabled))
            {
                Physics2DWorld.Prune();
            }
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            bool enable = mb.enabled && c.owner.activeInHierarchy && !c.destroyed;
            if (enable != mb.enableSent)
            {
                mb.enableSent = enable;
                Send(mb, enable ? "OnEnable" : "OnDisable");
            }
            if (!c.owner.activeInHierarchy)
            {
                mb.StopAllCoroutines();
            }
        }

        private static void Refresh(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                Apply(c);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
            Physics2DWorld.Register(c);
            if (!loading && c.owner.activeInHierarchy)
            {
                Apply(c);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!loading && !b.destroyed && b.owner != null)
            {
                Apply(b);
            }
        }

        internal static void ActivationChanged(GameObject go)
        {
            if (loading)
            {
                return;
            }
            Physics2DWorld.Prune();
            foreach (GameObject o in Subtree(go))
            {
                Refresh(o);
            }
        }

        private static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].transform.children)
                {
                    list.Add(child.gameObject);
                }
            }
            return list;
        }

        private static void StartPending()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (!mb.started && mb.enableSent && !mb.destroyed && mb.owner.activeInHierarchy)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        private static void ForEachRunning(string message)
        {
            int count = behaviours.Count;
            for (int i = 0; i < count && i < behaviours.Count; i++)
            {
                MonoBehaviour mb = behaviours[i];
                if (mb.started && mb.enableSent && !mb.destroyed && mb.owner.activeInHierarchy)
                {
                    Send(mb, message);
                }
            }
        }

        // Runs a coroutine to its next yield; a yielded IEnumerator runs nested until it ends.
        internal static void StepCoroutine(Coroutine co)
        {
            co.lastStepFrame = Time.frameCount;
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e, co.owner.GetType().Name + " coroutine");
                    more = false;
                    co.stack.Clear();
                }
                if (co.done)
                {
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                }
                else if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                }
                else
                {
                    // A yielded value that is not an IEnumerator, null included, resumes at the
                    // next frame's coroutine pass after Update. A Unity yield instruction that is
                    // not an IEnumerator therefore waits only one frame here, whatever it asks
                    // for.
                    return;
                }
            }
            co.owner.StopCoroutine(co);
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || pendingDestroy.Contains(obj))
            {
                return;
            }
            pendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    if (obj is GameObject go)
                    {
                        DestroyNow(go);
                    }
                    else if (obj is Component c && !c.destroyed)
                    {
                        Unregister(c);
                    }
                    else
                    {
                        obj.destroyed = true;
                    }
                }
            }
        }

        private static void DestroyAll()
        {
            pendingDestroy.Clear();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            Physics2DWorld.Clear();
        }

        private static void DestroyNow(GameObject root)
        {
            if (root.destroyed)
            {
                return;
            }
            List<GameObject> doomed = Subtree(root);
            foreach (GameObject go in doomed)
            {
                go.dying = true;
            }
            Physics2DWorld.Prune();
            foreach (GameObject go in doomed)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        if (mb.enableSent)
                        {
                            mb.enableSent = false;
                            Send(mb, "OnDisable");
                        }
                    }
                }
            }
            foreach (GameObject go in doomed)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        Send(mb, "OnDestroy");
                    }
                }
            }
            foreach (GameObject go in doomed)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        behaviours.Remove(mb);
                    }
                }
                go.destroyed = true;
                objects.Remove(go);
            }
            root.transform.parent?.children.Remove(root.transform);
        }

        private static void Unregister(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.enableSent)
                {
                    mb.enableSent = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.owner.components.Remove(c);
            Physics2DWorld.Prune();
        }
    }
}
