// Stand-in for Sce.PlayStation.HighLevel.GameEngine2D.Base: the engine's maths and resource types (Vector2i, Matrix3,
// Bounds2, TRS, colours, blend modes, TextureInfo with its tile grid, FontMap), with real arithmetic, and Input2, the
// per-frame touch state that the device stand-in fills.
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public struct Vector2i
	{
		public int X;
		public int Y;

		public Vector2i (int x, int y)
		{
			X = x;
			Y = y;
		}

		public override string ToString () { return "(" + X + "," + Y + ")"; }
	}

	/// <summary>An affine 2D transform: p' = (X.X*p.X + Y.X*p.Y + Z.X, X.Y*p.X + Y.Y*p.Y + Z.Y).</summary>
	public struct Matrix3
	{
		public Vector2 X;
		public Vector2 Y;
		public Vector2 Z;

		public static readonly Matrix3 Identity = new Matrix3 { X = new Vector2 (1, 0), Y = new Vector2 (0, 1), Z = new Vector2 (0) };

		public static Matrix3 Translation (Vector2 t)
		{
			Matrix3 m = Identity;
			m.Z = t;
			return m;
		}

		/// <summary>Rotation given as the unit vector (cos a, sin a).</summary>
		public static Matrix3 Rotation (Vector2 r)
		{
			return new Matrix3 { X = r, Y = new Vector2 (-r.Y, r.X), Z = new Vector2 (0) };
		}

		public static Matrix3 Scale (Vector2 s)
		{
			return new Matrix3 { X = new Vector2 (s.X, 0), Y = new Vector2 (0, s.Y), Z = new Vector2 (0) };
		}

		public static Matrix3 operator * (Matrix3 a, Matrix3 b)
		{
			return new Matrix3 { X = a.TransformVector (b.X), Y = a.TransformVector (b.Y), Z = a.TransformPoint (b.Z) };
		}

		public Vector2 TransformPoint (Vector2 p)
		{
			return X * p.X + Y * p.Y + Z;
		}

		public Vector2 TransformVector (Vector2 v)
		{
			return X * v.X + Y * v.Y;
		}

		public Matrix3 Inverse ()
		{
			float det = X.X * Y.Y - Y.X * X.Y;
			if (det == 0)
				return Identity;
			Matrix3 m = new Matrix3 {
				X = new Vector2 (Y.Y / det, -X.Y / det),
				Y = new Vector2 (-Y.X / det, X.X / det),
			};
			m.Z = -m.TransformVector (Z);
			return m;
		}
	}

	public struct Bounds2
	{
		public Vector2 Min;
		public Vector2 Max;

		public Bounds2 (Vector2 min, Vector2 max)
		{
			Min = min;
			Max = max;
		}

		public Bounds2 (Vector2 point)
		{
			Min = point;
			Max = point;
		}

		public Vector2 Point00 { get { return Min; } }
		public Vector2 Point11 { get { return Max; } }
		public Vector2 Point01 { get { return new Vector2 (Min.X, Max.Y); } }
		public Vector2 Point10 { get { return new Vector2 (Max.X, Min.Y); } }
		public Vector2 Size { get { return Max - Min; } }

		public bool IsInside (Vector2 p)
		{
			return p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y;
		}
	}

	/// <summary>Translation, rotation (unit vector) and scale: a quad or a UV rectangle.</summary>
	public struct TRS
	{
		public Vector2 T;
		public Vector2 R;
		public Vector2 S;

		public static readonly TRS Quad0_1 = new TRS { T = new Vector2 (0), R = new Vector2 (1, 0), S = new Vector2 (1) };

		/// <summary>Named points of a unit quad, used to centre sprites on them.</summary>
		public struct Local
		{
			public static readonly Vector2 TopLeft = new Vector2 (0, 1);
			public static readonly Vector2 TopCenter = new Vector2 (0.5f, 1);
			public static readonly Vector2 MiddleLeft = new Vector2 (0, 0.5f);
			public static readonly Vector2 Center = new Vector2 (0.5f, 0.5f);
			public static readonly Vector2 MiddleRight = new Vector2 (1, 0.5f);
			public static readonly Vector2 BottomLeft = new Vector2 (0, 0);
			public static readonly Vector2 BottomCenter = new Vector2 (0.5f, 0);
		}
	}

	public static class Colors
	{
		public static readonly Vector4 Black = new Vector4 (0, 0, 0, 1);
		public static readonly Vector4 White = new Vector4 (1, 1, 1, 1);
		public static readonly Vector4 Red = new Vector4 (1, 0, 0, 1);
		public static readonly Vector4 Green = new Vector4 (0, 1, 0, 1);
		public static readonly Vector4 Yellow = new Vector4 (1, 1, 0, 1);
		public static readonly Vector4 Purple = new Vector4 (0.5f, 0, 0.5f, 1);
		public static readonly Vector4 Orange = new Vector4 (1, 0.5f, 0, 1);
		public static readonly Vector4 Grey50 = new Vector4 (0.5f, 0.5f, 0.5f, 1);
	}

	public static class Math
	{
		public static float Deg2Rad (float d)
		{
			return d * FMath.PI / 180f;
		}

		public static Vector4 SetAlpha (Vector4 c, float a)
		{
			c.W = a;
			return c;
		}
	}

	public struct BlendMode
	{
		public bool Enabled;
		public BlendFunc BlendFunc;

		public BlendMode (bool enabled, BlendFunc blend_func)
		{
			Enabled = enabled;
			BlendFunc = blend_func;
		}
	}

	/// <summary>A font rasterised into a character map: here only its character height.</summary>
	public class FontMap : IDisposable
	{
		public float CharPixelHeight;

		public FontMap (Font font, int fontmap_width = 512)
		{
			CharPixelHeight = font.Size;
		}

		public void Dispose ()
		{
		}
	}

	/// <summary>A texture with the tile grid that SpriteTile indexes and the area of the texture the grid spans.</summary>
	public class TextureInfo : IDisposable
	{
		public Texture2D Texture;
		public Vector2i NumTiles { get; private set; }
		/// <summary>The area the tiles span, in UV units (0..1) of the texture.</summary>
		public TRS SourceArea { get; private set; }

		public TextureInfo (Texture2D texture) : this (texture, new Vector2i (1, 1))
		{
		}

		public TextureInfo (Texture2D texture, Vector2i num_tiles) : this (texture, num_tiles, TRS.Quad0_1)
		{
		}

		public TextureInfo (Texture2D texture, Vector2i num_tiles, TRS source_area)
		{
			Texture = texture;
			NumTiles = num_tiles;
			SourceArea = source_area;
		}

		public TextureInfo (string filename) : this (new Texture2D (filename, false))
		{
		}

		public Vector2 TextureSizef { get { return new Vector2 (Texture.Width, Texture.Height); } }

		public Vector2 TileSizeInPixelsf {
			get { return TextureSizef * SourceArea.S / new Vector2 (NumTiles.X, NumTiles.Y); }
		}

		/// <summary>UV rectangle of tile (x, y); tile row 0 is the top row of the texture.</summary>
		public TRS TileUV (Vector2i tile)
		{
			Vector2 size = SourceArea.S / new Vector2 (NumTiles.X, NumTiles.Y);
			return new TRS {
				T = SourceArea.T + new Vector2 (tile.X * size.X, SourceArea.S.Y - (tile.Y + 1) * size.Y),
				R = new Vector2 (1, 0),
				S = size,
			};
		}

		public void Dispose ()
		{
			if (Texture != null)
				Texture.Dispose ();
		}
	}

	public class GraphicsContextAlpha
	{
		public GraphicsContext Context;

		public GraphicsContextAlpha (GraphicsContext context)
		{
			Context = context;
		}
	}

	/// <summary>The first touch of the current frame, in normalized screen coordinates (-1..1, y up).</summary>
	public static class Input2
	{
		public class TouchData
		{
			public bool Down;
			public bool Press;
			public bool Release;
			public Vector2 Pos;
			public Vector2 PreviousPos;
		}

		public static TouchData Touch00 { get; private set; }

		static Input2 ()
		{
			Touch00 = new TouchData ();
		}

		/// <summary>Stand-in only: the device sets the finger's state once a frame.</summary>
		public static void SetTouch00 (bool down, Vector2 pos)
		{
			TouchData previous = Touch00;
			Touch00 = new TouchData {
				Down = down,
				Press = down && !previous.Down,
				Release = !down && previous.Down,
				Pos = pos,
				PreviousPos = previous.Pos,
			};
		}
	}
}
