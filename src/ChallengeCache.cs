/*
 * Holds the fixed table of challenge levels and the lookups the menus and game read from it.
 * ChallengeConfig is one level's rules: win type, star thresholds, time, cluster size and the
 * switches ChallengeGridLayer checks during play. LEVELS is addressed by 1-based level number, so
 * level n is LEVELS[n-1]. Each lookup range-checks the level first and returns a fixed fallback
 * when it is out of range.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
	public class ChallengeConfig
	{
		/// <summary>
		/// Picks the rule CheckGameOver in ChallengeGridLayer uses when time runs out: Score,
		/// BlockCount or Survival.
		/// </summary>
		public ChallengeType Type;
		/// <summary>
		/// OneStar is the pass mark checked at time-out, and ThreeStar is the early-win block count
		/// when DestroyToWin is set.
		/// </summary>
		public ChallengeScores Scores;
		
		public int Target;
		/// <summary>
		/// Seconds for the whole run, except with DiamondBlocks, where it is the wait between
		/// successive column freezes and the timer restarts at this value after each freeze.
		/// </summary>
		public int TimeLimit = 180;
		/// <summary>
		/// Copied into the grid's minClusterSize by the ChallengeGridLayer constructor.
		/// </summary>
		public int MinClusterSize = 3;
		/// <summary>
		/// Only passed out through GetChallengeScores in the code shown here.
		/// </summary>
		public int Difficulty = 10;
		/// <summary>
		/// Added to the score when a Survival run resets, and then drained by 30 points a second.
		/// </summary>
		public int ScoreStart = 2000;
		
		public bool PowerUpEnabled = true;
		/// <summary>
		/// When false, ChallengeGridLayer.Reset switches off the carousel burner.
		/// </summary>
		public bool MeltingBlocksEnabled = true;
		/// <summary>
		/// Makes only crystal-colour clusters of 4 or more feed the power bar, and zeroes the block
		/// count those pops pass on.
		/// </summary>
		public bool PowerUpPopOnly = false;
		/// <summary>
		/// When true, the starting grid is read from challenge_mode_levels.xml for the current
		/// level and dropped as static blocks.
		/// </summary>
		public bool GridPreset = false;
		public bool DiamondBlocks = false;
		/// <summary>
		/// Ends the run as a win as soon as BlocksDestroyed reaches Scores.ThreeStar, without
		/// waiting for the clock.
		/// </summary>
		public bool DestroyToWin = false;
		
		/// <summary>
		/// Becomes the grid's blockDropDelay, and defaults to the marathon starting interval when a
		/// level leaves it unset.
		/// </summary>
		public float DropIntervalStart = MarathonSettings.DROP_INTERVAL_START;
		
		public string Description = "default";
		public string Title = "default";

	}
	
	public static class ChallengeCache
	{		
		/// <summary>
		/// Order matters: the position in this array plus one is the level number. Entries set only
		/// what differs from the ChallengeConfig defaults, so, for example, the "RAPID DROPPINGS"
		/// entry keeps Difficulty 10 and both power-up and melting switches on.
		/// </summary>
		public static ChallengeConfig[] LEVELS = new ChallengeConfig[]
		{
			new ChallengeConfig()
			{
				// Level 1. A Score challenge passes when the final score is above OneStar, here
				// 7000.
				Type = ChallengeType.Score,
				Scores = new ChallengeScores() { OneStar = 7000, TwoStar = 10000, ThreeStar = 34000 },
				Target = 0,
				TimeLimit = 180,
				DropIntervalStart = 1.5f,
				PowerUpEnabled = true,
				MeltingBlocksEnabled = false,
				MinClusterSize = 3,
				Difficulty = 10,
				Description = "You have 3 Minutes in which to score as high as\npossible with no melting blocks!\n\nTop Tip: Exploding 3 continuous Clusters of\n5 Crystals or more awards you with a PowerUp!",
				Title = "NEW CHALLENGER"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.BlockCount,
				Scores = new ChallengeScores() { OneStar = 45, TwoStar = 55, ThreeStar = 65 },
				TimeLimit = 30,
				PowerUpEnabled = false,
				DiamondBlocks = true,
				MinClusterSize = 3,
				Difficulty = 30,
				Description = "The bottom row of blocks are quickly turning\ninto indestructable diamonds!\n\nHow many Crystals can you clear before you run\nout of space?\n\nTop Tip: Use the Hot Crystal to reduce high\ncolumns!",
				Title = "STEP UP!"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.Survival,
				Scores = new ChallengeScores() { OneStar = 3000, TwoStar = 6000, ThreeStar = 17000 },
				TimeLimit = 180,
				MinClusterSize = 5,
				ScoreStart = 1020,
				Difficulty = 30,
				Description = "The Cluster Limit has been raised to Five Crystals!\n\nTo make matters worse your score is dropping!\n\nCan you clear enough Crystals to keep your\nscore up before time runs out?",
				Title = "GO BIG OR GO BUST!"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.Score,
				Scores = new ChallengeScores() { OneStar = 9000, TwoStar = 11000, ThreeStar = 20000 },
				Target = 10000,
				TimeLimit = 180,
				PowerUpEnabled = true,
				GridPreset = true,
				MinClusterSize = 3,
				Difficulty = 20,
				Description = "Diamond blocks have become stuck in the\nIce Machine.\n\nCan you acheive a High Score with a restricted\nplaying field?",
				Title = "THE PYRAMID"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.BlockCount,
				Scores = new ChallengeScores() { OneStar = 7, TwoStar = 12, ThreeStar = 20 },
				Target = 10000,
				TimeLimit = 180,
				PowerUpEnabled = true,
				PowerUpPopOnly = true,
				MinClusterSize = 3,
				Difficulty = 40,
				Description = "It appears only the blocks that are destroyed with\nPowerUps are counting towards your Block\ndestruction.\nHow many blocks can you take out?\n\nHot Tip: Clusters of 4 increase power the bar!",
				Title = "POWER THROUGH!"
			},
			
			
			
			new ChallengeConfig()
			{
				Type = ChallengeType.BlockCount,
				Scores = new ChallengeScores() { OneStar = 8, TwoStar = 11, ThreeStar = 14 },
				TimeLimit = 60,
				GridPreset = true,
				MinClusterSize = 3,
				DestroyToWin = true,
				Difficulty = 40,
				Description = "The freezer has been on too long\nIce blocks have frozen solid!\n\nOnly normal blocks can trigger explosions\nCan you win the challenge?\n\nTop Tip: Start at the top!",
				Title = "SUPER FREEZE"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.Score,
				Scores = new ChallengeScores() { OneStar = 7000, TwoStar = 15000, ThreeStar = 34000 },
				TimeLimit = 180,
				MinClusterSize = 3,
				DropIntervalStart = 1.0f,
				Description = "Oh No, the Ice Machine has gone haywire and is\nspawning blocks at an increased Rate!\n\nDo you have what it takes to keep pace and\nscore Big?",
				Title = "RAPID DROPPINGS"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.Score,
				Scores = new ChallengeScores() { OneStar = 8000, TwoStar = 10000, ThreeStar = 12500 },
				TimeLimit = 180,
				GridPreset = true,
				MinClusterSize = 3,
				Difficulty = 60,
				Description = "A Rocket has landed on the grid obstructing your\nplay area.\n\nHow big can you score with this obstacle?",
				Title = "BLAST OFF"
			},
						
			new ChallengeConfig()
			{
				Type = ChallengeType.BlockCount,
				Scores = new ChallengeScores() { OneStar = 18, TwoStar = 30, ThreeStar = 42 },
				TimeLimit = 20,
				PowerUpEnabled = false,
				DiamondBlocks = true,
				MinClusterSize = 3,
				Difficulty = 80,
				Description = "The temperature is lower than ever and diamonds\nare forming faster than ever!\n\nHow many Crystals can you clear before you run\nout of space?\n\nTop Tip: Use the Hot Crystal to reduce high\ncolumns!",
				Title = "AVALANCHE!"
			},
			
			new ChallengeConfig()
			{
				Type = ChallengeType.BlockCount,
				Scores = new ChallengeScores() { OneStar = 15, TwoStar = 22, ThreeStar = 25 },
				TimeLimit = 60,
				MinClusterSize = 3,
				GridPreset = true,
				DestroyToWin = true,
				Difficulty = 80,
				Description = "A boat has sailed onto the Grid, can you destroy all\n25 blocks that make the boat with 60 Seconds?\n\nHot Crystals have been disabled.",
				Title = "SAIL AWAY"
			},
						
			new ChallengeConfig()
			{
				Type = ChallengeType.Survival,
				Scores = new ChallengeScores() { OneStar = 1200, TwoStar = 2000, ThreeStar = 2500 },
				TimeLimit = 180,
				MinClusterSize = 6,
				ScoreStart = 1200,
				Difficulty = 90,
				Description = "The Cluster Limit has been raised to Six Crystals!\n\nTo make matters worse your score is dropping!\n\nCan you clear enough Crystals to keep your\nscore up before time runs out?",
				Title = "GO BIGGER OR GO BUST!"
			},
			
			
			new ChallengeConfig()
			{
				Type = ChallengeType.BlockCount,
				Scores = new ChallengeScores() { OneStar = 16, TwoStar = 19, ThreeStar = 22 },
				TimeLimit = 70,
				MinClusterSize = 3,
				GridPreset = true,
				DestroyToWin = true,
				DropIntervalStart = 2.5f,
				Difficulty = 100,
				Description = "A ghostly face has formed in the freezer,\ncan you destroy all 22 deep freeze\nblocks in 70 Seconds?\n\n",
				Title = "JACK FROST"
			},
			
		};
		
		/// <summary>
		/// Returns the level's text, or "OUT OF RANGE" for 0, negatives or anything past the last
		/// entry. With twelve entries, level 12 gives LEVELS[11] and level 13 gives the fallback.
		/// </summary>
		public static string GetChallengeDescription(int level)
		{
			if (level > 0 && level <= LEVELS.Length)
			{
				return LEVELS[level-1].Description;
			}
			
			return "OUT OF RANGE";
		}
		
		/// <summary>
		/// Maps the integers 0, 1 and 2 to short labels. Any other value gives "NA".
		/// </summary>
		public static string ChallengeTypeToString(int challengeType)
		{
			switch (challengeType)
			{
				case 0: return "Time";
				case 1: return "Score";
				case 2: return "Blocks";
				default: return "NA";
			}
		}
		
		/// <summary>
		/// Packs a level's numbers into an int array: [0..2] are the one-, two- and three-star
		/// thresholds, [3] the cluster size, [4] the time limit, [5] the type as an int and [6] the
		/// difficulty. For example, level 3 gives {3000, 6000, 17000, 5, 180, (int)Survival, 30}.
		/// </summary>
		public static int[] GetChallengeScores(int level)
		{
			if (level <= 0 || level > LEVELS.Length)
			{
				// Out-of-range levels get a zero-filled array, not an exception.
				return new int[6];
			}
			
			ChallengeConfig config = LEVELS[level-1];
			
			return new int[] {
				config.Scores.OneStar,
				config.Scores.TwoStar,
				config.Scores.ThreeStar,
				config.MinClusterSize,
				config.TimeLimit,
				(int)config.Type,
				config.Difficulty,
			};
		}
		
		/// <summary>
		/// Same range rule as GetChallengeDescription, with "OUT OF RANGE" as the fallback.
		/// </summary>
		public static string GetChallengeTitle(int level)
		{
			if (level > 0 && level <= LEVELS.Length)
			{
				return LEVELS[level-1].Title;
			}
			
			return "OUT OF RANGE";
		}
	}
}
