using System.ComponentModel;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.UI;
using Label = Sce.PlayStation.HighLevel.UI.Label;
using Scene = Sce.PlayStation.HighLevel.UI.Scene;
using TweetSharp;

namespace VelbeNix
{
	/// <summary>
	/// Posts a finished run from the game-over dialog: a marathon score goes into the local top ten
	/// under a name the player types, and a result is shared on Twitter with the account signed in
	/// under Settings. It shows a UI toolkit dialog over the dimmed game-over dialog; GameoverDialog
	/// pumps the UI system and ignores its own buttons while IsSubmissionInProcess() is true.
	/// </summary>
	public class CITweetAndScore : Node
	{
		/// <summary>
		/// A name slot in UserDefault holds 32 bytes of UTF-16, so 16 characters.
		/// </summary>
		private static readonly int NAME_LENGTH = 16;

		private Scene scene_UI;
		private Panel panel_Dialog;
		private Label label_Title;
		private Label label_Message;
		private EditableText text_Name;
		private Label label_OK;

		private bool inProcess;
		private bool postingScore;
		private bool sending;
		private int postScore;
		private int postLevel;
		private Twitter_Dispatcher dispatcher = new Twitter_Dispatcher ();

		public CITweetAndScore ()
		{
			// The toolkit works in screen pixels with the portrait scene 544 wide and 960 tall,
			// so the dialog is laid out from the view size and centred on the screen.
			float viewWidth = CIConfig.GetViewPortHeight ();
			float viewHeight = CIConfig.GetViewPortWidth ();

			scene_UI = new Scene ();
			scene_UI.ScreenOrientation = ScreenOrientation.Portrait;

			panel_Dialog = new Panel ();
			panel_Dialog.SetSize (viewWidth * 0.8f, viewHeight * 0.4f);
			panel_Dialog.PivotType = PivotType.MiddleCenter;
			panel_Dialog.SetPosition (viewWidth / 2, viewHeight / 2);
			panel_Dialog.Visible = false;
			scene_UI.RootWidget.AddChildLast (panel_Dialog);

			label_Title = CreateLabel (panel_Dialog.Width, 40, 0.2f);
			label_Message = CreateLabel (panel_Dialog.Width, 25, 0.4f);

			text_Name = new EditableText ()
			{
				Name = "text_Name",
				DefaultText = "Enter Your Name...",
				TextColor = new UIColor (1, 1, 1, 1),
				Font = new UIFont (FontAlias.System, 25, FontStyle.Regular),
				LineBreak = LineBreak.Character,
				PivotType = PivotType.MiddleCenter
			};
			text_Name.SetSize (panel_Dialog.Width * 0.8f, 60);
			text_Name.SetPosition (panel_Dialog.Width / 2, panel_Dialog.Height * 0.6f);
			panel_Dialog.AddChildLast (text_Name);

			label_OK = CreateLabel (panel_Dialog.Width / 3, 40, 0.85f);
			label_OK.Name = "label_OK";
			label_OK.Text = "OK";
			label_OK.BackgroundColor = new UIColor (0.2f, 0.4f, 0.6f, 1);
			label_OK.TouchEventReceived += (object sender, TouchEventArgs e) => {
				OnOK ();
			};
		}

		private Label CreateLabel (float width, int fontSize, float y)
		{
			Label label = new Label ();
			label.Font = new UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", fontSize, FontStyle.Regular);
			label.TextColor = new UIColor (1, 1, 1, 1);
			label.HorizontalAlignment = HorizontalAlignment.Center;
			label.VerticalAlignment = VerticalAlignment.Center;
			label.PivotType = PivotType.MiddleCenter;
			label.SetSize (width, fontSize * 1.5f);
			label.SetPosition (panel_Dialog.Width / 2, panel_Dialog.Height * y);
			panel_Dialog.AddChildLast (label);
			return label;
		}

		public bool IsSubmissionInProcess ()
		{
			return inProcess;
		}

		/// <summary>
		/// Asks for a name for the local top ten; OK records the run with UserDefault.
		/// </summary>
		public void PostOfflineScore (GameType type, int score, int level)
		{
			postScore = score;
			postLevel = level;

			label_Title.Text = "New High Score!";
			label_Message.Text = score + " points, level " + level;
			text_Name.Text = "";
			text_Name.Visible = true;
			postingScore = true;
			ShowDialog ();
		}

		/// <summary>
		/// Tweets the result: the score in Marathon, the moves in Puzzle, the stars in Challenge.
		/// The tweet is sent off the main thread; its outcome is shown when it comes back.
		/// </summary>
		public void SubmitTweet (GameType type, int level, int value)
		{
			text_Name.Visible = false;
			postingScore = false;

			Twitter_Settings settings = new Twitter_Settings ();
			settings.Load ();
			OAuthAccessToken accessToken = settings.Model == null ? null : settings.Model.AccessToken;
			if (accessToken == null)
			{
				ShowMessage ("Not Signed In", "Please sign in to Twitter under Settings");
				return;
			}

			string status;
			switch (type)
			{
			case GameType.Puzzle:
				status = "I played VelbeNix puzzle " + level + " using " + value + " moves!";
				break;
			case GameType.Challenge:
				status = "I earned " + value + " of 3 stars on VelbeNix challenge " + level + "!";
				break;
			default:
				status = "I scored " + value + " points in VelbeNix Marathon, reaching level " + level + "!";
				break;
			}

			ShowMessage ("Please Wait", "Sending Tweet...");
			sending = true;
			ScheduleUpdate ();

			BackgroundWorker bw = new BackgroundWorker ();
			bw.DoWork += (bw_sender, bw_e) =>
			{
				TwitterService service = new TwitterService (SettingsScreen.TWITTER_CONSUMER_KEY, SettingsScreen.TWITTER_CONSUMER_SECRET);
				service.AuthenticateWith (accessToken.Token, accessToken.TokenSecret);
				bw_e.Result = service.SendTweet (new SendTweetOptions { Status = status });
			};
			bw.RunWorkerCompleted += (bw_sender, bw_e) =>
			{
				// The outcome is shown from Update, on the game's own thread.
				dispatcher.BeginInvoke (() =>
				{
					sending = false;
					if (bw_e.Error != null || bw_e.Result == null)
					{
						ShowMessage ("Tweet Failed", "Please try again later");
					}
					else
					{
						ShowMessage ("Tweet Sent", status);
					}
				});
			};
			bw.RunWorkerAsync ();
		}

		private void ShowMessage (string title, string message)
		{
			label_Title.Text = title;
			label_Message.Text = message;
			ShowDialog ();
		}

		public override void Update (float dt)
		{
			base.Update (dt);
			dispatcher.DoEvents ();
			if (!sending)
			{
				UnscheduleUpdate ();
			}
		}

		private void ShowDialog ()
		{
			UISystem.SetScene (scene_UI);
			panel_Dialog.Visible = true;
			inProcess = true;
		}

		/// <summary>
		/// Records the typed name with the score, or closes a message; a tweet still sending keeps
		/// the dialog open.
		/// </summary>
		private void OnOK ()
		{
			if (sending)
			{
				return;
			}
			if (postingScore)
			{
				string name = text_Name.Text;
				if (name.Length > NAME_LENGTH)
				{
					name = name.Substring (0, NAME_LENGTH);
				}
				UserDefault.UpdateMarathonLocalScore (name, postScore, postLevel);
				postingScore = false;
			}

			panel_Dialog.Visible = false;
			inProcess = false;
		}

		public override void Draw ()
		{
			base.Draw ();
			// The toolkit dialog is drawn over the game scene.
			UISystem.Render ();
		}
	}
}
