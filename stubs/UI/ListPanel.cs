// Stand-in for the UI toolkit's ListPanel with its sections, item creator and item updater. Whenever the sections,
// the creator or UpdateItems change the list, one row per item is made through the creator (Index = the item's index
// across all sections) and the rows are stacked from the top by their Height. Only rows that reach into the panel's
// area are on show; the updater fills each row as it comes into view while the list is on show, or when the list
// is next drawn (again after it has left the view and comes back, as the toolkit recycles rows). Move scrolls: a negative distance moves the rows up, bringing later rows into
// view; a positive one moves them down towards the first row. Section titles are not shown as rows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sce.PlayStation.HighLevel.UI
{
	public delegate ListPanelItem ListItemCreator ();

	public delegate void ListItemUpdater (ListPanelItem item);

	public class ListSection
	{
		internal readonly int ItemCount;

		public ListSection (string title, int itemCount)
		{
			ItemCount = itemCount;
		}
	}

	/// <summary>The sections of a list; a change rebuilds the rows of the list panel it is set on.</summary>
	public class ListSectionCollection : Collection<ListSection>
	{
		readonly object sync = new object ();
		internal ListPanel Owner;

		internal ListSection[] Snapshot ()
		{
			lock (sync) {
				ListSection[] copy = new ListSection [Count];
				CopyTo (copy, 0);
				return copy;
			}
		}

		protected override void InsertItem (int index, ListSection item)
		{
			lock (sync)
				base.InsertItem (index, item);
			Changed ();
		}

		protected override void ClearItems ()
		{
			lock (sync)
				base.ClearItems ();
			Changed ();
		}

		void Changed ()
		{
			ListPanel owner = Owner;
			if (owner != null)
				owner.Rebuild ();
		}
	}

	/// <summary>A row of a list panel. It starts as wide as the panel that makes it and 56 high.</summary>
	public class ListPanelItem : Panel
	{
		internal const float DefaultHeight = 56;

		internal bool InView;
		internal bool Updated;

		public int Index { get; internal set; }

		public ListPanelItem ()
		{
			SetSize (ListPanel.NewItemWidth, DefaultHeight);
		}
	}

	public class ListPanel : Widget
	{
		/// <summary>The width of the panel whose creator is running on this thread (the new row's width).</summary>
		[ThreadStatic]
		internal static float NewItemWidth;

		readonly List<ListPanelItem> rows = new List<ListPanelItem> ();
		ListSectionCollection sections;
		ListItemCreator creator;
		ListItemUpdater updater;
		float scroll;

		public bool ShowSection { get; set; }
		public bool ShowItemBorder { get; set; }
		public bool ShowEmptySection { get; set; }
		public ScrollBarVisibility ScrollBarVisibility { get; set; }

		public ListPanel ()
		{
			sections = new ListSectionCollection ();
			sections.Owner = this;
		}

		public ListSectionCollection Sections {
			get { return sections; }
			set {
				if (sections.Owner == this)
					sections.Owner = null;
				sections = value ?? new ListSectionCollection ();
				sections.Owner = this;
				Rebuild ();
			}
		}

		public int AllItemCount {
			get {
				int count = 0;
				foreach (ListSection section in sections.Snapshot ())
					count += section.ItemCount;
				return count;
			}
		}

		public void SetListItemCreator (ListItemCreator creator)
		{
			this.creator = creator;
			Rebuild ();
		}

		public void SetListItemUpdater (ListItemUpdater updater)
		{
			this.updater = updater;
			Layout ();
		}

		public void UpdateItems ()
		{
			Rebuild ();
		}

		/// <summary>Scrolls by distance: negative brings later rows into view, positive goes back towards the top.</summary>
		public void Move (float distance)
		{
			lock (rows)
				scroll += distance;
			Layout ();
		}

		/// <summary>Makes the rows again through the creator and lays them out.</summary>
		internal void Rebuild ()
		{
			List<ListPanelItem> made = new List<ListPanelItem> ();
			ListItemCreator make = creator;
			if (!Disposed && make != null) {
				int count = AllItemCount;
				for (int i = 0; i < count; i++) {
					ListPanelItem row;
					NewItemWidth = Width;
					try {
						row = make ();
					} finally {
						NewItemWidth = 0;
					}
					row.Index = i;
					row.Parent = this;
					made.Add (row);
				}
			}
			ListPanelItem[] old;
			lock (rows) {
				old = rows.ToArray ();
				rows.Clear ();
				rows.AddRange (made);
			}
			foreach (ListPanelItem row in old)
				row.Dispose ();
			Layout ();
		}

		/// <summary>Stacks the rows from the scroll position (kept within the rows) and fills those coming into view.</summary>
		void Layout ()
		{
			lock (rows) {
				float total = 0;
				foreach (ListPanelItem row in rows)
					total += row.Height;
				scroll = Math.Min (0, Math.Max (scroll, Height - total));
				float y = scroll;
				foreach (ListPanelItem row in rows) {
					row.PivotType = PivotType.TopLeft;
					row.SetPosition (0, y);
					row.InView = y < Height && y + row.Height > 0;
					if (!row.InView)
						row.Updated = false;
					y += row.Height;
				}
			}
			if (IsOnShow ())
				DrawRows ();
		}

		/// <summary>Drawing the list: the updater fills each row that has come into view since it was last drawn.</summary>
		internal void DrawRows ()
		{
			ListItemUpdater update = updater;
			List<ListPanelItem> entering = new List<ListPanelItem> ();
			lock (rows) {
				foreach (ListPanelItem row in rows)
					if (row.InView && !row.Updated && update != null) {
						row.Updated = true;
						entering.Add (row);
					}
			}
			foreach (ListPanelItem row in entering)
				update (row);
		}

		internal override bool ClipsChildren {
			get { return true; }
		}

		internal override Widget[] ShownChildren ()
		{
			List<Widget> shown = new List<Widget> ();
			lock (rows) {
				foreach (ListPanelItem row in rows)
					if (row.InView)
						shown.Add (row);
			}
			shown.AddRange (Children ());
			return shown.ToArray ();
		}

		internal override void OnSizeChanged ()
		{
			Layout ();
		}

		internal override void OnDispose ()
		{
			ListPanelItem[] old;
			lock (rows) {
				old = rows.ToArray ();
				rows.Clear ();
			}
			foreach (ListPanelItem row in old)
				row.Dispose ();
		}
	}
}
