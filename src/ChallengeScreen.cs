/*
 * Builds the challenge level-select screen from two layers: a Sce UI PagePanel grid of level
 * tiles, and a hidden GameEngine2D dialogue that shows one level's title, description, score
 * targets, criteria and difficulty bar. OnEnter loads the menu spritesheet and counts unlocked
 * levels from saved star counts. It then sets up the UI scene and builds the dialogue before
 * filling the pages, because tile touch handlers and a preselected level both call
 * ShowChallengeOverview. Each frame, Update feeds touches to the UI system and handles the
 * dialogue's Back and Play buttons. Draw renders both layers, and OnExit disposes the UI widgets
 * tracked in the two lists.
 */
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using GameEngine2D = Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix {
	/// <summary>
	/// Screen is constructed with the level whose overview should open on entry; zero or less opens
	/// none.
	/// </summary>
	public class ChallengeScreen : CIMenu {
		private Panel contentPanel;
		private PagePanel pagePanel;
		/// <summary>
		/// PAGE_COUNT × LEVEL_COLS × LEVEL_ROWS gives 18 slots, but OnEnter only fills slots for
		/// levels 1 to 12. The row loop picks the X position and the column loop picks the Y
		/// position.
		/// </summary>
		private int LEVEL_ROWS = 3;
		private int LEVEL_COLS = 3;
		private int PAGE_COUNT = 2;
		/// <summary>
		/// Point size for the tile numbers, changed in OnEnter to 54 or 72 when the viewport is not
		/// 960 wide.
		/// </summary>
		private int fontSize = 62;
		/// <summary>
		/// Highest level number shown as playable; tiles above it get the locked block and no
		/// number.
		/// </summary>
		private int levels_unlocked = 1;
		/// <summary>
		/// Level shown in the dialogue, which is the level the Play button starts.
		/// </summary>
		private int level_Selected;
		/// <summary>
		/// Ratio of viewport width to the 960 design width, applied to tile and star-strip sizes.
		/// </summary>
		private float scale = 1f;

		// Dialogue
		private SpriteUV sprite_DimBG;
		/// <summary>
		/// Dialogue panel that parents every overview label, button and the difficulty bar, so
		/// toggling its Visible shows or hides them together.
		/// </summary>
		private SpriteUV sprite_DialogueBG;

		private SpriteUV sprite_BackButton;
		private SpriteUV sprite_Play;
		private SpriteUV sprite_ChallengeTitle;
		private SpriteUV sprite_difficultyBar;

		/// <summary>
		/// Left X of the dialogue's local bounds, used as the base for placing the title label.
		/// </summary>
		private float topOfDialogue;
		private float font_TitleScale;
		private float font_CriteriaScale;

		/// <summary>
		/// Distance from the bottom of the easy label to the top of the hard label;
		/// SetDifficultyBar divides it into 100 steps.
		/// </summary>
		private float difficultyRange;

		/// <summary>
		/// Baselines for the score labels and the criteria labels, kept so ShowChallengeOverview
		/// can recompute each label's Y from them.
		/// </summary>
		private float score_Y;
		private float other_Y;

		private Sce.PlayStation.HighLevel.UI.Scene _uiScene;
		/// <summary>
		/// Every UI label and image box created for the tiles is kept here so OnExit can dispose
		/// them.
		/// </summary>
		private List<Sce.PlayStation.HighLevel.UI.Label> list_UILabels;
		private List<ImageBox> list_UIImages;

		private GameEngine2D.Label label_ChallengeTitle;
		private GameEngine2D.Label label_ChallengeTitleShadow;
		private GameEngine2D.Label label_ChallengeDesc;
		private GameEngine2D.Label label_Score1;
		private GameEngine2D.Label label_Score2;
		private GameEngine2D.Label label_Score3;
		private GameEngine2D.Label label_Cluster;
		private GameEngine2D.Label label_Target;
		private GameEngine2D.Label label_Time;

		/// <summary>
		/// map_Description is created by this screen and disposed in OnExit; myFontMap comes from
		/// TextureCache.
		/// </summary>
		private FontMap map_Description;
		private FontMap myFontMap;

		//==========================================
		public ChallengeScreen(int levelSelected) : base(""){
			// Only stored here; OnEnter reads it after the dialogue exists.
			level_Selected = levelSelected;
		}

		//==========================================
		public override void OnEnter(){
			// Frames must be registered before any createWithSpriteFrameName call or
			// frame_ImageRect lookup below.
			FrameCache.addSpriteFramesWithFile("spritesheet_menu", false);

			sprite_ChallengeTitle = TextureCache.createWithSpriteFrameName("challenge_text.png");
			sprite_ChallengeTitle.Position = new Vector2(120.0f, 340.0f);
			sprite_ChallengeTitle.CenterSprite();
			AddChild(sprite_ChallengeTitle);
			SpriteUV sprite_ModeTitle = TextureCache.createWithSpriteFrameName("mode_text.png");
			sprite_ModeTitle.Position = new Vector2(120.0f, 650.0f);
			sprite_ModeTitle.CenterSprite();
			AddChild(sprite_ModeTitle);

			// Unlocked count is played levels plus one, then two more are granted, capped at the
			// number of defined levels. With nothing played, 1 + 2 = 3 levels are open; with two
			// levels starred, 3 + 2 = 5.
			levels_unlocked = GetUnlockedLevelCount();
			levels_unlocked += 2;
			if(levels_unlocked > ChallengeCache.LEVELS.Length){
				levels_unlocked = ChallengeCache.LEVELS.Length;
			}

			list_UILabels = new List<Sce.PlayStation.HighLevel.UI.Label>();
			list_UIImages = new List<ImageBox>();

			// Check aspect.
			float screenWidth = CIConfig.GetViewPortWidth();
			// Any width other than 960 rescales the tiles; for example, 854 gives a scale of about
			// 0.89 and a 54-point font, and anything wider gives 72.
			if(screenWidth != 960.0f){
				scale = screenWidth / 960.0f;
				if(screenWidth < 960.0f){
					fontSize = 54;
				}
				else{
					fontSize = 72;
				}
			}

			contentPanel = new Panel();
			contentPanel.Name = "contentPanel";
            pagePanel = new PagePanel();
			pagePanel.Name = "pagePanel";
			
			contentPanel.Clip = true;
			contentPanel.AddChildLast(pagePanel);

			contentPanel.SetPosition(0,0);
			// Width and height are swapped from the viewport because the UI scene below uses
			// portrait orientation.
			contentPanel.Width = CIConfig.GetViewPortHeight();
			contentPanel.Height = CIConfig.GetViewPortWidth();
			contentPanel.Anchors = (Anchors.Top | Anchors.Height | Anchors.Left | Anchors.Width); 
			contentPanel.Visible = true;
			
			pagePanel.SetPosition(0, 0);
			pagePanel.Width = CIConfig.GetViewPortHeight();
			// Pages take 75% of the panel height (viewport width / 10 × 7.5), leaving the rest of
			// the screen below the grid.
			pagePanel.Height = (CIConfig.GetViewPortWidth() / 10.0f) * 7.5f;
			pagePanel.Anchors = (Anchors.Top | Anchors.Height | Anchors.Left | Anchors.Width);
			pagePanel.Visible = true;
			
			_uiScene = new Sce.PlayStation.HighLevel.UI.Scene();
			_uiScene.ScreenOrientation = ScreenOrientation.Portrait;
			_uiScene.RootWidget.AddChildLast(contentPanel);
			
			UISystem.SetScene(_uiScene);

			// Must run before the tiles are created, since their touch handlers and the
			// level_Selected check below use the dialogue's fields.
			CreateTheLevelOverviewDialogue();
			
			int levelCounter = 0;
			// Pages are added only while the panel has none, so the grid is built once per panel.
			if(pagePanel.PageCount <= 0){
				for (int p=1; p <= PAGE_COUNT; p++){
					pagePanel.AddPage();
					Panel currentPage = pagePanel.GetPage(p-1);

				 	for(int c=1; c <= LEVEL_COLS; c++){
				 		for(int r=1; r <= LEVEL_ROWS; r++){
				 			levelCounter ++;
				 			// Caps placement at 12 levels: page 1 holds levels 1 to 9 and page 2
				 			// holds 10 to 12, leaving six slots empty.
				 			if(levelCounter < 13){
				 				float coordX = 0;
				 				float coordY = 0;
				 				// r sets the horizontal position at 1/5, 1/2 and 4/5 of the page
				 				// width, and c sets the vertical band. For example, level 5 is c =
				 				// 2, r = 2, which places it at (width / 2, height / 6 × 3.225).
				 				switch(r){
				 					case 1: coordX = currentPage.Width/5.0f; break;
				 					case 2: coordX = currentPage.Width/2.0f; break;
				 					case 3: coordX = currentPage.Width/5.0f*4.0f; break;
				 				}
				 				switch(c){
				 					case 1: coordY = (currentPage.Height/6.0f*1.875f); break;
				 					case 2: coordY = (currentPage.Height/6.0f*3.225f); break;
				 					case 3: coordY = (currentPage.Height/6.0f*4.575f); break;
				 				}

								Vector2 pos = new Vector2(coordX, coordY);
								// Add blocks
								currentPage.AddChildLast(createLevelBlock(pos, levelCounter));
								currentPage.AddChildLast(createLevelStars(pos, levelCounter));
								
								// Decide if locked or open.
								if(levelCounter <= levels_unlocked){
									// Only unlocked tiles get a number label, and that label
									// carries the touch handler, so locked tiles cannot open the
									// dialogue.
									currentPage.AddChildLast(createLevelNumber(pos, levelCounter));
								}
				 			}
				 		}
				 	}
				}
			}
			// Registers this node with the scheduler so Update runs each frame.
			Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);
			
			// Opens the dialogue immediately when the screen was constructed with a level.
			if(level_Selected > 0){
				ShowChallengeOverview(level_Selected);
			}
			
			base.OnEnter();

			RegisterDisposeOnExitRecursive();
		}

		//==========================================
		private ImageBox createLevelBlock(Vector2 pos, int level){
			// Builds one tile background: the empty block when the level is unlocked, otherwise
			// the locked block. It is centred on pos and scaled by scale.
			ImageBox block = new ImageBox();
			block.PivotType = PivotType.MiddleCenter;
			
			if(level <= levels_unlocked){
				block.Image = new ImageAsset(TextureCache.GetTexture("menu-block-empty.png"), false);
				block.CropArea = FrameCache.frame_ImageRect["menu-block-empty.png"];
			}
			else{
				block.Image = new ImageAsset(TextureCache.GetTexture("menu-block-locked.png"), false);
				block.CropArea = FrameCache.frame_ImageRect["menu-block-locked.png"];
			}

			block.Width = 116 * scale;
			block.Height = 117 * scale;
			block.SetPosition(pos.X, pos.Y);

			// Tracked so OnExit can unload and dispose its image.
			list_UIImages.Add(block);
			return block;
		}

		//==========================================
		public void CreateTheLevelOverviewDialogue(){
			
			// A one-pixel black frame scaled to the full design resolution acts as the dimming
			// backdrop behind the dialogue.
			sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black-menu.png");
			sprite_DimBG.Position = CIConfig.DESIGN_RESOLUTION / 2.0f;
			sprite_DimBG.Scale = CIConfig.DESIGN_RESOLUTION;
			sprite_DimBG.Visible = false;
			AddChild(sprite_DimBG);

			sprite_DialogueBG = TextureCache.createWithSpriteFrameName("dialog_background-menu.png");
			sprite_DialogueBG.Position = CIConfig.DESIGN_RESOLUTION / 2.0f;
			sprite_DialogueBG.Visible = false;
			AddChild(sprite_DialogueBG);

			// Set these relative to the background 
			topOfDialogue = sprite_DialogueBG.GetlContentLocalBounds().Point01.X;

			// Setting the font
			BlendMode bm = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
			myFontMap = TextureCache.GetFontMap("font-Crystal.ttf");


            label_ChallengeTitleShadow = new GameEngine2D.Label();
			label_ChallengeTitleShadow.FontMap = myFontMap;
			// Labels are turned a quarter turn, so their X offsets move text across lines and
			// their Y offsets move it along the text.
			label_ChallengeTitleShadow.Rotate(new Vector2(0.0f, 1.0f));
			font_TitleScale = 0.6f;
			label_ChallengeTitleShadow.Color = Colors.Black;
			label_ChallengeTitleShadow.Scale = new Vector2(font_TitleScale);
			sprite_DialogueBG.AddChild(label_ChallengeTitleShadow);

			label_ChallengeTitle = new GameEngine2D.Label();
			label_ChallengeTitle.FontMap = myFontMap;
			label_ChallengeTitle.Rotate(new Vector2(0.0f, 1.0f));
			label_ChallengeTitle.BlendMode = bm;
			label_ChallengeTitle.Scale = new Vector2(font_TitleScale);
			sprite_DialogueBG.AddChild(label_ChallengeTitle);

			map_Description = new FontMap(new Font(FontAlias.System, 22, FontStyle.Bold), 512);
			label_ChallengeDesc = new GameEngine2D.Label();
			label_ChallengeDesc.FontMap = map_Description;
			label_ChallengeDesc.BlendMode = bm;
			label_ChallengeDesc.Rotate(new Vector2(0.0f, 1.0f));
			sprite_DialogueBG.AddChild(label_ChallengeDesc);
			
			// Sprites added to this list are drawn through the menu spritesheet's texture, so
			// every sprite added to it must come from that sheet.
			SpriteList uiList = new SpriteList(TextureCache.cachedInfos["spritesheet_menu"]);

			// DFFICULTY BAR
			SpriteUV sprite_Easy = TextureCache.createWithSpriteFrameName("easy.png");
			sprite_Easy.CenterSprite();
			float halfEasyHeight = sprite_Easy.GetlContentLocalBounds().Size.Y / 2;	// To set length of bar
			// Easy sits below centre and hard sits above it, mirrored around medium at 0. The bar
			// runs from the bottom edge of easy to the top edge of hard.
			sprite_Easy.Position = new Vector2(-60.0f, -210.0f - sprite_Easy.GetlContentLocalBounds().Size.Y / 2.0f );
			float easyY = sprite_Easy.Position.Y;
			uiList.AddChild(sprite_Easy);

			SpriteUV sprite_Medium = TextureCache.createWithSpriteFrameName("medium.png");
			sprite_Medium.CenterSprite();
			sprite_Medium.Position = new Vector2(-60.0f, 0.0f);
			uiList.AddChild(sprite_Medium);

			SpriteUV sprite_Hard = TextureCache.createWithSpriteFrameName("hard.png");
			sprite_Hard.CenterSprite();
			float halfHardHeight = sprite_Hard.GetlContentLocalBounds().Size.Y / 2;	// To set length of bar
			sprite_Hard.Position = new Vector2(-60.0f, 210.0f + sprite_Hard.GetlContentLocalBounds().Size.Y / 2.0f);
			uiList.AddChild(sprite_Hard);

			// Equals end_Line minus start_Line, the full span covered by the black backing bar.
			difficultyRange = sprite_Hard.Position.Y + halfHardHeight + -(sprite_Easy.Position.Y - halfEasyHeight);
			float start_Line = sprite_Easy.Position.Y - halfEasyHeight;
			float end_Line = sprite_Hard.Position.Y + halfHardHeight;
			
			SpriteUV sprite_difficultyBlack = TextureCache.createWithSpriteFrameName("difficulty_bar_black.png");
			sprite_difficultyBlack.CenterSprite(TRS.Local.BottomCenter);
			// Bottom-anchored at start_Line, so scaling its Y grows the bar upward from the easy
			// end.
			sprite_difficultyBlack.Position = new Vector2(-35.0f, easyY - halfEasyHeight);
			sprite_difficultyBlack.Scale = new Vector2(1.0f, difficultyRange);
			uiList.AddChild(sprite_difficultyBlack);

			sprite_difficultyBar = TextureCache.createWithSpriteFrameName("difficulty_bar_white.png");
			sprite_difficultyBar.CenterSprite(TRS.Local.BottomCenter);
			sprite_difficultyBar.Position = new Vector2(-35.0f, easyY - halfEasyHeight);
			sprite_difficultyBar.Color = new Vector4(255.0f, 255.0f, 255.0f, 255.0f);
			// This initial Y scale is replaced by SetDifficultyBar each time the dialogue opens.
			sprite_difficultyBar.Scale = new Vector2(1.0f, 200);

			// Challenge Criteria

			SpriteUV sprite_Cluster = TextureCache.createWithSpriteFrameName("cluster_challenge.png");
			sprite_Cluster.CenterSprite(TRS.Local.BottomCenter);
			// Criteria icons sit bottom-anchored on start_Line at X 20, 110 and 200, the same
			// columns as the score badges on end_Line.
			sprite_Cluster.Position = new Vector2(20.0f, start_Line);
			uiList.AddChild(sprite_Cluster);

			SpriteUV sprite_Aim = TextureCache.createWithSpriteFrameName("aim_challenge.png");
			sprite_Aim.CenterSprite(TRS.Local.BottomCenter);
			sprite_Aim.Position = new Vector2(110.0f, start_Line);
			uiList.AddChild(sprite_Aim);

			SpriteUV sprite_Timer = TextureCache.createWithSpriteFrameName("timer_challenge.png");
			sprite_Timer.CenterSprite(TRS.Local.BottomCenter);
			sprite_Timer.Position = new Vector2(200.0f, start_Line);
			uiList.AddChild(sprite_Timer);

			 // Back option
			sprite_BackButton = TextureCache.createWithSpriteFrameName("back1.png");
			// Back and Play are parented directly to the dialogue rather than to uiList, and kept
			// as fields so Update can hit-test and rescale them.
			sprite_BackButton.CenterSprite(TRS.Local.BottomCenter);
			sprite_BackButton.Position = new Vector2(325.0f, start_Line);
			sprite_BackButton.Scale = new Vector2(0.6f);
			
			sprite_DialogueBG.AddChild(sprite_BackButton);

			sprite_Play = TextureCache.createWithSpriteFrameName("resume_block-menu.png");
			sprite_Play.CenterSprite(TRS.Local.TopCenter);
			sprite_Play.Position = new Vector2(325.0f, end_Line);
			sprite_Play.Scale = new Vector2(0.6f);
			
			sprite_DialogueBG.AddChild(sprite_Play);
			
			SpriteUV sprite_Score1 = TextureCache.createWithSpriteFrameName("star_background.png");
			sprite_Score1.CenterSprite(TRS.Local.TopCenter);
			sprite_Score1.Position = new Vector2(20.0f, end_Line);
			uiList.AddChild(sprite_Score1);

			SpriteUV sprite_Score2 = TextureCache.createWithSpriteFrameName("star_background.png");
			sprite_Score2.CenterSprite(TRS.Local.TopCenter);
			sprite_Score2.Position = new Vector2(110.0f, end_Line);
			uiList.AddChild(sprite_Score2);

			SpriteUV sprite_Score3 = TextureCache.createWithSpriteFrameName("star_background.png");
			sprite_Score3.CenterSprite(TRS.Local.TopCenter);
			sprite_Score3.Position = new Vector2(200.0f, end_Line);
			uiList.AddChild(sprite_Score3);

			// Stars sit 0.92 of a badge height below the badges' top-anchored line. Columns hold
			// one, two and three stars, each extra star stepped by half a star height.
			float star_Line = sprite_Score1.Position.Y - (sprite_Score1.GetlContentLocalBounds().Size.Y * 0.92f);
			SpriteUV sprite_Star1 = TextureCache.createWithSpriteFrameName("star.png");
			sprite_Star1.CenterSprite(TRS.Local.BottomCenter);
			sprite_Star1.Position = new Vector2(20.0f, star_Line);
			uiList.AddChild(sprite_Star1);

			float halfStarHeight = sprite_Star1.GetlContentLocalBounds().Size.Y / 2;

			SpriteUV sprite_Star2 = TextureCache.createWithSpriteFrameName("star.png");
			sprite_Star2.CenterSprite(TRS.Local.BottomCenter);
			sprite_Star2.Position = new Vector2(110.0f, star_Line);
			uiList.AddChild(sprite_Star2);

			SpriteUV sprite_Star3 = TextureCache.createWithSpriteFrameName("star.png");
			sprite_Star3.CenterSprite(TRS.Local.BottomCenter);
			sprite_Star3.Position = new Vector2(110.0f, star_Line + halfStarHeight);
			uiList.AddChild(sprite_Star3);

			SpriteUV sprite_Star4 = TextureCache.createWithSpriteFrameName("star.png");
			sprite_Star4.CenterSprite(TRS.Local.BottomCenter);
			sprite_Star4.Position = new Vector2(200.0f, star_Line);
			uiList.AddChild(sprite_Star4);

			SpriteUV sprite_Star5 = TextureCache.createWithSpriteFrameName("star.png");
			sprite_Star5.CenterSprite(TRS.Local.BottomCenter);
			sprite_Star5.Position = new Vector2(200.0f, star_Line + halfStarHeight);
			uiList.AddChild(sprite_Star5);

			SpriteUV sprite_Star6 = TextureCache.createWithSpriteFrameName("star.png");
			sprite_Star6.CenterSprite(TRS.Local.BottomCenter);
			sprite_Star6.Position = new Vector2(200.0f, star_Line + halfStarHeight + halfStarHeight);
			uiList.AddChild(sprite_Star6);

			sprite_DialogueBG.AddChild(uiList);
			// Added after uiList so the white bar draws over the black backing bar.
			sprite_DialogueBG.AddChild(sprite_difficultyBar);

			float criteriaHeight = sprite_Cluster.GetlContentLocalBounds().Size.Y;
			font_CriteriaScale = 0.46f;
			score_Y = sprite_Score1.Position.Y;
			// Criteria labels start at the top of the criteria icons.
			other_Y = sprite_Cluster.Position.Y + criteriaHeight;

			label_Score1 = new GameEngine2D.Label();
			label_Score1.FontMap = myFontMap;
			label_Score1.Rotate(new Vector2(0.0f, 1.0f));
			label_Score1.Scale = new Vector2(font_CriteriaScale);
			// X is offset from the badge by half a scaled character height; the Y set here is
			// replaced when ShowChallengeOverview fills the text.
			label_Score1.Position = new Vector2(sprite_Score1.Position.X + (label_Score1.CharWorldHeight * font_TitleScale)/2.0f, score_Y - label_Score1.GetlContentLocalBounds().Size.Y * font_CriteriaScale);
			sprite_DialogueBG.AddChild(label_Score1);

			label_Score2 = new GameEngine2D.Label();
			label_Score2.FontMap = myFontMap;
			label_Score2.Rotate(new Vector2(0.0f, 1.0f));
			label_Score2.BlendMode = bm;
			label_Score2.Scale = new Vector2(font_CriteriaScale);
			label_Score2.Position = new Vector2(sprite_Score2.Position.X + (label_Score2.CharWorldHeight * font_TitleScale) / 2.0f, score_Y - label_Score2.GetlContentLocalBounds().Size.Y * font_CriteriaScale);
			sprite_DialogueBG.AddChild(label_Score2);

			label_Score3 = new GameEngine2D.Label();
			label_Score3.FontMap = myFontMap;
			label_Score3.Rotate(new Vector2(0.0f, 1.0f));
			label_Score3.BlendMode = bm;
			label_Score3.Scale = new Vector2(font_CriteriaScale);
			label_Score3.Position = new Vector2(sprite_Score3.Position.X + (label_Score3.CharWorldHeight * font_TitleScale) / 2.0f, score_Y - label_Score3.GetlContentLocalBounds().Size.Y * font_CriteriaScale);
			sprite_DialogueBG.AddChild(label_Score3);


			label_Cluster = new GameEngine2D.Label();
			label_Cluster.FontMap = myFontMap;
			label_Cluster.Rotate(new Vector2(0.0f, 1.0f));
			label_Cluster.Scale = new Vector2(font_CriteriaScale);
			// Cluster label is nudged 3 units left of the first score label's column.
			label_Cluster.Position = new Vector2(label_Score1.Position.X - 3.0f, other_Y - label_Cluster.GetlContentLocalBounds().Size.Y * font_CriteriaScale);
			sprite_DialogueBG.AddChild(label_Cluster);

			label_Target = new GameEngine2D.Label();
			label_Target.FontMap = myFontMap;
			label_Target.Rotate(new Vector2(0.0f, 1.0f));
			label_Target.Scale = new Vector2(font_CriteriaScale);
			label_Target.Position = new Vector2(label_Score2.Position.X, other_Y - label_Target.GetlContentLocalBounds().Size.Y * font_CriteriaScale);
			sprite_DialogueBG.AddChild(label_Target);

			label_Time = new GameEngine2D.Label();
			label_Time.FontMap = myFontMap;
			label_Time.Rotate(new Vector2(0.0f, 1.0f));
			label_Time.Scale = new Vector2(font_CriteriaScale);
			label_Time.Position = new Vector2(label_Score3.Position.X, other_Y - label_Time.GetlContentLocalBounds().Size.Y * font_CriteriaScale);
			sprite_DialogueBG.AddChild(label_Time);

			// Registers the dialogue subtree for disposal when the scene exits.
			sprite_DialogueBG.RegisterDisposeOnExitRecursive();
		}

		//==========================================
		private ImageBox createLevelStars(Vector2 pos, int level){
			// Builds the star strip under a tile from the star count saved for that level; counts
			// outside 0 to 3 and locked levels both show the empty strip.
			ImageBox star = new ImageBox();
			star.PivotType = PivotType.MiddleCenter;
			
			if(level <= levels_unlocked){
				// Get Stars
				int starsKey = UserDefault.CHALLENGE_STARS + (level) * 4 - 4;
				int stars = UserDefault.GetIntegerForKey(starsKey);
				switch(stars){
					case 0: star.Image = new ImageAsset(TextureCache.GetTexture("menu-stars0.png"), false); 
							star.CropArea = FrameCache.frame_ImageRect["menu-stars0.png"]; break;
					case 1: star.Image = new ImageAsset(TextureCache.GetTexture("menu-stars1.png"), false); 
							star.CropArea = FrameCache.frame_ImageRect["menu-stars1.png"]; break;
					case 2: star.Image = new ImageAsset(TextureCache.GetTexture("menu-stars2.png"), false); 
							star.CropArea = FrameCache.frame_ImageRect["menu-stars2.png"]; break;
					case 3: star.Image = new ImageAsset(TextureCache.GetTexture("menu-stars3.png"), false); 
							star.CropArea = FrameCache.frame_ImageRect["menu-stars3.png"]; break;
					default: star.Image = new ImageAsset(TextureCache.GetTexture("menu-stars0.png"), false); 
							star.CropArea = FrameCache.frame_ImageRect["menu-stars0.png"]; break;
				}
			}
			else{
				star.Image = new ImageAsset(TextureCache.GetTexture("menu-stars0.png"), false);
				star.CropArea = FrameCache.frame_ImageRect["menu-stars0.png"];
			}
			star.Width = 78 * scale;
			star.Height = 23 * scale;
			// Sits 78 × scale below the tile centre.
			star.SetPosition(pos.X, pos.Y + (78 * scale));
			
			list_UIImages.Add(star);
			return star;
		}

		//==========================================
		private Sce.PlayStation.HighLevel.UI.Label createLevelNumber(Vector2 pos, int level){
			// Builds the tappable number for an unlocked tile, centred on the same pos as its
			// block.
			Sce.PlayStation.HighLevel.UI.Label number = new Sce.PlayStation.HighLevel.UI.Label();

			number.TextColor = new UIColor(255.0f, 255.0f, 255.0f, 50.0f);

			// Falls back to 62 points if fontSize ever drops below 1.
			if(fontSize < 1){
				fontSize = 62;
			}
			number.Font = new UIFont("/Application/Resources/Fonts/font-Crystal.ttf", fontSize, FontStyle.Bold);
			number.TextTrimming = TextTrimming.None;
			number.LineBreak = LineBreak.Character;
			number.HorizontalAlignment = HorizontalAlignment.Center;
			number.Text = string.Format("{0}", level);
			number.PivotType = PivotType.MiddleCenter;
			number.SetPosition(pos.X, pos.Y);
			number.SetSize(116 * scale, fontSize);
			number.TextShadow = new TextShadowSettings(){
				Color = new UIColor(0.501961f, 0.501961f, 0.501961f, 0.498039f),
				HorizontalOffset = 2.0f,
				VerticalOffset = 2.0f
			};
			// The lambda captures this tile's level. It opens the overview only when no dialogue
			// is showing, then records the level for the Play button.
			number.TouchEventReceived += (object sender, TouchEventArgs e) => {
					if(!sprite_DimBG.Visible){
						ShowChallengeOverview(level);
						level_Selected = level;
					}
			};

			list_UILabels.Add(number);
			return number;
		}

		//==========================================
		private int GetIntegerLength(int number){
			// Returns the digit count for multi-digit values and 0 for single digits, so 7 gives 0
			// and 250 gives 3. The minus sign counts, so -5 gives 2.
			int startLength = number.ToString().Length;
			if(startLength > 1) return startLength;
			else return 0;
		}

		//==========================================
		private void SetDifficultyBar(int difficulty){
			// Scales the white bar to difficulty percent of the full range, so 50 gives half the
			// black bar's Y scale and 100 matches it.
			sprite_difficultyBar.Scale = new Vector2(1.0f, (difficultyRange / 100.0f) * difficulty);
		}

		//==========================================
		public void ShowChallengeOverview(int level){
			// Disables the page panel so tiles and page swipes ignore input while the dialogue is
			// open.
			pagePanel.Enabled = false;
			pagePanel.Focusable = false;

			// Successful touch produces data looked up and feeds it into text.
            label_ChallengeTitle.Text = ChallengeCache.GetChallengeTitle(level);
            label_ChallengeTitleShadow.Text = ChallengeCache.GetChallengeTitle(level);
            label_ChallengeDesc.Text = ChallengeCache.GetChallengeDescription(level);
			// Indexes 0 to 6 are read below: three score targets, cluster, time, challenge type
			// and difficulty, so the array must hold at least seven values.
			int[] scores = ChallengeCache.GetChallengeScores(level);
			label_Score1.Text = string.Format("{0}", scores[0]);
			label_Score2.Text = string.Format("{0}", scores[1]);
			label_Score3.Text = string.Format("{0}", scores[2]);
			label_Cluster.Text = string.Format("{0}", scores[3]);
			label_Time.Text = string.Format("{0}", scores[4]);
			label_Target.Text = ChallengeCache.ChallengeTypeToString(scores[5]);

			SetDifficultyBar(scores[6]);

			// Moving down if text is bigger
			float extraWidth = GetIntegerLength(scores[0]) * 20;
			label_Score1.Position = new Vector2(label_Score1.Position.X, score_Y - label_Score1.GetlContentLocalBounds().Size.Y * font_CriteriaScale - extraWidth);
			extraWidth = GetIntegerLength(scores[1]) * 20;
			label_Score2.Position = new Vector2(label_Score2.Position.X, score_Y - label_Score2.GetlContentLocalBounds().Size.Y * font_CriteriaScale - extraWidth);
			extraWidth = GetIntegerLength(scores[2]) * 20;
			label_Score3.Position = new Vector2(label_Score3.Position.X, score_Y - label_Score3.GetlContentLocalBounds().Size.Y * font_CriteriaScale - extraWidth);
			extraWidth = GetIntegerLength(scores[3]) * 20;
			label_Cluster.Position = new Vector2(label_Cluster.Position.X, other_Y - label_Cluster.GetlContentLocalBounds().Size.Y * font_CriteriaScale - extraWidth);
			// Time subtracts one from the length, so a single digit shifts -20 units (back) and
			// two digits shift +20.
			extraWidth = (GetIntegerLength(scores[4]) - 1) * 20;
			label_Time.Position = new Vector2(label_Time.Position.X, other_Y - label_Time.GetlContentLocalBounds().Size.Y * font_CriteriaScale - extraWidth);
			// Target uses its text length directly, since it holds a word rather than a number.
			extraWidth = label_Target.Text.Length * 20;
			label_Target.Position = new Vector2(label_Target.Position.X, other_Y - label_Target.GetlContentLocalBounds().Size.Y * font_CriteriaScale - extraWidth);
		
			// Centring the header text.
			float textWidth = label_ChallengeTitle.GetlContentLocalBounds().Point11.X * font_TitleScale;
			// Y = -width / 2 centres the rotated title on the dialogue's middle; X sits 2.1 scaled
			// character heights in from topOfDialogue.
			label_ChallengeTitle.Position = new Vector2(topOfDialogue + (label_ChallengeTitle.CharWorldHeight * font_TitleScale)*2.1f, -textWidth/2);
			// Shadow is drawn 4 units offset across the line from the title.
			label_ChallengeTitleShadow.Position = new Vector2(label_ChallengeTitle.Position.X + 4.0f, label_ChallengeTitle.Position.Y);

			textWidth = label_ChallengeDesc.GetlContentLocalBounds().Point11.X;
			// Description is centred the same way, on a fixed line at X -239.
			label_ChallengeDesc.Position = new Vector2(-239, -textWidth/2);

			sprite_DimBG.Visible = true;
			sprite_DialogueBG.Visible = true;
		}

		//==========================================
		public void HideChallengeOverview(){
			// Restores tile input; the dialogue's hidden state also lets number touches open it
			// again.
			pagePanel.Enabled = true;
			pagePanel.Focusable = true;

			sprite_DimBG.Visible = false;
			sprite_DialogueBG.Visible = false;

		}

		//==========================================
		public override void OnExit(){

			// UI widgets are not children of this GameEngine2D node, so they are disposed here by
			// hand.
			foreach(Sce.PlayStation.HighLevel.UI.Label l in list_UILabels){
				l.Dispose();
			}

			foreach(ImageBox ib in list_UIImages){
				// Each image is unloaded from the cache before being disposed, then its box is
				// disposed.
				ib.Image.UnloadFromCache();
				ib.Image.Dispose();
				ib.Dispose();
			}

			pagePanel.Dispose();
			contentPanel.Dispose();
			map_Description.Dispose();
			_uiScene.RootWidget.Dispose();

			// Children are removed with cleanup after the base exit runs.
			base.OnExit();
			RemoveAllChildren(true);
		}

		//==========================================
		public override void Update(float dt){
			// Passes this frame's touch data to the UI layer, which drives page swipes and number
			// tile handlers.
			UISystem.Update(Touch.GetData(0));

			Vector2 worldPos = Director.Instance.CurrentScene.Camera.GetTouchPos(0, false);
			if(Input2.Touch00.Down)
			{
				// On the first frame of a press, Back or Play grows from 0.6 to 0.7 as press
				// feedback.
				if(Input2.Touch00.Press){
					if(sprite_BackButton.IsWorldPointInsideContentLocalBounds(worldPos)){
						sprite_BackButton.Scale = new Vector2(0.7f);
					}
					else if(sprite_Play.IsWorldPointInsideContentLocalBounds(worldPos)){
						sprite_Play.Scale = new Vector2(0.7f);
					}
				}
				CheckBackTouch(); 	// Global back option
			}
			else if(Input2.Touch00.Release)
			{
				// When the dialogue is open, a release on Back or outside the dialogue closes it,
				// and a release on Play starts level_Selected. A release inside the dialogue but
				// on neither button does nothing.
				if(sprite_DialogueBG.Visible){
					if(sprite_DialogueBG.IsWorldPointInsideContentLocalBounds(worldPos)){
						if(sprite_BackButton.IsWorldPointInsideContentLocalBounds(worldPos)){
							HideChallengeOverview();
						}
						else if(sprite_Play.IsWorldPointInsideContentLocalBounds(worldPos)){
							StartLevel(level_Selected);
						}
					}
					else{
						HideChallengeOverview();
					}
				}
				else{
					CheckBackTouch(); 	// Global back option
				}
				
				// Every release restores both buttons to their resting 0.6 scale, whatever was
				// hit.
				sprite_Play.Scale = new Vector2(0.6f);
				sprite_BackButton.Scale = new Vector2(0.6f);
			}
		}	
		
		//==========================================
		public override void Draw(){
			// UI widgets render after the 2D scene, so they appear on top of it.
			base.Draw();			
			UISystem.Render();
		}

		//==========================================
		public void StartLevel(int level){
			// Fades for one second into a loading screen that wraps the challenge game scene;
			// replacing the scene ends this screen and so runs OnExit.
			TransitionSolidFade fadeTransition = new TransitionSolidFade(new LoadingScreen(new GameScene(GameType.Challenge, level), 1.0f));
			fadeTransition.Duration = 1.0f;
			Director.Instance.ReplaceScene(fadeTransition);
		}

		//==========================================
		private int GetUnlockedLevelCount(){
			// Starts at 1 and adds one for each defined level with a saved star count above zero;
			// OnEnter then adds two and caps the result.
			int count = 1;
			
			for(int i=0; i < ChallengeCache.LEVELS.Length; i++){
				int starsKey = UserDefault.CHALLENGE_STARS + i * 4;
				
				if(UserDefault.GetIntegerForKey(starsKey) > 0){
					count++;
				}
			}			
			
			return count;
		}
		
	
	}
}
