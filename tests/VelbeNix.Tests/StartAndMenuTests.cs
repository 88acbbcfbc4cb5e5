/*
 * Checks start-up and the main menu through the shared game fixture. The start test reads the
 * scene lines logged while the game started and expects the splash screens in order, ending in the
 * menu, and a save file on disk. The other tests show a MenuScreen built with true or false and
 * check what taps drop in, open or close.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace VelbeNix.Tests
{
	[Collection ("game")]
	public class StartAndMenuTests
	{
		readonly Game game;

		public StartAndMenuTests (Game game)
		{
			this.game = game;
		}

		[Fact]
		public void StartRunsTheSplashScreensByTimerOrTapIntoTheMenuAndCreatesTheSave ()
		{
			// Multiline makes ^ and $ match at each line, so every logged scene change is
			// captured, in order.
			string[] scenes = Regex.Matches (game.StartOutput, "^scene (.*)$", RegexOptions.Multiline).Select (m => m.Groups [1].Value.Trim ()).ToArray ();
			Assert.Equal (new[] { "SplashScreen1", "SplashScreen2", "SplashScreen3", "SplashScreenCI", "MenuScreen" }, scenes);
			Assert.True (File.Exists (game.SaveFile));
		}

		[Fact]
		public void PlayDropsTheFourModeBlocks ()
		{
			game.Show (new MenuScreen (true));
			// Before the tap only the play block is drawn, and no mode block is.
			string before = game.Run ("wait 240\nscreen");
			Assert.Single (Game.Lines (before, "menu-main-play.png at (800,376)"));
			Assert.Empty (Game.Lines (before, "menu-main-marathon.png"));

			string after = game.Run ("tap 800 375\nwait 60\nscreen");
			foreach (string block in new[] { "marathon.png at (652,227)", "challenge.png at (652,376)", "puzzle.png at (652,524)", "tutorial.png at (652,673)" })
				Assert.Single (Game.Lines (after, "menu-main-" + block));
		}

		[Fact]
		public void MoreOpensTheStudioSite ()
		{
			game.Show (new MenuScreen (false), 120);
			Assert.Contains ("browser: http://www.studio.example", game.Run ("tap 800 672"));
		}

		[Fact]
		public void TutorialOpensOverADimLayerTurnsPagesAndClosesOnItsCrossOrOutside ()
		{
			game.Show (new MenuScreen (false), 120);
			string open = game.Run ("tap 651 672\nwait 5\nscreen");
			Assert.Single (Game.Lines (open, "1-px-black-menu.png"));
			Assert.Single (Game.Lines (open, "ImageBox TutorialScreen1"));

			// An upward drag across the page turns it to the second tutorial image.
			string turned = game.Run ("down 700 600\nmove 700 450\nup 700 300\nwait 5\nscreen");
			Assert.Single (Game.Lines (turned, "ImageBox TutorialScreen2"));

			// Closing must leave neither the dialog nor the dim layer behind.
			string crossed = game.Run ("tap 300 700\nwait 5\nscreen");
			Assert.Empty (Game.Lines (crossed, "dialog_background-menu.png"));
			Assert.Empty (Game.Lines (crossed, "1-px-black-menu.png"));

			game.Run ("tap 651 672\nwait 5");
			// The tutorial is opened again, and a tap far from the dialog must close it too.
			string outside = game.Run ("tap 150 150\nwait 5\nscreen");
			Assert.Empty (Game.Lines (outside, "dialog_background-menu.png"));
		}
	}
}
