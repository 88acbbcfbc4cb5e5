// Stand-in for the GameEngine2D node tree (Sce.PlayStation.HighLevel.GameEngine2D.Node): children kept in draw order,
// local transforms (Position, Rotation as a unit vector, Scale, Pivot), world transforms, content bounds and
// point-inside tests, enter/exit with dispose-on-exit, and the node's share of the Scheduler and ActionManager.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public delegate void DSchedulerFunc (float dt);

	public static class DebugFlags
	{
		public const uint DrawGrid = 1;
		public const uint DrawContentWorldBounds = 2;
		public const uint DrawContentLocalBounds = 4;
		public const uint DrawTransform = 8;
		public const uint DrawPivot = 16;
		public const uint Log = 32;
	}

	public class Node : IDisposable
	{
		readonly List<Node> children = new List<Node> ();
		List<IDisposable> disposeOnExit;
		bool disposeOnExitRecursive;

		public Node Parent { get; private set; }
		public int Order { get; private set; }
		public bool IsRunning { get; private set; }
		public bool SchedulerPaused { get; private set; }

		public Vector2 Position;
		public Vector2 Scale = new Vector2 (1);
		/// <summary>The rotation as the unit vector (cos a, sin a).</summary>
		public Vector2 Rotation = new Vector2 (1, 0);
		/// <summary>The local point that rotation and scale turn around.</summary>
		public Vector2 Pivot;
		public bool Visible = true;

		public List<Node> Children { get { return children; } }

		public float Angle {
			get { return (float)System.Math.Atan2 (Rotation.Y, Rotation.X); }
			set { Rotation = new Vector2 ((float)System.Math.Cos (value), (float)System.Math.Sin (value)); }
		}

		/// <summary>The camera of the scene this node is in, else of the current scene.</summary>
		public virtual ICamera Camera {
			get {
				for (Node n = this; n != null; n = n.Parent)
					if (n is Scene)
						return ((Scene)n).Camera;
				return Director.Instance.CurrentScene == null ? null : Director.Instance.CurrentScene.Camera;
			}
		}

		public void Rotate (Vector2 rotation)
		{
			Rotation = new Vector2 (Rotation.X * rotation.X - Rotation.Y * rotation.Y, Rotation.X * rotation.Y + Rotation.Y * rotation.X);
		}

		public void Rotate (float angle)
		{
			Rotate (new Vector2 ((float)System.Math.Cos (angle), (float)System.Math.Sin (angle)));
		}

		#region tree

		public virtual void AddChild (Node child, int order = 0)
		{
			if (child.Parent != null)
				child.Parent.RemoveChild (child, false);
			child.Parent = this;
			child.Order = order;
			int i = children.Count;
			while (i > 0 && children [i - 1].Order > order)
				i--;
			children.Insert (i, child);
			if (IsRunning)
				child.OnEnter ();
		}

		public virtual void RemoveChild (Node child, bool do_cleanup)
		{
			if (child == null || child.Parent != this)
				return;
			if (child.IsRunning)
				child.OnExit ();
			if (do_cleanup)
				child.Cleanup ();
			children.Remove (child);
			child.Parent = null;
		}

		public void RemoveAllChildren (bool do_cleanup)
		{
			foreach (Node child in children.ToArray ())
				RemoveChild (child, do_cleanup);
		}

		public virtual void OnEnter ()
		{
			IsRunning = true;
			foreach (Node child in children.ToArray ())
				child.OnEnter ();
			ResumeSchedulerAndActions ();
		}

		public virtual void OnExit ()
		{
			foreach (Node child in children.ToArray ())
				child.OnExit ();
			PauseSchedulerAndActions ();
			IsRunning = false;
			if (disposeOnExitRecursive) {
				disposeOnExitRecursive = false;
				foreach (Node n in Subtree ())
					n.Dispose ();
			}
			if (disposeOnExit != null) {
				foreach (IDisposable d in disposeOnExit)
					d.Dispose ();
				disposeOnExit = null;
			}
		}

		/// <summary>Stops every action and scheduled function of this node and its descendants.</summary>
		public void Cleanup ()
		{
			foreach (Node n in Subtree ()) {
				n.StopAllActions ();
				n.UnscheduleAll ();
			}
		}

		public void RegisterDisposeOnExit (IDisposable disposable)
		{
			if (disposeOnExit == null)
				disposeOnExit = new List<IDisposable> ();
			disposeOnExit.Add (disposable);
		}

		public void RegisterDisposeOnExitRecursive ()
		{
			disposeOnExitRecursive = true;
		}

		public virtual void Dispose ()
		{
		}

		/// <summary>This node and all below it, parents first.</summary>
		public List<Node> Subtree ()
		{
			List<Node> all = new List<Node> { this };
			for (int i = 0; i < all.Count; i++)
				all.AddRange (all [i].children);
			return all;
		}

		#endregion

		#region transforms and bounds

		public Matrix3 GetTransform ()
		{
			return Matrix3.Translation (Position + Pivot) * Matrix3.Rotation (Rotation) * Matrix3.Scale (Scale) * Matrix3.Translation (-Pivot);
		}

		public Matrix3 GetWorldTransform ()
		{
			Matrix3 m = GetTransform ();
			for (Node n = Parent; n != null; n = n.Parent)
				m = n.GetTransform () * m;
			return m;
		}

		public Vector2 WorldToLocal (Vector2 p)
		{
			return GetWorldTransform ().Inverse ().TransformPoint (p);
		}

		/// <summary>The node's drawn area in its own coordinates; a plain node has none.</summary>
		public virtual Bounds2 GetlContentLocalBounds ()
		{
			return new Bounds2 (new Vector2 (0));
		}

		public bool GetlContentLocalBounds (ref Bounds2 bounds)
		{
			bounds = GetlContentLocalBounds ();
			return true;
		}

		public bool GetContentWorldBounds (ref Bounds2 bounds)
		{
			Bounds2 local = GetlContentLocalBounds ();
			Matrix3 m = GetWorldTransform ();
			Vector2[] corners = { m.TransformPoint (local.Point00), m.TransformPoint (local.Point01), m.TransformPoint (local.Point10), m.TransformPoint (local.Point11) };
			bounds = new Bounds2 (corners [0]);
			foreach (Vector2 c in corners) {
				bounds.Min = new Vector2 (System.Math.Min (bounds.Min.X, c.X), System.Math.Min (bounds.Min.Y, c.Y));
				bounds.Max = new Vector2 (System.Math.Max (bounds.Max.X, c.X), System.Math.Max (bounds.Max.Y, c.Y));
			}
			return true;
		}

		public bool IsWorldPointInsideContentLocalBounds (Vector2 world_position)
		{
			return GetlContentLocalBounds ().IsInside (WorldToLocal (world_position));
		}

		#endregion

		#region drawing

		public virtual void Draw ()
		{
		}

		/// <summary>Draws this node, then its children in order, if visible.</summary>
		public void DrawHierarchy ()
		{
			if (!Visible)
				return;
			Draw ();
			foreach (Node child in children.ToArray ())
				child.DrawHierarchy ();
		}

		#endregion

		#region scheduler and actions

		public virtual void Update (float dt)
		{
		}

		public void PauseSchedulerAndActions ()
		{
			SchedulerPaused = true;
		}

		public void ResumeSchedulerAndActions ()
		{
			SchedulerPaused = false;
		}

		public void Schedule (DSchedulerFunc func, int priority = 0)
		{
			Scheduler.Instance.Schedule (this, func, 0, false, priority);
		}

		public void ScheduleInterval (DSchedulerFunc func, float interval, int priority = 0)
		{
			Scheduler.Instance.Schedule (this, func, interval, false, priority);
		}

		public void Unschedule (DSchedulerFunc func)
		{
			Scheduler.Instance.Unschedule (this, func);
		}

		public void UnscheduleAll ()
		{
			Scheduler.Instance.UnscheduleAll (this);
		}

		public void ScheduleUpdate (int priority = 0)
		{
			Scheduler.Instance.ScheduleUpdateForTarget (this, priority, false);
		}

		public void UnscheduleUpdate ()
		{
			Scheduler.Instance.UnscheduleUpdateForTarget (this);
		}

		public void RunAction (ActionBase action)
		{
			ActionManager.Instance.AddAction (action, this);
			action.Run ();
		}

		public void StopAction (ActionBase action)
		{
			if (action.Target == this)
				action.Stop ();
		}

		public void StopActionByTag (int tag)
		{
			foreach (ActionBase a in ActionManager.Instance.ActionsOf (this))
				if (a.Tag == tag)
					a.Stop ();
		}

		public void StopAllActions ()
		{
			foreach (ActionBase a in ActionManager.Instance.ActionsOf (this))
				a.Stop ();
		}

		public int NumRunningActions ()
		{
			int n = 0;
			foreach (ActionBase a in ActionManager.Instance.ActionsOf (this))
				if (a.IsRunning)
					n++;
			return n;
		}

		#endregion
	}
}
