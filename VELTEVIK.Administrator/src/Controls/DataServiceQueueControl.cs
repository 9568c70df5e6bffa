/*
 * Mirrors the process queue for data service actions. RecordList loads them through
 * GET_ServiceAction_List, and rows are grouped by ServiceName, which NameRecords fills from
 * DataServiceList by matching DataServiceId. ForDataServiceId and DataServiceList are read at each
 * load, so the host can set them after construction. After a delete,
 * RefreshDataServiceHasScheduledActions receives the distinct data service ids of the deleted
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The data service queue: the actions of one data service (ForDataServiceId) or of all, newest first;
    /// delete and properties (VeltevikServiceActionViewer) in the context menu. Same columns as the process queue.
    /// </summary>
    public class DataServiceQueueControl : UserControl
    {
        private RecordList<VeltevikServiceAction> Queue;

        /// <summary>
        /// Null asks for the actions of all data services.
        /// </summary>
        public int? ForDataServiceId = null;
        public List<DataServiceBase> DataServiceList = null;

        public event LocalEventDelegate<bool> RefreshServiceActionList;
        public event LocalEventDelegate<List<int>> RefreshDataServiceHasScheduledActions;

        public DataServiceQueueControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            Queue = new RecordList<VeltevikServiceAction>(this, GlobalLocalizedStrings.Localize("CAPT_DataserviceQueue"),
                () => serviceClient.ServiceProxy.GET_ServiceAction_List(ForDataServiceId, null, null, null, null, null, 500, 0, "dasq_id DESC"), () => RefreshServiceActionList, ActionQueueControl.QueueColumns());
            Queue.View.GroupMember = "ServiceName";
            Queue.NameRecords(() => DataServiceList, (action, s) => s.ID == action.DataServiceId, (action, name) => action.ServiceName = name);
            Queue.DeleteMethod = action => serviceClient.ServiceProxy.DELETE_ServiceActions(null, action.ID, null, null, null, null, "");
            // Deleting actions of services 3, 3 and 8 raises the event once with [3, 8]. Nothing
            // is raised when no handler is attached.
            Queue.AfterDelete = actions => { if (RefreshDataServiceHasScheduledActions != null) RefreshDataServiceHasScheduledActions(this, actions.Select(a => a.DataServiceId).Distinct().ToList()); };
            Queue.AddDeleteAndProperties(action => new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikServiceActionViewer>(new VeltevikServiceActionViewer(action)).ShowDialog());
            Controls.Add(Queue.View);
        }

        /// <summary>
        /// Changes only the caption context of the list; it does not change which actions are
        /// loaded.
        /// </summary>
        public void SetServiceName(string Name)
        {
            Queue.SetContextName(Name);
        }

        public override void Refresh()
        {
            Queue.Refresh();
            base.Refresh();
        }
    }
}
