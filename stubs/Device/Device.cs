// The device stand-in: the PlayStation Mobile device's main loop, screen and touch panel. It runs the game one frame of
// 1/60 s at a time and takes the run protocol (see README.md) line by line: wait, tap, down/move/up, type, screen.
// Touch points are world points of the current scene's camera; `screen` lists what the frame shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using Label = Sce.PlayStation.HighLevel.GameEngine2D.Label;
using Scene = Sce.PlayStation.HighLevel.GameEngine2D.Scene;

namespace StandIn
{
	public static class Device
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static TouchStatus pending = TouchStatus.None;
		static Vector2 fingerWorld;
		static bool fingerDown;
		static readonly Stopwatch clock = new Stopwatch ();
		static long framesPaced;
		static readonly Dictionary<string, Dictionary<string, string>> frameNames = new Dictionary<string, Dictionary<string, string>> ();

		/// <summary>Where the device keeps the game's textures, for naming the frames of UI images.</summary>
		const string TextureFolder = "/Application/Resources/Textures/";

		/// <summary>Whether the main loop keeps to real time (60 frames a second); tests turn it off.</summary>
		public static bool Paced = true;

		/// <summary>Runs the protocol until the input ends.</summary>
		public static void RunMainLoop (TextReader input, TextWriter output)
		{
			clock.Start ();
			string line;
			while ((line = input.ReadLine ()) != null)
				Execute (line, output, Paced);
			output.Flush ();
		}

