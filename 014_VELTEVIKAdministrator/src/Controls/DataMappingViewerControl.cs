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
    /// Data mappings (source and target record ids) of one process (ForProcessId) or of all, newest sync first; delete and properties (VeltevikDataMappingViewer) in the context menu.
    /// </summary>
    public class DataMappingViewerControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<VeltevikDataMapping> DynamicList;
        public List<VeltevikDataMapping> DataList = new List<VeltevikDataMapping>();

        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshMappingList;

        public DataMappingViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicList = new DynamicListView<VeltevikDataMapping>();
            DynamicList.GetDataMethod = () => { return DataList; };
            DynamicList.GroupMember = "ProcessName";
            DynamicList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceRecordId"), "SourceRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetRecordId"), "TargetRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingLastSyncDate"), "LastSyncDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetIsDeleted"), "TargetIsDeletedName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_Description"), "Description")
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
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteItems(new List<VeltevikDataMapping>() { item })),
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
            DynamicList.Title = GlobalLocalizedStrings.Localize("CAPT_DataMapping");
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
            return ForProcessId != null ? "map_procid = " + ForProcessId.Value : "";
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshMappingList != null) RefreshMappingList(this, false);
                try
                {
                    DataList = ServiceClient.ServiceProxy.GET_DataMapping_List(GetWhereClause(), 500, 0, "map_lastsyncdate DESC");
                    DynamicList.Refresh();
                }
                catch { }
                finally
                {
                    if (RefreshMappingList != null) RefreshMappingList(this, true);
                }
            });
            base.Refresh();
        }

        private void DeleteItems(List<VeltevikDataMapping> Items)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (VeltevikDataMapping item in Items)
                    ServiceClient.ServiceProxy.DELETE_DataMapping(item.ID);
                Refresh();
            });
        }

        private void ShowProperties(VeltevikDataMapping Item)
        {
            new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikDataMappingViewer>(new VeltevikDataMappingViewer(Item) { ServiceClient = ServiceClient }).ShowDialog();
        }
    }
}
