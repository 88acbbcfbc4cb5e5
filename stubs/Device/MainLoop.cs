// Part of the device stand-in: work handed back to the game's main loop a number of frames later. The network
// stand-ins answer through it, a few frames after a request, as a server reached over the network would.
using System;
using System.Collections.Generic;

namespace StandIn
{
	public static class MainLoop
	{
		static readonly List<KeyValuePair<long, Action>> posted = new List<KeyValuePair<long, Action>> ();
		static long frame;

		public static void Post (Action action, int frames)
		{
			lock (posted)
				posted.Add (new KeyValuePair<long, Action> (frame + frames, action));
		}

		/// <summary>Called by the director at the start of every frame: runs what has come due.</summary>
		public static void RunDue ()
		{
			List<Action> due = new List<Action> ();
			lock (posted) {
				frame++;
				foreach (KeyValuePair<long, Action> p in posted)
					if (p.Key <= frame)
						due.Add (p.Value);
				posted.RemoveAll (p => p.Key <= frame);
			}
			foreach (Action action in due)
				action ();
		}
	}
}
