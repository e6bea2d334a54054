// The Unity stand-in's own frame loop (not a Unity API): the host runs frames with it and clears the scene between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameSeconds = 1f / 30f;

        /// <summary>Every exception thrown by a message method or a coroutine (each is also written to Console.Error).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static readonly List<GameObject> sceneRoots = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        internal static double time;

        /// <summary>One frame: clock, pending Starts, Updates, coroutines, then the frame's destroys.</summary>
        public static void RunFrame()
        {
            frame++;
            // Game time is fixed at 30 frames a second (frame 3 gives 0.1 seconds) whatever real
            // time has passed, unlike Unity's clock.
            time = frame / 30.0;

            foreach (var mb in pendingStarts.ToArray())
            {
                if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Send(mb, "Start");
            }
            pendingStarts.RemoveAll(mb => mb.destroyed || mb.started);

            var behaviours = sceneRoots.ToArray().SelectMany(r => r.Hierarchy(false))
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
            // Only Update is sent; there is no FixedUpdate or LateUpdate pass.
            foreach (var mb in behaviours)
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, "Update");

            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.lastFrame == frame) continue;
                if (Object.IsNull(c.owner)) { c.done = true; continue; }
                if (c.waitFor is Coroutine w && !w.done) continue;
                if (c.waitFor is double t && time + 1e-6 < t) continue;
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);

            for (int guard = 0; pendingDestroys.Count > 0 && guard < 100; guard++)
            {
                var list = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        /// <summary>Destroys every scene object; clears pending starts, coroutines, destroys, errors and the prefab cache; resets the clock.</summary>
        public static void Reset()
        {
            foreach (var go in sceneRoots.ToArray()) DestroyNow(go);
            sceneRoots.Clear();
            pendingDestroys.Clear();
            pendingStarts.Clear();
            coroutines.Clear();
            Resources.cache.Clear();
            frame = 0;
            time = 0;
            Errors.Clear();
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            c.lastFrame = frame;
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception ex)
            {
                c.done = true;
                Report(ex);
                return;
            }
            var y = c.routine.Current;
            if (y is WaitForSeconds ws) c.waitFor = time + ws.seconds;
            else if (y is Coroutine co) c.waitFor = co;
            else if (y is IEnumerator e) c.waitFor = StartCoroutine(c.owner, e);
            else c.waitFor = null;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        // ---- messages

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message method (any access, looked up the class hierarchy); exceptions are logged and recorded.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException ex) { Report(ex.InnerException); }
        }

        internal static void Report(Exception ex)
        {
            Console.Error.WriteLine(ex.ToString());
            Errors.Add(ex);
        }

        /// <summary>Awake, then OnEnable when active; Start waits for the next frame.</summary>
        internal static void Awaken(MonoBehaviour mb)
        {
            mb.awoken = true;
            Send(mb, "Awake");
            if (!mb.destroyed && mb.isActiveAndEnabled) Send(mb, "OnEnable");
            pendingStarts.Add(mb);
        }

        /// <summary>Runs a change of active flags or parents and sends OnEnable/OnDisable where activeInHierarchy changed.</summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            if (root.isPrefab || root.destroyed) { change(); return; }
            var wasActive = new HashSet<GameObject>(root.Hierarchy(false));
            change();
            foreach (var go in root.Hierarchy(true).ToArray())
            {
                bool now = go.activeInHierarchy, was = wasActive.Contains(go);
                if (now == was) continue;
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!mb.awoken || !mb.enabledFlag || mb.destroyed) continue;
                    if (!now) StopCoroutines(mb);
                    Send(mb, now ? "OnEnable" : "OnDisable");
                }
            }
        }

        // ---- destroy

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.Hierarchy(true).ToArray();
                foreach (var g in all)
                {
                    bool active = g.activeInHierarchy;
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    {
                        if (!mb.awoken) continue;
                        if (active && mb.enabledFlag) Send(mb, "OnDisable");
                        Send(mb, "OnDestroy");
                    }
                }
                var p = go.transform.parentT;
                if (p != null) p.children.Remove(go.transform);
                else sceneRoots.Remove(go);
                go.transform.parentT = null;
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                }
            }
            else if (obj is Component comp)
            {
                // Destroying a Transform is silently ignored here; Unity logs an error instead.
                if (comp is Transform) return;
                if (comp is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.isActiveAndEnabled) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                }
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
            }
            else obj.destroyed = true;
        }
    }
}
