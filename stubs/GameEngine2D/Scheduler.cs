// Stand-in for the GameEngine2D Scheduler and ActionManager: per-frame update targets, scheduled functions with
// intervals, and running actions, each tied to a node and held back while that node's scheduler is paused.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public class Scheduler
	{
		class Entry
		{
			public Node Node;
			public DSchedulerFunc Func;	// null for an update target (Node.Update)
			public float Interval;
			public float Elapsed;
			public int Priority;
			public bool Removed;
		}

		static readonly Scheduler instance = new Scheduler ();
		readonly List<Entry> entries = new List<Entry> ();
		readonly object gate = new object ();

		public static Scheduler Instance { get { return instance; } }

		/// <summary>
		/// Calls target every interval seconds (every frame for 0) until it is unscheduled. The game's callers pass
		/// 0 or 1 as repeat and always unschedule the function themselves, so repeat only orders the calls.
		/// </summary>
		public void Schedule (Node node, DSchedulerFunc target, float interval, bool paused, int repeat = 0)
		{
			lock (gate) {
				foreach (Entry e in entries)
					if (!e.Removed && e.Node == node && e.Func != null && e.Func.Equals (target)) {
						e.Interval = interval;
						return;
					}
				entries.Add (new Entry { Node = node, Func = target, Interval = interval, Priority = repeat });
			}
		}

		public void Unschedule (Node node, DSchedulerFunc target)
		{
			lock (gate)
				foreach (Entry e in entries)
					if (e.Node == node && e.Func != null && e.Func.Equals (target))
						e.Removed = true;
		}

		public void ScheduleUpdateForTarget (Node node, int priority, bool paused)
		{
			lock (gate) {
				foreach (Entry e in entries)
					if (!e.Removed && e.Node == node && e.Func == null)
						return;
				entries.Add (new Entry { Node = node, Priority = priority });
			}
		}

		public void UnscheduleUpdateForTarget (Node node)
		{
			lock (gate)
				foreach (Entry e in entries)
					if (e.Node == node && e.Func == null)
						e.Removed = true;
		}

		internal void UnscheduleAll (Node node)
		{
			lock (gate)
				foreach (Entry e in entries)
					if (e.Node == node)
						e.Removed = true;
		}

		/// <summary>One frame: update targets and due functions, by priority, skipping paused nodes.</summary>
		internal void Update (float dt)
		{
			List<Entry> frame;
			lock (gate) {
				entries.RemoveAll (e => e.Removed);
				frame = entries.OrderBy (e => e.Priority).ToList ();
			}
			foreach (Entry e in frame) {
				if (e.Removed || e.Node.SchedulerPaused)
					continue;
				if (e.Func == null) {
					e.Node.Update (dt);
					continue;
				}
				e.Elapsed += dt;
				if (e.Elapsed >= e.Interval) {
					float elapsed = e.Elapsed;
					e.Elapsed = 0;
					e.Func (elapsed);
				}
			}
		}
	}

	public class ActionManager
	{
		static readonly ActionManager instance = new ActionManager ();
		readonly List<ActionBase> actions = new List<ActionBase> ();
		readonly object gate = new object ();

		public static ActionManager Instance { get { return instance; } }

		public void AddAction (ActionBase action, Node target)
		{
			lock (gate) {
				action.Target = target;
				if (!actions.Contains (action))
					actions.Add (action);
			}
		}

		internal List<ActionBase> ActionsOf (Node target)
		{
			lock (gate)
				return actions.Where (a => a.Target == target).ToList ();
		}

		/// <summary>One frame: every running action whose node is not paused steps once; stopped ones leave.</summary>
		internal void Update (float dt)
		{
			List<ActionBase> frame;
			lock (gate) {
				actions.RemoveAll (a => !a.IsRunning);
				frame = actions.ToList ();
			}
			foreach (ActionBase a in frame)
				if (a.IsRunning && !a.Target.SchedulerPaused)
					a.Update (dt);
		}
	}
}
