/*
 * Drives the menu screens through the shared game fixture. Each test shows a screen, runs a script
 * of taps, drags, waits and screen dumps, and then checks the dumped text, the values saved
 * through UserDefault, or the scene the Director moves to. Saved stats are written through
 * UserDefault before the screens that report them are shown or opened. Tests that start a level
 * wait for the fade to reach a GameScene and then read its game type and level. The class is in
 * the "game" collection, so its tests share one Game and run one after another with the other
 * tests of that collection.
 */
using System.IO;
using System.Reflection;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace VelbeNix.Tests
{
	[Collection ("game")]
	public class MenuScreensTests
	{
		readonly Game game;

		public MenuScreensTests (Game game)
		{
			this.game = game;
		}

		/// <summary>
		/// Returns the scene that the current transition leads to. The assertion fails when the
		/// Director is not fading toward a GameScene, and it uses the given screen dump as its
		/// message, so a failure shows what was on screen.
		/// </summary>
		static GameScene LoadingInto (string output)
		{
			TransitionScene fade = Director.Instance.CurrentScene as TransitionScene;
			Assert.True (fade != null && fade.NextScene is GameScene, output);
			return (GameScene)fade.NextScene;
		}

		[Fact]
		public void PuzzleLevelNumberOpensItsOverviewWithTheSavedRecordAndPlayStartsIt ()
		{
			// Stats for puzzle 5 are saved before the screen is built. The overview opened next is
			// expected to echo 9 moves and 4 blocks from these values, and to report a first
			// attempt.
			UserDefault.UpdatePuzzleStats (5, 9, 4, 30f);
			game.Show (new PuzzleScreen ());
			string overview = game.Run ("tap 516 450\nwait 5\nscreen");
			Assert.Contains ("\"6 Move Puzzle\"", overview);
			Assert.Contains ("\"You got down to 4 blocks\"", overview);
			Assert.Contains ("\"in 9 moves on your first attempt!\"", overview);
			Assert.Single (Game.Lines (overview, "difficulty_bar_white.png"));

			// A second tap closes the overview, so no dialog background may be left in the dump.
			Assert.Empty (Game.Lines (game.Run ("tap 1150 450\nwait 5\nscreen"), "dialog_background-menu.png"));
			// Cleared over the target: no blocks left.
			UserDefault.UpdatePuzzleStats (4, PuzzleCache.GetPuzzleLevelTarget (4) + 2, 0, 30f);
			// These stats are written while the select screen is already showing, and the overview
			// opened afterwards reports 0 blocks. So the overview reads the saved record at the
			// moment it opens.
			Assert.Contains ("\"You got down to 0 blocks\"", game.Run ("tap 516 232\nwait 5\nscreen\ntap 1150 450\nwait 5"));

			// Play first fades to a LoadingScreen. A second fade then leads to the GameScene, and
			// WaitFor blocks until that second transition is logged.
			string play = game.Run ("tap 300 232\nwait 5\ntap 965 735\nwait 5\nscreen");
			Assert.Contains ("scene TransitionSolidFade -> LoadingScreen", play);
			game.WaitFor ("scene TransitionSolidFade -> GameScene");
			GameScene next = LoadingInto (play);
			Assert.Equal (GameType.Puzzle, next.gameType);
			Assert.Equal (1, next.level);
		}

		[Fact]
		public void ChallengeLevelsOpenFromSavedStarsAndPlayStartsTheChosenOne ()
		{
			// Each challenge level keeps its stars at CHALLENGE_STARS plus a stride of 4 per
			// level, so level 1 is at offset 0, level 2 at 4 and level 12 at 44. Levels 1 and 2
			// get one star each and the rest get none.
			for (int level = 1; level <= 12; level++)
				UserDefault.SetIntegerForKey (UserDefault.CHALLENGE_STARS + (level - 1) * 4, level <= 2 ? 1 : 0);
			game.Show (new ChallengeScreen (0));
			string select = game.Run ("screen");
			Assert.Equal (5, Game.Lines (select, "menu-block-empty.png").Length);
			Assert.Single (Game.Lines (select, "ui Label \"5\""));
			Assert.Empty (Game.Lines (select, "ui Label \"6\""));

			string overview = game.Run ("tap 300 232\nwait 5\nscreen");
			foreach (string text in new[] { "\"NEW CHALLENGER\"", "\"7000\"", "\"10000\"", "\"34000\"", "\"180\"", "\"Score\"" })
				Assert.Contains (text, overview);

			game.Run ("tap 965 735\nwait 5");
			game.WaitFor ("scene TransitionSolidFade -> GameScene");
			GameScene next = LoadingInto (overview);
			Assert.Equal (GameType.Challenge, next.gameType);
			Assert.Equal (1, next.level);
		}

		[Fact]
		public void SettingsSlidersSetTheVolumesWhileDraggedAndSaveThemOnLeaving ()
		{
			game.Show (new SettingsScreen ());
			// Dragging the first slider down to y 450 sets the background volume to 0.5 while the
			// finger is still down, and the dump logs it as volume 0.50.
			string dragged = game.Run ("down 262 706\nmove 262 450\nscreen");
			Assert.Equal (0.5f, AudioCache.GetBackgroundVolume (), 2);
			Assert.Contains ("volume 0.50", dragged);
			string effects = game.Run ("up 262 450\ndown 390 706\nmove 390 300\nup 390 300\nwait 2\nscreen");
			Assert.Equal (0.21f, AudioCache.sfxVolume, 2);
			Assert.Single (Game.Lines (effects, "sfx_1-menu.png"));

			// Leaving the settings screen is what writes the volumes to the save.
			game.Run ("tap 1020 215\nwait 5");
			// The next start reads the save file again.
			typeof (UserDefault).GetField ("persistentMemoryData", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
			UserDefault.init ();
			Assert.Equal (0.5f, UserDefault.GetFloatForKey (UserDefault.BGM_VOLUME), 2);
			Assert.Equal (0.2f, UserDefault.GetFloatForKey (UserDefault.SFX_VOLUME), 2);
		}

		[Fact]
		public void TwitterSignInWithAPinSavesTheTokenAndSignOutDeletesIt ()
		{
			// Online is switched back off in finally, so a failing assert cannot leave later tests
			// with the network on.
			game.Online (true);
			try {
				game.Show (new SettingsScreen ());
				string browser = game.Run ("tap 627 378");
				game.WaitFor ("\"Please Enter Pin...\"");
				string opened = game.Run ("screen");
				Assert.Contains ("ui EditableText", opened);
				// The wait below ends once the sign-in image is drawn at half alpha. After that,
				// the settings file must hold a user id.
				game.Run ("type 1234\ntap 770 450");
				string signedIn = game.WaitFor ("sign-in-twitter.png at (627,378) alpha 0.5");
				Assert.Empty (Game.Lines (signedIn, "small-dialog.png"));
				Assert.Contains ("<UserId>", File.ReadAllText ("/Documents/setting.xml"));

				game.Run ("tap 627 603\nwait 5");
				// Signing out removes the whole settings file, not only the token.
				Assert.False (File.Exists ("/Documents/setting.xml"));

				game.Run ("tap 627 378");
				game.WaitFor ("\"Please Enter Pin...\"");
				// Submitting an empty PIN ends in a failure message and writes no settings file.
				game.Run ("type\ntap 770 450");
				game.WaitFor ("\"Submission Failed\"");
				Assert.False (File.Exists ("/Documents/setting.xml"));
			} finally {
				game.Online (false);
			}
			// With the network off again, the same sign-in tap is expected to report that the
			// network is unavailable.
			game.Show (new SettingsScreen ());
			game.Run ("tap 627 378");
			game.WaitFor ("\"Network Unavailable\"");
		}

		[Fact]
		public void CreditsListTheNamesInTheirSectionsAndGoBackToSettings ()
		{
			game.Show (new SettingsScreen ());
			string credits = game.Run ("tap 850 450\nwait 5");
			// The tap's output is replaced by the output WaitFor returns, so the asserts check the
			// dump taken once CreditsScreen is logged.
			credits = game.WaitFor ("scene CreditsScreen");
			Assert.Contains ("ui CreditListItem", credits);
			Assert.Contains ("ui Label \"LEAD ENGINEERS\"", credits);
			Assert.Contains ("ui Label \"Neil Ashby\"", credits);
			game.Run ("tap 1020 215\nwait 5");
			Assert.IsType<SettingsScreen> (Director.Instance.CurrentScene);
		}

		[Fact]
		public void BackArrowsReturnToTheMainMenu ()
		{
			// Each screen is shown fresh, and the same back tap must leave the Director on
			// MenuScreen.
			foreach (Scene screen in new Scene[] { new PuzzleScreen (), new ChallengeScreen (0), new SettingsScreen () }) {
				game.Show (screen);
				game.Run ("tap 1020 215\nwait 5");
				Assert.IsType<MenuScreen> (Director.Instance.CurrentScene);
			}
		}
	}
}
