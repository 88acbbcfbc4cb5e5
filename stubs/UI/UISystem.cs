// Stand-in for Sce.PlayStation.HighLevel.UI.UISystem: holds the current UI scene, draws nothing, and takes the touch
// panel's data. Update hit-tests the scene's widgets on show (the last added on top, the deepest first), raises
// TouchEventReceived once on the widget under a touch going down, and turns a PagePanel's page when a touch is dragged
// across it. Describe and TypeText are for the device stand-in only.
//
// Screen and scene coordinates. Touches come as normalized landscape screen positions from -0.5 to 0.5: the screen
// pixel is (sx, sy) = ((X + 0.5) * 960, (Y + 0.5) * 544). A Landscape scene is the screen itself. A Portrait scene is
// the screen turned a quarter turn, 544 wide and 960 tall, with its top at the screen's left edge: the scene point
// (u, v) is the screen pixel (sx, sy) = (v, 544 - u). This is the turn of the game's Rotate(new Vector2(0,1)) sprites
// and labels, which read bottom to top on the landscape screen.
using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.UI
{
	/// <summary>A widget on show: its type, name and text, and its centre in landscape screen pixels (y down).</summary>
	public struct WidgetView
	{
		public string Type;
		public string Name;
		public string Text;
		public float ScreenX;
		public float ScreenY;
	}

	public static class UISystem
	{
		/// <summary>A widget on show with its top-left corner in scene coordinates and the area it can be touched in.</summary>
		struct Placed
		{
			public Widget Widget;
			public float Left;
			public float Top;
			public float ClipLeft;
			public float ClipTop;
			public float ClipRight;
			public float ClipBottom;
			public bool Enabled;
		}

		/// <summary>A touch that went down on a PagePanel at scene X = StartU (and came up at EndU).</summary>
		struct Drag
		{
			public PagePanel Panel;
			public float StartU;
			public float EndU;
		}

		static readonly object sync = new object ();
		static Scene current;

		internal static RootWidget CurrentRoot {
			get {
				Scene scene = current;
				return scene == null ? null : scene.RootWidget;
			}
		}
		static readonly HashSet<int> pressed = new HashSet<int> ();
		static readonly Dictionary<int, Drag> drags = new Dictionary<int, Drag> ();

		public static void Initialize (GraphicsContext graphics)
		{
			Reset (null);
		}

		public static void Terminate ()
		{
			Reset (null);
		}

		public static void SetScene (Scene scene)
		{
			lock (sync) {
				current = scene;
				drags.Clear ();
			}
		}

		/// <summary>Draws nothing; the lists on show fill the rows that have come into view.</summary>
		public static void Render ()
		{
			Scene scene = current;
			if (scene == null)
				return;
			foreach (Placed p in Collect (scene))
				if (p.Widget is ListPanel)
					((ListPanel)p.Widget).DrawRows ();
		}

		/// <summary>
		/// Takes the touches of a frame. A touch is new when it is Down and was not already down in the previous
		/// call (so the same frame given twice, or a touch reported Down while held, raises one event); it ends
		/// when it is Up or no longer in the list.
		/// </summary>
		public static void Update (List<TouchData> touchDataList)
		{
			if (touchDataList == null)
				return;
			TouchData[] touches = touchDataList.ToArray ();
			Scene scene;
			List<Widget> presses = new List<Widget> ();
			List<Drag> releases = new List<Drag> ();
			lock (sync) {
				scene = current;
				HashSet<int> seen = new HashSet<int> ();
				foreach (TouchData t in touches) {
					seen.Add (t.ID);
					if (t.Status == TouchStatus.Down) {
						if (pressed.Add (t.ID) && scene != null) {
							Widget hit = HitTest (scene, t);
							PagePanel panel = InnermostPagePanel (hit);
							if (panel != null)
								drags [t.ID] = new Drag { Panel = panel, StartU = ToScene (scene, t).X };
							if (hit != null)
								presses.Add (hit);
						}
					} else if (t.Status == TouchStatus.Up) {
						Drag drag;
						if (pressed.Remove (t.ID) && drags.TryGetValue (t.ID, out drag)) {
							drag.EndU = ToScene (scene, t).X;
							releases.Add (drag);
						}
						drags.Remove (t.ID);
					} else if (t.Status != TouchStatus.Move) {
						pressed.Remove (t.ID);
						drags.Remove (t.ID);
					}
				}
				pressed.RemoveWhere (id => !seen.Contains (id));
				foreach (int id in new List<int> (drags.Keys))
					if (!seen.Contains (id))
						drags.Remove (id);
			}
			// Handlers run outside the lock: they may build widgets or set another scene.
			foreach (Widget hit in presses)
				hit.RaiseTouchEvent (new TouchEventArgs ());
			foreach (Drag drag in releases)
				if (!drag.Panel.Disposed && drag.Panel.Enabled && drag.Panel.Visible)
					drag.Panel.Drag (drag.EndU - drag.StartU);
		}

		/// <summary>Stand-in only: every widget on show in the current scene, in tree (draw) order.</summary>
		public static List<WidgetView> Describe ()
		{
			List<WidgetView> views = new List<WidgetView> ();
			Scene scene = current;
			if (scene == null)
				return views;
			foreach (Placed p in Collect (scene)) {
				Widget w = p.Widget;
				if (w == scene.RootWidget)
					continue;
				Vector2 screen = ToScreen (scene, p.Left + TextCentre (w), p.Top + w.Height / 2);
				views.Add (new WidgetView {
					Type = w.GetType ().Name,
					Name = w.Name ?? "",
					Text = TextOf (w),
					ScreenX = screen.X,
					ScreenY = screen.Y,
				});
			}
			return views;
		}

		/// <summary>Stand-in only, the on-screen keyboard's answer: sets the text of the (last) text field on show.</summary>
		public static bool TypeText (string text)
		{
			Scene scene = current;
			if (scene == null)
				return false;
			EditableText field = null;
			foreach (Placed p in Collect (scene))
				if (p.Widget is EditableText)
					field = (EditableText)p.Widget;
			if (field == null)
				return false;
			field.Text = text;
			return true;
		}

		static void Reset (Scene scene)
		{
			lock (sync) {
				current = scene;
				pressed.Clear ();
				drags.Clear ();
			}
		}

		/// <summary>Where a label's text sits across it (by its alignment); the middle of any other widget.</summary>
		static float TextCentre (Widget w)
		{
			Label label = w as Label;
			if (label == null || label.Font == null || string.IsNullOrEmpty (label.Text) || label.HorizontalAlignment == HorizontalAlignment.Center)
				return w.Width / 2;
			float text = Math.Min (w.Width, label.Font.font.GetTextWidth (label.Text));
			return label.HorizontalAlignment == HorizontalAlignment.Left ? text / 2 : w.Width - text / 2;
		}

		static string TextOf (Widget w)
		{
			if (w is Label)
				return ((Label)w).Text ?? "";
			if (w is EditableText)
				return ((EditableText)w).Text ?? "";
			ImageBox box = w as ImageBox;
			if (box != null && box.Image != null && box.Image.Texture != null)
				return Path.GetFileName (box.Image.Texture.FileName) + "[" + box.CropArea.X + "," + box.CropArea.Y + "," + box.CropArea.Width + "," + box.CropArea.Height + "]";
			return "";
		}

		/// <summary>The topmost, deepest enabled widget on show whose touchable area holds the touch.</summary>
		static Widget HitTest (Scene scene, TouchData t)
		{
			Vector2 point = ToScene (scene, t);
			float u = point.X, v = point.Y;
			Widget hit = null;
			foreach (Placed p in Collect (scene)) {
				float right = Math.Min (p.Left + p.Widget.Width, p.ClipRight);
				float bottom = Math.Min (p.Top + p.Widget.Height, p.ClipBottom);
				if (p.Enabled && u >= Math.Max (p.Left, p.ClipLeft) && u <= right && v >= Math.Max (p.Top, p.ClipTop) && v <= bottom)
					hit = p.Widget;
			}
			return hit;
		}

		static PagePanel InnermostPagePanel (Widget w)
		{
			for (; w != null; w = w.Parent)
				if (w is PagePanel)
					return (PagePanel)w;
			return null;
		}

		/// <summary>The widgets on show (visible, with every ancestor visible; current pages; rows in view) in tree order.</summary>
		static List<Placed> Collect (Scene scene)
		{
			List<Placed> list = new List<Placed> ();
			RootWidget root = scene.RootWidget;
			Collect (root, 0, 0, 0, 0, root.Width, root.Height, true, list);
			return list;
		}

		static void Collect (Widget w, float parentLeft, float parentTop, float clipLeft, float clipTop, float clipRight, float clipBottom, bool enabled, List<Placed> list)
		{
			if (!w.Visible || w.Disposed)
				return;
			float left = parentLeft + w.Left;
			float top = parentTop + w.Top;
			enabled = enabled && w.Enabled;
			list.Add (new Placed {
				Widget = w, Left = left, Top = top, Enabled = enabled,
				ClipLeft = clipLeft, ClipTop = clipTop, ClipRight = clipRight, ClipBottom = clipBottom,
			});
			if (w.ClipsChildren) {
				clipLeft = Math.Max (clipLeft, left);
				clipTop = Math.Max (clipTop, top);
				clipRight = Math.Min (clipRight, left + w.Width);
				clipBottom = Math.Min (clipBottom, top + w.Height);
			}
			foreach (Widget child in w.ShownChildren ())
				Collect (child, left, top, clipLeft, clipTop, clipRight, clipBottom, enabled, list);
		}

		/// <summary>A touch's scene point (u, v) as (X, Y).</summary>
		static Vector2 ToScene (Scene scene, TouchData t)
		{
			float sx = (t.X + 0.5f) * GraphicsContext.ScreenWidth;
			float sy = (t.Y + 0.5f) * GraphicsContext.ScreenHeight;
			if (scene.ScreenOrientation == ScreenOrientation.Portrait)
				return new Vector2 (GraphicsContext.ScreenHeight - sy, sx);
			return new Vector2 (sx, sy);
		}

		/// <summary>A scene point's landscape screen pixel (sx, sy).</summary>
		static Vector2 ToScreen (Scene scene, float u, float v)
		{
			if (scene.ScreenOrientation == ScreenOrientation.Portrait)
				return new Vector2 (v, GraphicsContext.ScreenHeight - u);
			return new Vector2 (u, v);
		}
	}
}
