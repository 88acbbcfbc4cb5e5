/*
 * Shows the first splash image for 3 s, then replaces itself with SplashScreen2 without a fade.
 * Releasing a touch skips ahead. The constructor also initialises UserDefault and AudioCache and
 * loads the marathon scores, before any other scene in the shown code uses them. OnExit disposes
 * the splash texture and removes it from the texture cache.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace VelbeNix
{
	public class SplashScreen1 : CIScene
	{
		private SpriteTile sprite_Sony;
		private bool inTransition = false;
		private Sequence seq;
		
		public SplashScreen1 ()
		{
			UserDefault.init();
			AudioCache.init ();
			
			UserDefault.GetMarathonLocalScores();
			
			sprite_Sony = TextureCache.SpriteFromFile("splash_sony.png");
			sprite_Sony.Scale = new Vector2( 1.3f );
			sprite_Sony.Position = CIConfig.DESIGN_RESOLUTION / 2;
			AddChild( sprite_Sony );
			
			seq = new Sequence();
			seq.Add( new DelayTime(3) );
			seq.Add( new CallFunc( NextSceneFast ) );
			RunAction( seq );
			
			Scheduler.Instance.ScheduleUpdateForTarget( this, 0, false );
			RegisterDisposeOnExitRecursive();
		}
		
		public void NextScene()
		{
			inTransition = true;
			
			var fade = new TransitionSolidFade(new SplashScreen2());
			fade.Duration = 3.0f;
			Director.Instance.ReplaceScene(fade);
		}
		
		public void NextSceneFast()
		{
			Director.Instance.ReplaceScene(new SplashScreen2());
		}
		
		public override void OnExit()
		{
			sprite_Sony.TextureInfo.Dispose();
			TextureCache.RemoveCachedTexture("splash_sony.png");
			
			base.OnExit();
		}
		
		public override void Update(float dt)
		{
			base.Update( dt );
			
			// Touch is ignored once another scene is current, for example during the replace.
			if ( Director.Instance.CurrentScene != this ) return;
			
			Input2.TouchData touch00 = Input2.Touch00;
			if (touch00.Release && inTransition == false)
			{
				UnscheduleUpdate();
				// Stopping the timed sequence keeps its CallFunc from replacing the scene a second
				// time after a skip.
				StopAction(seq);
				this.NextSceneFast();
			}
		}
	}
}
