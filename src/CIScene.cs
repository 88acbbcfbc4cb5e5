using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Audio;

namespace VelbeNix
{
	public class CIScene : Scene
	{
		public Label versionLabel;
		
		public CIScene () : base()
		{
			// World units span the design resolution, centred on its midpoint, so the view covers
			// 0 to DESIGN_RESOLUTION.
			Camera2D.SetViewFromWidthAndCenter (CIConfig.DESIGN_RESOLUTION.X, CIConfig.DESIGN_RESOLUTION / 2);
		}
		
		public override void OnEnter ()
		{
			base.OnEnter ();
			
			// Polled every frame until this scene is the director's current scene.
			Scheduler.Instance.Schedule (this, CheckLoad, 0, false, 0);
		}
		
		public override void OnExit ()
		{
			// cleanup the debug label if it exists.
			if (versionLabel != null)
			{
				versionLabel.Cleanup ();
			}
			
			base.OnExit ();
		}
		
		public virtual void CacheSceneAssets ()
		{
		}
		
		private void CheckLoad (float dt)
		{
			// only check loading if this scene is running. There are instances where we load a scene
			// and destroy it before a view level is finished loading.
			if (Director.Instance.CurrentScene != this)
			{
				return;
			}
			
			// Unscheduled before OnSceneLoaded so that it runs only once.
			Scheduler.Instance.Unschedule (this, CheckLoad);
			
			OnSceneLoaded ();
		}
		
		public virtual void OnSceneLoaded ()
		{
		}

		public virtual void StartSceneAudio(Scene nextscene)
		{
			// Both branches end by playing slot 0 of BgmFiles. Game scenes first load a random
			// track, and other scenes load track 0.
			if (nextscene is GameScene)
			{
				// switch out the background music
				AudioCache.LoadRandomBgm ();
				AudioCache.PlayBgm (AudioCache.BgmFiles [0]);
			}
			else
			{
				AudioCache.LoadBgm(0);
				AudioCache.ResumeBgm ();
				AudioCache.PlayBgm (AudioCache.BgmFiles [0]);
			}
		}

		public void AddDebugLabel ()
		{
			versionLabel = new Label ();
			versionLabel.Color = Colors.White;
			versionLabel.Scale = new Vector2 (1.6f);
			// Placed 20 units in from the camera's bottom-left corner. Rotating by (0,1) turns it
			// a quarter turn, and order 100 draws it above the other children.
			versionLabel.Position = Camera.CalcBounds ().Min + 20.0f;
			versionLabel.Rotate (new Vector2 (0.0f, 1.0f));
			versionLabel.Text = CIConfig.VERSION;
			
			AddChild(versionLabel, 100);
		}
	}
}
