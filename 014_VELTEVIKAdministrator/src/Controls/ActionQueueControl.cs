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
    /// The process queue: the actions of one process (ForProcessId) or of all, newest first;
    /// delete and properties (VeltevikActionViewer) in the context menu.
    /// </summary>
    public class ActionQueueControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private DynamicListView<VeltevikAction> DynamicActionList;
        public List<VeltevikAction> ActionList = new List<VeltevikAction>();

        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshActionList;
        public event LocalEventDelegate<List<int>> RefreshProcessHasScheduledActions;

        public ActionQueueControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            DynamicActionList = new DynamicListView<VeltevikAction>();
            DynamicActionList.GetDataMethod = () => { return ActionList; };
            DynamicActionList.GroupMember = "ProcessName";
            DynamicActionList.ColumnMember.AddRange(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>("Status", "StatusName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionStartTypeName"), "StartTypeName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionExecuteDate"), "ExecuteDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionFinishDate"), "FinishDate"),
                new KeyValuePair<string, string>("Server", "ServerName")
            });
            DynamicActionList.BeforeItemRefresh = (action, li) =>
            {
                if (ProcessList != null)
                {
                    ProcessBase p = ProcessList.Find(item => item.ID == action.ProcessId);
                    if (p != null)
                        action.ProcessName = p.ToString();
                }
            };
            DynamicActionList.GetContexMenuDelegate = action => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteActions(new List<VeltevikAction>() { action })),
                new MenuItem("-"),
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), (s, e) => ShowProperties(action))
            });
            DynamicActionList.GetMultiContexMenuDelegate = actions => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), (s, e) => DeleteActions(actions))
            });
            DynamicActionList.MultiSelect = true;
            DynamicActionList.ItemDoubleClick = ShowProperties;
            DynamicActionList.Dock = DockStyle.Fill;
            DynamicActionList.Title = GlobalLocalizedStrings.Localize("CAPT_ProcessQueue");
            Controls.Add(DynamicActionList);
        }

        public void SetProcessName(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
                DynamicActionList.Title += " - " + Name;
        }

        public override void Refresh()
        {
            Task.Factory.StartNew(() =>
            {
                if (RefreshActionList != null) RefreshActionList(this, false);
                try
                {
                    ActionList = ServiceClient.ServiceProxy.GET_Action_List(ForProcessId, null, null, null, null, null, null, 500, 0, "act_id DESC");
                    DynamicActionList.Refresh();
                }
                catch { }
                finally
                {
                    if (RefreshActionList != null) RefreshActionList(this, true);
                }
            });
            base.Refresh();
        }

        /// <summary>
        /// Deletes the actions on the server, then reports their processes so that the tree
        /// reloads whether they still have scheduled actions.
        /// </summary>
        private void DeleteActions(List<VeltevikAction> Actions)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (VeltevikAction action in Actions)
                    ServiceClient.ServiceProxy.DELETE_Actions(null, action.ID, null, null, null, null, "");
                if (RefreshProcessHasScheduledActions != null)
                    RefreshProcessHasScheduledActions(this, Actions.Select(a => a.ProcessId).Distinct().ToList());
                Refresh();
            });
        }

        private void ShowProperties(VeltevikAction Action)
        {
            new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikActionViewer>(new VeltevikActionViewer(Action, ServiceClient)).ShowDialog();
        }
    }
}
