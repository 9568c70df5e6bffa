/*
 * Shows the process action queue in a RecordList that loads through the service proxy, groups rows
 * by process name and offers delete and a property dialog. The host sets ForProcessId and
 * ProcessList, and both are read inside lambdas at each load, so changes made after construction
 * take effect on the next Refresh. RefreshActionList is handed over as a getter of the event.
 * After a delete, RefreshProcessHasScheduledActions reports the distinct process ids of the
 * deleted actions.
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
    /// The process queue: the actions of one process (ForProcessId) or of all, newest first;
    /// delete and properties (VeltevikActionViewer) in the context menu.
    /// </summary>
    public class ActionQueueControl : UserControl
    {
        /// <summary>
        /// Holds the view, the load call and the context menu; SetProcessName and Refresh forward
        /// to it.
        /// </summary>
        private RecordList<VeltevikAction> Queue;

        /// <summary>
        /// Null loads the actions of all processes. The value is passed as the first filter
        /// argument of GET_Action_List.
        /// </summary>
        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshActionList;
        public event LocalEventDelegate<List<int>> RefreshProcessHasScheduledActions;

        public ActionQueueControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            Queue = new RecordList<VeltevikAction>(this, GlobalLocalizedStrings.Localize("CAPT_ProcessQueue"),
                () => serviceClient.ServiceProxy.GET_Action_List(ForProcessId, null, null, null, null, null, null, 500, 0, "act_id DESC"), () => RefreshActionList, QueueColumns());
            Queue.View.GroupMember = "ProcessName";
            // Each loaded action gets the name of the process whose ID equals its ProcessId, and
            // GroupMember groups the rows on that name.
            Queue.NameRecords(() => ProcessList, (action, p) => p.ID == action.ProcessId, (action, name) => action.ProcessName = name);
            Queue.DeleteMethod = action => serviceClient.ServiceProxy.DELETE_Actions(null, action.ID, null, null, null, null, "");
            // After a delete the tree reloads whether the processes still have scheduled actions.
            Queue.AfterDelete = actions => { if (RefreshProcessHasScheduledActions != null) RefreshProcessHasScheduledActions(this, actions.Select(a => a.ProcessId).Distinct().ToList()); };
            Queue.AddDeleteAndProperties(action => new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikActionViewer>(new VeltevikActionViewer(action, serviceClient)).ShowDialog());
            Controls.Add(Queue.View);
        }

        /// <summary>The columns of the process queue and of the data service queue.</summary>
        internal static KeyValuePair<string, string>[] QueueColumns()
        {
            // Each pair is a column caption followed by the property name on the row object.
            // DataServiceQueueControl reuses this array, so these property names are also read
            // from VeltevikServiceAction rows.
            return new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>("Status", "StatusName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionStartTypeName"), "StartTypeName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionExecuteDate"), "ExecuteDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_ActionFinishDate"), "FinishDate"),
                new KeyValuePair<string, string>("Server", "ServerName")
            };
        }

        public void SetProcessName(string Name)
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
