// Stand-in for the engine's math, colour and random types: only the members the scripts call.
using System;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;

        public Vector2(float a_X, float a_Y) { x = a_X; y = a_Y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public static Vector2 down { get { return new Vector2(0, -1); } }
        public static Vector2 left { get { return new Vector2(-1, 0); } }
        public static Vector2 right { get { return new Vector2(1, 0); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public Vector2 normalized { get { float l_m = magnitude; return l_m > 1e-5f ? this / l_m : zero; } }

        public static float Dot(Vector2 a_A, Vector2 a_B) { return a_A.x * a_B.x + a_A.y * a_B.y; }

        public static Vector2 operator +(Vector2 a_A, Vector2 a_B) { return new Vector2(a_A.x + a_B.x, a_A.y + a_B.y); }
        public static Vector2 operator -(Vector2 a_A, Vector2 a_B) { return new Vector2(a_A.x - a_B.x, a_A.y - a_B.y); }
        public static Vector2 operator *(Vector2 a_A, float a_D) { return new Vector2(a_A.x * a_D, a_A.y * a_D); }
        public static Vector2 operator *(float a_D, Vector2 a_A) { return a_A * a_D; }
        public static Vector2 operator /(Vector2 a_A, float a_D) { return new Vector2(a_A.x / a_D, a_A.y / a_D); }
        public static implicit operator Vector3(Vector2 a_V) { return new Vector3(a_V.x, a_V.y, 0); }
        public static implicit operator Vector2(Vector3 a_V) { return new Vector2(a_V.x, a_V.y); }

        public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float a_X, float a_Y, float a_Z) { x = a_X; y = a_Y; z = a_Z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float l_m = magnitude; return l_m > 1e-5f ? this / l_m : zero; } }

        public static float Distance(Vector3 a_A, Vector3 a_B) { return (a_A - a_B).magnitude; }

        public static Vector3 operator +(Vector3 a_A, Vector3 a_B) { return new Vector3(a_A.x + a_B.x, a_A.y + a_B.y, a_A.z + a_B.z); }
        public static Vector3 operator -(Vector3 a_A, Vector3 a_B) { return new Vector3(a_A.x - a_B.x, a_A.y - a_B.y, a_A.z - a_B.z); }
        public static Vector3 operator *(Vector3 a_A, float a_D) { return new Vector3(a_A.x * a_D, a_A.y * a_D, a_A.z * a_D); }
        public static Vector3 operator *(float a_D, Vector3 a_A) { return a_A * a_D; }
        public static Vector3 operator /(Vector3 a_A, float a_D) { return new Vector3(a_A.x / a_D, a_A.y / a_D, a_A.z / a_D); }

        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    /// <summary>
    /// Rotations here are turns about z only, kept by Transform in degrees; Instantiate takes no
    /// other rotation than the identity.
    /// </summary>
    public struct Quaternion {
        /// <summary>
        /// This quaternion holds no components, so identity carries no values; Unity's identity is
        /// (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float a_R, float a_G, float a_B, float a_A) { r = a_R; g = a_G; b = a_B; a = a_A; }

        public static Color clear { get { return new Color(0, 0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
    }

    public static class Mathf {
        public static float Abs(float a_F) { return Math.Abs(a_F); }
        public static float Sign(float a_F) { return a_F >= 0 ? 1 : -1; }
        public static float Pow(float a_F, float a_P) { return (float)Math.Pow(a_F, a_P); }
        public static float Min(float a_A, float a_B) { return Math.Min(a_A, a_B); }
        public static float Clamp(float a_F, float a_Min, float a_Max) { return Math.Max(a_Min, Math.Min(a_Max, a_F)); }
        /// <summary>Halves round to even, as the engine's does.</summary>
        public static float Round(float a_F) { return (float)Math.Round(a_F); }
        public static float MoveTowards(float a_Current, float a_Target, float a_MaxDelta) {
            return Math.Abs(a_Target - a_Current) <= a_MaxDelta ? a_Target : a_Current + Sign(a_Target - a_Current) * a_MaxDelta;
        }
    }

    /// <summary>
    /// Seeded anew by Engine.Reset, so that a run of the same scene and input repeats itself.
    /// </summary>
    public static class Random {
        /// <summary>
        /// The generator starts from seed 0 even before Engine.Reset runs, unlike Unity, whose
        /// generator starts from a seed that differs from run to run.
        /// </summary>
        internal static System.Random s_random = new System.Random(0);

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int a_Min, int a_Max) { return s_random.Next(a_Min, a_Max); }

        public static Vector2 insideUnitCircle {
            get {
                double l_angle = s_random.NextDouble() * 2 * Math.PI, l_radius = Math.Sqrt(s_random.NextDouble());
                return new Vector2((float)(Math.Cos(l_angle) * l_radius), (float)(Math.Sin(l_angle) * l_radius));
            }
        }
    }
}
