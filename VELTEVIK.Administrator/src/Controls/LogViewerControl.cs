/*
 * A WinForms control that shows server-side log records fifty at a time and lets the user filter,
 * sort, page, delete, inspect and export them. Refresh builds a SQL WHERE clause and ORDER BY from
 * the search box, the two exclusion flags, the level combo and the list's sort column, then asks
 * the service proxy on a worker task for one page, which replaces LogResult. The DynamicListView
 * reads LogResult.LogList through its data delegate, and RefreshNavigation rebuilds the position
 * label, the prev/next buttons and the page combo from StartIndex and LogResult.TotalCount.
 * Navigation handlers only move StartIndex and call Refresh. Export reuses the same filter logic
 * but fetches up to 5000 rows as bytes, writes them to a temporary .xlsx file and opens it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using VELTEVIK.ClientServer.Interfaces;
using System.Threading.Tasks;
using VELTEVIK.Types.Const;
using Hik.Communication.ScsServices.Client;

namespace VELTEVIK.Administrator.Controls
{
    public partial class LogViewerControl : UserControl
    {
        #region Members

        /// <summary>
        /// Carries every query, delete and export through its ServiceProxy; assigned once in the
        /// constructor.
        /// </summary>
        private IScsServiceClient<IGarriVio> ServiceClient;
        /// <summary>
        /// Holds no data of its own: GetDataMethod reads LogResult.LogList at draw time, so
        /// replacing LogResult changes what the next list refresh shows.
        /// </summary>
        private DynamicListView<VeltevikLog> DynamicLogList;
        /// <summary>
        /// Zero-based offset of the first record on the current page, moved in steps of 50; for
        /// example page 3 starts at 100.
        /// </summary>
        private int StartIndex = 0;
        /// <summary>
        /// When false, Refresh redraws the cached LogResult without querying the server; the
        /// single-delete handler clears it only around its own Refresh call.
        /// </summary>
        private Boolean ReloadLogList = true;
        public String ContextName = "";

        /// <summary>
        /// When true, both the page query and the export add "log_serviceid IS NULL" to the filter.
        /// </summary>
        public Boolean NoServiceLogs = false;
        /// <summary>
        /// When true, both the page query and the export add "log_procid IS NULL" to the filter.
        /// </summary>
        public Boolean NoProcessLogs = false;
        /// <summary>
        /// Passed as the service filter only while ForProcessId is null, because the process id is
        /// checked first.
        /// </summary>
        public int? ForDataServiceId = null;
        /// <summary>
        /// Looked up by BeforeItemRefresh to name a row's group after the data service whose ID
        /// matches the log's ServiceId.
        /// </summary>
        public List<DataServiceBase> DataServiceList = null;
        public int? ForProcessId = null;
        public List<ProcessBase> ProcessList = null;

        /// <summary>
        /// Both events are raised from the worker task: with false before the server call and with
        /// true in the finally block once it ends, whether it succeeded or not.
        /// </summary>
        public event LocalEventDelegate<Boolean> RefreshLogList;
        public event LocalEventDelegate<Boolean> ExportLogList;

        /// <summary>
        /// Starts as an empty result so RefreshNavigation can show "0 / 0" before the first load;
        /// each reload replaces the whole object.
        /// </summary>
        public VeltevikGetLogsResult LogResult = new VeltevikGetLogsResult();

        #endregion

        #region Constructor

        public LogViewerControl(IScsServiceClient<IGarriVio> serviceClient)
        {
            this.InitializeComponent();
            // The level is set to index 0 before the handler is attached, so this initial
            // selection does not start a query.
            this.cb_loglevel.SelectedIndex = 0;
            this.cb_loglevel.SelectedIndexChanged += new EventHandler(cb_loglevel_SelectedIndexChanged);
            this.ServiceClient = serviceClient;

            this.panelList.Controls.Clear();

            this.DynamicLogList = new DynamicListView<VeltevikLog>();
            // The delegate reads the field each time it runs, so it always sees the most recent
            // LogResult instead of the one present at construction.
            this.DynamicLogList.GetDataMethod = delegate()
            {
                return this.LogResult.LogList;
            };
            // Rows are grouped by GroupName, which BeforeItemRefresh fills in per row from the
            // process and data service lists.
            this.DynamicLogList.GroupMember = "GroupName";
            // Each pair is header text and property name; the property names are the same keys
            // Refresh maps from CurrentSortColumn to database columns.
            this.DynamicLogList.ColumnMember.AddRange(
                new List<KeyValuePair<String, String>>{ 
                    new KeyValuePair<String, String>("ID", "ID"),
                    new KeyValuePair<String, String>(GlobalLocalizedStrings.Localize("COL_LogType"), "LevelName"),
                    new KeyValuePair<String, String>(GlobalLocalizedStrings.Localize("COL_CreatedDate"), "CreatedDate"),
                    new KeyValuePair<String, String>(GlobalLocalizedStrings.Localize("COL_RecordType"), "RecordType"),
                    new KeyValuePair<String, String>(GlobalLocalizedStrings.Localize("COL_Record"), "RecordId"),
                    new KeyValuePair<String, String>(GlobalLocalizedStrings.Localize("COL_LogMessage"), "LogMessage")}
                );
            DynamicLogList.BeforeItemRefresh = this.BeforeItemRefresh;
            this.DynamicLogList.GetContexMenuDelegate = this.GetLogContextMenu;
            this.DynamicLogList.GetMultiContexMenuDelegate = this.GetMultiLogContextMenu;
            this.DynamicLogList.MultiSelect = true;

            this.DynamicLogList.ItemDoubleClick += new VoidDelegate<VeltevikLog>(Show_Log_Properties);
            // A header click re-runs Refresh so the server, not the list, reorders the data across
            // all pages.
            this.DynamicLogList.AfterSortClick += new VoidDelegate(this.Refresh);

            this.DynamicLogList.Dock = DockStyle.Fill;
            this.DynamicLogList.Title = GlobalLocalizedStrings.Localize("CAPT_Logs");
            this.DynamicLogList.Sort(2, true);
            this.panelList.Controls.Add(this.DynamicLogList);
        }

        /// <summary>
        /// Stores the name and appends " - Name" to whatever title is current, so a second call
        /// extends the already extended title; an empty or null name leaves the title unchanged.
        /// </summary>
        public void SetContextName(String Name)
        {
            this.ContextName = Name;
            if (!String.IsNullOrEmpty(Name))
            {
                this.DynamicLogList.Title += " - " + Name;
            }
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Each menu item carries the log in its Tag so the click handler can recover it from the
        /// sender alone.
        /// </summary>
        private ContextMenu GetLogContextMenu(VeltevikLog Log)
        {
            ContextMenu contextMenu = new ContextMenu()
            {
                Tag = Log,
                MenuItems = {                   
                    new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.Log_Delete_Clicked)) { Tag=Log },
                    new MenuItem("-"),
                    new MenuItem(GlobalLocalizedStrings.Localize("MENU_Properties"), new EventHandler(this.Log_Properties_Clicked)){ Tag = Log }
                }
            };

            return contextMenu;
        }

        /// <summary>
        /// The whole selected list travels in the item's Tag, and LogList_Delete_Clicked reads it
        /// back from there.
        /// </summary>
        private ContextMenu GetMultiLogContextMenu(List<VeltevikLog> LogList)
        {
            ContextMenu contextMenu = new ContextMenu()
            {
                Tag = LogList,
                MenuItems = {                   
                    new MenuItem(GlobalLocalizedStrings.Localize("MENU_Delete"), new EventHandler(this.LogList_Delete_Clicked)) { Tag=LogList }
                }
            };

            return contextMenu;
        }

        /// <summary>
        /// Deletes the log by ID on the server and removes it from the cached page, then redraws
        /// from that cache instead of querying again.
        /// </summary>
        private void Log_Delete_Clicked(object sender, EventArgs e)
        {
            VeltevikLog Log = (VeltevikLog)((MenuItem)sender).Tag;
            // Delete Log
            this.ServiceClient.ServiceProxy.DELETE_Logs(null, null, Log.ID, null, null, null, null, "");
            // Delete Cache Log
            this.LogResult.LogList.Remove(Log);
            // Refresh Log List 
            this.ReloadLogList = false;
            // With ReloadLogList false this runs synchronously: navigation, list redraw and base
            // refresh, after which the flag is restored so later refreshes query the server.
            this.Refresh();
            this.ReloadLogList = true;
        }

        /// <summary>
        /// Deletes every selected log in one server call on a worker task, then reloads the page
        /// from the server; an empty selection makes no call at all.
        /// </summary>
        private void LogList_Delete_Clicked(object sender, EventArgs e)
        {
            List<VeltevikLog> LogList = (List<VeltevikLog>)((MenuItem)sender).Tag;
            List<int> LogIdList = new List<int>();
            // For logs with IDs 4 and 9 this yields [4, 9], which ToSQLArrayString turns into the
            // contents of the IN list.
            LogList.ForEach(l => LogIdList.Add(l.ID));
            if (LogIdList.Count > 0)
            {
                Task.Factory.StartNew(() =>
                {
                    // Delete Logs
                    this.ServiceClient.ServiceProxy.DELETE_Logs(null, null, null, null, null, null, null, "log_id IN (" + LogIdList.ToSQLArrayString(false) + ")");
                    // The reload is handed back to the control's thread through Invoke, because
                    // Refresh touches controls.
                    this.Invoke(new MethodInvoker(this.Refresh));
                });
            }
        }

        private void Log_Properties_Clicked(object sender, EventArgs e)
        {
            VeltevikLog Log = (VeltevikLog)((MenuItem)sender).Tag;
            this.Show_Log_Properties(Log);
        }

        /// <summary>
        /// Shared by row double-click and the Properties menu item; the log is wrapped in a
        /// VeltevikLogViewer and shown in a modal property form.
        /// </summary>
        private void Show_Log_Properties(VeltevikLog Log)
        {
            VeltevikLogViewer logView = new VeltevikLogViewer(Log);
            VELTEVIK.Administrator.Forms.ClassPropertyForm<VeltevikLogViewer> f = new Forms.ClassPropertyForm<VeltevikLogViewer>(logView);
            f.ShowDialog();
        }

        /// <summary>
        /// Runs for each row before it is drawn and only sets GroupName; when both a process and a
        /// data service match, the data service name wins because it is assigned second, and with
        /// no match the old GroupName stays.
        /// </summary>
        private void BeforeItemRefresh(VeltevikLog CurrentLog, ListViewItem li)
        {
            if (this.ProcessList != null)
            {
                ProcessBase p = this.ProcessList.Find(item => item.ID == CurrentLog.ProcessId);
                if (p != null)
                    CurrentLog.GroupName = p.ToString();
            }
            if (this.DataServiceList != null)
            {
                DataServiceBase d = this.DataServiceList.Find(item => item.ID == CurrentLog.ServiceId);
                if (d != null)
                    CurrentLog.GroupName = d.ToString();
            }
        }

        #endregion

        #region Refresh

        public override void Refresh()
        {
            // Navigation is redrawn first from the current StartIndex and cached total, so the
            // buttons react at once; it is redrawn again after the new page arrives.
            this.RefreshNavigation();

            if (ReloadLogList)
            {
                String WhereClause = "";

                // Each space-separated word becomes a LIKE test on four columns: within one column
                // the words are ANDed, and the four column groups are ORed. For "err 12" a row
                // matches if its record type contains both words, or its record id does, or its
                // message does, or its formatted date does.
                if (!String.IsNullOrEmpty(this.tb_search.Text))
                {
                    String logTypeClause = "";
                    String recordIdClause = "";
                    String logMessageClause = "";
                    String createdDateClause = "";

                    foreach (String s in this.tb_search.Text.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Despite its variable name, this clause tests log_recordtype.
                        logTypeClause = logTypeClause.AddAndWhereClause("log_recordtype LIKE '%" + s.ToEscapedSql() + "%'");
                        recordIdClause = recordIdClause.AddAndWhereClause("log_recordid LIKE '%" + s.ToEscapedSql() + "%'");
                        logMessageClause = logMessageClause.AddAndWhereClause("log_message LIKE '%" + s.ToEscapedSql() + "%'");
                        // Styles 104 and 114 render the date as dd.mm.yyyy and the time as
                        // hh:mi:ss:mmm; joined by a space, a word can match either part.
                        createdDateClause = createdDateClause.AddAndWhereClause("CONVERT(nvarchar(max), log_createddate, 104) + ' ' + CONVERT(nvarchar(max), log_createddate, 114) LIKE '%" + s.ToEscapedSql() + "%'");
                    }

                    if (!String.IsNullOrEmpty(logTypeClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + logTypeClause + ")");
                    }
                    if (!String.IsNullOrEmpty(recordIdClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + recordIdClause + ")");
                    }
                    if (!String.IsNullOrEmpty(logMessageClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + logMessageClause + ")");
                    }
                    if (!String.IsNullOrEmpty(createdDateClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + createdDateClause + ")");
                    }
                    if (!String.IsNullOrEmpty(WhereClause))
                    {
                        // The outer parentheses keep the OR group together, so the exclusion flags
                        // added next apply to all of it.
                        WhereClause = "(" + WhereClause + ")";
                    }
                }
                if (this.NoServiceLogs)
                {
                    WhereClause = WhereClause.AddAndWhereClause("log_serviceid IS NULL");
                }
                if (this.NoProcessLogs)
                {
                    WhereClause = WhereClause.AddAndWhereClause("log_procid IS NULL");
                }
                // Index 0 leaves the level null, so no level is passed; indexes 1 to 5 map to
                // levels in the combo's item order.
                MessageLevels? maxLevel = null;
                switch (this.cb_loglevel.SelectedIndex)
                {
                    case 1: maxLevel = MessageLevels.Message; break;
                    case 2: maxLevel = MessageLevels.Warning; break;
                    case 3: maxLevel = MessageLevels.Error; break;
                    case 4: maxLevel = MessageLevels.Critical; break;
                    case 5: maxLevel = MessageLevels.Debug; break;
                }
                // Sortieren
                String orderBy = null;
                // CurrentSortColumn is a property name, optionally followed by a second word; any
                // second word turns on DESC, and an unknown property leaves orderBy null.
                if (!String.IsNullOrEmpty(this.DynamicLogList.CurrentSortColumn))
                {
                    String[] parts = this.DynamicLogList.CurrentSortColumn.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    switch (parts[0])
                    {
                        case "ID":
                            orderBy = "log_id";
                            break;
                        case "LevelName":
                            orderBy = "log_level";
                            break;
                        case "CreatedDate":
                            orderBy = "log_createddate";
                            break;
                        case "RecordType":
                            orderBy = "log_recordtype";
                            break;
                        case "RecordId":
                            orderBy = "log_recordid";
                            break;
                        case "LogMessage":
                            orderBy = "log_message";
                            break;
                    }
                    if (!String.IsNullOrEmpty(orderBy) && parts.Length == 2)
                    {
                        orderBy = orderBy + " DESC";
                    }
                }
                else
                {
                    // Without a sort column the newest records come first.
                    orderBy = "log_createddate DESC";
                }

                // Filter, level and order are captured as built above, but StartIndex is read when
                // the task runs. Page size 50 matches the arithmetic in RefreshNavigation and the
                // navigation handlers, and only one of process id or service id is ever passed.
                Task.Factory.StartNew(delegate()
                {
                    if (this.RefreshLogList != null) this.RefreshLogList(this, false);
                    try
                    {
                        if (this.ForProcessId != null)
                        {
                            this.LogResult = this.ServiceClient.ServiceProxy.GET_LogsResult(null, maxLevel, null, this.ForProcessId.Value, null, null, null, null, null, WhereClause, orderBy, 50, this.StartIndex);
                        }
                        else if (this.ForDataServiceId != null)
                        {
                            this.LogResult = this.ServiceClient.ServiceProxy.GET_LogsResult(null, maxLevel, null, null, null, this.ForDataServiceId.Value, null, null, null, WhereClause, orderBy, 50, this.StartIndex);
                        }
                        else
                        {
                            this.LogResult = this.ServiceClient.ServiceProxy.GET_LogsResult(null, maxLevel, null, null, null, null, null, null, null, WhereClause, orderBy, 50, this.StartIndex);
                        }
                        this.DynamicLogList.Refresh();

                        // Navigation is redrawn on the control's thread with the new TotalCount
                        // once the page has arrived.
                        this.Invoke(new MethodInvoker(RefreshNavigation));
                    }
                    catch (Exception ex)
                    {
                        // Any failure of the query or redraw is shown to the user; the finally
                        // block still raises RefreshLogList with true.
                        MessageBox.Show(VeltevikUtils.FormatException(ex), "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        if (this.RefreshLogList != null) this.RefreshLogList(this, true);
                    }
                });
            }
            else
            {
                // Cached path used after a single delete: redraw the current LogResult without a
                // server call.
                this.DynamicLogList.Refresh();
                base.Refresh();
            }
        }

        #endregion

        #region RefreshNavigation

        /// <summary>
        /// Derives all paging controls from StartIndex and TotalCount. With 120 records and
        /// StartIndex 50: label "51 / 120", prev enabled, next enabled since 100 &lt; 120, pages 1
        /// to 3 listed and index 1 selected.
        /// </summary>
        private void RefreshNavigation()
        {
            // Position
            if (this.LogResult.TotalCount > 0)
            {
                // The label shows the position of the first record on the page, not the page
                // number.
                this.lblposition.Text = (this.StartIndex + 1).ToString() + " / " + this.LogResult.TotalCount.ToString();
            }
            else
            {
                this.lblposition.Text = "0 / 0";
            }

            // Vorhanden ?
            if (this.StartIndex <= 0)
            {
                this.btn_prev.Enabled = false;
            }
            else
            {
                this.btn_prev.Enabled = true;
            }

            // Next stays enabled only while another record exists past this page of 50; with 100
            // records and StartIndex 50 it is disabled.
            if (this.StartIndex + 50 < this.LogResult.TotalCount)
            {
                this.btn_next.Enabled = true;
            }
            else
            {
                this.btn_next.Enabled = false;
            }

            // Select Page

            int i = 0;
            int Page = 1;
            // Clearing sets SelectedIndex to -1 and re-selecting raises SelectedIndexChanged, but
            // that handler ignores -1 and the current page, so rebuilding here does not trigger
            // another query.
            this.cb_pageselect.Items.Clear();
            while (i < this.LogResult.TotalCount)
            {
                this.cb_pageselect.Items.Add(Page);
                i += 50;
                Page++;
            }
            int SelectPage = this.StartIndex / 50;
            // With no records, or a StartIndex past the last page, nothing is selected.
            if (this.cb_pageselect.Items.Count > SelectPage)
            {
                this.cb_pageselect.SelectedIndex = SelectPage;
            }
        }

        #endregion

        #region Button-Events

        private void btn_refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void btn_prev_Click(object sender, EventArgs e)
        {
            // Clamped at zero so prev from a partial offset lands on the first page.
            this.StartIndex -= 50;
            if (this.StartIndex < 0)
            {
                this.StartIndex = 0;
            }
            this.Refresh();
        }

        private void btn_next_Click(object sender, EventArgs e)
        {
            // No upper bound here; RefreshNavigation disables this button when no further page
            // exists.
            this.StartIndex += 50;
            this.Refresh();
        }

        /// <summary>
        /// Ignores -1 and the page already shown; the second check stops a loop when
        /// RefreshNavigation re-selects the current page.
        /// </summary>
        private void cb_pageselect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cb_pageselect.SelectedIndex > -1)
            {
                int i = this.StartIndex / 50;
                if (this.cb_pageselect.SelectedIndex != i)
                {
                    // Page index 2 sets StartIndex to 100.
                    this.StartIndex = this.cb_pageselect.SelectedIndex * 50;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// After confirmation, builds the same filter and order as Refresh, but the server returns
        /// up to 5000 rows from StartIndex as a file's bytes instead of a page of objects.
        /// </summary>
        private void btn_export_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_LogConfirmExport"), GlobalLocalizedStrings.Localize("CONF_LogExport"), MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                String WhereClause = "";

                if (!String.IsNullOrEmpty(this.tb_search.Text))
                {
                    String logTypeClause = "";
                    String recordIdClause = "";
                    String logMessageClause = "";
                    String createdDateClause = "";

                    foreach (String s in this.tb_search.Text.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        logTypeClause = logTypeClause.AddAndWhereClause("log_recordtype LIKE '%" + s.ToEscapedSql() + "%'");
                        recordIdClause = recordIdClause.AddAndWhereClause("log_recordid LIKE '%" + s.ToEscapedSql() + "%'");
                        logMessageClause = logMessageClause.AddAndWhereClause("log_message LIKE '%" + s.ToEscapedSql() + "%'");
                        createdDateClause = createdDateClause.AddAndWhereClause("CONVERT(nvarchar(max), log_createddate, 104) + ' ' + CONVERT(nvarchar(max), log_createddate, 114) LIKE '%" + s.ToEscapedSql() + "%'");
                    }

                    if (!String.IsNullOrEmpty(logTypeClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + logTypeClause + ")");
                    }
                    if (!String.IsNullOrEmpty(recordIdClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + recordIdClause + ")");
                    }
                    if (!String.IsNullOrEmpty(logMessageClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + logMessageClause + ")");
                    }
                    if (!String.IsNullOrEmpty(createdDateClause))
                    {
                        WhereClause = WhereClause.AddOrWhereClause("(" + createdDateClause + ")");
                    }
                    if (!String.IsNullOrEmpty(WhereClause))
                    {
                        WhereClause = "(" + WhereClause + ")";
                    }
                }
                if (this.NoServiceLogs)
                {
                    WhereClause = WhereClause.AddAndWhereClause("log_serviceid IS NULL");
                }
                if (this.NoProcessLogs)
                {
                    WhereClause = WhereClause.AddAndWhereClause("log_procid IS NULL");
                }
                MessageLevels? maxLevel = null;
                switch (this.cb_loglevel.SelectedIndex)
                {
                    case 1: maxLevel = MessageLevels.Message; break;
                    case 2: maxLevel = MessageLevels.Warning; break;
                    case 3: maxLevel = MessageLevels.Error; break;
                    case 4: maxLevel = MessageLevels.Critical; break;
                    case 5: maxLevel = MessageLevels.Debug; break;
                }
                // Sortieren
                String orderBy = null;
                if (!String.IsNullOrEmpty(this.DynamicLogList.CurrentSortColumn))
                {
                    String[] parts = this.DynamicLogList.CurrentSortColumn.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    switch (parts[0])
                    {
                        case "ID":
                            orderBy = "log_id";
                            break;
                        case "LevelName":
                            orderBy = "log_level";
                            break;
                        case "CreatedDate":
                            orderBy = "log_createddate";
                            break;
                        case "RecordType":
                            orderBy = "log_recordtype";
                            break;
                        case "RecordId":
                            orderBy = "log_recordid";
                            break;
                        case "LogMessage":
                            orderBy = "log_message";
                            break;
                    }
                    if (!String.IsNullOrEmpty(orderBy) && parts.Length == 2)
                    {
                        orderBy = orderBy + " DESC";
                    }
                }
                else
                {
                    orderBy = "log_createddate DESC";
                }

                Task.Factory.StartNew(delegate()
                {
                    // Raised with false before the export call and with true in the finally block,
                    // from the worker task.
                    if (this.ExportLogList != null) this.ExportLogList(this, false);
                    try
                    {
                        Byte[] data = null;
                        if (this.ForProcessId != null)
                        {
                            data = this.ServiceClient.ServiceProxy.EXPORT_Logs(null, maxLevel, null, this.ForProcessId.Value, null, null, null, WhereClause, orderBy, 5000, this.StartIndex);
                        }
                        else if (this.ForDataServiceId != null)
                        {
                            data = this.ServiceClient.ServiceProxy.EXPORT_Logs(null, maxLevel, null, null, this.ForDataServiceId.Value, null, null, WhereClause, orderBy, 5000, this.StartIndex);
                        }
                        else
                        {
                            data = this.ServiceClient.ServiceProxy.EXPORT_Logs(null, maxLevel, null, null, null, null, null, WhereClause, orderBy, 5000, this.StartIndex);
                        }
                        // The time stamp in the name (yyyyMMdd_HHmmss) keeps repeated exports from
                        // sharing a file name.
                        String path = "veltevik_logs" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                        System.IO.File.WriteAllBytes(System.IO.Path.GetTempPath() + @"\" + path, data);
                        // Process.Start with a file path opens it through the shell, in whatever
                        // program handles .xlsx files.
                        System.Diagnostics.Process.Start(System.IO.Path.GetTempPath() + @"\" + path);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(VeltevikUtils.FormatException(ex), "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        if (this.ExportLogList != null) this.ExportLogList(this, true);
                    }
                });
            }
        }

        /// <summary>
        /// Only the Enter key starts a search, so typing alone sends no queries.
        /// </summary>
        private void tb_search_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Attached in the constructor after the initial selection; each later level change reloads
        /// the current page.
        /// </summary>
        private void cb_loglevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        #endregion
    }
}
