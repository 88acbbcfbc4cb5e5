/*
 * Plays puzzle levels through the shared game fixture by tapping grid cells, then checks the move
 * count, the game-over dialog, the saved stats and where each dialog button leads. Taps turns
 * (column, row) pairs into screen coordinates and waits after each tap, so blocks settle before
 * the next tap is aimed. Each test starts a level with game.Play and uses UntilGameOver to run
 * until the scene ends, which returns the dialog dump. One test parses a level file written to a
 * temporary folder by pointing TextureCache.FILE_PATH at it and restoring the old path afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace VelbeNix.Tests
{
	[Collection ("game")]
	public class PuzzleTests
	{
		readonly Game game;

		public PuzzleTests (Game game)
		{
			this.game = game;
		}

		/// <summary>Taps on grid cells (column, row) as the cells stand at each tap, letting the blocks settle between.</summary>
		void Taps (params int[] cells)
		{
			// Dividing 673.75 by 6 gives a cell size of about 112.29. Column 0 lies at the right,
			// so column c is centred at x 135 + size × (8.5 − c) and row r at y 112 + size × (r +
			// 0.5). For cell (0, 0) that is about (1089.5, 168.1).
			float size = 673.75f / 6;
			for (int i = 0; i < cells.Length; i += 2)
				game.Run (string.Format (CultureInfo.InvariantCulture, "tap {0} {1}\nwait 60", 135 + size * (8.5f - cells [i]), 112 + size * (cells [i + 1] + 0.5f)));
		}

		[Fact]
		public void EachTapIsAMoveAndClearingTheGridWithinTheTargetIsSavedAndShownOnTheLevelSelect ()
		{
			GameScene scene = game.Play (GameType.Puzzle, 1);
			IceBlock[,] grid = scene.GridLayer.iceBlocks;
			Assert.Equal (CrystalType.Red, grid [0, 0].crystalType);
			Assert.Equal (CrystalType.Blue, grid [3, 5].crystalType);
			Assert.Equal (CrystalType.Yellow, grid [4, 3].crystalType);
			Assert.Equal (CrystalType.Green, grid [8, 0].crystalType);
			// The crystal's entry animation ends on its last tile, in the engine's row-major tile order.
			Assert.Equal (((int)CrystalType.Red + 1) * IceBlock.ANIM_CRYS_FRAMES + IceBlock.ANIM_CRYS_OFFSET - 1, grid [0, 0].sprite.TileIndex1D);
			// 54 is the full 9 by 6 grid, and every block must have settled before the first tap.
			Assert.Equal (54, grid.Cast<IceBlock> ().Count (b => b.State == BlockState.Stopped));
			string hud = game.Run ("screen");
			// The same HUD label reads 4 before any tap and 1 after the first move, as checked
			// below.
			Assert.Contains ("Label \"4\" at (55,655)", hud);

			Taps (0, 0);
			Assert.Equal (1, scene.ScoreHandler.MovesUsed);
			Assert.Contains ("Label \"1\" at (55,", game.Run ("screen"));
			// Each tap is aimed at the cell as it stands after the last settle, so repeating (0,
			// 3) and (0, 0) hits whatever has fallen into those places.
			Taps (0, 3, 0, 0, 0, 3);
			string dialog = game.UntilGameOver (scene, 600);
			Assert.Contains ("well_done.png", dialog);
			Assert.Contains ("next_block.png", dialog);
			foreach (string label in new[] { "Moves", "Target", "Attempts", "Time" })
				Assert.Contains ("Label \"" + label + "\"", dialog);
			// The solve took four taps, so the saved move count equals the taps made, and a first
			// solve is saved as one attempt.
			Assert.Equal (4, UserDefault.GetPuzzleMoves (1));
			Assert.Equal (0, UserDefault.GetBlocksRemaining (1));
			Assert.Equal (1, UserDefault.GetPuzzleAttempts (1));

			game.Run ("tap 953 247");
			string select = game.WaitFor ("scene PuzzleScreen", 600);
			Assert.Contains ("puzzle_complete.png at (404,232)", select);
			string overview = game.Run ("tap 300 232\nwait 5\nscreen");
			Assert.Contains ("\"You successfully solved this Puzzle\"", overview);
			Assert.Contains ("\"on your first attempt!\"", overview);
		}

		[Fact]
		public void ARowWhoseLeadingCellsAreEmptyLoadsThemAsNone ()
		{
			string folder = Directory.CreateTempSubdirectory ("levels").FullName + "/";
			// Row 1 starts with two zeros and rows 2 to 9 are all 1s. Each attribute has six
			// characters, so the parser returns six columns of nine cells, and column k's first
			// entry comes from row 1's k-th character.
			File.WriteAllText (folder + "levels.xml", "<levels><puzzle n=\"1\" row1=\"002345\"" + string.Concat (Enumerable.Range (2, 8).Select (k => " row" + k + "=\"111111\"")) + "/></levels>");
			string textures = TextureCache.FILE_PATH;
			// The parser is expected to read the file from TextureCache.FILE_PATH. The path is
			// therefore swapped here and restored in finally, even if parsing throws.
			TextureCache.FILE_PATH = folder;
			List<CrystalType>[] columns;
			try {
				columns = LayoutParser.ParsePuzzleLevel (1, "levels.xml");
			} finally {
				TextureCache.FILE_PATH = textures;
			}
			// Leading 0s must load as None, and 2 to 5 as Blue, Purple, Green and Yellow in that
			// order.
			Assert.Equal (new[] { CrystalType.None, CrystalType.None, CrystalType.Blue, CrystalType.Purple, CrystalType.Green, CrystalType.Yellow }, columns.Select (column => column [0]));
			Assert.All (columns, column => Assert.Equal (9, column.Count));
		}

		[Fact]
		public void ClearingOverTheTargetIsAlmostAndRunningOutOfClustersIsTryAgain ()
		{
			GameScene scene = game.Play (GameType.Puzzle, 3);
			Taps (0, 0, 2, 0, 1, 0, 1, 3, 0, 1, 0, 0, 0, 4);
			string almost = game.UntilGameOver (scene, 600);
			Assert.Contains ("puzzleAlmost.png", almost);
			Assert.Contains ("next_block.png", almost);

			// This tap on the almost dialog puts the same scene back into Running; it does not
			// load a new scene.
			game.Run ("tap 953 511\nwait 120");
			Assert.Equal (GameState.Running, scene.State);
			Taps (0, 0, 5, 0, 2, 0, 0, 1, 0, 3, 0, 3, 0, 4);
			// Blocks are still on the grid when the round ends, so the end comes from no cluster
			// being left, not from an empty grid.
			Assert.True (scene.GridLayer.iceBlocks.Cast<IceBlock> ().Any (b => b.State == BlockState.Stopped));
			string stuck = game.UntilGameOver (scene, 600);
			Assert.Contains ("try_again.png", stuck);
			// A failed puzzle offers no next button, and retry is drawn at (953,643) instead.
			Assert.DoesNotContain ("next_block.png", stuck);
			Assert.Contains ("retry_block.png at (953,643)", stuck);
		}

		[Fact]
		public void APuzzleWithNoClusterLeftEndsWhateverColoursAreLeft ()
		{
			GameScene scene = game.Play (GameType.Puzzle, 7);
			CrystalType[] colours = { CrystalType.Red, CrystalType.Blue, CrystalType.Purple, CrystalType.Green, CrystalType.Yellow };
			Taps (5, 0);
			// Recolours each stopped block by (x + 2y) mod 5, so no two orthogonal neighbours
			// match: a step in x changes the value by 1 and a step in y by 2, and neither is a
			// multiple of 5. For example, (0,0) becomes Red, (1,0) Blue and (0,1) Purple.
			foreach (IceBlock block in scene.GridLayer.iceBlocks)
				if (block.State == BlockState.Stopped)
					block.SetCrystalType (colours [(block.GridLocation.X + 2 * block.GridLocation.Y) % 5]);
			Assert.Contains ("try_again.png", game.UntilGameOver (scene, 600));
		}

		[Fact]
		public void RetryInGameSavesTheAttemptAndRestartsTheLevel ()
		{
			GameScene scene = game.Play (GameType.Puzzle, 6);
			int attempts = UserDefault.GetPuzzleAttempts (6);
			Taps (5, 0);
			Assert.Equal (1, scene.ScoreHandler.MovesUsed);
			// Retrying in game counts the try being abandoned as an attempt, resets the moves to 0
			// and refills all 54 cells.
			game.Run ("tap 52 165\nwait 300");
			Assert.Equal (attempts + 1, UserDefault.GetPuzzleAttempts (6));
			Assert.Equal (0, scene.ScoreHandler.MovesUsed);
			Assert.Equal (54, scene.GridLayer.iceBlocks.Cast<IceBlock> ().Count (b => b.State == BlockState.Stopped));
		}

		[Fact]
		public void GameOverNextLoadsTheNextLevelInTheSameSceneRetryReplaysAndHomeReturnsToTheLevelSelect ()
		{
			GameScene scene = game.Play (GameType.Puzzle, 1);
			Taps (0, 0, 0, 3, 0, 0, 0, 3);
			game.UntilGameOver (scene, 600);
			// A level entered for the first time shows its banner before the grid fills.
			game.Run ("tap 953 643\nwait 600");
			Assert.Same (scene, Director.Instance.CurrentScene);
			Assert.Equal (2, scene.level);
			Assert.Equal (CrystalType.Purple, scene.GridLayer.iceBlocks [4, 0].crystalType);
			Assert.Contains ("Label \"6\" at (55,655)", game.Run ("screen"));

			Taps (0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 4);
			game.UntilGameOver (scene, 600);
			// Retry on the game-over dialog replays level 2 in the same scene, with the moves
			// reset.
			game.Run ("tap 953 511\nwait 600");
			Assert.Equal (2, scene.level);
			Assert.Equal (GameState.Running, scene.State);
			Assert.Equal (0, scene.ScoreHandler.MovesUsed);

			Taps (0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 4);
			game.UntilGameOver (scene, 600);
			game.Run ("tap 953 247");
			game.WaitFor ("scene PuzzleScreen", 600);
		}
	}
}
