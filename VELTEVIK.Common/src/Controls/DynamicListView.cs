using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using VELTEVIK.Common.Classes;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Common.Controls
{
    public partial class DynamicListView<T> : UserControl where T : class
    {
        #region Private Members
        private bool IsInitialized = false;
        private bool IsInitialResized = false;
        private bool HasSort = false;
        private int SortColumnIndex = 0;
        private bool SortDescending = false;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private List<T> _Data = new List<T>();
        private List<string> _IdColumns = new List<string>();
        private List<KeyValuePair<string, string>> _ColumnMember = new List<KeyValuePair<string, string>>();
        private List<VELTEVIK.Common.Classes.ListViewActionButton> _Actions = new List<ListViewActionButton>();
        private ListViewWithCustomObjectColumns listView1;
        private string _CurrentSortColumn = "";
        #endregion

        #region Public Methods
        public bool TitleVisible
        {
            get
            {
                return this.panel1.Visible;
            }
            set
            {
                this.panel1.Visible = value;
            }
        }
        public string Title
        {
            get
            {
                return this.label1.Text;
            }
            set
            {
                this.label1.Text = value;
            }
        }
        public List<T> Data
        {
            get
            {
                return this._Data;
            }
            set
            {
                this._Data = value;
            }
        }

        public List<string> IdColumns
        {
            get
            {
                return this._IdColumns;
            }
            set
            {
                this._IdColumns = value;
            }
        }

        public List<KeyValuePair<string, string>> ColumnMember
        {
            get
            {
                return _ColumnMember;
            }
            set
            {
                _ColumnMember = value;
            }
        }

        public List<ListViewActionButton> Actions
        {
            get
            {
                return _Actions;
            }
            set
            {
                _Actions = value;
            }
        }
        /// <summary>
        /// A Expression path to the field that all rows in one group shares. Ex "Customer.Name"
        /// </summary>
        public string GroupMember { get; set; }
        //Events
        public event EventHandler SelectedIndexChanged
        {
            add
            {
                this.listView1.SelectedIndexChanged += value;
            }
            remove
            {
                this.listView1.SelectedIndexChanged -= value;
            }
        }
        public System.Windows.Forms.ListView.SelectedListViewItemCollection SelectedItems
        {
            get
            {
                return listView1.SelectedItems;
            }
        }

        public bool MultiSelect
        {
            get
            {
                return this.listView1.MultiSelect;
            }
            set
            {
                this.listView1.MultiSelect = value;
            }
        }

        public string CurrentSortColumn
        {
            get
            {
                return _CurrentSortColumn;
            }
        }

        //DELEGATES
        public ReturnValueDelegate<List<T>> GetDataMethod { get; set; }
        public LocalEventDelegate<T> DefaultAction { get; set; }
        public ReturnValueDelegate<ContextMenu, T> GetContexMenuDelegate { get; set; }
        public ReturnValueDelegate<ContextMenu, List<T>> GetMultiContexMenuDelegate { get; set; }
        public VoidDelegate BeforeRefresh { get; set; }
        public VoidDelegate<T, ListViewItem> BeforeItemRefresh { get; set; }

        public VoidDelegate<T> ItemDoubleClick { get; set; }
        public VoidDelegate AfterSortClick { get; set; }

        #endregion

        public DynamicListView()
        {
            InitializeComponent();
            this.HandleCreated += (s, e) =>
            {
                this.Refresh();
            };
            MultiSelect = false;
            listView1.ShowItemToolTips = true;

        }

        #region Control Methods & Events
        public override void Refresh()
        {
            if (IsHandleCreated)
            {
                this.Invoke(new Action(() =>
                {
                    Refresh_Asynch();
                    base.Refresh();
                }));
            }
        }
        public void Refresh_Asynch()
        {
            if (!IsInitialized)
            {
                Init();
            }

            this.listView1.Items.Clear();
            this.listView1.RemoveAllControls();
            //Get The Data
            if (GetDataMethod != null)
            {
                _Data = GetDataMethod();
            }

            //Do the refresh
            if (Data != null && Data.Count > 0)
            {
                if (BeforeRefresh != null)
                {
                    BeforeRefresh();
                }

                if (this.ContextMenu != null)
                {
                    listView1.ContextMenu = this.ContextMenu;
                }


                //Inserting All the items
                for (int i = 0; i < Data.Count; i++)
                {
                    T data = Data[i];
                    ListViewItem LI = new ListViewItem();
                    LI.Name = "li_" + i;
                    LI.Tag = data;
                    if (BeforeItemRefresh != null)
                        BeforeItemRefresh(data, LI);
                    listView1.Items.Add(LI);
                }

                //Updating All the columns
                listView1.Sort();
                for (int j = 0; j < Data.Count; j++)
                {
                    T data = Data[j];
                    ListViewItem LI = listView1.Items.Find("li_" + j, false)[0];

                    for (int i = 0; i < listView1.Columns.Count; i++)
                    {
                        ColumnHeader colhead = listView1.Columns[i];
                        if (colhead.Tag != null && colhead.Tag.GetType() == typeof(string))
                        {
                            string MemberName = (string)colhead.Tag;
                            object value = FindValue(data, MemberName);

                            if (i >= LI.SubItems.Count)
                            {
                                LI.SubItems.Add(new ListViewItem.ListViewSubItem(LI, "" + value, LI.ForeColor, LI.BackColor, LI.Font) { Tag = value });
                            }
                            else
                            {
                                LI.SubItems[i] = new ListViewItem.ListViewSubItem(LI, "" + value, LI.ForeColor, LI.BackColor, LI.Font) { Tag = value };
                            }
                        }
                        else if (colhead.Tag != null && colhead.Tag.GetType() == typeof(ListViewActionButton))
                        {
                            ListViewActionButton act = (ListViewActionButton)colhead.Tag;
                            if (i >= LI.SubItems.Count)
                            {
                                LI.SubItems.Add(act.Title);
                            }
                            else
                            {
                                LI.SubItems[i] = new ListViewItem.ListViewSubItem(LI, act.Title);
                            }
                            listView1.AddEmbeddedControl(act.GetNewLinkLabel(data), i, j);
                        }
                        else
                        {
                            if (i >= LI.SubItems.Count)
                            {
                                LI.SubItems.Add("");
                            }
                            else
                            {
                                LI.SubItems[i] = new ListViewItem.ListViewSubItem(LI, "");
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(GroupMember))
                    {
                        string Group = "" + FindValue(data, GroupMember);
                        if (!string.IsNullOrEmpty(Group))
                        {
                            ListViewGroup lvg;
                            if (listView1.Groups[Group] != null)
                            {
                                lvg = listView1.Groups[Group];
                            }
                            else
                            {
                                lvg = new ListViewGroup(Group, Group);
                                listView1.Groups.Add(lvg);
                            }

                            LI.Group = lvg;
                        }
                    }
                }
                if (!IsInitialResized)
                {
                    DoAutoResizeColumns();
                    IsInitialResized = true;
                }

                if (HasSort)
                {
                    this.Sort(SortColumnIndex, SortDescending);
                }
            }
            else
            {
                IsInitialResized = false;
            }
        }
        public void Sort(int ColumnIndex, bool Descending)
        {
            if (!IsInitialized)
            {
                HasSort = true;
                SortColumnIndex = ColumnIndex;
                SortDescending = Descending;
                return;
            }
            if (listView1.Columns.Count > ColumnIndex)
            {
                ColumnHeader column = listView1.Columns[ColumnIndex];
                ListViewColumnSorter sorter = (ListViewColumnSorter)listView1.ListViewItemSorter;
                sorter.SortColumn = column;
                if (Descending)
                {
                    sorter.Order = SortOrder.Descending;
                }
                else
                {
                    sorter.Order = SortOrder.Ascending;
                }
                if (column.Tag != null)
                {
                    _CurrentSortColumn = column.Tag.ToVeltevikString();
                }
                listView1.Sort();
            }
        }
        private void Init()
        {
            this.Tag = typeof(T);
            listView1.Items.Clear();
            listView1.Columns.Clear();

            listView1.ListViewItemSorter = new ListViewColumnSorter();
            listView1.ColumnClick += new ColumnClickEventHandler(listView1_ColumnClick);
            listView1.Parent.SizeChanged += (s, e) =>
            {
                DoAutoResizeColumns();
            };

            listView1.MouseClick += new MouseEventHandler(listView1_MouseClick);
            listView1.DoubleClick += new EventHandler(listView1_DoubleClick);
            if (DefaultAction != null)
            {
                listView1.ItemActivate += new EventHandler(DynamicListView_ItemActivate);
            }
            if (ColumnMember != null && ColumnMember.Count > 0)
            {
                foreach (var cm in ColumnMember)
                {
                    ColumnHeader colhead = new ColumnHeader();
                    colhead.Width = 80;
                    colhead.Text = cm.Key;
                    colhead.Tag = cm.Value;
                    listView1.Columns.Add(colhead);
                }
            }
            if (Actions != null && Actions.Count > 0)
            {
                foreach (var act in Actions)
                {
                    ColumnHeader colhead = new ColumnHeader();
                    colhead.Text = "";
                    colhead.Tag = act;
                    listView1.Columns.Add(colhead);
                }

            }
            ColumnHeader spacer = new ColumnHeader();
            spacer.Text = "";
            spacer.Width = 75;
            listView1.Columns.Add(spacer);
            this.IsInitialized = true;
        }

        void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (ItemDoubleClick != null)
            {
                if (listView1.SelectedItems.Count == 1)
                {
                    ItemDoubleClick((T)listView1.SelectedItems[0].Tag);
                }
            }
        }
        #region Custom Methods

        private void DoAutoResizeColumns()
        {
            User32dll.SuspendDrawing(listView1);
            for (int i = 0; i < listView1.Columns.Count; i++)
            {
                string text = listView1.Columns[i].Text;
                if (!string.IsNullOrEmpty(text))
                {
                    foreach (var item in listView1.Items)
                    {
                        if (((ListViewItem)item).SubItems[i].Text.Length > text.Length)
                        {
                            listView1.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.ColumnContent);
                            break;
                        }
                        else
                        {
                            listView1.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.HeaderSize);
                        }
                    }
                }
            }

            int total = 0;
            for (int i = 0; i < listView1.Columns.Count - 1; i++)
            {
                total += listView1.Columns[i].Width;
            }
            for (int i = 0; i < listView1.Columns.Count - 1; i++)
            {
                int percent = (listView1.Columns[i].Width * 100) / total;
                listView1.Columns[i].Width = (listView1.Width * percent) / 100;
            }

            User32dll.ResumeDrawing(listView1);
        }
        private object FindValue(object obj, string membername)
        {
            if (obj == null)
            {
                return "";
            }
            object result = obj;

            string[] members = membername.Split('.');
            foreach (var member in members)
            {
                result = result.GetType().InvokeMember(member, System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod, null, result, null);
                if (result == null)
                {
                    return "";
                }
            }
            return result;

        }

        #endregion
        private void DynamicListView_ItemActivate(object sender, EventArgs e)
        {
            if (DefaultAction != null)
            {
                if (listView1.SelectedItems.Count > 0)
                {

                    DefaultAction(this, (T)listView1.SelectedItems[0].Tag);
                }
            }
        }
        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            //Sorting should not happen when the custom button colmn is clicked
            ColumnHeader newSortcolumn = listView1.Columns[e.Column];
            this.SortColumnIndex = newSortcolumn.Index;
            if (newSortcolumn.Tag != null && newSortcolumn.Tag.GetType() == typeof(ListViewActionButton))
            {
                return;
            }
            ColumnHeader SortColumn = ((ListViewColumnSorter)listView1.ListViewItemSorter).SortColumn;
            ListViewColumnSorter sorter = (ListViewColumnSorter)listView1.ListViewItemSorter;
            if (SortColumn != null && SortColumn.Equals(newSortcolumn))
            {
                if (sorter.Order == SortOrder.Ascending)
                {
                    this.SortDescending = true;
                    sorter.Order = SortOrder.Descending;
                    if (newSortcolumn.Tag != null)
                    {
                        _CurrentSortColumn = newSortcolumn.Tag.ToVeltevikString() + " DESC";
                    }
                }
                else
                {
                    this.SortDescending = false;
                    sorter.Order = SortOrder.Ascending;
                    if (newSortcolumn.Tag != null)
                    {
                        _CurrentSortColumn = newSortcolumn.Tag.ToVeltevikString();
                    }
                }
            }
            else
            {
                this.SortDescending = false;
                sorter.SortColumn = newSortcolumn;
                sorter.Order = SortOrder.Ascending;
                if (newSortcolumn.Tag != null)
                {
                    _CurrentSortColumn = newSortcolumn.Tag.ToVeltevikString();
                }
            }
            if (AfterSortClick != null)
            {
                AfterSortClick();
            }
            else
            {
                listView1.Sort();
            }
        }

        private void listView1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && listView1.FocusedItem != null && listView1.FocusedItem.Bounds.Contains(e.Location))
            {
                if (listView1.SelectedItems.Count > 1 && GetMultiContexMenuDelegate != null)
                {
                    List<T> Items = new List<T>();
                    foreach (ListViewItem LI in listView1.SelectedItems)
                    {
                        Items.Add((T)LI.Tag);
                    }
                    GetMultiContexMenuDelegate(Items).Show(listView1, e.Location);
                }
                else if (GetContexMenuDelegate != null)
                {
                    GetContexMenuDelegate((T)listView1.FocusedItem.Tag).Show(listView1, e.Location);
                }
            }
        }
        
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                StringBuilder builder = new StringBuilder();
                foreach (int index in listView1.SelectedIndices)
                {
                    StringBuilder line = new StringBuilder();
                    for (int i = 0; i < listView1.Items[index].SubItems.Count; i++)
                    {
                        line.Append(listView1.Items[index].SubItems[i].Text);
                        line.Append("\t");
                    }
                    builder.AppendLine(line.ToString());
                }
                Clipboard.SetText(builder.ToString());
            }
        }
        #endregion
    }
}
