// Stand-in for the PlayStation Mobile SDK's Sce.PlayStation.Core maths types (Vector2, Vector4, FMath):
// plain float arithmetic with the members the game uses.
using System;

namespace Sce.PlayStation.Core
{
	public static class FMath
	{
		public const float PI = (float)Math.PI;

		public static float Radians (float d)
		{
			return d * PI / 180f;
		}
	}

	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2 (float f)
		{
			X = f;
			Y = f;
		}

		public Vector2 (float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2 (a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator + (Vector2 a, float b) { return new Vector2 (a.X + b, a.Y + b); }
		public static Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2 (a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator - (Vector2 a) { return new Vector2 (-a.X, -a.Y); }
		public static Vector2 operator * (Vector2 a, Vector2 b) { return new Vector2 (a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator * (Vector2 a, float b) { return new Vector2 (a.X * b, a.Y * b); }
		public static Vector2 operator / (Vector2 a, Vector2 b) { return new Vector2 (a.X / b.X, a.Y / b.Y); }
		public static Vector2 operator / (Vector2 a, float b) { return new Vector2 (a.X / b, a.Y / b); }
		public static bool operator == (Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator != (Vector2 a, Vector2 b) { return !(a == b); }

		public override bool Equals (object o) { return o is Vector2 && this == (Vector2)o; }
		public override int GetHashCode () { return X.GetHashCode () ^ (Y.GetHashCode () * 31); }
	}

	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4 (float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		// The colour name of the alpha component.
		public float A { get { return W; } set { W = value; } }

		public static Vector4 operator + (Vector4 a, Vector4 b) { return new Vector4 (a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
		public static Vector4 operator - (Vector4 a, Vector4 b) { return new Vector4 (a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W); }
		public static Vector4 operator * (Vector4 a, float b) { return new Vector4 (a.X * b, a.Y * b, a.Z * b, a.W * b); }
		public static Vector4 operator / (Vector4 a, float b) { return new Vector4 (a.X / b, a.Y / b, a.Z / b, a.W / b); }
	}
}
