/*
 * Shows the end-of-game dialog and reveals the results for three game modes: Challenge shows
 * stars, Puzzle and Marathon show four score labels. OnEnter builds every sprite and label once,
 * choosing a layout by game mode. OpenDialog resets the per-open state, starts a background
 * network check, runs the mode's setup and slides the dialog in. Update waits until the dialog
 * reaches onPosition, then starts a timed sequence that calls ShowScore once per item and ends in
 * SubmitHighScore. Each reveal spawns an explosion whose end calls CleanUp, which lets the stat
 * buttons be tapped again. Update also routes touches to the score-submission overlay or to this
 * dialog's buttons, and toggles the Marathon session and all-time views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;
using Label = Sce.PlayStation.HighLevel.GameEngine2D.Label;

namespace VelbeNix
{
	/// <summary>
	/// A results dialog built on CIDialog, which supplies the title, the shared buttons,
	/// DIALOG_SIZE, BUTTON_POSITIONS and OFFSCREEN_POSITION used throughout.
	/// </summary>
	public class GameoverDialog : CIDialog
	{
		/// <summary>
		/// Set to (0,0) in OnEnter. Update compares the dialog's Position to this exact value to
		/// tell that the slide-in has finished.
		/// </summary>
		private Vector2 onPosition;
		
		/// <summary>
		/// Height scale shared by every score label and by several caption labels, so captions and
		/// values line up in size.
		/// </summary>
		private float scoreScale = 0.6f;
		/// <summary>
		/// Distance from the dialog edge to the label rows. It feeds labelsY in the Create methods
		/// and bottomOfDialog in SetScores and ToggleScoreDisplay.
		/// </summary>
		private float labelBorderPadding = 80f;
		/// <summary>
		/// Gap added between caption columns. CreatePuzzleGameOver raises it to 20 for the rest of
		/// this instance's life.
		/// </summary>
		private float labelSpacing = 15f;
		/// <summary>
		/// Replaced in OnEnter by half of DIALOG_SIZE.X before any layout uses it, so this initial
		/// value is not read by the layout code.
		/// </summary>
		private float topOfDialog = 426.5f;

		/// <summary>
		/// The three explosion fields hold only the most recent explosion. The list keeps every
		/// live explosion sprite until CleanUp removes them.
		/// </summary>
		private SpriteTile explosionBot;
		private SpriteTile explosionMid;
		private SpriteTile explosionTop;
		private List<SpriteTile> explosions = new List<SpriteTile>();
		
		/// <summary>
		/// Filled stars for one, two and three star results. They stay hidden until ShowScore
		/// reveals the ones earned.
		/// </summary>
		private SpriteUV sprite_StarOne;
		private SpriteUV sprite_StarTwo;
		private SpriteUV sprite_StarThree;
		
		private SpriteUV sprite_buttonSession;
		private SpriteUV sprite_buttonAllTime;
		private SpriteUV sprite_ButtonLeaderboard;
		/// <summary>
		/// A full-screen black layer, shown only while a score submission is in progress.
		/// </summary>
		private SpriteUV sprite_DimBG;
		/// <summary>
		/// The "new" record icons for Marathon, one per score column. ShowScore shows the icon for
		/// each value that meets its stored best.
		/// </summary>
		private SpriteUV sprite_score1High;
		private SpriteUV sprite_score2High;
		private SpriteUV sprite_score3High;
		private SpriteUV sprite_score4High;
		
		/// <summary>
		/// Value labels for the four score columns. They exist only in Puzzle and Marathon, and
		/// stay null in Challenge.
		/// </summary>
		private Label label_score1;
		private Label label_score2;
		private Label label_score3;
		private Label label_score4;
		
		/// <summary>
		/// All-time Marathon bests, read from UserDefault in the fourth ShowScore step and shown by
		/// ToggleScoreDisplay.
		/// </summary>
		private int marathon_highestScore;
		private int marathon_largestCluster;
		private int marathon_highestLevel;
		/// <summary>
		/// Counts ShowScore calls to pick which item to reveal next. OpenDialog and both Begin
		/// methods reset it to 0.
		/// </summary>
		private int counter = 0;
		/// <summary>
		/// Stars earned in Challenge, 0 to 3, set by SetupChallengeGameOver. It gates which stars
		/// ShowScore reveals and whether the reveal runs at all.
		/// </summary>
		private int starLevel;
		private float marathon_longestTime;
		/// <summary>
		/// X coordinates of the four value columns, computed once in the Create methods and reused
		/// each time SetScores or ToggleScoreDisplay repositions the labels.
		/// </summary>
		private float score1Pos;
		private float score2Pos;
		private float score3Pos;
		private float score4Pos;
		
		/// <summary>
		/// Makes sure Update starts the reveal sequence only once per OpenDialog.
		/// </summary>
		private bool animRun;
		/// <summary>
		/// Blocks taps on the stat buttons while explosions play. CleanUp sets it back to true, so
		/// it stays false until the first explosion has finished.
		/// </summary>
		private bool buttonsSelectable;
		/// <summary>
		/// Whether Marathon labels show all-time bests (true) or this session's values (false).
		/// </summary>
		private bool allTimeShown;
		/// <summary>
		/// Mirrors EnableButtons. While false, Update ignores this dialog's buttons.
		/// </summary>
		private bool buttonsEnabled = false;
		/// <summary>
		/// Written by the background worker started in OpenDialog and read every frame in Update.
		/// It keeps its previous value, false on the first open, until the check finishes.
		/// </summary>
		private bool online;
		
		private bool updateUserDefault;
		
		private FontMap myFontMap;
		/// <summary>
		/// Additive blend using the destination colour as source factor, which brightens the
		/// coloured score text over the dialog.
		/// </summary>
		private BlendMode blend_Scores;
		
		/// <summary>
		/// Each node groups a tinted twinkle sprite and an additive copy above one score column.
		/// </summary>
		private Node node_RedTwinkle;
		private Node node_GreenTwinkle;
		private Node node_YellowTwinkle;
		private Node node_PurpleTwinkle;

		/// <summary>
		/// Overlay child that handles tweets and score posting. Update checks it each frame and
		/// hands it touch input while it is busy.
		/// </summary>
		private CITweetAndScore submitTweetScore;
		
		
		/// <summary>
		/// All scene setup waits for OnEnter. The constructor only passes the game scene to the
		/// base.
		/// </summary>
		public GameoverDialog (GameScene game) : base (game)
		{
		}
		
		/// <summary>
		/// Builds the whole dialog. The buttons are made first so each mode branch can move the
		/// unused ones off screen, then the mode layout is built, then the dim layer and the
		/// submission overlay.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			
			// The off position sits on the negative X side, past the design resolution's Y plus
			// 200, so the dialog starts fully out of view before sliding to (0,0).
			Vector2 offPosition = new Vector2(-CIConfig.DESIGN_RESOLUTION.Y - 200f,0);
			onPosition = new Vector2(0,0);
			
			this.SetOffOnPositions(offPosition, onPosition);
			this.SetTitle("game_over_text.png");

			blend_Scores = new BlendMode(true, new BlendFunc(BlendFuncMode.Add,BlendFuncFactor.DstColor,BlendFuncFactor.One));

			// Must be set before the Create methods run, because they use -topOfDialog as the
			// starting X of the first caption.
			topOfDialog = DIALOG_SIZE.X/2;
			
			sprite_buttonSession = TextureCache.createWithSpriteFrameName("session.png");
			sprite_buttonSession.CenterSprite();
			sprite_buttonSession.Position = new Vector2(186f,-135f);
			// A dimmed session button marks session as the view already showing.
			sprite_buttonSession.Color.A = 0.4f;
			sprite_buttonSession.Scale = new Vector2(0.84f);
			this.AddChild (sprite_buttonSession);
			
			sprite_buttonAllTime = TextureCache.createWithSpriteFrameName("all_time.png");
			sprite_buttonAllTime.CenterSprite();
			sprite_buttonAllTime.Position = new Vector2(186f,130f);
			sprite_buttonAllTime.Scale = new Vector2(0.84f);
			this.AddChild (sprite_buttonAllTime);
			
			sprite_ButtonLeaderboard = TextureCache.createWithSpriteFrameName("leaderboard_icon.png");
			// The size is set before CenterSprite so that the centre is taken from BUTTON_SIZE.
			sprite_ButtonLeaderboard.Quad.S = BUTTON_SIZE;
			sprite_ButtonLeaderboard.CenterSprite();
			sprite_ButtonLeaderboard.Position = new Vector2(BUTTON_POSITIONS[3].X, 60f);
			this.AddChild (sprite_ButtonLeaderboard);
			
			// Loaded before the mode branch, since every label the Create methods make uses this
			// font map.
			myFontMap = TextureCache.GetFontMap("font-Crystal.ttf");
			
			// Challenge and Puzzle have no stat or leaderboard buttons, so these are parked off
			// screen rather than removed.
			if (Game.gameType == GameType.Challenge)
			{
				sprite_buttonSession.Position = OFFSCREEN_POSITION;
				sprite_buttonAllTime.Position = OFFSCREEN_POSITION;
				sprite_ButtonLeaderboard.Position = OFFSCREEN_POSITION;
				CreateChallengeGameOver();
			}
			else if (Game.gameType == GameType.Puzzle)
			{
				sprite_buttonSession.Position = OFFSCREEN_POSITION;
				sprite_buttonAllTime.Position = OFFSCREEN_POSITION;
				sprite_ButtonLeaderboard.Position = OFFSCREEN_POSITION;
				CreatePuzzleGameOver();
			}
			else if (Game.gameType == GameType.Marathon)
			{
				// Must run before the icons below, because their positions read label_score2 to
				// label_score4 and score2Pos to score4Pos, which this call sets.
				CreateMarathonGameOver();
				
				sprite_score1High = TextureCache.createWithSpriteFrameName("new-icon.png");
				sprite_score1High.Position = label_score1.Position;
				sprite_score1High.Scale = new Vector2(0.46f);
				sprite_score1High.Visible = false;
				AddChild (sprite_score1High);
				
				sprite_score2High = TextureCache.createWithSpriteFrameName("new-icon.png");
				// These starting positions are temporary. ShowScore places each visible icon again
				// at Y -245 beside its label.
				sprite_score2High.Position = new Vector2(score2Pos - 70f, label_score2.Position.Y - 225f);
				sprite_score2High.Scale = new Vector2(0.46f);
				sprite_score2High.Visible = false;
				AddChild (sprite_score2High);
				
				sprite_score3High = TextureCache.createWithSpriteFrameName("new-icon.png");
				sprite_score3High.Position = new Vector2(score3Pos - 80f, label_score3.Position.Y - 225f);
				sprite_score3High.Scale = new Vector2(0.46f);
				sprite_score3High.Visible = false;
				AddChild (sprite_score3High);
				
				sprite_score4High = TextureCache.createWithSpriteFrameName("new-icon.png");
				sprite_score4High.Position = new Vector2(score4Pos - 80f, label_score4.Position.Y - 225f);
				sprite_score4High.Scale = new Vector2(0.46f);
				sprite_score4High.Visible = false;
				AddChild (sprite_score4High);
				
				// After the twinkles are made, the icons are shrunk from 0.46 to 0.32 and tilted
				// 22 degrees. Each OnEnter adds this tilt once.
				CreateHighScoreTwinkles();
				sprite_score1High.Scale = new Vector2(0.32f);
				sprite_score1High.Rotate(Math.Deg2Rad(22f));
				sprite_score2High.Scale = new Vector2(0.32f);
				sprite_score2High.Rotate(Math.Deg2Rad(22f));
				sprite_score3High.Scale = new Vector2(0.32f);
				sprite_score3High.Rotate(Math.Deg2Rad(22f));
				sprite_score4High.Scale = new Vector2(0.32f);
				sprite_score4High.Rotate(Math.Deg2Rad(22f));
			}

			// A single black pixel scaled to the design resolution covers the screen. It is added
			// after the dialog contents and before submitTweetScore, so it dims the former and not
			// the overlay.
			sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black.png");
			sprite_DimBG.Position = new Vector2(0,0);
			sprite_DimBG.Scale = CIConfig.DESIGN_RESOLUTION;
			sprite_DimBG.Visible = false;
			AddChild(sprite_DimBG);
			
			submitTweetScore = new CITweetAndScore();
			submitTweetScore.RegisterDisposeOnExitRecursive();
			AddChild (submitTweetScore);
			
			this.RegisterDisposeOnExitRecursive();
		}
		
		
		/// <summary>
		/// Registers the twinkle frames, then builds four coloured twinkle nodes. Each has a tinted
		/// layer and an additive layer over the same frames. Every sprite gets its own UVAnimation
		/// instance.
		/// </summary>
		private void CreateHighScoreTwinkles()
		{
			AnimationCache.addAnimation("twinkles-","animTwinkle",0,6);
			
			// One additive blend mode shared by the four additive layers.
			BlendMode bMode = new BlendMode(true, new BlendFunc(BlendFuncMode.Add,BlendFuncFactor.DstColor,BlendFuncFactor.One));
			
			UVAnimation uvAnim = new UVAnimation("animTwinkle",0.4f, true);
			// Red and green loop with delay 50, yellow and purple with 60, so neighbouring
			// twinkles fall out of step.
			uvAnim.SetLoopDelay(50);
			
			UVAnimation uvAnim2 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim2.SetLoopDelay(50);
			
			SpriteUV twinkle1LayerTop = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle1LayerTop.CenterSprite();
			twinkle1LayerTop.Position = new Vector2(0f,0f);
			twinkle1LayerTop.Color = Colors.Red;
			
			SpriteUV twinkle1Mid  = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle1Mid.CenterSprite();
			twinkle1Mid.Position = new Vector2(0f,0f);
			twinkle1Mid.BlendMode = bMode;
			
			node_RedTwinkle = new Node();
			// These coordinates are repeated in ShowScore, which moves the node back here after
			// OpenDialog parks it off screen. Change both places together.
			node_RedTwinkle.Position = new Vector2(-204f,245f);
			node_RedTwinkle.AddChild(twinkle1LayerTop);
			node_RedTwinkle.AddChild(twinkle1Mid);
			
			//RED LAYERS -----------------------------
			
			
			UVAnimation uvAnim3 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim3.SetLoopDelay(60);
			
			UVAnimation uvAnim4 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim4.SetLoopDelay(60);
			
			SpriteUV twinkle2LayerTop = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle2LayerTop.CenterSprite();
			twinkle2LayerTop.Position = new Vector2(0f,0f);
			twinkle2LayerTop.Color = Colors.Yellow;
			
			SpriteUV twinkle2Mid = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle2Mid.CenterSprite();
			twinkle2Mid.Position = new Vector2(0f,0f);
			twinkle2Mid.BlendMode = bMode;
			
			node_YellowTwinkle = new Node();
			node_YellowTwinkle.Position = new Vector2(-130f,245f);
			node_YellowTwinkle.AddChild(twinkle2LayerTop);
			node_YellowTwinkle.AddChild(twinkle2Mid);
			
			//YELLOW LAYERS -----------------------------
			
			UVAnimation uvAnim5 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim5.SetLoopDelay(50);
			
			UVAnimation uvAnim6 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim6.SetLoopDelay(50);
			
			SpriteUV twinkle3LayerTop = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle3LayerTop.CenterSprite();
			twinkle3LayerTop.Position = new Vector2(0f,0f);
			twinkle3LayerTop.Color = Colors.Green;
			
			SpriteUV twinkle3Mid = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle3Mid.CenterSprite();
			twinkle3Mid.Position = new Vector2(0f,0f);
			twinkle3Mid.BlendMode = bMode;
			
			node_GreenTwinkle = new Node();
			node_GreenTwinkle.Position = new Vector2(-30f,245f);
			node_GreenTwinkle.AddChild(twinkle3LayerTop);
			node_GreenTwinkle.AddChild (twinkle3Mid);
			
			//GREEN LAYER -----------------------------
			
			UVAnimation uvAnim7 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim7.SetLoopDelay(60);
			
			UVAnimation uvAnim8 = new UVAnimation("animTwinkle",0.4f, true);
			uvAnim8.SetLoopDelay(60);
			
			SpriteUV twinkle4LayerTop = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle4LayerTop.CenterSprite();
			twinkle4LayerTop.Position = new Vector2(0f,0f);
			twinkle4LayerTop.Color = Colors.Purple;
			
			SpriteUV twinkle4Mid = TextureCache.createWithSpriteFrameName("twinkles-0.png");
			twinkle4Mid.CenterSprite();
			twinkle4Mid.Position = new Vector2(0f,0f);
			twinkle4Mid.BlendMode = bMode;
			
			node_PurpleTwinkle = new Node();
			node_PurpleTwinkle.Position = new Vector2(60f,245f);
			node_PurpleTwinkle.AddChild(twinkle4LayerTop);
			node_PurpleTwinkle.AddChild(twinkle4Mid);

			
			// The nodes are added in red, green, yellow, purple order. Their positions, not this
			// order, decide their columns.
			AddChild(node_RedTwinkle);
			AddChild(node_GreenTwinkle);
			AddChild(node_YellowTwinkle);
			AddChild(node_PurpleTwinkle);
			
			
			twinkle1LayerTop.RunAction(uvAnim);
			twinkle1Mid.RunAction(uvAnim2);
			
			twinkle3LayerTop.RunAction(uvAnim5);
			twinkle3Mid.RunAction(uvAnim6);
			
			twinkle2LayerTop.RunAction(uvAnim3);
			twinkle2Mid.RunAction(uvAnim4);
			
			twinkle4LayerTop.RunAction(uvAnim7);
			twinkle4Mid.RunAction(uvAnim8);
			
		}
		
		/// <summary>
		/// Lays out six caption labels as stacked pairs ("Moves Used", "Target Moves", "Attempts",
		/// "Time"), then four hidden value labels. Each caption's X is the previous one plus its
		/// own CharWorldHeight, because the labels are turned a quarter turn and character height
		/// advances along X.
		/// </summary>
		private void CreatePuzzleGameOver()
		{
			// Row position near one dialog edge. For example, with a dialog height of 600 and
			// padding 80, labelsY is 80 - 300 = -220.
			float labelsY = labelBorderPadding - DIALOG_SIZE.Y/2;
			
			labelSpacing = 20f;
			
			Label label1 = new Label();
			label1.FontMap = myFontMap;
			label1.Text = "Moves";
			label1.HeightScale = scoreScale;
			// Starts at the left edge (-topOfDialog), moves in one character height plus a quarter
			// of the dialog width (width/10*2.5), then pulls back by 0.8 of the spacing, which is
			// 16 with spacing 20.
			label1.Position = new Vector2( (-topOfDialog) + label1.CharWorldHeight + (DIALOG_SIZE.X/10)*2.5f - (labelSpacing*0.8f),labelsY);
			// Rotating by the unit vector (0,1) turns the label 90 degrees, so the text runs along
			// Y.
			label1.Rotate(new Vector2(0,1));
			AddChild(label1);
			
			Label label2 = new Label();
			label2.FontMap = myFontMap;
			label2.Text = "Used";
			label2.HeightScale = 0.8f;
			// No spacing is added, so "Used" sits right next to "Moves" as the second line of one
			// caption.
			label2.Position = new Vector2(label1.Position.X + label2.CharWorldHeight, labelsY);
			label2.Rotate(new Vector2(0,1));
			AddChild(label2);
			
			Label label3 = new Label();
			label3.FontMap = myFontMap;
			label3.Text = "Target";
			label3.HeightScale = 0.52f;
			label3.Position = new Vector2(label2.Position.X + label3.CharWorldHeight + labelSpacing, labelsY);
			label3.Rotate(new Vector2(0,1));
			AddChild(label3);
			
			Label label4 = new Label();
			label4.FontMap = myFontMap;
			label4.Text = "Moves";
			label4.HeightScale = scoreScale;
			// Uses label3's height rather than its own, keeping "Moves" tight under "Target".
			label4.Position = new Vector2(label3.Position.X + label3.CharWorldHeight, labelsY);
			label4.Rotate(new Vector2(0,1));
			AddChild(label4);
			
			Label label5 = new Label();
			label5.FontMap = myFontMap;
			label5.Text = "Attempts";
			label5.HeightScale = 0.37f;
			label5.Position = new Vector2(label4.Position.X + label5.CharWorldHeight + labelSpacing*1.5f, labelsY);
			label5.Rotate(new Vector2(0,1));
			AddChild(label5);
			
			Label label6 = new Label();
			label6.FontMap = myFontMap;
			label6.Text = "Time";
			label6.HeightScale = 0.81f;
			label6.Position = new Vector2(label5.Position.X + label6.CharWorldHeight + labelSpacing*1.5f, labelsY);
			label6.Rotate(new Vector2(0,1));
			AddChild(label6);
			
			label_score1 = new Label();
			label_score1.FontMap = myFontMap;
			label_score1.Color = Colors.Red;
			label_score1.BlendMode = blend_Scores;
			label_score1.HeightScale = scoreScale;
			label_score1.Rotate(new Vector2(0,1));
			AddChild(label_score1);
			
			label_score2 = new Label();
			label_score2.FontMap = myFontMap;
			label_score2.Color = Colors.Yellow;
			label_score2.BlendMode = blend_Scores;
			label_score2.HeightScale = scoreScale;
			label_score2.Rotate(new Vector2(0,1));
			AddChild(label_score2);
			
			label_score3 = new Label();
			label_score3.FontMap = myFontMap;
			label_score3.Color = Colors.Green;
			label_score3.BlendMode = blend_Scores;
			label_score3.HeightScale = scoreScale;
			label_score3.Rotate(new Vector2(0,1));
			AddChild(label_score3);
			
			label_score4 = new Label();
			label_score4.FontMap = myFontMap;
			label_score4.Color = Colors.Purple;
			label_score4.BlendMode = blend_Scores;
			label_score4.HeightScale = scoreScale;
			label_score4.Rotate(new Vector2(0,1));
			AddChild(label_score4);
			
			// Each value column is aligned to its caption with a small offset: half a character
			// under "Moves", about 15 left of "Target", and 12 either side for "Attempts" and
			// "Time".
			score1Pos = label1.Position.X + (label_score1.CharWorldHeight/2f);
			score2Pos = label3.Position.X + (label_score2.CharWorldHeight/2) - 15f;
			score3Pos = label5.Position.X + 12f;
			score4Pos = label6.Position.X - 12f;
			
			// Kept hidden until ShowScore reveals each one with an explosion.
			label_score1.Visible = false;
			label_score2.Visible = false;
			label_score3.Visible = false;
			label_score4.Visible = false;
		}
		
		/// <summary>
		/// Marathon layout: four captions, each one character height plus spacing past the last.
		/// The value columns take the caption X, and the fourth shifts by half a value character to
		/// centre under the two-line "Largest Cluster".
		/// </summary>
		private void CreateMarathonGameOver()
		{
			float labelsY = labelBorderPadding - DIALOG_SIZE.Y/2;
			
			Label label1 = new Label();
			label1.FontMap = myFontMap;
			label1.Text = "Score";
			label1.HeightScale = scoreScale;
			label1.Position = new Vector2( (-topOfDialog) + label1.CharWorldHeight + (DIALOG_SIZE.X/10)*2.5f,labelsY);
			label1.Rotate(new Vector2(0,1));
			AddChild(label1);
			
			Label label2 = new Label();
			label2.FontMap = myFontMap;
			label2.Text = "Level";
			label2.HeightScale = scoreScale*1.1f;
			label2.Position = new Vector2(label1.Position.X + label2.CharWorldHeight + labelSpacing, labelsY);
			label2.Rotate(new Vector2(0,1));
			AddChild(label2);
			
			Label label3 = new Label();
			label3.FontMap = myFontMap;
			label3.Text = "Time";
			label3.HeightScale = scoreScale*1.25f;
			label3.Position = new Vector2(label2.Position.X + label3.CharWorldHeight + labelSpacing, labelsY);
			label3.Rotate(new Vector2(0,1));
			AddChild(label3);
			
			Label label4 = new Label();
			label4.FontMap = myFontMap;
			label4.HeightScale = scoreScale*.7f;
			// The newline gives a two-line caption. Its smaller scale (0.7 of scoreScale) keeps
			// both lines inside the column.
			label4.Text = "Largest\nCluster";
			label4.Position = new Vector2(label3.Position.X + label4.CharWorldHeight + labelSpacing, labelsY);
			label4.Rotate(new Vector2(0,1));
			AddChild(label4);
			
			label_score1 = new Label();
			label_score1.FontMap = myFontMap;
			label_score1.Color = Colors.Red;
			label_score1.BlendMode = blend_Scores;
			label_score1.HeightScale = scoreScale;
			label_score1.Rotate(new Vector2(0,1));
			AddChild(label_score1);
			
			label_score2 = new Label();
			label_score2.FontMap = myFontMap;
			label_score2.HeightScale = scoreScale;
			label_score2.Color = Colors.Yellow;
			label_score2.BlendMode = blend_Scores;
			label_score2.Rotate(new Vector2(0,1));
			AddChild(label_score2);
			
			label_score3 = new Label();
			label_score3.FontMap = myFontMap;
			label_score3.HeightScale = scoreScale;
			label_score3.Color = Colors.Green;
			label_score3.BlendMode = blend_Scores;
			label_score3.Rotate(new Vector2(0,1));
			AddChild(label_score3);
			
			label_score4 = new Label();
			label_score4.FontMap = myFontMap;
			label_score4.HeightScale = scoreScale;
			label_score4.Color = Colors.Purple;
			label_score4.BlendMode = blend_Scores;
			label_score4.Rotate(new Vector2(0,1));
			AddChild(label_score4);
			
			score1Pos = label1.Position.X;
			score2Pos = label2.Position.X;
			score3Pos = label3.Position.X;
			score4Pos = label4.Position.X + (label_score4.CharWorldHeight/2);
			
			label_score1.Visible = false;
			label_score2.Visible = false;
			label_score3.Visible = false;
			label_score4.Visible = false;
			
			// Marathon has no reset button on this dialog.
			sprite_ButtonReset.Position = OFFSCREEN_POSITION;
			
			//Toggle buttons so that session is default view
			sprite_buttonSession.Color.A = 0.4f;
			sprite_buttonAllTime.Color.A = 1f;
			
		}
		
		/// <summary>
		/// The empty star outline goes into the base dialog's sprite list so it shows on every
		/// open. The three filled stars are separate children that ShowScore makes visible.
		/// </summary>
		private void CreateChallengeGameOver()
		{
			SpriteUV star0 = TextureCache.createWithSpriteFrameName("star_empty.png");
			star0.CenterSprite();
			star0.Position = new Vector2(30f,0);
			spriteList_GameDialog.AddChild(star0);
			
			sprite_StarOne = TextureCache.createWithSpriteFrameName("star_1.png");
			sprite_StarOne.CenterSprite();
			sprite_StarOne.Position = new Vector2(84f,218f);
			sprite_StarOne.Visible = false;
			AddChild(sprite_StarOne);
			
			sprite_StarTwo = TextureCache.createWithSpriteFrameName("star_2.png");
			sprite_StarTwo.CenterSprite();
			sprite_StarTwo.Position = new Vector2(14f,58f);
			sprite_StarTwo.Visible = false;
			AddChild(sprite_StarTwo);
			
			sprite_StarThree = TextureCache.createWithSpriteFrameName("star_3.png");
			sprite_StarThree.CenterSprite();
			sprite_StarThree.Position = new Vector2(35f,-155f);
			sprite_StarThree.Visible = false;
			AddChild(sprite_StarThree);
		}
		
		public override void OpenDialog(bool success)
		{
			// Each open puts the share button back in slot 1. The setup methods move it off screen
			// again when the level was failed.
			sprite_ButtonShare.Position = BUTTON_POSITIONS[1];

			// Run on background thread to get better estimate for slow network
			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += (bw_sender, bw_e) =>
			{
				// Runs on the worker thread. Until it finishes, Update keeps using the previous
				// value of online.
				online = Web.CheckNetworkConnection();
			};

			bw.RunWorkerCompleted += (bw_sender, bw_e) =>
			{
				// A failed or cancelled check counts as offline.
				if (bw_e.Error != null || bw_e.Cancelled) 
				{
					online = false;
				}
			};

			bw.RunWorkerAsync(); 
			
			// Resetting these lets the reveal sequence replay when the dialog reopens.
			counter = 0;
			
			animRun = false;
			
			allTimeShown = false;
			
			buttonsEnabled = false;
			
			// The mode check is needed because the score labels are null in Challenge.
			if (Game.gameType == GameType.Puzzle || Game.gameType == GameType.Marathon)
			{	
				label_score1.Visible = false;
				label_score2.Visible = false;
				label_score3.Visible = false;
				label_score4.Visible = false;
			}
			
			// Buttons start dimmed and inactive. SubmitHighScore or a setup branch turns them on.
			EnableButtons(false);
			
			if (Game.gameType == GameType.Challenge)
			{
				SetupChallengeGameOver();
			}
			else if (Game.gameType == GameType.Puzzle)
			{
				SetupPuzzleGameOver();
			}
			else if (Game.gameType == GameType.Marathon)
			{
				// Icons and twinkles are cleared from the last open. The fourth ShowScore step
				// brings back only those for values meeting a record.
				sprite_score1High.Visible = false;
				sprite_score2High.Visible = false;
				sprite_score3High.Visible = false;
				sprite_score4High.Visible = false;
				
				node_YellowTwinkle.Position = OFFSCREEN_POSITION;
				node_RedTwinkle.Position = OFFSCREEN_POSITION;
				node_PurpleTwinkle.Position = OFFSCREEN_POSITION;
				node_GreenTwinkle.Position = OFFSCREEN_POSITION;

				// Marathon ignores these arguments. SetScores reads the live values from
				// ScoreHandler and places the labels.
				SetScores (0,0,0,0);
			}

			base.OpenDialog (false);
		}
		
		/// <summary>
		/// Records this attempt, then fills the labels from the stored totals and picks the title
		/// and next-button state from blocks left and moves used.
		/// </summary>
		private void SetupPuzzleGameOver()
		{
			//Disable buttons until animation finished
			buttonsSelectable = false;
			
			//Get Level being played
			int pLevel = Game.level;
			
			//Get values for ending state of current puzzle level
			int pMoves = Game.ScoreHandler.MovesUsed;
			// Blocks left on the grid. For example, an 8x8 grid with 60 destroyed leaves 4, which
			// counts as not completed.
			int pBlocks = (Game.GridLayer.gridRows * Game.GridLayer.gridColumns) - Game.ScoreHandler.BlocksDestroyed;
			float pTime = Game.ScoreHandler.SessionTime;
			
			//Update UserDefault with new attempt number and time for level
			UserDefault.UpdatePuzzleStats(pLevel,pMoves,pBlocks,pTime);
			
			//Retrieve stats from UserDefault for the level and update screen labels
			float totalTime = UserDefault.GetPuzzleTime(pLevel);
			// Read after UpdatePuzzleStats, so the attempts and total time already include this
			// attempt.
			int pAttempts = UserDefault.GetPuzzleAttempts(pLevel);
			int pTarget = PuzzleCache.GetPuzzleLevelTarget(pLevel);
			
			// Labels 1 to 4 get moves used, target, attempts and total time, in that order.
			SetScores (pMoves,pTarget,pAttempts,totalTime);
			
			//If puzzle completed with target moves or less
			if (pBlocks == 0 && pMoves <= pTarget)
			{
				SetTitle ("well_done.png");
				
				//Disable next button on last puzzle level
				if (pLevel == PuzzleCache.GetNumberOfLevels())
				{
					SetNextButtonEnabled(false);
				}
				else
				{
					SetNextButtonEnabled(true);
				}
			}
			//If puzzle completed with more moves than target
			else if (pBlocks == 0 && pMoves > pTarget)
			{
				SetTitle ("puzzleAlmost.png");
				// Only this branch enables the buttons straight away. In the other branches they
				// wait for SubmitHighScore.
				EnableButtons(true);
				
				//Disable next button on last puzzle level
				if (pLevel == PuzzleCache.GetNumberOfLevels())
				{
					SetNextButtonEnabled(false);
				}
				else
				{
					SetNextButtonEnabled(true);
				}
			}
			//If puzzle not completed
			else
			{
				SetTitle ("try_again.png");
				
				sprite_ButtonShare.Position = OFFSCREEN_POSITION;
				
				SetNextButtonEnabled(false);
			}
		}
		
		/// <summary>
		/// Turns the goal's result into 0 to 3 stars against the level's thresholds, then sets the
		/// title, next button and share button.
		/// </summary>
		private void SetupChallengeGameOver()
		{
			// Game.level counts from 1, so level 1 reads LEVELS[0].
			ChallengeScores myScores = ChallengeCache.LEVELS[Game.level-1].Scores;
			
			//Hide ALL stars on reload
			sprite_StarOne.Visible = false;
			sprite_StarTwo.Visible = false;
			sprite_StarThree.Visible = false;
			
			int score = 0;
			// A goal not listed here leaves score at 0.
			switch (Game.Goal)
			{
			case GameGoal.Blocks:
				score = Game.ScoreHandler.BlocksDestroyed;
				break;
			case GameGoal.Time:
				// Floors the session time to whole seconds. For example, 45.9 becomes 45 before
				// the thresholds are compared.
				score = (int)System.Math.Floor(Game.ScoreHandler.SessionTime);
				break;
			case GameGoal.Score:
				score = Game.ScoreHandler.Score;
				break;
			}
			
			starLevel = 0;
			
			// Checks the highest threshold first. For example, with thresholds 100, 200 and 300, a
			// score of 250 fails three stars and earns two.
			if (score >= myScores.ThreeStar)
			{
				starLevel = 3;
			}
			else if (score >= myScores.TwoStar)
			{
				starLevel = 2;
			}
			else if (score >= myScores.OneStar)
			{
				starLevel = 1;
			}
			
			if (starLevel == 0)
			{
				// With no stars, Update never starts the reveal sequence, so SubmitHighScore would
				// not run. The buttons must be enabled here.
				EnableButtons(true);
				
				SetTitle ("try_again.png");
				
				SetNextButtonEnabled(false);
				
				sprite_ButtonShare.Position = OFFSCREEN_POSITION;
			}
			else
			{
				SetTitle ("challenge_complete.png");
				
				if (Game.level == ChallengeCache.LEVELS.Length)
				{
					SetNextButtonEnabled(false);
				}
				else
				{
					SetNextButtonEnabled(true);
				}
			}
		}
		
		/// <summary>
		/// Sets the label text for Marathon (from ScoreHandler) or Puzzle (from the arguments),
		/// then places each label. It is only called in those two modes, where the labels exist.
		/// </summary>
		public void SetScores (int scoreOne, int scoreTwo, int scoreThree, float scoreFour)
		{
			//Reset labels to current scores
			float bottomOfDialog = DIALOG_SIZE.Y/2 - labelBorderPadding;
			
			if (Game.gameType == GameType.Marathon)
			{
				label_score1.Text = string.Format("{0}", Game.ScoreHandler.Score);
				label_score2.Text = string.Format("{0}", Game.ScoreHandler.CurrentLevel);
				label_score3.Text = Game.ScoreHandler.GetTimeAsString();
				label_score4.Text = string.Format("{0}", Game.ScoreHandler.LargestCluster);
			}
			else if (Game.gameType == GameType.Puzzle)
			{
				label_score1.Text = string.Format("{0}", scoreOne);
				label_score2.Text = string.Format("{0}", scoreTwo);
				label_score3.Text = string.Format("{0}", scoreThree);
				label_score4.Text = FormatTimeAsString(scoreFour);
			}
			
			
			// Point11.X is the text's width. Because the label runs along Y after rotation,
			// subtracting it makes every value end at bottomOfDialog whatever its length. For
			// example, a width of 120 with bottomOfDialog 220 starts the label at Y 100.
			Bounds2 bounds = label_score1.GetlContentLocalBounds();
			float nudge = bounds.Point11.X; //Nudge
			label_score1.Position = new Vector2(score1Pos,bottomOfDialog - nudge);
			
			bounds = label_score2.GetlContentLocalBounds();
			nudge = bounds.Point11.X; //Nudge
			label_score2.Position = new Vector2(score2Pos,bottomOfDialog - nudge);
			
			bounds = label_score3.GetlContentLocalBounds();
			nudge = bounds.Point11.X; //Nudge
			label_score3.Position = new Vector2(score3Pos,bottomOfDialog - nudge);
			
			bounds = label_score4.GetlContentLocalBounds();
			nudge = bounds.Point11.X; //Nudge
			label_score4.Position = new Vector2(score4Pos,bottomOfDialog - nudge);
		}
		
		/// <summary>
		/// Reveals the four columns 0.3 seconds apart, then calls SubmitHighScore at about 1.5
		/// seconds. Each ShowScore call advances counter by one.
		/// </summary>
		public void BeginAnimations()
		{
			counter = 0;
			
			Sequence sequence_score = new Sequence();
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(SubmitHighScore));
			
			this.RunAction(sequence_score);
		}
		
		/// <summary>
		/// The Challenge version has three reveal steps, and SubmitHighScore follows at about 1.2
		/// seconds. ShowScore skips any star above starLevel.
		/// </summary>
		private void BeginChallengeAnimations()
		{
			counter = 0;
			
			Sequence sequence_score = new Sequence();
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(ShowScore));
			sequence_score.Add(new DelayTime(0.3f));
			sequence_score.Add(new CallFunc(SubmitHighScore));
			
			this.RunAction(sequence_score);
		}
		
		/// <summary>
		/// Switches the buttons between full and half opacity and sets buttonsEnabled, which Update
		/// checks before handling any of this dialog's buttons.
		/// </summary>
		private void EnableButtons (bool enable)
		{
			if (enable)
			{
				sprite_ButtonLeaderboard.Color.A = 1f;
				sprite_ButtonReset.Color.A = 1f;
				sprite_ButtonShare.Color.A = 1f;
				sprite_ButtonHome.Color.A = 1f;
				sprite_ButtonContinue.Color.A = 1f;
				// This also sets the all-time button's opacity, which replaces any dimming the
				// session or all-time toggle had applied.
				sprite_buttonAllTime.Color.A = 1f;

				buttonsEnabled = true;
			}
			else
			{
				sprite_ButtonLeaderboard.Color.A = 0.5f;
				sprite_ButtonShare.Color.A = 0.5f;
				sprite_ButtonReset.Color.A = 0.5f;
				sprite_ButtonHome.Color.A = 0.5f;
				sprite_ButtonContinue.Color.A = 0.5f;
				sprite_buttonAllTime.Color.A = 0.5f;
				
				buttonsEnabled = false;
			}
		}
		
		
		/// <summary>
		/// Runs as the last step of the reveal sequence. In Puzzle and Challenge it only turns
		/// the buttons on. In Marathon the buttons stay off while a record score is posted.
		/// Update turns them on again once the submission overlay closes.
		/// </summary>
		private void SubmitHighScore()
		{
			if (Game.gameType == GameType.Marathon)
			{
				// The tenth local score is the lowest that still makes the local top ten. The
				// all-time best that ToggleScoreDisplay shows is set in ShowScore, not here.
				int tenthLocalScore = UserDefault.GetIntegerForKey(UserDefault.MARATHON_LOCAL_SCORES+36);
				// Starts as this run's score and may be raised to the stored top score below.
				int mScore = Game.ScoreHandler.Score;
				
				int topLocalScore = UserDefault.GetIntegerForKey(UserDefault.MARATHON_LOCAL_SCORES);
				
				// When the top local score beats this run and the device is online, the stored
				// score is written as the high score and used for the record comparison below.
				if (topLocalScore > mScore && online)
				{
					UserDefault.SetIntegerForKey(UserDefault.MARATHON_HIGH_SCORE, topLocalScore);
					mScore = topLocalScore;
				}
				

				// Uses >=, so matching the tenth local score also posts the score. Posting sends
				// this run's score and level, not mScore.
				if (mScore >= tenthLocalScore)
				{
					// Turns buttons off without dimming them. Update turns them back on when the
					// submission overlay closes and the dim layer hides.
					buttonsEnabled = false;

					submitTweetScore.PostOfflineScore(GameType.Marathon,Game.ScoreHandler.Score,Game.ScoreHandler.CurrentLevel);
				}
				else
				{
					EnableButtons(true);
				}
			}
			else if (Game.gameType == GameType.Puzzle)
			{
				EnableButtons(true);
			}
			else if (Game.gameType == GameType.Challenge)
			{
				EnableButtons(true);
			}
		}
		
		/// <summary>
		/// Each call moves counter on by one and reveals the matching item with an explosion at its
		/// position. Steps 1 to 3 in Challenge show a star only when starLevel reaches that step,
		/// with bigger explosions of 1, 1.2 and 1.5 for higher stars. In Puzzle and Marathon the
		/// steps show labels 1 to 4.
		/// </summary>
		public void ShowScore()
		{	
			counter ++;
			
			Vector2 explodePos = new Vector2();
			
			switch (counter)
			{
			case 1:
				
				if (Game.gameType == GameType.Challenge && starLevel > 0)
				{
					explodePos = sprite_StarOne.Position;
					
					CreateExplosion(explodePos,CrystalType.Yellow,1f);
					
					sprite_StarOne.Visible = true;
				}
				else if (Game.gameType == GameType.Marathon || Game.gameType == GameType.Puzzle)
				{
					// The label's Position, set by SetScores, is the start of the rotated text, so
					// the burst appears there.
					explodePos = label_score1.Position;
					CreateExplosion(explodePos,CrystalType.Red,1f);
					label_score1.Visible = true;
				}
				
				break;
				
			case 2:
				
				if (Game.gameType == GameType.Challenge && starLevel > 1)
				{
					explodePos = sprite_StarTwo.Position;
					
					CreateExplosion(explodePos,CrystalType.Yellow,1.2f);
					
					sprite_StarTwo.Visible = true;
				}
				else if(Game.gameType == GameType.Marathon || Game.gameType == GameType.Puzzle)
				{
					explodePos = label_score2.Position;
					CreateExplosion(explodePos,CrystalType.Yellow,1f);
					label_score2.Visible = true;
				}
				break;
			case 3:
				
				if (Game.gameType == GameType.Challenge && starLevel > 2)
				{
					explodePos = sprite_StarThree.Position;
					
					CreateExplosion(explodePos,CrystalType.Yellow,1.5f);
					
					sprite_StarThree.Visible = true;
					
					// Resetting counter after the last earned step means a further call starts
					// again from the first step.
					counter = 0;
				}
				else if (Game.gameType == GameType.Marathon || Game.gameType == GameType.Puzzle)
				{
					explodePos = label_score3.Position;
					
					CreateExplosion(explodePos,CrystalType.Green,1f);
					
					label_score3.Visible = true;
				}
				break;
			
			case 4:
				
				if (Game.gameType == GameType.Marathon || Game.gameType == GameType.Puzzle)
				{
					explodePos = label_score4.Position;
					
					CreateExplosion(explodePos,CrystalType.Purple,1f);
					
					label_score4.Visible = true;
					
					counter = 0;
				}
				
				
				
				// Marathon only: loads the stored bests and flags each value that equals or beats
				// its record. The loaded values also feed ToggleScoreDisplay later.
				if (Game.gameType == GameType.Marathon)
				{
					marathon_largestCluster = UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_CLUSTER);
					marathon_highestScore = UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_SCORE);
					marathon_highestLevel = UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_LEVEL);
					marathon_longestTime = UserDefault.GetFloatForKey(UserDefault.MARATHON_HIGH_TIME);

					if (Game.ScoreHandler.LargestCluster >= marathon_largestCluster)
					{
						sprite_score4High.Visible = true;
						// The icon sits 79 left of the label at Y -245, and the twinkle node
						// returns to the coordinates it had when created.
						sprite_score4High.Position = new Vector2(label_score4.Position.X - 79f, -245f);
						node_PurpleTwinkle.Position = new Vector2(60f,245f);
					}
					
					if (Game.ScoreHandler.Score >= marathon_highestScore)
					{
						sprite_score1High.Visible = true;
						sprite_score1High.Position = new Vector2(label_score1.Position.X - 69f, -245f);
						node_RedTwinkle.Position = new Vector2(-204f,245f);
					}
					
					if (Game.ScoreHandler.SessionTime >= marathon_longestTime)
					{
						sprite_score3High.Visible = true;
						sprite_score3High.Position = new Vector2(label_score3.Position.X - 79f, -245f);
						node_GreenTwinkle.Position = new Vector2(-30f,245f);
					}
					
					if (Game.ScoreHandler.CurrentLevel >= marathon_highestLevel)
					{
						sprite_score2High.Visible = true;
						sprite_score2High.Position = new Vector2(label_score2.Position.X - 69f, -245f);
						node_YellowTwinkle.Position = new Vector2(-130f,245f);
					}
				}
				
				break;
			default:
				break;
			}
		}
		
		/// <summary>
		/// Only defers to the base. Update calls it before replacing the scene.
		/// </summary>
		public override void OnExit()
		{
			base.OnExit();
		}
		
		/// <summary>
		/// Each frame: dim share when offline, start the reveal once the dialog has arrived, then
		/// either hand input to the submission overlay or handle this dialog's buttons. Stat taps
		/// act on release, while presses only enlarge the button.
		/// </summary>
		public override void Update(float dt)
		{
			if (!online)
			{
				sprite_ButtonShare.Color.A = 0.5f;
			}
			
			// Exact equality, so the reveal starts only after the slide has finished at (0,0).
			if (this.Position == onPosition && !animRun)
			{
				if (Game.gameType == GameType.Challenge && starLevel > 0)
				{
					BeginChallengeAnimations();
					
					animRun = true;
				}
				else if (Game.gameType == GameType.Marathon || Game.gameType == GameType.Puzzle)
				{
					BeginAnimations();
					
					animRun = true;	
				}
			}
			
			if (submitTweetScore.IsSubmissionInProcess())
			{
				if (!sprite_DimBG.Visible)
				{
					sprite_DimBG.Visible = true;
				}
				
				// While the overlay is busy, touch goes to UISystem for its dialog, and the return
				// skips all button handling below.
				var touchData = Touch.GetData (0);
				
				
				UISystem.Update(touchData);
				
				//Input handled in SubmitScore dialog touch event handlers
				
				return;
			}
			else
			{
				// The dim layer going from visible to hidden marks the frame the overlay closed.
				// This is where buttons disabled by SubmitHighScore come back.
				if (sprite_DimBG.Visible)
				{	
					sprite_DimBG.Visible = false;
					
					if (!buttonsEnabled)
					{
						EnableButtons(true);
					}
				}
				
				if (!buttonsEnabled)
				{
					return;
				}
				
				// Converts the touch to scene coordinates. The base class's CheckButtonPress gets
				// it before the checks below.
				Vector2 touchPos = Director.Instance.CurrentScene.Camera.GetTouchPos(0);
				
				CheckButtonPress(touchPos);
				
				if (Input2.Touch00.Press && buttonsSelectable && buttonsEnabled)
				{
					if (sprite_ButtonLeaderboard.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						sprite_ButtonLeaderboard.Scale = new Vector2(1.2f);
					}
					else if (sprite_buttonSession.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						sprite_buttonSession.Scale = new Vector2(0.96f);
					}
					else if (sprite_buttonAllTime.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						sprite_buttonAllTime.Scale = new Vector2(0.96f);
					}
					else if (sprite_ButtonShare.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						// Share only gives press feedback when online, matching the release
						// handling.
						if (online)
						{
							sprite_ButtonShare.Scale = new Vector2(1.2f);
						}
					}
				}
				else if (Input2.Touch00.Release && buttonsSelectable && buttonsEnabled)
				{
					// Restores every scale, including the 0.84 the stat buttons were given in
					// OnEnter, before acting on the release.
					sprite_ButtonLeaderboard.Scale = new Vector2(1f);
					sprite_buttonAllTime.Scale = new Vector2(0.84f);
					sprite_buttonSession.Scale = new Vector2(0.84f);
					sprite_ButtonShare.Scale = new Vector2(1f);
					
					if (sprite_ButtonLeaderboard.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						//Clean Up
						OnExit();
						
						// Passes the cached online flag to the leaderboard scene, shown behind a
						// loading screen with the value 2f.
						Director.Instance.ReplaceScene (new LoadingScreen(new PSNLeaderboard(online),2f));
					}
					else if (sprite_ButtonShare.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						if (online)
						{
							if (Game.gameType == GameType.Puzzle)
							{
								submitTweetScore.SubmitTweet(Game.gameType,Game.ScoreHandler.CurrentLevel,Game.ScoreHandler.MovesUsed);
							}
							else if (Game.gameType == GameType.Marathon)
							{
								submitTweetScore.SubmitTweet(Game.gameType,Game.ScoreHandler.CurrentLevel,Game.ScoreHandler.Score);
							}
							else
							{
								// The tweet for Challenge uses the stored star count for the
								// level, not starLevel from this screen.
								int stars = UserDefault.GetChallengeStarCount(Game.ScoreHandler.CurrentLevel);
								
								submitTweetScore.SubmitTweet(Game.gameType,Game.ScoreHandler.CurrentLevel,stars);
							}
						}
					}
					
					//Deactivatate statistic buttons immediately - reactivate on finish
					if (sprite_buttonSession.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						// Only acts when switching views in Marathon. Clearing buttonsSelectable
						// blocks further stat taps until the toggle's explosions finish and
						// CleanUp runs.
						if (allTimeShown && Game.gameType == GameType.Marathon)
						{
							allTimeShown = false;
							
							buttonsSelectable = false;
							
							sprite_buttonAllTime.Color.A = 1f;
							sprite_buttonSession.Color.A = 0.4f;
							
							ToggleScoreDisplay();
						}
					}
					else if (sprite_buttonAllTime.IsWorldPointInsideContentLocalBounds(touchPos))
					{
						if (!allTimeShown && Game.gameType == GameType.Marathon)
						{
							allTimeShown = true;
							
							buttonsSelectable = false;
							
							sprite_buttonAllTime.Color.A = 0.4f;
							sprite_buttonSession.Color.A = 1f;
							
							ToggleScoreDisplay();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Swaps the labels between session values and the all-time bests loaded in ShowScore.
		/// Buttons only turn on after the fourth ShowScore step, so those bests are loaded before
		/// any toggle.
		/// </summary>
		private void ToggleScoreDisplay ()
		{
			if (allTimeShown)
			{
				label_score1.Text = marathon_highestScore.ToString();
				label_score2.Text = marathon_highestLevel.ToString();
				label_score3.Text = FormatTimeAsString(marathon_longestTime);
				label_score4.Text = marathon_largestCluster.ToString();
				
			}
			else
			{
				label_score1.Text = Game.ScoreHandler.Score.ToString();
				label_score2.Text = Game.ScoreHandler.CurrentLevel.ToString();
				label_score3.Text = Game.ScoreHandler.GetTimeAsString();
				label_score4.Text = Game.ScoreHandler.LargestCluster.ToString();
				
			}
			
			// The same value SetScores calls bottomOfDialog, so labels land where they did after
			// the first reveal.
			var bottomOfDialog = DIALOG_SIZE.Y/2 - labelBorderPadding;
			
			//Adjust dynamic score labels
			Bounds2 bounds = label_score1.GetlContentLocalBounds();
			float nudge = bounds.Point11.X; //Nudge
			label_score1.Position = new Vector2(score1Pos,bottomOfDialog - nudge);
			
			bounds = label_score2.GetlContentLocalBounds();
			nudge = bounds.Point11.X; //Nudge
			label_score2.Position = new Vector2(score2Pos,bottomOfDialog - nudge);
			
			bounds = label_score3.GetlContentLocalBounds();
			nudge = bounds.Point11.X; //Nudge
			label_score3.Position = new Vector2(score3Pos,bottomOfDialog - nudge);
			
			bounds = label_score4.GetlContentLocalBounds();
			nudge = bounds.Point11.X; //Nudge
			label_score4.Position = new Vector2(score4Pos,bottomOfDialog - nudge);
			
			
			// These four explosions also end in CleanUp, which lets the stat buttons be tapped
			// again.
			CreateExplosion(label_score1.Position,CrystalType.Red,1f);
			CreateExplosion(label_score2.Position,CrystalType.Yellow,1f);
			CreateExplosion(label_score3.Position,CrystalType.Green,1f);
			CreateExplosion(label_score4.Position,CrystalType.Purple,1f);
			
		}
		
		/// <summary>
		/// Shows hours only when there is at least one. For example, 3725 seconds gives "1:02:05"
		/// and 125 seconds gives "2:05". TimeSpan.Hours excludes whole days, so 90000 seconds shows
		/// "1:00:00".
		/// </summary>
		private string FormatTimeAsString(float time)
		{	
			TimeSpan sessionTime = TimeSpan.FromSeconds(time);
			
			if (sessionTime.Hours > 0)
			{
				return string.Format("{0:D1}:{1:D2}:{2:D2}", sessionTime.Hours, sessionTime.Minutes, sessionTime.Seconds);
			}
			else
			{
				return string.Format("{0:D1}:{1:D2}", sessionTime.Minutes, sessionTime.Seconds);
			}
		}
		
		/// <summary>
		/// Stacks three copies of the explosion sheet at one point with the same random rotation.
		/// The bottom copy is tinted with the crystal colour; the middle and top copies blend
		/// additively. All three play tiles 0 to 16 over 0.5 seconds, and only the top copy calls
		/// CleanUp afterwards.
		/// </summary>
		public void CreateExplosion (Vector2 blockPos, CrystalType crystalType, float explodeScale)
		{
			BlendMode blend_Explosion = new BlendMode(true, new BlendFunc(BlendFuncMode.Add,BlendFuncFactor.DstColor,BlendFuncFactor.One));
			
			Vector4 colour = CIConfig.GetColour(crystalType);
			
			// Next's upper bound is exclusive, so the angle is a whole degree from 0 to 359.
			float rotation = Math.Deg2Rad(CIConfig.RANDOM.Next(0,360));
			
			explosionBot = TextureCache.SpriteFromFile("game_atlas_explosion.png");
			explosionBot.Quad.S = EffectsPlayer.SIZE_EXPLOSION;
			explosionBot.Scale = new Vector2(explodeScale);
			explosionBot.CenterSprite();
			explosionBot.Position = blockPos;
			explosionBot.Rotate(rotation);
			
			explosionMid = TextureCache.SpriteFromFile("game_atlas_explosion.png");
			explosionMid.Quad.S = EffectsPlayer.SIZE_EXPLOSION;
			explosionMid.Scale = new Vector2(explodeScale);
			explosionMid.CenterSprite();
			explosionMid.Position = blockPos;
			explosionMid.Rotate(rotation);
			
			explosionTop = TextureCache.SpriteFromFile("game_atlas_explosion.png");
			explosionTop.Quad.S = EffectsPlayer.SIZE_EXPLOSION;
			explosionTop.Scale = new Vector2(explodeScale);
			explosionTop.CenterSprite();
			explosionTop.BlendMode = blend_Explosion;
			explosionTop.Position = blockPos;
			explosionTop.Rotate(rotation);
			
			explosionTop.BlendMode = blend_Explosion;
			explosionMid.BlendMode = blend_Explosion;
			
			// Only the bottom layer is tinted. The additive layers above brighten it.
			explosionBot.Color = colour;
			
			// Tracked so CleanUp can remove them. Every call adds three entries.
			explosions.Add (explosionBot);
			explosions.Add (explosionMid);
			explosions.Add (explosionTop);
			
			AddChild (explosionBot);
			AddChild (explosionMid);
			AddChild (explosionTop);
			
			Sequence explode = new Sequence();
			explode.Add(new TileAnimation(explosionTop,0,16,0.5f, false));
			explode.Add(new CallFunc(delegate {
				CleanUp();
			}));
			
			explosionTop.RunAction(explode);
			explosionBot.RunAction(new TileAnimation(explosionBot,0,16,0.5f, false));
			explosionMid.RunAction(new TileAnimation(explosionMid,0,16,0.5f, false));
		}
		
		/// <summary>
		/// Removes and clears every tracked explosion sprite, not only the one whose animation
		/// ended. For example, when ToggleScoreDisplay starts four explosions at once, the first to
		/// finish removes all twelve sprites. It then allows stat taps again.
		/// </summary>
		public void CleanUp ()
		{
			foreach (SpriteTile explosion in explosions)
			{
				// Passes true so each node is cleaned up as it leaves the scene.
				RemoveChild (explosion, true);
			}
			
			explosions.Clear ();
			
			buttonsSelectable = true;
		}
	}
}
