using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VELTEVIK.Types;

namespace VELTEVIK.Common.Controls
{
    /// <summary>A list view that shows controls (link labels of action columns) over its cells</summary>
    public class ListViewWithCustomObjectColumns : ListView
    {
        private readonly List<KeyValuePair<Control, Point>> EmbeddedControls = new List<KeyValuePair<Control, Point>>();

        /// <summary>Shows the control over the cell of column Column in row Row</summary>
        public void AddEmbeddedControl(Control Control, int Column, int Row)
        {
            EmbeddedControls.Add(new KeyValuePair<Control, Point>(Control, new Point(Column, Row)));
            Controls.Add(Control);
            PlaceControls();
        }

        public void RemoveAllControls()
        {
            foreach (var embedded in EmbeddedControls)
            {
                Controls.Remove(embedded.Key);
                embedded.Key.Dispose();
            }
            EmbeddedControls.Clear();
        }

        private void PlaceControls()
        {
            foreach (var embedded in EmbeddedControls)
            {
                if (embedded.Value.Y >= Items.Count || embedded.Value.X >= Columns.Count)
                {
                    embedded.Key.Visible = false;
                    continue;
                }
                var item = Items[embedded.Value.Y];
                var bounds = item.SubItems.Count > embedded.Value.X ? item.SubItems[embedded.Value.X].Bounds : item.Bounds;
                embedded.Key.Bounds = new Rectangle(bounds.X, bounds.Y, Columns[embedded.Value.X].Width, bounds.Height);
                embedded.Key.Visible = true;
            }
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            base.OnDrawSubItem(e);
            PlaceControls();
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PlaceControls();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            PlaceControls();
        }
    }

    /// <summary>Sorts the items of a list view by the text of one column (numbers and dates by value)</summary>
    public class ListViewColumnSorter : IComparer
    {
        public ColumnHeader SortColumn { get; set; }
        public SortOrder Order { get; set; }

        public int Compare(object x, object y)
        {
            if (SortColumn == null || Order == SortOrder.None)
                return 0;
            int index = SortColumn.Index;
            string a = Text((ListViewItem)x, index), b = Text((ListViewItem)y, index);
            double da, db;
            DateTime ta, tb;
            int result = double.TryParse(a, out da) && double.TryParse(b, out db) ? da.CompareTo(db)
                : DateTime.TryParse(a, out ta) && DateTime.TryParse(b, out tb) ? ta.CompareTo(tb)
                : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
            return Order == SortOrder.Descending ? -result : result;
        }

        private static string Text(ListViewItem Item, int Index)
        {
            return Index < Item.SubItems.Count ? Item.SubItems[Index].Text : "";
        }
    }

    /// <summary>
    /// Redraw switch of a control while many items change. The Windows message that the original
    /// sends has no effect under Mono, so the control's own layout suspension is used.
    /// </summary>
    public static class User32dll
    {
        public static void SuspendDrawing(Control Control)
        {
            Control.SuspendLayout();
            if (Control is ListView)
                ((ListView)Control).BeginUpdate();
        }

        public static void ResumeDrawing(Control Control)
        {
            if (Control is ListView)
                ((ListView)Control).EndUpdate();
            Control.ResumeLayout(true);
            Control.Invalidate(true);
        }
    }
}

namespace VELTEVIK.Common.Classes
{
    /// <summary>A column of link labels in a DynamicListView: each row's label calls Click with the row's object</summary>
    public class ListViewActionButton
    {
        public string Title { get; set; }
        public VELTEVIK.Types.Delegates.VoidDelegate<object> Click { get; set; }

        public LinkLabel GetNewLinkLabel(object Data)
        {
            var label = new LinkLabel() { Text = Title, Tag = Data, AutoSize = false };
            label.LinkClicked += (s, e) => { if (Click != null) Click(Data); };
            return label;
        }
    }
}
