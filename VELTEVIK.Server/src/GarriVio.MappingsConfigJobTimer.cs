/*
 * Runs the server side of service calls for this partial class. It emails a status report with an
 * Excel attachment and handles data mappings through the database wrapper singleton. It forwards
 * login and logout, reads and writes the global configuration (including creating the database on
 * first setup), gives file access limited to listed folders, and controls two timers.
 * StartJobTimer checks the licence and version, then starts a one-shot job timer. Each tick resets
 * orphaned in-progress actions, starts queued actions up to the free slot count through
 * ExcecuteJob, and restarts the timer in its finally block. Running work is tracked in three
 * dictionaries keyed by action ID, all guarded by a lock on RunningActions.
 */
namespace VELTEVIK.Server
{
    using VELTEVIK.ClientServer.Classes;
    using VELTEVIK.ClientServer.Interfaces;
    using VELTEVIK.Common;
    using VELTEVIK.Common.Classes;
    using VELTEVIK.Common.Licence;
    using VELTEVIK.Server.Properties;
    using VELTEVIK.Types;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Timers;
    using Hik.Communication.ScsServices.Service;
    using ClosedXML.Excel;

    public partial class GarriVio : ScsService, IGarriVio
    {
        /// <summary>
        /// Builds one worksheet per process and one summary entry per process, then mails both.
        /// minCreatedDate is passed through as the lower created-date filter for each process's
        /// action list. It returns without doing anything when no status-report address is
        /// configured.
        /// </summary>
        public void SendStatusReportMail(DateTime? minCreatedDate)
        {
            // Send mail
            if (string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.MailAddressStatusReports))
            {
                return;
            }

            // The path ends with a separator so template file names can simply be appended. The
            // folder is "Templates" next to the executing assembly.
            string templatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
            string summaryTemplateFile = "StatusReportSummaryMail.htm";
            // If the template file is missing, nothing is built or sent and no error is raised.
            if (File.Exists(templatePath + summaryTemplateFile))
            {
                EmailTemplateEngine myTemplateSummary = new EmailTemplateEngine(File.ReadAllText(templatePath + summaryTemplateFile));
                // This one process list drives both the worksheets and the mail summary, so they
                // always cover the same processes.
                List<ProcessBase> myProcesses = GET_ProcessBase_List(0, null, false, false);
                List<StatusReportSummary> myStatusResultList = new List<StatusReportSummary>();

                ExcelEngine excel = new ExcelEngine();
                // Ten headers, in the same order as the ten cells written per action below. The
                // fifth, "Status", is the only one not localized. Reordering one list without the
                // other misaligns the columns.
                List<string> ColumnHeaders = new List<string>() {
                                    GlobalLocalizedStrings.Localize("COL_Action"),
                                    GlobalLocalizedStrings.Localize("COL_CreatedDate"),
                                    GlobalLocalizedStrings.Localize("COL_ActionExecuteDate"),
                                    GlobalLocalizedStrings.Localize("COL_ActionStartTypeName"),
                                    "Status",
                                    GlobalLocalizedStrings.Localize("COL_Successful"),
                                    GlobalLocalizedStrings.Localize("COL_Failed"),
                                    GlobalLocalizedStrings.Localize("COL_Warning"),
                                    GlobalLocalizedStrings.Localize("COL_Skipped"),
                                    GlobalLocalizedStrings.Localize("COL_Repeat")
                                };

                foreach (ProcessBase myProcess in myProcesses)
                {
                    // The sheet name is the ID and name joined by " - ". For example, process 7
                    // named Import gives "7 - Import".
                    excel.AddSheet(myProcess.ID + " - " + myProcess.Name);
                    // The cursor is reset to the top-left cell on each new sheet, because the
                    // previous sheet left it below its last row.
                    excel.Row(1); excel.Column(1);
                    // Header
                    foreach (string ColumnHeader in ColumnHeaders)
                    {
                        excel.Add(ColumnHeader);
                        excel.NextColumn();
                    }
                    // The range spans row 1, columns 1 to 10, so only the header row is made bold.
                    excel.Range(1, 1, 1, ColumnHeaders.Count);
                    excel.CurrentRange.Style.Font.Bold = true;
                    // Each action below writes ten cells and calls NextColumn between them. After
                    // the tenth cell it calls only NextRow; no Column call appears inside the
                    // loop.
                    excel.NextRow();

                    // Detail
                    List<VeltevikAction> myActionList = GET_Action_List(myProcess.ID, null, null, null, minCreatedDate, null, null);
                    foreach (var myAction in myActionList)
                    {
                        excel.Add(myAction.ID);
                        excel.NextColumn();
                        excel.Add(myAction.CreatedDate);
                        excel.NextColumn();
                        excel.Add(myAction.ExecuteDate);
                        excel.NextColumn();
                        excel.Add(myAction.StartTypeName);
                        excel.NextColumn();
                        excel.Add(myAction.StatusName);
                        excel.NextColumn();
                        // Columns six to ten hold only the counts of the record ID lists, not the
                        // IDs themselves.
                        excel.Add(myAction.SuccessfullRecordIds.Count);
                        excel.NextColumn();
                        excel.Add(myAction.FailedRecordIds.Count);
                        excel.NextColumn();
                        excel.Add(myAction.WarnedRecordIds.Count);
                        excel.NextColumn();
                        excel.Add(myAction.SkippedRecordIds.Count);
                        excel.NextColumn();
                        excel.Add(myAction.RepeatRecordIds.Count);
                        excel.NextRow();
                    }
                    // Widths are adjusted after all rows are written, so they account for the data
                    // as well as the headers.
                    excel.AdjustWidth();

                    // The summary is built from the same action list as the sheet, so the mail
                    // body and the attachment agree.
                    StatusReportSummary myStatusReportSummary = new StatusReportSummary(myProcess.ToString(), myProcess.ID, myActionList);
                    myStatusResultList.Add(myStatusReportSummary);
                }

                // Both template placeholders get the same summary list; the template decides what
                // each one shows.
                myTemplateSummary.ParseObjectList("ProcessExecution", new List<object>(myStatusResultList));
                myTemplateSummary.ParseObjectList("ProcessResult", new List<object>(myStatusResultList));

                // The workbook is written to memory and rewound to position 0. Without the rewind,
                // the attachment would be read from the end of the stream and come out empty.
                MemoryStream stream = new MemoryStream();
                excel.SaveAsStream(stream);
                stream.Position = 0;
                try
                {
                    // A send failure is reported through OnServerError, wrapped under "Mail", and
                    // not rethrown. So the stream is closed after the try in both outcomes.
                    VeltevikGlobalConfig.Instance.SendMail(VeltevikGlobalConfig.Instance.MailAddressStatusReports, "VELTEVIK - Status", myTemplateSummary.ToString(), true, stream);
                }
                catch (System.Exception exc)
                {
                    OnServerError(new System.Exception("Mail", exc));
                }
                stream.Close();
            }

        }

