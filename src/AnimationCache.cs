/*
 * Builds named animations from FrameCache transforms and stores each name only once. addAnimation
 * reads frames named frameName plus each index plus ".png", from startFrame to endFrame inclusive.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;

namespace VelbeNix
{
	public static class AnimationCache
	{
		public static Dictionary<string, TRS[]> dict_AnimationCache = new Dictionary<string, TRS[]>();
		
		public static void addAnimation(string frameName, string animationName, int startFrame, int endFrame)
		{
			// A name that is already stored is kept as it is, so a later call with other frames
			// has no effect.
			if(!dict_AnimationCache.ContainsKey(animationName))
			{
				List<TRS> frames = new List<TRS>();
				
				for(int i = startFrame; i <= endFrame; i++)
				{
					// For frameName "run" with frames 1 to 3 this reads "run1.png", "run2.png" and
					// "run3.png".
					frames.Add(FrameCache.frame_TRS[frameName + i + ".png"]);
				}
				
				dict_AnimationCache[animationName] = frames.ToArray();
			}
		}
	}
}
