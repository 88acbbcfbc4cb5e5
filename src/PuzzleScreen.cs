/*
 * Builds the puzzle-mode level select screen: a touch-scrolled UI PagePanel of level tiles with a
 * GameEngine2D overview dialog over it. OnEnter loads the menu sprite sheet, works out a scale
 * from the viewport width, builds the dialog hidden, then fills three pages with a 3x3 grid of
 * tiles. Each tile is a block image, a status image and a number label. Tapping a number shows the
 * dialog for that level and stores it in level_Selected. Update then handles the Back and Play
 * buttons. Every created widget is kept in list_UILabels or list_UIImages so that OnExit can
 * dispose it.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;

namespace VelbeNix
{
	public class PuzzleScreen : CIMenu
	{
		Panel contentPanel;
		PagePanel pagePanel;
		/// <summary>
		/// Tile grid size and page count; three pages of 3x3 give room for 27 levels, and tiles
		/// past level_Count are skipped.
		/// </summary>
		int LEVEL_ROWS = 3;
		int LEVEL_COLS = 3;
		int PAGE_COUNT = 3;
		int fontSize = 62;
		/// <summary>
		/// Read once when the screen object is built; it sets how many tiles are placed across the
		/// pages.
		/// </summary>
		int level_Count = PuzzleCache.GetNumberOfLevels();
		/// <summary>
		/// Set by a tile's touch handler and read by the Play button in Update.
		/// </summary>
		int level_Selected = 0;
		/// <summary>
		/// Ratio of the viewport width to 960, so 1 on a 960-wide viewport; tile and label sizes
		/// are multiplied by it.
		/// </summary>
		float scale = 1f;
		/// <summary>
		/// Applied to both result labels, and also used when centering them in ShowPuzzleOverview,
		/// so the two uses must stay equal.
		/// </summary>
		float fontScale = 1.2f;
		
		SpriteUV sprite_DimBG, sprite_DialogueBG, sprite_BackButton, sprite_Play,sprite_PuzzleTitle, sprite_difficultyBar;
		FontMap myFontMap;
		/// <summary>
		/// Layout anchors inside the dialog, in the dialog's local space, computed in
		/// CreateThePuzzleOverviewDialogue; difficultyRange is the span from the bottom of the Easy
		/// sprite to the top of the Hard sprite.
		/// </summary>
		float topOfDialogue, difficultyRange, leftAlignPos;
		Sce.PlayStation.HighLevel.GameEngine2D.Label label_PuzzleTitle, label_PuzzleTitleShadow, label_Result1, label_Result2;

		Sce.PlayStation.HighLevel.UI.Scene _uiScene;
		/// <summary>
		/// Every UI label and image created for the tiles is recorded here so OnExit can dispose
		/// it.
		/// </summary>
		List<Sce.PlayStation.HighLevel.UI.Label> list_UILabels;
		List<ImageBox> list_UIImages;

		public PuzzleScreen (): base("")
		{
		
		}

		public override void OnEnter ()
		{
			// The sprite frames must be registered before any createWithSpriteFrameName call
			// below, and before CreateThePuzzleOverviewDialogue.
			FrameCache.addSpriteFramesWithFile("spritesheet_menu", false);
			sprite_PuzzleTitle = TextureCache.createWithSpriteFrameName("puzzle_mode_text.png");
			sprite_PuzzleTitle.Position = new Vector2(120f,325f);
			sprite_PuzzleTitle.CenterSprite();
			AddChild(sprite_PuzzleTitle);
			
			SpriteUV sprite_ModeText = TextureCache.createWithSpriteFrameName("mode_text.png");
			sprite_ModeText.Position = new Vector2(120f,590f);
			sprite_ModeText.CenterSprite();
			AddChild(sprite_ModeText);

			list_UILabels = new List<Sce.PlayStation.HighLevel.UI.Label>();
			list_UIImages = new List<ImageBox>();
			float viewportWidth = CIConfig.GetViewPortWidth ();
			// For a 1280-wide viewport, scale becomes 1.333 and fontSize 72; for 854, scale
			// becomes 0.889 and fontSize 54. At exactly 960, the defaults of 1 and 62 stay.
			if (viewportWidth != 960f)
			{
				scale = viewportWidth / 960f;
				if (viewportWidth < 960f)
				{
					fontSize = 54;
				}
				else
				{
					fontSize = 72;
				}
			}
			
			contentPanel = new Panel();
			contentPanel.Name = "contentPanel";
			pagePanel = new PagePanel();
			pagePanel.Name = "pagePanel";
			
			contentPanel.Clip = true;
			contentPanel.AddChildLast(pagePanel);
			contentPanel.SetPosition(0, 0);
			// Width takes the viewport height and Height takes the width, matching the Portrait
			// orientation given to the UI scene below.
			contentPanel.Width = CIConfig.GetViewPortHeight();
			contentPanel.Height = CIConfig.GetViewPortWidth();
			contentPanel.Anchors = Anchors.Top | Anchors.Bottom | Anchors.Left | Anchors.Right;
			contentPanel.Visible = true;

			pagePanel.SetPosition(0,0);
			pagePanel.Width = CIConfig.GetViewPortHeight();
			// The pages use three quarters of the viewport width, e.g. 960 / 10 * 7.5 = 720.
			pagePanel.Height = CIConfig.GetViewPortWidth()/10*7.5f;
			pagePanel.Anchors = Anchors.Top | Anchors.Bottom | Anchors.Left | Anchors.Right;
			pagePanel.Visible = true;

			_uiScene = new Sce.PlayStation.HighLevel.UI.Scene ();
			_uiScene.ScreenOrientation = ScreenOrientation.Portrait;

			_uiScene.RootWidget.AddChildLast (contentPanel);
			UISystem.SetScene (_uiScene);
			
			// The dialog must exist before the tiles are made, because each number label's touch
			// handler reads sprite_DimBG.Visible.
			CreateThePuzzleOverviewDialogue();

			// level counts up in the innermost loop, so page p, col c, row r gives level (p-1)*9 +
			// (c-1)*3 + r; for example, page 2, col 1, row 3 is level 12. It keeps counting past
			// level_Count, so no later tile is placed once the count is exceeded.
			int level = 0;
			if (pagePanel.PageCount <= 0)
			{
				for (int page = 1; page <= PAGE_COUNT; page++)
				{
					pagePanel.AddPage();
					var currentPage = pagePanel.GetPage(page - 1);
	
					for (int col = 1; col <= LEVEL_COLS; col++)
					{
						for (int row = 1; row <= LEVEL_ROWS; row++)
						{
							level++;
							
							if (level <= level_Count)
							{
								float coordX = 0;
								float coordY = 0;
								
								// row picks the X position: a fifth, a half, or four fifths of the
								// page width.
								switch (row)
								{
									case 1:
									{
										coordX = currentPage.Width / 5;
										break;
									}
									case 2:
									{
										coordX = currentPage.Width / 2;
										break;
									}
									case 3:
									{
										coordX = currentPage.Width / 5 * 4;
										break;
									}
								}
								
								// col picks the Y position in sixths of the page height; on a
								// 720-high page this gives 225, 387 and 549.
								switch (col)
								{
									case 1:
									{
										coordY = currentPage.Height / 6 * 1.875f;
										break;
									}
									case 2:
									{
										coordY = currentPage.Height / 6 * 3.225f;
										break;
									}
									case 3:
									{
										coordY = currentPage.Height / 6 * 4.575f;
										break;
									}
								}
								
								Vector2 levelpos = new Vector2(coordX,coordY);
								// All three widgets share the same center; the status image is
								// shifted below it by createLevelStatus, and the number is added
								// last so it draws over the block.
								currentPage.AddChildLast(createLevelBlocks(levelpos, level));
								currentPage.AddChildLast(createLevelStatus(levelpos, level));
								currentPage.AddChildLast(createLevelNumber(levelpos, level));
							}
						}
					}
		
				}
			}

			myFontMap = TextureCache.GetFontMap("font-Crystal.ttf");
			// Registers this node for per-frame Update calls, which handle all touch input for the
			// dialog buttons.
			Scheduler.Instance.ScheduleUpdateForTarget(this,0,false);
			base.OnEnter ();
			RegisterDisposeOnExitRecursive();
		}

		/// <summary>
		/// Returns a centered empty-block image sized 116x117 at scale 1, and records it for
		/// disposal.
		/// </summary>
		ImageBox createLevelBlocks(Vector2 pos,int level)
		{
			ImageBox blocks = new ImageBox();
			blocks.PivotType = PivotType.MiddleCenter;
			blocks.Image = new ImageAsset(TextureCache.GetTexture("menu-block-empty.png"), false);
			blocks.CropArea = FrameCache.frame_ImageRect["menu-block-empty.png"];
			blocks.Width = 116 * scale;
			blocks.Height = 117 * scale;
			blocks.SetPosition(pos.X,pos.Y);
			list_UIImages.Add(blocks);
			
			return blocks;
		}


		/// <summary>
		/// Builds the overview dialog once and leaves it hidden: a full-screen dim sprite, then the
		/// dialog background holding the rotated title and shadow labels, two result labels,
		/// Easy/Medium/Hard markers, the difficulty bars, and the Back and Play buttons.
		/// ShowPuzzleOverview fills in the text and bar height later, and the positions set here
		/// form the frame for that.
		/// </summary>
		public void CreateThePuzzleOverviewDialogue()
		{
			sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black-menu.png");
			sprite_DimBG.Position = (CIConfig.DESIGN_RESOLUTION / 2.0f);
			// The sprite is scaled by the full design resolution so that it covers the whole
			// screen.
			sprite_DimBG.Scale = (CIConfig.DESIGN_RESOLUTION);
			sprite_DimBG.Visible = false;
			AddChild(sprite_DimBG);
			
			sprite_DialogueBG = TextureCache.createWithSpriteFrameName("dialog_background-menu.png");
			sprite_DialogueBG.Position = (CIConfig.DESIGN_RESOLUTION / 2.0f);
			sprite_DialogueBG.Visible = false;
			AddChild(sprite_DialogueBG);
			// Point01.X is the minimum X of the dialog's local bounds; ShowPuzzleOverview offsets
			// the title from it.
			topOfDialogue = sprite_DialogueBG.GetlContentLocalBounds().Point01.X;
			
			// Additive blending: source times its alpha, added to what is already drawn.
			BlendMode fadeBlendMode = new BlendMode(true,
			                                        new Sce.PlayStation.Core.Graphics.BlendFunc(
				Sce.PlayStation.Core.Graphics.BlendFuncMode.Add,
				Sce.PlayStation.Core.Graphics.BlendFuncFactor.SrcAlpha,
				Sce.PlayStation.Core.Graphics.BlendFuncFactor.One
				));
			SpriteList uiList = new SpriteList(TextureCache.cachedInfos["spritesheet_menu"]);
			
			myFontMap = TextureCache.GetFontMap("font-Crystal.ttf");
			
			label_PuzzleTitleShadow = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
			label_PuzzleTitleShadow.FontMap = myFontMap;
			// A (0,1) direction turns the label by 90 degrees, so text in the dialog runs along
			// its Y axis.
			label_PuzzleTitleShadow.Rotate(new Vector2(0f,1f));
			label_PuzzleTitleShadow.Color = Colors.Black;
			label_PuzzleTitleShadow.Scale = new Vector2(0.6f);
			sprite_DialogueBG.AddChild(label_PuzzleTitleShadow);
			
			label_PuzzleTitle = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
			label_PuzzleTitle.FontMap = myFontMap;
			label_PuzzleTitle.Rotate(new Vector2(0f,1f));
			label_PuzzleTitle.BlendMode = fadeBlendMode;
			label_PuzzleTitle.Scale = new Vector2(0.6f);
			sprite_DialogueBG.AddChild(label_PuzzleTitle);
			
			SpriteUV sprite_EasyTitle = TextureCache.createWithSpriteFrameName("easy.png");
			sprite_EasyTitle.CenterSprite();
			Bounds2 spriteEasyBound = sprite_EasyTitle.GetlContentLocalBounds();
			float halfEasyWidth  = spriteEasyBound.Size.Y / 2;
			// Easy sits above 210 units below center, Medium at center, and Hard beyond 210 above
			// center, each offset by half its Y size so their edges line up at plus or minus 210.
			sprite_EasyTitle.Position = new Vector2(-150f,-210f- sprite_EasyTitle.GetlContentLocalBounds().Size.Y / 2);
			float topBorder = sprite_EasyTitle.Position.Y;
			
			uiList.AddChild(sprite_EasyTitle);
			
			SpriteUV sprite_MediumTitle = TextureCache.createWithSpriteFrameName("medium.png");
			sprite_MediumTitle.CenterSprite();
			sprite_MediumTitle.Position = new Vector2(-150f,0);
			uiList.AddChild(sprite_MediumTitle);
			
			SpriteUV sprite_HardTitle = TextureCache.createWithSpriteFrameName("hard.png");
			sprite_HardTitle.CenterSprite();
			Bounds2 spriteHardBound = sprite_HardTitle.GetlContentLocalBounds();
			float halfHardWidth  = spriteHardBound.Size.Y / 2;
			sprite_HardTitle.Position = new Vector2(-150f, 210f+ sprite_HardTitle.GetlContentLocalBounds().Size.Y / 2);
			
			uiList.AddChild(sprite_HardTitle);

			// For example, if Easy is at -240 and Hard at 240, each 60 tall, the range is 270 -
			// (-270) = 540.
			difficultyRange = sprite_HardTitle.Position.Y + halfHardWidth + -(sprite_EasyTitle.Position.Y - halfEasyWidth);
			leftAlignPos = sprite_EasyTitle.Position.Y - halfEasyWidth;
			
			// Puzzle Results
			float rightAlignPos = sprite_HardTitle.Position.Y + halfHardWidth;
			label_Result1 = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
			label_Result1.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font(Sce.PlayStation.Core.Imaging.FontAlias.System,24, Sce.PlayStation.Core.Imaging.FontStyle.Bold));
			label_Result1.BlendMode = fadeBlendMode;
			label_Result1.Scale = new Vector2(fontScale);
			label_Result1.Rotate(new Vector2(0f,1f));
			// This first position is replaced in ShowPuzzleOverview once the text is known.
			label_Result1.Position = new Vector2(0f,leftAlignPos - label_Result1.GetlContentLocalBounds().Size.Y * fontScale / 2);
			sprite_DialogueBG.AddChild(label_Result1);
	
			label_Result2 = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
			label_Result2.FontMap = new FontMap(new Sce.PlayStation.Core.Imaging.Font(Sce.PlayStation.Core.Imaging.FontAlias.System,24, Sce.PlayStation.Core.Imaging.FontStyle.Bold));
			label_Result2.BlendMode = fadeBlendMode;
			label_Result2.Scale = new Vector2(fontScale);
			label_Result2.Rotate(new Vector2(0f,1f));
			label_Result2.Position = new Vector2(30f,leftAlignPos - label_Result2.GetlContentLocalBounds().Size.Y * fontScale / 2);
			sprite_DialogueBG.AddChild(label_Result2);
			
			//Diffculty bar
			SpriteUV sprite_difficultyBarBlock = TextureCache.createWithSpriteFrameName("difficulty_bar_black.png");
			sprite_difficultyBarBlock.CenterSprite(TRS.Local.BottomCenter);
			// With a bottom-center pivot at the bottom edge of the Easy sprite, raising the Y
			// scale grows the bar toward Hard; the black bar spans the whole range as a
			// background.
			sprite_difficultyBarBlock.Position = new Vector2(-125, topBorder - halfEasyWidth);
			sprite_difficultyBarBlock.Scale = new Vector2(1,difficultyRange);
			uiList.AddChild(sprite_difficultyBarBlock);


			sprite_difficultyBar = TextureCache.createWithSpriteFrameName("difficulty_bar_white.png");
			sprite_difficultyBar.CenterSprite(TRS.Local.BottomCenter);
			sprite_difficultyBar.Position = new Vector2(-125, topBorder - halfEasyWidth);
			sprite_difficultyBar.Color = new Vector4(255f,255f,255f,255f);
			// Placeholder height; SetDifficultyBar sets the real value each time the dialog is
			// shown.
			sprite_difficultyBar.Scale = new Vector2(1,200);

			sprite_BackButton = TextureCache.createWithSpriteFrameName("back1.png");
			sprite_BackButton.CenterSprite(TRS.Local.BottomCenter);
			// The Back button's bottom edge lines up with the bottom of the difficulty column, and
			// the Play button's top edge lines up with its top.
			sprite_BackButton.Position = new Vector2(325f,leftAlignPos);
			sprite_BackButton.Scale = new Vector2(0.6f);
			sprite_DialogueBG.AddChild(sprite_BackButton);


			sprite_Play = TextureCache.createWithSpriteFrameName("resume_block-menu.png");
			sprite_Play.CenterSprite(TRS.Local.TopCenter);
			sprite_Play.Position = new Vector2(325f,rightAlignPos);
			sprite_Play.Scale = new Vector2(0.6f);
			sprite_DialogueBG.AddChild(sprite_Play);

			sprite_DialogueBG.AddChild(uiList);

			// The white bar is added after uiList, so it draws over the black background bar.
			sprite_DialogueBG.AddChild(sprite_difficultyBar);
		}

		/// <summary>
		/// Picks one of three status images. The image is "complete" when the saved moves equal the
		/// level target with no blocks left, and "almost" when moves exceed the target with no
		/// blocks left. In every other case it is "unsolved", including when moves are below the
		/// target or blocks remain.
		/// </summary>
		ImageBox createLevelStatus(Vector2 pos,int level)
		{
			ImageBox status = new ImageBox();
			status.PivotType = PivotType.MiddleCenter;

			if (UserDefault.GetPuzzleMoves(level) >= PuzzleCache.GetPuzzleLevelTarget(level) && UserDefault.GetBlocksRemaining(level) == 0)
			{
				if (UserDefault.GetPuzzleMoves(level) > PuzzleCache.GetPuzzleLevelTarget(level))
				{

					status.Image = new ImageAsset(TextureCache.GetTexture("puzzle_almost.png"), false);
					status.CropArea = FrameCache.frame_ImageRect["puzzle_almost.png"];
				}
				else
				{
					status.Image = new ImageAsset(TextureCache.GetTexture("puzzle_complete.png"), false);
					status.CropArea = FrameCache.frame_ImageRect["puzzle_complete.png"];
				}
			}
			else
			{
				status.Image = new ImageAsset(TextureCache.GetTexture("unsolved.png"), false);
				status.CropArea = FrameCache.frame_ImageRect["unsolved.png"];
			}

			status.Width = 78 * scale;
			status.Height = 18 * scale;
			// Placed 78 scaled units below the tile center, under the block.
			status.SetPosition(pos.X ,pos.Y + 78 * scale);
			list_UIImages.Add(status);

			return status;
			
		}
		
		Sce.PlayStation.HighLevel.UI.Label createLevelNumber(Vector2 pos,int level)
		{
			Sce.PlayStation.HighLevel.UI.Label label = new Sce.PlayStation.HighLevel.UI.Label();
			label.TextColor = new UIColor(255f, 255f, 255f, 50f);
			
			// Keeps the font size usable if it has dropped below 1.
			if(fontSize<1)
			{
				fontSize = 62;
			}
			label.Font = new UIFont("/Application/Resources/Fonts/font-Crystal.ttf", fontSize, Sce.PlayStation.Core.Imaging.FontStyle.Bold);
			label.TextTrimming = TextTrimming.None;
			label.LineBreak = LineBreak.Character;
			label.HorizontalAlignment = HorizontalAlignment.Center;

			label.Text = string.Format("{0}", level);
			label.PivotType = PivotType.MiddleCenter;

			label.SetPosition(pos.X, pos.Y);
			label.SetSize(116 *scale, fontSize);
			label.TextShadow = new TextShadowSettings() {
				Color = new UIColor(0.50196f, 0.50196f, 0.50196f, 0.498039f),
				HorizontalOffset = 2f,
				VerticalOffset = 2f
			};
			// The lambda captures this tile's level. A tap is ignored while the dim background is
			// showing, so an open dialog can't be replaced by a tile under it.
			label.TouchEventReceived += (sender, e) => {

				
				if(sprite_DimBG.Visible == false)
				{
					ShowPuzzleOverview(level);
					level_Selected = level;
				}

			};
			list_UILabels.Add(label);
			return label;
		}
		
		/// <summary>
		/// Sets the white bar's height as a percentage of difficultyRange; with a range of 540, a
		/// difficulty of 40 gives a Y scale of 216.
		/// </summary>
		void SetDifficultyBar(int difficulty)
		{
			sprite_difficultyBar.Scale = new Vector2(1,(difficultyRange/100f) *difficulty);
		}
		
		public void ShowPuzzleOverview(int level)
		{
			// Levels are numbered from 1, so the difficulty table is read at level - 1.
			SetDifficultyBar(PuzzleCache.PUZZLE_DIFFICULTY[level-1]);
			
			int movesForComplete = PuzzleCache.GetPuzzleLevelTarget(level);
			int movesMade = UserDefault.GetPuzzleMoves(level);
			int blocksRemaining = UserDefault.GetBlocksRemaining(level);
			int numAttempts = UserDefault.GetPuzzleAttempts(level);
			
			label_PuzzleTitle.Text = movesForComplete + " Move Puzzle";
			label_PuzzleTitleShadow.Text = movesForComplete + " Move Puzzle";
			Bounds2 labelBound = label_PuzzleTitle.GetlContentLocalBounds();
			// The title is rotated, so its on-screen length lies along Y; it is halved below to
			// center the title on the dialog's Y axis.
			float titleWidth = labelBound.Point11.X * 0.6f;
			label_PuzzleTitle.Position = new Vector2(topOfDialogue + label_PuzzleTitle.CharWorldHeight*0.6f*2.1f,-titleWidth/2);
			// The shadow is moved 4 units along X, which appears as a drop offset under the
			// rotated title.
			label_PuzzleTitleShadow.Position = new Vector2(label_PuzzleTitle.Position.X+4,label_PuzzleTitle.Position.Y);
			
			// The branches are checked in order. For example, with target 5, 7 moves made and 0
			// blocks left, the second branch fails on moves and the third one reports getting down
			// to 0 blocks.
			if (movesMade == 0)
			{
				label_Result1.Text = "You have not played this Puzzle yet!";
				label_Result2.Text = "";
			}
			else if(movesMade == movesForComplete && blocksRemaining == 0)
			{
				if(numAttempts == 1)
				{
					label_Result1.Text = "You successfully solved this Puzzle";
					label_Result2.Text = "on your first attempt!";
				}
				else
				{
					label_Result1.Text = "You successfully solved this Puzzle";
					label_Result2.Text = "in " + numAttempts + " attempts!";
				}
			}
			else if (blocksRemaining != 1)
			{
				if(numAttempts == 1)
				{
					label_Result1.Text = "You got down to " + blocksRemaining + " blocks";
					label_Result2.Text = "in " + movesMade + " moves on your first attempt!";
				}
				else
				{
					label_Result1.Text = "You got down to " + blocksRemaining + " blocks";
					label_Result2.Text = "in " + movesMade + " moves with " + numAttempts + " attempts!";
				}
			}
			else
			{
				if(numAttempts == 1)
				{
					label_Result1.Text = "You got down to just one block";
					label_Result2.Text = "in " + movesMade + " moves on your first attempt!";
				}
				else
				{
					label_Result1.Text = "You got down to just one block";
					label_Result2.Text = "in " + movesMade + " moves with " + numAttempts + " attempts!";
				}
			}
			
			Bounds2 resultBounds = label_Result1.GetlContentLocalBounds();
			float resultWidth = resultBounds.Size.X * fontScale;
			
			// Each result line is centered on its own width along Y, and Result2 sits 40 units
			// further along X as the second line.
			label_Result1.Position = new Vector2(50f, -resultWidth/2);
			label_Result2.Position = new Vector2(90f, -(label_Result2.GetlContentLocalBounds().Size.X * fontScale)/2);

			sprite_DimBG.Visible = true;
			sprite_DialogueBG.Visible = true;
		}
		
		public void HidePuzzleOverview()
		{
			sprite_DimBG.Visible = false;
			sprite_DialogueBG.Visible = false;
		}

		/// <summary>
		/// Disposes the UI widgets created in OnEnter, including unloading each image from the
		/// cache, and the two font maps made with new FontMap for the result labels. Only then does
		/// it run the base exit and remove all children with cleanup.
		/// </summary>
		public override void OnExit ()
		{
			foreach(Sce.PlayStation.HighLevel.UI.Label label in list_UILabels)
			{
				label.Dispose();
			}
			foreach(ImageBox image in list_UIImages)
			{
				image.Image.UnloadFromCache();
				image.Image.Dispose();
				image.Dispose();
			}

			pagePanel.Dispose();
			contentPanel.Dispose();
			label_Result1.FontMap.Dispose();
			label_Result2.FontMap.Dispose();

			base.OnExit ();
			RemoveAllChildren (true);
		}

		public override void Update (float dt)
		{
			// The UI system gets touches only while the dialog is hidden, so the page panel and
			// tiles underneath can't scroll or be tapped through it.
			if (!sprite_DialogueBG.Visible) {
				UISystem.Update (Sce.PlayStation.Core.Input.Touch.GetData (0));
			}
			Vector2 touchPos = Director.Instance.CurrentScene.Camera.GetTouchPos(0, false);


			if (Input2.Touch00.Down)
			{
				// On the first frame of a touch, the Back or Play button under the finger grows
				// from 0.6 to 0.7 as press feedback.
				if(Input2.Touch00.Press)
				{
					if(sprite_BackButton.IsWorldPointInsideContentLocalBounds(touchPos) == true)
					{
						sprite_BackButton.Scale = new Vector2(0.7f);
					}
					else if(sprite_Play.IsWorldPointInsideContentLocalBounds(touchPos) == true)
					{
						sprite_Play.Scale = new Vector2(0.7f);
					}
				}
				CheckBackTouch();
			}
			else if(Input2.Touch00.Release)
			{


				// With the dialog open, releasing outside it closes it. Releasing inside it over
				// Back also closes it, and releasing over Play starts the level last stored in
				// level_Selected.
				if (sprite_DialogueBG.Visible == true)
				{
					if(sprite_DialogueBG.IsWorldPointInsideContentLocalBounds(touchPos) == true)
					{
						if(sprite_BackButton.IsWorldPointInsideContentLocalBounds(this.GetTouchPos(0, false)) == true)
						{
							HidePuzzleOverview();
						}
						else if(sprite_Play.IsWorldPointInsideContentLocalBounds(this.GetTouchPos(0, false)) == true)
						{
							StartLevel(level_Selected);
						}
					}
					else
					{
						HidePuzzleOverview();
					}
				}
				else
				{
					CheckBackTouch();
				}

				// Both buttons go back to their normal 0.6 scale on any release, wherever it
				// happened.
				sprite_Play.Scale = new Vector2(0.6f);
				sprite_BackButton.Scale = new Vector2(0.6f);
			}

		}

		public override void Draw ()
		{
			base.Draw ();
			// The UI widgets render after the GameEngine2D scene, so they draw over it.
			UISystem.Render ();
		}
		public void StartLevel(int level)
		{
			// The game scene for the level is wrapped in a loading screen and brought in with a
			// one-second solid fade.
			TransitionSolidFade transition = new TransitionSolidFade(new LoadingScreen (new GameScene (GameType.Puzzle,level),1));
			transition.Duration = 1;
			Director.Instance.ReplaceScene (transition);
		}
	
	}
	
}
