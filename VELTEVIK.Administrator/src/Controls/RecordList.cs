using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The record list of a tree-node page (queues, stored records, users, servers): a DynamicListView
    /// that LoadMethod fills on a worker thread, with the page's refresh event raised before (false) and
    /// after (true). The pages hold one each instead of deriving from a common class, because
    /// treeView1_AfterSelect shows only direct subclasses of UserControl.
    /// </summary>
    internal class RecordList<T> where T : class
    {
        private Control Page;
        private ReturnValueDelegate<List<T>> LoadMethod;
        private ReturnValueDelegate<LocalEventDelegate<bool>> RefreshEvent;
        private List<T> Items = new List<T>();
        public DynamicListView<T> View = new DynamicListView<T>();

        /// <summary>Deletes one record on the server.</summary>
        public VoidDelegate<T> DeleteMethod { get; set; }
        /// <summary>Called with the deleted records before the page is refreshed.</summary>
        public VoidDelegate<List<T>> AfterDelete { get; set; }

        public RecordList(Control page, string Title, ReturnValueDelegate<List<T>> loadMethod, ReturnValueDelegate<LocalEventDelegate<bool>> refreshEvent, params KeyValuePair<string, string>[] Columns)
        {
            Page = page;
            LoadMethod = loadMethod;
            RefreshEvent = refreshEvent;
            View.GetDataMethod = () => { return Items; };
            View.ColumnMember.AddRange(Columns);
            View.Dock = DockStyle.Fill;
            View.Title = Title;
        }

        /// <summary>Delete and properties in the context menu, delete also for several records; a double click shows the properties.</summary>
        public void AddDeleteAndProperties(VoidDelegate<T> ShowProperties)
        {
            View.GetContexMenuDelegate = item => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => Delete(new List<T>() { item })),
                new MenuItem("-"),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), (s, e) => ShowProperties(item))
            });
            View.GetMultiContexMenuDelegate = items => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => Delete(items))
            });
            View.MultiSelect = true;
            View.ItemDoubleClick = ShowProperties;
        }

        /// <summary>Before a record is shown, names it after the object of the list (as it is then) that Match finds.</summary>
        public void NameRecords<O>(ReturnValueDelegate<List<O>> GetList, Func<T, O, bool> Match, VoidDelegate<T, string> SetName) where O : class
        {
            View.BeforeItemRefresh = (item, li) =>
            {
                List<O> list = GetList();
                if (list != null)
                {
                    O found = list.Find(o => Match(item, o));
                    if (found != null)
                        SetName(item, found.ToString());
                }
            };
        }

        public void SetContextName(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
                View.Title += " - " + Name;
        }

        public void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshEvent() != null) RefreshEvent()(Page, false);
                try
                {
                    Items = LoadMethod();
                    View.Refresh();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(VeltevikUtils.FormatException(ex), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    if (RefreshEvent() != null) RefreshEvent()(Page, true);
                }
            });
        }

        /// <summary>Deletes the records on the server on a worker thread, then refreshes the page.</summary>
        public void Delete(List<T> Records)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (T record in Records)
                    DeleteMethod(record);
                if (AfterDelete != null)
                    AfterDelete(Records);
                Page.Refresh();
            });
        }
    }
}
