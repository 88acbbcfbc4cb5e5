/*
 * Runs the main menu scene: it builds two columns of button blocks with label sprites, a drifting
 * smoke layer and a tutorial dialog, then animates the blocks dropping into place. OnEnter calls
 * LoadSprites, schedules per-frame updates for the scene and the smoke node, and starts a drop
 * sequence that depends on whether this is the first run. Each frame, Update checks the first
 * touch against the label sprites. A press can drop the second column, open the browser, show the
 * tutorial or call ExplodeBlocks. ExplodeBlocks records the chosen button in sceneButton, and a
 * timed sequence later hands it to LoadSceneAfterExplosions, which replaces the scene.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
	/// <summary>
	/// Keeps two sets of objects per menu entry: ButtonBlock nodes that animate the drop, and
	/// SpriteUV labels that Update hit-tests for touches and ExplodeBlocks hides.
	/// </summary>
	public class MenuScreen : CIScene
	{
		/// <summary>
		/// The flag picks which drop sequence OnEnter runs: the delayed four-block drop or the
		/// immediate eight-block drop.
		/// </summary>
		public MenuScreen (bool firstRun)
		{
			firststart = firstRun;
		}
		/// <summary>
		/// The initialiser's true is always overwritten, because the only constructor assigns the
		/// argument.
		/// </summary>
		private bool firststart = true;
		private Particles smokeNode;
		private ParticleSystem smoke;
		/// <summary>
		/// Becomes true once the Marathon, Puzzle, Challenge and Tutorial blocks have been dropped,
		/// so a later press on Play does nothing.
		/// </summary>
		private bool secondDrop;
		/// <summary>
		/// Lets LoadSprites call CacheSceneAssets only the first time for this instance.
		/// </summary>
		private bool assetsCached;
		private bool online;
		/// <summary>
		/// True while the BackgroundWorker in DetectOnlineConnectivity runs; Update spins
		/// sprite_Loading for as long as it stays set.
		/// </summary>
		private bool detectingOnline;
		
		public override void OnEnter ()
		{
			base.OnEnter();
			// Must run before the sequences below and before scheduling smokeNode, because it
			// creates the button fields and assigns smokeNode; otherwise they would still be null.
			LoadSprites();
			Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);
			Scheduler.Instance.ScheduleUpdateForTarget(smokeNode, 0, false);

			// On a first run the blocks wait 2 seconds and only the right-hand column drops; the
			// left column waits for a Play press. Otherwise all eight blocks drop almost at once.
			if (firststart)
			{
				Sequence seq = new Sequence();
				seq.Add(new DelayTime(2f));
				seq.Add(new CallFunc(button_Play.DropBlock));
				seq.Add(new DelayTime(0.1f));
				seq.Add(new CallFunc(button_Leaderboard.DropBlock));
				seq.Add(new CallFunc(button_More.DropBlock));
				seq.Add(new DelayTime(0.3f));
				seq.Add(new CallFunc(button_Settings.DropBlock));
		
				ActionManager.Instance.AddAction(seq, this);
				seq.Run();
			}
			else
			{
				Sequence seq = new Sequence();
				seq.Add(new CallFunc(button_Play.DropBlock));
				seq.Add(new DelayTime(0.01f));
				seq.Add(new CallFunc(button_Leaderboard.DropBlock));
				seq.Add(new CallFunc(button_More.DropBlock));
				seq.Add(new DelayTime(0.3f));
				seq.Add(new CallFunc(button_Settings.DropBlock));
				seq.Add(new DelayTime(0.01f));
				seq.Add(new CallFunc(button_Marathon.DropBlock));
				seq.Add(new DelayTime(0.3f));
				seq.Add(new CallFunc(button_Puzzle.DropBlock));
				seq.Add(new DelayTime(0.02f));
				seq.Add(new CallFunc(button_Challenge.DropBlock));
				seq.Add(new DelayTime(0.02f));
				seq.Add(new CallFunc(button_Tutorial.DropBlock));

				ActionManager.Instance.AddAction(seq, this);
				seq.Run();
				// Marks the second column as already dropped, so the Play branch in Update cannot
				// drop it again.
				secondDrop = true;
			}
			// Created after LoadSprites so that z-order 2 puts it above the spinner (order 1) and
			// every menu sprite (order -1). Update reads its visibility every frame.
			tutorialDialog = new Tutorial();
			tutorialDialog.Position = CIConfig.DESIGN_RESOLUTION/2;
			AddChild(tutorialDialog, 2);
		}

		public void LoadSprites ()
		{
			if (!assetsCached)
				CacheSceneAssets();
			// getMistParticles also assigns smokeNode and smoke itself; this assignment returns
			// the same node.
			smokeNode = getMistParticles();
			sprite_Leaderboard = TextureCache.createWithSpriteFrameName ("menu-main-leaderboard.png");
			sprite_Play = TextureCache.createWithSpriteFrameName ("menu-main-play.png");
			sprite_Arcade = TextureCache.createWithSpriteFrameName ("menu-main-arcade.png");
			sprite_Settings = TextureCache.createWithSpriteFrameName ("menu-main-settings.png");
			sprite_More = TextureCache.createWithSpriteFrameName ("menu-main-publisher.png");
			sprite_Marathon = TextureCache.createWithSpriteFrameName ("menu-main-marathon.png");
			sprite_Challenge = TextureCache.createWithSpriteFrameName ("menu-main-challenge.png");
			sprite_Puzzle = TextureCache.createWithSpriteFrameName ("menu-main-puzzle.png");
			sprite_Tutorial = TextureCache.createWithSpriteFrameName ("menu-main-tutorial.png");

			// Two columns at x 800 and x 651.56, each with four rows at y 227.34, 375.78, 524.21
			// and 672.65, so rows sit about 148.4 apart. Each left-column block shares its row
			// with a right-column one.
			button_Leaderboard = new ButtonBlock(sprite_Leaderboard, new Vector2(800f, 227.34f), 600f);
			button_Play = new ButtonBlock(sprite_Play, new Vector2(800f, 375.78f), 600f);
			button_Settings = new ButtonBlock(sprite_Settings, new Vector2(800f, 524.21f), 600f);
			button_More = new ButtonBlock(sprite_More, new Vector2(800f, 672.65f), 600f);
			button_Marathon = new ButtonBlock(sprite_Marathon, new Vector2(651.56f, 227.34f), 600f);
			button_Challenge = new ButtonBlock(sprite_Challenge, new Vector2(651.56f, 375.78f), 600f);
			button_Puzzle = new ButtonBlock(sprite_Puzzle, new Vector2(651.56f, 524.21f), 600f);
			button_Tutorial = new ButtonBlock(sprite_Tutorial, new Vector2(651.56f, 672.65f), 600f);

			sprite_Background = TextureCache.createWithSpriteFrameName ("Crystals_Bottom.png");
			sprite_Background.CenterSprite ();
			// Because CenterSprite puts the pivot at the centre, x = width minus half the sprite's
			// width makes the right edge meet the screen edge. For example, a 400-wide sprite sits
			// 200 in from the right.
			sprite_Background.Position = new Vector2 (CIConfig.DESIGN_RESOLUTION.X - sprite_Background.GetlContentLocalBounds ().Size.X / 2f, CIConfig.DESIGN_RESOLUTION.Y / 2f);

			sprite_Logo = TextureCache.createWithSpriteFrameName ("Crystal_Title.png");
			sprite_Logo.Position = new Vector2 (0, CIConfig.DESIGN_RESOLUTION.Y / 2f);
			// The middle-left pivot, placed at x 0 and half the height, puts the logo flush with
			// the left edge and centred vertically.
			sprite_Logo.CenterSprite (TRS.Local.MiddleLeft);

			// Everything here shares z-order -1, so stacking among these children comes from the
			// engine's rule for equal orders. The smoke is added after the blocks and before the
			// labels.
			AddChild (sprite_Background, -1);
			AddChild (button_Leaderboard, -1);
			AddChild (button_Play, -1);
			AddChild (button_Settings, -1);
			AddChild (button_More, -1);
			AddChild (button_Marathon, -1);
			AddChild (button_Challenge, -1);
			AddChild (button_Puzzle, -1);
			AddChild (button_Tutorial, -1);
			AddChild (smokeNode, -1);
			AddChild (sprite_Leaderboard, -1);
			AddChild (sprite_Play, -1);
			AddChild (sprite_Settings, -1);
			AddChild (sprite_More, -1);
			AddChild (sprite_Marathon, -1);
			AddChild (sprite_Challenge, -1);
			AddChild (sprite_Puzzle, -1);
			AddChild (sprite_Tutorial, -1);
			AddChild (sprite_Logo, -1);

			// The spinner starts hidden and sits at (800, 227), almost exactly where the
			// Leaderboard block is placed. Only Update's rotation touches it afterwards.
			sprite_Loading = TextureCache.createWithSpriteFrameName ("loadingSpinner-menu.png");
			sprite_Loading.CenterSprite ();
			sprite_Loading.Visible = false;
			sprite_Loading.Position = new Vector2 (800, 227);
			AddChild (sprite_Loading, 1);

			// A one-pixel sprite scaled by the design resolution and centred, so it covers the
			// whole screen. It stays hidden until the tutorial dialog is shown.
			sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black-menu.png");
			sprite_DimBG.Position = CIConfig.DESIGN_RESOLUTION/2;
			sprite_DimBG.Scale = CIConfig.DESIGN_RESOLUTION;
			sprite_DimBG.Visible = false;
			AddChild (sprite_DimBG, -1);
		}

		/// <summary>
		/// Loads the select sound, both spritesheets and the animation named animExplode. That
		/// animation is built from frames 1 to 17 with the prefix explode-, and CreateExplosion
		/// depends on the explode-1.png frame and the animExplode name registered here.
		/// </summary>
		public override void CacheSceneAssets ()
		{
			AudioCache.LoadEffect ("Menu_Select.wav");
			FrameCache.addSpriteFramesWithFile ("spritesheet_menu", false);
			FrameCache.addSpriteFramesWithFile ("spritesheet_game", false);
			AnimationCache.addAnimation ("explode-", "animExplode", 1, 17);
			assetsCached = true;
		}

		/// <summary>
		/// Runs the network check off the update thread. The worker's DoWork sets detectingOnline,
		/// so the spinner starts only once the work has begun. The completion handler treats an
		/// error or a cancellation as offline and clears the flag.
		/// </summary>
		private void DetectOnlineConnectivity ()
		{
			var worker = new BackgroundWorker();
			worker.DoWork += (bw_sender, bw_e) =>
			{
				detectingOnline = true;
				online = Web.CheckNetworkConnection();
			};
			worker.RunWorkerCompleted += (bw_sender, bw_e) =>
			{
				if(bw_e.Error != null || bw_e.Cancelled) {
					online = false;
				}
				detectingOnline = false;
			};
			
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Counts frames only while detecting, so the spinner turns by -1 on every third such frame
		/// (frames 3, 6, 9 and so on).
		/// </summary>
		private int delayFrame;
		public override void Update (float dt)
		{
			if (detectingOnline)
			{
				delayFrame++;
				if (delayFrame%3 == 0)
				{
					sprite_Loading.Rotate(-1);
				}
			}
			// While the dialog is visible, the dim layer is switched on once, the first time
			// stateChanged is still false. The early return then keeps touches from reaching the
			// menu.
			if (tutorialDialog.GetVisible())
			{
				if (!stateChanged)
				{
					sprite_DimBG.Visible = true;
				}
				stateChanged = true;
				return;
			}
			// On the first frame after the dialog closes, the dim layer is hidden and stateChanged
			// is reset. This only happens if the visible branch above had set stateChanged.
			if (!tutorialDialog.GetVisible())
			{
				if (stateChanged)
				{
					sprite_DimBG.Visible = false;
					stateChanged = false;
				}
			}
			// Converts touch 0 into world coordinates through the current scene's camera, so it
			// can be compared with the sprites' world-space bounds.
			Vector2 touchPos = Director.Instance.CurrentScene.Camera.GetTouchPos (0, false);
			// Once a block has exploded, the hidden blocks take no more presses.
			if (Input2.Touch00.Press && sceneButton == ButtonType.None)
			{
				// The else-if chain handles at most one of these labels per press. The Tutorial
				// check below is a separate if and is tested on every press as well.
				if (sprite_Leaderboard.IsWorldPointInsideContentLocalBounds (touchPos))
				{
					ExplodeBlocks(ButtonType.Leaderboard);
				}
				else if (sprite_Play.IsWorldPointInsideContentLocalBounds(touchPos) && !secondDrop)
				{
					// Drops the left column in the order Marathon, Puzzle, Challenge, Tutorial,
					// with gaps of 0.01, 0.03 and 0.02 seconds. Setting secondDrop blocks a
					// repeat.
					AudioCache.PlayEffect ("Menu_Select.wav");
					Sequence seq = new Sequence();
					seq.Add(new CallFunc(button_Marathon.DropBlock));
					seq.Add(new DelayTime(0.01f));
					seq.Add(new CallFunc(button_Puzzle.DropBlock));
					seq.Add(new DelayTime(0.03f));
					seq.Add(new CallFunc(button_Challenge.DropBlock));
					seq.Add(new DelayTime(0.02f));
					seq.Add(new CallFunc(button_Tutorial.DropBlock));
					RunAction(seq);
					secondDrop = true;
				}
				else if (sprite_Settings.IsWorldPointInsideContentLocalBounds (touchPos))
				{
					ExplodeBlocks(ButtonType.Settings);
				}
			    else if (sprite_More.IsWorldPointInsideContentLocalBounds (touchPos))
			    {
				    // Opens the browser without changing sceneButton, so the menu stays active.
				    Web.openBrowser();
			    }
				else if (sprite_Marathon.IsWorldPointInsideContentLocalBounds(touchPos))
				{
					ExplodeBlocks(ButtonType.Marathon);
				}
				else if (sprite_Challenge.IsWorldPointInsideContentLocalBounds(touchPos))
				{
					ExplodeBlocks(ButtonType.Challenge);
				}
				else if (sprite_Puzzle.IsWorldPointInsideContentLocalBounds(touchPos))
				{
					ExplodeBlocks(ButtonType.Puzzle);
				}
				// Shows the dim layer right away; on the next frame Update sees the dialog
				// visible, sets stateChanged and stops handling touches.
				if (sprite_Tutorial.IsWorldPointInsideContentLocalBounds (touchPos))
				{
					sprite_DimBG.Visible = true;
					tutorialDialog.ShowTutorial();
				}
			}
		}

		/// <summary>
		/// Starts as None, the enum's first value. ExplodeBlocks sets it, and it is read both as
		/// the input guard in Update and by LoadSceneAfterExplosions one second later.
		/// </summary>
		private ButtonType sceneButton;

		/// <summary>
		/// Marathon goes through a LoadingScreen wrapped in a 0.5-second solid fade. Puzzle,
		/// Challenge, Settings and Leaderboard replace the scene directly. Arcade, Tutorial, More
		/// and None leave the menu in place.
		/// </summary>
		private void LoadSceneAfterExplosions ()
		{
			switch (sceneButton)
			{
			case ButtonType.Marathon:
				Director.Instance.ReplaceScene (new TransitionSolidFade (new LoadingScreen (new GameScene (GameType.Marathon), 1)) { Duration = 0.5f });
				break;
			case ButtonType.Puzzle:
				Director.Instance.ReplaceScene (new PuzzleScreen ());
				break;
			case ButtonType.Challenge:
				Director.Instance.ReplaceScene (new ChallengeScreen (0));
				break;
			case ButtonType.Settings:
				Director.Instance.ReplaceScene (new SettingsScreen ());
				break;
			case ButtonType.Leaderboard:
				Director.Instance.ReplaceScene (new PSNLeaderboard (false));
				break;
			case ButtonType.Arcade:
				break;
			case ButtonType.Tutorial:
				break;
			case ButtonType.More:
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// The sequence is started before the switch, but it runs over about one second, so the
		/// switch's sceneButton assignment is done by the time LoadSceneAfterExplosions runs. The
		/// explosions are removed at 0.5 seconds and the scene changes at 1.0 second.
		/// </summary>
		private void ExplodeBlocks (ButtonType buttonPressed)
		{
			AudioCache.PlayEffect ("Menu_Select.wav");
			Sequence seq = new Sequence ();
			seq.Add (new DelayTime (0.5f));
			seq.Add (new CallFunc (RemoveAllExplosions));
			seq.Add (new DelayTime (0.5f));
			seq.Add (new CallFunc (LoadSceneAfterExplosions));
			RunAction (seq);
			// Each case hides the labels of all the other blocks and places an explosion at each
			// hidden label's position. That makes seven explosions of three sprites each, 21
			// sprites in total. Only label sprites are hidden; the ButtonBlock nodes are left as
			// they are.
			switch (buttonPressed)
			{
			case ButtonType.Marathon:
				sprite_Challenge.Visible = false;
				sprite_More.Visible = false;
				sprite_Puzzle.Visible = false;
				sprite_Settings.Visible = false;
				sprite_Leaderboard.Visible = false;
				sprite_Tutorial.Visible = false;
				sprite_Play.Visible = false;
				CreateExplosion (sprite_Challenge.Position, CrystalType.Blue);
				CreateExplosion (sprite_Puzzle.Position, CrystalType.Red);
				CreateExplosion (sprite_More.Position, CrystalType.Green);
				CreateExplosion (sprite_Leaderboard.Position, CrystalType.Yellow);
				CreateExplosion (sprite_Tutorial.Position, CrystalType.Purple);
				CreateExplosion (sprite_Play.Position, CrystalType.Green);
				CreateExplosion (sprite_Settings.Position, CrystalType.Purple);
				sceneButton = ButtonType.Marathon;
				break;
			case ButtonType.Puzzle:
				sprite_Challenge.Visible = false;
				sprite_More.Visible = false;
				sprite_Marathon.Visible = false;
				sprite_Settings.Visible = false;
				sprite_Leaderboard.Visible = false;
				sprite_Tutorial.Visible = false;
				sprite_Play.Visible = false;
				CreateExplosion (sprite_Challenge.Position, CrystalType.Blue);
				CreateExplosion (sprite_Marathon.Position, CrystalType.Red);
				CreateExplosion (sprite_More.Position, CrystalType.Green);
				CreateExplosion (sprite_Leaderboard.Position, CrystalType.Yellow);
				CreateExplosion (sprite_Tutorial.Position, CrystalType.Purple);
				CreateExplosion (sprite_Play.Position, CrystalType.Green);
				CreateExplosion (sprite_Settings.Position, CrystalType.Purple);
				sceneButton = ButtonType.Puzzle;
				break;
			case ButtonType.Challenge:
				sprite_Marathon.Visible = false;
				sprite_More.Visible = false;
				sprite_Puzzle.Visible = false;
				sprite_Settings.Visible = false;
				sprite_Leaderboard.Visible = false;
				sprite_Tutorial.Visible = false;
				sprite_Play.Visible = false;
				CreateExplosion (sprite_Marathon.Position, CrystalType.Blue);
				CreateExplosion (sprite_Puzzle.Position, CrystalType.Red);
				CreateExplosion (sprite_More.Position, CrystalType.Green);
				CreateExplosion (sprite_Leaderboard.Position, CrystalType.Yellow);
				CreateExplosion (sprite_Tutorial.Position, CrystalType.Purple);
				CreateExplosion (sprite_Play.Position, CrystalType.Green);
				CreateExplosion (sprite_Settings.Position, CrystalType.Purple);
				sceneButton = ButtonType.Challenge;
				break;
			case ButtonType.Tutorial:
				sprite_Challenge.Visible = false;
				sprite_More.Visible = false;
				sprite_Puzzle.Visible = false;
				sprite_Settings.Visible = false;
				sprite_Leaderboard.Visible = false;
				sprite_Marathon.Visible = false;
				sprite_Play.Visible = false;
				CreateExplosion (sprite_Challenge.Position, CrystalType.Blue);
				CreateExplosion (sprite_Puzzle.Position, CrystalType.Red);
				CreateExplosion (sprite_More.Position, CrystalType.Green);
				CreateExplosion (sprite_Leaderboard.Position, CrystalType.Yellow);
				CreateExplosion (sprite_Marathon.Position, CrystalType.Purple);
				CreateExplosion (sprite_Play.Position, CrystalType.Green);
				CreateExplosion (sprite_Settings.Position, CrystalType.Purple);
				sceneButton = ButtonType.Tutorial;
				break;
			case ButtonType.Settings:
				sprite_Challenge.Visible = false;
				sprite_More.Visible = false;
				sprite_Puzzle.Visible = false;
				sprite_Tutorial.Visible = false;
				sprite_Leaderboard.Visible = false;
				sprite_Marathon.Visible = false;
				sprite_Play.Visible = false;
				CreateExplosion (sprite_Challenge.Position, CrystalType.Blue);
				CreateExplosion (sprite_Puzzle.Position, CrystalType.Red);
				CreateExplosion (sprite_More.Position, CrystalType.Green);
				CreateExplosion (sprite_Leaderboard.Position, CrystalType.Yellow);
				CreateExplosion (sprite_Marathon.Position, CrystalType.Purple);
				CreateExplosion (sprite_Play.Position, CrystalType.Green);
				CreateExplosion (sprite_Tutorial.Position, CrystalType.Purple);
				sceneButton = ButtonType.Settings;
				break;
			// This case names every label, including Challenge, and sets the Leaderboard label
			// visible explicitly.
			case ButtonType.Leaderboard:
				sprite_Marathon.Visible = false;
				sprite_More.Visible = false;
				sprite_Puzzle.Visible = false;
				sprite_Settings.Visible = false;
				sprite_Leaderboard.Visible = true;
				sprite_Tutorial.Visible = false;
				sprite_Play.Visible = false;
				sprite_Challenge.Visible = false;
				CreateExplosion (sprite_Marathon.Position, CrystalType.Blue);
				CreateExplosion (sprite_Puzzle.Position, CrystalType.Red);
				CreateExplosion (sprite_More.Position, CrystalType.Green);
				CreateExplosion (sprite_Challenge.Position, CrystalType.Yellow);
				CreateExplosion (sprite_Tutorial.Position, CrystalType.Purple);
				CreateExplosion (sprite_Play.Position, CrystalType.Green);
				CreateExplosion (sprite_Settings.Position, CrystalType.Purple);
				sceneButton = ButtonType.Leaderboard;
				break;
			}
		}

		/// <summary>
		/// None comes first, so a ButtonType field that has never been assigned means no selection
		/// has been made yet.
		/// </summary>
		public enum ButtonType
		{
			None,
			Play,
			Marathon,
			Arcade,
			Puzzle,
			Challenge,
			Tutorial,
			Settings,
			More,
			Leaderboard}
		;

		private SpriteUV sprite_Leaderboard;
		private SpriteUV sprite_Play, sprite_Settings, sprite_More;
		private SpriteUV sprite_DimBG, sprite_Arcade, sprite_Marathon, sprite_Challenge, sprite_Puzzle, sprite_Tutorial;
		private SpriteUV sprite_Background;
		private SpriteUV sprite_Logo;
		private SpriteUV sprite_Loading;
		/// <summary>
		/// These fields are reassigned on every CreateExplosion call, so they point only at the
		/// latest explosion. The explosions list tracks all of them.
		/// </summary>
		private SpriteUV explosionBot, explosionMid, explosionTop;

		private ButtonBlock button_Leaderboard;
		private ButtonBlock button_Play, button_Settings, button_More;
		private ButtonBlock button_Marathon, button_Challenge, button_Puzzle, button_Tutorial;

		private bool stateChanged;

		/// <summary>
		/// Every explosion sprite goes into this list; RemoveAllExplosions takes them off the scene
		/// and empties it.
		/// </summary>
		private List<SpriteUV> explosions = new List<SpriteUV>();

		private Tutorial tutorialDialog;

		/// <summary>
		/// Builds an 80-particle smoke emitter at x 200. Its texture is loaded from file rather
		/// than the frame cache, which is why OnExit disposes that texture itself. The node and the
		/// system are both registered for dispose on exit.
		/// </summary>
		private Particles getMistParticles ()
		{
			this.smokeNode = new Particles (80);
			RegisterDisposeOnExit (this.smokeNode);
			this.smoke = this.smokeNode.ParticleSystem;
			this.smoke.TextureInfo = new TextureInfo (new Texture2D (TextureCache.FILE_PATH + "particle_smoke.png", false));

			this.smokeNode.Position = new Vector2 (200, CIConfig.DESIGN_RESOLUTION.Y / 2f);
			const float initialScale = 500f;
			
			// Every frame this copies the node's world transform into the emitter and the current
			// scene's transform into rendering, so particles spawn and draw where the node
			// currently sits.
			this.smokeNode.Schedule ((float dt) => {
				this.smoke.Emit.Transform = this.smokeNode.GetWorldTransform ();
				this.smoke.Emit.TransformForVelocityEstimate = this.smokeNode.GetWorldTransform ();
				this.smoke.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform ();
			}, -1);

			this.smoke.Emit.LifeSpan = 8f;
			this.smoke.Emit.LifeSpanRelVar = 0.6f;
			this.smoke.Emit.WaitTime = 0.05f;
			this.smoke.Emit.ColorStart = new Vector4 (1, 1, 1, 0.3f);
			this.smoke.Emit.ColorEnd = new Vector4 (1, 1, 1, 0.1f);
			this.smoke.Emit.ColorStartVar = new Vector4 (0, 0, 0, 0.4f);
			// A vertical position variance of half the design height around a centre at half
			// height lets the smoke spawn anywhere from the bottom to the top of the screen. Wind
			// along +x carries it to the right.
			this.smoke.Emit.PositionVar = new Vector2 (0, CIConfig.DESIGN_RESOLUTION.Y / 2f);
			this.smoke.Emit.ScaleStart = initialScale;
			this.smoke.Simulation.Fade = 0.8f;
			this.smoke.Simulation.Wind = 10f;
			this.smoke.Simulation.WindDirection = new Vector2 (10, 0);

			RegisterDisposeOnExit (this.smoke);
			return this.smokeNode;
		}

		/// <summary>
		/// Calls the base class first, then releases the tutorial spritesheet and the smoke objects
		/// created in getMistParticles.
		/// </summary>
		public override void OnExit ()
		{
			base.OnExit();
			TextureCache.RemoveCachedTexture ("spritesheet_tutorial");
			smokeNode.Dispose ();
			smoke.TextureInfo.Dispose ();
			smoke.Dispose ();
		}
		
		/// <summary>
		/// Stacks three copies of the first explosion frame at the block's position, all sharing
		/// one random rotation. The bottom copy is tinted with the crystal's colour. The middle and
		/// top copies use additive blending that multiplies the source by the destination colour,
		/// which brightens what lies beneath. Each copy plays animExplode once over 0.6 seconds.
		/// </summary>
		private void CreateExplosion (Vector2 blockPos, CrystalType crystalType)
		{
			BlendMode bm;
			Vector4 colour;

			bm = new BlendMode (true, new
				BlendFunc (BlendFuncMode.Add, BlendFuncFactor.DstColor, BlendFuncFactor.One));
			colour = CIConfig.GetColour (crystalType);
			// Next(0, 360) yields 0 to 359 degrees, which is converted to radians before Rotate.
			float rotation = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Deg2Rad (CIConfig.RANDOM.Next(0, 360));

			explosionBot = TextureCache.createWithSpriteFrameName ("explode-1.png");
			explosionBot.CenterSprite ();
			explosionBot.Position = blockPos;
			explosionBot.Rotate (rotation);
			
			explosionMid = TextureCache.createWithSpriteFrameName ("explode-1.png");
			explosionMid.CenterSprite ();
			explosionMid.Position = blockPos;
			explosionMid.Rotate (rotation);
			
			explosionTop = TextureCache.createWithSpriteFrameName ("explode-1.png");
			explosionTop.CenterSprite ();
			explosionTop.BlendMode = bm;
			explosionTop.Position = blockPos;
			explosionTop.Rotate (rotation);
			
			explosionTop.BlendMode = bm;
			explosionMid.BlendMode = bm;
			explosionBot.Color = colour;

			explosions.Add (explosionTop);
			explosions.Add (explosionMid);
			explosions.Add (explosionBot);
			
			// The copies are added bottom, middle, top, matching the names, and all three use the
			// default order.
			AddChild (explosionBot);
			AddChild (explosionMid);
			AddChild (explosionTop);

			UVAnimation botAnim = new UVAnimation ("animExplode", 0.6f, false);
			explosionBot.RunAction (botAnim);
			UVAnimation midAnim = new UVAnimation ("animExplode", 0.6f, false);
			explosionMid.RunAction (midAnim);
			UVAnimation topAnim = new UVAnimation ("animExplode", 0.6f, false);
			explosionTop.RunAction (topAnim);
		}
		
		/// <summary>
		/// Called by the ExplodeBlocks sequence 0.5 seconds after the press. It detaches each
		/// sprite with cleanup set to false, then empties the list so a later explosion starts from
		/// nothing.
		/// </summary>
		public void RemoveAllExplosions () 
		{
			foreach (SpriteUV child in explosions)
			{
				RemoveChild(child, false);
			}
			explosions.Clear();
		}
	}
}
