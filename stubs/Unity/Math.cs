// Stand-in for UnityEngine's value types and math: Vector2, Vector3, Color, Mathf, RectOffset, and
// Random as Unity's Xorshift128 generator (written here from the rule in design.md).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        // Exact (Unity's is approximate), so that it agrees with Equals and GetHashCode.
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object other) => other is Vector2 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public static class Random
    {
        /// <summary>
        /// The four words are public fields here, while Unity's Random.State keeps its state
        /// private. Code that reads x to w works only against this stub.
        /// </summary>
        public struct State { public uint x, y, z, w; }

        static State _s;

        static Random() => InitState(Environment.TickCount);

        public static State state { get => _s; set => _s = value; }

        public static void InitState(int seed)
        {
            _s.x = (uint)seed;
            _s.y = unchecked(_s.x * 1812433253u + 1u);
            _s.z = unchecked(_s.y * 1812433253u + 1u);
            _s.w = unchecked(_s.z * 1812433253u + 1u);
        }

        static uint Next()
        {
            uint t = _s.x ^ (_s.x << 11);
            _s.x = _s.y;
            _s.y = _s.z;
            _s.z = _s.w;
            return _s.w = _s.w ^ (_s.w >> 19) ^ t ^ (t >> 8);
        }

        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive == minInclusive
            ? minInclusive
            : unchecked(minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive)));
    }
}
