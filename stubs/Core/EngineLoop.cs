// Stand-in for Unity's player loop and Time (not Unity's code): the host drives frames through EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaled;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => (float)s_time;
        public static float realtimeSinceStartup => (float)s_unscaled;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        internal const double Epsilon = 1e-6;
        internal static bool s_building;
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_invokes = new List<Invocation>();
        internal static readonly List<(Object obj, double due)> s_destroys = new List<(Object, double)>();

        internal sealed class Invocation { public MonoBehaviour owner; public MethodInfo method; public string name; public double due; public float rate; public bool cancelled; }

        // Exceptions thrown by game code in messages, coroutines and invokes (logged and swallowed, as Unity does). Only the host clears it.
        public static readonly List<Exception> Errors = new List<Exception>();

        // Like Unity's, the loop's SynchronizationContext runs an await's continuation on the main thread, in the next frame.
        sealed class LoopContext : System.Threading.SynchronizationContext
        {
            internal readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)> m_posted = new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();
            public override void Post(System.Threading.SendOrPostCallback d, object state) => m_posted.Enqueue((d, state));
            public override void Send(System.Threading.SendOrPostCallback d, object state) => d(state);
            internal void Run() { int n = m_posted.Count; while (n-- > 0 && m_posted.TryDequeue(out var w)) { try { w.Item1(w.Item2); } catch (Exception ex) { Debug.LogException(ex); } } }
        }
        static readonly LoopContext s_context = new LoopContext();
        static void UseContext() => System.Threading.SynchronizationContext.SetSynchronizationContext(s_context);

        public static void BeginSceneBuild() { s_building = true; UseContext(); }

        public static void EndSceneBuild()
        {
            s_building = false;
            var all = s_behaviours.ToArray();
            foreach (var b in all)
                if (!b.m_destroyed && !b.m_awoken && b.m_gameObject.activeInHierarchy) { b.m_awoken = true; b.Send(MonoBehaviour.AwakeMsg); }
            foreach (var b in all) b.Refresh();
        }

        /// <summary>
        /// Unlike Unity's player loop, a frame here sends no FixedUpdate, physics or rendering
        /// messages. It sends only Start, Update and LateUpdate, with posted continuations,
        /// invokes, coroutines and due destroys run between them.
        /// </summary>
        public static void Step(float frameSeconds)
        {
            UseContext();
            Time.frameCount++;
            Time.unscaledDeltaTime = frameSeconds;
            // Unity caps deltaTime at Time.maximumDeltaTime; here any frame length passes through
            // unclamped, so a long step advances scaled time by its full length.
            Time.deltaTime = frameSeconds * Time.timeScale;
            Time.s_unscaled += frameSeconds;
            Time.s_time += Time.deltaTime;

            var all = s_behaviours.ToArray();
            foreach (var b in all)
                if (b.m_running && !b.m_started)
                {
                    b.m_started = true;
                    if (b.Send(MonoBehaviour.StartMsg) is IEnumerator e && b.m_running) b.StartCoroutine(e);
                }
            foreach (var b in all) if (b.m_running && b.m_started) b.Send(MonoBehaviour.UpdateMsg);
            s_context.Run();
            RunInvokes();
            RunCoroutines(false);
            foreach (var b in all) if (b.m_running && b.m_started) b.Send(MonoBehaviour.LateUpdateMsg);
            RunCoroutines(true);

            for (int i = 0; i < s_destroys.Count; i++)
                if (s_destroys[i].due <= Time.s_time + Epsilon) { var o = s_destroys[i].obj; s_destroys.RemoveAt(i--); DestroyNow(o); }
            s_behaviours.RemoveAll(b => b.m_destroyed);
            Input.EndFrame();
            SceneManager.RunPendingLoad();
        }

        public static void Run(float seconds, float frameSeconds = 1f / 60f)
        {
            for (double t = 0; t < seconds - Epsilon; t += frameSeconds) Step(frameSeconds);
        }

        public static void ResetAll()
        {
            s_building = false;
            foreach (var go in GameObject.s_all.ToArray()) if (go.m_transform.m_parent == null) DestroyNow(go);
            GameObject.s_all.Clear();
            while (s_context.m_posted.TryDequeue(out _)) { }
            s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear();
            Time.s_time = Time.s_unscaled = 0; Time.deltaTime = Time.unscaledDeltaTime = 0; Time.frameCount = 0; Time.timeScale = 1f;
            Input.Reset();
            SceneManager.s_pending = null;
        }

        static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (i.cancelled || i.owner.m_destroyed) { i.cancelled = true; continue; }
                if (Time.s_time < i.due - Epsilon) continue;
                if (i.rate > 0f) i.due += i.rate; else i.cancelled = true;
                MonoBehaviour.Call(i.owner, i.method);
            }
            s_invokes.RemoveAll(i => i.cancelled);
        }

        // Resumes coroutines whose wait is over; the end-of-frame pass resumes those waiting for WaitForEndOfFrame.
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy) { c.m_done = true; continue; }
                if (endOfFrame ? c.m_wait is WaitForEndOfFrame : Ready(c)) Advance(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.m_wait)
            {
                case WaitForEndOfFrame _: return false;
                case Coroutine k: return k.m_done;
            }
            if (Time.frameCount <= c.m_frame) return false;
            switch (c.m_wait)
            {
                case WaitForSeconds _: return Time.s_time >= c.m_until - Epsilon;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs the coroutine until its next wait; a yielded IEnumerator (or CustomYieldInstruction) runs nested.
        internal static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                var e = c.m_stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.m_done = true; return; }
                if (c.m_done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count > 0) continue;
                    c.m_done = true;
                    foreach (var w in s_coroutines.ToArray()) if (w.m_wait == c && !w.m_done) Advance(w);
                    return;
                }
                var y = e.Current;
                if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
                c.m_wait = y;
                c.m_frame = Time.frameCount;
                if (y is WaitForSeconds ws) c.m_until = Time.s_time + ws.m_seconds;
                return;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                var p = go.m_transform.m_parent;
                Kill(go);
                if (p != null) RemoveRef(p.m_children, go.m_transform);
            }
            else if (o is Transform) Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject.");
            else if (o is Component c) { Kill(c); RemoveRef(c.m_gameObject.m_components, c); }
            else o.m_destroyed = true;
        }

        // By reference: a destroyed object Equals null and every other destroyed object.
        static void RemoveRef<T>(List<T> list, T item) where T : class { int i = list.FindIndex(x => ReferenceEquals(x, item)); if (i >= 0) list.RemoveAt(i); }

        static void Kill(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) Kill(c);
            foreach (var ch in go.m_transform.m_children.ToArray()) Kill(ch.m_gameObject);
            go.m_destroyed = true;
            RemoveRef(GameObject.s_all, go);
        }

        static void Kill(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_running) { mb.m_running = false; mb.Send(MonoBehaviour.OnDisableMsg); }
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.m_awoken) mb.Send(MonoBehaviour.OnDestroyMsg);
            }
            c.m_destroyed = true;
        }
    }
}
