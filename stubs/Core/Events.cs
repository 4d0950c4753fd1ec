// Stand-in for Unity's UnityEvent, ObjectPool and the Visual Scripting AddComponent extension (not Unity's code): written from what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Instantiate gives a copied component fresh events (runtime listeners are not copied).
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in m_calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> m_free = new Stack<T>();
        readonly Func<T> m_create;
        readonly Action<T> m_onGet, m_onRelease, m_onDestroy;
        readonly bool m_check;
        readonly int m_max;

        /// <summary>
        /// defaultCapacity is ignored here. Unity's pool uses it to size its stack and throws on a
        /// null createFunc or a maxSize of zero or less, which this constructor does not check.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            m_create = createFunc; m_onGet = actionOnGet; m_onRelease = actionOnRelease; m_onDestroy = actionOnDestroy; m_check = collectionCheck; m_max = maxSize;
        }

        public T Get()
        {
            var o = m_free.Count > 0 ? m_free.Pop() : m_create();
            m_onGet?.Invoke(o);
            return o;
        }

        public void Release(T element)
        {
            if (m_check && m_free.Contains(element)) throw new InvalidOperationException("The object was already released to the pool.");
            m_onRelease?.Invoke(element);
            if (m_free.Count < m_max) m_free.Push(element); else m_onDestroy?.Invoke(element);
        }
    }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component => component.gameObject.AddComponent<T>();
    }
}
