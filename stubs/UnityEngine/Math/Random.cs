// Stand-in of Unity's Random (UnityEngine.Random): one seeded xorshift128 generator shared by the whole game.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Produces random numbers and colours from static state; unlike Unity's Random, it has no
    /// state property, insideUnitSphere, onUnitSphere or rotation, so a sequence can only be
    /// restarted from a seed, not saved mid-way.
    /// </summary>
    public static class Random
    {
        private static uint s0, s1, s2, s3;
        private static int lastSeed;

        static Random() { InitState(Environment.TickCount); }

        // Same seed, same sequence.
        public static void InitState(int seed)
        {
            lastSeed = seed;
            uint z = (uint)seed;
            s0 = SplitMix(ref z);
            s1 = SplitMix(ref z);
            s2 = SplitMix(ref z);
            s3 = SplitMix(ref z);
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        public static int seed
        {
            get { return lastSeed; }
            set { InitState(value); }
        }

        private static uint SplitMix(ref uint z)
        {
            z += 0x9E3779B9u;
            uint v = z;
            v = (v ^ (v >> 16)) * 0x85EBCA6Bu;
            v = (v ^ (v >> 13)) * 0xC2B2AE35u;
            return v ^ (v >> 16);
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // 0..1, both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // min..max-1; when max is below min, max+1..min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
