/*
 * Starts the game by setting up the GameEngine2D director, starting the UI system on the
 * director's graphics context, and running the first splash screen, after which the director
 * drives the scenes. Two private helpers switch on the director's drawing and logging debug flags,
 * and start audio with a random background track.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;


namespace VelbeNix
{
	public class VelbeNixMain
	{
		public static void Main (string[] args)
		{
			Director.Initialize (500u, 400u, null);
			
			// set up the UI system
			UISystem.Initialize (Director.Instance.GL.Context);
			
			// start the scene with a splash screen
			Director.Instance.RunWithScene (new SplashScreen1 (), false);
		}
		
		/// <summary>
		/// Each OR adds one flag without clearing flags already set.
		/// </summary>
		private static void EnableDebug ()
		{
			Director.Instance.DebugFlags |= DebugFlags.DrawContentLocalBounds;
			Director.Instance.DebugFlags |= DebugFlags.DrawContentWorldBounds;
			Director.Instance.DebugFlags |= DebugFlags.DrawGrid;
			Director.Instance.DebugFlags |= DebugFlags.DrawPivot;
			Director.Instance.DebugFlags |= DebugFlags.DrawTransform;
			Director.Instance.DebugFlags |= DebugFlags.Log;
		}
		
		private static void DebugInitAudio ()
		{
			// Initialize audio and start playing music
			AudioCache.init ();
			AudioCache.LoadRandomBgm ();
			AudioCache.PlayBgm (AudioCache.BgmFiles [0]);
		}
	}
}
