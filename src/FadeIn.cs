/*
 * Defines a Fade subclass that passes its duration and false to Fade's constructor.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix
{
	public class FadeIn : Fade
	{
		public FadeIn(float duration) : base(duration ,false){}

	}

}
