// Stand-in for Unity's physics queries, colliders and layers (not Unity's code): written from what the game calls.
// Queries run over every enabled collider on an active GameObject whose layer is in the mask, in world space
// (position, rotation, lossy scale). Casts find the first contact by root-finding on the exact distance to each
// convex shape; nothing is simulated (no rigid bodies).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
        int m_Mask;
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };
        // Host API: the scene's layer table.
        public static void SetLayerName(int layer, string name) => s_names[layer] = name;
        public static int NameToLayer(string name) => Array.IndexOf(s_names, name);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    // A convex shape in world space: a segment a-b swept by radius r (sphere) or an oriented box.
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b, c, half;
        public float r;
        public Quaternion rot;
        public Vector3 Center => box ? c : (a + b) * 0.5f;
        public float Bound => box ? half.magnitude : (b - a).magnitude * 0.5f + r;
        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        public Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                var l = Quaternion.Inverse(rot) * (p - c);
                return c + rot * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            }
            var q = OnSegment(a, b, p); var d = p - q; float m = d.magnitude;
            return m <= r ? p : q + d * (r / m);
        }
        public Vector3 Normal(Vector3 p)
        {
            if (!box) return (p - OnSegment(a, b, p)).normalized;
            var l = Quaternion.Inverse(rot) * (p - c);
            float dx = Mathf.Abs(l.x) - half.x, dy = Mathf.Abs(l.y) - half.y, dz = Mathf.Abs(l.z) - half.z;
            var n = dx >= dy && dx >= dz ? new Vector3(Mathf.Sign(l.x), 0, 0) : dy >= dz ? new Vector3(0, Mathf.Sign(l.y), 0) : new Vector3(0, 0, Mathf.Sign(l.z));
            return rot * n;
        }
        public float Distance(Vector3 p) => (p - Closest(p)).magnitude;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true, isTrigger;
        internal abstract Shape WorldShape();
        public Vector3 ClosestPoint(Vector3 position) => WorldShape().Closest(position);
        internal static Vector3 AbsScale(Transform t) { var s = t.lossyScale; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape WorldShape()
        {
            var s = AbsScale(transform); var p = transform.TransformPoint(center);
            return new Shape { a = p, b = p, r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)) };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Shape WorldShape()
        {
            var s = AbsScale(transform);
            return new Shape { box = true, c = transform.TransformPoint(center), rot = transform.rotation, half = new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f };
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        public static bool queriesHitTriggers = true;

        static IEnumerable<(Collider col, Shape shape)> Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (triggers || !c.isTrigger) && (mask & (1 << c.gameObject.layer)) != 0) yield return (c, c.WorldShape());
        }

        // Argument of the minimum of a convex function on [lo, hi].
        static float MinArg(Func<float, float> f, float lo, float hi)
        {
            for (int i = 0; i < 80 && hi - lo > 1e-6f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (f(m1) <= f(m2)) hi = m2; else lo = m1;
            }
            return (lo + hi) * 0.5f;
        }

        // Distance along the unit direction at which a sphere of radius R, moving from o, first touches the shape.
        static bool Sweep(in Shape s, Vector3 o, Vector3 d, float max, float R, out float t)
        {
            t = 0;
            var sh = s;
            Func<float, float> f = x => sh.Distance(o + d * x) - R;
            if (f(0) <= 0) return false; // casts ignore shapes they start in
            var m = o - s.Center; float B = s.Bound + R, bq = Vector3.Dot(m, d), disc = bq * bq - (m.sqrMagnitude - B * B);
            if (disc < 0) return false;
            float lo = Mathf.Max(0, -bq - Mathf.Sqrt(disc)), hi = Mathf.Min(max, -bq + Mathf.Sqrt(disc));
            if (lo > hi) return false;
            float tm = MinArg(f, lo, hi), eps = 4e-7f * (1f + o.magnitude + s.Center.magnitude + B); // float rounding at these coordinates
            if (f(tm) > eps) return false;
            for (int i = 0; i < 60; i++) { float mid = (lo + tm) * 0.5f; if (f(mid) > eps) lo = mid; else tm = mid; }
            t = tm;
            return true;
        }

        static List<RaycastHit> Cast(Vector3 o, float R, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            var d = dir.normalized;
            if (d == Vector3.zero) return hits;
            foreach (var (col, s) in Candidates(mask, q))
            {
                if (!Sweep(s, o, d, max, R, out float t)) continue;
                var c = o + d * t;
                var p = R > 0 ? s.Closest(c) : c;
                var n = R > 0 ? (c - p).normalized : s.Normal(c);
                hits.Add(new RaycastHit { point = p, normal = n, distance = t, collider = col });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : default; return hits.Count > 0; }
        static int Fill<T>(List<T> found, T[] results) { int n = Math.Min(found.Count, results.Length); found.CopyTo(0, results, 0, n); return n; }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => First(Cast(ray.origin, 0, ray.direction, maxDistance, layerMask, q), out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, 0, direction, maxDistance, layerMask, q), out hitInfo);
        /// <summary>
        /// Hits come nearest first here because Cast sorts them, while Unity gives no order for the
        /// results of the NonAlloc casts.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, 0, direction, maxDistance, layerMask, q), results);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, radius, direction, maxDistance, layerMask, q), out hitInfo);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, radius, direction, maxDistance, layerMask, q), results);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var (col, s) in Candidates(layerMask, q)) if (s.Distance(position) <= radius) found.Add(col);
            return Fill(found, results);
        }
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var (col, s) in Candidates(layerMask, q))
            {
                var sh = s;
                Func<float, float> f = x => sh.Distance(Vector3.Lerp(point0, point1, x));
                if (f(MinArg(f, 0, 1)) <= radius) found.Add(col);
            }
            return Fill(found, results);
        }
    }
}
