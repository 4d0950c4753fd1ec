// Stand-in for Unity.Mathematics (not Unity's code): written from what the game calls.
#pragma warning disable CS8981
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static float2 zero => new float2(0, 0);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float d, float2 a) => new float2(a.x * d, a.y * d);
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 zero => new float3(0, 0, 0);
        public float2 xz => new float2(x, z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator *(float3 a, float d) => new float3(a.x * d, a.y * d, a.z * d);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator /(float3 a, float d) => new float3(a.x / d, a.y / d, a.z / d);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
    }

    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
        // Angles in radians, applied Z then X then Y (the default order).
        public static quaternion Euler(float3 xyz) => Quaternion.Euler((Vector3)xyz * Mathf.Rad2Deg);
        // Like LookRotation but identity when forward or up is degenerate or they are parallel.
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            Vector3 f = forward, u = up;
            return f.sqrMagnitude < 1e-12f || Vector3.Cross(u, f).sqrMagnitude < 1e-12f * f.sqrMagnitude * u.sqrMagnitude || u.sqrMagnitude < 1e-12f
                ? identity : Quaternion.LookRotation(f, u);
        }
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class math
    {
        public static float abs(float x) => MathF.Abs(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => Vector3.Cross(a, b);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float length(float2 v) => MathF.Sqrt(v.x * v.x + v.y * v.y);
        public static float3 normalize(float3 v) => v / length(v);
        /// <summary>
        /// Here a squared length up to 1e-35 gives zero, and no fallback value can be passed.
        /// Unity.Mathematics takes an optional default value and tests against the smallest normal
        /// float instead.
        /// </summary>
        public static float3 normalizesafe(float3 v) { float l = lengthsq(v); return l > 1e-35f ? v / MathF.Sqrt(l) : float3.zero; }
        public static float3 mul(quaternion q, float3 v) => (Quaternion)q * (Vector3)v;
        public static quaternion inverse(quaternion q) => Quaternion.Inverse(q);
    }
}
