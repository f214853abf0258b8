// Stand-in for the Unity engine's player loop: the static frame loop that the console player and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Time holds the clock that EngineLoop.Step advances and Reset zeroes, and EngineLoop finds
    /// scripts' message methods by reflection and keeps one list of behaviours, which each frame
    /// walks over a fresh copy.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>The frame loop: Step runs one frame (fixed steps and physics, Start, Update, coroutines and
    /// invokes, LateUpdate, end of frame, destroys, scene loads). Reset clears every object and the clock.</summary>
    public static class EngineLoop
    {
        internal static bool s_CreatingAssets;
        private static float s_FixedAccumulator;
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float at)> s_PendingDestroy = new List<(Object, float)>();
        private static readonly List<Coroutine> s_EndOfFrame = new List<Coroutine>();
        private static readonly Queue<Action> s_MainThread = new Queue<Action>();

        /// <summary>Hooks other parts of the engine stand-in run in each frame.</summary>
        internal static event Action s_OnFixedStep;
        internal static event Action s_OnEndOfFrame;
        internal static event Action s_OnReset;

        /// <summary>Runs an action on the main thread at the start of the next frame (thread-safe).</summary>
        public static void RunOnMainThread(Action a) { lock (s_MainThread) s_MainThread.Enqueue(a); }

        public static void Reset()
        {
            // OnDestroy handlers may create objects again (singletons): destroy until none is left
            for (int pass = 0; pass < 5 && GameObject.s_Live.Count > 0; pass++)
                foreach (var go in GameObject.s_Live.ToArray()) if (go && go.transform.parent == null) DestroyNow(go);
            foreach (var go in GameObject.s_Live.ToArray()) go.m_Destroyed = true;
            GameObject.s_Live.Clear();
            s_Behaviours.Clear(); s_PendingDestroy.Clear(); s_EndOfFrame.Clear();
            lock (s_MainThread) s_MainThread.Clear();
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0; Time.timeScale = 1;
            s_FixedAccumulator = 0;
            s_OnReset?.Invoke();
        }

        /// <summary>Runs frames of dt seconds until 'seconds' of game time have passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / dt));
            for (int i = 0; i < n; i++) Step(dt);
        }

        public static void Step(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            Action[] queued;
            lock (s_MainThread) { queued = s_MainThread.ToArray(); s_MainThread.Clear(); }
            foreach (var a in queued) Safe(a);

            s_FixedAccumulator += Time.deltaTime;
            // No fixed-step cap applies here, unlike Unity, which limits a long frame with
            // Time.maximumDeltaTime. With fixedDeltaTime at 0.02, Step(1f) runs all 50 fixed
            // steps.
            while (s_FixedAccumulator >= Time.fixedDeltaTime)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                float keep = Time.deltaTime;
                // Only deltaTime is switched for the fixed step. Time.time keeps the frame's value
                // inside FixedUpdate, unlike Unity, where Time.time there returns Time.fixedTime.
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in Snapshot()) if (Runs(b)) CallMessage(b, "FixedUpdate", null, false);
                s_OnFixedStep?.Invoke();
                Time.deltaTime = keep;
            }

            foreach (var b in Snapshot()) if (Runs(b) && !b.m_Started) CallStart(b);
            foreach (var b in Snapshot()) if (Runs(b) && b.m_Started) CallMessage(b, "Update", null, false);
            foreach (var b in Snapshot())
            {
                if (!b || b.m_Invokes.Count == 0) continue;
                foreach (var inv in b.m_Invokes.ToArray())
                {
                    if (inv.m_At > Time.time || !b.m_Invokes.Contains(inv)) continue;
                    if (inv.m_Repeat > 0) inv.m_At += inv.m_Repeat; else b.m_Invokes.Remove(inv);
                    if (b) CallMessage(b, inv.m_Method, null, true);
                }
            }
            foreach (var b in Snapshot())
                foreach (var c in b.m_Coroutines.ToArray())
                    if (!c.m_Done && !(c.m_Wait is WaitForEndOfFrame) && Ready(c)) Advance(c);
            foreach (var b in Snapshot()) if (Runs(b) && b.m_Started) CallMessage(b, "LateUpdate", null, false);

            var eof = s_EndOfFrame.ToArray(); s_EndOfFrame.Clear();
            foreach (var c in eof) if (!c.m_Done) Advance(c);
            s_OnEndOfFrame?.Invoke();

            foreach (var p in s_PendingDestroy.ToArray())
                if (p.at <= Time.time) { s_PendingDestroy.Remove(p); if (p.obj) DestroyNow(p.obj); }
        }

        private static MonoBehaviour[] Snapshot() => s_Behaviours.ToArray();
        private static bool Runs(MonoBehaviour b) => b && b.m_Enabled && b.gameObject.activeInHierarchy;

        internal static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        // ---------- components ----------

        internal static object CreateInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            // A script with only constructors that take arguments: Unity builds it without running them.
            object o = RuntimeHelpers.GetUninitializedObject(type);
            Type t = type.BaseType;
            while (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) t = t.BaseType;
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(o, null);
            return o;
        }

        // Called when a component's object becomes active in the hierarchy, or a behaviour is enabled.
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour b)) { (c as IEngineComponent)?.OnActivate(); return; }
            if (!s_Behaviours.Contains(b)) s_Behaviours.Add(b);
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                CallMessage(b, "Awake", null, false);
            }
            if (b.m_Enabled && b.gameObject.m_ActiveInHierarchy && b) CallMessage(b, "OnEnable", null, false);
        }

        internal static void Deactivate(Component c)
        {
            if (!(c is MonoBehaviour b)) { (c as IEngineComponent)?.OnDeactivate(); return; }
            if (!b.m_Awoken) return;
            bool wasEnabled = c.gameObject.m_ActiveInHierarchy ? true : b.m_Enabled;
            if (!c.gameObject.m_ActiveInHierarchy)
            {
                foreach (var co in b.m_Coroutines.ToArray()) StopCoroutine(co);
            }
            if (wasEnabled) CallMessage(b, "OnDisable", null, false);
        }

        private static void CallStart(MonoBehaviour b)
        {
            b.m_Started = true;
            MethodInfo m = FindMethod(b.GetType(), "Start");
            if (m == null) return;
            if (m.ReturnType == typeof(IEnumerator))
            {
                IEnumerator e = null;
                Safe(() => e = (IEnumerator)m.Invoke(b, null));
                if (e != null) StartCoroutine(b, e, null);
            }
            else Safe(() => m.Invoke(b, null));
        }

        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return s_Methods[(type, name)] = m;
        }

        /// <summary>Calls a message method found by name (private too); an IEnumerator result runs as a coroutine.</summary>
        internal static bool CallMessage(MonoBehaviour b, string name, object arg, bool coroutineResult)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            Safe(() =>
            {
                object r = m.Invoke(b, args);
                if (r is IEnumerator e) StartCoroutine(b, e, null);
            });
            return true;
        }

        /// <summary>Sends a message to every script on the object (physics messages, animation events).</summary>
        public static void SendToAll(GameObject go, string name, object arg)
        {
            if (!go) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && Runs(mb)) CallMessage(mb, name, arg, true);
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            var c = new Coroutine(owner, routine, name);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                c.m_Done = true;
                return c;
            }
            owner.m_Coroutines.Add(c);
            if (!s_Behaviours.Contains(owner)) s_Behaviours.Add(owner);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner.m_Coroutines.Remove(c);
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case null: return Time.frameCount >= c.m_ResumeFrame;
                case WaitForSeconds _: return Time.time >= c.m_WaitUntil;
                case AsyncOperation op: return op.isDone;
                case Coroutine inner: return inner.m_Done;
                default: return Time.frameCount >= c.m_ResumeFrame;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (!c.m_Owner) { Finish(c); return; }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = y;
                c.m_ResumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) c.m_WaitUntil = Time.time + w.m_Seconds;
                else if (y is WaitForEndOfFrame) s_EndOfFrame.Add(c);
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner?.m_Coroutines.Remove(c);
        }

        internal sealed class Invocation
        {
            internal readonly string m_Method;
            internal float m_At;
            internal readonly float m_Repeat;
            internal Invocation(string method, float at, float repeat) { m_Method = method; m_At = at; m_Repeat = repeat; }
        }

        // ---------- destruction ----------

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is GameObject g && g.m_IsAsset || obj is Component c && c.gameObject != null && c.gameObject.m_IsAsset) { DestroyNow(obj); return; }
            s_PendingDestroy.Add((obj, Time.time + Math.Max(0, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                bool wasActive = go.m_ActiveInHierarchy;
                foreach (var comp in go.m_Components.ToArray())
                    if (comp is MonoBehaviour b && b.m_Awoken)
                    {
                        if (wasActive && b.m_Enabled) CallMessage(b, "OnDisable", null, false);
                        CallMessage(b, "OnDestroy", null, false);
                    }
                foreach (var comp in go.m_Components) Forget(comp);
                go.m_ActiveInHierarchy = false;
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                go.m_Destroyed = true;
                GameObject.s_Live.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                if (comp is MonoBehaviour b && b.m_Awoken)
                {
                    if (b.isActiveAndEnabled) CallMessage(b, "OnDisable", null, false);
                    CallMessage(b, "OnDestroy", null, false);
                }
                comp.gameObject?.m_Components.Remove(comp);
                Forget(comp);
            }
            else obj.m_Destroyed = true;
        }

        private static void Forget(Component comp)
        {
            comp.m_Destroyed = true;
            (comp as IEngineComponent)?.OnDeactivate();
            if (comp is MonoBehaviour b)
            {
                foreach (var c in b.m_Coroutines.ToArray()) c.m_Done = true;
                b.m_Coroutines.Clear();
                b.m_Invokes.Clear();
                s_Behaviours.Remove(b);
            }
        }

        /// <summary>Destroys every scene object not kept by DontDestroyOnLoad (a Single scene load).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (var go in GameObject.s_Live.ToArray())
                if (go && go.transform.parent == null && !go.m_KeepOnLoad) DestroyNow(go);
        }
    }

    /// <summary>Engine components that keep a registration while active (colliders, bodies, cameras).</summary>
    internal interface IEngineComponent
    {
        void OnActivate();
        void OnDeactivate();
    }
}