		/// <summary>Carries out one command line of the run protocol.</summary>
		public static void Execute (string line, TextWriter output, bool paced = false)
		{
			line = line.Trim ();
			if (line.Length == 0 || line.StartsWith ("#"))
				return;
			string[] words = line.Split ((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			string rest = words.Length > 1 ? words [1] : "";
			switch (words [0]) {
			case "wait":
				Wait (int.Parse (rest, Inv), paced);
				break;
			case "tap":
				Tap (Point (rest), paced);
				break;
			case "down":
				Down (Point (rest), paced);
				break;
			case "move":
				Move (Point (rest), paced);
				break;
			case "up":
				Up (Point (rest), paced);
				break;
			case "type":
				if (!UISystem.TypeText (rest))
					output.WriteLine ("type: no text field on screen");
				break;
			case "screen":
				output.Write (Screen ());
				break;
			default:
				output.WriteLine ("unknown command: " + line);
				break;
			}
			output.Flush ();
		}

		static Vector2 Point (string text)
		{
			string[] xy = text.Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
			return new Vector2 (float.Parse (xy [0], Inv), float.Parse (xy [1], Inv));
		}

		public static void Wait (int frames, bool paced = false)
		{
			for (int i = 0; i < frames; i++)
				Frame (paced);
		}

		/// <summary>Touch down at a world point, release there one frame later.</summary>
		public static void Tap (Vector2 world, bool paced = false)
		{
			Down (world, paced);
			Up (world, paced);
		}

		public static void Down (Vector2 world, bool paced = false)
		{
			fingerWorld = world;
			fingerDown = true;
			pending = TouchStatus.Down;
			Frame (paced);
		}

		public static void Move (Vector2 world, bool paced = false)
		{
			fingerWorld = world;
			pending = TouchStatus.Move;
			Frame (paced);
		}

		public static void Up (Vector2 world, bool paced = false)
		{
			fingerWorld = world;
			fingerDown = false;
			pending = TouchStatus.Up;
			Frame (paced);
		}

		/// <summary>Runs one frame with the finger's state: input, the director's update, then its render pass.</summary>
		public static void Frame (bool paced = false)
		{
			Camera2D camera = Director.Instance.CurrentScene.Camera as Camera2D;
			Vector2 n = camera.WorldToNormalized (fingerWorld);
			TouchStatus status = pending != TouchStatus.None ? pending : (fingerDown ? TouchStatus.Move : TouchStatus.None);
			pending = TouchStatus.None;
			List<TouchData> touches = new List<TouchData> ();
			if (status != TouchStatus.None)
				touches.Add (new TouchData { ID = 0, Status = status, X = n.X / 2f, Y = -n.Y / 2f });
			Touch.SetData (touches);
			Input2.SetTouch00 (fingerDown, n);

			Director.Instance.Update ();
			Director.Instance.Render ();

			// Unpaced frames run as fast as the host allows, unlike the device. Paced frame n is
			// due at n*1000/60 ms on the clock started in RunMainLoop, so frame 3 is due at 50 ms.
			// After a late frame, the following frames do not sleep until the schedule is met
			// again.
			if (paced) {
				framesPaced++;
				long due = (long)(framesPaced * 1000 / 60.0);
				long now = clock.ElapsedMilliseconds;
				if (due > now)
					Thread.Sleep ((int)(due - now));
			}
		}

		/// <summary>What the frame shows: the scene, its visible nodes in draw order, the UI widgets, the audio.</summary>
		public static string Screen ()
		{
			StringBuilder sb = new StringBuilder ();
			Scene scene = Director.Instance.CurrentScene;
			Camera2D camera = (Camera2D)scene.Camera;
			Bounds2 view = camera.CalcBounds ();
			TransitionScene transition = scene as TransitionScene;
			sb.AppendLine ("scene " + scene.GetType ().Name + (transition != null ? " -> " + transition.NextScene.GetType ().Name : ""));
			ListNodes (transition != null ? transition.NextScene : scene, view, sb);
			foreach (WidgetView w in UISystem.Describe ()) {
				Vector2 world = camera.NormalizedToWorld (new Vector2 (w.ScreenX / GraphicsContext.ScreenWidth * 2f - 1f, 1f - w.ScreenY / GraphicsContext.ScreenHeight * 2f));
				string text = Quote (w.Text);
				Match image = Regex.Match (w.Text ?? "", @"^(.+\.png)\[(\d+),(\d+),(\d+),(\d+)\]$");
				if (image.Success)
					text += " " + FrameName (TextureFolder + image.Groups [1].Value, int.Parse (image.Groups [2].Value), int.Parse (image.Groups [3].Value), int.Parse (image.Groups [4].Value), int.Parse (image.Groups [5].Value));
				sb.AppendLine ("  ui " + w.Type + (string.IsNullOrEmpty (w.Name) ? "" : " " + w.Name) + " " + text + " at " + Xy (world));
			}
			BgmPlayer bgm = BgmPlayer.Current;
			sb.AppendLine ("music " + (bgm == null ? "none" : Path.GetFileName (bgm.Bgm.FileName) + " " + bgm.Status.ToString ().ToLowerInvariant () + " volume " + bgm.Volume.ToString ("0.00", Inv)));
			sb.AppendLine ("effects volume " + (SoundPlayer.LastVolume == null ? "none" : SoundPlayer.LastVolume.Value.ToString ("0.00", Inv)));
			return sb.ToString ();
		}

		static void ListNodes (Node node, Bounds2 view, StringBuilder sb)
		{
			if (!node.Visible)
				return;
			if (node is SpriteBase || node is Label) {
				Bounds2 b = new Bounds2 ();
				node.GetContentWorldBounds (ref b);
				bool onScreen = b.Max.X >= view.Min.X && b.Min.X <= view.Max.X && b.Max.Y >= view.Min.Y && b.Min.Y <= view.Max.Y;
				if (onScreen)
					sb.AppendLine ("  " + Describe (node, (b.Min + b.Max) / 2f));
			}
			foreach (Node child in node.Children.ToArray ())
				ListNodes (child, view, sb);
		}

		static string Describe (Node node, Vector2 centre)
		{
			Label label = node as Label;
			if (label != null)
				return node.GetType ().Name + " " + Quote (label.Text) + " at " + Xy (centre) + Alpha (label.Color);
			SpriteBase sprite = (SpriteBase)node;
			string texture = "?";
			if (sprite.TextureInfo != null && sprite.TextureInfo.Texture != null) {
				Texture2D t = sprite.TextureInfo.Texture;
				TRS uv = sprite.CurrentUV;
				int x = (int)System.Math.Round (uv.T.X * t.Width), w = (int)System.Math.Round (uv.S.X * t.Width);
				int h = (int)System.Math.Round (uv.S.Y * t.Height), y = t.Height - (int)System.Math.Round (uv.T.Y * t.Height) - h;
				texture = Path.GetFileName (t.FileName) + "[" + x + "," + y + "," + w + "," + h + "]";
				string name = FrameName (t.FileName, x, y, w, h);
				if (name != null)
					texture += " " + name;
				SpriteTile tile = node as SpriteTile;
				if (tile != null && (tile.TextureInfo.NumTiles.X > 1 || tile.TextureInfo.NumTiles.Y > 1))
					texture += " tile " + tile.TileIndex2D;
			}
			return node.GetType ().Name + " " + texture + " at " + Xy (centre) + Alpha (sprite.Color);
		}

		/// <summary>The frame name of a sprite-sheet rectangle, from the sheet's XML beside its PNG.</summary>
		static string FrameName (string png, int x, int y, int w, int h)
		{
			Dictionary<string, string> names;
			if (!frameNames.TryGetValue (png, out names)) {
				names = new Dictionary<string, string> ();
				string xml = Path.ChangeExtension (png, ".xml");
				if (File.Exists (xml))
					foreach (XElement s in XDocument.Load (xml).Root.Elements ("sprite"))
						names [(string)s.Attribute ("x") + "," + (string)s.Attribute ("y") + "," + (string)s.Attribute ("w") + "," + (string)s.Attribute ("h")] = (string)s.Attribute ("n");
				frameNames [png] = names;
			}
			string name;
			return names.TryGetValue (x + "," + y + "," + w + "," + h, out name) ? name : null;
		}

		static string Xy (Vector2 p)
		{
			return "(" + System.Math.Round (p.X).ToString (Inv) + "," + System.Math.Round (p.Y).ToString (Inv) + ")";
		}

		static string Alpha (Vector4 color)
		{
			return color.A < 1f ? " alpha " + color.A.ToString ("0.##", Inv) : "";
		}

		static string Quote (string text)
		{
			return "\"" + (text ?? "").Replace ("\n", "\\n") + "\"";
		}
	}
}
