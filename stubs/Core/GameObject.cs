// Stand-in for Unity's GameObject (not Unity's code): written from what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        /// <summary>
        /// These are plain fields. Unity logs an error for a layer outside 0 to 31 and throws when
        /// a tag is not defined; here any value is kept.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; s_all.Add(this); Attach(typeof(Transform), true); }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform => m_transform;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) RefreshTree();
        }

        // Sends Awake/OnEnable/OnDisable to the tree after its active state changed (nothing while a scene is being built).
        internal void RefreshTree()
        {
            if (EngineLoop.s_building) return;
            foreach (var c in m_components.ToArray()) if (c is MonoBehaviour mb) mb.Refresh();
            foreach (var ch in m_transform.m_children.ToArray()) if (ch.m_gameObject.m_activeSelf) ch.m_gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// A second [DisallowMultipleComponent] component is not refused here. Unity logs a message
        /// and returns null instead.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (r != null && !r.IsAbstract && GetComponent(r) == null) AddComponent(r);
            var c = Attach(type, true);
            if (c is MonoBehaviour mb) mb.Refresh();
            return c;
        }

        // Creates and attaches a component without lifecycle messages. A Transform type replaces the current transform.
        internal Component Attach(Type type, bool notify)
        {
            Component c;
            if (m_transform != null && typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_transform)) return m_transform;
                var old = m_transform;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.m_gameObject = this;
                t.m_localPosition = old.m_localPosition; t.m_localRotation = old.m_localRotation; t.m_localScale = old.m_localScale;
                t.m_parent = old.m_parent; t.m_children = old.m_children;
                if (t.m_parent != null) t.m_parent.m_children[t.m_parent.m_children.IndexOf(old)] = t;
                foreach (var ch in t.m_children) ch.m_parent = t;
                m_components[m_components.IndexOf(old)] = t;
                m_transform = t;
                old.m_destroyed = true;
                c = t;
            }
            else
            {
                c = (Component)Activator.CreateInstance(type, true);
                c.m_gameObject = this;
                if (type.Assembly != typeof(Object).Assembly) FillSerialized(c, 0);
                if (c is Transform t) m_transform = t;
                m_components.Add(c);
                if (c is MonoBehaviour mb) EngineLoop.s_behaviours.Add(mb);
            }
            if (notify) c.OnComponentAdded();
            return c;
        }

        public T GetComponent<T>() { foreach (var c in m_components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_components) if (c is T t) l.Add(t); return l.ToArray(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components) if (c is T t) list.Add(t);
            foreach (var ch in m_transform.m_children) ch.m_gameObject.Collect(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) { var a = GetComponentsInParent<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) foreach (var c in t.m_gameObject.m_components) if (c is T x) l.Add(x);
            return l.ToArray();
        }
    }
}
