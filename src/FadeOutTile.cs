/*
 * Fades the alpha of the SpriteTile it runs on toward zero in steps of 0.01, one step every
 * duration/100 seconds, then stops once alpha reaches 0. The sprite is captured on the first
 * Update, so fading starts one frame later. setDuration sets the per-step interval directly.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
	public class FadeOutTile : ActionBase
	{
		SpriteTile sprite;
		
		float timer;

		bool reverse = false;
		
		float stepInterval = 1.0f;

			
		public FadeOutTile(float duration)
		{
			stepInterval = duration / 100;
		}
		
		public override void Run()
		{
			base.Run();
			Reset();
		}
		
		public override void Update(float dt)
		{
			base.Update(dt);
			
			timer += dt;

			if (sprite != null)
			{
				if (!reverse)
				{
					if (sprite.Color.A > 0.0f)
					{
						// This loop catches up after long frames. With a 1 s duration (0.01 s
						// steps), a 0.035 s frame removes 0.03 alpha and keeps 0.005 s for the
						// next frame.
						while (timer >= stepInterval)
						{
							sprite.Color.A -= 0.01f;
							timer -= stepInterval;
						}
					}
					else Stop();
				}
			}
			else
			{
				if (Target != null )
				{
					sprite = (SpriteTile)Target;
				}
			}
		}
		
		public void setDuration(float duration)
		{
			stepInterval = duration;
		}
		
		public void Reset()
		{
			timer = 0.0f;
		}

	}
}
