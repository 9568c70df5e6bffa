using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// Changed data (change tracking) of one process (ForProcessId) or of all, newest first; delete and properties (VeltevikChangedDataViewer) in the context menu.
    /// </summary>
    public class ChangedDataViewerControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<VeltevikChangedData> DynamicList;
        public List<VeltevikChangedData> DataList = new List<VeltevikChangedData>();

        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshChangedDataList;

        public ChangedDataViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicList = new DynamicListView<VeltevikChangedData>();
            DynamicList.GetDataMethod = () => { return DataList; };
            DynamicList.GroupMember = "ProcessName";
            DynamicList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>("Guid", "ChangedDataGuid")
            });
            DynamicList.BeforeItemRefresh = (item, li) =>
            {
                if (ProcessList != null)
                {
                    ProcessBase p = ProcessList.Find(proc => proc.ID == item.ProcessId);
                    if (p != null)
                        item.ProcessName = p.ToString();
                }
            };
            DynamicList.GetContexMenuDelegate = item => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteItems(new List<VeltevikChangedData>() { item })),
                new MenuItem("-"),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), (s, e) => ShowProperties(item))
            });
            DynamicList.GetMultiContexMenuDelegate = items => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteItems(items))
            });
            DynamicList.MultiSelect = true;
            DynamicList.ItemDoubleClick = ShowProperties;
            DynamicList.Dock = DockStyle.Fill;
            DynamicList.Title = GlobalLocalizedStrings.Localize("CAPT_ChangedData");
            Controls.Add(DynamicList);
        }

        public void SetContextName(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
                DynamicList.Title += " - " + Name;
        }

        /// <summary>The process filter of the list, empty for all processes.</summary>
        internal string GetWhereClause()
        {
            return ForProcessId != null ? "chan_procid = " + ForProcessId.Value : "";
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshChangedDataList != null) RefreshChangedDataList(this, false);
                try
                {
                    DataList = ServiceClient.ServiceProxy.GET_ChangedData_List(GetWhereClause(), "chan_datetime DESC", 500, 0);
                    DynamicList.Refresh();
                }
                catch { }
                finally
                {
                    if (RefreshChangedDataList != null) RefreshChangedDataList(this, true);
                }
            });
            base.Refresh();
        }

        private void DeleteItems(List<VeltevikChangedData> Items)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (VeltevikChangedData item in Items)
                    ServiceClient.ServiceProxy.DELETE_ChangedData(item.ID);
                Refresh();
            });
        }

        private void ShowProperties(VeltevikChangedData Item)
        {
            new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikChangedDataViewer>(new VeltevikChangedDataViewer(Item)).ShowDialog();
        }
    }
}
