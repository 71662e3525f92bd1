// Stand-in for the game's engine (UnityEngine), which can't be had here: only the members that
// the mod and its example call, with true arithmetic.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Prints up to three decimals without trailing zeros, unlike Unity's ToString, which uses
        /// a fixed number of decimals.
        /// </summary>
        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(float px, float py) => px >= x && px < x + width && py >= y && py < y + height;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Clamp01(float value) => Math.Max(0f, Math.Min(1f, value));

        public static float Lerp(float a, float b, float t) => LerpUnclamped(a, b, Clamp01(t));

        public static float LerpUnclamped(float a, float b, float t) => a + ((b - a) * t);

        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp01((value - a) / (b - a));
    }
}
