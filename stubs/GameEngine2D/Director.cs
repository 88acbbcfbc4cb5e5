// Stand-in for the GameEngine2D Director, Scene, Camera2D and TransitionSolidFade: one current scene, replaced with
// OnExit/OnEnter; a transition scene is current for its Duration, then the next scene replaces it and enters; the
// camera maps the device's normalized touch positions to world points. RunWithScene(scene, false) hands the main
// loop to the device stand-in (StandIn.Device), which reads the run protocol on standard input.
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public interface ICamera
	{
		Bounds2 CalcBounds ();

		Vector2 GetTouchPos (int nth = 0, bool prev = false);
	}

	public class Camera2D : ICamera
	{
		Vector2 center;
		float width;

		public Camera2D ()
		{
			ImageRect viewport = Director.Instance.GL.Context.GetViewport ();
			width = viewport.Width;
			center = new Vector2 (viewport.Width / 2f, viewport.Height / 2f);
		}

		float AspectRatio {
			get {
				ImageRect viewport = Director.Instance.GL.Context.GetViewport ();
				return (float)viewport.Width / viewport.Height;
			}
		}

		Vector2 HalfSize { get { return new Vector2 (width / 2f, width / AspectRatio / 2f); } }

		/// <summary>The view spans width world units across the screen, centred on center; the height follows the screen's aspect.</summary>
		public void SetViewFromWidthAndCenter (float width, Vector2 center)
		{
			this.width = width;
			this.center = center;
		}

		public Bounds2 CalcBounds ()
		{
			return new Bounds2 (center - HalfSize, center + HalfSize);
		}

		/// <summary>Normalized screen position (-1..1, y up) to world.</summary>
		public Vector2 NormalizedToWorld (Vector2 p)
		{
			return center + p * HalfSize;
		}

		public Vector2 WorldToNormalized (Vector2 w)
		{
			return (w - center) / HalfSize;
		}

		public Vector2 GetTouchPos (int nth = 0, bool prev = false)
		{
			return NormalizedToWorld (prev ? Input2.Touch00.PreviousPos : Input2.Touch00.Pos);
		}
	}

	public class Scene : Node
	{
		readonly Camera2D camera = new Camera2D ();

		public Camera2D Camera2D { get { return camera; } }

		public override ICamera Camera { get { return camera; } }

		public Vector2 GetTouchPos (int nth = 0, bool prev = false)
		{
			return camera.GetTouchPos (nth, prev);
		}
	}

	/// <summary>Shows for its Duration, then the director puts the next scene in its place and enters it.</summary>
	public class TransitionScene : Scene
	{
		public float Duration = 1f;
		public Scene NextScene { get; private set; }
		float elapsed;

		public TransitionScene (Scene next_scene)
		{
			NextScene = next_scene;
		}

		public override ICamera Camera { get { return NextScene.Camera; } }

		public override void OnEnter ()
		{
			base.OnEnter ();
			elapsed = 0;
		}

		/// <summary>Returns true once the transition has run its Duration.</summary>
		internal bool Advance (float dt)
		{
			elapsed += dt;
			return elapsed >= Duration;
		}
	}

	/// <summary>Fades out to a solid colour and in on the next scene.</summary>
	public class TransitionSolidFade : TransitionScene
	{
		public TransitionSolidFade (Scene next_scene) : base (next_scene)
		{
		}
	}

	public class Director
	{
		public const float FrameTime = 1f / 60f;

		static Director instance;

		public static Director Instance { get { return instance; } }

		public GraphicsContextAlpha GL;
		public uint DebugFlags;
		public Scene CurrentScene { get; private set; }

		Director (GraphicsContext context)
		{
			GL = new GraphicsContextAlpha (context);
		}

		public static void Initialize (uint sprites_capacity = 500, uint draw_helpers_capacity = 400, GraphicsContext context = null)
		{
			instance = new Director (context ?? new GraphicsContext ());
		}

		/// <summary>Starts the first scene. Without manual_loop the device stand-in runs the main loop until its input ends.</summary>
		public void RunWithScene (Scene scene, bool manual_loop = false)
		{
			CurrentScene = scene;
			scene.OnEnter ();
			if (!manual_loop)
				StandIn.Device.RunMainLoop (Console.In, Console.Out);
		}

		public void ReplaceScene (Scene new_scene)
		{
			Scene old = CurrentScene;
			CurrentScene = new_scene;
			if (old != null) {
				old.OnExit ();
				old.Cleanup ();
			}
			new_scene.OnEnter ();
		}

		/// <summary>One frame of 1/60 s: work come due on the main loop, the scheduler, the actions, then a finished transition hands over.</summary>
		public void Update ()
		{
			StandIn.MainLoop.RunDue ();
			Scheduler.Instance.Update (FrameTime);
			ActionManager.Instance.Update (FrameTime);
			TransitionScene transition = CurrentScene as TransitionScene;
			if (transition != null && transition.Advance (FrameTime))
				ReplaceScene (transition.NextScene);
		}

		/// <summary>Walks the current scene calling Draw on every visible node; the stand-in draws nothing.</summary>
		public void Render ()
		{
			CurrentScene.DrawHierarchy ();
		}
	}
}
