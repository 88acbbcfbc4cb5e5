/*
 * Draws the in-game HUD as two rotated value labels, left and right. Behind each sits a faint
 * shadow caption whose text depends on the game type. Game events update the labels: moves, level,
 * timer and score. Score increases roll the left label upward over time through a scheduler
 * callback instead of jumping. Reset restores the default texts and stops any rolling. OnExit
 * removes all four labels from the render layer.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Math = System.Math;

namespace VelbeNix
{
	public class HUDLayer : CILayer
	{
		private Label label_Left;
		private Label label_Right;
		
		private Label label_ShadowLeft;
		private Label label_ShadowRight;
		
		private float fontScale = 0.5f;
		private FontMap myFontMap;
		
		private string leftDefault = "0";
		private string rightDefault = "1";
		
		// for incrementing score label smoothly till the correct score is reached
		int actualScore;
		/// <summary>
		/// Float so that fractional progress builds up between frames; actualScore is the target it
		/// rolls toward.
		/// </summary>
		float displayScore;
		/// <summary>
		/// Points per second added to displayScore while rolling.
		/// </summary>
		float rollingIncrement;
		/// <summary>
		/// Prevents UpdateRollingScore from being scheduled twice while a roll is in progress.
		/// </summary>
		bool scoreScheduled;
		
		public HUDLayer(GameScene game) : base(game)
		{
			myFontMap = TextureCache.GetFontMap ("font-Crystal.ttf");
			
			// The marathon default shows the stored high score and high level as the shadow text.
			switch(Game.gameType)
			{
				case GameType.Puzzle:
					AddShadowLabels("MOVES USED", "LIMIT");
					break;
				case GameType.Challenge:
					AddShadowLabels("999999", "TIME");
					break;
				default:
					AddShadowLabels( (UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_SCORE)).ToString(), (UserDefault.GetIntegerForKey(UserDefault.MARATHON_HIGH_LEVEL)).ToString());
					break;
			}
			
			// UpdateLabelLeft and UpdateLabelRight dereference the main labels, so these must
			// exist before SetDefaultLabelValues or Reset runs.
			AddMainLabels();
		}
		
		/// <summary>
		/// These defaults are what Reset writes back into the labels.
		/// </summary>
		public void SetDefaultLabelValues(string defaultLeft, string defaultRight)
		{
			leftDefault = defaultLeft;
			rightDefault = defaultRight;
			
			UpdateLabelLeft(leftDefault);
			UpdateLabelRight(rightDefault);
		}
		
		int GetIntegerLength(int number)
		{
			return number.ToString().Length;
		}
		
		public void AddMainLabels() {
			label_Left = new Label();
			label_Left.FontMap = myFontMap;
			label_Left.Position = new Vector2(80, 500);
			label_Left.Rotate(new Vector2(0,1));
			label_Left.Scale = new Vector2(fontScale);
			label_Left.Text = "0";
			
			label_Right = new Label();
			label_Right.FontMap = myFontMap;
			label_Right.Position = new Vector2(80, 653);
			label_Right.Rotate(new Vector2(0,1));
			label_Right.Scale = new Vector2(fontScale);
			label_Right.Text = "1";
			
			RenderLayer.AddChild(label_Right, CIRenderLayer.LAYER_HUD);
			RenderLayer.AddChild(label_Left, CIRenderLayer.LAYER_HUD);
		}

		public override void Reset ()
		{
			UpdateLabelLeft(leftDefault);
			UpdateLabelRight(rightDefault);
			UnscheduleAll();
			scoreScheduled = false;
			
			displayScore = 0f;
			actualScore = 0;
			rollingIncrement = 0.0f;
		}
		
		protected void UpdateLabelLeft(string newText)
		{
			label_Left.Text = newText;
			
			// The labels are rotated, so y runs along the text. Subtracting the scaled width makes
			// the text end at 540. For example, a width of 90 at scale 0.5 gives y = 495.
			float textWidth = label_Left.GetlContentLocalBounds().Size.X * fontScale;
			float newY = 540.00f - textWidth;
			
			label_Left.Position = new Vector2(80, newY);
		}
		
		protected void UpdateLabelRight(string newText)
		{
			label_Right.Text = newText;
			
			float textWidth = label_Right.GetlContentLocalBounds().Size.X * fontScale;
			float newY = 670.00f - textWidth;
			
			label_Right.Position = new Vector2(80, newY);
		}
		
		private void AddShadowLabels(string leftText, string rightText)
		{
			label_ShadowLeft = new Label();
			label_ShadowLeft.FontMap = myFontMap;
			// Width is estimated at 27 per character instead of measured. For example, "LIMIT" on
			// the right gives 670 - 135 = 535.
			int startY = 530 - (leftText.Length * 27);
			label_ShadowLeft.Position = new Vector2(80, startY);
			label_ShadowLeft.Rotate(new Vector2(0,1));
			label_ShadowLeft.Scale = new Vector2(0.48f);
			label_ShadowLeft.Text = leftText;
			label_ShadowLeft.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.1f);
			
			label_ShadowRight = new Label();
			label_ShadowRight.FontMap = myFontMap;
			startY = 670 - (rightText.Length * 27);
			label_ShadowRight.Position = new Vector2(80, startY);
			label_ShadowRight.Rotate(new Vector2(0,1));
			label_ShadowRight.Scale = new Vector2(0.48f);
			label_ShadowRight.Text = rightText;
			
			label_ShadowRight.Color = new Vector4(1.0f, 1.0f, 1.0f, 0.1f);
			
			RenderLayer.AddChild(label_ShadowLeft,CIRenderLayer.LAYER_HUD);
			RenderLayer.AddChild(label_ShadowRight,CIRenderLayer.LAYER_HUD);
		}
		
		public void UpdateRollingScore(float dt)
		{
			// For example, with rollingIncrement 100 and dt 0.5, displayScore goes from 0 to 50
			// and the label shows 50.
			displayScore += rollingIncrement * dt;
			
			if(displayScore < actualScore)
			{
				UpdateLabelLeft(((int)Math.Ceiling(displayScore)).ToString());
			}
			else
			{
				// Snaps to the exact target once it is reached or overshot, then stops the
				// callback.
				displayScore = actualScore;
				UpdateLabelLeft(actualScore.ToString());
				
				Scheduler.Instance.Unschedule(this, UpdateRollingScore);
				scoreScheduled = false;
			}
		}
		
		public void OnScoreIncreased(int newScore)
		{
			// Skips when the score already equals the displayed value.
			if(newScore != displayScore)
			{
				actualScore = newScore;
				// Dividing the gap by 3 makes any increase take about three seconds. If newScore
				// is below displayScore, the increment is negative and the first tick snaps
				// straight to the target.
				rollingIncrement = ( (actualScore - displayScore) / 3 );
				
				if(!scoreScheduled)
				{
					Scheduler.Instance.Schedule(this, UpdateRollingScore, 0f, false, 1);
					scoreScheduled = true;
				}
			}
		}
		
		public void OnLevelChanged(int newLevel)
		{
			UpdateLabelRight(newLevel.ToString());
		}
		
		public void OnTimerUpdate(string newTime)
		{
			UpdateLabelRight(newTime);
		}
		
		public void OnMovesChanged(int moves)
		{
			UpdateLabelLeft(moves.ToString());
		}
		
		public void OnScoreChanged(int newScore)
		{
			// During a roll, a higher score only moves the target; the rate stays unchanged.
			// Otherwise the label is set directly and displayScore is left as it was.
			if(displayScore < newScore && scoreScheduled)
			{
				actualScore = newScore;
			}
			else
			{
				UpdateLabelLeft(newScore.ToString());
			}
		}
		
		public override void OnExit ()
		{
			RenderLayer.RemoveChild(label_ShadowLeft, false);
			RenderLayer.RemoveChild(label_ShadowRight, false);
			
			RenderLayer.RemoveChild(label_Right, false);
			RenderLayer.RemoveChild(label_Left, false);
			
			base.OnExit();
		}
		
		/// <summary>
		/// Only the main labels are recolored; the shadows keep their faint white.
		/// </summary>
		public void SetLabelColor(bool isLeft, Vector4 color)
		{
			if(isLeft)
			{
				label_Left.Color = color;
			}
			else
			{
				label_Right.Color = color;
			}
		}
		
		~HUDLayer()
		{
			
		}
	}
}
