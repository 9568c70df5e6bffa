/*
 * Shows, for one process, its data mappings in the upper panel of a split, newest sync first, and
 * in the lower panel the rows a data service returns for a chosen mapping's target record. The
 * caller sets ProcessId, ServiceId, PermissionGroup and IsGlobalService before calling Refresh.
 * Refresh either loads the mapping list through a RecordList or, for a global service, hides the
 * upper panel and loads the data with no record. Both loads run on worker threads and report their
 * start and end through RefreshMappingList and GetServiceContent. The rows are put into the list
 * on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;

namespace VELTEVIK.Administrator.Controls
{
    /// <summary>
    /// The results of a data service: above, the data mappings of its process; below, the
    /// service's data for the selected mapping's target record. A global service has no record,
    /// so its data is shown at once without the mapping list.
    /// </summary>
    public class ServiceMappingViewerControl : UserControl
    {
        private IScsServiceClient<IGarriVio> ServiceClient;
        private RecordList<VeltevikDataMapping> Mappings;
        private ListView ContentList = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private SplitContainer Split = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };

        public int ProcessId;
        public int ServiceId;
        public string PermissionGroup;
        public bool IsGlobalService = false;

        public event LocalEventDelegate<bool> RefreshMappingList;
        public event LocalEventDelegate<bool> GetServiceContent;

        public ServiceMappingViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            ServiceClient = serviceClient;

            // The filter reads ProcessId when the load runs, not when the control is built, so a
            // later change takes effect at the next Refresh. At most 500 mappings are requested,
            // the latest sync first.
            Mappings = new RecordList<VeltevikDataMapping>(this, GlobalLocalizedStrings.Localize("CAPT_DataMapping"),
                () => ServiceClient.ServiceProxy.GET_DataMapping_List("map_procid = " + ProcessId, 500, 0, "map_lastsyncdate DESC"), () => RefreshMappingList,
                new KeyValuePair<string, string>("ID", "ID"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingSourceRecordId"), "SourceRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingTargetRecordId"), "TargetRecordId"),
                new KeyValuePair<string, string>(GlobalLocalizedStrings.Localize("COL_MappingLastSyncDate"), "LastSyncDate"));
            // A double click and the menu item do the same thing: they load the service data for
            // that mapping's target record.
            Mappings.View.ItemDoubleClick = mapping => ShowContent(mapping.TargetRecordId);
            Mappings.View.GetContexMenuDelegate = mapping => new ContextMenu(new MenuItem[]
            {
                new MenuItem(GlobalLocalizedStrings.Localize("CAPT_DataserviceResult"), (s, e) => ShowContent(mapping.TargetRecordId))
            });

            Split.Panel1.Controls.Add(Mappings.View);
            Split.Panel2.Controls.Add(ContentList);
            Controls.Add(Split);
        }

        public void SetContextName(string Name)
        {
            Mappings.SetContextName(Name);
        }

        public override void Refresh()
        {
            // Collapsing Panel1 gives the data list the whole page when there is no mapping list
            // to show.
            Split.Panel1Collapsed = IsGlobalService;
            if (IsGlobalService)
            {
                // A global service has no record, so null goes to the server as the target id.
                ShowContent(null);
            }
            else
            {
                Mappings.Refresh();
            }
            base.Refresh();
        }

        /// <summary>Loads the service's data for the target record and lists its rows.</summary>
        private void ShowContent(string TargetId)
        {
            Task.Factory.StartNew(() =>
            {
                // The event is raised with false before the request and with true in the finally
                // block, so the end is reported even when the request fails.
                if (GetServiceContent != null) GetServiceContent(this, false);
                try
                {
                    // The permission group is wrapped in commas, so "admins" is sent as
                    // ",admins,". At most 500 rows are requested, starting at the first.
                    VeltevikQueryResult result = ServiceClient.ServiceProxy.GET_ServiceData(ServiceId, TargetId, 500, 0, null, null, null, null, "," + PermissionGroup + ",");
                    // Invoke waits for the UI thread, so the list is filled before the finally
                    // block raises GetServiceContent with true.
                    Invoke(new MethodInvoker(() => FillContent(result)));
                }
                catch (Exception ex)
                {
                    // On failure the list is cleared down to a single Error column holding the
                    // message, so rows from an earlier load do not remain.
                    Invoke(new MethodInvoker(() => { ContentList.Clear(); ContentList.Columns.Add(GlobalLocalizedStrings.Localize("Error"), 600); ContentList.Items.Add(ex.Message); }));
                }
                finally
                {
                    if (GetServiceContent != null) GetServiceContent(this, true);
                }
            });
        }

        private void FillContent(VeltevikQueryResult Result)
        {
            ContentList.BeginUpdate();
            ContentList.Clear();
            // A null result or a result with no rows leaves the list empty, with no columns.
            if (Result != null && Result.Rows != null && Result.Rows.Count > 0)
            {
                // Column headers come from the first row only. Each row's values are then added by
                // position: the first becomes the item text and the rest become subitems.
                foreach (VeltevikColumn column in Result.Rows[0].Columns)
                    ContentList.Columns.Add(column.Name, 120);
                foreach (VeltevikRow row in Result.Rows)
                {
                    // Concatenating with "" turns a null value into an empty string instead of
                    // throwing.
                    ListViewItem item = new ListViewItem("" + row.Columns[0].Value);
                    for (int i = 1; i < row.Columns.Count; i++)
                        item.SubItems.Add("" + row.Columns[i].Value);
                    ContentList.Items.Add(item);
                }
            }
            ContentList.EndUpdate();
        }
    }
}
