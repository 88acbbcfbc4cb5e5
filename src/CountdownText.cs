/*
 * Shows a red, rotated countdown number beside an ice block and plays a tick sound that grows
 * louder with each change of the shown second. StartCountdown or StartCountUp stores the target
 * block and time, places the label and schedules Update each frame. Update moves loopTime by the
 * frame time, rounds it up to whole seconds, ticks on each change, shows the hurry reward at 5 and
 * starts the game-over sequence at 0 or below. StopCountdown unschedules, hides the label and
 * restores the defaults of 10.
 */
namespace VelbeNix
{
	using System;
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Environment;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Input;
	using Sce.PlayStation.HighLevel.GameEngine2D;
	using Sce.PlayStation.HighLevel.GameEngine2D.Base;
	using Math = System.Math;
	
	public class CountdownText : Node
	{
		public CountdownText (GameScene game, int colNum)
		{
			this.game = game;
			// Stored one higher because it forms the tick sound's file name: column 0 plays
			// "tick1.wav".
			this.colNum = colNum + 1;
			
			FontMap crystalFont = TextureCache.GetFontMap ("font-Crystal.ttf");
			label_Countdown = new Label ();
			label_Countdown.FontMap = crystalFont;
			label_Countdown.Color = Colors.Red;
			label_Countdown.Text = "10";
			label_Countdown.Scale = new Vector2(labelScale);
			
			// Turns the label by a quarter turn, which is why UpdatePosition offsets X by the
			// character height and Y by the text width.
			label_Countdown.Rotate(new Vector2(0f,1f));
			
			AddChild (label_Countdown);
			RegisterDisposeOnExitRecursive ();
		}

		public void Reset ()
		{
			StopCountdown();
		}

		private float loopTime = 10;
		private float labelScale = 0.7f;
		private Label label_Countdown;
		private int timer = 10;
		private int previousTimeDigits;
		private float vol;
		private int colNum;
		private int priorTime;
		private bool countUp;
		private GameScene game;

		private IceBlock targetBlock;
		/// <summary>
		/// The count runs from the time argument, which also sets the starting text width.
		/// </summary>
		public void StartCountdown (IceBlock targetBlock, int time)
		{
			this.targetBlock = targetBlock;
			timer = time;
			loopTime = time;
			previousTimeDigits = GetIntegerLength (time);
			// Needs targetBlock already set, so the assignment above must come first.
			UpdatePosition ();
			label_Countdown.Visible = true;

			ScheduleUpdate (1);
		}

		public void StartCountUp(IceBlock target, int time) {
			countUp = true;
			StartCountdown ( target,  time);
		}

		public void StopCountdown ()
		{
			StopAllActions ();
			UnscheduleAll ();
			label_Countdown.Visible = false;
			timer = 10;
			loopTime = 10;
			vol = 0;
			targetBlock=null;
		}

		public void StopCountUp() { 
			countUp = false;
			StopCountdown ();
		}

		int GetIntegerLength (int number)
		{
			return number.ToString ().Length;
		}

		public void UpdatePosition ()
		{
			// Scaled local width of the current text, used to centre the rotated number along the
			// node's Y axis.
			float maxX = label_Countdown.GetlContentLocalBounds ().Point11.X * labelScale;
			label_Countdown.Position = new Vector2 (
				label_Countdown.CharWorldHeight/2f*labelScale, -maxX/2f);
			// Dereferences targetBlock, so this only works between StartCountdown and
			// StopCountdown, which clears it.
			Position = new Vector2 (targetBlock.getSpriteX(), targetBlock.Position.Y);
		}

		public override void Update (float dt)
		{
			if (SchedulerPaused)
				return;
			if (!countUp) {
				loopTime -= dt;
			} else {
				loopTime += dt;
			}

			// Rounding up keeps a number showing until the time is spent: 9.2 shows 10, 0.3 shows
			// 1, and 0 appears only once loopTime reaches 0.
			timer = (int)Math.Ceiling (loopTime);
			if (priorTime != timer) {
				// Volume grows by 0.1 per tick; StopCountdown sets it back to quiet.
				vol = vol + .1f;
				AudioCache.PlayEffect ("tick"+colNum+".wav");
				AudioCache.SetEffectVolume ("tick"+colNum+".wav", vol);
				priorTime=timer;
			}

			if (timer == 5) {
				game.rewardText.PlayRewardText (RewardText.RewardWord.Hurry, true);
			}

			label_Countdown.Text = String.Format ("{0}", timer);
			UpdatePosition ();

			if (timer <= 0) {
				// Unscheduling first makes the game-over sequence start once rather than on every
				// later frame.
				UnscheduleAll ();
				game.GridLayer.RunGameOverSequence (false);

			}
		}
	}
}
