/*
 * Plays challenge levels through the shared Game fixture and checks each kind: a clocked score
 * level and its stars, preset static blocks from the level file, destroy-to-win, diamond freezing,
 * survival scoring, power-up-only clusters, and the game-over buttons. Tests set crystal types on
 * grid blocks directly, tap them with run-protocol lines, and read the score handler, the saved
 * stars and the printed screen. ClearEverything plays a level to game over by turning the settled
 * blocks one colour and popping the fullest line again and again.
 */
using System.Linq;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace VelbeNix.Tests
{
	/// <summary>
	/// The "game" collection gives every test class in it the one Game fixture, and xUnit runs the
	/// tests of one collection one after another, which the game's static state needs.
	/// </summary>
	[Collection ("game")]
	public class ChallengeTests
	{
		readonly Game game;

		public ChallengeTests (Game game)
		{
			this.game = game;
		}

		/// <summary>Every few seconds, colours the grid's blocks alike and pops the fullest row's cluster, until the game ends.</summary>
		internal static void ClearEverything (Game game, GameScene scene)
		{
			while (scene.State != GameState.GameOver) {
				game.Run ("wait 300");
				// Keeps the settled, non-static blocks whose crystal type comes at or before
				// Yellow in the enum order.
				IceBlock[] blocks = Game.Stopped (scene).Where (b => b.crystalType <= CrystalType.Yellow).ToArray ();
				if (scene.State == GameState.GameOver || blocks.Length < 3)
					continue;
				foreach (IceBlock block in blocks)
					block.SetCrystalType (CrystalType.Red);
				// With all of them red, a tap on the lowest-X block of the Y value that holds the
				// most blocks pops at least that whole line.
				game.Run (Game.Tap (Game.FullestRow (blocks)));
			}
		}

		[Fact]
		public void AScoreLevelRunsItsClockAndAtTimeZeroRevealsAndSavesTheStarsEarned ()
		{
			for (int level = 1; level <= 12; level++)
				UserDefault.SetIntegerForKey (UserDefault.CHALLENGE_STARS + (level - 1) * 4, 0);
			GameScene scene = game.Play (GameType.Challenge, 1);
			string start = game.Run ("screen");
			Assert.Contains ("Label \"2:5", start);
			Assert.False (scene.carouselLayer.burnerEnabled);

			ClearEverything (game, scene);
			Assert.InRange (scene.GridLayer.gameTime, 179.9f, 181f);
			// Recomputes the expected stars: a score of 12000 passes 10000 but not 34000, so it
			// earns 2.
			int earned = scene.ScoreHandler.Score > 34000 ? 3 : scene.ScoreHandler.Score > 10000 ? 2 : 1;
			Assert.True (scene.ScoreHandler.Score > 7000);
			string dialog = game.Run ("wait 600\nscreen");
			Assert.Contains ("challenge_complete.png", dialog);
			Assert.Contains ("star_" + earned + ".png", dialog);
			Assert.Equal (earned, UserDefault.GetChallengeStarCount (1));

			// One level with stars opens the levels up to 1 + 1 + 2.
			game.Show (new ChallengeScreen (0));
			string select = game.Run ("screen");
			Assert.Contains ("ui Label \"4\"", select);
			Assert.DoesNotContain ("ui Label \"5\"", select);
		}

		[Fact]
		public void PresetLevelsPlaceTheirStaticBlocksFromTheLevelFile ()
		{
			// Each puzzle element holds its level in n and one six-digit string per grid X in row1
			// to row9, one digit per Y.
			var file = System.Xml.Linq.XDocument.Load (TextureCache.FILE_PATH + "challenge_mode_levels.xml");
			foreach (var preset in file.Root.Elements ("puzzle")) {
				int level = (int)preset.Attribute ("n");
				GameScene scene = game.Play (GameType.Challenge, level);
				for (int c = 0; c < 9; c++) {
					string digits = (string)preset.Attribute ("row" + (c + 1));
					for (int r = 0; r < 6; r++) {
						IceBlock block = scene.GridLayer.iceBlocks [c, r];
						char digit = digits [r];
						// A '0' or '9' means a free block; any other digit is static, '6' with no
						// crystal and the rest with the crystal type of the digit's value, so '3'
						// gives (CrystalType)3.
						Assert.Equal (digit != '0' && digit != '9', block.IsStatic);
						if (block.IsStatic)
							Assert.Equal (digit == '6' ? CrystalType.None : (CrystalType)(digit - '0'), block.crystalType);
					}
				}
			}
		}

		[Fact]
		public void DestroyToWinEndsEarlyWhenEnoughStaticBlocksAreDestroyed ()
		{
			GameScene scene = game.Play (GameType.Challenge, 6);
			// Three static layers of two triples; a matching crystal on a triple's top pops it.
			while (scene.State != GameState.GameOver) {
				// Looks for a settled block next above a static one along X; when there is none
				// yet, waiting lets more drops land.
				IceBlock top = Game.Stopped (scene).FirstOrDefault (b => b.GridLocation.X > 0 && scene.GridLayer.iceBlocks [b.GridLocation.X - 1, b.GridLocation.Y].IsStatic);
				if (top == null) {
					game.Run ("wait 60");
					continue;
				}
				top.SetCrystalType (scene.GridLayer.iceBlocks [top.GridLocation.X - 1, top.GridLocation.Y].crystalType);
				game.Run (Game.Tap (top) + "\nwait 60");
			}
			Assert.True (scene.ScoreHandler.BlocksDestroyed >= 14);
			// Under 60 s of game time shows the level ended on its destroy count, not on its
			// clock.
			Assert.True (scene.GridLayer.gameTime < 60);
			Assert.Contains ("challenge_complete.png", game.Run ("wait 600\nscreen"));
			Assert.Equal (3, UserDefault.GetChallengeStarCount (6));
		}

		[Fact]
		public void DiamondLevelsFreezeABottomRowEachInterval ()
		{
			GameScene scene = game.Play (GameType.Challenge, 2);
			Assert.NotEqual (CrystalType.Diamond, scene.GridLayer.iceBlocks [0, 0].crystalType);
			// After 1800 frames the whole X = 0 line is diamond while X = 1 is not yet, so exactly
			// one line has frozen.
			game.Run ("wait 1800");
			for (int r = 0; r < 6; r++)
				Assert.Equal (CrystalType.Diamond, scene.GridLayer.iceBlocks [0, r].crystalType);
			Assert.NotEqual (CrystalType.Diamond, scene.GridLayer.iceBlocks [1, 0].crystalType);
		}

		[Fact]
		public void SurvivalLosesThirtyPointsASecondAndEndsAtZero ()
		{
			GameScene scene = game.Play (GameType.Challenge, 3);
			int start = scene.ScoreHandler.Score;
			game.Run ("wait 120");
			// Two seconds at 30 points each is 60, which is what the 120 frames must cost.
			Assert.Equal (start - 60, scene.ScoreHandler.Score);
			game.RunUntil (() => scene.State == GameState.GameOver, 3000);
			Assert.InRange (scene.GridLayer.gameTime, 34, 36);
			Assert.Contains ("try_again.png", game.Run ("wait 600\nscreen"));
		}

		[Fact]
		public void OnPowerUpOnlyLevelsColourClustersCountNoBlocks ()
		{
			GameScene scene = game.Play (GameType.Challenge, 5);
			foreach (int r in new[] { 0, 1, 2 })
				scene.GridLayer.iceBlocks [0, r].SetCrystalType (CrystalType.Blue);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 0]) + "\nwait 60");
			Assert.Equal (0, scene.ScoreHandler.BlocksDestroyed);
			scene.GridLayer.iceBlocks [0, 0].SetCrystalType (CrystalType.Lightning);
			// Counts the blocks still standing in the X = 0 line; the lightning tap must destroy
			// exactly that many.
			int standing = Enumerable.Range (0, 6).Count (r => scene.GridLayer.iceBlocks [0, r].State != BlockState.Inactive);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 0]) + "\nwait 60");
			Assert.Equal (standing, scene.ScoreHandler.BlocksDestroyed);
		}

		[Fact]
		public void ZeroStarsShowTryAgainAndKeepTheSavedStars ()
		{
			// Offset 0 is level 1's star key; saving 2 there checks that a run ending in try-again
			// leaves the saved stars as they were.
			UserDefault.SetIntegerForKey (UserDefault.CHALLENGE_STARS, 2);
			GameScene scene = game.Play (GameType.Challenge, 1);
			string dialog = game.UntilGameOver (scene, 12000);
			Assert.Contains ("try_again.png", dialog);
			Assert.DoesNotContain ("next_block.png", dialog);
			Assert.Equal (2, UserDefault.GetChallengeStarCount (1));
		}

		[Fact]
		public void GameOverRetryReplaysNextOpensTheNextLevelAndHomeReturnsToTheLevel ()
		{
			GameScene scene = game.Play (GameType.Challenge, 1);
			ClearEverything (game, scene);
			// The 600 frames let the dialog reveal itself; after this tap the same scene runs
			// again with its clock back near zero.
			game.Run ("wait 600\ntap 953 511\nwait 30");
			Assert.Equal (GameState.Running, scene.State);
			Assert.True (scene.GridLayer.gameTime < 1);

			ClearEverything (game, scene);
			game.Run ("wait 600\ntap 953 643");
			Assert.Contains ("\"STEP UP!\"", game.WaitFor ("scene ChallengeScreen", 600));

			scene = game.Play (GameType.Challenge, 1);
			ClearEverything (game, scene);
			game.Run ("wait 600\ntap 953 247");
			Assert.Contains ("\"NEW CHALLENGER\"", game.WaitFor ("scene ChallengeScreen", 600));
		}
	}
}
