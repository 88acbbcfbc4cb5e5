/*
 * Runs one challenge level on top of the shared grid layer. The constructor picks the level's
 * ChallengeConfig and copies its cluster size and drop delay into the grid. OnEnter can build a
 * preset layout and sets the clock. Reset restores the per-run state and starts the
 * column-by-column initial drop after a short delay. Each Update then runs either the
 * diamond-freeze timer or the countdown with its optional survival drain, ending the run through
 * CheckGameOver or RunGameOverSequence. timeRemaining is shared state, read by the HUD timer text
 * and the music-intensity check.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
	public class ChallengeGridLayer : CIGridLayer
	{
		public ChallengeConfig GameConfig { get; private set; }
		
		/// <summary>
		/// Indexed [row, column], while iceBlocks is indexed [column, row], so RunPresetDrop swaps
		/// the indices when copying. It stays null unless the config asks for a preset grid.
		/// </summary>
		private CrystalType[,] presetGrid = null;
		
		private static readonly int POWER_CLUSTER_SIZE = 4;
		private static readonly int SURVIVAL_SCORE_DECREASE = 30;
		
		private float survivalTick = 0.0f;
		private float timeRemaining = 0.0f;
		private int diamondBlockColumn = 0;
		private int curDropCol = 0;
		/// <summary>
		/// Tracks whether the score label is currently red, so the colour change happens once per
		/// crossing of 300 rather than every tick.
		/// </summary>
		private bool scoreLow = false;
		
		public ChallengeGridLayer(GameScene game, int level = 1) : base(game)
		{
			// The level is not range-checked: level 0 or past the end of LEVELS throws an index
			// exception on the next line. OnEnter later looks up the preset layout by
			// ScoreHandler.CurrentLevel.
			ScoreHandler.SetLevel(level);
			GameConfig = ChallengeCache.LEVELS[level -1];
			
			minClusterSize = GameConfig.MinClusterSize;
			blockDropDelay = GameConfig.DropIntervalStart;
		}
		
		public override void OnEnter()
		{
			if (GameConfig.GridPreset)
			{
				List<CrystalType>[] levelRowLists =
					LayoutParser.ParsePuzzleLevel(
						ScoreHandler.CurrentLevel, "challenge_mode_levels.xml"
						);
				
				// The parsed layout must supply at least gridRows lists, each with gridColumns
				// entries, or the copy below throws.
				presetGrid = new CrystalType[gridRows, gridColumns];
				for (int r = 0; r < gridRows; r++)
				{
					for (int c = 0; c < gridColumns; c++)
					{
						presetGrid[r,c] = levelRowLists[r][c];
					}
				}
			}
			
			// Set before the HUD labels so the first timer text shows the full limit, for example
			// 180 s as "3:00".
			timeRemaining = GameConfig.TimeLimit;
			
			Game.HUD.SetDefaultLabelValues(
				"0",
				GetRemainingTimeString()
				);
			base.OnEnter ();
		}
		
		public override void Update (float dt)
		{
			base.Update(dt);
			
			// While paused or clearing the grid, the clock, survival drain and game-over checks
			// all stand still.
			if (SchedulerPaused || isClearingGrid) return;
			
			if (GameConfig.DiamondBlocks)
			{
				// Diamond mode skips the countdown, game-over check and survival drain entirely.
				// Here the timer shows the time to the next freeze.
				UpdateDiamondBlocks(dt);
				Game.HUD.OnTimerUpdate(GetRemainingTimeString());
				return;
			}
			
			float previousTime = timeRemaining;
			// Derived from gameTime rather than decremented. Comparing with the previous value
			// colours the timer red once, on the frame it crosses 30 s, for example going from
			// 30.02 to 29.98.
			timeRemaining = GameConfig.TimeLimit - gameTime;
			if (previousTime > 30.0f && timeRemaining < 30.0f)
			{
				Game.HUD.SetLabelColor(false, Colors.Red);
			}
			
			Game.HUD.OnTimerUpdate(GetRemainingTimeString());
			CheckGameOver();
			
			//Survival Misc
			if (GameConfig.Type == ChallengeType.Survival)
			{
				survivalTick += dt;
				if (survivalTick >= 1.0f)
				{
					// Subtracting 1 rather than zeroing keeps the fractional overshoot, so the
					// drain stays at one tick per second on average.
					survivalTick--;
					ScoreHandler.SubtractFromScore(SURVIVAL_SCORE_DECREASE);
					if (!scoreLow && ScoreHandler.Score <= 300)
					{
						Game.HUD.SetLabelColor(true, Colors.Red);
						scoreLow = true;
					}
					
					// The end comes only once the score goes negative: starting from 1020, 34
					// ticks reach exactly 0 and the 35th gives -30, which is clamped to 0 and ends
					// the run as a loss.
					if (ScoreHandler.Score < 0)
					{
						ScoreHandler.SetScore(0);
						RunGameOverSequence(false);
					}
				}
			}
		}
		
		public override void Reset()
		{
			base.Reset();
			
			// base.Reset runs first. The lines below then restore this layer's clock, counters and
			// per-type rules on top of it.
			timeRemaining = GameConfig.TimeLimit;
			
			survivalTick = 0.0f;
			diamondBlockColumn = 0;
			curDropCol = 0;
			
			if (GameConfig.DiamondBlocks)
			{
				Game.HUD.SetLabelColor(false, Colors.Red);
			}
			else
			{
				Game.HUD.SetLabelColor(false, Colors.White);
			}
			
			if (GameConfig.Type == ChallengeType.BlockCount)
			{
				// In block challenges, clusters add nothing to the score and the HUD goal switches
				// to blocks.
				Game.ScoreHandler.AddClusterToScore = false;
				Game.Goal = GameGoal.Blocks;
			}
			else if (GameConfig.Type == ChallengeType.Survival)
			{
				// This adds to the existing score rather than setting it.
				ScoreHandler.AddToScore(GameConfig.ScoreStart);
				Game.HUD.SetLabelColor(true, Colors.White);
				scoreLow = false;
			}
			
			if (!GameConfig.MeltingBlocksEnabled)
			{
				Game.carouselLayer.SetBurnerEnabled(false);
			}
			
			Sequence resetSeq = new Sequence();
			resetSeq.Add(new DelayTime(0.5f));
			// After 0.5 s, this schedules RunInitialDrop at a 0.2 s interval. The drop unschedules
			// itself once every column is done.
			resetSeq.Add(new CallFunc(() =>
			{
				Scheduler.Instance.Schedule(this,
					RunInitialDrop, 0.2f, false, 1);
			}));
			RunAction( resetSeq );
		}
		
		public override void OnGameOver(bool success = false)
		{
			// The success flag passed in is not forwarded: the base always receives false.
			base.OnGameOver(false);
		}
		
		public override void RunInitialDrop(float dt)
		{
			if (presetGrid != null)
			{
				RunPresetDrop(dt);
			}
			else
			{
				base.RunInitialDrop(dt);
			}
		}
		
		/// <summary>
		/// Drops one preset column per call. Vortex cells become empty but are still marked static,
		/// so they hold a fixed blank cell. None cells are left alone, and the entry sound plays
		/// only for columns that place something.
		/// </summary>
		private void RunPresetDrop(float dt)
		{
			if (curDropCol < gridColumns)
			{
				bool emptyColumn = true;
				for (int i = 0; i < gridRows; i++)
				{
					CrystalType cType = presetGrid[i, curDropCol];
					if (cType != CrystalType.None)
					{
						if (cType == CrystalType.Vortex) cType = CrystalType.None;
						iceBlocks[curDropCol, i].SetCrystalType(cType);
						iceBlocks[curDropCol, i].SetIsStatic(true);
						emptyColumn = false;
					}
				}
				
				if (!emptyColumn)
				{
					AudioCache.PlayEffectWithRandomPitch("gem-enter.wav", 1.0f, 2.0f);
				}
				curDropCol++;
			}
			else
			{
				//unscheduled initial drop
				curDropCol = 0;
				// The call after the last column ends the drop and starts the normal game updates,
				// so a grid of n columns takes n + 1 calls.
				Unschedule(RunInitialDrop);
				ScheduleGameUpdates();
			}
		}
		
		private void CheckGameOver()
		{
			if (timeRemaining <= 0.0f)
			{
				bool success = false;
				switch (GameConfig.Type)
				{
					case ChallengeType.Score:
						// A Score challenge must beat OneStar strictly, while BlockCount only
						// needs to reach it. Survival counts as a win at time-out, because losing
						// is handled in Update when the score goes negative.
						if (ScoreHandler.Score > GameConfig.Scores.OneStar)
						{
							success = true;
						}
						break;
					case ChallengeType.BlockCount:
						if (ScoreHandler.BlocksDestroyed >= GameConfig.Scores.OneStar)
						{
							success = true;
						}
						break;
					case ChallengeType.Survival:
						success = true;
						break;
				}
				
				RunGameOverSequence(success);
			}
			else if (GameConfig.DestroyToWin)
			{
				// With DestroyToWin the run can end early. For example, "SAIL AWAY" wins as soon
				// as 25 blocks are destroyed.
				if ( ScoreHandler.BlocksDestroyed >= GameConfig.Scores.ThreeStar )
				{
					RunGameOverSequence(true);
				}
			}
		}
		
		public override int UpdatePowerUp(int multiplier,int clusterSize)
		{
			if (GameConfig.PowerUpPopOnly)
			{
				if (clusterSize >= POWER_CLUSTER_SIZE)
				{
					// Pop-only mode raises the power scale by one for each cluster of 4 or more,
					// but only when a multiplier above 1 is active or the scale is still 0.
					if (multiplier > 1 || powerUpScale == 0)
					{
						powerUpScale++;
					}
				}
				return powerUpScale;
			}
			else if (GameConfig.PowerUpEnabled)
			{
				return base.UpdatePowerUp(multiplier, clusterSize);
			}
			else
			{
				// With power-ups disabled, the scale is forced back to 0 on every call.
				return powerUpScale = 0;
			}
		}
		
		protected override void OnClusterPopped(Vector2 midPoint, CrystalType crystalType, int count, Vector2 position)
		{
			if (GameConfig.PowerUpPopOnly)
			{
				// Only the crystal colours feed the power bar here, and their count is zeroed so the
				// pop scores no blocks itself.
				if (crystalType <= CrystalType.Goo)	//Don't add uneligible clusters (gems, special)
				{
					UpdatePowerUp( ScoreHandler.CurrentMultiplier, count );
					count = 0;
				}
			}
			
			// base.OnClusterPopped receives the possibly zeroed count. For block challenges, the
			// HUD score label then shows BlocksDestroyed instead of points.
			base.OnClusterPopped( midPoint, crystalType, count, position );
			if (GameConfig.Type == ChallengeType.BlockCount)
			{
				Game.HUD.OnScoreChanged(ScoreHandler.BlocksDestroyed);
			}
			//Misc
			if (GameConfig.Type == ChallengeType.Survival)
			{
				if (scoreLow && ScoreHandler.Score > 300)
				{
					Game.HUD.SetLabelColor(true, Colors.White);
					scoreLow = false;
				}
			}
		}
		
		private void DropNextBlockInRow(IceBlock block)
		{
			//Not used in Challenge Mode (No movement on Grid)
		}
		
		private void UpdateDiamondBlocks(float dt)
		{
			// Counts down its own timer by dt instead of using gameTime. Each time it expires, one
			// column of iceBlocks turns to diamond and the wait restarts at TimeLimit, for example
			// every 30 s in "STEP UP!".
			timeRemaining -= dt;
			if (timeRemaining <= 0.0f)
			{
				AudioCache.PlayEffect("freeze.wav");
				
				// Each freeze turns one index of iceBlocks into diamonds, and diamondBlockColumn goes
				// up with no upper bound check.
				for (int row = 0; row < gridRows; row++)
				{
					iceBlocks[diamondBlockColumn, row].SetCrystalType(CrystalType.Diamond);
				}
				
				timeRemaining = GameConfig.TimeLimit;
				diamondBlockColumn++;
			}
		}
		
		public string GetRemainingTimeString()
		{
			// Each timer refresh also runs the music-intensity check as a side effect.
			OnDropBlockIntensityCheck();
			TimeSpan ts = TimeSpan.FromSeconds(timeRemaining);
			// Only the Minutes and Seconds parts are shown, so 95.4 s reads "1:35".
			return string.Format("{0:D1}:{1:D2}", ts.Minutes, ts.Seconds);
		}
		
		public override void OnDropBlockIntensityCheck()
		{
			// TimeLimit / 4 is integer division before the float conversion: 180 gives thresholds
			// of 135, 90 and 45 s, and 30 gives 7, so those thresholds are 21, 14 and 7 s.
			float fourth = GameConfig.TimeLimit/4;
			if (AudioCache.currentIntensity < 1)
			{
				if (timeRemaining < fourth * 3)
				{
					AudioCache.IncreaseBGMIntensity();
				}
			}
			if (AudioCache.currentIntensity < 2)
			{
				if (timeRemaining < fourth * 2)
				{
					AudioCache.IncreaseBGMIntensity();
				}
			}
			if (AudioCache.currentIntensity < 3)
			{
				if (timeRemaining < fourth)
				{
					AudioCache.IncreaseBGMIntensity();
				}
			}
		}
	}
}
