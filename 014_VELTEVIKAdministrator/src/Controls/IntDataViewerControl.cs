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
    /// Stored data (IntData) of one process (ForProcessId) or of all, newest first; delete and properties (VeltevikIntDataViewer) in the context menu.
    /// </summary>
    public class IntDataViewerControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<VeltevikIntData> DynamicList;
        public List<VeltevikIntData> DataList = new List<VeltevikIntData>();

        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshIntDataList;

        public IntDataViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicList = new DynamicListView<VeltevikIntData>();
            DynamicList.GetDataMethod = () => { return DataList; };
            DynamicList.GroupMember = "ProcessName";
            DynamicList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceRecordId"), "DataMapping.SourceRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetRecordId"), "DataMapping.TargetRecordId"),
                new KeyValuePair<string, string>("Protected", "IsProtected")
            });
            DynamicList.BeforeItemRefresh = (item, li) =>
            {
                if (ProcessList != null)
                {
                    ProcessBase p = ProcessList.Find(proc => proc.ID == (item.DataMapping != null ? item.DataMapping.ProcessId : 0));
                    if (p != null)
                        item.ProcessName = p.ToString();
                }
            };
            DynamicList.GetContexMenuDelegate = item => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteItems(new List<VeltevikIntData>() { item })),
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
            DynamicList.Title = GlobalLocalizedStrings.Localize("CAPT_IntData");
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
            return ForProcessId != null ? "data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = " + ForProcessId.Value + ")" : "";
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshIntDataList != null) RefreshIntDataList(this, false);
                try
                {
                    DataList = ServiceClient.ServiceProxy.GET_IntData_List(GetWhereClause(), "data_datetime DESC", 500, 0);
                    DynamicList.Refresh();
                }
                catch { }
                finally
                {
                    if (RefreshIntDataList != null) RefreshIntDataList(this, true);
                }
            });
            base.Refresh();
        }

        private void DeleteItems(List<VeltevikIntData> Items)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (VeltevikIntData item in Items)
                    ServiceClient.ServiceProxy.DELETE_IntData(item.ID);
                Refresh();
            });
        }

        private void ShowProperties(VeltevikIntData Item)
        {
            new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikIntDataViewer>(new VeltevikIntDataViewer(Item)).ShowDialog();
        }
    }
}
