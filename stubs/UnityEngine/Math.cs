// Stand-in for the Unity engine: vectors, rotations, colours and the float helpers that the
// scripts use. Written from the callers in src/, not from Unity.
using System;

namespace UnityEngine {
    /// <summary>
    /// A 2D vector.
    /// </summary>
    public struct Vector2 {
        /// <summary>Components.</summary>
        public float x, y;

        /// <summary>Creates a vector.</summary>
        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        /// <summary>(1, 1).</summary>
        public static Vector2 one { get { return new Vector2(1, 1); } }
        /// <summary>(0, 1).</summary>
        public static Vector2 up { get { return new Vector2(0, 1); } }
        /// <summary>(1, 0).</summary>
        public static Vector2 right { get { return new Vector2(1, 0); } }

        /// <summary>Scales the vector.</summary>
        public static Vector2 operator *(Vector2 v, float d) { return new Vector2(v.x * d, v.y * d); }
        /// <summary>Adds two vectors.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        /// <summary>The vector with z = 0.</summary>
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    }

    /// <summary>
    /// A 3D vector. == holds when the two differ by less than 1e-5.
    /// </summary>
    public struct Vector3 {
        /// <summary>Components.</summary>
        public float x, y, z;

        /// <summary>Creates a vector.</summary>
        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>(0, 0, 0).</summary>
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        /// <summary>(0, 0, 1).</summary>
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        /// <summary>The larger of each component.</summary>
        public static Vector3 Max(Vector3 a, Vector3 b) {
            return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
        internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        internal static Vector3 Cross(Vector3 a, Vector3 b) {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        internal Vector3 normalized {
            get {
                float length = (float)Math.Sqrt(Dot(this, this));
                return length > 1e-5f ? this * (1 / length) : zero;
            }
        }

        /// <summary>Adds two vectors.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        /// <summary>Subtracts two vectors.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        /// <summary>Negates a vector.</summary>
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.x, -v.y, -v.z); }
        /// <summary>Scales the vector.</summary>
        public static Vector3 operator *(Vector3 v, float d) { return new Vector3(v.x * d, v.y * d, v.z * d); }
        /// <summary>True when the vectors differ by less than 1e-5.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) { Vector3 d = a - b; return Dot(d, d) < 1e-10f; }
        /// <summary>The opposite of ==.</summary>
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        /// <summary>Same as ==.</summary>
        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        /// <summary>A hash of the components.</summary>
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
    }

    /// <summary>
    /// A rotation.
    /// </summary>
    public struct Quaternion {
        private float x, y, z, w;

        private Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>No rotation.</summary>
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        internal static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        /// <summary>
        /// The rotation whose forward is along forward and whose up is as near to up as it can be.
        /// </summary>
        internal static Quaternion LookRotation(Vector3 forward, Vector3 up) {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(up, f).normalized;
            if (f == Vector3.zero || r == Vector3.zero) {
                return identity;
            }
            Vector3 u = Vector3.Cross(f, r);
            // Columns r, u, f make the rotation matrix; it is turned into a quaternion on its
            // largest diagonal term for accuracy.
            float trace = r.x + u.y + f.z;
            if (trace > 0) {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z) {
                float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z) {
                float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
        }

        /// <summary>Rotates by b, then by a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>Rotates a vector.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v) {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    /// <summary>
    /// A colour with float channels. == holds when the two differ by less than 1e-5.
    /// </summary>
    public struct Color {
        /// <summary>Channels.</summary>
        public float r, g, b, a;

        internal Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>Opaque black.</summary>
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        /// <summary>Opaque white.</summary>
        public static Color white { get { return new Color(1, 1, 1, 1); } }

        /// <summary>Scales every channel.</summary>
        public static Color operator *(Color c, float d) { return new Color(c.r * d, c.g * d, c.b * d, c.a * d); }
        /// <summary>Adds the channels.</summary>
        public static Color operator +(Color c, Color o) { return new Color(c.r + o.r, c.g + o.g, c.b + o.b, c.a + o.a); }

        /// <summary>True when the colours differ by less than 1e-5.</summary>
        public static bool operator ==(Color c, Color o) {
            float dr = c.r - o.r, dg = c.g - o.g, db = c.b - o.b, da = c.a - o.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }

        /// <summary>The opposite of ==.</summary>
        public static bool operator !=(Color c, Color o) { return !(c == o); }
        /// <summary>Same as ==.</summary>
        public override bool Equals(object other) { return other is Color c && this == c; }
        /// <summary>A hash of the channels.</summary>
        public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
    }

    /// <summary>
    /// A colour with byte channels.
    /// </summary>
    public struct Color32 {
        /// <summary>Channels.</summary>
        public byte r, g, b, a;

        /// <summary>Creates a colour.</summary>
        public Color32(byte r, byte g, byte b, byte a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>The same colour with channels from 0 to 1.</summary>
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    /// <summary>
    /// Float helpers.
    /// </summary>
    public static class Mathf {
        /// <summary>Wraps t into [0, length).</summary>
        public static float Repeat(float t, float length) {
            return Math.Clamp(t - (float)Math.Floor(t / length) * length, 0, length);
        }

        /// <summary>The larger value.</summary>
        public static float Max(float a, float b) { return a > b ? a : b; }
        /// <summary>The smaller value.</summary>
        public static float Min(float a, float b) { return a < b ? a : b; }
        /// <summary>f to the power p.</summary>
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        /// <summary>1 for zero or more, else -1.</summary>
        public static float Sign(float f) { return f >= 0 ? 1 : -1; }
        /// <summary>value clamped to [0, 1].</summary>
        public static float Clamp01(float value) { return Math.Clamp(value, 0, 1); }
    }
}
