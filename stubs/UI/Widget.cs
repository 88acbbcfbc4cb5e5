// Stand-in for the widget tree of Sce.PlayStation.HighLevel.UI: Widget, Panel, Scene and its RootWidget. A widget's
// (X, Y) is its pivot point in its parent's coordinates (origin top-left, y down); children are kept in draw order
// (last added on top). Lists are copied under a lock before they are walked, as widgets may be built from a
// background callback.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;

namespace Sce.PlayStation.HighLevel.UI
{
	public class Widget : IDisposable
	{
		readonly List<Widget> children = new List<Widget> ();
		float width;
		float height;

		internal Widget Parent;
		internal float X;
		internal float Y;
		internal bool Disposed;

		public string Name { get; set; }
		public bool Visible { get; set; }
		public bool Enabled { get; set; }
		public bool Focusable { get; set; }
		public bool Clip { get; set; }
		public Anchors Anchors { get; set; }
		public PivotType PivotType { get; set; }

		public event EventHandler<TouchEventArgs> TouchEventReceived;

		public Widget ()
		{
			Visible = true;
			Enabled = true;
		}

		public float Width {
			get { return width; }
			set { width = value; OnSizeChanged (); }
		}

		public float Height {
			get { return height; }
			set { height = value; OnSizeChanged (); }
		}

		public void SetPosition (float x, float y)
		{
			X = x;
			Y = y;
		}

		public void SetSize (float width, float height)
		{
			this.width = width;
			this.height = height;
			OnSizeChanged ();
		}

		public void SetFocus (bool focus)
		{
		}

		public void AddChildLast (Widget child)
		{
			if (child == null)
				throw new ArgumentNullException ("child");
			child.Detach ();
			lock (children)
				children.Add (child);
			child.Parent = this;
		}

		/// <summary>Disposes the widget and its children and takes it out of its parent.</summary>
		public void Dispose ()
		{
			if (Disposed)
				return;
			Disposed = true;
			foreach (Widget child in Children ())
				child.Dispose ();
			OnDispose ();
			Detach ();
		}

		/// <summary>The left edge in the parent's coordinates.</summary>
		internal float Left {
			get { return PivotType == PivotType.MiddleCenter ? X - width / 2 : X; }
		}

		/// <summary>The top edge in the parent's coordinates.</summary>
		internal float Top {
			get { return PivotType == PivotType.MiddleCenter ? Y - height / 2 : Y; }
		}

		/// <summary>Whether points outside the widget reach none of its children.</summary>
		internal virtual bool ClipsChildren {
			get { return Clip; }
		}

		/// <summary>A copy of the children added with AddChildLast, in draw order.</summary>
		internal Widget[] Children ()
		{
			lock (children)
				return children.ToArray ();
		}

		/// <summary>The children that are on show, in draw order: those added, plus a page or the rows in view.</summary>
		internal virtual Widget[] ShownChildren ()
		{
			return Children ();
		}

		/// <summary>Whether the widget is drawn: it and its parents shown, up to the current scene's root.</summary>
		internal bool IsOnShow ()
		{
			for (Widget w = this; w.Parent != null; w = w.Parent)
				if (!w.Visible || w.Disposed || Array.IndexOf (w.Parent.ShownChildren (), w) < 0)
					return false;
			return UISystem.CurrentRoot != null && Root () == UISystem.CurrentRoot;
		}

		Widget Root ()
		{
			Widget w = this;
			while (w.Parent != null)
				w = w.Parent;
			return w;
		}

		internal void Detach ()
		{
			Widget parent = Parent;
			if (parent == null)
				return;
			lock (parent.children)
				parent.children.Remove (this);
			Parent = null;
		}

		internal void RaiseTouchEvent (TouchEventArgs e)
		{
			EventHandler<TouchEventArgs> handler = TouchEventReceived;
			if (handler != null)
				handler (this, e);
		}

		internal virtual void OnSizeChanged ()
		{
		}

		internal virtual void OnDispose ()
		{
		}
	}

	public class Panel : Widget
	{
	}

	/// <summary>The root of a scene, sized to it.</summary>
	public class RootWidget : Widget
	{
		internal RootWidget ()
		{
		}
	}

	public class Scene
	{
		ScreenOrientation orientation;

		public RootWidget RootWidget { get; private set; }

		public Scene ()
		{
			RootWidget = new RootWidget ();
			RootWidget.SetSize (GraphicsContext.ScreenWidth, GraphicsContext.ScreenHeight);
		}

		/// <summary>Portrait turns the scene a quarter turn: it becomes 544 wide and 960 tall.</summary>
		public ScreenOrientation ScreenOrientation {
			get { return orientation; }
			set {
				orientation = value;
				if (value == ScreenOrientation.Portrait)
					RootWidget.SetSize (GraphicsContext.ScreenHeight, GraphicsContext.ScreenWidth);
				else
					RootWidget.SetSize (GraphicsContext.ScreenWidth, GraphicsContext.ScreenHeight);
			}
		}
	}
}
