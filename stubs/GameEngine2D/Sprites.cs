// Stand-in for the GameEngine2D drawables: SpriteUV, SpriteTile, SpriteList, Label and Particles. Nothing is drawn;
// each keeps what it would draw (texture and UV rectangle or tile, quad, colour, text) so that its content bounds,
// and the device stand-in's `screen` listing, follow it.
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public abstract class SpriteBase : Node
	{
		/// <summary>The drawn quad in local coordinates: T its bottom-left corner, S its size.</summary>
		public TRS Quad = TRS.Quad0_1;
		public Vector4 Color = Colors.White;
		public BlendMode BlendMode;

		public TextureInfo TextureInfo { get; set; }

		/// <summary>The part of the texture shown, in UV units.</summary>
		public abstract TRS CurrentUV { get; }

		protected SpriteBase (TextureInfo texture_info)
		{
			TextureInfo = texture_info;
		}

		public void CenterSprite ()
		{
			CenterSprite (TRS.Local.Center);
		}

		/// <summary>Puts the quad's point at normalized_pos (0..1 of its size) on the node's origin.</summary>
		public void CenterSprite (Vector2 normalized_pos)
		{
			Quad.T = -(Quad.S * normalized_pos);
		}

		public override Bounds2 GetlContentLocalBounds ()
		{
			return new Bounds2 (Quad.T, Quad.T + Quad.S);
		}
	}

	public class SpriteUV : SpriteBase
	{
		public TRS UV = TRS.Quad0_1;

		public SpriteUV (TextureInfo texture_info) : base (texture_info)
		{
		}

		public override TRS CurrentUV { get { return UV; } }
	}

	public class SpriteTile : SpriteBase
	{
		public Vector2i TileIndex2D { get; set; }

		public SpriteTile (TextureInfo texture_info) : base (texture_info)
		{
		}

		/// <summary>The tile as one number, row by row from the top-left tile.</summary>
		public int TileIndex1D {
			get { return TileIndex2D.Y * TextureInfo.NumTiles.X + TileIndex2D.X; }
			set { TileIndex2D = new Vector2i (value % TextureInfo.NumTiles.X, value / TextureInfo.NumTiles.X); }
		}

		public override TRS CurrentUV { get { return TextureInfo.TileUV (TileIndex2D); } }
	}

	/// <summary>A batch of sprites sharing one texture; its children are the sprites.</summary>
	public class SpriteList : Node
	{
		public Vector4 Color = Colors.White;
		public BlendMode BlendMode;
		public TextureInfo TextureInfo;

		public SpriteList (TextureInfo texture_info)
		{
			TextureInfo = texture_info;
		}
	}

	public class Label : Node
	{
		/// <summary>Character height of the engine's built-in font, used while no FontMap is set.</summary>
		const float DefaultCharPixelHeight = 16f;
		/// <summary>The stand-in gives every character a width of 0.6 of its height.</summary>
		const float CharWidthRatio = 0.6f;

		public string Text = "";
		public FontMap FontMap;
		public Vector4 Color = Colors.White;
		public float HeightScale = 1f;
		public BlendMode BlendMode;

		public float CharWorldHeight {
			get { return (FontMap == null ? DefaultCharPixelHeight : FontMap.CharPixelHeight) * HeightScale; }
		}

		/// <summary>The text block from (0,0): lines stack downward from the first, which sits on y 0.</summary>
		public override Bounds2 GetlContentLocalBounds ()
		{
			string[] lines = (Text ?? "").Split ('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = System.Math.Max (longest, line.Length);
			float h = CharWorldHeight;
			return new Bounds2 (new Vector2 (0, -(lines.Length - 1) * h), new Vector2 (longest * h * CharWidthRatio, h));
		}
	}

	/// <summary>The particle emitter and simulator: its settings are held, no particle is drawn.</summary>
	public class ParticleSystem : IDisposable
	{
		public class EmitterParams
		{
			public Matrix3 Transform = Matrix3.Identity;
			public Matrix3 TransformForVelocityEstimate = Matrix3.Identity;
			public Vector2 Position;
			public Vector2 PositionVar;
			public float LifeSpan = 1;
			public float LifeSpanRelVar;
			public float WaitTime = 0.1f;
			public Vector4 ColorStart = Colors.White;
			public Vector4 ColorStartVar;
			public Vector4 ColorEnd = Colors.White;
			public float ScaleStart = 1;
			public float ScaleStartRelVar;
			public float ScaleEnd = 1;
			public float ScaleEndRelVar;
		}

		public class SimulationParams
		{
			public float Fade;
			public float Wind;
			public Vector2 WindDirection;
			public float BrownianScale;
		}

		public EmitterParams Emit = new EmitterParams ();
		public SimulationParams Simulation = new SimulationParams ();
		public TextureInfo TextureInfo;
		public BlendMode BlendMode;
		public Matrix3 RenderTransform = Matrix3.Identity;

		public ParticleSystem (int max_particles)
		{
		}

		public void Dispose ()
		{
		}
	}

	public class Particles : Node
	{
		public ParticleSystem ParticleSystem;

		public Particles (int max_particles)
		{
			ParticleSystem = new ParticleSystem (max_particles);
		}
	}
}
