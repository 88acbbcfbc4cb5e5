/*
 * Tints a SpriteList from white toward a target colour. Each Update steps the colour down by a
 * share of the difference and stops once every component is at or below the target. For example,
 * going to (0,0,0,1) over 2 s with dt 0.5 gives diff (1,1,1,0), so each step takes 0.25 off red,
 * green and blue, and it stops after four updates.
 */
namespace VelbeNix
{
	// Playstation Library
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Input;
	
	// Highlevel 2d GameEngine
	using Sce.PlayStation.HighLevel.GameEngine2D;
	using Sce.PlayStation.HighLevel.GameEngine2D.Base;
	using Sce.PlayStation.HighLevel.UI;

	/*!
	* @class SpriteListTintTo
	* @discussion	The color of the sprite.
	*/
	public class SpriteListTintTo : ActionBase
	{
		private Vector4	targetColour;
		private Vector4 diff;
		private float	duration;
		private Vector4 currentColour = new Vector4(1, 1, 1, 1);
		
		public SpriteListTintTo (Vector4 targetColour, float duration)
		{
			this.duration = duration;
			this.targetColour = targetColour;
			// The difference is always taken from white, whatever colour the sprite list had
			// before.
			this.diff = currentColour - targetColour;
		}
		
		public void Reset()
		{
			currentColour = new Vector4 (1, 1, 1, 1);
			targetColour  = new Vector4 (0, 0, 0, 1);
			diff          = new Vector4 (0, 0, 0, 1);
			duration      = 0;
		}
		
		public override void Run ()
		{
			base.Run ();
		}
		
		public override void Stop ()
		{
			base.Stop();
		}
		
		public override void Update (float dt)
		{
			base.Update (dt);
			// duration/dt is the number of frames in the tint, so each frame subtracts that
			// fraction of diff.
			currentColour -= diff/(duration/dt);
			((SpriteList)base.Target).Color = currentColour;
			
			if(currentColour.X <= targetColour.X &&
				currentColour.Y <= targetColour.Y &&
				currentColour.Z <= targetColour.Z &&
				currentColour.W <= targetColour.W)
				Stop();
		}
	}
}
