// Stand-in for Unity's math types: Vector2, Vector3, Quaternion, Color, Bounds, Mathf, Random (UnityEngine); not the engine.
using System;
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero => new Vector2(0, 0);

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		internal N.Vector3 n => new N.Vector3(x, y, z);
		internal static Vector3 of(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	/// <summary>A rotation; (0,0,0,0) counts as none when assigned, as in Unity.</summary>
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		internal static Quaternion of(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

		internal N.Quaternion normalized {
			get {
				N.Quaternion q = new N.Quaternion(x, y, z, w);
				return q.LengthSquared() < 1e-12f ? N.Quaternion.Identity : N.Quaternion.Normalize(q);
			}
		}

		const float DEG = (float)(Math.PI / 180);

		/// <summary>Unity's order: z, then x, then y (same as yaw-pitch-roll).</summary>
		internal static N.Quaternion fromEuler(Vector3 e) => N.Quaternion.CreateFromYawPitchRoll(e.y * DEG, e.x * DEG, e.z * DEG);

		internal static Vector3 toEuler(N.Quaternion q)
		{
			q = N.Quaternion.Normalize(q);
			float r02 = 2 * (q.X * q.Z + q.Y * q.W), r22 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
			float r12 = 2 * (q.Y * q.Z - q.X * q.W), r10 = 2 * (q.X * q.Y + q.Z * q.W), r11 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
			float r00 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z), r20 = 2 * (q.X * q.Z - q.Y * q.W);
			float ex = (float)Math.Asin(Math.Clamp(-r12, -1f, 1f)), ey, ez;
			if (Math.Abs(r12) < 0.99999f) {
				ey = (float)Math.Atan2(r02, r22);
				ez = (float)Math.Atan2(r10, r11);
			} else {
				ey = (float)Math.Atan2(-r20, r00);
				ez = 0;
			}
			return new Vector3(deg360(ex), deg360(ey), deg360(ez));
		}

		static float deg360(float radians)
		{
			float d = radians / DEG % 360;
			if (d < 0) d += 360;
			return d >= 360 || d == 0 ? 0 : d;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b) : this(r, g, b, 1) { }

		public static Color white => new Color(1, 1, 1, 1);
		public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	/// <summary>An axis-aligned box; only its size is kept.</summary>
	public struct Bounds
	{
		public Vector3 size { get; set; }
	}

	public static class Mathf
	{
		public static int Abs(int v) => Math.Abs(v);
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static int Max(int a, int b) => Math.Max(a, b);
		/// <summary>
		/// Math.Max gives NaN when either argument is NaN, unlike Unity's Mathf.Max, which is a
		/// &gt; b ? a : b and returns b when a is NaN; Min at 924 behaves the same way.
		/// </summary>
		public static float Max(float a, float b) => Math.Max(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
	}

	/// <summary>UnityEngine.Random: int Range excludes max, float Range includes it.</summary>
	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

		public static float Range(float min, float max) => min + (max - min) * value;

		internal static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
	}
}
