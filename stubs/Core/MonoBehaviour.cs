// Stand-in for Unity's MonoBehaviour, coroutines and yield instructions (not Unity's code): written from what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal const int AwakeMsg = 0, OnEnableMsg = 1, StartMsg = 2, UpdateMsg = 3, LateUpdateMsg = 4, OnDisableMsg = 5, OnDestroyMsg = 6, QuitMsg = 7;
        static readonly string[] s_names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit" };
        static readonly Dictionary<Type, MethodInfo[]> s_msgs = new Dictionary<Type, MethodInfo[]>();
        internal bool m_awoken, m_running, m_started;

        // A parameterless method of this name declared on the type or a base type, any visibility.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static object Call(object target, MethodInfo m)
        {
            try { return m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal object Send(int msg)
        {
            if (!s_msgs.TryGetValue(GetType(), out var ms))
            {
                ms = new MethodInfo[s_names.Length];
                for (int i = 0; i < ms.Length; i++) ms[i] = FindMethod(GetType(), s_names[i]);
                s_msgs[GetType()] = ms;
            }
            return Call(this, ms[msg]);
        }

        // Brings the lifecycle in line with the current state: Awake once when first active, OnEnable/OnDisable on changes.
        internal void Refresh()
        {
            if (m_destroyed || EngineLoop.s_building) return;
            if (!m_awoken && m_gameObject.activeInHierarchy) { m_awoken = true; Send(AwakeMsg); if (m_destroyed) return; }
            bool want = m_awoken && m_enabled && m_gameObject.activeInHierarchy;
            if (want != m_running) { m_running = want; Send(want ? OnEnableMsg : OnDisableMsg); }
            if (!m_gameObject.activeInHierarchy) StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_destroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.s_coroutines.Add(c);
            EngineLoop.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineLoop.s_coroutines) if (c.m_owner == this && c.m_root == routine) c.m_done = true; }
        public void StopAllCoroutines() { foreach (var c in EngineLoop.s_coroutines) if (c.m_owner == this) c.m_done = true; }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
        /// <summary>
        /// A repeatRate of 0 or less gives a single call here, while Unity's InvokeRepeating throws
        /// for so small a rate. A name with no matching parameterless method is queued and silently
        /// does nothing when due, while Unity logs an error.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.s_invokes.Add(new EngineLoop.Invocation { owner = this, method = FindMethod(GetType(), methodName), name = methodName, due = Time.s_time + time, rate = repeatRate });
        public void CancelInvoke(string methodName = null) { foreach (var i in EngineLoop.s_invokes) if (i.owner == this && (methodName == null || i.name == methodName)) i.cancelled = true; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal double m_until;
        internal int m_frame;
        internal bool m_done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_owner = owner; m_root = root; m_stack.Push(root); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Runs as a nested enumerator: the coroutine waits a frame at a time while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.s_unscaled + waitTime;
                if (Time.s_unscaled < m_until - EngineLoop.Epsilon) return true;
                m_until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) => m_predicate = predicate;
        public override bool keepWaiting => !m_predicate();
    }
}
