/*
 * Shows a scrolling portrait credits list in its own UI toolkit scene, drawn over the menu base
 * class. OnEnter creates the scene, builds the title and list panel, and sets the panel to create
 * CreditListItem rows and fill each one from a fixed list of strings by index. Each frame, Update
 * passes touch input to the UI system and checks for a back touch, which returns to the settings
 * screen. OnExit disposes the widgets.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Label = Sce.PlayStation.HighLevel.UI.Label;
using Scene = Sce.PlayStation.HighLevel.UI.Scene;

namespace VelbeNix
{
	
	public class CreditsScreen : CIMenu
	{
		//Layout Defaults
		public static float ViewWidth = CIConfig.GetViewPortHeight();
		/// <summary>
		/// Width and height are read crosswise from the viewport, matching the portrait orientation
		/// set in OnEnter; both are set once, when the type is first used.
		/// </summary>
		public static float ViewHeight = CIConfig.GetViewPortWidth();
		public Label lblTitle;
		
		public string inTitle;
		public string creditName;
		public ListPanel creditsListPanel;
		/// <summary>
		/// Flat list of row strings; blank entries act as spacer rows.
		/// </summary>
		private readonly List<string> CreditListItemStrings;
		public Scene _creditsUiScene;
		/// <summary>
		/// The section counts 6, 19, 9 and 10 add up to 44, the length of the string list. The
		/// updater indexes that list directly, so the two must change together.
		/// </summary>
		private readonly ListSectionCollection sections;
		
		public CreditsScreen (string title) : base(title)
		{
			CreditListItemStrings = new List<string>() { "","ZANYFRAME", "Rob Hargreave", "Owen Pryce", "Teal", "",
				"THE HARBOUR STUDIO (THS)", "LEAD ENGINEERS", "Neil Ashby", "Colin 'Sparky' Webb", "", "ENGINEERS", "Gareth Lowe", "Fiona Hale", "Simon Kerr-Whitby",
				"", "ART", "Dan Ellery", "", "QA", "Ross McAvoy", "", "PRODUCTION", "Paul Granger", "", "SONY", "COMPUTER ENTERTAINMENT AMERICA", "PLAYSTATION MOBILE",
				"Darius Quinn", "R. Holloway","Martin T. Doyle","Harold Brenner", "Victor L. Ortega","","SPECIAL THANKS TO:","Glen Ruddock","Emma Lathrop","Tyler Hargrove",
				"Imran Saleh","Wesley Purdy","Philip Norris","Helen Kearney","Amy Pryor","Nate Li"};
			
			sections  = new ListSectionCollection() { new ListSection("ZANYFRAME", 6), new ListSection("THE HARBOUR STUDIO (THS)", 19), new ListSection("SONY COMPUTER \n ENTERTAINMENT AMERICA \n - PLAYSTATION MOBILE", 9),
				new ListSection("SPECIAL THANKS TO:", 10)};
			inTitle = title;
		}
		
		public override void OnEnter() 
		{
			base.OnEnter();
			// The scene must exist before Initialize runs, because Initialize adds widgets to its
			// root.
			_creditsUiScene = new Scene();
			
			_creditsUiScene.ScreenOrientation = ScreenOrientation.Portrait;
			UISystem.SetScene(_creditsUiScene);
			Initialize();
			// The updater and creator are set before the sections are assigned, so UpdateItems can
			// build rows and fill them.
			creditsListPanel.SetListItemUpdater(new ListItemUpdater(ListItemUpdater));
			creditsListPanel.SetListItemCreator(new ListItemCreator(CreditListItem.Creator));
			creditsListPanel.Sections = sections;
			creditsListPanel.UpdateItems();
			// Registers this node so that Update is called every frame.
			Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);
			RegisterDisposeOnExitRecursive();
			
			creditsListPanel.Sections = sections;
			creditsListPanel.UpdateItems();
		}
		
		public void Initialize()
		{
			creditsListPanel = new ListPanel();

			lblTitle = new Label();
			lblTitle.Font = new UIFont("/Application/Resources/Fonts/font-Crystal.ttf", 75, FontStyle.Regular) ; 
			_creditsUiScene.RootWidget.AddChildLast(lblTitle);
			_creditsUiScene.RootWidget.AddChildLast(creditsListPanel);
			
			SetLayout();
		}
		
		public void SetLayout()
		{
			//Title
			lblTitle.HorizontalAlignment = HorizontalAlignment.Center;
			lblTitle.Width = ViewWidth;
			lblTitle.VerticalAlignment = VerticalAlignment.Top;
			lblTitle.Height = 150f * CIConfig.VIEW_SCALE;
			lblTitle.SetPosition(0, 20f * CIConfig.VIEW_SCALE);
			
			creditsListPanel.ScrollBarVisibility = ScrollBarVisibility.ScrollableVisible;
			creditsListPanel.ShowItemBorder = false;
			creditsListPanel.ShowSection =false;
			creditsListPanel.ShowEmptySection = false;
			creditsListPanel.PivotType = PivotType.TopLeft;
			creditsListPanel.SetPosition(0, 110f * CIConfig.VIEW_SCALE);
			// The list height is half the view height plus a scaled margin.
			creditsListPanel.SetSize (ViewWidth,(ViewHeight/2f) + 130f * CIConfig.VIEW_SCALE);
			creditsListPanel.Anchors = Anchors.None;
			creditsListPanel.Visible = true;

			UpdateText();
		}
		
		public void UpdateText()
		{
			lblTitle.Text = inTitle;
		}
		private void ListItemUpdater (ListPanelItem item) 
		{
			if (item is CreditListItem) 
			{
				CreditListItem currentItem = (CreditListItem)item;
				// An index past the end of the string list throws, which is why the section counts
				// must match its length.
				creditName = CreditListItemStrings[item.Index];
				currentItem.onUpdate(item.Index+1, creditName);
			}
		}
		
		public override void Draw()
		{
			base.Draw();
			// UI toolkit widgets render after the base draw, so they appear on top of it.
			UISystem.Render();
		}
		
		public override void Update(float dt)
		{
			base.Update(dt);
			var touches = Touch.GetData(0);
			// Passes the touch data to the UI system, which handles scrolling the list.
			UISystem.Update(touches);
			CheckBackTouch();
		}
		
		public override void OnBackTouched ()
		{
			Director.Instance.ReplaceScene(new SettingsScreen ());
		}
		
		public override void OnExit ()
		{
			base.OnExit ();
			//Dispose
			creditsListPanel.Dispose();
			creditsListPanel.Sections.Clear();
			lblTitle.Dispose();
			_creditsUiScene.RootWidget.Dispose();
		}
	}
}
