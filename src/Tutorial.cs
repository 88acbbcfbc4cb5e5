/*
 * Builds a tutorial dialog as a GameEngine2D node. The node combines engine sprites and labels (a
 * background, a close button, two arrows and a two-layer title) with a UI-toolkit PagePanel of six
 * tutorial images, which lives in its own UI Scene. OnEnter builds all of it hidden, and
 * ShowTutorial reveals it and schedules Update. Update feeds touches to UISystem and closes the
 * dialog on a qualifying release. Draw renders the engine children and then the UI scene, and
 * OnExit disposes the images and the panel.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using Scene = Sce.PlayStation.HighLevel.UI.Scene;
using Label = Sce.PlayStation.HighLevel.GameEngine2D.Label;

namespace VelbeNix
{
	public class Tutorial : Node
	{
		/// <summary>
		/// Hosts six pages, one image per page, under the root widget of _uiScene. Its Visible flag
		/// shows or hides the whole image area.
		/// </summary>
		private PagePanel pagePanel;
		private Scene _uiScene;
		SpriteUV sprite_Background;
		SpriteUV sprite_CloseButton;
		SpriteUV sprite_LeftArrow;
		SpriteUV sprite_RightArrow;
		ImageBox imgBox_Tutorial1;
		ImageBox imgBox_Tutorial2;
		ImageBox imgBox_Tutorial3;
		ImageBox imgBox_Tutorial4;
		ImageBox imgBox_Tutorial5;
		ImageBox imgBox_Tutorial6;
		/// <summary>
		/// These sizes are in design units multiplied by CIConfig.VIEW_SCALE. The image boxes are
		/// centred at half of dialogSize.
		/// </summary>
		Vector2 dialogSize;
		Vector2 buttonSize;
		float xOffset;
		/// <summary>
		/// Holds the last value passed to TutorialVisible, and GetVisible reads it.
		/// </summary>
		bool tutorialVisible;
		Label label_Title;
		Label label_TitleShadow;
		
		public Tutorial()
		{
		}
		
		public override void OnEnter ()
		{
			base.OnEnter ();
			
			// Runs before any sprite-frame or FrameCache.frame_ImageRect lookup below.
			FrameCache.addSpriteFramesWithFile("spritesheet_tutorial", false);
			
			dialogSize = new Vector2(620 * CIConfig.VIEW_SCALE, 630 * CIConfig.VIEW_SCALE);
			buttonSize = new Vector2(60 * CIConfig.VIEW_SCALE, 60 * CIConfig.VIEW_SCALE);
			xOffset = 326 * CIConfig.VIEW_SCALE;
			
			sprite_Background = TextureCache.createWithSpriteFrameName("dialog_background-menu.png");
			sprite_Background.CenterSprite();
			sprite_Background.Position = new Vector2(0, 0);
			sprite_Background.Visible = true;
			// Every engine child here is added at z-order -1.
			AddChild(sprite_Background, -1);
			
			sprite_CloseButton = TextureCache.createWithSpriteFrameName("cross-dialog-menu.png");
			sprite_CloseButton.CenterSprite();
			sprite_CloseButton.Position = new Vector2(-340, 250);
			// Rotating by the unit vector (0,1) is a quarter turn. The sprites and labels get this
			// turn to match the Portrait orientation given to the UI scene.
			sprite_CloseButton.Rotate(new Vector2(x:0, y:1));
			AddChild(sprite_CloseButton, -1);
			
			sprite_LeftArrow = TextureCache.createWithSpriteFrameName("arrow-left.png");
			sprite_LeftArrow.CenterSprite();
			sprite_LeftArrow.Position = new Vector2(0, -300);
			sprite_LeftArrow.Rotate(new Vector2(x:0, y:1));
			sprite_LeftArrow.Visible = false;
			// The arrows are dimmed to 40% alpha and start hidden. Neither TutorialVisible branch
			// turns them on, so they stay hidden.
			sprite_LeftArrow.Color.A = 0.4f;
			AddChild(sprite_LeftArrow, -1);
			
			sprite_RightArrow = TextureCache.createWithSpriteFrameName("arrow-right.png");
			sprite_RightArrow.CenterSprite();
			sprite_RightArrow.Position = new Vector2(0, 300);
			sprite_RightArrow.Rotate(new Vector2(x:0, y:1));
			sprite_RightArrow.Visible = false;
			sprite_RightArrow.Color.A = 0.4f;
			AddChild(sprite_RightArrow, -1);
			
			FontMap fontMap = TextureCache.GetFontMap("font-Crystal.ttf");
			label_TitleShadow = new Label();
			label_TitleShadow.FontMap = fontMap;
			label_TitleShadow.Color = new Vector4(0f, 0f, 0f, 255f);
			label_TitleShadow.HeightScale = 0.8f;
			label_TitleShadow.Text = "Tutorial";
			// After the quarter turn the text runs along the node's y axis. Setting y to minus
			// half the content width therefore centres the title on y = 0.
			label_TitleShadow.Position = new Vector2(-265, -label_TitleShadow.GetlContentLocalBounds().Size.X/2);
			label_TitleShadow.Rotate(new Vector2(x:0, y:1));
			label_TitleShadow.Visible = false;
			AddChild(label_TitleShadow, -1);
			
			label_Title = new Label();
			label_Title.FontMap = fontMap;
			label_Title.HeightScale = 0.8f;
			label_Title.Text = "Tutorial";
			// Centred using label_TitleShadow's width; both labels hold the same text and scale, so the
			// widths match. The 5 unit offset from label_TitleShadow makes that one appear as a shadow
			// behind this one.
			label_Title.Position = new Vector2(-270, -label_TitleShadow.GetlContentLocalBounds().Size.X / 2);
			label_Title.Rotate(new Vector2(x: 0, y: 1));
			label_Title.Visible = false;
			AddChild(label_Title, -1);
			
			// Each ImageBox takes its texture and crops it to the matching frame rectangle. With a
			// MiddleCenter pivot, a position of half the dialog size puts the image's centre at
			// the panel's centre. For example, a VIEW_SCALE of 1 gives (310, 315). Each image
			// keeps its own scaled size.
			imgBox_Tutorial1 = new ImageBox();
			imgBox_Tutorial1.Name = "TutorialScreen1";
			imgBox_Tutorial1.Image = new ImageAsset(TextureCache.GetTexture("tutorial1.png"), false);
			imgBox_Tutorial1.CropArea = FrameCache.frame_ImageRect["tutorial1.png"];
			imgBox_Tutorial1.PivotType = PivotType.MiddleCenter;
			imgBox_Tutorial1.SetPosition(dialogSize.X / 2, dialogSize.Y/2);
			imgBox_Tutorial1.SetSize(576 * CIConfig.VIEW_SCALE, 427 * CIConfig.VIEW_SCALE);
			
			imgBox_Tutorial2 = new ImageBox();
			imgBox_Tutorial2.Name = "TutorialScreen2";
			imgBox_Tutorial2.Image = new ImageAsset(TextureCache.GetTexture("tutorial2.png"), false);
			imgBox_Tutorial2.CropArea = FrameCache.frame_ImageRect["tutorial2.png"];
			imgBox_Tutorial2.PivotType = PivotType.MiddleCenter;
			imgBox_Tutorial2.SetPosition(dialogSize.X / 2, dialogSize.Y/2);
			imgBox_Tutorial2.SetSize(588 * CIConfig.VIEW_SCALE, 328 * CIConfig.VIEW_SCALE);
			
			imgBox_Tutorial3 = new ImageBox();
			imgBox_Tutorial3.Name = "TutorialScreen3";
			imgBox_Tutorial3.Image = new ImageAsset(TextureCache.GetTexture("tutorial3.png"), false);
			imgBox_Tutorial3.CropArea = FrameCache.frame_ImageRect["tutorial3.png"];
			imgBox_Tutorial3.PivotType = PivotType.MiddleCenter;
			imgBox_Tutorial3.SetPosition(dialogSize.X / 2, dialogSize.Y/2);
			imgBox_Tutorial3.SetSize(502 * CIConfig.VIEW_SCALE, 432 * CIConfig.VIEW_SCALE);
			
			imgBox_Tutorial4 = new ImageBox();
			imgBox_Tutorial4.Name = "TutorialScreen4";
			imgBox_Tutorial4.Image = new ImageAsset(TextureCache.GetTexture("tutorial4.png"), false);
			imgBox_Tutorial4.CropArea = FrameCache.frame_ImageRect["tutorial4.png"];
			imgBox_Tutorial4.PivotType = PivotType.MiddleCenter;
			imgBox_Tutorial4.SetPosition(dialogSize.X / 2, dialogSize.Y/2);
			imgBox_Tutorial4.SetSize(589 * CIConfig.VIEW_SCALE, 379 * CIConfig.VIEW_SCALE);
			
			imgBox_Tutorial5 = new ImageBox();
			imgBox_Tutorial5.Name = "TutorialScreen5";
			imgBox_Tutorial5.Image = new ImageAsset(TextureCache.GetTexture("tutorial5.png"), false);
			imgBox_Tutorial5.CropArea = FrameCache.frame_ImageRect["tutorial5.png"];
			imgBox_Tutorial5.PivotType = PivotType.MiddleCenter;
			imgBox_Tutorial5.SetPosition(dialogSize.X / 2, dialogSize.Y/2);
			imgBox_Tutorial5.SetSize(579 * CIConfig.VIEW_SCALE, 524 * CIConfig.VIEW_SCALE);
			
			imgBox_Tutorial6 = new ImageBox();
			imgBox_Tutorial6.Name = "TutorialScreen6";
			imgBox_Tutorial6.Image = new ImageAsset(TextureCache.GetTexture("tutorial6.png"), false);
			imgBox_Tutorial6.CropArea = FrameCache.frame_ImageRect["tutorial6.png"];
			imgBox_Tutorial6.PivotType = PivotType.MiddleCenter;
			imgBox_Tutorial6.SetPosition(dialogSize.X / 2, dialogSize.Y/2);
			imgBox_Tutorial6.SetSize(627 * CIConfig.VIEW_SCALE, 465 * CIConfig.VIEW_SCALE);
			
			// Create scene
			_uiScene = new Scene();
			// SetScene makes this scene the one that UISystem updates and renders.
			_uiScene.ScreenOrientation = ScreenOrientation.Portrait;
			UISystem.SetScene(_uiScene);
			
			pagePanel = new PagePanel();
			
			pagePanel.Name = "pagePanel";
			pagePanel.PivotType = PivotType.MiddleCenter;
			// The x position comes from half the design Y resolution minus 90, and the y position
			// from half the design X resolution plus 40, both scaled.
			pagePanel.SetPosition((CIConfig.DESIGN_RESOLUTION.Y/2 - 90) * CIConfig.VIEW_SCALE, (CIConfig.DESIGN_RESOLUTION.X/2 + 40) * CIConfig.VIEW_SCALE);
			pagePanel.SetSize(dialogSize.X, dialogSize.Y);
			_uiScene.RootWidget.AddChildLast(pagePanel);
			
			// AddPage appends pages in order, so GetPage(0) through GetPage(5) match the six
			// AddPage calls and each page gets one image.
			pagePanel.AddPage();
			Panel page = pagePanel.GetPage(0);
			page.AddChildLast(imgBox_Tutorial1);
			
			pagePanel.AddPage();
			page = pagePanel.GetPage(1);
			page.AddChildLast(imgBox_Tutorial2);
			
			pagePanel.AddPage();
			page = pagePanel.GetPage(2);
			page.AddChildLast(imgBox_Tutorial3);
			
			pagePanel.AddPage();
			page = pagePanel.GetPage(3);
			page.AddChildLast(imgBox_Tutorial4);
			
			pagePanel.AddPage();
			page = pagePanel.GetPage(4);
			page.AddChildLast(imgBox_Tutorial5);
			
			pagePanel.AddPage();
			page = pagePanel.GetPage(5);
			page.AddChildLast(imgBox_Tutorial6);
			
			// The dialog stays hidden until ShowTutorial is called.
			TutorialVisible(false);
			
			// Registers this node and its children for disposal on exit, alongside the manual
			// cleanup in OnExit.
			RegisterDisposeOnExitRecursive ();
		}
		
		/// <summary>
		/// This is the only public way to open the dialog. TutorialVisible(true) also schedules
		/// Update.
		/// </summary>
		public void ShowTutorial()
		{
			TutorialVisible(true);
		}
		
		public override void Update (float dt)
		{
			base.Update (dt);
			// Passing the touch data lets the PagePanel respond to swipes between pages.
			UISystem.Update(Touch.GetData(0));
			
			// Converts touch 0 into world coordinates so it can be compared with the sprites'
			// bounds.
			var touchPos = Director.Instance.CurrentScene.Camera.GetTouchPos(0, false);
			
			if(Input2.Touch00.Press == true)
			{
				if(sprite_CloseButton.IsWorldPointInsideContentLocalBounds(touchPos))
				{
					// Enlarges the close button to 1.2 while it is pressed.
					sprite_CloseButton.Scale = new Vector2(1.2f);
				}
			}
			else if(Input2.Touch00.Release == true)
			{
				// A release inside the background closes the dialog only when it is over the close
				// button. A release outside the background always closes it. Any other release
				// inside leaves the dialog open.
				if(sprite_Background.IsWorldPointInsideContentLocalBounds(touchPos))
				{
					if(sprite_CloseButton.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						// Unscheduling here stops Update until ShowTutorial schedules it again,
						// because TutorialVisible(false) does not unschedule.
						UnscheduleUpdate();
						TutorialVisible(false);
					}
				}
				else
				{
					UnscheduleUpdate();
					TutorialVisible(false);
				}
				
				// Every release restores the button's scale, whether or not the dialog closed.
				sprite_CloseButton.Scale = new Vector2(1f);
			}
		}
		
		/// <summary>
		/// Hiding turns off every dialog element, arrows included. Showing turns on everything
		/// except the arrows and registers Update with the Scheduler at priority 0, unpaused.
		/// </summary>
		private void TutorialVisible(bool show)
		{
			if(show == false)
			{
				pagePanel.Visible = false;
				sprite_Background.Visible = false;
				sprite_CloseButton.Visible = false;
				label_Title.Visible = false;
				label_TitleShadow.Visible = false;
				sprite_LeftArrow.Visible = false;
				sprite_RightArrow.Visible = false;
			}
			else
			{
				Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);
				pagePanel.Visible = true;
				sprite_Background.Visible = true;
				sprite_CloseButton.Visible = true;
				label_Title.Visible = true;
				label_TitleShadow.Visible = true;
			}
			
			tutorialVisible = show;
		}
		
		public override void Draw()
		{
			// The engine children draw first, so the UI pages render over the background sprite.
			base.Draw();
			
			UISystem.Render();
		}
		
		/// <summary>
		/// Returns the state last set through TutorialVisible.
		/// </summary>
		public bool GetVisible() { return tutorialVisible; }
		
		/// <summary>
		/// For each image, the asset is removed from the cache and disposed before its ImageBox,
		/// then the PagePanel is disposed. base.OnExit runs last, after this cleanup.
		/// </summary>
		public override void OnExit ()
		{
			imgBox_Tutorial1.Image.UnloadFromCache();
			imgBox_Tutorial1.Image.Dispose();
			imgBox_Tutorial1.Dispose();
			
			imgBox_Tutorial2.Image.UnloadFromCache();
			imgBox_Tutorial2.Image.Dispose();
			imgBox_Tutorial2.Dispose();
			
			imgBox_Tutorial3.Image.UnloadFromCache();
			imgBox_Tutorial3.Image.Dispose();
			imgBox_Tutorial3.Dispose();
			
			imgBox_Tutorial4.Image.UnloadFromCache();
			imgBox_Tutorial4.Image.Dispose();
			imgBox_Tutorial4.Dispose();
			
			imgBox_Tutorial5.Image.UnloadFromCache();
			imgBox_Tutorial5.Image.Dispose();
			imgBox_Tutorial5.Dispose();
			
			imgBox_Tutorial6.Image.UnloadFromCache();
			imgBox_Tutorial6.Image.Dispose();
			imgBox_Tutorial6.Dispose();
			
			pagePanel.Dispose();
			base.OnExit ();
		}
	}
}
