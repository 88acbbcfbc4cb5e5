/*
 * Checks sharing a result from the game-over dialog, both signed in and signed out. SignIn writes
 * or deletes a saved access token through Twitter_Settings. GameOver ends a round and answers any
 * text prompt, so the dialog's buttons can be tapped. Each test switches Online on and back off in
 * finally, and the signed-in test also deletes its token, so later tests start signed out. Tweets
 * are checked through the "tweet:" lines in the fixture output.
 */
using System.IO;
using System.Linq;
using TweetSharp;
using Xunit;

namespace VelbeNix.Tests
{
	[Collection ("game")]
	public class ShareTests
	{
		readonly Game game;

		public ShareTests (Game game)
		{
			this.game = game;
		}

		static void SignIn (bool signedIn)
		{
			Twitter_Settings settings = new Twitter_Settings ();
			if (!signedIn) {
				settings.Delete ();
				return;
			}
			// A token with placeholder values is saved so the game reads as signed in.
			settings.Model.AccessToken = new OAuthAccessToken { Token = "access", TokenSecret = "secret", UserId = 42 };
			settings.Save ();
		}

		/// <summary>Ends the game (a puzzle by its solution, the others by their countdown) and waits for the dialog's buttons.</summary>
		string GameOver (GameScene scene, string solution = "")
		{
			game.Run (solution);
			// Marathon and challenge rounds end only when their countdown runs out, which is why
			// the frame limit is as large as 20000.
			game.RunUntil (() => scene.State == GameState.GameOver, 20000);
			string dialog = game.Idle (400);
			// When the game-over screen asks for text, a letter is typed and confirmed so the
			// buttons beneath can be reached.
			if (dialog.Contains ("ui EditableText"))
				dialog = game.Run ("type A\ntap 819 450\nwait 60\nscreen");
			return dialog;
		}

		[Fact]
		public void SignedInShareTweetsEachModesResultAndTheDialogsButtonsWorkAgain ()
		{
			SignIn (true);
			game.Online (true);
			try {
				GameScene marathon = game.Play (GameType.Marathon);
				Assert.DoesNotContain ("twitter_block.png at (953,379) alpha", GameOver (marathon));
				string shared = game.Run ("tap 953 379\nwait 5") + game.WaitFor ("\"Tweet Sent\"");
				// There must be exactly one tweet line, so one tap sends one tweet.
				Assert.Single (shared.Split ('\n').Where (l => l.StartsWith ("tweet: ")));
				Assert.Contains ("tweet: I scored 0 points in VelbeNix Marathon, reaching level 1!", shared);
				// Dismissing the confirmation must remove it, and the dialog's own button must
				// still lead back to the menu afterwards.
				game.Run ("tap 819 450\nwait 30");
				Assert.DoesNotContain ("ui Label \"Tweet Sent\"", game.Run ("screen"));
				game.Run ("tap 953 247");
				game.WaitFor ("scene MenuScreen", 600);

				GameScene puzzle = game.Play (GameType.Puzzle, 1);
				// By the grid formula in PuzzleTests, x 1089 with y 168 and y 505 are cells (0,0)
				// and (0,3). These four taps are the same four-move solution of puzzle 1.
				GameOver (puzzle, "tap 1089 168\nwait 60\ntap 1089 505\nwait 60\ntap 1089 168\nwait 60\ntap 1089 505\nwait 60");
				Assert.Contains ("tweet: I played VelbeNix puzzle 1 using 4 moves!", game.Run ("tap 953 379") + game.WaitFor ("\"Tweet Sent\""));

				GameScene challenge = game.Play (GameType.Challenge, 1);
				ChallengeTests.ClearEverything (game, challenge);
				GameOver (challenge);
				// The stars are read back from the save rather than fixed, because the tweet must
				// quote what this round earned.
				int stars = UserDefault.GetChallengeStarCount (1);
				Assert.Contains ("tweet: I earned " + stars + " of 3 stars on VelbeNix challenge 1!", game.Run ("tap 953 379") + game.WaitFor ("\"Tweet Sent\""));
			} finally {
				game.Online (false);
				SignIn (false);
			}
		}

		[Fact]
		public void NotSignedInShareAsksToSignInUnderSettingsAndTweetsNothing ()
		{
			SignIn (false);
			game.Online (true);
			try {
				GameScene scene = game.Play (GameType.Marathon);
				GameOver (scene);
				// Idle lets 30 more frames pass, so a tweet sent late would still show up before
				// the assert that none was sent.
				string shared = game.Run ("tap 953 379\nwait 5") + game.Idle (30);
				Assert.DoesNotContain ("tweet:", shared);
				Assert.Contains ("\"Please sign in to Twitter under Settings\"", shared);
			} finally {
				game.Online (false);
			}
		}
	}
}
