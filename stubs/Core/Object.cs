// Stand-in for Unity's Object, Instantiate and Destroy (not Unity's code): written from what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        readonly int m_id = ++s_nextId;
        string m_name = "";
        internal bool m_destroyed;

        /// <summary>
        /// Reading or setting the name of a destroyed object still works here, while Unity throws
        /// MissingReferenceException.
        /// </summary>
        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => $"{name} ({GetType().Name})";
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;

        // Destroyed objects compare equal to null, as in Unity.
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj, float t = 0f) { if (!Dead(obj)) EngineLoop.s_destroys.Add((obj, Time.s_time + t)); }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var list = new List<T>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.m_components) if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }
        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object { var a = FindObjectsOfType<T>(includeInactive); return a.Length > 0 ? a[0] : null; }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));

        /// <summary>
        /// A null original fails here with NullReferenceException from original.GetType(), while
        /// Unity's Instantiate throws ArgumentException.
        /// </summary>
        static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 p, Quaternion r)? pose)
        {
            var map = new Dictionary<Object, Object>();
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            if (parent == null) parent = null; // a destroyed parent counts as none
            var root = CloneTree(src, parent, map);
            foreach (var kv in map) if (kv.Key is Component sc) CopyFields(sc, kv.Value, map, 0);
            var rt = root.transform;
            if (pose.HasValue) { rt.position = pose.Value.p; rt.rotation = pose.Value.r; }
            else if (parent == null || worldSpace) { rt.position = src.transform.position; rt.rotation = src.transform.rotation; }
            root.name = src.name + "(Clone)";
            foreach (var kv in map) if (kv.Key is Component sc) ((Component)kv.Value).OnComponentCloned(sc);
            root.RefreshTree();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            var s = src.transform;
            if (s.GetType() != typeof(Transform)) go.Attach(s.GetType(), false);
            go.layer = src.layer; go.tag = src.tag; go.m_activeSelf = src.m_activeSelf;
            var t = go.transform;
            t.m_localPosition = s.m_localPosition; t.m_localRotation = s.m_localRotation; t.m_localScale = s.m_localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            map[src] = go; map[s] = t;
            foreach (var c in src.m_components) if (!(c is Transform)) map[c] = go.Attach(c.GetType(), false);
            foreach (var ch in s.m_children) CloneTree(ch.gameObject, t, map);
            return go;
        }

        static readonly HashSet<Type> s_core = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Transform), typeof(Behaviour), typeof(MonoBehaviour) };

        // Engine types copy all their fields; game types copy what Unity serializes (public or [SerializeField]).
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
            for (var t = src.GetType(); !s_core.Contains(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine || Serialized(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, engine, depth));
            }
        }

        static bool Serialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType);

        // Like Unity's serializer, a new game component has no null strings, arrays, lists, events, curves or [Serializable] objects.
        internal static void FillSerialized(object o, int depth)
        {
            for (var t = o.GetType(); !s_core.Contains(t) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (!Serialized(f) || f.GetValue(o) != null) continue;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && depth < 8 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        && (ft.IsGenericType || ft.Assembly == typeof(Object).Assembly || ft.Assembly != typeof(object).Assembly && ft.IsDefined(typeof(SerializableAttribute), false)))
                    {
                        var v = Activator.CreateInstance(ft, true);
                        f.SetValue(o, v);
                        if (!ft.IsGenericType) FillSerialized(v, depth + 1);
                    }
                }
        }

        static bool Serializable(Type t) => !typeof(Delegate).IsAssignableFrom(t) && (!t.IsGenericType || t.GetGenericTypeDefinition() == typeof(List<>));

        static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
                case Array a:
                    var ca = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < a.Length; i++) ca.SetValue(CopyValue(a.GetValue(i), map, engine, depth + 1), i);
                    return ca;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var cl = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)v) cl.Add(CopyValue(x, map, engine, depth + 1));
                return cl;
            }
            if (engine && v is IDictionary d)
            {
                var cd = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry de in d) cd[de.Key] = de.Value;
                return cd;
            }
            // Nested [Serializable] objects are copied only below depth 8 here, while Unity's
            // serializer goes to depth 10. Deeper values keep the same reference instead of a
            // copy.
            if (!engine && depth < 8 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && type.Assembly != typeof(Object).Assembly)
            {
                var c = Activator.CreateInstance(type, true);
                CopyFields(v, c, map, depth + 1);
                return c;
            }
            return v;
        }
    }
}
