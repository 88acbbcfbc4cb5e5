// Stand-in for Sce.PlayStation.Core.Environment: Shell.Execute of a browser action prints "browser: <url>" on
// standard output; PersistentMemory is the device's empty legacy save image; SystemMemory.Dump prints the
// process's memory use.
using System;

namespace Sce.PlayStation.Core.Environment
{
	public static class Shell
	{
		public struct Action
		{
			public string Url;

			public static Action BrowserAction (string url)
			{
				return new Action { Url = url };
			}
		}

		public static void Execute (ref Action action)
		{
			Console.WriteLine ("browser: " + action.Url);
		}
	}

	public static class PersistentMemory
	{
		static readonly byte[] memory = new byte[65536];

		public static byte[] Read ()
		{
			return (byte[])memory.Clone ();
		}

	}

	public static class SystemMemory
	{
		public static void Dump ()
		{
			Console.WriteLine ("memory: " + GC.GetTotalMemory (false) + " bytes");
		}
	}
}