        /// <summary>
        /// Hands the caller's where clause straight to the wrapper. Note that the wrapper takes
        /// orderBy before MaxCount and StartIndex.
        /// </summary>
        public List<VeltevikDataMapping> GET_DataMapping_List(string WhereClause, int? MaxCount = null, int? StartIndex = null, string orderBy = null)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataMapping(WhereClause, orderBy, MaxCount, StartIndex);
        }

        /// <summary>
        /// Runs two queries with the same where clause. TotalCount ignores MaxCount and StartIndex,
        /// so it serves for paging. For example, 250 matches with MaxCount 50 give 50 mappings and
        /// a TotalCount of 250.
        /// </summary>
        public VeltevikGetDataMappingResult GET_DataMappingListResult(string WhereClause, int? MaxCount = null, int? StartIndex = null, string orderBy = null)
        {
            VeltevikGetDataMappingResult myResult = new VeltevikGetDataMappingResult();
            myResult.MappingList = VeltevikDatabaseWrapper.Instance.GetDataMapping(WhereClause, orderBy, MaxCount, StartIndex);
            myResult.TotalCount = VeltevikDatabaseWrapper.Instance.GetDataMappingCount(WhereClause);
            return myResult;
        }

        public VeltevikDataMapping GET_DataMapping_ById(int mappingId)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataMappingById(mappingId);
        }

        public VeltevikDataMapping GET_DataMapping_BySourceId(int processId, string sourceRecordId)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataMappingBySourceId(processId, sourceRecordId);
        }

        public VeltevikDataMapping GET_DataMapping_ByTargetId(int processId, string targetRecordId)
        {
            return VeltevikDatabaseWrapper.Instance.GetDataMappingByTargetId(processId, targetRecordId);
        }

        /// <summary>
        /// Sends one message before and one after the delete. If the delete throws, the second
        /// message is never sent.
        /// </summary>
        public void DELETE_DataMappings_ByProcessId(int processId)
        {
            OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_DeleteMappings"), processId)));
            VeltevikDatabaseWrapper.Instance.DeleteDataMappingsByProcessId(processId);
            OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_DeletedMappings"), processId)));
        }

        public void DELETE_DataMapping(int dataMappingId)
        {
            OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_DeleteMapping"), dataMappingId)));
            VeltevikDatabaseWrapper.Instance.DeleteDataMapping(dataMappingId);
            OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_DeletedMapping"), dataMappingId)));
        }

        /// <summary>
        /// Only flips the deleted flag; unlike the delete methods, it sends no messages.
        /// </summary>
        public void SET_DELETED_DataMapping(int dataMappingId, bool isDeleted)
        {
            VeltevikDatabaseWrapper.Instance.SetDeletedDataMapping(dataMappingId, isDeleted);
        }

        public void RESET_DataMappings_ByProcessId(int processId)
        {
            OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_ResetMappings"), processId)));
            VeltevikDatabaseWrapper.Instance.ResetDataMappingsByProcessId(processId);
            OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_ResetedMappings"), processId)));
        }

        public VeltevikDataMapping ADD_DataMapping(VeltevikDataMapping DataMapping)
        {
            OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_MappingSave")));
            // Refuses the new mapping if any mapping in the same process already has its source ID
            // or its target ID. For example, if process 3 holds source A with target X, adding
            // source A with target Y is refused. The IDs are converted with ToVeltevikString,
            // escaped with ToEscapedSql and quoted. On conflict it returns null, so callers must
            // check the result.
            if (VeltevikDatabaseWrapper.Instance.GetDataMapping("(map_sourceid = '" + DataMapping.SourceRecordId.ToVeltevikString().ToEscapedSql() + "' OR map_targetid = '" + DataMapping.TargetRecordId.ToVeltevikString().ToEscapedSql() + "') AND map_procid = " + DataMapping.ProcessId).Count <= 0)
            {
                DataMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(DataMapping);
                OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_MappingSaved")));
                return DataMapping;
            }
            else
            {
                OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("ERR_DataMappingExists")));
                return null;
            }
        }

        public VeltevikDataMapping SAVE_DataMapping(VeltevikDataMapping DataMapping)
        {
            OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_MappingSave")));
            // Same check as ADD_DataMapping, but it excludes the mapping's own ID, so saving a
            // mapping whose IDs are unchanged does not collide with itself.
            if (VeltevikDatabaseWrapper.Instance.GetDataMapping("(map_sourceid = '" + DataMapping.SourceRecordId.ToVeltevikString().ToEscapedSql() + "' OR map_targetid = '" + DataMapping.TargetRecordId.ToVeltevikString().ToEscapedSql() + "') AND map_procid = " + DataMapping.ProcessId + " AND map_id != " + DataMapping.ID).Count <= 0)
            {
                DataMapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(DataMapping);
                OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_MappingSaved")));
                return DataMapping;
            }
            else
            {
                OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("ERR_DataMappingExists")));
                return null;
            }
        }

        /// <summary>
        /// Reads host info only on first use and caches it in ServerHostInfo. Later reads return
        /// the cached name and address even if the host changes.
        /// </summary>
        public string ServerName
        {
            get
            {
                if (ServerHostInfo == null)
                {
                    ServerHostInfo = GET_ServerHostInfo();
                }
                return ServerHostInfo.HostNameAndIpAddress;
            }
        }

        public string ServerGuid
        {
            get
            {
                return VeltevikGlobalConfig.Instance.ServerGuid;
            }
        }

        /// <summary>
        /// Builds new host info on every call; only ServerName caches it.
        /// </summary>
        public HostInfo GET_ServerHostInfo()
        {
            return HostInfo.FromLocalhost();
        }

        /// <summary>
        /// Both login methods act on CurrentClient, the caller of the current service request. They
        /// differ only in the final flag, which is true for SilentLogin.
        /// </summary>
        public bool Login(string User, string Password)
        {
            return OnUserLogin(CurrentClient, User, Password, false);
        }

        public bool SilentLogin(string User, string Password)
        {
            return OnUserLogin(CurrentClient, User, Password, true);
        }

        public void Logout()
        {
            OnUserLogout(CurrentClient);
        }

        /// <summary>
        /// The debug levels are static, so the change applies to every client of this server, not
        /// just the caller.
        /// </summary>
        public void SET_ServerDebugLevel(Const.MessageLevels debugLevel)
        {
            GarriVio.ServerDebugLevel = debugLevel;
        }

        public void SET_ProcessDebugLevel(Const.MessageLevels debugLevel)
        {
            GarriVio.ProcessDebugLevel = debugLevel;
        }

        public List<VeltevikParam> GET_GlobalConfig()
        {
            // Copies the parameters into a new list, so adding the two licence entries does not
            // change the configuration's own list. SET_GlobalConfig strips these same entries
            // again.
            List<VeltevikParam> myConfig = new List<VeltevikParam>(VeltevikGlobalConfig.Instance.Params);
            myConfig.Add(new VeltevikParam("GarriVioSerial", VeltevikLicenceInfo.Instance.Serial));
            myConfig.Add(new VeltevikParam("GarriVioConnectionCount", VeltevikLicenceInfo.Instance.ConnectionsCount));
            return myConfig;
        }

        /// <summary>
        /// Returns true only when the URL can be opened; nothing is read from it. Any exception,
        /// whether from the proxy, DNS or HTTP, gives false. The proxy is created with
        /// bypassOnLocal set to true, and credentials are attached only when a proxy user is
        /// configured.
        /// </summary>
        public bool RUN_ConnectionCheck()
        {
            bool myResult = false;
            try
            {
                using (var client = new ConnectionCheck())
                {
                    if (!string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.Proxy))
                    {
                        client.Proxy = new System.Net.WebProxy(VeltevikGlobalConfig.Instance.Proxy, true);
                        if (!string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.ProxyUser))
                        {
                            client.Proxy.Credentials = new NetworkCredential(VeltevikGlobalConfig.Instance.ProxyUser, VeltevikGlobalConfig.Instance.ProxyPassword);
                        }
                    }

                    using (var stream = client.OpenRead("http://support.vendor.example/licence.asp"))
                    {
                        myResult = true;
                    }
                }
            }
            catch
            {
            }

            return myResult;
        }

        public void SET_GlobalConfig(List<VeltevikParam> myParams, bool FirstInit = false, bool Update = false)
        {
            // Removes the read-only entries a client may send back, including the two added by
            // GET_GlobalConfig, so they are never stored. FindIndex removes only the first match
            // of each name.
            int myIndex = myParams.FindIndex(p => p.Name == "GarriVioOnlineStatus");
            if (myIndex > -1)
            {
                myParams.RemoveAt(myIndex);
            }
            myIndex = myParams.FindIndex(p => p.Name == "GarriVioSerial");
            if (myIndex > -1)
            {
                myParams.RemoveAt(myIndex);
            }
            myIndex = myParams.FindIndex(p => p.Name == "GarriVioConnectionCount");
            if (myIndex > -1)
            {
                myParams.RemoveAt(myIndex);
            }
            // The parameters are applied before the connection test because the test reads the
            // database settings from the configuration.
            VeltevikGlobalConfig.Instance.Params = myParams;
            // On a normal call, a connection that fails or throws switches to the first-init path,
            // which creates the database.
            if (!FirstInit)
            {
                // Test connection
                try
                {
                    VeltevikDbWrapper myWrapper = new VeltevikSqlWrapper(VeltevikGlobalConfig.Instance.DatabaseServer, VeltevikGlobalConfig.Instance.DatabaseUser, VeltevikGlobalConfig.Instance.DatabasePassword, VeltevikGlobalConfig.Instance.Database);
                    if (!myWrapper.Connect())
                    { FirstInit = true; }
                }
                catch
                {
                    FirstInit = true;
                }
            }
            if (FirstInit)
            {
                // First init
                string myDatabase = VeltevikGlobalConfig.Instance.Database ?? string.Empty;
                // The name is bracket-quoted with any ] doubled, so "a]b" becomes "[a]]b]". In the
                // sys.databases lookup, quotes are doubled instead. A null database name becomes
                // an empty string.
                string myDatabaseIdentifier = "[" + myDatabase.Replace("]", "]]") + "]";
                // This wrapper is given no database, because the target database may not exist
                // yet.
                VeltevikDbWrapper myWrapper = new VeltevikSqlWrapper(VeltevikGlobalConfig.Instance.DatabaseServer, VeltevikGlobalConfig.Instance.DatabaseUser, VeltevikGlobalConfig.Instance.DatabasePassword);
                myWrapper.ExecuteNonReader("IF NOT EXISTS(SELECT * FROM sys.databases WHERE name = '" + myDatabase.Replace("'", "''") + "') CREATE DATABASE " + myDatabaseIdentifier);
                myWrapper.ExecuteNonReader("ALTER DATABASE " + myDatabaseIdentifier + " SET RECOVERY SIMPLE");
                myWrapper.Close();
                // The connection is closed before Database is set, so the embedded creation script
                // runs against the new database.
                myWrapper.Database = VeltevikGlobalConfig.Instance.Database;
                myWrapper.ExecuteScript(Resources.CreateDatabase);
                myWrapper.Close();
                VeltevikGlobalConfig.Instance.FirstInitDone = true;
                VeltevikGlobalConfig.Instance.Save();
            }

            // The parameters are applied and saved again on every path, whether or not first init
            // ran, before the licence state is refreshed with true.
            VeltevikGlobalConfig.Instance.Params = myParams;
            VeltevikGlobalConfig.Instance.Save();
            VeltevikLicenceInfo.Instance.QueryLicenceState(true);

            // With Update set, the update script runs against the configured database. The
            // server's info record is then created or refreshed by ServerGuid. Failures in the
            // record step are swallowed and do not stop the method.
            if (Update)
            {
                // Update database
                new VeltevikSqlWrapper(VeltevikGlobalConfig.Instance.DatabaseServer, VeltevikGlobalConfig.Instance.DatabaseUser, VeltevikGlobalConfig.Instance.DatabasePassword, VeltevikGlobalConfig.Instance.Database).ExecuteScript(Resources.UpdateDatabase);

                // Save server info to base
                try
                {
                    var myInfo = VeltevikDatabaseWrapper.Instance.GetServerInfo(null, VeltevikGlobalConfig.Instance.ServerGuid);
                    if (myInfo == null)
                    {
                        myInfo = new GarriVioInfo();
                    }
                    myInfo.Name = this.ServerName;
                    myInfo.ServerGuid = this.ServerGuid;
                    VeltevikDatabaseWrapper.Instance.SaveServerInfo(myInfo);
                }
                catch { }
            }

            if (VeltevikLicenceInfo.Instance.CheckUpdateNotify(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), VeltevikGlobalConfig.Instance.NewestVersionNotified))
            {
                SEND_UpdateNotify();
            }
            // Startup runs last, only after the configuration, database and licence state are in
            // place.
            OnStartUp(false);
        }

        /// <summary>The file's full path when it lies inside a folder that the server lists to clients (logs, resources, processes, connections); refused otherwise.</summary>
        private static string ListedFile(string filename)
        {
            // GetFullPath resolves ".." segments before the prefix test. Each folder gets exactly
            // one trailing separator, so a folder such as logs does not match logs2. The
            // comparison is ordinal and therefore case-sensitive. The Resources folder is built
            // with a literal backslash.
            string path = Path.GetFullPath(filename);
            foreach (string folder in new[] { VeltevikGlobalConfig.Instance.LogPath, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\", VeltevikGlobalConfig.Instance.ProcessPath, VeltevikGlobalConfig.Instance.ConnectionPath })
                if (path.StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    return path;
            throw new UnauthorizedAccessException(filename);
        }

        /// <summary>
        /// The path is checked through ListedFile before any file access, so a refused name throws
        /// UnauthorizedAccessException and nothing is read.
        /// </summary>
        public byte[] GET_FILE(string filename)
        {
            return File.ReadAllBytes(ListedFile(filename));
        }

        /// <summary>
        /// Checked the same way as GET_FILE. An allowed path is created or overwritten with
        /// content.
        /// </summary>
        public void SAVE_FILE(string filename, byte[] content)
        {
            File.WriteAllBytes(ListedFile(filename), content);
        }

        /// <summary>
        /// Checked the same way as GET_FILE before deleting.
        /// </summary>
        public void DELETE_FILE(string filename)
        {
            File.Delete(ListedFile(filename));
        }

        /// <summary>
        /// The status depends only on whether the timer field is non-null, not on whether the timer
        /// is currently enabled.
        /// </summary>
        public string GET_DataServicetimer_Status()
        {
            if (DataServiceControlTimer != null)
            {
                return "gestartet";
            }
            else
            {
                return "gestoppt";
            }
        }

        public void START_DataServicetimer(int interval)
        {
            OnDataServiceTimerStarted(interval);
        }

        public void STOP_DataServicetimer()
        {
            OnDataServiceTimerStopped();
        }

        /// <summary>
        /// Like the data-service status, this reports "gestartet" whenever JobControlTimer is
        /// non-null. Between ticks, while the handler runs, the field stays set even though the
        /// timer is stopped.
        /// </summary>
        public string GET_Jobtimer_Status()
        {
            if (JobControlTimer != null)
            {
                return "gestartet";
            }
            else
            {
                return "gestoppt";
            }
        }

        public void START_Jobtimer(int interval)
        {
            OnJobTimerStarted(interval);
        }

        public void STOP_Jobtimer()
        {
            OnJobTimerStopped();
        }

        #region Jobtimer
        /// <summary>
        /// Stores the interval, then reuses the parameterless start.
        /// </summary>
        private void StartJobTimer(int interval)
        {
            JobControlTimerInterval = interval;
            StartJobTimer();
        }

        private void StartJobTimer()
        {
            try
            {
                // The licence is checked before any timer is created. An unlicensed server sends
                // an error mail and throws. The catch below reports the error, and no timer is
                // started.
                VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                if (!VeltevikLicenceInfo.Instance.Licenced)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(VeltevikLicenceInfo.Instance.Message);
                    sb.AppendLine(GlobalLocalizedStrings.Localize("LIC_MaxCountConnections") + VeltevikLicenceInfo.Instance.LicencedConnections.ToVeltevikString());
                    sb.AppendLine(GlobalLocalizedStrings.Localize("LIC_Serial") + VeltevikLicenceInfo.Instance.Serial.ToVeltevikString());
                    sb.AppendLine(GlobalLocalizedStrings.Localize("LIC_Licence") + VeltevikLicenceInfo.Instance.Licence.ToVeltevikString());
                    SEND_ServerErrorMail(sb.ToString());
                    throw new System.Exception(sb.ToString());
                }
                // The update notice is checked only when the version is valid; an invalid version
                // throws before reaching it.
                if (!VeltevikLicenceInfo.Instance.CheckVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    string myMessage = GlobalLocalizedStrings.Localize("LIC_InvalidVersion") + VeltevikLicenceInfo.Instance.MaxVersion;
                    SEND_ServerErrorMail(myMessage);
                    throw new System.Exception(myMessage);
                }
                else if (VeltevikLicenceInfo.Instance.CheckUpdateNotify(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), VeltevikGlobalConfig.Instance.NewestVersionNotified))
                {
                    SEND_UpdateNotify();
                }

                // An existing timer is stopped and unhooked first, so restarting never leaves two
                // timers firing.
                if (JobControlTimer != null)
                {
                    StopJobTimer();
                }

                // Mindesthewartezeit = 1 Sekunde
                if (JobControlTimerInterval < 1000)
                { JobControlTimerInterval = 1000; }

                JobControlTimer = new Timer((double)(JobControlTimerInterval));
                // With AutoReset false, the timer fires once. The handler restarts it in its
                // finally block, so ticks never overlap.
                JobControlTimer.AutoReset = false;
                JobControlTimer.Elapsed += new ElapsedEventHandler(JobControlTimer_Elapsed);
                JobControlTimer.Start();
            }
            catch (System.Exception exc)
            {
                OnServerError(new System.Exception("StartJobTimer", exc));
            }
        }

        /// <summary>
        /// Nulling the field is what the status methods and the tick handler's restart check see.
        /// Unhooking the handler stops any further Elapsed calls on the discarded timer.
        /// </summary>
        private void StopJobTimer()
        {
            if (JobControlTimer != null && JobControlTimer.Enabled)
            { JobControlTimer.Stop(); }
            if (JobControlTimer != null)
            { JobControlTimer.Elapsed -= new ElapsedEventHandler(JobControlTimer_Elapsed); }
            JobControlTimer = null;
        }

        /// <summary>
        /// Runs one scheduling tick on a timer thread. Clearing JobControlTimer during the tick
        /// stops the finally block from rescheduling.
        /// </summary>
        private void JobControlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (JobControlTimer != null)
                {
                    JobControlTimer.Stop();
                }

                VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                if (!VeltevikLicenceInfo.Instance.Licenced)
                {
                    // The field is nulled before throwing, so the finally block does not restart
                    // the timer. Jobs stay off until the timer is started again.
                    JobControlTimer = null;
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(VeltevikLicenceInfo.Instance.Message);
                    sb.AppendLine(GlobalLocalizedStrings.Localize("LIC_MaxCountConnections") + VeltevikLicenceInfo.Instance.LicencedConnections.ToVeltevikString());
                    sb.AppendLine(GlobalLocalizedStrings.Localize("LIC_Serial") + VeltevikLicenceInfo.Instance.Serial.ToVeltevikString());
                    sb.AppendLine(GlobalLocalizedStrings.Localize("LIC_Licence") + VeltevikLicenceInfo.Instance.Licence.ToVeltevikString());
                    SEND_ServerErrorMail(sb.ToString());
                    throw new System.Exception(sb.ToString());
                }
                if (!VeltevikLicenceInfo.Instance.CheckVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    JobControlTimer = null;
                    string myMessage = GlobalLocalizedStrings.Localize("LIC_InvalidVersion") + VeltevikLicenceInfo.Instance.MaxVersion;
                    SEND_ServerErrorMail(myMessage);
                    throw new System.Exception(myMessage);
                }
                else if (VeltevikLicenceInfo.Instance.CheckUpdateNotify(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), VeltevikGlobalConfig.Instance.NewestVersionNotified))
                {
                    SEND_UpdateNotify();
                }

                // Finds actions marked InProgress that this server is not running. For each one,
                // it re-reads the action and, if the action is still InProgress, sets it back to
                // Pending with an empty ServerGuid so it can be queued again.
                List<VeltevikAction> myFailedActions = GET_Action_List(null, null, ActionStatus.InProgress, null, null, null, true);
                foreach (VeltevikAction myAction in myFailedActions)
                {
                    if (!IsActionRunning(myAction.ID))
                    {
                        // The action is re-read so a status changed since the list query is not
                        // overwritten.
                        VeltevikAction myActualAction = VeltevikDatabaseWrapper.Instance.GetActionsById(myAction.ID);
                        if (myActualAction != null && myActualAction.Status == ActionStatus.InProgress)
                        {
                            myActualAction.Status = ActionStatus.Pending;
                            myActualAction.ServerGuid = "";
                            VeltevikDatabaseWrapper.Instance.SaveAction(myActualAction);
                            OnServerMessage(new VeltevikMessageWarning(String.Format(GlobalLocalizedStrings.Localize("MSG_ProcessInProgressReset"), myActualAction.ID, myActualAction.ProcessId)));
                        }
                    }
                }

                ProcessBase myProcess = null;
                int m;
                // Free slots are the maximum minus the running count. For example, a maximum of 4
                // with 3 running gives 1, so at most one queued action is fetched. The lock
                // matches the one ExcecuteJob takes when it registers actions.
                lock (RunningActions) m = (VeltevikGlobalConfig.Instance.MaxConcurrentProcesses - RunningActions.Count);
                if (m > 0)
                {
                    List<VeltevikAction> myNextActions = VeltevikDatabaseWrapper.Instance.GetActionsForServer(this.ServerGuid, m);
                    foreach (VeltevikAction myQueuedAction in myNextActions)
                    {
                        if (!IsActionRunning(myQueuedAction.ID))
                        {
                            // Non-single actions whose process, or a related one, is running are
                            // skipped for this tick and stay queued for a later one.
                            if (myQueuedAction.StartType != ActionStartTypes.Single && VeltevikDatabaseWrapper.Instance.ProcessOrRelatedIsRunning(myQueuedAction.ProcessId))
                            {
                                OnServerMessage(new VeltevikMessageDebugInfo(String.Format(GlobalLocalizedStrings.Localize("MSG_ProcessIsRunningDelay"), myQueuedAction.ProcessId)));
                                continue;
                            }

                            OnServerMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_LoadProcess") + myQueuedAction.ProcessId));
                            myProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(myQueuedAction.ProcessId);
                            if (myProcess == null)
                            {
                                // A missing process throws into the catch below, which also skips
                                // the remaining queued actions of this tick.
                                throw new System.Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_LoadProcess"), myQueuedAction.ProcessId));
                            }

                            ExcecuteJob(myQueuedAction, myProcess);
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                OnServerError(new System.Exception("JobControlTimer", exc));
            }
            finally
            {
                #region ReactivateSchedulingEnabled
                // Reactivation runs at most once per scheduled time. When no date is stored or it
                // has passed, the next date is set to 06:00 the next day and saved before
                // reactivating. A tick at 10:15 therefore sets it to 06:00 tomorrow.
                if (VeltevikGlobalConfig.Instance.ReactivateSchedulingEnabled)
                {
                    DateTime? myDate = VeltevikGlobalConfig.Instance.GetParam<DateTime?>("NEXT_REACTIVATE_PROCESS", null);
                    if (myDate == null || DateTime.Now > myDate)
                    {
                        VeltevikGlobalConfig.Instance.SetParam<DateTime>("NEXT_REACTIVATE_PROCESS", DateTime.Today.AddDays(1).AddHours(6));
                        VeltevikGlobalConfig.Instance.Save();
                        VeltevikDatabaseWrapper.Instance.ReactivateSchedulingEnabledProcesses();
                    }
                }
                #endregion

                if (JobControlTimer != null)
                {
                    // Ticks after the first use JobTimerInterval in seconds, so 30 gives 30000 ms.
                    // This replaces the interval passed to StartJobTimer and is not raised to
                    // 1000.
                    JobControlTimer.Interval = VeltevikGlobalConfig.Instance.JobTimerInterval * 1000;
                    JobControlTimer.Start();
                }

                // The daily mails run in a background task. The next send date is saved first, so
                // later ticks do not start a second task. LAST_STATUS_EMAIL_DATE records when the
                // task began, even if sending failed.
                DateTime? myNextMailDate = VeltevikGlobalConfig.Instance.GetParam<DateTime?>("NEXT_EMAIL_SENDDATE", null);
                if (myNextMailDate == null || DateTime.Now > myNextMailDate)
                {
                    Task.Factory.StartNew(() =>
                    {
                        VeltevikGlobalConfig.Instance.SetParam<DateTime>("NEXT_EMAIL_SENDDATE", DateTime.Today.AddDays(1).AddHours(6));
                        VeltevikGlobalConfig.Instance.Save();
                        DateTime myMailDate = DateTime.Now;
                        try
                        {
                            SEND_WarningMail();
                            SEND_StatusMail();
                        }
                        catch (System.Exception mailExc)
                        {
                            OnServerError(new System.Exception("Mail", mailExc));
                        }
                        VeltevikGlobalConfig.Instance.SetParam<DateTime>("LAST_STATUS_EMAIL_DATE", myMailDate);
                        VeltevikGlobalConfig.Instance.Save();
                    });
                }
            }
        }

        /// <summary>
        /// Marks the action InProgress and saves it, then registers it in all three dictionaries
        /// under the lock and starts a worker that runs the process. Dictionary.Add throws on a
        /// duplicate ID, so callers check IsActionRunning first.
        /// </summary>
        private void ExcecuteJob(VeltevikAction QueuedAction, ProcessBase QueuedProcess)
        {
            QueuedProcess.Action = QueuedAction;
            // Basic licences get their process cleared with ClearForBasic before it runs.
            if (VeltevikLicenceInfo.Instance.IsBasicVersion)
            {
                QueuedProcess.ClearForBasic();
            }
            QueuedAction.Status = ActionStatus.InProgress;
            VeltevikDatabaseWrapper.Instance.SaveAction(QueuedAction);

            var myThread = new BackgroundWorker();
            myThread.WorkerReportsProgress = true;
            myThread.WorkerSupportsCancellation = true;
            myThread.DoWork += new DoWorkEventHandler(delegate (object sender, DoWorkEventArgs e)
            {
                this.RunProcess(QueuedProcess);
            });

            lock (RunningActions)
            {
                RunningActions.Add(QueuedAction.ID, QueuedAction);
                RunningProcesses.Add(QueuedAction.ID, QueuedProcess);
                RunningThreads.Add(QueuedAction.ID, myThread);
            }

            // The worker starts only after registration, so the next tick's slot count and
            // IsActionRunning already include this action.
            myThread.RunWorkerAsync();
        }
        #endregion
    }
}
