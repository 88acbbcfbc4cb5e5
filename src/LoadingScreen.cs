/*
 * Shows a loading screen between two scenes. OnEnter draws a centred sprite and a "Loading" label
 * that fades in after half a second. Once the scene is loaded, OnSceneLoaded runs a timed
 * sequence: after 0.5 s, EmptyTextureCache tears down the UI, audio and textures; after another
 * 0.5 s, LoadNextScene prepares the next scene and replaces this one. OnExit stops any of these
 * steps still pending.
 */
namespace VelbeNix
{
	using System;
	// PlayStation
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Audio;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Imaging;
	
	// HighLevel UI
	using Sce.PlayStation.HighLevel.UI;
	using Sce.PlayStation.HighLevel.GameEngine2D;
	using Sce.PlayStation.HighLevel.GameEngine2D.Base;
	using Label = Sce.PlayStation.HighLevel.GameEngine2D.Label;

	/*!
	* @class LoadingScreen
	* @discussion Defines the LoadingScreen.
	*/
	public class LoadingScreen : CIScene
	{
		CIScene nextscene;
		float fadeInDuration;
		Label label_Loading;
		
		public LoadingScreen(CIScene nextscene, float fadeInDuration)
		{
			this.nextscene = nextscene;
			this.fadeInDuration = fadeInDuration;
		}
		
		/// <summary>
		/// Shuts down UISystem and all audio before disposing cached textures; LoadNextScene has to
		/// follow, since it is what initialises UISystem again.
		/// </summary>
		public void EmptyTextureCache()
		{
			UISystem.Terminate();
			AudioCache.StopAllEffects();
			AudioCache.StopBgm();
			AudioCache.DisposeAllEffects();
			AudioCache.DisposeAllBgm();
			AudioCache.LogContents();
			TextureCache.DisposeAllTextures(false);
		}
		
		/// <summary>
		/// Runs after EmptyTextureCache in the load sequence, so the next scene caches its assets
		/// into emptied caches before it is shown through a 3-second solid fade.
		/// </summary>
		public void LoadNextScene()
		{
			nextscene.CacheSceneAssets();
			nextscene.StartSceneAudio(nextscene);
			UISystem.Initialize(Director.Instance.GL.Context);
			Director.Instance.ReplaceScene(new TransitionSolidFade(nextscene){ Duration = 3 });
		}
		
		public override void OnEnter ()
		{
			base.OnEnter();
			
			//A background to goto for loading
			FrameCache.addSpriteFramesWithFile("loading_spritesheet", true);
			SpriteUV sprite_Loading = TextureCache.createWithSpriteFrameName("new-loading.png");
			
			sprite_Loading.CenterSprite();
			this.AddChild(sprite_Loading);
			//Label
			FontMap font_LoadingOne = TextureCache.GetFontMap("font-Crystal.ttf");
			label_Loading = new Label();
			label_Loading.FontMap = font_LoadingOne;
			label_Loading.Scale = new Vector2(0.48f);
			label_Loading.Text = "Loading";
			label_Loading.Rotate(new Vector2(0, 1));
			this.AddChild(label_Loading);
			
			sprite_Loading.Position = new Vector2 (CIConfig.DESIGN_RESOLUTION.X / 2.0f - 80, CIConfig.DESIGN_RESOLUTION.Y / 2.0f);
			// The label is turned a quarter turn, so half its unscaled width times the 0.48 scale
			// is subtracted from the vertical centre to centre it along Y.
			label_Loading.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2.0f + 180, CIConfig.DESIGN_RESOLUTION.Y / 2.0f - (label_Loading.GetlContentLocalBounds().Size.X / 2) * 0.48f);
			// Alpha starts at zero so the FadeIn, which runs after the 0.5 s delay, brings the
			// label up from invisible.
			label_Loading.Color.A = 0.0f;
			
			Sequence fadeInSeq = new Sequence ();
			fadeInSeq.Add (new DelayTime (0.5f));
			fadeInSeq.Add (new FadeIn (1.0f));
			label_Loading.RunAction (fadeInSeq);
			
			RegisterDisposeOnExitRecursive ();
		}
		
		public override void OnSceneLoaded ()
		{
			// FIRST PART UNLOADS EVERYTHING
			Sequence loadSeq = new Sequence ();
			loadSeq.Add (new DelayTime (0.5f));
			loadSeq.Add (new CallFunc (EmptyTextureCache));
			
			// THEN CALLS LOADER AND PREPARES NEW SCENE
			loadSeq.Add (new DelayTime (0.5f));
			loadSeq.Add (new CallFunc (LoadNextScene));
			this.RunAction(loadSeq);
		}
		
		public override void OnExit()
		{
			// Stopping the actions keeps a pending CallFunc from running EmptyTextureCache or
			// LoadNextScene after this scene has left.
			this.StopAllActions();
			base.OnExit();
		}
	}
}
