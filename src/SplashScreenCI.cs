/*
 * Shows a centred splash image and, once it is the current scene, runs a timed sequence: wait 2 s,
 * load the hit sound effects and cache the menu's assets, wait 1 s, then fade to the menu over 2
 * s. A touch release after caching skips straight to the menu without the fade.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
	public class SplashScreenCI : CIScene
	{
		SpriteTile sprite_Splash;
		bool inTransition;
		Sequence seq;
		bool sequenceStarted;
		bool assetsCached;

		CIScene nextScene;

		public SplashScreenCI () : base ()
		{
			nextScene = new MenuScreen(true);

			sprite_Splash = TextureCache.SpriteFromFile("splash_screen.png");
			sprite_Splash.Position = CIConfig.DESIGN_RESOLUTION * 0.5f;
			AddChild (sprite_Splash);

			seq = new Sequence ();
			seq.Add (new DelayTime (2f));
			seq.Add (new CallFunc(this.RunLoadAction));
			seq.Add (new DelayTime (1f));
			seq.Add (new CallFunc(this.NextScene));

			Scheduler.Instance.ScheduleUpdateForTarget (this, 0, false);

			RegisterDisposeOnExitRecursive ();
		}

		public void NextScene()
		{
			inTransition = true;

			TransitionSolidFade transition = new TransitionSolidFade (nextScene);
			transition.Duration = 2f;
			Director.Instance.ReplaceScene (transition);
		}
		
		public void NextSceneFast()
		{
			StopAction (seq);
			Director.Instance.ReplaceScene (nextScene);
		}
		
		public override void OnExit()
		{
			// Frees the splash texture and its cache entry so the image does not outlive this
			// scene.
			sprite_Splash.TextureInfo.Dispose();
			TextureCache.RemoveCachedTexture("splash_screen.png");

			base.OnExit ();
		}

		private void RunLoadAction()
		{
			AudioCache.LoadEffect("cube-hit1.wav");
			AudioCache.LoadEffect("cube-hit2.wav");
			AudioCache.LoadEffect("cube-hit3.wav");
			AudioCache.LoadEffect("cube-hit4.wav");
			AudioCache.LoadEffect("cube-hit5.wav");

			nextScene.CacheSceneAssets ();
			
			assetsCached = true;
		}


		public override void Update(float dt)
		{
			base.Update (dt);

			// The sequence starts only once this scene is actually current. The starting frame
			// returns early, so touches are read from the next frame on.
			if(Director.Instance.CurrentScene != this)
				return;

			if(!sequenceStarted)
			{
				RunAction(seq);
				sequenceStarted = true;
				return;
			}
			else
			{
				if(!assetsCached)
					return;
			}
			
			Input2.TouchData touch = Input2.Touch00;

			// inTransition keeps a tap during the fade from starting a second scene replacement.
			if(touch.Release && !inTransition)
			{
				UnscheduleUpdate();
				NextSceneFast ();
			}
			
		}
		
	}

}
