/*
 * Draws the game's visual effects on the scene's render layer: crystal explosions, steam puffs,
 * lightning, floating score labels, power-up rings, the melt animation and hint twinkles. The
 * constructor builds the reusable sprites, sequences and sprite lists once and attaches them to
 * render layers, parking single-instance sprites at POS_OFFSCREEN. Steam, lightning, melt and the
 * power-up rings each use one shared sprite that a new call moves and restarts, cutting off any
 * run still playing. Explosion tiles and score labels are made per call, and CallFunc steps at the
 * end of their sequences hand them back or remove them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using Sce.PlayStation.HighLevel.JsonHelper;

namespace VelbeNix
{
	public class EffectsPlayer : CILayer
	{
		/// <summary>
		/// Width and height of one explosion tile (320 by 320), also used for the steam sprite.
		/// </summary>
		public static readonly Vector2 SIZE_EXPLOSION = new Vector2 (320.0f);
		/// <summary>
		/// Parking position far outside the view, where shared sprites wait while hidden.
		/// </summary>
		public static readonly Vector2 POS_OFFSCREEN = new Vector2 (-1000000.0f);

		/// <summary>
		/// Seconds for the 17 explosion frames (0 to 16), shared by all three layers of one
		/// explosion so they finish together.
		/// </summary>
		private static readonly float explosionDuration = 0.4f;
		private static readonly Vector4 CRY_COL_BLUE = new Vector4(0.0f, 0.8f, 1.0f, 1.0f);
		
		private Vector4 clusterColor;


		// vars
		public CountdownText[] countdown;

		// sprites
		private List<Label> labels_FloatingScore;
		private SpriteTile sprite_PowerBarBottom, sprite_PowerBarTop, sprite_Lightning, sprite_Steam, sprite_Crystal;

		// texts
		private FontMap fontMap_FloatingScore, fontMap_FloatingMulti;

		private SpriteList explosionBlendList, explosionRed, explosionBlue, explosionGreen, explosionYellow, explosionPurple;
		private SpriteTileFactory explosionFactory;

		// animations
		private Sequence steamSequence = new Sequence();
		private Sequence lightningSequence = new Sequence();
		private UVAnimation meltAnim;

		// fixed nodes
		private SpriteUV meltSprite;
		private TwinkleNode[] twinkles = new TwinkleNode[4];


		public EffectsPlayer (GameScene game) : base (game)
		{
			// explosion
			TextureInfo explosionTextureInfo = TextureCache.cachedInfos["game_atlas_explosion.png"];

			// Additive blending with source alpha, so the overlapping mid and top explosion layers
			// brighten what lies under them.
			BlendMode bm = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
			explosionFactory = new SpriteTileFactory("game_atlas_explosion.png", SIZE_EXPLOSION.X, SIZE_EXPLOSION.Y);

			explosionBlendList = new SpriteList(explosionTextureInfo) {BlendMode = bm};
			// Each colour list shares the explosion texture and tints every child, so a base tile
			// takes its crystal colour from the list it joins.
			explosionRed = new SpriteList(explosionTextureInfo) {Color = GetCrystalColour(CrystalType.Red)};
			explosionGreen = new SpriteList(explosionTextureInfo) {Color = GetCrystalColour(CrystalType.Green)};
			explosionBlue = new SpriteList(explosionTextureInfo) {Color = GetCrystalColour(CrystalType.Blue)};
			explosionYellow = new SpriteList(explosionTextureInfo) {Color = GetCrystalColour(CrystalType.Yellow)};
			explosionPurple = new SpriteList(explosionTextureInfo) {Color = GetCrystalColour(CrystalType.Purple)};

			// steam
			sprite_Steam = TextureCache.SpriteFromFile("game_atlas_explosion.png");
			sprite_Steam.Visible = false;
			sprite_Steam.Position = POS_OFFSCREEN;
			sprite_Steam.Quad.S = SIZE_EXPLOSION;
			sprite_Steam.CenterSprite();

			// Steam uses frames 18 to 23 of the explosion atlas, played once over 0.4 seconds.
			TileAnimation anim_Steam = new TileAnimation(18, 23, 0.4f, false);

			// The steam starts 0.15 seconds after the call and hides itself at the end, making one
			// run about 0.55 seconds.
			steamSequence.Add(new DelayTime(0.15f));
			steamSequence.Add(anim_Steam);
			steamSequence.Add(new CallFunc(delegate
			{
				sprite_Steam.Position = POS_OFFSCREEN;
				sprite_Steam.Visible = false;
			}));

			explosionBlendList.AddChild(sprite_Steam);

			// floating score
			fontMap_FloatingScore = TextureCache.GetFontMap("font-Crystal.ttf");
			fontMap_FloatingMulti = TextureCache.GetFontMap("font-Crystal.ttf");
			
			labels_FloatingScore = new List<Label>();
			
			sprite_PowerBarBottom = TextureCache.SpriteFromFile("game_atlas_objects.png");
			TextureCache.SetTile(sprite_PowerBarBottom, 136);
			sprite_PowerBarBottom.Quad.S = new Vector2(113.0f);
			// Twice the design resolution puts the power-up rings off screen until
			// ShowPowerUpScale moves them to a score position.
			sprite_PowerBarBottom.Position = CIConfig.DESIGN_RESOLUTION * 2.0f;
			sprite_PowerBarBottom.CenterSprite();
            sprite_PowerBarTop = TextureCache.SpriteFromFile("game_atlas_objects.png");
			TextureCache.SetTile(sprite_PowerBarTop, 133);
			sprite_PowerBarTop.Quad.S = new Vector2(113.0f);
			sprite_PowerBarTop.Position = CIConfig.DESIGN_RESOLUTION * 2.0f;
			sprite_PowerBarTop.CenterSprite();

            // lightning
            sprite_Lightning = TextureCache.SpriteFromFile("game_atlas_lightning.png");
			sprite_Lightning.Visible = false;
			sprite_Lightning.Position = POS_OFFSCREEN;

			// Scales the lightning to the grid height relative to 800, e.g. a grid 640 high gives
			// 0.8 and shrinks both sides of the quad by that.
			float scale = Game.GridLayer.gridSize.Y/800;

			sprite_Lightning.Quad.S *= scale;
			sprite_Lightning.CenterSprite();

			TileAnimation anim_Lightning = new TileAnimation(0, 8, 0.3f, false);

			lightningSequence.Add(anim_Lightning);
			lightningSequence.Add(new CallFunc(delegate
			{
				sprite_Lightning.Position = POS_OFFSCREEN;
				sprite_Lightning.Visible = false;
			}));
            
			// melt anim
			float blockSize = Game.GridLayer.blockSize;

			meltSprite = TextureCache.createWithSpriteFrameName("melt-0.png");
			meltSprite.Quad.S = new Vector2(blockSize);
			meltSprite.Position = POS_OFFSCREEN;
			// A rotation vector of (0, 1) is a quarter turn.
			meltSprite.Rotation = new Vector2(0, 1);
			meltSprite.CenterSprite(TRS.Local.BottomCenter);

			// crystal sprite
			sprite_Crystal = TextureCache.SpriteFromFile("game_atlas_objects.png");
			sprite_Crystal.Position = POS_OFFSCREEN;
			sprite_Crystal.Quad.S = new Vector2 (blockSize + IceBlock.SPRITE_PADDING_BLOCK);
			sprite_Crystal.CenterSprite();
			
			// The melt animation is scaled so a 180-unit frame fills one block, e.g. a 90-unit
			// block gives 0.5.
			meltAnim = new UVAnimation("anim_Melt", 1.2f)
			{
				pivot = TRS.Local.BottomCenter,
				scale = meltSprite.Quad.S.X / 180,
			};
			
			// Takes and recycles 54 tiles up front, enough for 18 explosions of three tiles each,
			// so PlayCrystalExplosion can get tiles from the factory.
			for (int i = 0; i < 54; i++)
			{
				SpriteTile explosionTile = explosionFactory.GetTile();
				explosionFactory.Recycle(explosionTile);
			}

			// create twinkles, which are used at hints
			for (int i = 0; i < twinkles.Length; i++)
			{
				twinkles[i] = new TwinkleNode();
				RenderLayer.AddChild(twinkles[i], CIRenderLayer.LAYER_GAMEOBJECT_TOP);
			}

			RenderLayer.AddChild(explosionRed, CIRenderLayer.LAYER_EFFECTS);
			RenderLayer.AddChild(explosionGreen, CIRenderLayer.LAYER_EFFECTS);
			RenderLayer.AddChild(explosionBlue, CIRenderLayer.LAYER_EFFECTS);
			RenderLayer.AddChild(explosionYellow, CIRenderLayer.LAYER_EFFECTS);
			RenderLayer.AddChild(explosionPurple, CIRenderLayer.LAYER_EFFECTS);
            RenderLayer.AddChild(explosionBlendList, CIRenderLayer.LAYER_EFFECTS);
            RenderLayer.AddChild(sprite_Lightning, CIRenderLayer.LAYER_EFFECTS);
			RenderLayer.AddChild(sprite_PowerBarBottom, CIRenderLayer.LAYER_FLOATING_SCORE);
			RenderLayer.AddChild(sprite_PowerBarTop, CIRenderLayer.LAYER_FLOATING_SCORE);
			RenderLayer.AddChild(meltSprite, CIRenderLayer.LAYER_GAMEOBJECT_TOP);
			RenderLayer.AddChild(sprite_Crystal, CIRenderLayer.LAYER_BACKGROUND_TOP);
        }
        
		public override void OnEnter ()
		{
			base.OnEnter ();
		}
		
		public override void OnExit ()
		{
			base.OnExit ();
		}

		public override void Reset()
		{
			base.Reset();
		}

		/**
		*
		* Explosive Puff
        */
		public void PlayCrystalExplosion(Vector2 position, CrystalType crystalType)
		{
			float rotation = CIConfig.RANDOM.Next() % 360.0f;

			// Base, mid and top tiles share position and random rotation so they stack into one
			// explosion; the rotation is a whole number from 0 to 359.
			SpriteTile explosionBase = explosionFactory.GetTile(position, rotation);
			SpriteTile explosionMid = explosionFactory.GetTile(position, rotation);
			SpriteTile explosionTop = explosionFactory.GetTile(position, rotation);

			// Basic colours put the base tile in their tinted list; any other type falls back to
			// the additive list untinted.
			SpriteList colorList = GetColorSpriteList(crystalType);
			colorList.AddChild(explosionBase);
			explosionBlendList.AddChild(explosionMid);
			explosionBlendList.AddChild(explosionTop);

			Sequence seq_Base = new Sequence();

			seq_Base.Add(new TileAnimation(explosionBase, 0, 16, explosionDuration, false));
			// Only the base sequence cleans up; this works because all three tiles run the same
			// 0.4-second animation and end together.
			seq_Base.Add(new CallFunc(delegate
			{
				explosionFactory.Recycle(explosionBase);
				explosionFactory.Recycle(explosionMid);
				explosionFactory.Recycle(explosionTop);

				colorList.RemoveChild(explosionBase, true);
				explosionBlendList.RemoveChild(explosionMid, true);
				explosionBlendList.RemoveChild(explosionTop, true);
			}));

			explosionMid.RunAction(new TileAnimation(explosionMid, 0, 16, explosionDuration, false));
			explosionTop.RunAction(new TileAnimation(explosionTop, 0, 16, explosionDuration, false));
			explosionBase.RunAction(seq_Base);

			AudioCache.PlayEffect("icepop.wav");

		}

		/*
		 *
		 * Steamy Goodness!
         */
		public void PlayCrystalDropSteam(Vector2 position, CrystalType type)
		{
			sprite_Steam.Position = position;
			sprite_Steam.Visible = true;
			// The steam sequence is shared, so stopping it first restarts the puff at the new
			// position instead of letting the old run carry on.
			steamSequence.Stop();
			sprite_Steam.RunAction(steamSequence);
		}

		public void PlayFloatingScore(Vector2 pos, CrystalType crystalType, int moveScore, int multi, int powerUpScale)
		{
			// Rings only show for levels 1 to 4 and never in puzzle games.
			if(powerUpScale > 0 && powerUpScale < 5 && Game.gameType != GameType.Puzzle)
			{
				ShowPowerUpScale(pos, crystalType, powerUpScale);
			}

			Console.WriteLine(powerUpScale);

			/**
			 *
			 * floating score manipulation
            */
            BlendMode bm = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));

			// floating score
			Label floatingScore = new Label();
			floatingScore.FontMap = fontMap_FloatingScore;
			floatingScore.BlendMode = bm;
			floatingScore.Color = CIConfig.GetColour(crystalType);
			floatingScore.Text = string.Format("{0}", moveScore);

			// Label text is scaled to 44 percent of the font size.
			float scale = 0.44f;

			floatingScore.Scale = new Vector2(scale);

			// The scaled content width sets the offset, since the label then turns a quarter and
			// that width lies along the Y axis; the label is pulled down by half of it to centre
			// on pos.
			float height = floatingScore.GetlContentLocalBounds().Point11.X * scale;

			floatingScore.Position = new Vector2(pos.X, pos.Y - height / 2f);
			floatingScore.Rotate(new Vector2(0, 1));

			labels_FloatingScore.Add(floatingScore);

			RenderLayer.AddChild(floatingScore, CIRenderLayer.LAYER_FLOATING_SCORE);
			
			Sequence seq_moveText = new Sequence();

			// Drifts left by 15 percent of the design width over 1.5 seconds, e.g. 144 units for a
			// width of 960, then removes one label.
			seq_moveText.Add (new MoveBy (new Vector2 (-CIConfig.DESIGN_RESOLUTION.X/10.0f*1.5f, 0), 1.5f));
			seq_moveText.Add (new CallFunc (delegate
			{
				RemoveFloatingScore();
			}));

			// The fade lasts 1.7 seconds, longer than the 1.5-second move, so the label is removed
			// before it has quite faded.
			floatingScore.RunAction(new FadeOutLabel(1.7f));
			floatingScore.RunAction (seq_moveText);

			// floating multi
			if (multi > 1 || crystalType >= CrystalType.Multi || Game.Goal != GameGoal.Score)
			{
				Label floatingMulti = new Label();
				floatingMulti.FontMap = fontMap_FloatingMulti;
				floatingMulti.BlendMode = bm;
				floatingMulti.Color = Colors.White;

				// Lightning and vortex crystals get their own words; other types show the goal
				// name, or the multiplier when the goal is score.
				switch (crystalType)
				{
					case CrystalType.Lightning:
						floatingMulti.Text = "Electric!";
						break;
					case CrystalType.Vortex:
						floatingMulti.Text = "ICY!!";
						break;
					default:
						switch (Game.Goal)
						{
							case GameGoal.Blocks:
								floatingMulti.Text = "Blocks";
								break;
							case GameGoal.Moves:
								floatingMulti.Text = "Moves";
								break;
							default:
								floatingMulti.Text = string.Format("X{0} BONUS", multi);
								break;
						}
						break;
				}


				scale = 0.14f;

				floatingMulti.Scale = new Vector2(scale);
				float multiHeight = floatingMulti.GetlContentLocalBounds().Point11.X * scale;

				// Shifted right by half the scaled character height so it sits beside the score
				// label after both turn.
				floatingMulti.Position = new Vector2(pos.X + floatingMulti.CharWorldHeight * scale / 2f, pos.Y - multiHeight / 2f);
				floatingMulti.Rotate(new Vector2(0, 1));

				labels_FloatingScore.Add(floatingMulti);

				RenderLayer.AddChild(floatingMulti, CIRenderLayer.LAYER_FLOATING_SCORE);

				Sequence seq_multiText = new Sequence();

				seq_multiText.Add (new MoveBy (new Vector2 (-CIConfig.DESIGN_RESOLUTION.X/10.0f*1.5f, 0), 1.5f));
				seq_multiText.Add (new CallFunc (delegate
				{
					RemoveFloatingScore();
				}));

				floatingMulti.RunAction(new FadeOutLabel(1.5f));
				floatingMulti.RunAction (seq_multiText);

			}
		}

		public void PlayLightning(Vector2 pos)
		{
			sprite_Lightning.StopAllActions();
			lightningSequence.Stop();

			// Half the scaled sprite height plus the grid's Y offset, so a centred sprite's lower
			// edge lines up with the grid offset.
			float yPosition = sprite_Lightning.Quad.S.Y/2 + Game.GridLayer.gridOffset.Y;

			sprite_Lightning.Position = new Vector2(pos.X, yPosition);
			sprite_Lightning.Visible = true;
			sprite_Lightning.RunAction(lightningSequence);
		}

		/// <summary>
		/// Tags 5 to 8 mark each ring's move and fade, so a new call can stop just those actions
		/// and restart the rings from full opacity at the new position.
		/// </summary>
		public void ShowPowerUpScale(Vector2 pos, CrystalType crystalType, int powerUpScale)
		{
			sprite_PowerBarBottom.StopActionByTag (5); // move
			sprite_PowerBarBottom.StopActionByTag (6); // fadeOut
			sprite_PowerBarTop.StopActionByTag (7); // move
			sprite_PowerBarTop.StopActionByTag (8); // fadeOut

            sprite_PowerBarBottom.Color = Colors.White;

			// Both rings sit 20 units left of the score position and share the same drift as the
			// score labels.
			Vector2 circlePos = new Vector2(pos.X - 20, pos.Y);
			sprite_PowerBarBottom.Position = circlePos;
			sprite_PowerBarTop.Position = circlePos;

			MoveBy move_Bottom = new MoveBy (new Vector2 (-CIConfig.DESIGN_RESOLUTION.X / 10.0f * 1.5f, 0), 1.5f);
            FadeOutTile fadeOut_Bottom = new FadeOutTile(1.5f);
            
			MoveBy move_Top = new MoveBy (new Vector2 (-CIConfig.DESIGN_RESOLUTION.X / 10.0f * 1.5f, 0), 1.5f);
            FadeOutTile fadeOut_Top = new FadeOutTile(1.5f);

			move_Bottom.Tag = 5;
			fadeOut_Bottom.Tag = 6;
			move_Top.Tag = 7;
			fadeOut_Top.Tag = 8;

			// Restores full alpha that an earlier fade lowered.
			sprite_PowerBarTop.Color.A = 1;
			sprite_PowerBarBottom.Color.A = 1;

			sprite_PowerBarTop.Rotate (new Vector2 (1, 0));
			sprite_PowerBarBottom.Rotate (new Vector2 (1, 0));

			// setup texture type
			if (powerUpScale == 1)
			{
				TextureCache.SetTile(sprite_PowerBarTop, 133);
                sprite_PowerBarTop.Color = CIConfig.GetColour(crystalType);
			}
			else if (powerUpScale == 2)
			{
				TextureCache.SetTile(sprite_PowerBarTop, 134);
                sprite_PowerBarTop.Color = CIConfig.GetColour(crystalType);
			}
			else if (powerUpScale == 3)
			{
				TextureCache.SetTile(sprite_PowerBarTop, 135);
                sprite_PowerBarTop.Color = CIConfig.GetColour(crystalType);
			}
			else if (powerUpScale == 4)
			{
				sprite_PowerBarTop.Color.A = 1;
				sprite_PowerBarBottom.Color.A = 1;

                sprite_PowerBarTop.Color = CIConfig.GetColour(crystalType);
                sprite_PowerBarBottom.Color = CIConfig.GetColour(crystalType);

				Vector2 axis = new Vector2 (0, 1);

				// Four quarter turns of 0.2 seconds each make one full spin over 0.8 seconds, run
				// on both rings alongside the move and fade.
				Sequence seq_OuterRotation = new Sequence ();

				seq_OuterRotation.Add (new RotateBy (axis, 0.2f));
				seq_OuterRotation.Add (new RotateBy (axis, 0.2f));
				seq_OuterRotation.Add (new RotateBy (axis, 0.2f));
				seq_OuterRotation.Add (new RotateBy (axis, 0.2f));

				Sequence seq_InnerRotation = new Sequence ();

				seq_InnerRotation.Add (new RotateBy (axis, 0.2f));
				seq_InnerRotation.Add (new RotateBy (axis, 0.2f));
				seq_InnerRotation.Add (new RotateBy (axis, 0.2f));
				seq_InnerRotation.Add (new RotateBy (axis, 0.2f));

				sprite_PowerBarTop.RunAction(seq_OuterRotation);
				sprite_PowerBarBottom.RunAction(seq_InnerRotation);
			}

			sprite_PowerBarBottom.RunAction (move_Bottom);
			sprite_PowerBarBottom.RunAction (fadeOut_Bottom);

			sprite_PowerBarTop.RunAction (move_Top);
			sprite_PowerBarTop.RunAction (fadeOut_Top);
        }
        
		/// <summary>
		/// Removes the oldest label, not the caller's; this matches because every label moves for
		/// the same 1.5 seconds and so finishes in the order it was added. Each call needs at least
		/// one label in the list.
		/// </summary>
		public void RemoveFloatingScore()
		{
            RenderLayer.RemoveChild(labels_FloatingScore[0], true);
            
			// remove label from label list
			labels_FloatingScore.RemoveAt(0);
		}

		/// <summary>
		/// Blue uses its own cyan-blue value; any type without a case, such as special crystals,
		/// gets white.
		/// </summary>
		public static Vector4 GetCrystalColour(CrystalType crystalType)
		{
			switch (crystalType)
			{
				case CrystalType.Blue:
					return CRY_COL_BLUE;
				case CrystalType.Green:
					return Colors.Green;
				case CrystalType.Purple:
					return Colors.Purple;
				case CrystalType.Red:
					return Colors.Red;
				case CrystalType.Yellow:
					return Colors.Yellow;
				default:
					return Colors.White;
			}
		}

		/// <summary>
		/// Returns the tinted list that draws an explosion's base tile; types without a case use
		/// the additive list.
		/// </summary>
		private SpriteList GetColorSpriteList(CrystalType crystalType)
		{
			switch (crystalType)
			{
				case CrystalType.Blue:
					return explosionBlue;
				case CrystalType.Green:
					return explosionGreen;
				case CrystalType.Purple:
					return explosionPurple;
				case CrystalType.Red:
					return explosionRed;
				case CrystalType.Yellow:
					return explosionYellow;
				default:
					return explosionBlendList;
			}
		}

		/// <summary>
		/// There is one melt sprite, so each call restarts its animation from the start and every
		/// caller gets the same instance.
		/// </summary>
		public SpriteUV GetMeltingBlock()
		{
			meltSprite.StopAllActions();
			meltAnim.Reset();
			meltSprite.RunAction(meltAnim);

			return meltSprite;
		}

		/// <summary>
		/// The same sprite is returned on every call; it starts off screen and callers place it.
		/// </summary>
		public SpriteTile GetCrystalSprite()
		{
			return sprite_Crystal;
		}

		/// <summary>
		/// Starts the first idle twinkle; if all four are running the call does nothing.
		/// </summary>
		public void PlayTwinkleAnim(IceBlock block)
		{
			foreach (TwinkleNode t in twinkles)
			{
				if (!t.isRunning)
				{
					t.Start(block);
					break;
				}
			}
		}

		private Particles GetSteamParticles()
		{
			// Builds a new 15-particle steam emitter, loading its smoke texture on each call.
			Particles steamParticles = new Particles(15);
			ParticleSystem steamParticleSystem = steamParticles.ParticleSystem;

			steamParticleSystem.TextureInfo = new TextureInfo(new Texture2D(TextureCache.FILE_PATH + "particle_smoke.png", false));

			BlendMode bm = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha));
			steamParticleSystem.BlendMode = bm;

			// Every frame the emitter copies the node's world transform unless the node's
			// scheduler is paused, so particles spawn wherever the node is placed.
			steamParticles.Schedule(delegate(float dt)
			{
				if (!steamParticles.SchedulerPaused)
				{
					steamParticleSystem.Emit.Transform = steamParticles.GetWorldTransform();
				}
			}, -1);

            // Particles start 200 units across and shrink towards half that, fading as wind pushes
            // them left.
            float scale = 200.0f;

			steamParticleSystem.Emit.LifeSpan = 1.5f;
			steamParticleSystem.Emit.LifeSpanRelVar = 1;

			steamParticleSystem.Emit.WaitTime = 0.1f;

			steamParticleSystem.Emit.ColorStart = new Vector4(1, 1, 1, 0.1f);
			steamParticleSystem.Emit.ColorStartVar = new Vector4(0, 0, 0, 0.2f);

			steamParticleSystem.Emit.PositionVar = new Vector2(Game.GridLayer.blockSize / 5, 0);

			steamParticleSystem.Emit.ScaleStart = scale;
			steamParticleSystem.Emit.ScaleEndRelVar = 0.3f;
			steamParticleSystem.Emit.ScaleEnd = scale / 2;

			steamParticleSystem.Simulation.Fade = 0.8f;
			steamParticleSystem.Simulation.Wind = 7;
			steamParticleSystem.Simulation.WindDirection = new Vector2(-8, 0);

			steamParticles.Position = new Vector2(0, 60);

			Scheduler.Instance.ScheduleUpdateForTarget(steamParticles, -1, false);

			// Registered so the emitter is disposed when the layer exits.
			RegisterDisposeOnExit(steamParticles);

			return steamParticles;

		}
	}
}
