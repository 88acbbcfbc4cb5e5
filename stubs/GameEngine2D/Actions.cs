// Stand-in for the GameEngine2D actions: ActionBase (the base of the game's own actions), Sequence, DelayTime,
// CallFunc and the timed MoveTo, MoveBy, ScaleTo, RotateBy and TintTo, stepped once a frame by the ActionManager.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public abstract class ActionBase
	{
		public int Tag;
		public Node Target { get; internal set; }
		public bool IsRunning { get; private set; }

		public virtual void Run ()
		{
			IsRunning = true;
		}

		public virtual void Stop ()
		{
			IsRunning = false;
		}

		public virtual void Update (float dt)
		{
		}
	}

	/// <summary>Runs its actions one after the other on the sequence's target.</summary>
	public class Sequence : ActionBase
	{
		readonly List<ActionBase> actions = new List<ActionBase> ();
		int current;

		public void Add (ActionBase action)
		{
			actions.Add (action);
		}

		public override void Run ()
		{
			base.Run ();
			current = 0;
			StartCurrent ();
		}

		public override void Stop ()
		{
			if (IsRunning && current < actions.Count)
				actions [current].Stop ();
			base.Stop ();
		}

		void StartCurrent ()
		{
			if (current >= actions.Count)
				return;
			actions [current].Target = Target;
			actions [current].Run ();
		}

		public override void Update (float dt)
		{
			base.Update (dt);
			// Instant actions (CallFunc) and finished ones hand straight on within the same frame.
			while (IsRunning && current < actions.Count) {
				ActionBase a = actions [current];
				if (a.IsRunning)
					a.Update (dt);
				if (!IsRunning || a.IsRunning)
					return;
				dt = 0;
				current++;
				StartCurrent ();
			}
			if (IsRunning)
				Stop ();
		}
	}

	public class DelayTime : ActionBase
	{
		public float Duration;
		float elapsed;

		public DelayTime (float duration)
		{
			Duration = duration;
		}

		public override void Run ()
		{
			base.Run ();
			elapsed = 0;
		}

		public override void Update (float dt)
		{
			base.Update (dt);
			elapsed += dt;
			if (elapsed >= Duration)
				Stop ();
		}
	}

	public class CallFunc : ActionBase
	{
		readonly Action func;

		public CallFunc (Action func)
		{
			this.func = func;
		}

		public override void Update (float dt)
		{
			base.Update (dt);
			Stop ();
			func ();
		}
	}

	/// <summary>An action that moves a value from its start to its end over Duration seconds.</summary>
	public abstract class ActionTweenBase : ActionBase
	{
		public float Duration;
		float elapsed;

		protected ActionTweenBase (float duration)
		{
			Duration = duration;
		}

		public override void Run ()
		{
			base.Run ();
			elapsed = 0;
			Begin ();
		}

		public override void Update (float dt)
		{
			base.Update (dt);
			elapsed += dt;
			float t = Duration <= 0 ? 1 : System.Math.Min (1, elapsed / Duration);
			Step (t);
			if (t >= 1)
				Stop ();
		}

		protected abstract void Begin ();

		protected abstract void Step (float t);
	}

	public class MoveTo : ActionTweenBase
	{
		readonly Vector2 target;
		Vector2 start;

		public MoveTo (Vector2 target, float duration) : base (duration)
		{
			this.target = target;
		}

		protected override void Begin () { start = Target.Position; }
		protected override void Step (float t) { Target.Position = start + (target - start) * t; }
	}

	public class MoveBy : ActionTweenBase
	{
		readonly Vector2 delta;
		Vector2 start;

		public MoveBy (Vector2 target, float duration) : base (duration)
		{
			delta = target;
		}

		protected override void Begin () { start = Target.Position; }
		protected override void Step (float t) { Target.Position = start + delta * t; }
	}

	public class ScaleTo : ActionTweenBase
	{
		readonly Vector2 target;
		Vector2 start;

		public ScaleTo (Vector2 target, float duration) : base (duration)
		{
			this.target = target;
		}

		protected override void Begin () { start = Target.Scale; }
		protected override void Step (float t) { Target.Scale = start + (target - start) * t; }
	}

	/// <summary>Turns the target by the rotation given as a unit vector.</summary>
	public class RotateBy : ActionTweenBase
	{
		readonly float angle;
		float start;

		public RotateBy (Vector2 target, float duration) : base (duration)
		{
			angle = (float)System.Math.Atan2 (target.Y, target.X);
		}

		protected override void Begin () { start = Target.Angle; }
		protected override void Step (float t) { Target.Angle = start + angle * t; }
	}

	/// <summary>Blends the colour of a sprite, sprite list or label to the target colour.</summary>
	public class TintTo : ActionTweenBase
	{
		readonly Vector4 target;
		Vector4 start;

		public TintTo (Vector4 target, float duration) : base (duration)
		{
			this.target = target;
		}

		protected override void Begin () { start = ColorOf (Target); }

		protected override void Step (float t)
		{
			Vector4 c = start + (target - start) * t;
			if (Target is SpriteBase)
				((SpriteBase)Target).Color = c;
			else if (Target is SpriteList)
				((SpriteList)Target).Color = c;
			else if (Target is Label)
				((Label)Target).Color = c;
		}

		static Vector4 ColorOf (Node n)
		{
			if (n is SpriteBase)
				return ((SpriteBase)n).Color;
			if (n is SpriteList)
				return ((SpriteList)n).Color;
			if (n is Label)
				return ((Label)n).Color;
			return new Vector4 (1, 1, 1, 1);
		}
	}
}
