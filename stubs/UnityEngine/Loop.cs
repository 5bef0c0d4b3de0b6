// Stand-in for the game engine's player loop: the frame step, callbacks, coroutines, destroys and Time (plain stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Host-facing driver: one Step is one frame of 1/60 s.</summary>
    public static partial class Engine
    {
        /// <summary>
        /// Each Step adds exactly 1/60 s of game time, so the result is the same however long the
        /// host takes per frame; in Unity, deltaTime follows the measured length of each frame.
        /// </summary>
        internal const float FrameTime = 1f / 60f;

        /// <summary>Frames run so far.</summary>
        public static int Frame { get; private set; }

        internal static readonly List<GameObject> LiveObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Camera> Cameras = new List<Camera>();
        static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        static float fixedAccum;

        /// <summary>Runs one frame: Start for new behaviours, FixedUpdate and physics, Update, coroutines,
        /// LateUpdate, OnGUI, then the destroys that are due.</summary>
        public static void Step()
        {
            Frame++;
            Time.Advance(FrameTime);
            Input.BeginFrame();

            RunStarts();
            fixedAccum += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && fixedAccum >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccum -= Time.fixedDeltaTime;
                Each("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            RunStarts();
            Each("Update");
            Coroutines.Run();
            RunStarts();
            Each("LateUpdate");
            GUI.BeginFrame();
            Each("OnGUI");
            ProcessDestroys();
        }

        /// <summary>Destroys every live object at once and clears engine state (input, GUI records, layer
        /// matrix, pending destroys); time and the frame count keep running.</summary>
        public static void Reset()
        {
            foreach (var go in LiveObjects.ToArray())
                if (!go.destroyed && go.transform.parent is null) DestroyNow(go);
            foreach (var go in LiveObjects.ToArray()) if (!go.destroyed) DestroyNow(go);
            LiveObjects.Clear();
            Behaviours.Clear(); Bodies.Clear(); Colliders.Clear(); Cameras.Clear();
            pendingDestroys.Clear();
            Coroutines.Clear();
            fixedAccum = 0f;
            Time.timeScale = 1f;
            Input.Clear();
            GUI.Clear();
            Physics.ResetState();
            Screen.width = 1920; Screen.height = 1080;
        }

        static void RunStarts()
        {
            foreach (var b in Behaviours.ToArray())
            {
                if (b.started || b.destroyed || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                var m = Callbacks.Get(b.GetType(), "Start");
                if (m == null) continue;
                if (Invoke(b, m) is IEnumerator e && !b.destroyed) b.StartCoroutine(e);
            }
        }

        static void Each(string callback)
        {
            foreach (var b in Behaviours.ToArray())
            {
                if (!b.started || b.destroyed || !b.enabledField || !b.go.activeInHierarchy) continue;
                var m = Callbacks.Get(b.GetType(), callback);
                if (m != null) Invoke(b, m);
            }
        }

        internal static object Invoke(object target, MethodInfo m)
        {
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        static void Call(Behaviour b, string callback)
        {
            if (b is not MonoBehaviour) return;
            var m = Callbacks.Get(b.GetType(), callback);
            if (m != null) Invoke(b, m);
        }

        internal static void AddLive(GameObject go)
        {
            if (go.listed) return;
            go.listed = true;
            LiveObjects.Add(go);
        }

        static void Register(Component c, bool on)
        {
            if (c.registered == on) return;
            c.registered = on;
            switch (c)
            {
                case MonoBehaviour mb: if (on) Behaviours.Add(mb); else Behaviours.Remove(mb); break;
                case Rigidbody rb: if (on) Bodies.Add(rb); else Bodies.Remove(rb); break;
                case Collider col: if (on) Colliders.Add(col); else Colliders.Remove(col); break;
                case Camera cam: if (on) Cameras.Add(cam); else Cameras.Remove(cam); break;
            }
        }

        /// <summary>Brings the object (and its subtree) up to date after a change: scene membership from
        /// the parent, Awake on first activation, OnEnable/OnDisable, coroutines stopped when inactive.</summary>
        internal static void Refresh(GameObject root, bool deep = true)
        {
            if (root == null || root.destroyed) return;
            var list = deep ? root.Walk(true).ToList() : new List<GameObject> { root };
            foreach (var go in list)
            {
                if (go.destroyed) continue;
                var p = go.transform.parentField;
                if (p != null) go.asset = p.go.asset;
                if (!go.asset && !go.listed) AddLive(go);
                else if (go.asset && go.listed) { go.listed = false; LiveObjects.Remove(go); }
                foreach (var c in go.comps.ToArray())
                {
                    if (c.destroyed) continue;
                    Register(c, !go.asset);
                    if (c is not Behaviour b) continue;
                    bool running = !go.asset && !go.destroyed && go.activeInHierarchy;
                    if (running && !b.awoken)
                    {
                        b.awoken = true;
                        Call(b, "Awake");
                        if (b.destroyed || go.destroyed) continue;
                        running = !go.asset && go.activeInHierarchy;
                    }
                    bool en = running && b.enabledField && b.awoken;
                    if (en != b.enableState)
                    {
                        b.enableState = en;
                        Call(b, en ? "OnEnable" : "OnDisable");
                    }
                    if (!running && b is MonoBehaviour mb) Coroutines.StopAll(mb);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t) =>
            pendingDestroys.Add((obj, Time.time + Math.Max(0f, t)));

        static void ProcessDestroys()
        {
            for (int round = 0; round < 16 && pendingDestroys.Count > 0; round++)
            {
                var due = pendingDestroys.Where(d => d.at <= Time.time + 1e-5f).ToList();
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(d => d.at <= Time.time + 1e-5f);
                foreach (var d in due) if (d.obj) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.destroyed || go.dying) return;
                    var all = go.Walk(true).ToList();
                    foreach (var g in all) g.dying = true;
                    foreach (var g in all)
                        foreach (var c in g.comps.ToArray())
                            if (c is Behaviour b && !b.destroyed) Goodbye(b);
                    foreach (var g in all)
                    {
                        foreach (var c in g.comps.ToArray())
                        {
                            Register(c, false);
                            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                            c.destroyed = true;
                        }
                        g.destroyed = true;
                        if (g.listed) { g.listed = false; LiveObjects.Remove(g); }
                    }
                    go.transform.RawSetParent(null);
                    break;
                case Transform t:
                    Debug.LogWarning("Destroying the transform component of a GameObject is not allowed.");
                    break;
                case Component c:
                    if (c.destroyed) return;
                    if (c is Behaviour cb) Goodbye(cb);
                    Register(c, false);
                    if (c is MonoBehaviour m) Coroutines.StopAll(m);
                    c.destroyed = true;
                    c.go?.comps.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Goodbye(Behaviour b)
        {
            if (b.enableState) { b.enableState = false; Call(b, "OnDisable"); }
            if (b.awoken) Call(b, "OnDestroy");
        }
    }

    /// <summary>Finds callbacks by name, at any access level, declared below MonoBehaviour.</summary>
    internal static partial class Callbacks
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Get(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                m = t.GetMethod(name, f, null, Type.EmptyTypes, null);
            cache[(type, name)] = m;
            return m;
        }
    }

    /// <summary>Runs coroutines after Update: yield null waits a frame, WaitForSeconds scaled time, a nested
    /// IEnumerator or Coroutine waits for it to finish.</summary>
    internal static partial class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || owner.go == null || owner.go.asset || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            running.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (c.done) return;
            c.steppedFrame = Engine.Frame;
            object cur;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
                cur = c.routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            if (c.done) return;
            switch (cur)
            {
                case WaitForSeconds w:
                    c.wait = w; c.resumeAt = Time.time + w.seconds; break;
                case Coroutine co:
                    c.wait = co; if (!co.done) (co.waiters ??= new List<Coroutine>()).Add(c); break;
                case IEnumerator e:
                    var child = Start(c.owner, e);
                    c.wait = child;
                    if (child != null && !child.done) (child.waiters ??= new List<Coroutine>()).Add(c);
                    break;
                default:
                    // Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate, is
                    // treated like yield null and resumes in the next frame's pass after Update;
                    // Unity resumes those at the end of the frame or after the fixed step.
                    c.wait = cur; break;
            }
        }

        static bool Ready(Coroutine c) => c.wait switch
        {
            null => true,
            WaitForSeconds _ => Time.time >= c.resumeAt - 1e-5f,
            Coroutine co => co.done,
            _ => true
        };

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
            if (c.waiters == null) return;
            foreach (var w in c.waiters.ToArray())
                if (!w.done && ReferenceEquals(w.wait, c) && w.owner && w.owner.go.activeInHierarchy) Advance(w);
        }

        internal static void Run()
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.go.activeInHierarchy) { Stop(c); continue; }
                if (c.steppedFrame == Engine.Frame || !Ready(c)) continue;
                Advance(c);
            }
        }

        internal static void Stop(Coroutine c) { c.done = true; running.Remove(c); }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (running.Count == 0) return;
            foreach (var c in running.ToArray()) if (ReferenceEquals(c.owner, owner)) Stop(c);
        }

        internal static void Clear() { foreach (var c in running.ToArray()) Stop(c); }
    }

    /// <summary>Frame time, which advances with Engine.Step; realtimeSinceStartup is the wall clock since start.</summary>
    public partial class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// The stopwatch starts when Time's static fields are initialized, not when the player
        /// starts as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        /// <summary>
        /// The default here is one frame (1/60 s), so exactly one FixedUpdate and physics step runs
        /// per Step; Unity's default fixed timestep is 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            frameCount = Engine.Frame;
        }
    }
}
