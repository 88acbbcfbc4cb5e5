/*
 * Checks the leaderboard screen made with PSNLeaderboard(false): the local table, staying local
 * when the network comes up, the online boards after a retry, and the back arrow. Going online
 * means starting the fixture's loopback listener, and each test that starts it stops it again in a
 * finally block so later tests begin offline.
 */
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Xunit;

namespace VelbeNix.Tests
{
	[Collection ("game")]
	public class LeaderboardTests
	{
		readonly Game game;

		public LeaderboardTests (Game game)
		{
			this.game = game;
		}

		/// <summary>
		/// Ten blank ScoreItems: the table keeps its ten slots but holds no scores.
		/// </summary>
		static void EmptyTable ()
		{
			UserDefault.MarathonLocalScores.Clear ();
			for (int i = 0; i < 10; i++)
				UserDefault.MarathonLocalScores.Add (new ScoreItem ());
		}

		[Fact]
		public void ShowLocalListsTheSavedTopTenBestFirstOrNoScores ()
		{
			EmptyTable ();
			game.Show (new PSNLeaderboard (false));
			Assert.Contains ("\"Online Leaderboards Disabled\"", game.Run ("screen"));
			string empty = game.Run ("tap 760 450\nwait 5\nscreen");
			Assert.Contains ("ui Label \"Local Leaderboard\"", empty);
			Assert.Contains ("\"No Scores Available\"", empty);
			Assert.DoesNotContain ("ui Label \"All Time\"", empty);

			EmptyTable ();
			UserDefault.UpdateMarathonLocalScore ("ANNA", 5000, 3);
			// BO's 9000 beats ANNA's 5000, so BO is rank 1 at x 218 and ANNA follows at x 274, 56
			// further on.
			UserDefault.UpdateMarathonLocalScore ("BO", 9000, 5);
			game.Show (new PSNLeaderboard (false));
			string table = game.Run ("tap 760 450\nwait 5\nscreen");
			Assert.Contains ("ui Label rank \"   1\" at (218,", table);
			Assert.Contains ("ui Label name \"BO\" at (218,", table);
			Assert.Contains ("ui Label score \"9000\" at (218,", table);
			Assert.Contains ("ui Label metascore \"5\" at (218,", table);
			Assert.Contains ("ui Label name \"ANNA\" at (274,", table);
		}

		[Fact]
		public void ShowLocalStaysWhenTheConnectionComesUp ()
		{
			game.Show (new PSNLeaderboard (false));
			game.Run ("tap 760 450\nwait 5");
			game.Online (true);
			try {
				// Idle gives real time as well as frames, so the background connectivity check can
				// notice the listener.
				string later = game.Idle (150);
				Assert.DoesNotContain ("\"You are now Online, Retry\"", later);
				Assert.Contains ("ui Label \"Local Leaderboard\"", later);
			} finally {
				game.Online (false);
			}
		}

		[Fact]
		public void OnlineRetrySignsInAndFillsTheBoardsOfEachModeWithJumpToRank ()
		{
			game.Show (new PSNLeaderboard (false));
			Assert.Contains ("\"Online Leaderboards Disabled\"", game.Idle (150));

			game.Online (true);
			try {
				game.WaitFor ("\"You are now Online, Retry\"");
				game.Run ("tap 760 585");
				string allTime = game.WaitFor ("ui Label name \"CrystalKing\"");
				Assert.Equal (Sce.PlayStation.Core.Services.NetworkState.NP_ONLINE, Sce.PlayStation.Core.Services.Network.State);
				Assert.Contains ("Label \"Marathon Mode\"", allTime);
				Assert.Contains ("ui Label \"All Time\"", allTime);

				// The same tap switches between the player's rank, 14, and the top of the board.
				string jumped = game.Run ("tap 960 684\nwait 2\nscreen");
				Assert.Contains ("ui Label rank \"   14\"", jumped);
				Assert.Contains ("ui Label name \"VelbeNixPlayer\"", jumped);
				Assert.Contains ("ui Label rank \"   1\"", game.Run ("tap 960 684\nwait 2\nscreen"));

				List<string> pages = new List<string> ();
				for (int page = 0; page < 4; page++) {
					// Dragging from y 700 up to y 200 turns one page; pages[0] shows Monthly and
					// pages[3] shows Friends.
					string turned = game.Run ("down 700 700\nmove 700 450\nup 700 200\nwait 2\nscreen");
					pages.Add (turned);
				}
				Assert.Contains ("ui Label \"Monthly\"", pages [0]);
				Assert.Contains ("ui Label \"Friends\"", pages [3]);
				Assert.Contains ("ui Label name \"VelbeNixPlayer\"", pages [3]);
				// Each tap on this spot moves to the next mode: Marathon, then Puzzle, then
				// Challenge, then Marathon again.
				string puzzle = game.Run ("tap 46 730\nwait 5\nscreen");
				Assert.Contains ("Label \"Puzzle Mode\"", puzzle);
				Assert.Contains ("Label \"Solved\"", puzzle);
				string challenge = game.Run ("tap 46 730\nwait 5\nscreen");
				Assert.Contains ("Label \"Challenge Mode\"", challenge);
				Assert.Contains ("Label \"Stars\"", challenge);
				Assert.Contains ("Label \"Marathon Mode\"", game.Run ("tap 46 730\nwait 5\nscreen"));
			} finally {
				game.Online (false);
			}
		}

		[Fact]
		public void BackArrowReturnsThroughTheLoadingScreenToTheMenu ()
		{
			game.Show (new PSNLeaderboard (false));
			game.Run ("tap 760 450\nwait 5\ntap 1020 215\nwait 5");
			// Right after the tap the current scene is a transition whose next scene is the
			// loading screen.
			Assert.IsType<LoadingScreen> (((TransitionScene)Director.Instance.CurrentScene).NextScene);
			game.WaitFor ("scene MenuScreen", 600);
		}
	}
}
