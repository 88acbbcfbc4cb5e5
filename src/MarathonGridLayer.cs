/*
 * Grid layer for an endless mode in which the level rises as blocks are destroyed. Each update
 * checks whether the destroyed count has reached the current target. Once popping has paused, it
 * rebases the level on the actual count, raises the next target by a growing step, shortens the
 * drop delay down to a floor and runs the level-up sequence. The score bar and the music intensity
 * both read the per-level counters that Reset restores.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
	public class MarathonGridLayer : CIGridLayer
	{
		private int blocksUntilNextLevel;
		private int blocksAtLevelStart;
		/// <summary>
		/// Size of the current level's block span; it is the divisor for the music intensity check.
		/// </summary>
		private int blocksNeeded;
		private int levelUpIncrease;

		public MarathonGridLayer (GameScene game) : base (game)
		{
		}
		
		public override void OnEnter ()
		{
			base.OnEnter ();
			
		}
		
		public override void Update (float dt)
		{
			// Update our frame.
			base.Update (dt);
			
			CheckLevelIncrease();
		}
		
		public override void SetScoreBar()
		{
			// Shows progress inside the current level: with 30 destroyed, a level start of 23 and
			// a target of 43, the bar gets 7 of 20.
			scoreBar.SetScoreBarMarathonMode(ScoreHandler.BlocksDestroyed - blocksAtLevelStart, blocksUntilNextLevel - blocksAtLevelStart);
		}
		
		public override void Reset()
		{
			// Marathon counters return to their starting values before base.Reset runs.
			blockDropDelay = MarathonSettings.DROP_INTERVAL_START;

			blocksUntilNextLevel = MarathonSettings.BLOCKS_TO_NEXT_START;
			levelUpIncrease = MarathonSettings.BLOCKS_TO_NEXT_START;
			blocksNeeded = blocksUntilNextLevel;
			blocksAtLevelStart = 0;
			base.Reset ();
		}
		
		protected override void ResetGrid ()
		{
			// Stops pending actions and scheduled callbacks from the previous run so they cannot
			// fire on the fresh grid.
			StopAllActions ();
			UnscheduleAll ();
			
			base.ResetGrid ();
			specialDropRow = 0;
			
			powerUpScale = 0;
			
			ScoreHandler.AddClusterToScore = true;
			ScoreHandler.AddClusterToBlocks = true;
			
			Scheduler.Instance.Schedule (this, RunInitialDrop, 0.3f, false, 1);//pass in 0.3 delay explicitly since DROP_INTERVAL_START changes from mode to mode
		}

		protected override void OnClusterPopped (Vector2 midPoint, CrystalType crystalType, int clusterSize, Vector2 position)
		{
			base.OnClusterPopped (midPoint, crystalType, clusterSize, position);
		}
		
		public void CheckLevelIncrease ()
		{
			//Check if we've destroyed enough blocks to move up a level
			if (ScoreHandler.BlocksDestroyed >= blocksUntilNextLevel) {
				// The level-up waits until no cluster has popped within the multiplier interval,
				// so a running chain finishes within the old level.
				if (gameTime - ScoreHandler.m_last_pop_time < MarathonSettings.MARATHON_MULTIPLIER_INTERVAL) {
					return;
				}
								
				// The new level starts from the actual count, overshoot included. With a starting
				// step of 20 and an increment of 5, reaching 23 gives a start of 23, a target of
				// 43, a span of 20 and a next step of 25.
				blocksUntilNextLevel = ScoreHandler.BlocksDestroyed;
				blocksAtLevelStart = blocksUntilNextLevel;
				blocksUntilNextLevel += levelUpIncrease;
				blocksNeeded = levelUpIncrease;
				levelUpIncrease += MarathonSettings.BLOCKS_TO_NEXT_INCREMENT;
				ScoreHandler.IncreaseLevel ();
				
				blockDropDelay -= MarathonSettings.DROP_INTERVAL_INCREMENT;
				if (blockDropDelay < MarathonSettings.DROP_INTERVAL_MINIMUM) {
					blockDropDelay = MarathonSettings.DROP_INTERVAL_MINIMUM;
				}
				
				RunLevelUpSequence (Game);
			}
		}

		public override void OnDropBlockIntensityCheck ()
		{
			// The cast avoids integer division; 9 dropped of 20 needed gives 0.45.
			float percentToEnd = (float)droppedBlockTotal/blocksNeeded;
			
			// The else-if chain raises intensity by at most one step per call, at 40%, 70% and
			// beyond 100% of the level's span.
			if (AudioCache.currentIntensity < 1 && percentToEnd > .4f)
			{
				AudioCache.IncreaseBGMIntensity();
			}
			else if (AudioCache.currentIntensity < 2 && percentToEnd > .7f)
			{
				AudioCache.IncreaseBGMIntensity();
			}
			else if (AudioCache.currentIntensity < 3 && percentToEnd > 1f)
			{
				AudioCache.IncreaseBGMIntensity();
			}
		}

		public override void OnGameOver (bool success = false)
		{
			// Always passes false to the base, whatever the caller supplies.
			base.OnGameOver (false);
		}

	}

}
