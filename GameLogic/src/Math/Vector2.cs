using System;
using Newtonsoft.Json;

namespace GameLogic.Math
{
	/// <summary>
	/// 2D float vector of the simulation. Only x and y are serialized as JSON; everything else is
	/// derived from them.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public struct Vector2
	{
		[JsonProperty]
		public float x;

		[JsonProperty]
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static readonly Vector2 zero = new Vector2(0f, 0f);
		public static readonly Vector2 one = new Vector2(1f, 1f);
		public static readonly Vector2 up = new Vector2(0f, 1f);
		public static readonly Vector2 down = new Vector2(0f, -1f);
		public static readonly Vector2 left = new Vector2(-1f, 0f);
		public static readonly Vector2 right = new Vector2(1f, 0f);
		/// <summary>
		/// The float extremes, used as the start values of a running min or max.
		/// </summary>
		public static readonly Vector2 min = new Vector2(float.MinValue, float.MinValue);
		public static readonly Vector2 max = new Vector2(float.MaxValue, float.MaxValue);

		public float this[int index]
		{
			get { return index == 0 ? x : y; }
			set { if (index == 0) x = value; else y = value; }
		}

		public float squareMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)System.Math.Sqrt(x * x + y * y); } }

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public Vector2 normalized
		{
			get
			{
				Vector2 v = this;
				v.Normalize();
				return v;
			}
		}

		public void Normalize()
		{
			float m = magnitude;
			if (m > 0f)
			{
				x /= m;
				y /= m;
			}
		}

		/// <summary>
		/// Counter-clockwise rotation by radians.
		/// </summary>
		public Vector2 Rotate(float radians)
		{
			float c = (float)System.Math.Cos(radians);
			float s = (float)System.Math.Sin(radians);
			return new Vector2(x * c - y * s, x * s + y * c);
		}

		/// <summary>
		/// Clamps x into xRange.x..xRange.y and y into yRange.x..yRange.y, in place.
		/// </summary>
		public void Clamp(Vector2 xRange, Vector2 yRange)
		{
			x = Mathf.Clamp(xRange.x, x, xRange.y);
			y = Mathf.Clamp(yRange.x, y, yRange.y);
		}

		/// <summary>
		/// Strict: a point exactly on the circle is outside.
		/// </summary>
		public bool InsideCircle(Vector2 center, float radius)
		{
			return (this - center).squareMagnitude < radius * radius;
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public static Vector2 Hadamard(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// t is not clamped, so values outside 0..1 extrapolate.
		/// </summary>
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			return a + (b - a) * t;
		}

		public static Vector2 Min(Vector2 a, Vector2 b)
		{
			return new Vector2(System.Math.Min(a.x, b.x), System.Math.Min(a.y, b.y));
		}

		public static Vector2 Max(Vector2 a, Vector2 b)
		{
			return new Vector2(System.Math.Max(a.x, b.x), System.Math.Max(a.y, b.y));
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
		public static Vector2 operator *(float f, Vector2 a) { return new Vector2(a.x * f, a.y * f); }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.x / f, a.y / f); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
