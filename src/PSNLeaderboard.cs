/*
 * Shows the game's online leaderboards and a local Marathon score list in a six-page swipeable
 * panel, and runs the network flow that fills them. OnEnter builds the widgets and sprites, shows
 * an offline dialog and starts a background connectivity check. Once a connection is seen, the
 * dialog offers Retry, which starts PSN login through CheckPSNLogin. After login, GetScores,
 * OnGetScores, OnGetFriendsScoreboard and PopulateLists run as a chain once per game mode
 * (Marathon, Puzzle, then Challenge), filling fifteen row lists before PopulateListPanels sizes
 * the panels. Update runs each frame to animate loading, route touches and run timeouts flagged by
 * the timer thread, while the shared retrievalState names the mode being fetched or shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SystemUI = Sce.PlayStation.HighLevel.UI;
using System.Threading;
using System.Timers;
using Sce.PlayStation.HighLevel.JsonHelper;

namespace VelbeNix
{
	/// <summary>
	/// Menu node holding both the GameEngine2D sprites and labels (arrows, titles, dialog) and a
	/// separate UI-system scene for the scrolling list panels, which Update feeds with touch data
	/// and Draw renders on top.
	/// </summary>
	public class PSNLeaderboard : CIMenu
	{

		// UI variables
		private ErrorBoxState errorboxState;
		/// <summary>
		/// UI-system scene that owns the page panel; OnEnter makes it the active UISystem scene,
		/// and its root widget is disposed in OnExit.
		/// </summary>
		public	SystemUI.Scene 			scene_UI;
		private	SystemUI.UIFont		mainFont;
		/// <summary>
		/// Page titles drawn by the UI system, one per page; the first five belong to the online
		/// boards and are disposed together in DisposeOnlineObjects.
		/// </summary>
		public 	SystemUI.Label		label_AllTime;
		public 	SystemUI.Label		label_Monthly;
		public	SystemUI.Label		label_Weekly;
		public 	SystemUI.Label		label_Daily;
		public 	SystemUI.Label		label_Friends;
		public 	SystemUI.Label		label_Local;
		
		/// <summary>
		/// GameEngine2D labels drawn on this node; each is rotated a quarter turn in
		/// SetupSceneObjects, so positions are computed with X and Y swapped in CenterLabel and
		/// LeftAlignLabel.
		/// </summary>
		private Label				label_LeaderboardTitle;
		private Label 				label_Column1;
		private Label				label_Column2;
		private Label				label_Column3;
		private Label				label_Column4;
		private Label				label_ConnectingState;
		private Label 				label_Line1;
		private Label				label_Line2;
		
		/// <summary>
		/// Arrows switch game mode, Jump toggles between the player's rank and the top of the list,
		/// and Loading spins while scores are being fetched.
		/// </summary>
		private SpriteUV			sprite_Left;
		private SpriteUV			sprite_Right;
		private SpriteUV			sprite_Jump;
		private SpriteUV			sprite_Loading;
		private SpriteUV 			sprite_Retry;
		/// <summary>
		/// Parts of the error dialog; Update treats sprite_dialogbackground.Visible as the flag
		/// that the dialog is open and stops UI-system input while it is.
		/// </summary>
		private SpriteUV			sprite_dialogbackground;
		private SpriteUV			sprite_retryButton;
		private SpriteUV			sprite_showLocal;
		private SpriteUV			sprite_DimBG;
		
		/// <summary>
		/// One list panel per page; their rows are filled on demand by the matching ListItemUpdater
		/// methods, which read whichever mode's list retrievalState selects.
		/// </summary>
		private SystemUI.ListPanel 		AllTimeListPanel;
        private SystemUI.ListPanel		MonthlyListPanel;
        private SystemUI.ListPanel 		WeeklyListPanel;
        private SystemUI.ListPanel 		DailyListPanel;
        private SystemUI.ListPanel 		FriendsListPanel;
        private SystemUI.ListPanel		LocalListPanel;
        /// <summary>
        /// Pages 0 to 4 hold the All Time, Monthly, Weekly, Daily and Friends boards and page 5
        /// holds the local board; ShowOfflineOnly and ChangeLeaderboard remove or reinsert pages,
        /// so indices shift.
        /// </summary>
        private SystemUI.PagePanel 		pagePanel;
        /// <summary>
        /// Scratch reference to whichever page was last fetched from pagePanel; SetupSceneObjects
        /// and ChangeLeaderboard reuse it while adding children.
        /// </summary>
        private SystemUI.Panel 			panel;
		
		// user ranks
		private int 	AllTimeRank;
		/// <summary>
		/// These ranks are the 1-based row positions where the item updaters met the player's name;
		/// scoreBoardPosReset copies the one for the current page into UserRank when the jump
		/// button is pressed.
		/// </summary>
		private int		MonthlyRank;
		private int 	WeeklyRank;
		private int 	DailyRank;
		private int 	FriendsRank;

		/// <summary>
		/// Overwritten by GetScores for each mode; GetItemCount and GetItem look rows up under it,
		/// so it must name the same scoreboard as the response currently stored in m_data and
		/// m_friendData.
		/// </summary>
		private static 	string scoreboardKey = "MARATHON_SCOREBOARD_TOKEN";
		/// <summary>
		/// Rank that the jump button scrolls to and that Update compares with listOffset to decide
		/// the jump button's visibility.
		/// </summary>
		private int		UserRank;
		/// <summary>
		/// Counts frames while data is loading, so the spinner turns only on every third frame.
		/// </summary>
		private int		delayFrame;
		/// <summary>
		/// Set by the item updaters to index+1 of the last row they filled, so it tracks roughly
		/// how far down the list the panel has rendered; Update reads it to show or hide the jump
		/// button.
		/// </summary>
		private int		listOffset;
		
		
		/// <summary>
		/// Static, so a fetched response outlives this node; InitNetworkService and StartTimer skip
		/// login and the timeout when m_data is already set by an earlier visit.
		/// </summary>
		private static 	NetworkResponseData   	m_data 			= null;
		/// <summary>
		/// Response for the friends scoreboard, read by GetItemCount and GetItem only for the type
		/// key "f".
		/// </summary>
		private static	NetworkResponseData		m_friendData	= null;
		private static	NetworkRequest 			m_request		= null;
		/// <summary>
		/// One timer serves both the login timeout and the score-fetch timeout; its interval is
		/// reset to 30, 50 or 90 seconds depending on the phase.
		/// </summary>
		private			System.Timers.Timer		timer			= new System.Timers.Timer();
		/// <summary>
		/// Timeout handler built in StartTimer and invoked from Update on the game loop when
		/// timedOut is set.
		/// </summary>
		private			ElapsedEventHandler		timeout;
		/// <summary>
		/// Written by the timer thread and read by Update; volatile so the game loop sees the
		/// write.
		/// </summary>
		private volatile bool					timedOut;
		/// <summary>
		/// Takes the viewport height because the UI scene is set to portrait; pagePanel's width
		/// uses the same value.
		/// </summary>
		private 		float ViewWidth 		= CIConfig.GetViewPortHeight(); 
		private 		float ViewHeight 		= CIConfig.GetViewPortWidth();
		/// <summary>
		/// Local score entry currently being rendered by LocalListItemUpdater.
		/// </summary>
		private 		ScoreItem localScoreItem;
		/// <summary>
		/// Row scratch shared by all item updaters; each sets it before reading it.
		/// </summary>
		private 		PopulateListItems boardRow;
		
		/// <summary>
		/// True while the jump button is in "back to top" mode after scrolling to the player's
		/// rank.
		/// </summary>
		private 	bool		showRank;
		/// <summary>
		/// True from the first score request until PopulateListPanels finishes; while set, Update
		/// shows the spinner and skips all touch handling.
		/// </summary>
		private 	bool 		receivingData;
		private	 	DateTime 	m_timer 		= DateTime.MinValue;
		/// <summary>
		/// Remembers that Update has already switched to the loading UI, so the switch back runs
		/// once when receivingData clears.
		/// </summary>
		private 	bool		stateChanged;
		/// <summary>
		/// Written by the background worker with the network check result and cleared by
		/// ShowOfflineOnly; Update allows Retry in the Offline dialog only while it is true.
		/// </summary>
		private 	bool		online;
		/// <summary>
		/// Set once login succeeds, so a later timeout is reported as a retryable network timeout
		/// instead of a failed login.
		/// </summary>
		private 	bool 		gettingScores;
		/// <summary>
		/// Lets CheckPSNLogin run its failure check and InitNetworkService only on the first
		/// scheduled call after BeginPSNInit.
		/// </summary>
		private 	bool		startedNetworkCheck;
		
		
		/// <summary>
		/// Game mode being fetched during loading or shown afterwards; PopulateLists advances it
		/// Marathon to Puzzle to Challenge and back to Marathon.
		/// </summary>
		private enum RetrievalState 
		{
			GetMarathon = 1,
            GetPuzzle,
            GetChallenge
		};

		/// <summary>
		/// Selects what the dialog's buttons do when Update handles a touch release; None leaves
		/// the dialog inert.
		/// </summary>
		private enum ErrorBoxState
		{
			Offline = 1,
			OnlineFound,
			FailedLogin,
			FailedInit,
			Timeout,
			None
		};

		private enum LeaderboardMode { AllTime=0, Daily, Weekly, Monthly, Friends };

		// leaderboard ranking lists
		private List<PopulateListItems> 					list_MarathonAllTime;
		private List<PopulateListItems>						list_MarathonMonthly;
		private List<PopulateListItems>						list_MarathonWeekly;
		private List<PopulateListItems>						list_MarathonDaily;
		private List<PopulateListItems>						list_MarathonFriends;
		
		private List<PopulateListItems> 					list_PuzzleAllTime;
        private	List<PopulateListItems>						list_PuzzleMonthly;
		private	List<PopulateListItems>						list_PuzzleWeekly;
		private	List<PopulateListItems>						list_PuzzleDaily;
		private List<PopulateListItems>						list_PuzzleFriends;
		
		private List<PopulateListItems>						list_ChallengeAll;
		private List<PopulateListItems>						list_ChallengeMonthly;
		private List<PopulateListItems>						list_ChallengeWeekly;
		private List<PopulateListItems>						list_ChallengeDaily;
		private List<PopulateListItems>						list_ChallengeFriends;
		

		/// <summary>
		/// One leaderboard row; meta is shown in the fourth column, which ChangeLeaderboard titles
		/// Level, Time or Stars per mode.
		/// </summary>
		public class PopulateListItems
		{
			public string username { get; set; }
			public int score { get; set; }
			public int meta { get; set; }
		};
		
		/// <summary>
		/// Shared mode selector read by GetScores, OnGetScores, PopulateLists, PopulateListPanels
		/// and every item updater.
		/// </summary>
		private RetrievalState retrievalState;
		
		
		/// <summary>
		/// Worker that runs the network connectivity check off the game loop; its handlers are
		/// attached once in CreateNetworkPollingBackgroundWorker.
		/// </summary>
		private BackgroundWorker bw = new BackgroundWorker();

		// Init Leaderboards
		public PSNLeaderboard(bool connected) : base("") 
		{
			// The screen starts offline; the background check in OnEnter sets online once a
			// connection is found.
			online = false;
		}


		// Set up all of the UI
		public override void OnEnter () 
		{
			// UI setup below must run in this order: pages first, then widgets placed on them,
			// then list callbacks, then the dialog state.
			base.OnEnter();

			// UI Intialize
			scene_UI = new SystemUI.Scene();
			// Portrait orientation is why widths below use the viewport height and heights use the
			// viewport width.
			scene_UI.ScreenOrientation = SystemUI.ScreenOrientation.Portrait;
			SystemUI.UISystem.SetScene(scene_UI);
			pagePanel = new SystemUI.PagePanel();
			pagePanel.Name="pagePanel";
			pagePanel.SetPosition(0.0f,0.0f);
			pagePanel.Width=CIConfig.GetViewPortHeight();
			// Panel height is three quarters of the viewport width; for example a width of 544
			// gives 544/10*7.5 = 408.
			pagePanel.Height=CIConfig.GetViewPortWidth()/10.0f*7.5f;
			pagePanel.Anchors = SystemUI.Anchors.All;
			pagePanel.Visible = true;
			// add the pages to the panel
			pagePanel.AddPage();
			pagePanel.AddPage();
			pagePanel.AddPage();
			pagePanel.AddPage();
			pagePanel.AddPage();
			pagePanel.AddPage();
			
			scene_UI.RootWidget.AddChildLast(pagePanel);

			// Creates the list panels, labels and dialog sprites used by the calls below, so it
			// must come before them.
			SetupSceneObjects();		
			SetupErrorMessageDialogue();
			
			// Each online panel starts with a zero-row section; PopulateListPanels replaces the
			// section with the real row count once data arrives.
			AllTimeListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.AllTimeListItemUpdater));
			AllTimeListPanel.SetListItemCreator(ScoreListItem.Creator);
			AllTimeListPanel.Sections = new SystemUI.ListSectionCollection {
				new SystemUI.ListSection("", 				0),
			};
			MonthlyListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.MonthlyListItemUpdater));
			MonthlyListPanel.SetListItemCreator(ScoreListItem.Creator);
			MonthlyListPanel.Sections = new SystemUI.ListSectionCollection {
				new SystemUI.ListSection("", 				0),
			};
			WeeklyListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.WeeklyListItemUpdater));
			WeeklyListPanel.SetListItemCreator(ScoreListItem.Creator);
			WeeklyListPanel.Sections = new SystemUI.ListSectionCollection {
				new SystemUI.ListSection("", 				0),
			};
			DailyListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.DailyListItemUpdater));
			DailyListPanel.SetListItemCreator(ScoreListItem.Creator);
			DailyListPanel.Sections = new SystemUI.ListSectionCollection {
				new SystemUI.ListSection("", 				0),
			};
			FriendsListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.FriendsListItemUpdater));
			FriendsListPanel.SetListItemCreator(ScoreListItem.Creator);
			FriendsListPanel.Sections = new SystemUI.ListSectionCollection {
				new SystemUI.ListSection("", 				0),
			};
			// The local panel needs no network, so it is sized from the stored local scores and
			// filled right away.
			LocalListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.LocalListItemUpdater));
			LocalListPanel.SetListItemCreator(ScoreListItem.Creator);
			LocalListPanel.Sections = new SystemUI.ListSectionCollection {
				new SystemUI.ListSection("", 				UserDefault.MarathonLocalScores.Count),
			};
			LocalListPanel.UpdateItems();
			
			// hide the lb's
			HideAllLeaderboards();
			// Show an error box
			errorboxState = ErrorBoxState.Offline;
			SetMessageBoxLabels("Online Leaderboards Disabled", "Press Show Local");
			// Single-button layout places only Show Local.
			ShowErrorMessageBox(true);
			// Change the retry button state to show it as disabled
			sprite_retryButton.Color.A = 0.5f;
			// Polls the connection once a second until it is found online.
			CreateNetworkPollingBackgroundWorker();
			Scheduler.Instance.Schedule(this, PollOnlineState, 1.0f, false);

			// dispose all the UI resources
			base.RegisterDisposeOnExitRecursive();
			// Registers this node for per-frame Update calls.
			Scheduler.Instance.ScheduleUpdateForTarget(node: this, priority:0, paused: false);
		}
				
		/// <summary>
		/// Starts a new connectivity check only when the previous one has finished, so at most one
		/// check runs at a time.
		/// </summary>
		private void PollOnlineState(float dt)
		{
			if (!bw.IsBusy)
			{
				bw.RunWorkerAsync();
			}
		}
		
		
		/// <summary>
		/// Wires the worker's handlers once; each later RunWorkerAsync reuses them.
		/// </summary>
		private void CreateNetworkPollingBackgroundWorker()
		{
			
			bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler
            (
                    delegate(object bw_sender, DoWorkEventArgs bw_e)
                    {
						// Runs on a worker thread; it only stores the result and leaves all UI
						// changes to the completed handler.
						online = Web.CheckNetworkConnection();
                    }
            );
			
            // The completed handler switches the screen to online when the check found a
            // connection.
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler
            (
                    delegate(object bw_sender, RunWorkerCompletedEventArgs bw_e)
                    {
                        // An error or cancellation counts as offline; polling keeps going because
                        // it is unscheduled only on success.
                        if ((bw_e.Error != null) || (bw_e.Cancelled == true))
                        {
							
                            online = false;
                        }
						else
						{
							if (online)
							{
								
								// Once a connection is seen, the headings are shown, polling stops
								// and Retry becomes usable.
								ShowLeaderboards();
								online = true;
								Scheduler.Instance.Unschedule(this, this.PollOnlineState);
								sprite_retryButton.Color.A = 1.0f;
								// The state stays Offline on purpose: Update's Offline branch
								// accepts Retry once online is true, which now starts PSN login.
								errorboxState = ErrorBoxState.Offline;
								SetMessageBoxLabels("You are now Online, Retry", "Connecting to PlayStation Network?");
								// Two-button layout shows both Retry and Show Local.
								ShowErrorMessageBox(false);
							}
						}
                    }
            );
					
		}
		
	
		/// <summary>
		/// Starts PSN login by calling CheckPSNLogin every frame until it reports success or
		/// failure.
		/// </summary>
		private void BeginPSNInit()
		{
			CenterLabel(label_ConnectingState, "Please Wait, Logging into PlayStation Network...", CIConfig.DESIGN_RESOLUTION.X/2);
			// Cleared so the first CheckPSNLogin call runs the failure check and
			// InitNetworkService.
			startedNetworkCheck = false;
			// Zero interval runs the check every frame until CheckPSNLogin unschedules itself.
			Scheduler.Instance.Schedule(node: this, target: this.CheckPSNLogin, interval: 0.0f, paused: false, repeat: 0);
		}
		
		/// <summary>
		/// Re-titles the screen and columns for the mode in retrievalState and resizes the panels
		/// to that mode's lists; only Marathon has a local page.
		/// </summary>
		private void ChangeLeaderboard()
		{
			// for the local leaderboard to go away
			if(retrievalState == RetrievalState.GetMarathon)
			{
				// Five pages means the local page was removed while another mode was shown, so it
				// is rebuilt at index 5 with fresh callbacks and a section sized to the local
				// score count.
				if (pagePanel.PageCount == 5)
				{
					pagePanel.InsertPage(5);
					panel = pagePanel.GetPage(5);
					panel.AddChildLast(label_Local);
					panel.AddChildLast(LocalListPanel);
					LocalListPanel.SetListItemUpdater(new SystemUI.ListItemUpdater(this.LocalListItemUpdater));
					LocalListPanel.SetListItemCreator(ScoreListItem.Creator);
					LocalListPanel.Sections = new SystemUI.ListSectionCollection {
						new SystemUI.ListSection("", 				UserDefault.MarathonLocalScores.Count),
					};
					LocalListPanel.UpdateItems();
				}
				CenterLabel(label_LeaderboardTitle, "Marathon Mode",40.0f);
				label_Column3.Text = "Score";
				label_Column4.Text = "Level";
				
			}
			else if (retrievalState == RetrievalState.GetPuzzle)
			{
				CenterLabel(label_LeaderboardTitle, "Puzzle Mode",40.0f);
				label_Column3.Text = "Solved";
				label_Column4.Text = "Time";
				// The local page holds only Marathon local scores, so it is removed for Puzzle and
				// for Challenge.
				if (pagePanel.PageCount > 5)
				{
					pagePanel.RemovePageAt(5);
				}
			}
			else
			{
				CenterLabel(label_LeaderboardTitle, "Challenge Mode",40.0f);
				label_Column3.Text = "";
				label_Column4.Text = "Stars";	
				if (pagePanel.PageCount > 5)
				{
					pagePanel.RemovePageAt(5);
				}
			}
			
			// Clears the dialog state so a stray release over an old button position does nothing.
			errorboxState = ErrorBoxState.None;
			PopulateListPanels();
		}
		
		
		// replace infomation in the panel items.
		private void PopulateListPanels()
		{
			// Resizes the five online panels to the current mode's list lengths; replacing each
			// section makes the panel request rows through its updater again.
			if(retrievalState == RetrievalState.GetMarathon)
			{
				// Every list holds at least one row, because PopulateLists adds a NULL sentinel
				// when a board is empty, so each panel gets a section of one row or more.
				AllTimeListPanel.Sections.Clear();
				AllTimeListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_MarathonAllTime.Count),
				};
				MonthlyListPanel.Sections.Clear();
				MonthlyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_MarathonMonthly.Count),
				};
				WeeklyListPanel.Sections.Clear();
				WeeklyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_MarathonWeekly.Count),
				};
				DailyListPanel.Sections.Clear();
				DailyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_MarathonDaily.Count),
				};
				FriendsListPanel.Sections.Clear();
				FriendsListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_MarathonFriends.Count),
				};
			}
			else if (retrievalState == RetrievalState.GetPuzzle)
			{
				AllTimeListPanel.Sections.Clear();
				AllTimeListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_PuzzleAllTime.Count),
				};
				MonthlyListPanel.Sections.Clear();
				MonthlyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_PuzzleMonthly.Count),
				};
				WeeklyListPanel.Sections.Clear();
				WeeklyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_PuzzleWeekly.Count),
				};
				DailyListPanel.Sections.Clear();
				DailyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_PuzzleDaily.Count),
				};
				FriendsListPanel.Sections.Clear();
				FriendsListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_PuzzleFriends.Count),
				};
			}
            else if(retrievalState == RetrievalState.GetChallenge)
			{
				AllTimeListPanel.Sections.Clear();
				AllTimeListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_ChallengeAll.Count),
				};
				MonthlyListPanel.Sections.Clear();
				MonthlyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_ChallengeMonthly.Count),
				};
				WeeklyListPanel.Sections.Clear();
				WeeklyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_ChallengeWeekly.Count),
				};
				DailyListPanel.Sections.Clear();
				DailyListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_ChallengeDaily.Count),
				};
				FriendsListPanel.Sections.Clear();
				FriendsListPanel.Sections = new SystemUI.ListSectionCollection {
					new SystemUI.ListSection("", 				list_ChallengeFriends.Count),
				};
			}
			// Ends the loading phase; on the next frame Update hides the spinner and restores the
			// back button.
			receivingData = false;
		}
		
		// every frame update
		public override void Update (float dt)
		{
			// Order matters: run timeouts, feed the UI system, set the jump button, then either
			// show loading and stop, or handle touches.
			base.Update(dt);
			// Runs the timeout here so the handler touches sprites and scheduling on the game loop
			// rather than the timer thread.
			if (timedOut)
			{
				timedOut = false;
				timeout(null, null);
			}
			// update the UI System - as long as the dialog chooser isnt up
			if (sprite_dialogbackground.Visible	== false)
			{
				// Skipped while the dialog is open, so list panels underneath neither scroll nor
				// take focus.
				SystemUI.UISystem.Update(Touch.GetData(0));
			}
			// Control the visibility of the "go to your rank" button
		
			if (showRank == false)
			{
				// Hides the jump button while the list is near the top (listOffset under 12). It
				// is also hidden while the player's rank lies strictly between listOffset-10 and
				// listOffset. For example, with listOffset 30, ranks 21 to 29 hide it.
				if(listOffset < 12 || (UserRank > listOffset-10 && UserRank < listOffset))
				{
					sprite_Jump.Visible = false;
				}
				else
				{
					sprite_Jump.Visible = true;
				}
			}
			else
			{
				// In back-to-top mode the button stays visible once listOffset passes 10, that is
				// once rows past the tenth have been rendered.
				if(listOffset > 10)
				{
					sprite_Jump.Visible = true;
				}
				else
				{
					sprite_Jump.Visible = false;
				}
			}
		
			// this the the graphic and state change for when theh NWS serives are loading
			if (receivingData)
			{
		
				// Counts frames so the spinner turns on every third frame; over 60 frames that is
				// 20 rotations.
				delayFrame++;
				// rotate the spinner
				
				if (delayFrame % 3 ==0)
				{
					sprite_Loading.Rotate(-1);
				}
				sprite_Loading.Visible = true;
				
				// Connect for the first time, set ui stuff.
				if (!stateChanged)
				{
					// Runs once per loading phase: shows the status label and spinner and hides
					// the back button so the player cannot leave mid-request.
					label_ConnectingState.Visible = true;
					sprite_Loading.Visible = true;
					sprite_MenuBack.Visible = false;
					stateChanged = true;
				}

				
				// Returning here skips back-button checks and all touch handling for as long as
				// data is loading.
				return;
			}
		
			// if we have the data recieved, we want to change back the UI
			if (!receivingData && stateChanged)
			{
				// if we dont do this, the back button toggles, forcing us backwards to the main menu
				pagePanel.SetFocus(true);
				
				sprite_Loading.Visible = false;
				sprite_MenuBack.Visible = true;
			
				label_ConnectingState.Visible = false;
				stateChanged = false;
			}
			
			// our local leeaderboard page doesnt need the jump right away button
			if(pagePanel.CurrentPageIndex == 5)
			{
				// Page 5 is the local board, which has no player rank to jump to.
				sprite_Jump.Visible = false;
			}
			
			// call the checkbackbutton base method
			CheckBackTouch();
		
			
			// setup the touch detection for widgets
			Vector2 TouchPos = Director.Instance.CurrentScene.Camera.GetTouchPos (0, false);
			// Press only enlarges the touched button as feedback; the action happens on release.
			if (Input2.Touch00.Press)
			{
				// Dialog buttons get feedback too; Retry only when online, matching the Offline
				// rule on release.
				if (sprite_dialogbackground.Visible)
				{
	
					if(sprite_showLocal.IsWorldPointInsideContentLocalBounds(TouchPos))
					{
						sprite_showLocal.Scale = new Vector2(1.1f);
					}
					else if (sprite_retryButton.IsWorldPointInsideContentLocalBounds(TouchPos) && online)
					{
						sprite_retryButton.Scale = new Vector2(1.1f);
					}
				}
				
				if (sprite_Left.IsWorldPointInsideContentLocalBounds(TouchPos))
				{
					sprite_Left.Scale = new Vector2(1.2f);
				}
				else if (sprite_Right.IsWorldPointInsideContentLocalBounds(TouchPos))
				{
					sprite_Right.Scale = new Vector2(1.2f);
				}
				else if (sprite_Jump.IsWorldPointInsideContentLocalBounds(TouchPos))
				{
					sprite_Jump.Scale = new Vector2(1.2f);
				}
			}

			// Release resets every scale and then performs the action under the touch point.
			if (Input2.Touch00.Release)
			{
				sprite_Left.Scale = new Vector2(1.0f);
				sprite_Right.Scale = new Vector2(1.0f);
				sprite_Jump.Scale = new Vector2(1.0f);

				if (sprite_dialogbackground.Visible)
				{
					sprite_showLocal.Scale = new Vector2(1.0f);
					sprite_retryButton.Scale = new Vector2(1.0f);
					// What each dialog button does depends on the state that set up the dialog.
					switch (errorboxState)
					{
						case ErrorBoxState.Offline:
						{
						if(sprite_showLocal.IsWorldPointInsideContentLocalBounds(TouchPos))
						{
							errorboxState = ErrorBoxState.None;
							// Leaves the online boards for good and shows only the local page.
							ShowOfflineOnly();
							HideErrorMessageBox();
						}
						else if (sprite_retryButton.IsWorldPointInsideContentLocalBounds(TouchPos) && online)
						{
							errorboxState = ErrorBoxState.None;
							HideErrorMessageBox();
							// Retry is now valid because the background check found a connection;
							// this starts PSN login.
							BeginPSNInit();
						}
						break;
						}
						// A failed login offers only Show Local, because retrying needs a restart.
						case ErrorBoxState.FailedLogin:
						{
						if(sprite_showLocal.IsWorldPointInsideContentLocalBounds(TouchPos))
						{
							errorboxState = ErrorBoxState.None;
							ShowOfflineOnly();
							HideErrorMessageBox();
						}
						break;
						}
						// A timeout during score fetching can be retried without logging in again.
						case ErrorBoxState.Timeout:
						{
						if(sprite_showLocal.IsWorldPointInsideContentLocalBounds(TouchPos))
						{
							errorboxState = ErrorBoxState.None;
							ShowOfflineOnly();
							HideErrorMessageBox();
						}
						else if (sprite_retryButton.IsWorldPointInsideContentLocalBounds(TouchPos))
						{
							errorboxState = ErrorBoxState.None;
							// Retries get 90 seconds instead of the 50 allowed for the first
							// fetch.
							timer.Interval = 90000;
							timer.Start();
							receivingData = true;
							HideErrorMessageBox();
							// Resumes at the current retrievalState, which is the mode that timed
							// out, because PopulateLists only advances the mode after a full
							// response.
							GetScores();
						}
						break;
						}
						default:
						break;
						
					}
					// A release while the dialog is open never reaches the arrows or the jump
					// button below it.
					return;
				}
				// Left cycles Marathon to Challenge to Puzzle to Marathon; the 15-unit padding
				// enlarges the touch area around the arrow.
				if ( Support.IsPointInPaddedBounds(sprite_Left, TouchPos, 15.0f) && sprite_Left.Visible)
				{
					if (retrievalState == RetrievalState.GetMarathon)
					{
						retrievalState = RetrievalState.GetChallenge;
					}
					else if (retrievalState == RetrievalState.GetChallenge)
					{
						retrievalState = RetrievalState.GetPuzzle;
					}
					else if (retrievalState == RetrievalState.GetPuzzle)
					{
						retrievalState = RetrievalState.GetMarathon;
					}
					ChangeLeaderboard();

				}

				else if ( Support.IsPointInPaddedBounds(sprite_Right, TouchPos, 15.0f) && sprite_Right.Visible)
				{
					// Right cycles the other way: Marathon to Puzzle to Challenge to Marathon.
					if (retrievalState == RetrievalState.GetMarathon)
					{
						retrievalState = RetrievalState.GetPuzzle;
					}
					else if (retrievalState == RetrievalState.GetPuzzle)
					{
						retrievalState = RetrievalState.GetChallenge;
					}
					else if (retrievalState == RetrievalState.GetChallenge)
					{
						retrievalState = RetrievalState.GetMarathon;
					}
					ChangeLeaderboard();

				}
				else if (sprite_Jump.IsWorldPointInsideContentLocalBounds(TouchPos) && sprite_Jump.Visible)
				{
					// The jump button toggles between scrolling to the player's rank and scrolling
					// back to the top, swapping its image each time.
					showRank = !showRank;
					if (showRank)
					{
						// Page index plus one gives the board number used by scoreBoardPosReset
						// and scrollToUser: 1 All Time, 2 Monthly, 3 Weekly, 4 Daily, 5 Friends.
						int currentBoardIndex = pagePanel.CurrentPageIndex+1;
						// Resets the list position and loads UserRank for this board before
						// scrolling, so the scroll starts from the top.
						scoreBoardPosReset(currentBoardIndex);
						
						scrollToUser(UserRank, currentBoardIndex);
						sprite_Jump.UV = TextureCache.GetTextureTRS("jump_top.png");
					}
					else
					{
						sprite_Jump.UV = TextureCache.GetTextureTRS("jump_rank.png");
						ScrollToTop();
						
					}
				}
			}
		}
		
		/// <summary>
		/// Moves each panel by 48 units per row in the positive direction; with 50 rows that is
		/// 2400, enough to pass the top of the list.
		/// </summary>
		public void ScrollToTop()
		{
			AllTimeListPanel.Move(48*AllTimeListPanel.AllItemCount);
			MonthlyListPanel.Move(48*MonthlyListPanel.AllItemCount);
			WeeklyListPanel.Move(48*WeeklyListPanel.AllItemCount);
			DailyListPanel.Move(48*DailyListPanel.AllItemCount);
			FriendsListPanel.Move(48*FriendsListPanel.AllItemCount);
			
		}
		
		// ScrollViews always scroll to the currently selected row, causing the "go to rank" button to break previous scroll state. 
		// This resets the position causing the rank button to always scroll back to the top
		
		public void scoreBoardPosReset(int scoreboardType)
		{
			// Besides resetting the scroll, each case loads that board's stored rank into
			// UserRank, which the following scrollToUser call uses.
			switch (scoreboardType)
				{
					case 1:
                    {
						AllTimeListPanel.Move(-100000);
						AllTimeListPanel.Move(100000);
						// set the rank we need down here so we know how far to scroll down when we need to
						UserRank = AllTimeRank;
                        break;
                    }
					case 2:
                    {
						MonthlyListPanel.Move(-100000);
						MonthlyListPanel.Move(100000);
						UserRank = MonthlyRank;
                        break;
                    }
					case 3:
                    {
						WeeklyListPanel.Move(-100000);
						WeeklyListPanel.Move(100000);
						UserRank = WeeklyRank;
                        break;
                    }
					case 4:
                    {
						DailyListPanel.Move(-100000);
						DailyListPanel.Move(100000);
						UserRank = DailyRank;
                        break;
                    }
					case 5:
                    {
						FriendsListPanel.Move(-100000);
						FriendsListPanel.Move(100000);
						UserRank = FriendsRank;
                        break;
                    }
					default:
					{
                        break;
					}
						
				}
			
		}
		
		
		/// <summary>
		/// Hides the arrows, columns, back and jump buttons so only the title and dialog remain,
		/// for the offline and failed-login views.
		/// </summary>
		public void HideAllLeaderboards()
		{
			// main stuff
			label_AllTime.Visible = false;
			sprite_Left.Visible = false;
			sprite_Right.Visible = false;
			label_Column1.Visible = false;
			label_Column2.Visible = false;
			label_Column3.Visible = false;
			label_Column4.Visible = false;
			sprite_MenuBack.Visible = false;
			sprite_Jump.Visible = false;
			// change the title of the leaderboards
			CenterLabel(label_LeaderboardTitle, "Leaderboards",40.0f);
		}
		
		// Show all the stuff
		public void ShowLeaderboards()
		{
			// Counterpart of HideAllLeaderboards; called when a connection appears and again after
			// all three modes are loaded.
			CenterLabel(label_LeaderboardTitle, "Marathon Mode",40.0f);
			label_AllTime.Visible = true;
			sprite_Left.Visible = true;
			sprite_Right.Visible = true;
			label_Column1.Visible = true;
			label_Column2.Visible = true;
			label_Column3.Visible = true;
			label_Column4.Visible = true;
			sprite_MenuBack.Visible = true;
			sprite_Jump.Visible = true;
			
		}
		
		
		/// <summary>
		/// Switches to the local-only view: stops polling, disposes the online widgets and removes
		/// their pages, leaving the local board as the only page.
		/// </summary>
		public void ShowOfflineOnly()
		{
			// Stops polling so the worker cannot later call ShowLeaderboards on disposed widgets.
			Scheduler.Instance.Unschedule(this, this.PollOnlineState);
			DisposeOnlineObjects();
			online = false;
			sprite_MenuBack.Visible = true;
			sprite_Left.Visible = false;
			sprite_Right.Visible = false;
			sprite_Jump.Visible = false;
			// remove ONLINE stuff
			pagePanel.RemovePageAt(0);
			pagePanel.RemovePageAt(0);
			pagePanel.RemovePageAt(0);
			pagePanel.RemovePageAt(0);
			pagePanel.RemovePageAt(0);
			pagePanel.ScrollTo(0, true);
			receivingData = false;
			label_ConnectingState.Visible = false;
			sprite_Loading.Visible = false;
			CenterLabel(label_LeaderboardTitle, "Marathon Mode",40.0f);
		}
		
		// special method that can run every frame to check for PSN login
		private void CheckPSNLogin(float dt)
		{
			// First, check if PSN has tried and failed to login
			if(!startedNetworkCheck) 
			{
				
				// Runs every frame after BeginPSNInit; the first call checks for an earlier failed
				// login before asking for a ticket.
				if(Web.CheckPSNFailed())
				{
					HideAllLeaderboards();
					Scheduler.Instance.Unschedule(this, this.CheckPSNLogin);
					errorboxState = ErrorBoxState.FailedLogin;
					receivingData = false;
					SetMessageBoxLabels("PSN Login Failed. You must Restart", "the game to use Online Features");
					ShowErrorMessageBox(true);
					return;
				}
			
				// if we are good, try to auth. Set a timeout in case we cant connect.
				InitNetworkService();
				
				// Set after the first pass so later frames only watch Network.State.
				startedNetworkCheck = true;
			}
			
			// Login done: stop the 30-second login timeout, mark the score phase and give the
			// fetch 50 seconds before timing out.
			if(Network.State == NetworkState.NP_ONLINE)
			{
				retrievalState = RetrievalState.GetMarathon;
				CenterLabel(label_ConnectingState, "Please Wait, Retreiving Data...", CIConfig.DESIGN_RESOLUTION.X/2);
				Scheduler.Instance.Unschedule(this, this.CheckPSNLogin);
				timer.Stop();
				gettingScores = true;
				timer.Interval = 50000;
				timer.Start();
				GetScores();
			}
			else if(Web.CheckPSNFailed())
			{
				// A failure reported after login began gets the same single-button dialog as one
				// seen at the start, and stops the timer.
				HideAllLeaderboards();
				Scheduler.Instance.Unschedule(this, this.CheckPSNLogin);
				errorboxState = ErrorBoxState.FailedLogin;
				receivingData = false;
				SetMessageBoxLabels("PSN Login Failed. You must Restart", "the game to use Online Features");
				ShowErrorMessageBox(true);
				timer.Stop();
			}
		}
		
		// Original NWS init
		private void InitNetworkService()
		{
			// Only logs in and starts the timeout when no response is stored yet; m_data is
			// static, so later visits skip both.
			if (m_data == null)
			{
				m_timer = DateTime.MinValue;
				
				// Initialize json helper
				JsonHelper.Initialize("YOUR_APP_KEY");
				
				// Assert or blocking loop above before reaching this line
				Network.AuthGetTicket();

				// start begin timer
				StartTimer(30);
			}
		}
		
		/// <summary>
		/// Arms the shared timer; countdown is in seconds, so 30 becomes 30000 ms. AutoReset keeps
		/// it firing until a handler stops it.
		/// </summary>
		private void StartTimer(int countdown)
		{
			if(m_data == null)
			{
				timer.Interval = countdown*1000;
				timer.Enabled = true;
				timer.AutoReset = true;
				// System.Timers raises Elapsed on a thread-pool thread, not the game loop thread, so
				// it only marks the timeout and Update runs the handler on the game loop.
				timer.Elapsed += delegate(object sender_t, ElapsedEventArgs e_t) { timedOut = true; };
				// Timeout handler, called from Update; which dialog it shows depends on
				// gettingScores.
				timeout = delegate(object sender_t, ElapsedEventArgs e_t)
				{
					// During score fetching a timeout shows the two-button dialog so the player
					// can retry the current mode.
					if (gettingScores)
					{
						
						Scheduler.Instance.Unschedule(this, this.CheckPSNLogin);
						errorboxState = ErrorBoxState.Timeout;
						SetMessageBoxLabels("Error", "Network Timeout...");
						receivingData = false;
						timer.Stop();
						ShowErrorMessageBox(false);
						
						return;
					}
					
					// Before login finishes, a timeout counts as a failed login and offers only
					// Show Local.
					Scheduler.Instance.Unschedule(this, this.CheckPSNLogin);
					errorboxState = ErrorBoxState.FailedLogin;
					HideAllLeaderboards();
					receivingData = false;
					SetMessageBoxLabels("PSN Login Failed. You must Restart", "the game to use Online Features");
					ShowErrorMessageBox(true);
					timer.Stop();
				};
				timer.Start();
			}
		}
		
		private void GetScores()
		{
			// scoreboardKeys are hard coded for this rather than retrieving the Group from trophies
			if(retrievalState == RetrievalState.GetMarathon)
			{
				// Picks the scoreboard token and progress text for the current mode, then sends
				// one request covering all four period types; if the network is not ready it goes
				// back to waiting in CheckPSNLogin.
				scoreboardKey = "MARATHON_SCOREBOARD_TOKEN";
				CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (15%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			else if (retrievalState == RetrievalState.GetPuzzle)
			{
				scoreboardKey = "PUZZLE_SCOREBOARD_TOKEN";
				CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (45%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			else if(retrievalState == RetrievalState.GetChallenge)
			{
				scoreboardKey = "CHALLENGE_SCOREBOARD_TOKEN";
				CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (75%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			
			// make sure that we have establshed the network first
			if(Network.State == NetworkState.NP_ONLINE)
			{
				// Keeps the loading UI up for the whole three-mode chain; PopulateListPanels
				// clears it at the end.
				receivingData = true;
				// One request asks for All Time, Monthly, Weekly and Daily boards of the current
				// token, at most 50 entries each.
				m_request = JsonHelper.CreateRequest (new NetworkGetRequestData ()
				                                      {
					serviceType = NetworkServiceType.Scoreboard,
					scoreboardTokens = new string[] { scoreboardKey },
					
					// the scoreboard types we are after (DAILY, WEEKLY, MONTHLY, ALLTIME)
					scoreboardTypes = new NetworkScoreboardType[] { NetworkScoreboardType.AllTime,
						NetworkScoreboardType.Monthly,
						NetworkScoreboardType.Weekly,
						NetworkScoreboardType.Daily},
					// were only after 50 scores
                    limit = 50
				});
				// Async response
				m_request.BeginGetResponse (OnGetScores);
			}
			else
			{
				CenterLabel(label_ConnectingState, "PSN Error, Network Not Ready", CIConfig.DESIGN_RESOLUTION.X/2);
				// Resumes the per-frame login check; startedNetworkCheck is already true, so it
				// only waits for the online state or a failure.
				Scheduler.Instance.Schedule(node: this, target: this.CheckPSNLogin, interval: 0.0f, paused: false, repeat: 0);
			}
		
		}
		
		/// <summary>
		/// Second step
		/// Return of network request and ask get friend scoreboard
		/// </summary>
		public void OnGetScores (IAsyncResult rs)
		{
			// Ends the request, reads the whole body as text and parses it into m_data, then sends
			// the friends request for the same token with OnGetFriendsScoreboard as its callback.
			var request = rs.AsyncState as NetworkRequest;
			var response = request.EndGetResponse (rs);
			var sr = response.GetStreamReader ();
			var data = sr.ReadToEnd ();
			
			// Replaces the previous mode's response; GetItem reads m_data under scoreboardKey,
			// which still names this mode.
			m_data = JsonHelper.Parse (data);
		
			
			// The reader, response and request are released before the next request is created.
			sr.Close ();
			sr.Dispose ();
			response.Dispose ();
			request.Dispose ();
			if(retrievalState == RetrievalState.GetMarathon)
			{
				CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (30%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			else if(retrievalState == RetrievalState.GetPuzzle)
			{
				CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (60%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			else if (retrievalState == RetrievalState.GetChallenge)
			{
				CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (90%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			
			// Get Friends Scoreboard
			m_request = JsonHelper.CreateRequest (new NetworkGetRequestData ()
			                                      {	scoreboardTokens = new string[] { scoreboardKey },
						serviceType = NetworkServiceType.ScoreboardFriends
			});
			// Async response
			m_request.BeginGetResponse (OnGetFriendsScoreboard);
		}
		
		/// <summary>
		/// Stores the friends response and closes the stream, then hands over to PopulateLists,
		/// which parses both responses and moves on to the next mode.
		/// </summary>
		public void OnGetFriendsScoreboard (IAsyncResult rs)
		{
			var request = rs.AsyncState as NetworkRequest;
			var response = request.EndGetResponse (rs);
			var sr = response.GetStreamReader ();
			var data = sr.ReadToEnd ();

			
			// Friend rows are read from here by GetItemCount and GetItem when the type key is "f".
			m_friendData = JsonHelper.Parse (data);

			// Only logs the error text; loading carries on with whatever rows the response holds.
			if (m_data.error.Length > 0) {
				Console.WriteLine ("OnGetScoreboard error: {0}", m_data.error);
			}

			sr.Close ();
			sr.Dispose ();
			response.Dispose ();
			request.Dispose ();

			m_request = null;
			if(retrievalState == RetrievalState.GetChallenge)
			{
			CenterLabel(label_ConnectingState, "Please Wait, Recieving Scoreboard Data (100%)...", CIConfig.DESIGN_RESOLUTION.X/2);
			}
			// Continues the chain: PopulateLists either fetches the next mode or finishes loading.
			PopulateLists();
			
		}
		
		
		/// <summary>
		/// Copies the stored responses into the row lists of the mode in retrievalState, advances
		/// retrievalState, and then requests the next mode or, after Challenge, shows the boards.
		/// </summary>
		private void PopulateLists()
		{
			// if the data is in this state, it means that theres no scoreboard with ID!
			if(m_data == null)
			{
				// Returns without filling any list or requesting the next mode.
				Console.WriteLine("Error = Null");
				return;
			}
			
			// Shared parse targets; int.TryParse writes 0 when a string is not a number, so a bad
			// score or metadata shows as 0.
			int iScore = 0;
			int iMeta = 0;
			int n = 0;
            int amount = 0;
			
			// alltime
			if(retrievalState == RetrievalState.GetMarathon)
			{
				// The mode advances before parsing so the GetScores call at the end fetches the
				// next mode; rows are still read under the unchanged scoreboardKey.
				retrievalState = RetrievalState.GetPuzzle;
				// Type keys follow the section comments: "4" All Time, "3" Monthly, "2" Weekly,
				// "1" Daily, and "f" for the friends response.
				amount = GetItemCount("4");
				// An empty board gets a single NULL row with zeros, so each list holds at least
				// one row and the updaters can read index 0; they treat that lone row as empty.
				if (amount > 0)
				{
					for(; n < amount; n++)
					{
						// Index n stays below the count just read, so GetItem finds the row.
						NetworkResponseData.ScoreData sd = GetItem("4", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_MarathonAllTime.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_MarathonAllTime.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				// n is shared by all five loops and must be reset before each.
				n = 0;
			
				// Monthly
				amount = GetItemCount("3");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("3", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_MarathonMonthly.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_MarathonMonthly.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n = 0;
			
				// Weekly
				amount = GetItemCount("2");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("2", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_MarathonWeekly.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_MarathonWeekly.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n = 0;
			
				// Daily
				amount = GetItemCount("1");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("1", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_MarathonDaily.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_MarathonDaily.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n = 0;
			
				// Friends
				amount = GetItemCount("f");
				// Friend rows come from m_friendData, selected by the "f" key in GetItemCount and
				// GetItem.
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("f", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_MarathonFriends.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_MarathonFriends.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}

				// Sorts the Marathon lists, then requests the Puzzle boards, continuing the chain.
				MarathonSort();
				GetScores();

			}
			else if (retrievalState == RetrievalState.GetPuzzle)
			{
				// Puzzle rows are parsed like Marathon rows; only the sort that follows differs.
				retrievalState = RetrievalState.GetChallenge;

				// alltime
				n = 0;
				amount = GetItemCount("4");
				if(amount > 0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("4", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_PuzzleAllTime.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_PuzzleAllTime.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n = 0;
			
				// Monthly
				amount = GetItemCount("3");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("3", n);
					
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_PuzzleMonthly.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_PuzzleMonthly.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Weekly
				amount = GetItemCount("2");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("2", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_PuzzleWeekly.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_PuzzleWeekly.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Daily
				amount = GetItemCount("1");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("1", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_PuzzleDaily.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_PuzzleDaily.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Friends
				amount = GetItemCount("f");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("f", n);
						
						int.TryParse(sd.score, out iScore);
						int.TryParse(sd.metadata, out iMeta);
						// set the all other values
						list_PuzzleFriends.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_PuzzleFriends.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				
				// Sorts the Puzzle lists, then requests the Challenge boards.
				PuzzleSort();
				GetScores();
			}
			else if (retrievalState == RetrievalState.GetChallenge)
			{

				// Wraps back to Marathon, so once loading ends the first mode shown is Marathon.
				retrievalState = RetrievalState.GetMarathon;
				// alltime
				n=0;
				amount = GetItemCount("4");
				if(amount > 0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("4", n);
						
						// In Challenge rows the fields swap: the score string goes into meta and
						// the metadata string into score, so the Stars column shows the board's
						// score value.
						int.TryParse(sd.score, out iMeta);
						int.TryParse(sd.metadata, out iScore);
						// set the all other values
						
						list_ChallengeAll.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_ChallengeAll.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Monthly
				amount = GetItemCount("3");
				if(amount > 0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("3", n);
						
						int.TryParse(sd.score, out iMeta);
						int.TryParse(sd.metadata, out iScore);
						// set the all other values
						list_ChallengeMonthly.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_ChallengeMonthly.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Weekly
				amount = GetItemCount("2");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("2", n);
						
						int.TryParse(sd.score, out iMeta);
						int.TryParse(sd.metadata, out iScore);
						// set the all other values
						list_ChallengeWeekly.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_ChallengeWeekly.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Daily
				amount = GetItemCount("1");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("1", n);
						
						int.TryParse(sd.score, out iMeta);
						int.TryParse(sd.metadata, out iScore);
						// set the all other values
						list_ChallengeDaily.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_ChallengeDaily.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				n=0;
			
				// Friends
				amount = GetItemCount("f");
				if(amount >0)
				{
					for(; n < amount; n++)
					{
						NetworkResponseData.ScoreData sd = GetItem("f", n);
						
						int.TryParse(sd.score, out iMeta);
						int.TryParse(sd.metadata, out iScore);
						// set the all other values
						list_ChallengeFriends.Add(new PopulateListItems(){username = sd.user, score = iScore, meta = iMeta});
					}
				}else
				{
					// empty list
					list_ChallengeFriends.Add(new PopulateListItems(){username = "NULL", score= 0, meta= 0});
				}
				// Last mode done: stop the fetch timeout, show the headings and size the panels,
				// which also ends loading.
				timer.Stop();
				ShowLeaderboards();
				PopulateListPanels();

			}

		}
		
		/// <summary>
		/// Row count for one period type of the current token; "f" reads the friends response, any
		/// other key the main response, and any missing level gives 0.
		/// </summary>
		private int GetItemCount(string scoreboardType)
		{
			if (scoreboardType != "f")
			{
				if (m_data != null &&
		   			m_data.scoreboard != null &&
		    			m_data.scoreboard.ContainsKey (scoreboardKey) &&
		    			m_data.scoreboard [scoreboardKey].ContainsKey (scoreboardType)) 
				{
					// Each null or missing-key check guards the indexing that follows it.
					return m_data.scoreboard [scoreboardKey] [scoreboardType].Count;
				}
			}
			else 
			{
				if (m_friendData != null &&
		   			m_friendData.scoreboard != null &&
		    			m_friendData.scoreboard.ContainsKey (scoreboardKey) &&
		    			m_friendData.scoreboard [scoreboardKey].ContainsKey (scoreboardType)) 
				{
					return m_friendData.scoreboard [scoreboardKey] [scoreboardType].Count;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Row at index for one period type; returns the type's default value when the response,
		/// token, type or index is missing.
		/// </summary>
		private NetworkResponseData.ScoreData GetItem(string scoreboardType, int index)
		{
			if (scoreboardType != "f")
			{
				if (m_data != null &&
		   			m_data.scoreboard != null &&
		    			m_data.scoreboard.ContainsKey (scoreboardKey) &&
		    			m_data.scoreboard [scoreboardKey].ContainsKey (scoreboardType) &&
		    			m_data.scoreboard [scoreboardKey] [scoreboardType].Count > index) 
				{
					// The Count check in the condition above keeps index inside the list.
					return m_data.scoreboard [scoreboardKey] [scoreboardType] [index];
				}
			}
			else 
			{
				if (m_friendData != null &&
		   			m_friendData.scoreboard != null &&
		    			m_friendData.scoreboard.ContainsKey (scoreboardKey) &&
		    			m_friendData.scoreboard [scoreboardKey].ContainsKey (scoreboardType)&&
		    			m_friendData.scoreboard [scoreboardKey] [scoreboardType].Count > index) 
				{
					return m_friendData.scoreboard [scoreboardKey] [scoreboardType] [index];
				}
			}
				
			return default(NetworkResponseData.ScoreData);
		}
		
		/// <summary>
		/// Scrolls one board down to the player's row; ranks of 11 or less cause no move.
		/// </summary>
		public void scrollToUser(int userRank, int scoreboardType)
		{
			if (userRank > 11)
			{
				// changes by scoreboard type
				float difRank = (-49.5f * userRank)*CIConfig.VIEW_SCALE;
				// The offset is 49.5 units per rank, scaled; for rank 20 and VIEW_SCALE 1 that is
				// -990, negative to move down the list.
				switch (scoreboardType)
				{
					case 1:
                    {
						AllTimeListPanel.Move(difRank);
						difRank = 0.0f ;
                        break;
                    }
					case 2:
                    {
						MonthlyListPanel.Move(difRank);
						difRank = 0.0f;
                        break;
                    }
					case 3:
                    {
						WeeklyListPanel.Move(difRank);
						difRank = 0.0f;
                        break;
                    }
					case 4:
                    {
						DailyListPanel.Move(difRank);
						difRank = 0.0f;
                        break;
                    }
					case 5:
                    {
						FriendsListPanel.Move(difRank);
						difRank = 0.0f;
                        break;
                    }
					default:
                        break;
				}
			}
		}
		
		#region setup all the UI stuff
		/// <summary>
		/// Sets the text and centres it along Y; labels are rotated a quarter turn, so yPos plus
		/// the text height goes into X.
		/// </summary>
		private void CenterLabel(Label label, string text, float yPos)
		{
			label.Text = text;
			float textWidth;
			float textHeight;
			// Bounds are read after the text is set, so they measure the new text.
			Bounds2 dimension = label.GetlContentLocalBounds();
			textWidth= (dimension).Size.X;
			// The text height is scaled by HeightScale to match the drawn size.
			textHeight = (label.GetlContentLocalBounds()).Size.Y * label.HeightScale;
			
			// For example, with a text width of 200 and DESIGN_RESOLUTION.Y of 900, the label
			// starts at Y 350.
			label.Position = new Vector2(yPos+ textHeight, (CIConfig.DESIGN_RESOLUTION.Y/2-(textWidth/2)));
			
		}
		
		/// <summary>
		/// Sets the text and places it at a fixed Y offset of xPos plus 100, with yPos plus the
		/// text height in X, matching the quarter-turned labels.
		/// </summary>
		private void LeftAlignLabel(Label label, string text, float xPos, float yPos)
		{
			label.Text = text;
			float textHeight;
			textHeight = (label.GetlContentLocalBounds()).Size.Y * label.HeightScale;
			
			// For example, Username uses xPos 118, so it starts at Y 218.
			label.Position = new Vector2(yPos+(textHeight), xPos+100.0f);
			
		}
		
		/// <summary>
		/// Shows the dialog, dim layer and message lines; singleButton places only Show Local,
		/// otherwise Retry and Show Local sit 135 units either side of centre.
		/// </summary>
		private void ShowErrorMessageBox(bool singleButton)
		{
			// Retry is not made visible here, so it shows only if an earlier two-button dialog
			// left it visible.
			if (singleButton)
			{
				sprite_showLocal.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2+120.0f, CIConfig.DESIGN_RESOLUTION.Y/2);
			}
			else
			{
				// Both buttons sit 120 units past the centre in X, Retry at +135 and Show Local at
				// -135 in Y.
				sprite_retryButton.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2+120.0f, CIConfig.DESIGN_RESOLUTION.Y/2+135.0f);
				sprite_showLocal.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2+120.0f, CIConfig.DESIGN_RESOLUTION.Y/2-135.0f);
				sprite_retryButton.Visible = true;
			}
			sprite_dialogbackground.Visible = true;
			sprite_showLocal.Visible = true;
			sprite_DimBG.Visible = true;
			label_Line1.Visible = true;
			label_Line2.Visible = true;
		}
		
		/// <summary>
		/// Hides every dialog part, including Retry, so the next ShowErrorMessageBox starts from a
		/// known state.
		/// </summary>
		private void HideErrorMessageBox()
		{
			sprite_dialogbackground.Visible = false;
			sprite_retryButton.Visible = false;
			sprite_showLocal.Visible = false;
			sprite_DimBG.Visible = false;
			label_Line1.Visible = false;
			label_Line2.Visible = false;
		}
		
		/// <summary>
		/// Sets both message lines, centres each along Y by its own width, and offsets the second
		/// line in X below the first.
		/// </summary>
		private void SetMessageBoxLabels(string labelOne, string labelTwo)
		{
			label_Line1.Text = labelOne;
			label_Line2.Text = labelTwo;
			
			float line1Width;
			float line2Width;
			float shiftHeight;
			Bounds2 dimension = label_Line1.GetlContentLocalBounds();
			line1Width= (dimension).Size.X;
			dimension = label_Line1.GetlContentLocalBounds();
			// The offset is 4.5 times the scaled text height; for a bounds height of 100 and
			// HeightScale 0.30 that is 135.
			shiftHeight = (dimension).Size.Y*(label_Line1.HeightScale*4.5f);
			dimension = label_Line2.GetlContentLocalBounds();
			line2Width = (dimension).Size.X;
			
			label_Line1.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2.0f-50, CIConfig.DESIGN_RESOLUTION.Y/2-(line1Width/2));
			label_Line2.Position = new Vector2((label_Line1.Position.X+shiftHeight), CIConfig.DESIGN_RESOLUTION.Y/2-(line2Width/2));
		}
		
		/// <summary>
		/// Orders each Marathon list by score, highest first, with ties broken by meta, highest
		/// first; for example (500, level 3) comes before (500, level 2), which comes before (400,
		/// level 9).
		/// </summary>
		public void MarathonSort()
		{
			// Comparing b to a gives descending order.
			list_MarathonAllTime.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return b.meta.CompareTo(a.meta);
             });
			
			list_MarathonMonthly.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return b.meta.CompareTo(a.meta);
             });
			
			list_MarathonWeekly.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return b.meta.CompareTo(a.meta);
             });
			
			list_MarathonDaily.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return b.meta.CompareTo(a.meta);
             });
			
			list_MarathonFriends.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return b.meta.CompareTo(a.meta);
             });
		}
		/// <summary>
		/// Orders each Puzzle list by score, highest first, with ties broken by meta, lowest first;
		/// for example (10 solved, time 80) comes before (10 solved, time 95).
		/// </summary>
		public void PuzzleSort()
		{
			list_PuzzleAllTime.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		// a before b here makes this tie-break ascending, unlike Marathon.
	           		return a.meta.CompareTo(b.meta);
             });
			
			list_PuzzleMonthly.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return a.meta.CompareTo(b.meta);
             });
			
			list_PuzzleWeekly.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return a.meta.CompareTo(b.meta);
             });
			
			list_PuzzleDaily.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return a.meta.CompareTo(b.meta);
             });
			
			list_PuzzleFriends.Sort((a, b) => { 
               		int result = b.score.CompareTo(a.score); 
                	if (result != 0) {
                 		return b.score.CompareTo(a.score); 
					}
				
	           		return a.meta.CompareTo(b.meta);
             });
		}
		// All Time
		private void AllTimeListItemUpdater(SystemUI.ListPanelItem item)
		{
			// Fills one All Time row from the current mode's list; when it is the player's row it
			// also records the rank and stores the score in UserDefault.
			var index = item.Index;
			int iterator=0;
            
			// by default
			List<PopulateListItems> boardList = list_MarathonAllTime;
			
			// listAmount and boardList are chosen by retrievalState; the initial list is only a
			// default.
			int listAmount =0;
			ScoreListItem scoreItem = (ScoreListItem)item;
			
			switch(retrievalState)
			{
				case RetrievalState.GetMarathon:
				{
					listAmount = list_MarathonAllTime.Count;
					boardList = list_MarathonAllTime;
				break;
				}
				case RetrievalState.GetPuzzle:
				{
					listAmount = list_PuzzleAllTime.Count;
					boardList = list_PuzzleAllTime;
				break;
				}
				case RetrievalState.GetChallenge:
				{
					listAmount = (list_ChallengeAll.Count);
					boardList = list_ChallengeAll;
				break;
				}
			}
			
			// Index 0 always exists because PopulateLists never leaves a list empty.
			boardRow = boardList[0];
			string username = (boardRow.username).ToString();
			if (listAmount == 1 && username == "NULL")
			{
				// A lone NULL row means the board had no entries; this blank call with a final
				// true is the same empty-row form LocalListItemUpdater uses.
				scoreItem.onUpdate("","","","",true,true);
				return;
			}
			
			// The loop runs listAmount times, reading the row at item.Index on every pass.
			while (iterator < listAmount)
			{
				// item.Index is within the list because the section was sized to this list's
				// count.
				boardRow = boardList[index];
				// 1-based rank of this row, kept for Update's jump-button visibility check.
				listOffset = index+1;
				// A row matches the player when its name equals the username in the main response;
				// that row is drawn with the fifth argument true.
				if (m_data.username == boardRow.username.ToString())
				{
					scoreItem.onUpdate((index+1).ToString(),boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), true, false);
					
					// Stores the 1-based rank used later by the jump button for this board.
					AllTimeRank= index+1;
					// update our rank with the new found one, since this changes from time boards.
					UserRank = AllTimeRank;
				
				
			// legacy local psn score
				switch(retrievalState)
				{
					case RetrievalState.GetMarathon:
					{
					// Stores the player's board score for the current mode only when it differs
					// from the value already saved.
					if(UserDefault.GetMarathonPsnScore() != boardRow.score)
						{
						UserDefault.UpdateMarathonPsnScore(boardRow.score);
						}
					break;
					}
					case RetrievalState.GetPuzzle:
					{
					if(UserDefault.GetPuzzlePsnScore() != boardRow.score)
						{
						UserDefault.UpdatePuzzlePsnScore(boardRow.score);
						}
					break;
					}
					case RetrievalState.GetChallenge:
					{
						if(UserDefault.GetChallengePsnScore() != boardRow.score)
						{
						UserDefault.UpdateChallengePsnScore(boardRow.score);
						}
					break;
					}
				}
				}
				else
				{
					// Any other row is drawn with the fifth argument false.
					scoreItem.onUpdate((index+1).ToString(), boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), false, false);
				}
				iterator++;
			}
			
		}
		
		// Monthly
		private void MonthlyListItemUpdater(SystemUI.ListPanelItem item)
		{
			// a monthly list item just says:
			// value x from item y. 
			var index = item.Index;
			int iterator=0;
			
			// Default is replaced by the switch for every RetrievalState value.
			List<PopulateListItems> boardList = list_MarathonAllTime;
			
			int listAmount = 0;
			ScoreListItem scoreItem = (ScoreListItem)item;
			
			switch(retrievalState)
			{
				case RetrievalState.GetMarathon:
				{
					listAmount = list_MarathonMonthly.Count;
					boardList = list_MarathonMonthly;
				break;
				}
				case RetrievalState.GetPuzzle:
				{
					listAmount = list_PuzzleMonthly.Count;
					boardList = list_PuzzleMonthly;
				break;
				}
				case RetrievalState.GetChallenge:
				{
					listAmount = list_ChallengeMonthly.Count;
					boardList = list_ChallengeMonthly;
				break;
				}
			}
			
			// Same sentinel check as the All Time updater.
			boardRow = boardList[0];
			string username = (boardRow.username).ToString();
			if (listAmount == 1 && username == "NULL")
			{
				scoreItem.onUpdate("","","","",true,true);
				return;
			}
			
			while (iterator < listAmount)
			{
				boardRow = boardList[index];
				listOffset = index+1;
				// A match records MonthlyRank but, unlike All Time, saves nothing to UserDefault.
				if (m_data.username == boardRow.username.ToString())
				{
					scoreItem.onUpdate((index+1).ToString(),boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), true, false);
					MonthlyRank= index+1;
					UserRank = MonthlyRank;
				}
				else
				{
					scoreItem.onUpdate((index+1).ToString(), boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), false, false);
				}
	
				iterator++;
			}
		}
		
		/// <summary>
		/// Same pattern as the Monthly updater, reading the Weekly lists and recording WeeklyRank.
		/// </summary>
		private void WeeklyListItemUpdater(SystemUI.ListPanelItem item)
		{
			var index = item.Index;
			int iterator=0;
			
			List<PopulateListItems> boardList = list_MarathonAllTime;
			
			int listAmount =0;
			ScoreListItem scoreItem = (ScoreListItem)item;
			
			switch(retrievalState)
			{
				case RetrievalState.GetMarathon:
				{
					listAmount = list_MarathonWeekly.Count;
					boardList = list_MarathonWeekly;
				break;
				}
				case RetrievalState.GetPuzzle:
				{
					listAmount = list_PuzzleWeekly.Count;
					boardList = list_PuzzleWeekly;
				break;
				}
				case RetrievalState.GetChallenge:
				{
					listAmount = list_ChallengeWeekly.Count;
					boardList = list_ChallengeWeekly;
				break;
				}
			}
			
			// see when has scored, remove the empty list
			boardRow = boardList[0];
			string username = (boardRow.username).ToString();
			if (listAmount == 1 && username == "NULL")
			{
				scoreItem.onUpdate("","","","",true,true);
				return;
			}
			
			while (iterator < listAmount)
			{
				boardRow = boardList[index];
				listOffset= index+1;
				if (m_data.username == boardRow.username.ToString())
				{
					scoreItem.onUpdate((index+1).ToString(),boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), true, false);
					
					WeeklyRank= index+1;
					// update our rank with the new found one, since this changes from time boards.
					UserRank = WeeklyRank;
				}
				else
				{					
					scoreItem.onUpdate((index+1).ToString(), boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), false, false);
				}
				
				iterator++;
			}
		}
		
		/// <summary>
		/// Same pattern, reading the Daily lists and recording DailyRank.
		/// </summary>
		private void DailyListItemUpdater(SystemUI.ListPanelItem item)
		{
			var index = item.Index;
			int iterator=0;
			
			List<PopulateListItems> boardList = list_MarathonDaily;
			
			int listAmount =0;
			ScoreListItem scoreItem = (ScoreListItem)item;
			
			switch(retrievalState)
			{
				case RetrievalState.GetMarathon:
				{
					listAmount = list_MarathonDaily.Count;
					boardList = list_MarathonDaily;
				break;
				}
				case RetrievalState.GetPuzzle:
				{
					listAmount = list_PuzzleDaily.Count;
					boardList = list_PuzzleDaily;
				break;
				}
				case RetrievalState.GetChallenge:
				{
					listAmount = list_ChallengeDaily.Count;
					boardList = list_ChallengeDaily;
				break;
				}
			}
			
			// Same sentinel check as the All Time updater.
			boardRow = boardList[0];
			string username = (boardRow.username).ToString();
			if (listAmount == 1 && username == "NULL")
			{
				scoreItem.onUpdate("","","","",true,true);
				return;
			}
			
			
			while (iterator < listAmount)
			{
				boardRow = boardList[index];
				listOffset =index+1;
				if (m_data.username == boardRow.username.ToString())
				{
					scoreItem.onUpdate((index+1).ToString(),boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), true, false);
					
					DailyRank= index+1;
					// update our rank with the new found one, since this changes from time boards.
					UserRank = DailyRank;
				}
				else
				{					
					scoreItem.onUpdate((index+1).ToString(), boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), false, false);
				}
				iterator++;
			}
		}
		
		/// <summary>
		/// Same pattern, reading the Friends lists and recording FriendsRank.
		/// </summary>
		private void FriendsListItemUpdater(SystemUI.ListPanelItem item)
		{
			var index = item.Index;
			int iterator=0;
				
				List<PopulateListItems> boardList = list_MarathonAllTime;
			
				int listAmount =0;
				ScoreListItem scoreItem = (ScoreListItem)item;
					
				switch(retrievalState)
				{
				case RetrievalState.GetMarathon:
				{
					listAmount = list_MarathonFriends.Count;
					boardList = list_MarathonFriends;
				break;
				}
				case RetrievalState.GetPuzzle:
				{
					listAmount = list_PuzzleFriends.Count;
					boardList = list_PuzzleFriends;
				break;
				}
				case RetrievalState.GetChallenge:
				{
					listAmount = list_ChallengeFriends.Count;
					boardList = list_ChallengeFriends;
				break;
				}
				}
			
			// Same sentinel check as the All Time updater.
			boardRow = boardList[0];
			string username = (boardRow.username).ToString();
			if (listAmount == 1 && username == "NULL")
			{
				scoreItem.onUpdate("","","","",true,true);
				return;
			}
				
				
			while (iterator < listAmount)
			{
				boardRow = boardList[index];
				listOffset = index+1;
				if (m_data.username == boardRow.username.ToString())
				{
					scoreItem.onUpdate((index+1).ToString(),boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), true, false);
					
					FriendsRank= index+1;
					// update our rank with the new found one, since this changes from time boards.
					UserRank = FriendsRank;
				}
				else
				{					
					scoreItem.onUpdate((index+1).ToString(), boardRow.username.ToString(), boardRow.score.ToString(), boardRow.meta.ToString(), false, false);
				}
				iterator++;
			}
		}
		
		/// <summary>
		/// Fills one row of the local board from UserDefault.MarathonLocalScores; a slot with a
		/// blank name and score 0 counts as unused.
		/// </summary>
		private void LocalListItemUpdater(SystemUI.ListPanelItem item)
		{
			var index = item.Index;
			ScoreListItem scoreItem = (ScoreListItem)item;
			
			// item.Index is within the local scores because the section was sized to their count.
			localScoreItem = UserDefault.MarathonLocalScores[item.Index];
			// theres no scores and the list is empty
			if (localScoreItem.UserName == "" && localScoreItem.Score.ToString() == "0")
			{
				// Only the first unused slot gets the empty-row form; later unused slots are left
				// without an onUpdate call.
				if( item.Index == 0)
				{
				scoreItem.onUpdate((index+1).ToString(), "","","", false, true);
				}
			}
			else
			{
				// Local rows show name, score and level, with the fifth argument false.
				scoreItem.onUpdate((index+1).ToString(), localScoreItem.UserName, localScoreItem.Score.ToString(), localScoreItem.Level.ToString(), false, false);
			}
		}
		
		
		
		/// <summary>
		/// Creates the page titles and list panels on pages 0 to 5, the fifteen row lists, the
		/// headings and the arrow, jump and spinner sprites; pagePanel must already have six pages.
		/// </summary>
		public void SetupSceneObjects()
		{
			// Font sizes are multiplied by VIEW_SCALE so text keeps its size across resolutions.
			mainFont = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(30.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			
			// All Time Panel
			label_AllTime = new SystemUI.Label();
			label_AllTime.Text = "All Time";

			// Page titles use a larger 48-point base size than the 30-point mainFont.
			label_AllTime.Font = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(48.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			label_AllTime.Width = ViewWidth;
			label_AllTime.Height = 100.0f*CIConfig.VIEW_SCALE;
			label_AllTime.HorizontalAlignment = SystemUI.HorizontalAlignment.Center;
			label_AllTime.VerticalAlignment = SystemUI.VerticalAlignment.Center;
			label_AllTime.SetPosition(0, 50.0f);
			
			AllTimeListPanel = new SystemUI.ListPanel();
			AllTimeListPanel.Name = "AllTimeListPanel";
			AllTimeListPanel.ShowItemBorder = false;
			AllTimeListPanel.ShowSection = false;
			AllTimeListPanel.ShowEmptySection = false;
			AllTimeListPanel.PivotType = SystemUI.PivotType.TopLeft;
			AllTimeListPanel.Anchors = SystemUI.Anchors.None;
			AllTimeListPanel.Visible = true;
			AllTimeListPanel.ScrollBarVisibility = SystemUI.ScrollBarVisibility.ScrollableVisible;
			// Lists start 190 units down, scaled, below the page title.
			AllTimeListPanel.SetPosition(0.0f, 190.0f*CIConfig.VIEW_SCALE);
			// Each list is the full portrait width and half of ViewHeight tall.
			AllTimeListPanel.SetSize(ViewWidth, ViewHeight/2.0f);
			
			// Page 0 is All Time; pages 1 to 4 follow in the order Monthly, Weekly, Daily,
			// Friends, matching the board numbers used by the jump button.
			panel = pagePanel.GetPage(0);
			panel.AddChildLast(label_AllTime);
			panel.AddChildLast(AllTimeListPanel);
			
			// monhtly panel
			label_Monthly = new SystemUI.Label();
			label_Monthly.Text = "Monthly";

			label_Monthly.Font = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(48.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			label_Monthly.Width = ViewWidth;
			label_Monthly.Height = 100.0f*CIConfig.VIEW_SCALE;
			label_Monthly.HorizontalAlignment = SystemUI.HorizontalAlignment.Center;
			label_Monthly.VerticalAlignment = SystemUI.VerticalAlignment.Center;
			
			label_Monthly.SetPosition(0, 50.0f);
		
			MonthlyListPanel = new SystemUI.ListPanel();
			MonthlyListPanel.Name = "MonthlyListPanel";
			MonthlyListPanel.ShowItemBorder = false;
			MonthlyListPanel.ShowSection = false;
			MonthlyListPanel.ShowEmptySection = false;
			MonthlyListPanel.PivotType = SystemUI.PivotType.TopLeft;
			MonthlyListPanel.Anchors = SystemUI.Anchors.None;
			MonthlyListPanel.Visible = true;
			MonthlyListPanel.ScrollBarVisibility = SystemUI.ScrollBarVisibility.ScrollableVisible;
			MonthlyListPanel.SetPosition(0.0f, 190.0f*CIConfig.VIEW_SCALE);
			MonthlyListPanel.SetSize(ViewWidth, ViewHeight/2.0f);
			
			panel = pagePanel.GetPage(1);
			panel.AddChildLast(label_Monthly);
			panel.AddChildLast(MonthlyListPanel);
			
			// Weekly
			label_Weekly = new SystemUI.Label();
			label_Weekly.Text = "Weekly";

			label_Weekly.Font = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(48.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			label_Weekly.Width = ViewWidth;
			label_Weekly.Height = 100.0f*CIConfig.VIEW_SCALE;
			label_Weekly.HorizontalAlignment = SystemUI.HorizontalAlignment.Center;
			label_Weekly.VerticalAlignment = SystemUI.VerticalAlignment.Center;
			label_Weekly.SetPosition(0, 50.0f);
			
			WeeklyListPanel = new SystemUI.ListPanel();
			WeeklyListPanel.Name = "WeeklyListPanel";
			WeeklyListPanel.ShowItemBorder = false;
			WeeklyListPanel.ShowSection = false;
			WeeklyListPanel.ShowEmptySection = false;
			WeeklyListPanel.PivotType = SystemUI.PivotType.TopLeft;
			WeeklyListPanel.Anchors = SystemUI.Anchors.None;
			WeeklyListPanel.Visible = true;
			WeeklyListPanel.ScrollBarVisibility = SystemUI.ScrollBarVisibility.ScrollableVisible;
			WeeklyListPanel.SetPosition(0.0f, 190.0f*CIConfig.VIEW_SCALE);
			WeeklyListPanel.SetSize(ViewWidth, ViewHeight/2.0f);
			
			panel = pagePanel.GetPage(2);
			panel.AddChildLast(label_Weekly);
			panel.AddChildLast(WeeklyListPanel);
			
			// Daily
			label_Daily = new SystemUI.Label();
			label_Daily.Text = "Daily";

			label_Daily.Font = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(48.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			label_Daily.Width = ViewWidth;
			label_Daily.Height = 100.0f*CIConfig.VIEW_SCALE;
			label_Daily.HorizontalAlignment = SystemUI.HorizontalAlignment.Center;
			label_Daily.VerticalAlignment = SystemUI.VerticalAlignment.Center;
			
			label_Daily.SetPosition(0, 50.0f);
		
			DailyListPanel = new SystemUI.ListPanel();
			DailyListPanel.Name = "DailyListPanel";
			DailyListPanel.ShowItemBorder = false;
			DailyListPanel.ShowSection = false;
			DailyListPanel.ShowEmptySection = false;
			DailyListPanel.PivotType = SystemUI.PivotType.TopLeft;
			DailyListPanel.Anchors = SystemUI.Anchors.None;
			DailyListPanel.Visible = true;
			DailyListPanel.ScrollBarVisibility = SystemUI.ScrollBarVisibility.ScrollableVisible;
			DailyListPanel.SetPosition(0.0f, 190.0f*CIConfig.VIEW_SCALE);
			DailyListPanel.SetSize(ViewWidth, ViewHeight/2.0f);
			
			panel = pagePanel.GetPage(3);
			panel.AddChildLast(label_Daily);
			panel.AddChildLast(DailyListPanel);
			// FRIENDS
			label_Friends = new SystemUI.Label();
			label_Friends.Text = "Friends";

			label_Friends.Font = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(48.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			label_Friends.Width = ViewWidth;
			label_Friends.Height = 100.0f*CIConfig.VIEW_SCALE;
			label_Friends.HorizontalAlignment = SystemUI.HorizontalAlignment.Center;
			label_Friends.VerticalAlignment = SystemUI.VerticalAlignment.Center;
			
			label_Friends.SetPosition(0, 50.0f);
		
			FriendsListPanel = new SystemUI.ListPanel();
			FriendsListPanel.Name = "FriendsListPanel";
			FriendsListPanel.ShowItemBorder = false;
			FriendsListPanel.ShowSection = false;
			FriendsListPanel.ShowEmptySection = false;
			FriendsListPanel.PivotType = SystemUI.PivotType.TopLeft;
			FriendsListPanel.Anchors = SystemUI.Anchors.None;
			FriendsListPanel.Visible = true;
			FriendsListPanel.ScrollBarVisibility = SystemUI.ScrollBarVisibility.ScrollableVisible;
			FriendsListPanel.SetPosition(0.0f, 190.0f*CIConfig.VIEW_SCALE);
			FriendsListPanel.SetSize(ViewWidth, ViewHeight/2.0f);
			
			panel = pagePanel.GetPage(4);
			panel.AddChildLast(label_Friends);
			panel.AddChildLast(FriendsListPanel);
			// init score boards
			list_MarathonAllTime = new List<PopulateListItems>();
			list_MarathonMonthly = new List<PopulateListItems>();
			list_MarathonWeekly = new List<PopulateListItems>();
			list_MarathonDaily = new List<PopulateListItems>();
			list_MarathonFriends = new List<PopulateListItems>();
			
			list_PuzzleAllTime = new List<PopulateListItems>();
			list_PuzzleMonthly = new List<PopulateListItems>();
			list_PuzzleWeekly = new List<PopulateListItems>();
			list_PuzzleDaily = new List<PopulateListItems>();
			list_PuzzleFriends = new List<PopulateListItems>();
			
			list_ChallengeAll = new List<PopulateListItems>();
			list_ChallengeMonthly = new List<PopulateListItems>();
			list_ChallengeWeekly = new List<PopulateListItems>();
			list_ChallengeDaily = new List<PopulateListItems>();
			list_ChallengeFriends = new List<PopulateListItems>();
			
			
			
			// Panel for the local leaderboards
			label_Local = new SystemUI.Label();
			label_Local.Text = "Local Leaderboard";

			label_Local.Font = new SystemUI.UIFont ("/Application/Resources/Fonts/font-Crystal.ttf", (int)(48.0f*CIConfig.VIEW_SCALE), FontStyle.Regular);
			label_Local.Width = ViewWidth;
			label_Local.Height = 100.0f*CIConfig.VIEW_SCALE;
			label_Local.HorizontalAlignment = SystemUI.HorizontalAlignment.Center;
			label_Local.VerticalAlignment = SystemUI.VerticalAlignment.Center;
			label_Local.SetPosition(0, 50.0f);
			
			LocalListPanel = new SystemUI.ListPanel();
			LocalListPanel.Name = "LocalListPanel";
			LocalListPanel.ShowItemBorder = false;
			LocalListPanel.ShowSection = false;
			LocalListPanel.ShowEmptySection = false;
			LocalListPanel.PivotType = SystemUI.PivotType.TopLeft;
			LocalListPanel.Anchors = SystemUI.Anchors.None;
			LocalListPanel.Visible = true;
			LocalListPanel.ScrollBarVisibility = SystemUI.ScrollBarVisibility.ScrollableVisible;
			LocalListPanel.SetPosition(0.0f, 190.0f*CIConfig.VIEW_SCALE);
			LocalListPanel.SetSize(ViewWidth, ViewHeight/2.0f);
			
			// Page 5 is the local board that ChangeLeaderboard removes and reinserts.
			panel = pagePanel.GetPage(5);
			panel.AddChildLast(label_Local);
			panel.AddChildLast(LocalListPanel);
			
			// set up Leaderboard heading stuff

			FontMap fontMapCI = TextureCache.GetFontMap("font-Crystal.ttf");

			// The title and column labels share one font map and are centred or aligned by
			// CenterLabel and LeftAlignLabel.
			label_LeaderboardTitle = new Label();
			label_LeaderboardTitle.FontMap = fontMapCI;
			label_LeaderboardTitle.HeightScale = 0.75f;
			// The quarter turn lets text run along the Y axis, which is why positions below pass
			// the vertical offset first.
			label_LeaderboardTitle.Rotate(new Vector2(0.0f, 1.0f));
			CenterLabel(label_LeaderboardTitle, "Marathon Mode",40.0f);
			AddChild(label_LeaderboardTitle, -1);

			label_Column1 = new Label();
			label_Column1.FontMap = fontMapCI;
			label_Column1.HeightScale = 0.28f;
			label_Column1.Rotate(new Vector2(0.0f, 1.0f));
			// All column headings share yPos 180, so they sit on one line and differ only in their
			// Y offset.
			LeftAlignLabel(label_Column1, "Rank", 0.0f, (180.0f));
			label_Column1.Color.A = 0.7f;
			AddChild(label_Column1, -1);

			label_Column2 = new Label();
			label_Column2.FontMap = fontMapCI;
			label_Column2.HeightScale = 0.28f;
			label_Column2.Rotate(new Vector2(0.0f, 1.0f));
			LeftAlignLabel(label_Column2, "Username", (176.0f-58), (180.0f));
			label_Column2.Color.A = 0.7f;
			AddChild(label_Column2, -1);

			label_Column3 = new Label();
			label_Column3.FontMap = fontMapCI;
			label_Column3.HeightScale = 0.28f;
			label_Column3.Rotate(new Vector2(0.0f, 1.0f));
			LeftAlignLabel(label_Column3, "Score", (530.0f-48), (180.0f));
			label_Column3.Color.A = 0.7f;
			AddChild(label_Column3, -1);

			label_Column4 = new Label();
			label_Column4.FontMap = fontMapCI;
			label_Column4.HeightScale = 0.28f;
			label_Column4.Rotate(new Vector2(0.0f, 1.0f));	
			// This heading reads Level for Marathon; ChangeLeaderboard switches it to Time or
			// Stars.
			LeftAlignLabel(label_Column4, "Level", (700.0f-70), (180.0f));
			label_Column4.Color.A = 0.7f;
			AddChild(label_Column4, -1);

			label_ConnectingState = new Label();
			label_ConnectingState.FontMap = fontMapCI;
			label_ConnectingState.HeightScale = 0.28f;
			label_ConnectingState.Rotate(new Vector2(0.0f, 1.0f));
			// Starts with a connecting message; BeginPSNInit and the fetch methods replace it with
			// progress text.
			CenterLabel(label_ConnectingState, "Please Wait, Establishing Connection...", CIConfig.DESIGN_RESOLUTION.X/2);
			label_ConnectingState.Color.A = 0.7f;
			AddChild(label_ConnectingState, -1);

			// Arrow Left
			sprite_Left = TextureCache.createWithSpriteFrameName("arrow-left.png");
			// Centring the pivot makes the rotation and the press scaling work around the arrow's
			// middle.
			sprite_Left.CenterSprite();
			sprite_Left.Position = new Vector2(46.0f, 130.0f);
			sprite_Left.Rotate(new Vector2(0.0f, 1.0f));


			AddChild(sprite_Left, -1);

			// Arrow Right
			sprite_Right = TextureCache.createWithSpriteFrameName("arrow-right.png");
			sprite_Right.CenterSprite();
			// The right arrow mirrors the left one: 130 units from the far Y edge, less half its
			// width.
			sprite_Right.Position = new Vector2(46.0f, (CIConfig.DESIGN_RESOLUTION.Y-130.0f-sprite_Right.GetlContentLocalBounds().Size.X/2));
			sprite_Right.Rotate(new Vector2(0.0f, 1.0f));


			AddChild(sprite_Right,-1);
			// Jump Button Pos here
			sprite_Jump = TextureCache.createWithSpriteFrameName("jump_rank.png");
			sprite_Jump.CenterSprite();
			// The jump button sits at 75% of the design X and 76% of the design Y.
			sprite_Jump.Position = new Vector2((CIConfig.DESIGN_RESOLUTION.X/10f)*7.5f, (CIConfig.DESIGN_RESOLUTION.Y/10)*7.6f);


			AddChild(sprite_Jump,-1);

			// Loading icon
			sprite_Loading = TextureCache.createWithSpriteFrameName("loadingSpinner-menu.png");
			sprite_Loading.CenterSprite();
			// The spinner sits 80 units before the screen centre in X.
			sprite_Loading.Position = new Vector2((CIConfig.DESIGN_RESOLUTION.X/2)-80.0f, CIConfig.DESIGN_RESOLUTION.Y/2);


			AddChild(sprite_Loading, -1);

			// spinner for the retrybutton
			sprite_Retry = TextureCache.createWithSpriteFrameName("loadingSpinner-menu.png");
			sprite_Retry.CenterSprite();
			sprite_Retry.Position = new Vector2((CIConfig.DESIGN_RESOLUTION.X/10f)*7.5f, (CIConfig.DESIGN_RESOLUTION.Y/10)*7.6f);
			// Placed at the jump button's spot and hidden; nothing in this class shows it.
			sprite_Retry.Visible = false;


			AddChild(sprite_Retry);			
		}
		
		/// <summary>
		/// Builds the dialog layer: a full-screen dim sprite, the dialog box, two buttons and two
		/// message lines, all hidden and added at z-order 1 so they draw above the sprites added at
		/// -1.
		/// </summary>
		private void SetupErrorMessageDialogue()
		{
			FontMap fontMapCI = TextureCache.GetFontMap("font-Crystal.ttf");
			
			// Error message with retry option as a child of the the message dialogue box
			sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black-menu.png");
			// A one-pixel sprite scaled to the design resolution covers the whole screen behind
			// the dialog.
			sprite_DimBG.Position = CIConfig.DESIGN_RESOLUTION/2;
			sprite_DimBG.Scale = CIConfig.DESIGN_RESOLUTION;
			sprite_DimBG.Visible = false;

			AddChild(sprite_DimBG, 1);
			
			// dialogue box
			sprite_dialogbackground = TextureCache.createWithSpriteFrameName("small-dialog.png");
			sprite_dialogbackground.Visible = false;
			sprite_dialogbackground.CenterSprite();
			sprite_dialogbackground.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2, CIConfig.DESIGN_RESOLUTION.Y/2);
			sprite_dialogbackground.Rotate(new Vector2(0.0f, 1.0f));


			AddChild(sprite_dialogbackground, 1);
			
			// the button we add to the message box area
			sprite_retryButton = TextureCache.createWithSpriteFrameName("leader-retry.png");
			sprite_retryButton.Visible = false;
			sprite_retryButton.CenterSprite();
			// These starting positions are overwritten by ShowErrorMessageBox each time the dialog
			// opens.
			sprite_retryButton.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2+40.0f, CIConfig.DESIGN_RESOLUTION.Y/2+190.0f);
			sprite_retryButton.Rotate(new Vector2(0.0f, 1.0f));


			AddChild(sprite_retryButton, 1);
			
			sprite_showLocal = TextureCache.createWithSpriteFrameName("leader-showlocal.png");
			sprite_showLocal.CenterSprite();
			sprite_showLocal.Visible = false;
			sprite_showLocal.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2+40.0f, CIConfig.DESIGN_RESOLUTION.Y/2-190.0f);
			sprite_showLocal.Rotate(new Vector2(0.0f, 1.0f));


			AddChild(sprite_showLocal, 1);
			
			label_Line1 = new Label();
			label_Line1.FontMap = fontMapCI;
			label_Line1.HeightScale = 0.30f;
			label_Line1.Rotate(new Vector2(0.0f, 1.0f));
			label_Line1.Visible = false;
			AddChild(label_Line1, 1);
			
			label_Line2 = new Label();
			label_Line2.FontMap = fontMapCI;
			label_Line2.HeightScale = 0.30f;
			label_Line2.Rotate(new Vector2(0.0f, 1.0f));
			label_Line2.Visible = false;
			AddChild(label_Line2, 1);
            
		}
		
		#endregion
		
		// reder the UI Scene
		public override void Draw ()
		{
			// The 2D scene is drawn first, then the UI system on top of it.
			base.Draw ();
			
			//-----------------------------
			// Draw UI System
			//-----------------------------
			SystemUI.UISystem.Render();
		}
		
		// dispose of any stuff
		public override void OnExit ()
		{
			
			// ShowOfflineOnly has already disposed the online widgets and cleared online, so this
			// check keeps them from being disposed twice.
			if (online)
			{
				DisposeOnlineObjects();
			}
			// the local list is always persistant
			label_Local.Dispose();
			// The local page is disposed in both online and offline modes, since it exists in
			// both.
			LocalListPanel.Sections.Clear();
			LocalListPanel.Dispose();
			panel.Dispose();
			pagePanel.Dispose();
			scene_UI.RootWidget.Dispose();
			
			// Clears the UI font cache, releasing the UIFonts created in SetupSceneObjects.
			SystemUI.UIFont.ClearCache();
			
			base.OnExit ();
		}
		
		/// <summary>
		/// Disposes the five online page titles and list panels, clearing each panel's sections
		/// first.
		/// </summary>
		private void DisposeOnlineObjects()
		{
			label_AllTime.Dispose();
			label_Monthly.Dispose();
			label_Weekly.Dispose();
			label_Daily.Dispose();
			label_Friends.Dispose();
		
			// lists
			AllTimeListPanel.Sections.Clear();
			AllTimeListPanel.Dispose();
			MonthlyListPanel.Sections.Clear();
			MonthlyListPanel.Dispose();
			WeeklyListPanel.Sections.Clear();
			WeeklyListPanel.Dispose();
			DailyListPanel.Sections.Clear();
			DailyListPanel.Dispose();
			FriendsListPanel.Sections.Clear();
			FriendsListPanel.Dispose();
		}
		
		public override void OnBackTouched ()
		{
			// Back returns to the main menu through a fading loading screen.
			Director.Instance.ReplaceScene(new TransitionSolidFade(new LoadingScreen(new MenuScreen(false), 0.5f)));
		}



	}
}
