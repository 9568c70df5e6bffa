using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The data service queue: the actions of one data service (ForDataServiceId) or of all, newest first;
    /// delete and properties (VeltevikServiceActionViewer) in the context menu.
    /// </summary>
    public class DataServiceQueueControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<VeltevikServiceAction> DynamicServiceActionList;
        public List<VeltevikServiceAction> ServiceActionList = new List<VeltevikServiceAction>();

        public int? ForDataServiceId = null;
        public List<DataServiceBase> DataServiceList = null;

        public event LocalEventDelegate<bool> RefreshServiceActionList;
        public event LocalEventDelegate<List<int>> RefreshDataServiceHasScheduledActions;

        public DataServiceQueueControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicServiceActionList = new DynamicListView<VeltevikServiceAction>();
            DynamicServiceActionList.GetDataMethod = () => { return ServiceActionList; };
            DynamicServiceActionList.GroupMember = "ServiceName";
            DynamicServiceActionList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>("Status", "StatusName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionStartTypeName"), "StartTypeName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionExecuteDate"), "ExecuteDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionFinishDate"), "FinishDate"),
                new KeyValuePair<string, string>("Server", "ServerName")
            });
            DynamicServiceActionList.BeforeItemRefresh = (action, li) =>
            {
                if (DataServiceList != null)
                {
                    DataServiceBase p = DataServiceList.Find(item => item.ID == action.DataServiceId);
                    if (p != null)
                        action.ServiceName = p.ToString();
                }
            };
            DynamicServiceActionList.GetContexMenuDelegate = action => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteActions(new List<VeltevikServiceAction>() { action })),
                new MenuItem("-"),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), (s, e) => ShowProperties(action))
            });
            DynamicServiceActionList.GetMultiContexMenuDelegate = actions => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteActions(actions))
            });
            DynamicServiceActionList.MultiSelect = true;
            DynamicServiceActionList.ItemDoubleClick = ShowProperties;
            DynamicServiceActionList.Dock = DockStyle.Fill;
            DynamicServiceActionList.Title = GlobalLocalizedStrings.Localize("CAPT_DataserviceQueue");
            Controls.Add(DynamicServiceActionList);
        }

        public void SetServiceName(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
                DynamicServiceActionList.Title += " - " + Name;
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshServiceActionList != null) RefreshServiceActionList(this, false);
                try
                {
                    ServiceActionList = ServiceClient.ServiceProxy.GET_ServiceAction_List(ForDataServiceId, null, null, null, null, null, 500, 0, "dasq_id DESC");
                    DynamicServiceActionList.Refresh();
                }
                catch { }
                finally
                {
                    if (RefreshServiceActionList != null) RefreshServiceActionList(this, true);
                }
            });
            base.Refresh();
        }

        /// <summary>
        /// Deletes the actions on the server, then reports their processes so that the tree
        /// reloads whether they still have scheduled actions.
        /// </summary>
        private void DeleteActions(List<VeltevikServiceAction> Actions)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (VeltevikServiceAction action in Actions)
                    ServiceClient.ServiceProxy.DELETE_ServiceActions(null, action.ID, null, null, null, null, "");
                if (RefreshDataServiceHasScheduledActions != null)
                    RefreshDataServiceHasScheduledActions(this, Actions.Select(a => a.DataServiceId).Distinct().ToList());
                Refresh();
            });
        }

        private void ShowProperties(VeltevikServiceAction Action)
        {
            new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikServiceActionViewer>(new VeltevikServiceActionViewer(Action)).ShowDialog();
        }
    }
}
