/*
 * Lists stored data records in a RecordList whose load call filters through GetWhereClause and
 * sorts by data_datetime descending. The process of a record is reached through its DataMapping,
 * both for the filter and for the group name filled from ProcessList. Delete removes a record by
 * its ID, and the properties dialog shows a VeltevikIntDataViewer.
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
    /// Stored data (IntData) of one process (ForProcessId) or of all, newest first; delete and properties (VeltevikIntDataViewer) in the context menu.
    /// </summary>
    public class IntDataViewerControl : UserControl
    {
        private RecordList<VeltevikIntData> Records;

        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshIntDataList;

        public IntDataViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            // "DataMapping.SourceRecordId" and "DataMapping.TargetRecordId" are property paths
            // into the record's nested mapping.
            Records = new RecordList<VeltevikIntData>(this, GlobalLocalizedStrings.Localize("CAPT_IntData"),
                () => serviceClient.ServiceProxy.GET_IntData_List(GetWhereClause(), "data_datetime DESC", 500, 0), () => RefreshIntDataList,
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceRecordId"), "DataMapping.SourceRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetRecordId"), "DataMapping.TargetRecordId"),
                new KeyValuePair<string, string>("Protected", "IsProtected"));
            Records.View.GroupMember = "ProcessName";
            // An item without a DataMapping is compared with process ID 0, so it gets a name only
            // if some process has ID 0.
            Records.NameRecords(() => ProcessList, (item, p) => p.ID == (item.DataMapping != null ? item.DataMapping.ProcessId : 0), (item, name) => item.ProcessName = name);
            Records.DeleteMethod = item => serviceClient.ServiceProxy.DELETE_IntData(item.ID);
            Records.AddDeleteAndProperties(item => new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikIntDataViewer>(new VeltevikIntDataViewer(item)).ShowDialog());
            Controls.Add(Records.View);
        }

        public void SetContextName(string Name)
        {
            Records.SetContextName(Name);
        }

        /// <summary>The process filter of the list, empty for all processes.</summary>
        internal string GetWhereClause()
        {
            // The filter selects through the DataMapping table. For example, ForProcessId 3 gives
            // "data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = 3)".
            return ForProcessId != null ? "data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = " + ForProcessId.Value + ")" : "";
        }

        public override void Refresh()
        {
            Records.Refresh();
            base.Refresh();
        }
    }
}
