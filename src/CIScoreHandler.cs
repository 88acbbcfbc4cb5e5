/*
 * Keeps the running score and per-session statistics for one game, and turns each popped cluster
 * into a value through the multiplier and the current goal. On game over it writes records to
 * UserDefault. OnEnter calls Reset, which reads the starting level from Game.level, so that level
 * must be set before the handler is entered. Score changes are pushed to Game.HUD as they happen.
 * Marathon records only grow, Challenge stars per level are only raised, and Puzzle mode stores
 * nothing.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = System.Math;

namespace VelbeNix
{
	public class CIScoreHandler : CILayer
	{
		public int Score { get; private set; }
		public int CurrentMultiplier { get; set; }
		public int LargestCluster { get; private set; }
		public int ClustersDestroyed { get; private set; }
		public int BlocksDestroyed { get; private set; }
		public int CurrentLevel { get; private set; }
		public int MovesUsed { get; private set; }
		public float SessionTime { get; private set; }
		public bool AddClusterToScore { get; set; }
		public bool AddClusterToBlocks { get; set; }
		/// <summary>
		/// Game time of the previous pop, which UpdateCurrentMultiplier uses to decide whether the
		/// chain continues.
		/// </summary>
		public float m_last_pop_time;

		public CIScoreHandler(GameScene game) : base (game)
		{
			AddClusterToScore = true;
			AddClusterToBlocks = true;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Reset();
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void Reset()
		{
			Score = 0;
			CurrentMultiplier = 1;
			LargestCluster = 0;
			BlocksDestroyed = 0;
			SessionTime = 0f;
			ClustersDestroyed = 0;
			CurrentLevel = Game.level;
			MovesUsed = 0;
			m_last_pop_time = 0f;
			base.Reset();
		}

		public override void OnGameOver(bool success)
		{
			int maxLevel;
			int maxScore;
			int maxCluster;
			float maxTime;
			
			ChallengeScores levelScore;
			int value;
			int topLocalLevel;
			int starsKey;
			int storedStars;

			switch(Game.gameType)
			{
			case GameType.Marathon:
				maxCluster = UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_CLUSTER);
				maxScore = UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_SCORE);
				maxLevel = UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_LEVEL);
				maxTime = UserDefault.GetFloatForKey(UserDefault.MARATHON_HIGH_TIME);
				topLocalLevel = UserDefault.GetIntegerForKey(UserDefault.MARATHON_LOCAL_LEVELS);
			
				// A higher level from MARATHON_LOCAL_LEVELS is copied into the high-level record
				// first, so the session level below is compared against the larger of the two.
				if(topLocalLevel > maxLevel)
				{
					UserDefault.SetIntegerForKey(UserDefault.MARATHON_HIGH_LEVEL, topLocalLevel);
					UserDefault.Flush();
					maxLevel = topLocalLevel;
				}

				if (Game.ScoreHandler.LargestCluster > maxCluster)
					UserDefault.SetIntegerForKey(UserDefault.MARATHON_HIGH_CLUSTER, Game.ScoreHandler.LargestCluster);

				if (Game.ScoreHandler.Score > maxScore)
					UserDefault.SetIntegerForKey(UserDefault.MARATHON_HIGH_SCORE, Game.ScoreHandler.Score);

				if (Game.ScoreHandler.SessionTime > maxTime)
					UserDefault.SetFloatForKey(UserDefault.MARATHON_HIGH_TIME, Game.ScoreHandler.SessionTime);

				if (Game.ScoreHandler.CurrentLevel > maxLevel)
					UserDefault.SetIntegerForKey(UserDefault.MARATHON_HIGH_LEVEL, Game.ScoreHandler.CurrentLevel);

				UserDefault.Flush();
				break;
			case GameType.Challenge:
				levelScore = ChallengeCache.LEVELS[Game.level-1].Scores;
				value = 0;

				switch(Game.Goal)
				{
				case GameGoal.Blocks: value = BlocksDestroyed; break;
				case GameGoal.Score: value = Score; break;
				// Time goals compare whole seconds, so 59.9 s counts as 59.
				case GameGoal.Time: value = (int)Math.Floor(SessionTime); break;
				}

				// Each challenge level owns one 4-byte key from CHALLENGE_STARS; level 1
				// uses the first.
				starsKey = UserDefault.CHALLENGE_STARS + (Game.level * 4) - 4;
				storedStars = UserDefault.GetIntegerForKey(starsKey);

				// Stars are only upgraded: with 3 stored, a run that reaches TwoStar writes
				// nothing, and with 2 stored, a OneStar run writes nothing.
				if(value >= levelScore.ThreeStar)
					UserDefault.SetIntegerForKey(starsKey, 3);
				else if (storedStars < 3 && value >= levelScore.TwoStar)
					UserDefault.SetIntegerForKey(starsKey, 2);
				else if (storedStars < 2 && value >= levelScore.OneStar)
					UserDefault.SetIntegerForKey(starsKey, 1);
				
				UserDefault.Flush();
				break;
			default:
				//NO HIGH SCORE FOR PUZZLE MODE
				break;
			}
		}

		/// <summary>
		/// Records the largest cluster, then sends every known game type through
		/// on_cluster_popped_marathon and returns its goal-dependent value, or 0 for any other
		/// type.
		/// </summary>
		public int OnClusterPopped(int clusterSize, float gameTime)
		{
			if (clusterSize > LargestCluster)
				LargestCluster = clusterSize;
			
			switch(Game.gameType)
			{
			case GameType.Marathon: return on_cluster_popped_marathon(clusterSize, gameTime);
			case GameType.Puzzle: return on_cluster_popped_marathon(clusterSize, gameTime);
			case GameType.Challenge: return on_cluster_popped_marathon(clusterSize, gameTime);
			default: return 0;
			}
		}

		/// <summary>
		/// Only this method notifies the HUD through OnScoreIncreased; SubtractFromScore and
		/// SetScore use OnScoreChanged.
		/// </summary>
		public void AddToScore(int amount)
		{
			Score += amount;
			Game.HUD.OnScoreIncreased(Score);
		}

		/// <summary>
		/// A pop within MARATHON_MULTIPLIER_INTERVAL of the previous one raises the multiplier by
		/// 1, up to a cap of 5, and a longer gap drops it back to 1. The first pop is measured from
		/// m_last_pop_time 0, so it chains only if the game time is still inside the interval.
		/// </summary>
		public int UpdateCurrentMultiplier(float curGameTime)
		{
			float time_diff = curGameTime - m_last_pop_time;

			if (time_diff <= MarathonSettings.MARATHON_MULTIPLIER_INTERVAL)
			{
				if (CurrentMultiplier < 5)
					CurrentMultiplier += 1;
			}
			else
				CurrentMultiplier = 1;

			m_last_pop_time = curGameTime;

			return CurrentMultiplier;
		}

		public void IncreaseLevel()
		{
			CurrentLevel += 1;
			Game.HUD.OnLevelChanged(CurrentLevel);
		}

		public void SetLevel(int level)
		{
			CurrentLevel = level;

			// Outside Marathon the level is stored without updating the HUD.
			if(Game.gameType == GameType.Marathon)
				Game.HUD.OnLevelChanged(CurrentLevel);
		}

		public void SubtractFromScore(int amount)
		{
			Score -= amount;
			Game.HUD.OnScoreChanged(Score);
		}


		public void SetScore(int amount)
		{
			Score = amount;
			Game.HUD.OnScoreChanged(Score);
		}

		public void MultiplyScore(float multiplier)
		{
		}


		public void UpdateSessionTime(float gameTime)
		{
			SessionTime = gameTime;
		}



		/// <summary>
		/// Formats as h:mm:ss once an hour has passed and as m:ss otherwise, so 3725 s gives
		/// 1:02:05 and 125 s gives 2:05.
		/// </summary>
		public string GetTimeAsString()
		{
			TimeSpan elapsedTime = TimeSpan.FromSeconds(SessionTime);
			
			if(elapsedTime.Hours > 0)
			{
				return String.Format("{0:D1}:{1:D2}:{2:D2}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
			}
			else
			{
				return String.Format("{0:D1}:{1:D2}", elapsedTime.Minutes, elapsedTime.Seconds);
			}
		}
		
		/// <summary>
		/// Counts each pop as one move and one cluster, then picks the value by goal. Blocks gives
		/// the cluster size, Moves gives the running move count, and any other goal gives size
		/// times multiplier times BLOCK_VALUE, so a 4-block pop at multiplier 3 scores 12 block
		/// values. That value is added to Score when AddClusterToScore is set; when it is not set,
		/// a Blocks goal returns 0.
		/// </summary>
		private int on_cluster_popped_marathon(int clusterSize, float curGameTime)
		{	
			UpdateCurrentMultiplier(curGameTime);
			ClustersDestroyed += 1;
			MovesUsed += 1;

			int returnValue;

			switch(Game.Goal)
			{
			case GameGoal.Blocks: returnValue = clusterSize; break;
			case GameGoal.Moves:  returnValue = MovesUsed; break;
			default: returnValue = clusterSize * CurrentMultiplier * MarathonSettings.BLOCK_VALUE; break;
			}

			if (AddClusterToBlocks) BlocksDestroyed += clusterSize;

			if (AddClusterToScore)
				AddToScore(returnValue);
			else if (Game.Goal == GameGoal.Blocks)
				returnValue = 0;

			return returnValue;
		}

		private int on_cluster_popped_puzzle(int clusterSize, float curGameTime)
		{
			UpdateCurrentMultiplier(curGameTime);
			BlocksDestroyed += clusterSize;
			MovesUsed += 1;
			return MovesUsed;
		}
		
	}
}
