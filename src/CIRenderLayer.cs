/*
 * Groups scene-graph children so they can be paused and resumed together, and empties itself when
 * it leaves the scene. The static LAYER_ values order the layers from background bottom at -3 up
 * to floating score at 6.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix
{
	public class CIRenderLayer : Node
	{
		public static readonly int LAYER_BACKGROUND_BOTTOM = -3;
		public static readonly int LAYER_BACKGROUND_TOP = -2;
		public static readonly int LAYER_GAMEOBJECT_LOW = -1;
		public static readonly int LAYER_GAMEOBJECT_TOP = 0;
		public static readonly int LAYER_FOREGROUND_LOW = 1;
		public static readonly int LAYER_FOREGROUND_MID = 2;
		public static readonly int LAYER_FOREGROUND_TOP = 3;
		public static readonly int LAYER_HUD = 4;
		public static readonly int LAYER_EFFECTS = 5;
		public static readonly int LAYER_FLOATING_SCORE = 6;

		public CIRenderLayer() : base()
		{

		}

		public void OnPause()
		{
			foreach (Node child in Children)
			{
				child.PauseSchedulerAndActions();
			}
		}

		public void OnGameOver()
		{
			OnPause();
		}

		/// <summary>
		/// Reset only resumes the children and restores no other state.
		/// </summary>
		public void Reset()
		{
			OnResume();
		}

		public void OnResume()
		{
			foreach(Node child in Children)
			{
				child.ResumeSchedulerAndActions();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			RemoveAllChildren(true);
		}
	}
}
