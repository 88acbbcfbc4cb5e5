using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using System.Collections.Generic;
using Math = System.Math;

namespace VelbeNix
{
	/// <summary>
	/// CI grid layer. This is the parent class for all types of Crystal Grids. This includes Portrait, Landscape Left, Landscape Right
	/// and games modes Puzzle and Maze. This is a base class and will handle most core logic for populating and updating the
	/// Grid.
	/// </summary>
	public class CIGridLayer: CILayer
	{
		/// <summary>
		/// Defines the different orientation options available.
		/// </summary>
		public enum GridOrientation {
			Portrait,
			LandscapeLeft,
			LandscapeRight,
		}

		/// <summary>
		/// Pop action. This is meant to be sub-classed. When the user has reached a Pop state, all blocks in play will
		/// be popped based on the PopAction and the sub-class that is chosen. Block status are also updated to 
		/// include how many blocks are popped with score and more.
		/// </summary>
		public abstract class PopAction : ActionBase {
			protected bool popWithScore;
			protected float popInterval;
			protected float tick;
			protected float delayTime;
			protected CIGridLayer Grid;

			protected abstract void GetBlocks();

			protected  Queue<IceBlock> blocksToPop = new Queue<IceBlock>();

			/// <summary>
			/// Initializes a new instance of the <see cref="VelbeNix.CIGridLayer+PopAction"/> class.
			/// </summary>
			/// <param name="popInterval">Pop interval.</param>
			/// <param name="popWithScore">If true, pops go through OnBlockTapped and add score.</param>
			public PopAction(float popInterval, bool popWithScore) {
				this.popWithScore = popWithScore;
				this.popInterval = popInterval;
			}


			/// <summary>
			/// Run action initially. This starts the action. resetting all of the relevant states.
			/// </summary>
			public override void Run ()
			{
				Grid = (CIGridLayer)Target;
				base.Run ();
				tick = 0;
				delayTime = 1.0f;
				blocksToPop.Clear ();
				GetBlocks ();
				// With nothing to pop, the action stops straight away so the Sequence moves on to
				// its next step without waiting.
				if (blocksToPop.Count == 0) {
					Stop ();
				}
				// The multiplier is forced to 5 for the whole sequence. Scored pops through
				// OnBlockTapped then use this value for floating score and pop pitch.
				Grid.Game.ScoreHandler.CurrentMultiplier = 5;
			}

			/// <summary>
			/// Update the specified dt. Called every though update. The set pop interval and game update counts are used
			/// here.
			/// </summary>
			/// <param name="dt">Dt.</param>
			public override void Update (float dt)
			{
				base.Update (dt);
				// After Run there is a fixed 1 second pause before the first pop, so the freeze
				// and level-up effects can play first.
				if (delayTime > 0) {
					delayTime -= dt;
					return;
				}
				tick += dt;
				if (tick >= popInterval) {
					tick -= popInterval;
					// Stop is called here but execution continues. The loop below then sees the
					// empty queue, calls Stop again and returns, so nothing is dequeued.
					if (blocksToPop.Count == 0) {
						Stop ();
					}
					IceBlock block;
					do {
						if (blocksToPop.Count > 0) {
							block = blocksToPop.Dequeue ();
						} else {
							Stop ();
							return;
						}
					} while (block.State == BlockState.Inactive);
					if (popWithScore) {
						// Scored pops go through the normal tap path, so cluster expansion, score
						// and explosions all apply. The false flag keeps them from counting as a
						// player tap.
						Grid.OnBlockTapped (block, false);
					} else {
						Grid.Game.Effects.PlayCrystalExplosion (new Vector2 (block.getSpriteX (), block.Position.Y), block.crystalType);
						block.Reset ();
					}
				}
			}
		}

		/// <summary>
		/// Pop remaining blocks. This will pop all remaining blocks that are on the Grid using additional logic. This
		/// will help update block status.
		/// </summary>
		public class PopRemainingBlocks : PopAction {
			public PopRemainingBlocks(float interval): base(interval, false)
			{
			}

