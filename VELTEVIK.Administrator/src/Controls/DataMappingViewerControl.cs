/*
 * Lists data mappings, pairs of source and target record ids, in a RecordList whose load call
 * filters through GetWhereClause and sorts by map_lastsyncdate descending. Rows are grouped by
 * ProcessName, filled from ProcessList by matching ProcessId. ForProcessId and ProcessList are
 * read inside the lambdas at each load. Delete removes a mapping by its ID, and the properties
 * dialog shows a VeltevikDataMappingViewer.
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
    /// Data mappings (source and target record ids) of one process (ForProcessId) or of all, newest sync first; delete and properties (VeltevikDataMappingViewer) in the context menu.
    /// </summary>
    public class DataMappingViewerControl : UserControl
    {
        private RecordList<VeltevikDataMapping> Records;

        /// <summary>
        /// GetWhereClause reads this at each load. Null leaves the list unfiltered.
        /// </summary>
        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        public event LocalEventDelegate<bool> RefreshMappingList;

        public DataMappingViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            Records = new RecordList<VeltevikDataMapping>(this, GlobalLocalizedStrings.Localize("CAPT_DataMapping"),
                () => serviceClient.ServiceProxy.GET_DataMapping_List(GetWhereClause(), 500, 0, "map_lastsyncdate DESC"), () => RefreshMappingList,
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceRecordId"), "SourceRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetRecordId"), "TargetRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingLastSyncDate"), "LastSyncDate"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetIsDeleted"), "TargetIsDeletedName"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_Description"), "Description"));
            Records.View.GroupMember = "ProcessName";
            // Grouping by ProcessName only works once this setter has filled the name from the
            // matching ProcessList entry.
            Records.NameRecords(() => ProcessList, (item, p) => p.ID == item.ProcessId, (item, name) => item.ProcessName = name);
            Records.DeleteMethod = item => serviceClient.ServiceProxy.DELETE_DataMapping(item.ID);
            // This viewer receives the service client through an object initializer, in addition
            // to the mapping itself.
            Records.AddDeleteAndProperties(item => new VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikDataMappingViewer>(new VeltevikDataMappingViewer(item) { ServiceClient = serviceClient }).ShowDialog());
            Controls.Add(Records.View);
        }

        public void SetContextName(string Name)
        {
            Records.SetContextName(Name);
        }

        /// <summary>The process filter of the list, empty for all processes.</summary>
        internal string GetWhereClause()
        {
            // With ForProcessId 5 the filter is "map_procid = 5". The value is read when the list
            // loads, not when it is set.
            return ForProcessId != null ? "map_procid = " + ForProcessId.Value : "";
        }

        public override void Refresh()
        {
            Records.Refresh();
            base.Refresh();
        }
    }
}
