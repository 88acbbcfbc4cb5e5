using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sce.PlayStation.HighLevel.GameEngine2D;
using StandIn;
using VelbeNix;
using Xunit;

namespace VelbeNix.Tests
{
	[CollectionDefinition ("game")]
	public class GameCollection : ICollectionFixture<Game>
	{
	}

	/// <summary>
	/// The game, started once per test run through VelbeNixMain.Main on the device stand-in (the game keeps its state
	/// in statics, as on the device), with its save file in a fresh folder. Tests then drive it with the run protocol.
	/// </summary>
	public class Game
	{
		public const string StartScript = "wait 5\nscreen\nwait 180\nscreen\ntap 640 450\nwait 2\nscreen\ntap 640 450\nwait 2\nscreen\nwait 150\ntap 640 450\nwait 2\nscreen\n";

		public readonly string StartOutput;
		public readonly string SaveFile;
		readonly TcpListener network;

		public Game ()
		{
			string repo = AppContext.BaseDirectory;
			while (!File.Exists (Path.Combine (repo, "VelbeNix.csproj")))
				repo = Path.GetDirectoryName (repo);
			Link ("/Application", Path.Combine (repo, "Application"));
			Link ("/Documents", Path.Combine (repo, "Documents"));
			string saves = Directory.CreateTempSubdirectory ("velbenix").FullName;
			SaveFile = Path.Combine (saves, "fileinfo.dat");
			CIFileIO.DATA_FILE_LOC = SaveFile;
			UserDefault.FILELOCATION = Path.Combine (saves, "ScoreStore.xml");
			Device.Paced = false;
			// The game's background workers must not wait for the test runner's busy pool threads.
			ThreadPool.SetMinThreads (16, 16);
			// The connectivity check asks this machine; it is online while the listener runs.
			TcpListener free = new TcpListener (IPAddress.Loopback, 0);
			free.Start ();
			network = new TcpListener ((IPEndPoint)free.LocalEndpoint);
			free.Stop ();
			Environment.SetEnvironmentVariable ("NETWORK_CHECK_ENDPOINT", network.LocalEndpoint.ToString ());
			StartOutput = Capture (() => {
				Console.SetIn (new StringReader (StartScript));
				VelbeNixMain.Main (new string[0]);
			});
		}

		static void Link (string path, string target)
		{
			Directory.CreateDirectory (target);
			FileInfo link = new FileInfo (path);
			if (link.LinkTarget != null && link.LinkTarget != target)
				link.Delete ();
			if (!Directory.Exists (path))
				File.CreateSymbolicLink (path, target);
		}

		/// <summary>All the game prints, its background workers included, from the start on.</summary>
		static readonly StringWriter printed = new StringWriter ();
		static readonly TextWriter console = TextWriter.Synchronized (printed);

		/// <summary>Runs the action; returns what was printed since the last capture ended.</summary>
		static string Capture (Action run)
		{
			// As on the device, the game's background workers report back on pool threads, not the test runner's.
			SynchronizationContext.SetSynchronizationContext (null);
			Console.SetOut (console);
			run ();
			lock (console) {
				string text = printed.ToString ();
				printed.GetStringBuilder ().Clear ();
				return text;
			}
		}

		/// <summary>Runs run-protocol lines; returns what they and the game printed.</summary>
		public string Run (string script)
		{
			return Capture (() => {
				foreach (string line in script.Split ('\n'))
					Device.Execute (line, Console.Out);
			});
		}

		public void Online (bool online)
		{
			if (online)
				network.Start ();
			else
				network.Stop ();
		}

		/// <summary>Runs frames with a little real time each, for the game's background workers; returns all that was printed.</summary>
		public string Idle (int frames)
		{
			string output = "";
			for (int i = 0; i < frames; i++) {
				Thread.Sleep (2);
				output += Run ("wait 1");
			}
			return output + Run ("screen");
		}

		/// <summary>Runs frames (a little real time each) until the screen shows the text; returns all that was printed.</summary>
		public string WaitFor (string text, int frames = 300)
		{
			string output = "", screen = "";
			for (int i = 0; i < frames && !screen.Contains (text); i++) {
				screen = Idle (1);
				output += screen;
			}
			Assert.Contains (text, screen);
			return output;
		}

		/// <summary>Replaces the current scene and lets it run a few frames.</summary>
		public void Show (Scene scene, int frames = 5)
		{
			Director.Instance.ReplaceScene (scene);
			Run ("wait " + frames);
		}

		/// <summary>Starts a game through the loading screen, as the menus do, and lets the grid fill; the drops are seeded, so a random row cannot end a timed level early.</summary>
		public GameScene Play (GameType type, int level = 1)
		{
			CIConfig.RANDOM = new Random (1);
			Show (new LoadingScreen (new GameScene (type, level), 1f), 600);
			return Assert.IsType<GameScene> (Director.Instance.CurrentScene);
		}

		/// <summary>Runs frames until the condition holds (at most the given number).</summary>
		public void RunUntil (Func<bool> done, int frames)
		{
			for (int i = 0; i < frames && !done (); i++)
				Run ("wait 1");
			Assert.True (done ());
		}

		/// <summary>The grid's settled blocks that a tap can pop (preset static blocks left out).</summary>
		public static IceBlock[] Stopped (GameScene scene)
		{
			return scene.GridLayer.iceBlocks.Cast<IceBlock> ().Where (b => b.State == BlockState.Stopped && !b.IsStatic).ToArray ();
		}

		/// <summary>Runs the game until it is over (at most the given frames), then lets the game-over dialog reveal itself.</summary>
		public string UntilGameOver (GameScene scene, int frames)
		{
			RunUntil (() => scene.State == GameState.GameOver, frames);
			return Run ("wait 600\nscreen");
		}

		/// <summary>The bottom block of the fullest grid row: with every block given one colour, a cluster as long as the row.</summary>
		public static IceBlock FullestRow (IceBlock[] blocks)
		{
			return blocks.GroupBy (b => b.GridLocation.Y).OrderByDescending (row => row.Count ()).First ().OrderBy (b => b.GridLocation.X).First ();
		}

		/// <summary>The run protocol's tap on a grid block.</summary>
		public static string Tap (IceBlock block)
		{
			return "tap " + (int)block.Position.X + " " + (int)block.Position.Y;
		}

		/// <summary>The lines of the last `screen` listing in the output that contain the text.</summary>
		public static string[] Lines (string output, string text)
		{
			string last = output.Substring (output.LastIndexOf ("scene ", StringComparison.Ordinal));
			return last.Split ('\n').Where (l => l.Contains (text)).ToArray ();
		}
	}
}