			protected override void GetBlocks ()
			{
				for (int r = 0; r < Grid.gridRows; r++) {
					for (int c = 0; c < Grid.gridColumns; c++) {
						var ice = Grid.iceBlocks [c, r];
						if (ice.State != BlockState.Inactive) {
							blocksToPop.Enqueue (ice);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pop remaining power ups.
		/// </summary>
		public class PopRemainingPowerUps: PopAction {
			public PopRemainingPowerUps(float interval) : base(interval, true)
			{
			}

			public override void Run ()
			{
				base.Run ();
			}

			protected override void GetBlocks ()
			{
				List<IceBlock> allBlocks = Grid.GetAllPowerUps ();
				foreach (IceBlock b in allBlocks) {
					blocksToPop.Enqueue (b);
				}
			}
		}

		/// <summary>
		/// Pop remaining clusters.
		/// </summary>
		public class PopRemainingClusters: PopAction {
			public PopRemainingClusters(float interval) : base(interval, true)
			{
			}

			protected override void GetBlocks ()
			{
				List<IceBlock> allBlocks = Grid.GetAllClusters ();
				foreach (IceBlock b in allBlocks) {
					blocksToPop.Enqueue (b);
				}
			}
		}

		/// <summary>
		/// Freezes the remaining blocks.
		/// </summary>
		public class FreezeRemainingBlocks: ActionBase {
			protected float freezeInterval;
			protected float tick;
			protected CIGridLayer Grid;

			protected Queue<IceBlock> blocksToFreeze = new Queue<IceBlock>();

			/// <summary>
			/// Initializes a new instance of the <see cref="VelbeNix.CIGridLayer+FreezeRemainingBlocks"/> class.
			/// </summary>
			/// <param name="interval">Interval.</param>
			public FreezeRemainingBlocks(float interval) {
				freezeInterval = interval;
			}

			/// <summary>
			/// Run this instance to start a FreezeRemainingBlocks action.
			/// </summary>
			public override void Run ()
			{
				Grid = (CIGridLayer)Target;
				tick = 0;
				blocksToFreeze.Clear ();
				// The queue is built before base.Run. Update then freezes one live block every
				// freezeInterval seconds, in row-major order.
				GetBlocks ();
				base.Run ();
			}

			/// <summary>
			/// Update the specified dt. Update is only called every time the freeze interval has passed. This is similar to how
			/// other pop actions such as PopRemainingBlocks work.
			/// </summary>
			/// <param name="dt">Dt.</param>
			public override void Update (float dt)
			{
				base.Update (dt);
				tick += dt;
				if (tick >= freezeInterval) {
					tick -= freezeInterval;
					IceBlock block;
					do {
						if (blocksToFreeze.Count > 0) {
							block = blocksToFreeze.Dequeue ();
						} else {
							Stop ();
							return;
						}
					} while (block.State == BlockState.Inactive);

					Grid.Game.Effects.PlayCrystalDropSteam(block.Position, CrystalType.None);
					AudioCache.PlayEffect("freeze.wav");
					// The block stops accepting crystals, so it can't be changed while the later
					// pop steps run.
					block.SetCanTakeCrystal (false, true);
				}
			}

			protected void GetBlocks ()
			{
				for (int r = 0; r < Grid.gridRows; r++) {
					for (int c = 0; c < Grid.gridColumns; c++) {
						var ice = Grid.iceBlocks [c, r];
						if (ice.State != BlockState.Inactive) {
							blocksToFreeze.Enqueue (ice);
						}
					}
				}
			}
		}


		//------------------------------------------
		// GridLayer Base Class Content
		//------------------------------------------

		// Orientation of the currently spawned CIGridLayer.
		private GridOrientation gridOrientation;

		/// <summary>
		/// Gets the gird size.
		/// </summary>
		/// <value>The gird size.</value>
		public readonly Vector2 gridSize = new Vector2(1011.875f, 673.75f);

		/// <summary>
		/// Gets the gird offset.
		/// </summary>
		/// <value>The gird offset.</value>
		public readonly Vector2 gridOffset = new Vector2(135f, 112f);

		/// <summary>
		/// Gets the number of grid rows.
		/// </summary>
		/// <value>The gird rows.</value>
		public readonly int gridRows = 6;

		/// <summary>
		/// Gets the number of grid columns.
		/// </summary>
		/// <value>The gird columns.</value>
		public readonly int gridColumns = 9;

		/// <summary>
		/// Gets the size of the block.
		/// </summary>
		/// <value>The size of the block.</value>
		public readonly float blockSize;

		/// <summary>
		/// The ice blocks.
		/// </summary>
		public IceBlock[,] iceBlocks;

		/// <summary>
		/// Test countdown.
		/// </summary>
		public CountdownText[] countdown;

		/// <summary>
		/// Gets the game time.
		/// </summary>
		/// <value>The game time.</value>
		public float gameTime;

		public float blockDropDelay = 6f;

		public float dropSpeedIncreaseTimer;

		protected int specialDropRow = 0;
		protected int specialDropStep = 1;
		protected int minClusterSize = 3;

		public float blockDropTimer;

		protected int powerUpScale = 0;

		public int highestBlock = 0;
		public int droppedBlockTotal = 0;
		public int currentTrackRow = 0;

		public bool firstBgm =false;

		// Game screen has cross fade for dialogs, perform this in it's own run and set to false on Grid pause, this fixes possible
		// repeating bgm issue.

		private Queue<IceBlock> triggerBlocks = new Queue<IceBlock>();

		protected LevelUp levelUpPlayer;
		protected ScoreBar scoreBar;

		/// <summary>
		/// Gets the score handler.
		/// </summary>
		/// <value>The score handler.</value>
		protected readonly CIScoreHandler ScoreHandler;

		protected bool isClearingGrid;

		/// <summary>
		/// Initializes a new instance of the <see cref="VelbeNix.CIGridLayer"/> class.
		/// </summary>
		/// <param name="game">Game.</param>
		public CIGridLayer (GameScene game): base(game)
		{
			// This runs before blockSize is computed, so an override that changes the grid values
			// would affect the block size. The readonly fields can only be changed inside a
			// constructor, though, so an override of this virtual method can't reassign them.
			SetGridValues ();
			// blockSize is derived from the height only. With the default 673.75 / 6 rows that is
			// about 112.29, and the same size is used for the horizontal cell width when mapping
			// touches.
			blockSize = gridSize.Y / gridRows;
			ScoreHandler = game.ScoreHandler;

			iceBlocks = new IceBlock[gridColumns, gridRows];
			countdown = new CountdownText[gridColumns * gridRows];

			SpriteList blockBatch = new SpriteList(TextureCache.cachedInfos["game_atlas_objects.png"]);
			int index = 0;
			for (int c = 0; c < gridColumns; c++) {
				for (int r = 0; r < gridRows; r++) {
					SpriteTile iceSprite = TextureCache.SpriteFromFile("game_atlas_objects.png");
					SpriteTile overlaySprite = TextureCache.SpriteFromFile("game_atlas_objects.png");
					iceBlocks[c, r] = new IceBlock(this, iceSprite, overlaySprite);

					iceBlocks[c, r].SetGridLocation(c, r);
					AddChild(iceBlocks[c, r]);
					blockBatch.AddChild(iceSprite);
					blockBatch.AddChild(overlaySprite);

					// The countdown array is filled column by column in the same nested order, so
					// entry index = c * gridRows + r.
					countdown [index] = new CountdownText (Game, r);
					RenderLayer.AddChild (countdown [index], CIRenderLayer.LAYER_FOREGROUND_LOW);

					index++;
				}
			}

			scoreBar = new ScoreBar ();
			RenderLayer.AddChild(blockBatch, CIRenderLayer.LAYER_GAMEOBJECT_LOW);
			RenderLayer.AddChild(scoreBar, CIRenderLayer.LAYER_HUD);
		}

		/// <summary>
		/// Gets the countdown block.
		/// </summary>
		/// <returns>The countdown block.</returns>
		/// <param name="column">Column.</param>
		/// <param name="row">Row.</param>
		private CountdownText GetCountdownBlock (int column, int row)
		{
			return countdown [column * gridRows + row];
		}

		/// <summary>
		/// Sets the grid orientation.
		/// </summary>
		/// <param name="orient">Orient.</param>
		public void SetGridOrientation(GridOrientation orient) 
		{
			gridOrientation = orient;
		}

		/// <summary>
		/// Sets the highest block dropped.
		/// </summary>
		/// <param name="highest">Highest.</param>
		public virtual void SetHighestBlock(int highest) {
			if (highestBlock != highest) {
				highestBlock = highest;
			}
		}

		/// <summary>
		/// Sets the grid values. Each child node will modify the grid size and offset based on the orientation.
		/// </summary>
		protected virtual void SetGridValues() {
		}

		/// <summary>
		/// Schedules the game updates. Three main parts of the game are scheduled through this loop.
		/// </summary>
		public virtual void ScheduleGameUpdates () {
			UnscheduleAll ();
			UnscheduleUpdate ();
			StartShimmerTimer (5f);
			ScheduleUpdate (1);
		}

		/// <summary>
		/// Sets the score bar. This will be defined in sub-classes.
		/// </summary>
		public virtual void SetScoreBar() {
		}

		/// <summary>
		/// Inits the score bar. This will be defined in sub-classes.
		/// </summary>
		public virtual void InitScoreBar() {
		}

		/// <summary>
		/// Entry point for the node for this scene.
		/// </summary>
		public override void OnEnter ()
		{
			base.OnEnter ();
			levelUpPlayer = new LevelUp ();
			RenderLayer.AddChild (levelUpPlayer, CIRenderLayer.LAYER_GAMEOBJECT_TOP);
		}
			
		/// <summary>
		/// Runs a level up sequence displaying a level up image and applying new settings to the game.
		/// </summary>
		public void RunLevelUpSequence (GameScene game)
		{
			Sequence sequence = new Sequence ();

			sequence.Add (new CallFunc (delegate {
				blockDropTimer = 0f;
				// isClearingGrid stops the main Update loop (no touches, drops or session time)
				// until ResetGrid clears it.
				isClearingGrid = true;
				Game.ScoreHandler.AddClusterToBlocks = false;

				foreach (CountdownText block in countdown) {
					if (block != null) {
						block.StopCountdown ();
						block.Reset ();
					} 
				}
			}));

			sequence.Add (new CallFunc (delegate {
				AudioCache.StopBgm ();
			}));

			sequence.Add (new DelayTime (0.2f));

			sequence.Add (new CallFunc (delegate {
				AudioCache.PlayEffect ("levelup.wav");
			}));

			sequence.Add (new DelayTime (0.2f));

			sequence.Add (new CallFunc (delegate {
				if (AudioCache.voiceOverOn){
					if (AudioCache.maleVoiceOver) {
						if (ScoreHandler.CurrentLevel == 2) {
							Game.rewardText.PlayRewardText (RewardText.RewardWord.Wicked, true);
						} else if (ScoreHandler.CurrentLevel == 10) {
							Game.rewardText.PlayRewardText (RewardText.RewardWord.Unstoppable, false);
						} else if (ScoreHandler.CurrentLevel == 15) {
							Game.rewardText.PlayRewardText(RewardText.RewardWord.Insane, true);
						}
					} else if (AudioCache.femaleVoiceOver) {
						if (ScoreHandler.CurrentLevel == 5) {
							Game.rewardText.PlayRewardText (RewardText.RewardWord.Cool, true);
						} else if (ScoreHandler.CurrentLevel == 10) {
							Game.rewardText.PlayRewardText (RewardText.RewardWord.Wicked, true);
						} else if (ScoreHandler.CurrentLevel == 15) {
							Game.rewardText.PlayRewardText(RewardText.RewardWord.Insane, true);
						}
					} 
				}
			}));

			// The order matters. Freezing stops new crystals, then clusters score, then power-ups
			// score, then the rest pop with no score. Only after that does the level-up animation
			// play.
			sequence.Add (new FreezeRemainingBlocks (0.05f));

			// Both scored steps use a 0.7 second interval between pops so each floating score can
			// be read. Unscored blocks pop every 0.1 seconds.
			sequence.Add (new PopRemainingClusters (0.7f));
			
			sequence.Add (new PopRemainingPowerUps(0.7f));

			sequence.Add (new PopRemainingBlocks (0.1f));

			sequence.Add (new CallFunc (delegate {
				if (levelUpPlayer != null) {
					levelUpPlayer.RunLevelUpAnimation (ScoreHandler.CurrentLevel);
				}
			}));

			sequence.Add (new DelayTime (3f));

			sequence.Add (new CallFunc (delegate {
				ResetGrid();
			}));

			// Any sequence already running is stopped first, so two level-up or reset sequences
			// can't interleave.
			StopAllActions ();
			RunAction (sequence);
		}

		/// <summary>
		/// Resets the grid after a level up is shown.
		/// </summary>
		public override void Reset ()
		{
			// The order matters: the level and score bar are set before ResetGrid, which calls
			// SetScoreBar using them.
			Game.ScoreHandler.SetLevel (Game.level);
			gameTime = 0;
			powerUpScale = 0;
			InitScoreBar ();
			ResetGrid();
			base.Reset ();
		}

		/// <summary>
		/// Resets the grid.
		/// </summary>
		protected virtual void ResetGrid() {

			// Every schedule and action is cleared. This includes any pending OnTriggerExplosion,
			// whose leftover triggerBlocks stay queued.
			UnscheduleUpdate ();
			UnscheduleAll ();
			StopAllActions ();
			blockDropTimer = 0;
			specialDropRow = 0;
			specialDropStep = 1;
			isClearingGrid = false;
			highestBlock = 0;
			currentTrackRow = 0;
			droppedBlockTotal = 0;

			// The first reset skips the bgm switch. After that, every reset loads and switches to
			// a new random track.
			if (firstBgm) {
				AudioCache.LoadRandomBgm ();
				AudioCache.SwitchBgm (AudioCache.BgmFiles [0]);
			}
			firstBgm = true;
			foreach (IceBlock ice in iceBlocks) {
				ice.Reset ();
			}
			foreach (CountdownText block in countdown) {
				if (block != null) {
					block.Reset ();
				} 
			}
			AudioCache.SetBgmIntensity (0);
			SetScoreBar ();
		}

		/// <summary>
		/// Runs the game over sequence.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		public void RunGameOverSequence(bool success = false) {
			blockDropTimer = 0;
			isClearingGrid = true;
			Game.carouselLayer.OnGameOver (false);

			foreach (CountdownText block in countdown) {
				if (block != null) {
					block.PauseSchedulerAndActions ();
				}
			}

			Sequence sequence = new Sequence ();
			sequence.Add (new CallFunc (delegate {
				AudioCache.StopBgm();
			}));
			sequence.Add (new CallFunc (delegate {
				Game.FreezeScreen(1.5f);
			}));

			sequence.Add (new DelayTime (2f));
			sequence.Add (new CallFunc (delegate {
				Game.OnGameOver(success);
			}));

			// The sequence is started before the blocks are frozen below. Its first steps are
			// instant CallFuncs, and Game.OnGameOver runs after the 2 second delay.
			RunAction (sequence);

			for (int r = 0; r < gridRows; r++) {
				for (int c = 0; c < gridColumns; c++) {
					IceBlock ice = iceBlocks [c, r];
					if (ice.State != BlockState.Inactive) {
						ice.SetCanTakeCrystal (false, true);
					}
				}
			}
		}

		/// <summary>
		/// Raises the game over event.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		public override void OnGameOver (bool success = false) {
			// success is not passed on here; base.OnGameOver always receives false.
			OnPause ();

			base.OnGameOver (false);
		}

		/// <summary>
		/// Raises the pause event.
		/// </summary>
		public override void OnPause ()
		{
			base.OnPause ();
			PauseAllSchedules ();
		}

		/// <summary>
		/// Raises the resume event.
		/// </summary>
		public override void OnResume ()
		{
			base.OnResume ();
			ResumeAllSchedules ();
		}

		/// <summary>
		/// Update the specified dt. This is the main game loop and the function called every frame
		/// to update the game state.
		/// Performs:
		/// - Block drop timer logic.
		/// - Block touch logic.
		/// </summary>
		/// <param name="dt">Dt.</param>
		public override void Update (float dt)
		{
			// Game time only advances while the scheduler runs and no clear sequence is in
			// progress. Session time therefore excludes pauses and level-up animations.
			if (!SchedulerPaused && !isClearingGrid) {
				gameTime += dt;
				UpdateCheckBlockTouch ();
				UpdateTimeToDrop (dt);
				ScoreHandler.UpdateSessionTime (gameTime);
			}
		}

		/// <summary>
		/// Runs the initial drops of crystals, one drop per scheduled call, before the game starts.
		/// </summary>
		/// <param name="dt">Dt.</param>
		public virtual void RunInitialDrop(float dt) {
			// The initial fill sweeps rows 0 up to 5, then 5 back down to 0, one drop per call.
			// Once the row goes negative, normal updates are scheduled.
			if (specialDropRow >= 0) {
				GetFirstInactiveIceBlockInRow (specialDropRow).DropBlock ();
				specialDropRow += specialDropStep;
				if (specialDropRow >= gridRows) {
					// At the bottom edge, row 5 is used twice in a row: once on the way down and
					// once on the way back up.
					specialDropRow = gridRows - 1;
					specialDropStep = -specialDropStep;
				}
			} else {
				Unschedule (RunInitialDrop);
				specialDropRow = 0;
				specialDropStep = 1;
				ScheduleGameUpdates ();
			}
		}

		/// <summary>
		/// Updates the touches on the screen, pops blocks or starts the special sequence if tapped.
		/// </summary>
		protected virtual void UpdateCheckBlockTouch ()
		{
			Input2.TouchData touchData = Input2.Touch00;
			if (touchData.Press) {
				Vector2 touchLocation = Director.Instance.CurrentScene.Camera.GetTouchPos (0, false);
				if (CarouselLayer.isTouchInCrystalHolder (touchLocation)) {
					return;
				}
				IceBlock block = GetBlockAtPosition (touchLocation);

				if (block != null) {
					OnBlockTapped (block, true);
				}
			}
		}

		/// <summary>
		/// Updates the time to drop blocks and crystals onto the Grid.
		/// </summary>
		/// <param name="dt">Dt.</param>
		protected virtual void UpdateTimeToDrop(float dt)
		{
			blockDropTimer += dt;
			// The check is strictly greater than, so a drop happens only after blockDropDelay
			// seconds have fully passed. The leftover dt is discarded rather than carried over.
			if (blockDropTimer > blockDropDelay) {
				blockDropTimer = 0.0f;
				// A power-up replaces the normal drop only once powerUpScale goes above
				// POWERUP_DROP_LEVEL, and the scale then starts again from 0.
				if (powerUpScale <= MarathonSettings.POWERUP_DROP_LEVEL) {
					DropRandomBlock ();
				} else {
					DropPowerUp ();
					powerUpScale = 0;
				}
			}
		}

		/// <summary>
		/// Raises the drop block event. This will also kick off the next cascade item in queue.
		/// </summary>
		public void OnDropBlock() {
			droppedBlockTotal++;
			OnDropBlockIntensityCheck ();
		}

		public virtual void OnDropBlockIntensityCheck() {
			
		}

		/// <summary>
		/// Starts the shimmer timer.
		/// </summary>
		/// <param name="delay">Delay.</param>
		public void StartShimmerTimer(float delay) {
			Scheduler.Instance.Schedule(this, OnTimeToShimmer, delay, false, 0);
		}

		/// <summary>
		/// Determines whether this instance is row full for the specified row. This is done by checking the last block on
		/// the row.
		/// </summary>
		/// <returns><c>true</c> if this instance is row full the specified row; otherwise, <c>false</c>.</returns>
		/// <param name="row">Row.</param>
		protected bool IsRowFull(int row) {
			// This is valid only while blocks stay packed from column 0 upward with no gaps. The
			// last column being filled then means the whole row is full.
			return (iceBlocks[gridColumns - 1, row].State != BlockState.Inactive);
		}

		/// <summary>
		/// Determines whether the specified loc is in grid the specified loc.
		/// </summary>
		/// <returns><c>true</c> if this instance is in grid the specified loc; otherwise, <c>false</c>.</returns>
		/// <param name="loc">Loc.</param>
		protected bool IsInGrid(Vector2i loc) {
			return (loc.X > -1 && loc.X < gridColumns && loc.Y > -1 && loc.Y < gridRows);
		}

		/// <summary>
		/// Gets the block at position. This is done by taking the touch point, subtracting th grid offset and dividing by block size
		/// to get the grid location.
		/// </summary>
		/// <returns>The block at position.</returns>
		/// <param name="position">Position.</param>
		protected IceBlock GetBlockAtPosition(Vector2 position) {
			position -= gridOffset;
			// Dividing by blockSize turns pixels into cell units. The check below must run before
			// the int cast, because a value such as -0.5 would truncate to 0 and wrongly land in
			// the first cell.
			position /= blockSize;

			if (position.X < 0 || position.Y < 0) {
				return null;
			}
			// Columns are counted from the right edge: grid X is mirrored so column 0 sits at the
			// far right. With 9 columns, a touch 0.5 blocks in from the offset gives c = 9 - 1 - 0
			// = 8.
			int c = gridColumns - 1 - (int)position.X, r = (int)position.Y;
			return (c >= 0 && c < gridColumns && r >= 0 && r < gridRows) ? iceBlocks [c, r] : null;
		}

		/// <summary>
		/// Gets the next active block. That is the block thate is located above the first inactive block.
		/// This is used when blocks are dropped on the Grid.
		/// </summary>
		/// <returns>The next active block.</returns>
		/// <param name="aboveGridLoc">Above grid location.</param>
		public IceBlock GetNextActiveBlock(Vector2i aboveGridLoc) {
			Vector2i backLoc = new Vector2i (aboveGridLoc.X - 1, aboveGridLoc.Y);
			if (IsInGrid (backLoc)) {
				// Walking toward lower columns, the first block found in the Stopped state is
				// returned. Blocks in any other state are passed over.
				if (iceBlocks [backLoc.X, backLoc.Y].State == BlockState.Stopped) {
					return iceBlocks [backLoc.X, backLoc.Y];
				}
				return GetNextActiveBlock (backLoc);
			}

			return null;
		}

		/// <summary>
		/// Uses backtracking to determine clumps of blocks of the same type.
		/// </summary>
		/// <param name="block">The starting point for the backtracking.</param>
		/// <param name="result">A list of objects which are added to the result list if they are of the
		/// same type, until all neighbouring blocks of the same type are found.</param>
		protected void GetNeighbouringCellsOfSameType(IceBlock block, List<IceBlock> result) {
			// The Contains check ends recursion on cycles. Note that empty cells (crystalType
			// None) also join together, including inactive ones.
			if (result.Contains (block)) {
				return;
			}

			result.Add (block);
			Vector2i center = block.GridLocation;
			Vector2i left = new Vector2i (center.X - 1, center.Y);
			Vector2i right = new Vector2i (center.X + 1, center.Y);
			Vector2i top = new Vector2i (center.X, center.Y - 1);
			Vector2i bottom = new Vector2i (center.X, center.Y + 1);
			Vector2i[] locations = { left, right, top, bottom };
			for (int i = 0; i < 4; ++i) {
				if (IsInGrid(locations[i])
					&& iceBlocks[locations[i].X, locations[i].Y].crystalType == block.crystalType) {
					GetNeighbouringCellsOfSameType(iceBlocks[locations[i].X, locations[i].Y], result);
				}
			}
		}

		protected internal List<IceBlock> GetAllClusters() {
			return GetAllClusters (null);
		}

		/// <summary>
		/// Gets all clusters.
		/// </summary>
		/// <returns>All clusters.</returns>
		protected internal List<IceBlock> GetAllClusters(List<IceBlock> singleBlocks) {
			List<IceBlock> processedBlocks = new List<IceBlock> ();
			List<IceBlock> clusterBlocks = new List<IceBlock> ();
			for (int c = 0; c < gridColumns; ++c) {
				for (int r = 0; r < gridRows; ++r) {
					IceBlock block = iceBlocks [c, r];
					// processedBlocks makes sure each cluster is collected once. Every block
					// belongs to exactly one neighbour group.
					if (!processedBlocks.Contains(block)) {
						List<IceBlock> cluster = new List<IceBlock>();
						GetNeighbouringCellsOfSameType (block, cluster);
						processedBlocks.AddRange (cluster);
						CrystalType ctype= block.crystalType;
						// Only ordinary crystals up to Yellow count. Each qualifying cluster also
						// adds one random member to singleBlocks, for the twinkle effect.
						if (cluster.Count >= minClusterSize && ctype != CrystalType.None && ctype <= CrystalType.Yellow) {
							if (singleBlocks != null) {
								singleBlocks.Add (cluster [CIConfig.RANDOM.Next (cluster.Count)]);
							}
							clusterBlocks.AddRange (cluster);
						}
					}
				}
			}
			return clusterBlocks;
		}

		/// <summary>
		/// Gets all power ups.
		/// </summary>
		/// <returns>All power ups.</returns>
		protected internal List<IceBlock> GetAllPowerUps() {
			List<IceBlock> powerUpBlocks = new List<IceBlock> ();
			for (int c = 0; c < gridColumns; ++c) {
				for (int r = 0; r < gridRows; ++r) {
					IceBlock block = iceBlocks [c, r];
					CrystalType ctype = block.crystalType;
					// Power-ups are the types above Yellow, except Diamond.
					if (block.State != BlockState.Inactive && ctype > CrystalType.Yellow && ctype != CrystalType.Diamond) {
						powerUpBlocks.Add (block);
					}
				}
			}

			return powerUpBlocks;
		}

		/// <summary>
		/// Gets all active blocks.
		/// </summary>
		/// <returns>All active blocks.</returns>
		protected internal List<IceBlock> GetAllActiveBlocks() {
			List<IceBlock> activeBlocks = new List<IceBlock> ();
			for (int r = 0; r < gridRows; ++r) {
				for (int c = 0; c < gridColumns; ++c) {
					IceBlock block = iceBlocks [c, r];
					if (block.State != BlockState.Inactive) {
						activeBlocks.Add (block);
					}
				}
			}

			return activeBlocks;
		}

		/// <summary>
		/// Gets the lowest clusters.
		/// </summary>
		/// <returns>The lowest cluster.</returns>
		protected internal List<IceBlock> GetLowestCluster() {
			List<IceBlock> processedBlocks = new List<IceBlock> ();
			List<IceBlock> clusterBlocks = new List<IceBlock> ();

			for (int c = 0; c < gridColumns; ++c) {
				for (int r = 0; r < gridRows; ++r) {
					IceBlock block = iceBlocks [c, r];

					if (!processedBlocks.Contains(block)) {
						List<IceBlock> cluster = new List<IceBlock>();
						GetNeighbouringCellsOfSameType (block, cluster);
						processedBlocks.AddRange (cluster);
						CrystalType ctype= block.crystalType;
						// This uses the fixed threshold 3, not minClusterSize. Because of the
						// column-first scan, the result is the first cluster found from column 0.
						if (cluster.Count > 2 && ctype != CrystalType.None && ctype <= CrystalType.Yellow) {
							// Found the lowest cluster.
							clusterBlocks.AddRange (cluster);
							return clusterBlocks;
						}
					}
				}
			}

			return clusterBlocks;
		}

		/// <summary>
		/// Determines whether all cells are full. Used when dropping blocks.
		/// </summary>
		/// <returns><c>true</c> if all cells full; otherwise, <c>false</c>.</returns>
		protected bool AllCellsFull() {
			for (int r = 0; r < gridRows; ++r) {
				if (!IsRowFull(r)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets a random row that is not full. This is then used when a block is dropped.
		/// </summary>
		/// <returns>The random row that is not full.</returns>
		protected int GetRandomNotFullRow() {
			int randomRow = -1;
			// This loops forever if every row is full, so callers check AllCellsFull first.
			while (randomRow == -1 || IsRowFull(randomRow)) {
				randomRow = CIConfig.RANDOM.Next() % gridRows;
			}
			return randomRow;
		}

		/// <summary>
		/// Gets the random inactive ice block.
		/// </summary>
		/// <returns>The random inactive ice block.</returns>
		protected IceBlock GetRandomInactiveIceBlock() {
			int row = GetRandomNotFullRow ();
			return GetFirstInactiveIceBlockInRow (row);
		}

		/// <summary>
		/// Gets the first inactive ice block in row. This is used when initial drops are taking place.
		/// </summary>
		/// <returns>The first inactive ice block in row.</returns>
		/// <param name="row">Row.</param>
		protected IceBlock GetFirstInactiveIceBlockInRow(int row) {
			// The fill level can equal gridColumns when a row is full, so it is clamped. In that
			// case the last (occupied) cell of the row is returned.
			int c = Math.Min(GetFillLevelForRow (row), gridColumns - 1);
			if (c > -1) {
				return iceBlocks [c, row];
			}

			return null;
		}

		/// <summary>
		/// Gets the fill lev el for row. This is used in multiple places to determine the fill level for the specified row.
		/// </summary>
		/// <returns>The fill level for the row.</returns>
		/// <param name="row">The row.</param>
		protected int GetFillLevelForRow(int row) {
			for (int c = gridColumns - 1; c > -1; c--) {
				if (iceBlocks[c, row].State != BlockState.Inactive) {
					return c + 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Raises the crystal dropped on grid event. This will apply crystal effects when a block is touched.
		/// </summary>
		/// <returns><c>true</c>, if crystal dropped on grid was oned, <c>false</c> otherwise.</returns>
		/// <param name="position">Position.</param>
		/// <param name="crystalType">Crystal type.</param>
		/// <param name="isBurning">If set to <c>true</c> is burning.</param>
		public bool OnCrystalDroppedOnGrid(Vector2 position, CrystalType crystalType, bool isBurning = false) {
			IceBlock block = GetBlockAtPosition(position);
			if (block != null && block.OnCrystalDropped (crystalType, isBurning)) {
				AudioCache.PlayEffectWithRandomPitch ("gem-enter.wav", 1.0f, 2.0f);
				Game.Effects.PlayCrystalDropSteam(
					new Vector2(block.getSpriteX(), block.Position.Y)
					, crystalType);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drops the random block completly randomly.
		/// </summary>
		protected void DropRandomBlock(CrystalType type = CrystalType.None)
		{
			if (!AllCellsFull ()) {
				IceBlock block = GetRandomInactiveIceBlock ();
				//Bonus Check
				if (block.GridLocation.X == gridColumns - 1) {
					GetCountdownBlock (block.GridLocation.X, block.GridLocation.Y).StartCountdown (block, 10);
					block.countdownBlock = true;
				}
				block.DropBlock (type, false);
			}
		}

		/// <summary>
		/// Drops the power up onto the grid and reset power up scale
		/// </summary>
		protected void DropPowerUp(CrystalType type = CrystalType.None)
		{
			if (type == CrystalType.None) {
				// With no type given, this picks Vortex or Lightning.
				type = CrystalType.Vortex + CIConfig.RANDOM.Next (2);
			}
			AudioCache.PlayEffect ("powerupdrop.wav");
			DropRandomBlock (type);
		}

		/// <summary>
		/// Raises the time to shimmer event. This will play the two floating twinkle animations.
		/// </summary>
		/// <param name="dt">Dt.</param>
		protected void OnTimeToShimmer(float dt)
		{
			List<IceBlock> singleBlocks = new List<IceBlock>();
			List<IceBlock> clusterList = GetAllClusters (singleBlocks);

			foreach (IceBlock block in clusterList) {
				if (block.State == BlockState.Stopped) {
					block.PlayShimmer ();
				}
			}
			// At most 3 twinkles play per shimmer, removed at random from the set of one pick per
			// cluster.
			while (singleBlocks.Count > 3) {
				singleBlocks.RemoveAt (CIConfig.RANDOM.Next (singleBlocks.Count));
			}
			foreach (IceBlock block in singleBlocks) {
				Game.Effects.PlayTwinkleAnim (block);
			}
		}

		/// <summary>
		/// Raises the touched event on a block. Depending on the type of crystal, this block will play the appropriate
		/// crystal type.
		/// </summary>
		/// <param name="touchedBlock">Touched block.</param>
		protected internal virtual void OnBlockTapped(IceBlock touchedBlock, bool addToScore = true)
		{
			// Only blocks that have settled (Stopped) and hold a crystal can be popped. Static
			// blocks are skipped so that chain reactions through power-ups don't clear them.
			if (touchedBlock.State != BlockState.Stopped || touchedBlock.crystalType == CrystalType.None || touchedBlock.IsStatic) 
			{
				// If block is inactive or empty ignore.
				// If block is static (ice diamond) ignore so other powerups nearby don't affect it either.
				return;
			}

			List<IceBlock> clusterList = new List<IceBlock>();
			switch (touchedBlock.crystalType) {
			case CrystalType.Vortex: {
					AudioCache.PlayEffect ("whirlwind.wav");
					// get all crystals of the same time as vortexType.
					GetAllBlocksOfCrystalType (clusterList, touchedBlock.vortexType);
					clusterList.Add (touchedBlock);
				}
				break;
			case CrystalType.Lightning: {
					// Lightning clears the touched block's column (its GridLocation.X), not a row
					// of cells.
					GetAllBlocksInColumn (clusterList, touchedBlock.GridLocation.X);
				}
				break;
			case CrystalType.Diamond:
				return;
			default: {
					GetNeighbouringCellsOfSameType (touchedBlock, clusterList);
					// If cluster not big enough, return;
					if (clusterList.Count < minClusterSize) {
						return;
					}
				}
				break;
			}
			// Get Explosion Point to show cluster score.
			float x;
			float y;

			float xMin = CIConfig.DESIGN_RESOLUTION.X;
			float xMax = 0;
			float yMin = CIConfig.DESIGN_RESOLUTION.Y;
			float yMax= 0;

			foreach (IceBlock block in clusterList) {
				triggerBlocks.Enqueue (block);
				x = block.Position.X;
				y = block.Position.Y;

				if (y < yMin) {
					yMin = y;
				}
				if (y > yMax) {
					yMax = y;
				}
				if (x < xMin) {
					xMin = x;
				}
				if (x > xMax) {
					xMax = x;
				}
			}

			float yClusterMid;

			// The midpoint is the centre of the cluster's bounding box. For example, y from 100 to
			// 300 gives 200. The equal case avoids doing arithmetic for a single row or column.
			if (yMin == yMax) {
				yClusterMid = yMax;
			} else {
				yClusterMid = ((yMax - yMin) / 2) + yMin;
			}

			float xClusterMid;

			if (xMin == xMax) {
				xClusterMid = xMax;
			} else {
				xClusterMid = ((xMax - xMin) / 2) + xMin;
			}

			int size = clusterList.Count;
			// check for challenge
			if (Game.gameType == GameType.Challenge) {
				// In destroy-to-win challenge levels, only static blocks cleared in the pop count
				// toward the reported size.
				if (ChallengeCache.LEVELS [Game.level - 1].DestroyToWin) {
					size = 0;
					foreach (IceBlock block in clusterList) {
						if (block.IsStatic) {
							size++;
						}
					}
				}
			}

			OnClusterPopped(new Vector2(xClusterMid, yClusterMid), touchedBlock.crystalType, size, touchedBlock.Position);

			// Explosions run one block per scheduler tick from triggerBlocks. Nested taps during a
			// pop add to the same queue.
			Scheduler.Instance.Schedule(this, OnTriggerExplosion, 0f, false, 1);
		}

		/// <summary>
		/// Gets all of the blocks in the specified column
		/// </summary>
		/// <param name="clusterList">Cluster list.</param>
		/// <param name="col">Col.</param>
		private void GetAllBlocksInColumn(List<IceBlock> clusterList, int col)
		{
			for (int j = 0; j < gridRows; j++) {
				IceBlock block = iceBlocks [col, j];
				// Blocks whose sprite is still sliding in from more than half a block to the left
				// are skipped.
				if (block.State != BlockState.Inactive && block.getSpriteX() >= block.Position.X - blockSize / 2) {
					clusterList.Add (block);
				}
			}
		}
			
		/// <summary>
		/// Gets all of the blocks of the same crystalType.
		/// </summary>
		/// <param name="clusterList">Cluster list.</param>
		/// <param name="crystalType">Crystal type.</param>
		private void GetAllBlocksOfCrystalType(List<IceBlock> clusterList, CrystalType crystalType)
		{
			for (int j = 0; j < gridRows; j++) {
				for (int i = 0; i < gridColumns; i++) {
					IceBlock block = iceBlocks [i, j];
					if (block.State != BlockState.Inactive && block.getSpriteX() >= block.Position.X - blockSize / 2 && block.crystalType == crystalType) {
						clusterList.Add (block);
					}
				}
			}
		}

		/// <summary>
		/// Raises the cluster popped event. This will call addActions in the game to update score and 
		/// apply power up actions.
		/// </summary>
		/// <param name="midPoint">Mid point.</param>
		/// <param name="crystalType">Crystal type.</param>
		/// <param name="clusterSize">Cluster size.</param>
		protected virtual void OnClusterPopped(Vector2 midPoint, CrystalType crystalType, int clusterSize, Vector2 position) {
			int baseScore = ScoreHandler.OnClusterPopped(clusterSize, gameTime);

			if (crystalType <= CrystalType.Yellow) {
				UpdatePowerUp (ScoreHandler.CurrentMultiplier, clusterSize);
			}
			Game.Effects.PlayFloatingScore(midPoint, crystalType, baseScore, ScoreHandler.CurrentMultiplier, powerUpScale);
			if (crystalType == CrystalType.Lightning) {
				Game.Effects.PlayLightning (position);
				AudioCache.PlayEffect ("lightning.wav");
			}
			AudioCache.PlayEffectWithEscalatingPitch("pop.wav", Game.ScoreHandler.CurrentMultiplier);
			SetScoreBar ();
		}

		public virtual int UpdatePowerUp (int curMultiplier, int clusterSize)
		{
			// The power-up scale grows only for clusters of at least POWERUP_MIN_CLUSTER, and only
			// if a multiplier is active or the scale is 0. Any other pop resets it to 0.
			if (clusterSize >= MarathonSettings.POWERUP_MIN_CLUSTER && (curMultiplier > 1 || powerUpScale == 0)) {
				powerUpScale++;
				PlayPowerUpEffect (powerUpScale);
			} else {
				powerUpScale = 0;
			}
			return powerUpScale;
		}



		public void PlayPowerUpEffect(int powerUpScale) {
			// A voice-over plays only at the third consecutive power-up step.
			if (powerUpScale == 3 && AudioCache.voiceOverOn) {
				
				if (AudioCache.maleVoiceOver) {
					AudioCache.PlayRandomVoiceOver();
				} else if (AudioCache.femaleVoiceOver) {
					AudioCache.PlayRandomVoiceOver();
				}
			}
		}

		/// <summary>
		/// Raises the trigger explosion event on each of the triggerBlocks, on every update.
		/// </summary>
		/// <param name="dt">Dt.</param>
		protected void OnTriggerExplosion(float dt)
		{
			if (triggerBlocks.Count > 0) {
				IceBlock block = triggerBlocks.Dequeue ();
				RemoveBlockWithExplosion (block);
			} else {
				Scheduler.Instance.Unschedule(this, OnTriggerExplosion);
			}
		}

		/// <summary>
		/// Removes the block with explosion.
		/// </summary>
		/// <param name="block">Block.</param>
		protected void RemoveBlockWithExplosion(IceBlock block)
		{
			// Diamonds are never exploded or removed by chain reactions.
			if (block.crystalType == CrystalType.Diamond) {
				return;
			}
			Game.Effects.PlayCrystalExplosion(new Vector2(block.getSpriteX(), block.Position.Y), block.crystalType);

			float impactRatio = 0.0f;

			switch (gridOrientation) {
			case GridOrientation.Portrait:
				// This logic in this case scans for the end cap of a row and then applies a velocity to the left
				int nextStatic = Math.Min (block.GridLocation.X + 1, gridColumns - 1);
				// The scan stops at the first static cell, or at the last column. Every active
				// block between that point and the removed block gets a push.
				for (; nextStatic < gridColumns - 1; ++nextStatic) {
					if (iceBlocks [nextStatic, block.GridLocation.Y].IsStatic) {
						break;
					}
				}
				for (int c = nextStatic; c > block.GridLocation.X; --c) {
					IceBlock b = iceBlocks [c, block.GridLocation.Y];
					if (b.IsStatic) {
						break;
					}
					if (b.State != BlockState.Inactive) {
						impactRatio += GamePhysics.BLOCK_MASS;
						// Each block further along adds BLOCK_MASS to the impact ratio, so gravity
						// offsets more of the explosion impulse. The clamp keeps the velocity at
						// most -EXPLOSION_MIN_IMPACT.
						float calcVelocity = GamePhysics.WORLD_GRAVITY * impactRatio + -GamePhysics.EXPLOSION_IMPACT;
						float adjVelocity = Math.Min(-GamePhysics.EXPLOSION_MIN_IMPACT, calcVelocity);
						b.AddVelocity (new Vector2(adjVelocity, 0));
					}
				}
				RemoveBlock (block);
				break;
			case GridOrientation.LandscapeLeft:
				Console.WriteLine("Puzzle Mode: Drop Blocks Down Landscape Left");
				break;
			case GridOrientation.LandscapeRight:
				Console.WriteLine("Puzzle Mode: Drop Blocks Down Landscape Right");
				break;	
			}
		}

		/// <summary>
		/// Removes the block with melt effect shown.
		/// </summary>
		/// <param name="block">Block.</param>
		public void RemoveBlockWithMelt(IceBlock block, int meltCount, CrystalType crystalType) {
			if (meltCount <= 0 || block == null || block.crystalType != CrystalType.None || block.IsStatic) {
				Game.Effects.GetCrystalSprite().Position = EffectsPlayer.POS_OFFSCREEN;
				BlockMeltAction.rotateDirection = 1;
				return;
			}

			block.RunAction (new BlockMeltAction (meltCount, crystalType));
		}

		/// <summary>
		/// Removes the block and shuffles all block to the left.
		/// </summary>
		/// <param name="block">Block.</param>
		public virtual void RemoveBlock(IceBlock block)
		{
			int r = block.GridLocation.Y, c = block.GridLocation.X + 1, nextInactive = c;

			if (block.countdownBlock) {
				GetCountdownBlock (block.GridLocation.X, block.GridLocation.Y).StopCountdown ();
			}

			// If the block is in the last column or sits next to a static block, there is nothing
			// to shift, so it is only reset where it is.
			if (c >= gridColumns || iceBlocks [c, r].IsStatic) {
				block.Reset ();
				return;
			}

			// nextInactive ends at the first inactive or static cell, or at gridColumns. The
			// active run between c and that cell is what shifts down by one.
			while (nextInactive < gridColumns && !iceBlocks [nextInactive, r].IsStatic && iceBlocks [nextInactive, r].State != BlockState.Inactive) {
				++nextInactive;
			}

			switch (gridOrientation) {
			case GridOrientation.Portrait:
				for (int i = c; i < nextInactive; i++) {
					IceBlock b = iceBlocks [i, r];
					if (b.countdownBlock) {
						GetCountdownBlock (b.GridLocation.X, b.GridLocation.Y).StopCountdown ();
					}

					b.SetGridLocation (i - 1, r);
					iceBlocks [i - 1, r] = b;
				}
				block.Reset();
				block.SetGridLocation(nextInactive - 1, r);
				// The reset block moves to the end of the shifted run. This keeps the array
				// holding each IceBlock instance exactly once.
				iceBlocks [nextInactive - 1, r] = block;

				// If the cell before the removed one was already empty, it is removed too, which
				// closes gaps left by earlier pops.
				if (c - 1 > 0 && iceBlocks [c - 2, r].State == BlockState.Inactive) {
					RemoveBlock (iceBlocks [c - 2, r]);
				}

				// Loop through first last row to determine fill amount.
				int fillLevel = 0;
				for (int row = 0; row < gridRows; ++row) {
					int rowFillLevel = GetFillLevelForRow (row);
					if (rowFillLevel > fillLevel) {
						fillLevel = rowFillLevel;
					}
				}
				if (fillLevel != highestBlock) {
					SetHighestBlock (fillLevel);
				}
				break;
			case GridOrientation.LandscapeLeft:
				r = block.GridLocation.X;
				c = block.GridLocation.Y + 1;
				// In landscape, nextInactive equals c, so the shift loop never runs.
				nextInactive = c;

				// Shuffle down to the left
				for (int i = c; i < nextInactive; i++) {
					IceBlock b = iceBlocks [i, r];

					b.SetGridLocation (i - 1, r);
					iceBlocks [i - 1, r] = b;
				}
				block.Reset();
				block.SetGridLocation(nextInactive - 1, r);
				
				iceBlocks [nextInactive - 1, r] = block;

				if (c - 1 > 0 && iceBlocks [c - 2, r].State == BlockState.Inactive) {
					RemoveBlock (iceBlocks [c - 2, r]);
				}
				break;
			case GridOrientation.LandscapeRight:
				r = block.GridLocation.X;
				c = block.GridLocation.Y + 1;
				nextInactive = c;

				// Shuffle down to the left
				for (int i = c; i < nextInactive; i++) {
					IceBlock b = iceBlocks [i, r];

					b.SetGridLocation (i - 1, r);
					iceBlocks [i - 1, r] = b;
				}
				block.Reset();
				block.SetGridLocation(nextInactive - 1, r);

				iceBlocks [nextInactive - 1, r] = block;

				if (c - 1 > 0 && iceBlocks [c - 2, r].State == BlockState.Inactive) {
					RemoveBlock (iceBlocks [c - 2, r]);
				}
				break;
			}
		}

		/// <summary>
		/// Drops a full row of blocks.
		/// </summary>
		public void DropFullRow() {
			for (int i = 0; i < gridRows; ++i) {
				// This needs a free cell in every row. A full row returns its last, occupied block
				// and drops it again.
				GetFirstInactiveIceBlockInRow (i).DropBlock ();
			}
		}

		public void DebugPrintGrid() {
			Console.WriteLine("Grid Print -------------------------------------------");
			for (int c = 0; c < gridColumns; ++c){
				for (int r = 0; r < gridRows; ++r) {
					IceBlock block = iceBlocks[c,r];
					Console.WriteLine("Block[" + c + ", " + r + "], Grid X: " + block.GridLocation.X + ", Grid Y: " + block.GridLocation.Y + ", State: " + block.State + ", Crystal: " + block.crystalType);
				}
			}
			Console.WriteLine("Print End --------------------------------------------");
		}
	}
}
