// Stand-in for Unity's Splines package (not its code): cubic Bezier knots with tangent modes, evaluated over the
// whole spline's 0..1 by distance along it, written from what the game calls.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public enum TangentMode { AutoSmooth, Linear, Mirrored, Continuous, Broken }
    public enum BezierTangent { In, Out }

    // Tangents are in the knot's own frame (turned by Rotation).
    public struct BezierKnot
    {
        public float3 Position, TangentIn, TangentOut;
        public quaternion Rotation;
        public BezierKnot(float3 position) : this(position, float3.zero, float3.zero, quaternion.identity) { }
        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        { Position = position; TangentIn = tangentIn; TangentOut = tangentOut; Rotation = rotation; }
        internal Quaternion Rot => math.lengthsq(new float3(Rotation.value.x, Rotation.value.y, Rotation.value.z)) + Rotation.value.w * Rotation.value.w < 1e-12f ? Quaternion.identity : (Quaternion)Rotation;
        internal Vector3 WorldOut => Rot * (Vector3)TangentOut;
        internal Vector3 WorldIn => Rot * (Vector3)TangentIn;
    }

    public class Spline
    {
        const int Samples = 32;
        readonly List<BezierKnot> _knots = new List<BezierKnot>();
        readonly List<TangentMode> _modes = new List<TangentMode>();
        readonly List<BezierTangent> _main = new List<BezierTangent>();
        bool _closed;
        float[][] _lut; // per curve: cumulative length at Samples+1 even steps of the curve parameter

        public int Count => _knots.Count;
        public bool Closed { get => _closed; set { _closed = value; Changed(); } }
        public BezierKnot this[int index] { get => _knots[index]; set => SetKnot(index, value); }

        public void Add(BezierKnot knot, TangentMode mode = TangentMode.Broken) => Insert(_knots.Count, knot, mode);
        public void Insert(int index, BezierKnot knot, TangentMode mode = TangentMode.Broken)
        { _knots.Insert(index, knot); _modes.Insert(index, mode); _main.Insert(index, BezierTangent.Out); Changed(); }
        public void Clear() { _knots.Clear(); _modes.Clear(); _main.Clear(); Changed(); }
        public void SetKnot(int index, BezierKnot knot, BezierTangent main = BezierTangent.Out) { _knots[index] = knot; _main[index] = main; Changed(); }
        public void SetTangentMode(TangentMode mode) { for (int i = 0; i < _modes.Count; i++) _modes[i] = mode; Changed(); }
        public void SetTangentMode(int index, TangentMode mode, BezierTangent main = BezierTangent.Out) { _modes[index] = mode; _main[index] = main; Changed(); }

        internal Spline Copy()
        {
            var s = new Spline { _closed = _closed };
            s._knots.AddRange(_knots); s._modes.AddRange(_modes); s._main.AddRange(_main);
            return s;
        }

        // Applies every knot's tangent mode, then forgets the cached lengths.
        void Changed()
        {
            _lut = null;
            int n = _knots.Count;
            for (int i = 0; i < n; i++)
            {
                var k = _knots[i];
                var inv = Quaternion.Inverse(k.Rot);
                Vector3 tin = k.WorldIn, tout = k.WorldOut, p = k.Position;
                switch (_modes[i])
                {
                    case TangentMode.Linear: tin = tout = Vector3.zero; break;
                    case TangentMode.Mirrored: if (_main[i] == BezierTangent.Out) tin = -tout; else tout = -tin; break;
                    case TangentMode.Continuous:
                        if (_main[i] == BezierTangent.Out) tin = -tout.normalized * tin.magnitude; else tout = -tin.normalized * tout.magnitude;
                        break;
                    case TangentMode.AutoSmooth:
                        int pi = i > 0 ? i - 1 : _closed ? n - 1 : -1, ni = i < n - 1 ? i + 1 : _closed ? 0 : -1;
                        Vector3? prev = pi >= 0 && pi != i ? (Vector3)_knots[pi].Position : (Vector3?)null, next = ni >= 0 && ni != i ? (Vector3)_knots[ni].Position : (Vector3?)null;
                        if (prev.HasValue && next.HasValue)
                        {
                            var dir = (next.Value - prev.Value).normalized;
                            tout = dir * (Vector3.Distance(next.Value, p) / 3f);
                            tin = -dir * (Vector3.Distance(prev.Value, p) / 3f);
                        }
                        else if (next.HasValue) { tout = (next.Value - p) / 3f; tin = -tout; }
                        else if (prev.HasValue) { tin = (prev.Value - p) / 3f; tout = -tin; }
                        else tin = tout = Vector3.zero;
                        break;
                }
                k.TangentIn = inv * tin; k.TangentOut = inv * tout;
                _knots[i] = k;
            }
        }

        /// <summary>
        /// A closed spline of one knot has no curve here, while Unity's GetCurveCount gives it one
        /// (knot count, less one only when open); here ToCurve then gives -1 and EvaluatePosition
        /// falls back to that knot's position.
        /// </summary>
        public int CurveCount => _knots.Count < 2 ? 0 : _closed ? _knots.Count : _knots.Count - 1;

        internal Vector3 CurvePoint(int c, float u, int derivative = 0)
        {
            var a = _knots[c]; var b = _knots[(c + 1) % _knots.Count];
            Vector3 p0 = a.Position, p1 = p0 + a.WorldOut, p3 = b.Position, p2 = p3 + b.WorldIn;
            float v = 1f - u;
            if (derivative == 1) return 3f * v * v * (p1 - p0) + 6f * v * u * (p2 - p1) + 3f * u * u * (p3 - p2);
            return v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
        }

        float[][] Lut()
        {
            if (_lut != null) return _lut;
            _lut = new float[CurveCount][];
            for (int c = 0; c < _lut.Length; c++)
            {
                var l = _lut[c] = new float[Samples + 1];
                var prev = CurvePoint(c, 0);
                for (int i = 1; i <= Samples; i++) { var q = CurvePoint(c, (float)i / Samples); l[i] = l[i - 1] + Vector3.Distance(prev, q); prev = q; }
            }
            return _lut;
        }

        public float GetLength() { float s = 0; foreach (var l in Lut()) s += l[Samples]; return s; }

        // Spline 0..1 (by distance along the spline) to a curve and that curve's own parameter.
        internal int ToCurve(float t, out float u)
        {
            var lut = Lut();
            u = 0;
            if (lut.Length == 0) return -1;
            t = _closed ? t - Mathf.Floor(t) : Mathf.Clamp01(t);
            float d = t * GetLength();
            for (int c = 0; c < lut.Length; c++)
            {
                var l = lut[c];
                if (d > l[Samples] && c < lut.Length - 1) { d -= l[Samples]; continue; }
                if (l[Samples] <= 0) { u = t >= 1 ? 1 : 0; return c; }
                int i = 1;
                while (i < Samples && l[i] < d) i++;
                float seg = l[i] - l[i - 1];
                u = (i - 1 + (seg > 0 ? Mathf.Clamp01((d - l[i - 1]) / seg) : 0)) / Samples;
                return c;
            }
            return -1;
        }

        public float3 EvaluatePosition(float t) { int c = ToCurve(t, out var u); return c < 0 ? (_knots.Count > 0 ? _knots[0].Position : float3.zero) : (float3)CurvePoint(c, u); }
        public float3 EvaluateTangent(float t) { int c = ToCurve(t, out var u); return c < 0 ? float3.zero : (float3)CurvePoint(c, u, 1); }
        public float3 EvaluateUpVector(float t)
        {
            int c = ToCurve(t, out var u);
            if (c < 0) return new float3(0, 1, 0);
            // Across a curve, the up vector here is a straight normalized blend of its two knots'
            // up vectors, while Unity's Splines package carries a frame along the curve, so its up
            // vectors can differ on bent curves.
            var a = _knots[c].Rot * Vector3.up; var b = _knots[(c + 1) % _knots.Count].Rot * Vector3.up;
            return (float3)Vector3.Lerp(a, b, u).normalized;
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        List<Spline> _splines = new List<Spline> { new Spline() };
        public IReadOnlyList<Spline> Splines => _splines;
        public Spline Spline { get => _splines[0]; set => _splines[0] = value; }

        public float3 EvaluatePosition(float t) => transform.TransformPoint(Spline.EvaluatePosition(t));
        public float3 EvaluateTangent(float t) => transform.TransformVector(Spline.EvaluateTangent(t));
        public float3 EvaluateUpVector(float t) => transform.TransformDirection(Spline.EvaluateUpVector(t));
        public bool Evaluate(float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            position = EvaluatePosition(t); tangent = EvaluateTangent(t); upVector = EvaluateUpVector(t);
            return Spline.Count > 0;
        }
        // Length in world space.
        public float CalculateLength()
        {
            var s = Spline; float len = 0;
            for (int c = 0; c < s.CurveCount; c++)
            {
                var prev = transform.TransformPoint(s.CurvePoint(c, 0));
                for (int i = 1; i <= 32; i++) { var q = transform.TransformPoint(s.CurvePoint(c, i / 32f)); len += Vector3.Distance(prev, q); prev = q; }
            }
            return len;
        }
        protected internal override void OnComponentCloned(Component source)
        {
            _splines = new List<Spline>();
            foreach (var s in ((SplineContainer)source)._splines) _splines.Add(s.Copy());
        }
    }

    public static class SplineUtility
    {
        public static int GetCurveCount(Spline spline) => spline.CurveCount;

        // Nearest point on the spline to a point (both in spline space): a coarse scan, then finer scans around the best.
        public static float GetNearestPoint(Spline spline, float3 point, out float3 nearest, out float t, int resolution = 4, int iterations = 2)
        {
            Vector3 p = point;
            int n = Math.Max(8, spline.CurveCount * Math.Max(1, resolution) * 16);
            float best = 0, bestD = float.MaxValue, step = 1f / n;
            for (int i = 0; i <= n; i++) { float d = Vector3.Distance(spline.EvaluatePosition(i * step), p); if (d < bestD) { bestD = d; best = i * step; } }
            for (int it = 0; it < Math.Max(iterations, 1) + 4; it++)
            {
                float lo = Mathf.Max(0, best - step), hi = Mathf.Min(1, best + step);
                step = (hi - lo) / 16f;
                for (int i = 0; i <= 16; i++) { float x = lo + i * step, d = Vector3.Distance(spline.EvaluatePosition(x), p); if (d < bestD) { bestD = d; best = x; } }
            }
            t = best; nearest = spline.EvaluatePosition(best);
            return bestD;
        }
    }
}
