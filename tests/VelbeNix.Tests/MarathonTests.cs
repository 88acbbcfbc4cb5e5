/*
 * Plays marathon games through the shared Game fixture and checks the burner's drag and heat,
 * cluster scoring with the multiplier, the lightning and vortex power-ups, the level-up after 50
 * destroyed blocks, the records and local table saved at game over, the game-over buttons and the
 * pause dialog. Tests set crystal types on grid blocks directly to build clusters, tap them with
 * run-protocol lines, and read the score handler, the saved values and the printed screen
 * listings.
 */
using System.Linq;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace VelbeNix.Tests
{
	[Collection ("game")]
	public class MarathonTests
	{
		readonly Game game;

		public MarathonTests (Game game)
		{
			this.game = game;
		}

		/// <summary>Gives blocks of the bottom grid column the type, so that they form a cluster.</summary>
		static void Colour (GameScene scene, CrystalType type, params int[] rows)
		{
			foreach (int r in rows)
				scene.GridLayer.iceBlocks [0, r].SetCrystalType (type);
		}

		[Fact]
		public void ACrystalDraggedFromTheBurnerFillsAnEmptyBlockAndClustersPopWithTheMultiplier ()
		{
			GameScene scene = game.Play (GameType.Marathon);
			IceBlock target = scene.GridLayer.iceBlocks [1, 0];
			Assert.Equal (CrystalType.None, target.crystalType);
			CrystalType dealt = scene.carouselLayer.draggableCrystal._crystalType;
			// Presses on the burner, drags away, and releases over the target's screen position.
			game.Run ("down 1160 455\nmove 1000 300\nup " + (int)target.Position.X + " " + (int)target.Position.Y + "\nwait 30");
			Assert.Equal (dealt, target.crystalType);
			// The drop's steam puff is gone once it has played.
			Assert.DoesNotContain ("game_atlas_explosion.png", game.Run ("wait 30\nscreen"));

			// A colour other than the dropped one keeps the crystal at (1, 0) out of the later
			// cluster at Y 0 to 2.
			CrystalType other = dealt == CrystalType.Red ? CrystalType.Blue : CrystalType.Red;
			Colour (scene, other, 3, 4, 5);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 4]) + "\nwait 10");
			// Three blocks at multiplier 1 give 300, which is 100 a block.
			Assert.Equal (300, scene.ScoreHandler.Score);
			Assert.Equal (3, scene.ScoreHandler.BlocksDestroyed);

			game.Run ("wait 40");
			Colour (scene, other, 0, 1, 2);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 1]) + "\nwait 10");
			Assert.Equal (2, scene.ScoreHandler.CurrentMultiplier);
			// Popped soon after the first, the second three score 300 × 2 = 600, for 900 in all.
			Assert.Equal (900, scene.ScoreHandler.Score);
			string hud = game.Run ("wait 240\nscreen");
			Assert.Contains ("Label \"900\"", hud);
		}

		[Fact]
		public void AHeatedCrystalMeltsTheBlockAndPowerUpsClearTheirBlocks ()
		{
			GameScene scene = game.Play (GameType.Marathon);
			IceBlock target = scene.GridLayer.iceBlocks [1, 4];
			game.Run ("down 1160 455\nwait 170");
			Assert.True (scene.carouselLayer.draggableCrystal.IsOnFire ());
			game.Run ("move 1000 500\nup " + (int)target.Position.X + " " + (int)target.Position.Y + "\nwait 5");
			// The heated crystal melts the block instead of filling it, and the melt counts no
			// destroyed blocks.
			Assert.False (target.CanTakeCrystal);
			Assert.Equal (0, scene.ScoreHandler.BlocksDestroyed);

			game.Run ("wait 200");
			// Waits for the X = 0 line to settle, with every block stopped or gone, so the count
			// below is stable.
			game.RunUntil (() => Enumerable.Range (0, 6).All (r => scene.GridLayer.iceBlocks [0, r].State == BlockState.Stopped || scene.GridLayer.iceBlocks [0, r].State == BlockState.Inactive), 600);
			Colour (scene, CrystalType.Lightning, 2);
			int standing = Enumerable.Range (0, 6).Count (r => scene.GridLayer.iceBlocks [0, r].State != BlockState.Inactive);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 2]) + "\nwait 60");
			// Lightning destroys every standing block of its line; the count started at 0 in this
			// game.
			Assert.Equal (standing, scene.ScoreHandler.BlocksDestroyed);

			game.Run ("wait 200");
			Colour (scene, CrystalType.Vortex, 0);
			// The vortex takes its first colour 3 s after it appears and a new one every 3 s.
			game.Run ("wait 200");
			CrystalType cleared = scene.GridLayer.iceBlocks [0, 0].vortexType;
			// Y 3 and Y 5 are not next to each other, so they go for their colour rather than as a
			// cluster; the expected three are these two and the vortex.
			Colour (scene, cleared, 3, 5);
			int before = scene.ScoreHandler.BlocksDestroyed;
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 0]) + "\nwait 60");
			Assert.Equal (before + 3, scene.ScoreHandler.BlocksDestroyed);
		}

		[Fact]
		public void ClearingTheLevelsQuotaLevelsUpWithTheBannerAndFasterDrops ()
		{
			GameScene scene = game.Play (GameType.Marathon);
			float delay = scene.GridLayer.blockDropDelay;
			while (scene.ScoreHandler.BlocksDestroyed < 50) {
				// A row that reaches the far end starts the countdown: clear it before it ends the game.
				game.RunUntil (() => {
					IceBlock[] stopped = Game.Stopped (scene);
					return stopped.Length >= 20 || stopped.Any (b => b.countdownBlock);
				}, 6000);
				// All settled blocks turn green and the fullest Y line is tapped, so each round
				// clears as many as it can until 50 are destroyed.
				IceBlock[] blocks = Game.Stopped (scene);
				foreach (IceBlock block in blocks)
					block.SetCrystalType (CrystalType.Green);
				game.Run (Game.Tap (Game.FullestRow (blocks)) + "\nwait 30");
			}
			game.RunUntil (() => game.Run ("screen").Contains ("level_up.png"), 600);
			Assert.Equal (2, scene.ScoreHandler.CurrentLevel);
			// At level 2 the drop delay is 0.1 less, checked to three decimals.
			Assert.Equal (delay - 0.1f, scene.GridLayer.blockDropDelay, 3);
		}

		[Fact]
		public void AtGameOverTheRecordsAreSavedAndTheDialogRevealsThemAndTheNameGoesInTheLocalTable ()
		{
			// A full table, 950 down to 50 at level 7, with voices on.
			UserDefault.MarathonLocalScores.Clear ();
			for (int rank = 1; rank <= 10; rank++)
				UserDefault.UpdateMarathonLocalScore ("P" + rank, 1050 - rank * 100, 7);
			UserDefault.SetIntegerForKey (UserDefault.VOICES_ENABLED, 1);
			// Zeroed records make this game's results new highs, which the new-icon check needs.
			foreach (int record in new[] { UserDefault.MARATHON_HIGH_SCORE, UserDefault.MARATHON_HIGH_CLUSTER, UserDefault.MARATHON_HIGH_LEVEL })
				UserDefault.SetIntegerForKey (record, 0);
			UserDefault.SetFloatForKey (UserDefault.MARATHON_HIGH_TIME, 0);
			GameScene scene = game.Play (GameType.Marathon);
			// A 2 × 2 yellow square at X 0–1, Y 4–5 forms one cluster of four, worth 400 at
			// multiplier 1 and the high cluster of 4 checked later.
			foreach (IceBlock block in new[] { scene.GridLayer.iceBlocks [0, 4], scene.GridLayer.iceBlocks [1, 4], scene.GridLayer.iceBlocks [0, 5], scene.GridLayer.iceBlocks [1, 5] })
				block.SetCrystalType (CrystalType.Yellow);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 5]));
			game.RunUntil (() => scene.GridLayer.iceBlocks.Cast<IceBlock> ().Any (b => b.countdownBlock), 12000);
			// The countdown ticks with the sound of its block's row.
			string tick = "tick" + (scene.GridLayer.iceBlocks.Cast<IceBlock> ().First (b => b.countdownBlock).GridLocation.Y + 1) + ".wav";
			// Muting the tick first means a volume above 0 afterwards shows that the countdown set
			// it again.
			AudioCache.SetEffectVolume (tick, 0);
			Assert.Contains ("Label \"9\"", game.Run ("wait 90\nscreen"));
			Assert.True (AudioCache.GetEffectVolume (tick) > 0);

			string dialog = game.UntilGameOver (scene, 12000);
			Assert.Contains ("game_over_text.png", dialog);
			Assert.Contains ("Label \"400\"", dialog);
			Assert.Contains ("new-icon.png", dialog);
			Assert.Equal (400, UserDefault.GetIntegerForKey (UserDefault.MARATHON_HIGH_SCORE));
			Assert.Equal (4, UserDefault.GetIntegerForKey (UserDefault.MARATHON_HIGH_CLUSTER));
			Assert.Equal (scene.ScoreHandler.SessionTime, UserDefault.GetFloatForKey (UserDefault.MARATHON_HIGH_TIME), 0.1f);

			// 400 lies between P6's 450 and P7's 350, so it enters the full table at rank 7, index
			// 6, and the dialog asks for a name.
			Assert.Contains ("ui EditableText", dialog);
			game.Run ("type TESTER\ntap 819 450\nwait 60");
			Assert.Equal ("TESTER", UserDefault.MarathonLocalScores [6].UserName);
			// Each entry takes four keys: index 6 sits at offset 24 and holds 400, while index 9,
			// at offset 36, now holds the old 150 because 50 dropped off.
			Assert.Equal (400, UserDefault.GetIntegerForKey (UserDefault.MARATHON_LOCAL_SCORES + 24));
			Assert.Equal (150, UserDefault.GetIntegerForKey (UserDefault.MARATHON_LOCAL_SCORES + 36));
			Assert.Equal (1, UserDefault.GetIntegerForKey (UserDefault.VOICES_ENABLED));

			string allTime = game.Run ("tap 826 580\nwait 120\nscreen");
			Assert.Contains ("Label \"400\"", allTime);
			game.Run ("tap 953 510\nwait 5");
			game.WaitFor ("scene PSNLeaderboard", 600);
			Assert.Contains ("ui Label name \"TESTER\"", game.Run ("tap 760 450\nwait 5\nscreen"));
		}

		[Fact]
		public void GameOverContinuePlaysAgainFromLevelOneAndHomeGoesToTheMenu ()
		{
			GameScene scene = game.Play (GameType.Marathon);
			string dialog = game.UntilGameOver (scene, 12000);
			// A score that makes the local table asks for a name first, so one is entered before
			// the buttons are tapped.
			if (dialog.Contains ("ui EditableText"))
				game.Run ("type X\ntap 819 450\nwait 60");
			game.Run ("tap 953 643\nwait 30");
			Assert.Equal (GameState.Running, scene.State);
			Assert.Equal (1, scene.ScoreHandler.CurrentLevel);
			Assert.Equal (0, scene.ScoreHandler.Score);

			dialog = game.UntilGameOver (scene, 12000);
			if (dialog.Contains ("ui EditableText"))
				game.Run ("type X\ntap 819 450\nwait 60");
			game.Run ("tap 953 247\nwait 5");
			game.WaitFor ("scene MenuScreen", 600);
		}

		[Fact]
		public void PauseFreezesTheGameAndItsDialogResumesRetriesSetsVolumesAndTracksOrGoesHome ()
		{
			GameScene scene = game.Play (GameType.Marathon);
			string paused = game.Run ("tap 50 740\nwait 90\nscreen");
			Assert.Equal (GameState.Paused, scene.State);
			Assert.Contains ("paused_text.png", paused);
			Assert.Contains ("retry_block.png at (953,450)", paused);
			float time = scene.GridLayer.gameTime;
			game.Run ("wait 60");
			Assert.Equal (time, scene.GridLayer.gameTime);

			// Two upward knob drags: the music knob from y 635 to 450 and the effects knob from
			// 635 to 300.
			string dragged = game.Run ("down 630 635\nmove 630 450\nup 630 450\ndown 730 635\nmove 730 300\nup 730 300\nwait 2\nscreen");
			Assert.Contains ("volume 0.50", dragged);
			Assert.InRange (AudioCache.sfxVolume, 0.05f, 0.3f);
			string music = Game.Lines (dragged, "music ") [0];
			// Tapping 530 670 changes the music line of the listing, so a different track is
			// chosen.
			Assert.NotEqual (music, Game.Lines (game.Run ("tap 530 670\nwait 2\nscreen"), "music ") [0]);

			game.Run ("tap 953 643\nwait 90");
			Assert.Equal (GameState.Running, scene.State);
			// Resuming saves the music volume that the drag set, 0.5.
			Assert.Equal (0.5f, UserDefault.GetFloatForKey (UserDefault.BGM_VOLUME), 2);
			game.Run ("wait 30");
			Assert.True (scene.GridLayer.gameTime > time);

			// Retry while the score still rolls up: the next game's score rolls too.
			Colour (scene, CrystalType.Red, 0, 1, 2);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 1]) + "\nwait 10");
			// Pauses and retries 10 frames after a pop, while the score still rolls up.
			game.Run ("tap 50 740\nwait 90\ntap 953 450\nwait 30");
			Assert.Equal (GameState.Running, scene.State);
			Assert.True (scene.GridLayer.gameTime < 1);
			game.Run ("wait 300");
			Colour (scene, CrystalType.Red, 0, 1, 2);
			game.Run (Game.Tap (scene.GridLayer.iceBlocks [0, 1]));
			// After 240 frames the HUD label at x 55 must show the new game's score.
			Assert.Contains ("Label \"" + scene.ScoreHandler.Score + "\" at (55,", game.Run ("wait 240\nscreen"));

			// The music knob dragged past the bottom of its bar mutes, and the mute is saved.
			game.Run ("tap 50 740\nwait 90\ndown 630 450\nmove 630 100\nup 630 100\nwait 2\ntap 953 643\nwait 90");
			Assert.Equal (0f, UserDefault.GetFloatForKey (UserDefault.BGM_VOLUME));
			// Restores both the saved and the live music volume, since the later tests in the
			// collection share them.
			UserDefault.SetFloatForKey (UserDefault.BGM_VOLUME, 0.5f);
			AudioCache.SetBackGroundVolume (0.5f);

			game.Run ("tap 50 740\nwait 90\ntap 953 247\nwait 5");
			game.WaitFor ("scene MenuScreen", 600);
		}
	}
}
