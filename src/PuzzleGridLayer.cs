/*
 * Runs puzzle mode, where each grid row is fed from a queue of crystal types parsed from
 * puzzle_mode_levels.xml. Reset refills the queues, blanks the grid, optionally plays the level-up
 * animation and then drops one column every 0.2 s. Each pop restarts a 3 s wait before
 * CheckGameOver decides between a win (every cell cleared), a loss (no clusters or power-ups left)
 * or playing on. Moves used drive the HUD and score bar, and a retry button records stats and
 * restarts.
 */
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace VelbeNix
{
	public class PuzzleGridLayer : CIGridLayer
	{
		private int curDropCol = 0;
		private int blocksLeft = 0;
		private Sequence delayedGameOver;
		private SpriteUV sprite_ResetButton;
		private int MaxMoves = 5; 
		private List<CrystalType>[] levelRowLists;
		
		/// <summary>
		/// One queue per row. The initial drop takes the first gridColumns entries, and the rest
		/// are left to refill that row through DropNextBlockInRow.
		/// </summary>
		private Queue<CrystalType>[] RowQueues;
		/// <summary>
		/// Starts at -1 so the first Reset always plays the level-up animation.
		/// </summary>
		private int currentLevel = -1;
		
		public PuzzleGridLayer(GameScene game, int level = 1) : base(game)
		{
			RowQueues = new Queue<CrystalType>[gridRows];
			for (int i = 0; i < gridRows; i++)
			{
				RowQueues[i] = new Queue<CrystalType>();
			}
		}
		
		public override void OnEnter()
		{
			// Loaded before base.OnEnter so that levelRowLists and MaxMoves are set by the time
			// ResetQueues or InitScoreBar read them.
			LoadLevel();
			
			base.OnEnter();
			ScoreHandler.AddClusterToScore = false;
				
			// A single sequence reused for every pop: OnClusterPopped stops it and runs it again,
			// so the check fires 3 s after the last pop.
			delayedGameOver = new Sequence();
			delayedGameOver.Add(new DelayTime(3.0f));
			delayedGameOver.Add(new CallFunc(() => { CheckGameOver(); }));
			
			sprite_ResetButton = TextureCache.createWithSpriteFrameName("puzzle_retry.png");
			sprite_ResetButton.Position = new Vector2(52, 165);
			AddChild( sprite_ResetButton );
		}
		
		public void LoadLevel()
		{
			levelRowLists = LayoutParser.ParsePuzzleLevel(Game.level, "puzzle_mode_levels.xml");
			
			MaxMoves = PuzzleCache.GetPuzzleLevelTarget(Game.level);
			
			Game.HUD.SetDefaultLabelValues( "0", MaxMoves.ToString() );
			Game.Goal = GameGoal.Moves;
		}
		
		public override void InitScoreBar()
		{
			scoreBar.SetScoreBarPuzzleMode( MaxMoves );
		}
		
		public override void SetScoreBar()
		{
			scoreBar.UpdateScoreBarPuzzleMode( ScoreHandler.MovesUsed );
		}
		
		public override void Update( float dt )
		{
			if ( !SchedulerPaused )
			{
				// This override does not call base.Update, so it advances gameTime itself.
				gameTime += dt;
			
				UpdateCheckBlockTouch();
				
				
				Vector2 touch_pos = Director.Instance.CurrentScene.Camera.GetTouchPos( 0 );
				
				if ( Input2.Touch00.Press )
				{		
					if ( sprite_ResetButton.IsWorldPointInsideContentLocalBounds( touch_pos ) )
					{
						// This local shadows the field. For example, with 80 cells and 50
						// destroyed, 30 is recorded as blocks left.
						int blocksLeft = Game.GridLayer.gridRows * Game.GridLayer.gridColumns - Game.ScoreHandler.BlocksDestroyed;
						UserDefault.UpdatePuzzleStats( Game.level, Game.ScoreHandler.MovesUsed, blocksLeft, Game.ScoreHandler.SessionTime );
						
						Game.Reset();
					}
				}
			}
		}
		
		public override void Reset()
		{
			// The score and queues are reset before base.Reset, and every block is blanked after
			// it, so the drop starts from an empty grid.
			Game.ScoreHandler.Reset();
			blocksLeft = gridRows * gridColumns;
			curDropCol = 0;
			ResetQueues();
			base.Reset();
			
			foreach (IceBlock iceBlock in iceBlocks)
			{
				iceBlock.SetCrystalType(CrystalType.None);
			}
			
			Sequence resetSeq = new Sequence();
			
			if (currentLevel != Game.level)
			{
				// Only on a level change: 1 s wait, level-up animation, then 2 s more before the
				// drop begins.
				resetSeq.Add(new DelayTime(1.0f));
				
				resetSeq.Add(new CallFunc(() =>
				{
					levelUpPlayer.RunLevelUpAnimation(Game.level);
				}));
				resetSeq.Add(new DelayTime(2.0f));
			
				currentLevel = Game.level;
			}
			
			resetSeq.Add(new CallFunc(() =>
			{
				ScheduleInterval(RunInitialDrop, 0.2f);
			}));
			RunAction( resetSeq );
		}
		
		public override void OnGameOver(bool success = false)
		{
			base.OnGameOver(false);
		}
		
		public override void RunInitialDrop(float dt)
		{
			if (curDropCol < gridColumns)
			{
				AudioCache.PlayEffectWithRandomPitch("gem-enter.wav", 1.0f, 2.0f);
				
				for (int i = 0; i < gridRows; i++)
				{
					// Takes one type from each row's queue per column. A row list shorter than
					// gridColumns makes Dequeue throw InvalidOperationException.
					iceBlocks[curDropCol, i].OnCrystalDropped(RowQueues[i].Dequeue(), false);
				}
				curDropCol++;
			}
			else
			{
				//unscheduled initial drop
				curDropCol = 0;
				Unschedule(RunInitialDrop);
				ScheduleGameUpdates();
			}
		}
		
		//OnClusterPopped 
		//only movement in puzzle mode is touch
		//so we can increment the scoreGoal/starBar immediately
		protected override void OnClusterPopped(Vector2 midPoint, CrystalType crystalType, int count, Vector2 position)
		{
			// Stopping all actions cancels any pending delayedGameOver, so the 3 s wait restarts
			// from this pop.
			StopAllActions();
			
			base.OnClusterPopped( midPoint, crystalType, count, position );
			RunAction( delayedGameOver );
				
			ScoreHandler.UpdateSessionTime(gameTime);
			Game.HUD.OnMovesChanged(ScoreHandler.MovesUsed);
			
			blocksLeft = (gridRows * gridColumns) - ScoreHandler.BlocksDestroyed;
			OnDropBlockIntensityCheck();
		}
		
		private void CheckGameOver()
		{
			// Reaching 0 is a win. Otherwise the game ends as a loss only when nothing poppable
			// remains, and any other state waits for the next pop.
			blocksLeft = (gridRows * gridColumns) - ScoreHandler.BlocksDestroyed;
			if (blocksLeft == 0)
			{
				Game.OnGameOver(true);
			}
			else if (GetAllPowerUps().Count == 0  && GetAllClusters().Count == 0)
			{
				Game.OnGameOver(false);
			}
		}
		
		public override int UpdatePowerUp( int multiplier, int clusterSize )
		{
			return powerUpScale = 0; //No powerup system in puzzle mode
		}
		
		/// <summary>
		/// Finds the row from the block's GridLocation.Y and drops that row's next queued type into
		/// its first inactive block. An empty queue leaves the row as it is.
		/// </summary>
		private void DropNextBlockInRow(IceBlock block)
		{
			//used to update the single block when blocks are destroyed
			int row = block.GridLocation.Y;
			if ( RowQueues[row].Count > 0 )
			{
				GetFirstInactiveIceBlockInRow(row).DropBlock( RowQueues[row].Dequeue(), false );
			}
		}
		
		private void ResetQueues()
		{
			for (int row = 0; row < gridRows; row++)
			{
				RowQueues[row].Clear();
				foreach (CrystalType cType in levelRowLists[row])
				{
					RowQueues[row].Enqueue(cType);
				}
			}
		}
		
		public override void OnDropBlockIntensityCheck()
		{
			// Raises the music one level each time blocks left fall below 40, 30 and 20. A cleared
			// grid skips the check.
			if (blocksLeft == 0) return;
			
			if (AudioCache.currentIntensity < 1)
			{
				if (blocksLeft < 40)
				{
					AudioCache.IncreaseBGMIntensity();
				}
			}
			if (AudioCache.currentIntensity < 2)
			{
				if (blocksLeft < 30)
				{
					AudioCache.IncreaseBGMIntensity();
				}
			}
			if (AudioCache.currentIntensity < 3)
			{
				if (blocksLeft < 20)
				{
					AudioCache.IncreaseBGMIntensity();
				}
			}
		}
	}
}
