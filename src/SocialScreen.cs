/*
 * Builds one row of a leaderboard list from four overlapping labels that share one font, plus
 * static helpers that open a browser, test network reachability and read the PSN login state. A
 * list panel builds rows through Creator, and each row is then filled by onUpdate with values
 * already formatted as strings. A noEntry call turns a row into a centered placeholder, and a
 * later normal call makes the other labels visible again. Web holds no instance state; its checks
 * read a static endpoint or the platform network service.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using System.Net;
using System.Net.Sockets;

namespace VelbeNix
{
			/// <summary>
			/// All four labels are the full row height. All but the username start at x=0, so they
			/// share the row and are told apart by their alignment and width.
			/// </summary>
			public class ScoreListItem : ListPanelItem
			{
						public Label label_Rank;
						public Label label_Score;
						public Label label_Username;
						public Label label_MetaScore;
						public UIFont mainFont;
						
						public int evenRank; 
							
						public float ViewWidth = CIConfig.GetViewPortHeight();
						public float ViewHeight = CIConfig.GetViewPortWidth();

						void InitializeWidget(float rowHeight)
						{
								// The font size and the row heights are both scaled by VIEW_SCALE,
								// so text grows with the rows.
								mainFont = new UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(30.0f * CIConfig.VIEW_SCALE), FontStyle.Regular);
							
								label_Rank = new Label ();
								label_Rank.Name = "rank";
								label_Rank.TextColor = new UIColor (0.0f, 1.0f, 1.0f, 1.0f);
								label_Rank.Font = mainFont;

								label_Score = new Label ();
								label_Score.Name = "score";
								label_Score.TextColor = new UIColor (0.0f, 1.0f, 1.0f, 1.0f);
								label_Score.Font = mainFont;

								label_Username = new Label ();
								label_Username.Name = "name";
								label_Username.TextColor = new UIColor (1.0f, 1.0f, 0.0f, 1.0f);
								label_Username.Font = mainFont;
								
								label_MetaScore = new Label ();
								label_MetaScore.Name = "metascore";
								label_MetaScore.TextColor = new UIColor (0.0f, 1.0f, 1.0f, 1.0f);
								label_MetaScore.Font = mainFont;
								
								label_Rank.SetPosition (0.0f, 0.0f);
								label_Rank.Visible = true;
								label_Rank.Height = rowHeight * CIConfig.VIEW_SCALE;
								label_Rank.Width = ViewWidth;
								label_Rank.HorizontalAlignment = HorizontalAlignment.Left;
								label_Rank.VerticalAlignment = VerticalAlignment.Center;

								label_Username.SetPosition (130.0f * CIConfig.VIEW_SCALE, 0.0f);
								label_Username.Visible = true;
								label_Username.SetSize (ViewWidth, 30.0f * CIConfig.VIEW_SCALE);
								label_Username.Height = rowHeight * CIConfig.VIEW_SCALE;
								label_Username.Width = ViewWidth;
								label_Username.HorizontalAlignment = HorizontalAlignment.Left;
								label_Username.VerticalAlignment = VerticalAlignment.Center;

								label_Score.SetPosition (0.0f, 0.0f);
								label_Score.Visible = true;
								label_Score.Height = rowHeight * CIConfig.VIEW_SCALE;
								// The score's right edge sits at 79% of ViewWidth (ViewWidth / 10
								// * 7.9). For a width of 1000 that is 790, leaving room for the
								// meta score, which right-aligns to ViewWidth - 10, or 990.
								label_Score.Width = ViewWidth / 10 * 7.9f;
								label_Score.HorizontalAlignment = HorizontalAlignment.Right;
								label_Score.VerticalAlignment = VerticalAlignment.Center;
								
								label_MetaScore.SetPosition (0.0f, 0.0f);
								label_MetaScore.Visible = true;
								label_MetaScore.Height = rowHeight * CIConfig.VIEW_SCALE;
								label_MetaScore.Width = ViewWidth - 10.0f;
								label_MetaScore.HorizontalAlignment = HorizontalAlignment.Right;
								label_MetaScore.VerticalAlignment = VerticalAlignment.Center;

								// The rank label is added first and spans the full width, so it
								// carries the row background colour that onUpdate sets.
								this.AddChildLast (label_Rank);
								this.AddChildLast (label_Score);
								this.AddChildLast (label_Username);
								this.AddChildLast (label_MetaScore);

								this.Height = rowHeight * CIConfig.VIEW_SCALE;
						}
						
						/// <summary>
						/// Each call returns a fresh item with its own labels and font, in the
						/// shape a list panel item factory takes.
						/// </summary>
						public static ListPanelItem Creator ()
						{
								return (new ScoreListItem ());
						}

						public ScoreListItem () : base()
						{
								// The item's current Height is passed as rowHeight, then scaled by
								// VIEW_SCALE to give the new row height.
								InitializeWidget (this.Height);
						}
						
						/// <summary>
						/// Visibility and alignment are reset on every normal call, so a row that
						/// was once a placeholder shows all its labels again.
						/// </summary>
						public void onUpdate(string rank, string name, string score, string meta, bool isUserRow, bool noEntry)
						{
								// In this case every other argument is ignored, and the background
								// colour from an earlier call is left as it was.
								if(noEntry)
								{
										label_Rank.Text = "No Scores Available";
										label_Rank.HorizontalAlignment = HorizontalAlignment.Center;
										label_Username.Visible = false;
										label_Score.Visible = false;
										label_MetaScore.Visible = false;
										return;
								}
								else
								{
										label_Rank.HorizontalAlignment = HorizontalAlignment.Left;
										label_Username.Visible = true;
										label_Score.Visible = true;
										label_MetaScore.Visible = true;
								}
							
								// The leading spaces push the rank text in from the left edge,
								// because this label starts at x=0 and is left-aligned.
								label_Rank.Text = "   " + rank;
								label_Username.Text = name;
								label_Score.Text = score;
								label_MetaScore.Text = meta;

								int rankNo;
								// A rank that is not a number leaves rankNo at 0, which counts as
								// even. Rank "3" gets a transparent background, while "4" or "abc"
								// get grey at 15% alpha.
								Int32.TryParse(rank, out rankNo);
							
								if(rankNo % 2 == 0)
								{
										label_Rank.BackgroundColor = new UIColor(196.0f / 255.0f, 190.0f / 255.0f, 193.0f / 255.0f, 0.15f);
								}
								else
								{
										label_Rank.BackgroundColor = new UIColor(0.0f, 0.0f, 0.0f, 0.0f);
								}
							
								// The user's highlight is applied after the even/odd choice, so it
								// replaces that colour with blue at 50% alpha.
								if(isUserRow)
								{
										label_Rank.BackgroundColor = new UIColor(16.0f / 255.0f, 130.0f / 255.0f, 255.0f / 255.0f, 0.5f);
										isUserRow = false;
								}
								
								// Only the exact string "0" hides the score; "00" would still
								// show, and the meta score stays visible either way.
								if(score.Equals("0"))
								{
										label_Score.Visible = false;
								}
						}
			}
			
			public class Web
			{			
						/// <summary>
						/// The endpoint is read once, when the class is first used, so changing the
						/// variable later has no effect. Its value must be in a form that
						/// IPEndPoint.Parse accepts.
						/// </summary>
						private static IPEndPoint endPoint = Environment.GetEnvironmentVariable("NETWORK_CHECK_ENDPOINT") != null ? IPEndPoint.Parse(Environment.GetEnvironmentVariable("NETWORK_CHECK_ENDPOINT")) : new IPEndPoint( IPAddress.Parse("173.194.37.88"), 80);
			
						public Web ()
						{
						}
						
						public static void openBrowser()
						{
								// Execute takes the action by reference, so it is held in a local
								// first.
								Shell.Action action = Shell.Action.BrowserAction("http://www.studio.example");							
								Shell.Execute(ref action);
						}
			
						/// <summary>
						/// Counts as online only if a TCP connect to NETWORK_CHECK_ENDPOINT (ip:port), else the fixed endpoint on port 80,
						/// succeeds. Any exception returns false, and the socket is closed on both
						/// paths.
						/// </summary>
						public static bool CheckNetworkConnection()
						{
								bool isNetworkAvailable = false;
    
								Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
								try
								{
										// Connect is synchronous, so the caller waits until the
										// attempt succeeds or fails.
										socket.Connect( endPoint );
										isNetworkAvailable = true;
								}
								catch(Exception)
								{
										socket.Close();
										socket.Dispose();
										return false;
								}
								socket.Close();
								socket.Dispose();   
								return isNetworkAvailable;
						}
					
						/// <summary>
						/// Only the two login-failure states return true. Any other state, such as
						/// still connecting, returns false, so false does not mean the user is
						/// logged in.
						/// </summary>
						public static bool CheckPSNFailed()
						{
								return (Sce.PlayStation.Core.Services.Network.State == Sce.PlayStation.Core.Services.NetworkState.LoginFailure
										|| Sce.PlayStation.Core.Services.Network.State == Sce.PlayStation.Core.Services.NetworkState.LoginInternalFailure);
						}
			}
}
