// Stand-in for the UI toolkit's PagePanel: a row of pages (Panels sized like the PagePanel) of which only the current
// one is on show and can be touched. UISystem.Update turns the page when a touch goes down on the panel and comes up
// more than a quarter of its width away along its X axis: towards smaller X shows the next page, towards larger X
// the previous one.
using System;
using System.Collections.Generic;

namespace Sce.PlayStation.HighLevel.UI
{
	public class PagePanel : Widget
	{
		readonly List<Panel> pages = new List<Panel> ();
		int current;

		public int PageCount {
			get { lock (pages) return pages.Count; }
		}

		public int CurrentPageIndex {
			get { return current; }
		}

		public void AddPage ()
		{
			lock (pages)
				InsertPage (pages.Count);
		}

		public void InsertPage (int index)
		{
			Panel page = new Panel ();
			page.SetSize (Width, Height);
			page.Parent = this;
			lock (pages) {
				pages.Insert (index, page);
				if (pages.Count > 1 && index <= current)
					current++;
			}
		}

		/// <summary>Takes the page out (its widgets stay on it). The current page stays current if it remains.</summary>
		public void RemovePageAt (int index)
		{
			lock (pages) {
				Panel page = pages [index];
				pages.RemoveAt (index);
				page.Parent = null;
				if (index < current || current >= pages.Count)
					current = Math.Max (0, current - 1);
			}
		}

		public Panel GetPage (int index)
		{
			lock (pages)
				return pages [index];
		}

		/// <summary>Shows the page at once (there is no animation), clamped to the pages there are.</summary>
		public void ScrollTo (int index, bool withAnimation)
		{
			lock (pages)
				current = Math.Max (0, Math.Min (index, pages.Count - 1));
		}

		/// <summary>Turns the page for a drag of du along X (a quarter of the width or less does nothing).</summary>
		internal void Drag (float du)
		{
			if (du < -Width / 4)
				ScrollTo (current + 1, true);
			else if (du > Width / 4)
				ScrollTo (current - 1, true);
		}

		internal override bool ClipsChildren {
			get { return true; }
		}

		internal override Widget[] ShownChildren ()
		{
			List<Widget> shown = new List<Widget> ();
			lock (pages) {
				if (current < pages.Count)
					shown.Add (pages [current]);
			}
			shown.AddRange (Children ());
			return shown.ToArray ();
		}

		internal override void OnSizeChanged ()
		{
			foreach (Panel page in Pages ())
				page.SetSize (Width, Height);
		}

		internal override void OnDispose ()
		{
			foreach (Panel page in Pages ())
				page.Dispose ();
		}

		Panel[] Pages ()
		{
			lock (pages)
				return pages.ToArray ();
		}
	}
}
