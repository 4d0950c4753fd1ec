// Stand-in for Unity's Random (not Unity's code): written from what the game calls.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = new System.Random(0);
        public static void InitState(int seed) => _rng = new System.Random(seed);
        // 0..1, both ends included.
        public static float value => _rng.Next(0, 0x1000001) / (float)0x1000000;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? _rng.Next(minInclusive, maxExclusive) : maxExclusive < minInclusive ? _rng.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;
    }
}
