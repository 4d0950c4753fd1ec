// Stand-in for Unity's Gradient (not Unity's code): written from what the game calls.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Nothing here can change these keys, so through this stub's members only the default
        /// white gradient is available. Unity's Gradient accepts new keys through SetKeys.
        /// </summary>
        GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public Color Evaluate(float time)
        {
            Color c = Sample(_colorKeys, time, k => k.time, k => (Vector4)k.color);
            c.a = Sample(_alphaKeys, time, k => k.time, k => new Vector4(k.alpha, 0, 0, 0)).x;
            return c;
        }

        // Linear between the keys around t.
        Vector4 Sample<T>(T[] keys, float t, Func<T, float> time, Func<T, Vector4> val)
        {
            if (keys.Length == 0) return new Vector4(1, 1, 1, 1);
            if (t <= time(keys[0])) return val(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = time(keys[i]);
                if (t > t1) continue;
                float t0 = time(keys[i - 1]), f = t1 > t0 ? (t - t0) / (t1 - t0) : 1;
                Vector4 a = val(keys[i - 1]), b = val(keys[i]);
                return a + (b - a) * f;
            }
            return val(keys[keys.Length - 1]);
        }
    }
}
