/*
 * Lists change-tracking records in a RecordList whose load call builds its filter from
 * ForProcessId through GetWhereClause and sorts by chan_datetime descending. Rows are grouped by
 * ProcessName, which is filled from ProcessList by matching ProcessId. DeleteMethod removes a
 * record by its ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// Changed data (change tracking) of one process (ForProcessId) or of all, newest first; delete and properties (VeltevikChangedDataViewer) in the context menu.
    /// </summary>
    public class ChangedDataViewerControl : UserControl
    {
        private RecordList<VeltevikChangedData> Records;

        /// <summary>
        /// GetWhereClause reads this at each load, so setting it before Refresh changes the filter.
        /// </summary>
        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshChangedDataList;

        public ChangedDataViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            Records = new RecordList<VeltevikChangedData>(this, GlobalLocalizedStrings.Localize("CAPT_ChangedData"),
                () => serviceClient.ServiceProxy.GET_ChangedData_List(GetWhereClause(), "chan_datetime DESC", 500, 0), () => RefreshChangedDataList,
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>("Guid", "ChangedDataGuid"));
            Records.View.GroupMember = "ProcessName";
            // The process name is looked up from ProcessList at load time, so ProcessList can be
            // assigned after construction.
            Records.NameRecords(() => ProcessList, (item, p) => p.ID == item.ProcessId, (item, name) => item.ProcessName = name);
            Records.DeleteMethod = item => serviceClient.ServiceProxy.DELETE_ChangedData(item.ID);
            Records.AddDeleteAndProperties(item => new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikChangedDataViewer>(new VeltevikChangedDataViewer(item)).ShowDialog());
            Controls.Add(Records.View);
        }

        public void SetContextName(string Name)
        {
            Records.SetContextName(Name);
        }

        /// <summary>The process filter of the list, empty for all processes.</summary>
        internal string GetWhereClause()
        {
            // With ForProcessId 12 the filter is "chan_procid = 12". Because the filter is built
            // when the list loads, the current value is the one used.
            return ForProcessId != null ? "chan_procid = " + ForProcessId.Value : "";
        }

        public override void Refresh()
        {
            Records.Refresh();
            base.Refresh();
        }
    }
}
