/*
 * Part of the GarriVio server service. It covers three areas: reading, exporting, saving and
 * deleting log records; managing connections and running data calls through them; and sending
 * template-based notification mails. Log and connection work goes through the shared
 * VeltevikDatabaseWrapper.Instance. Mail addresses, mail sending and stored parameters come from
 * VeltevikGlobalConfig.Instance. Each data call follows the same order: load a ConnectionBase,
 * attach OnRunMessage as its LogMethod, run the call, then close it. Each mail method builds the
 * Templates folder path beside the running assembly and does nothing if its template file is
 * missing. Mail failures are wrapped in an exception with the message "Mail" and passed to
 * OnServerError instead of reaching the caller.
 */
using Hik.Communication.ScsServices.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using VELTEVIK.ClientServer;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Common;
using VELTEVIK.Common.Classes;

namespace VELTEVIK.Server
{
    /// <summary>
    /// Server service.
    /// It defines a Service as known in WCF and implements a contract 'IGarriVio'.
    /// </summary>
    public partial class GarriVio : ScsService, IGarriVio
    {
        #region Logging

        /// <summary>
        /// Gets all logs from VeltevikLogs table.
        /// </summary>
        /// <param name="minLevel">Minimum log level in selection</param>
        /// <param name="maxLevel">Maximum log level in selection</param>
        /// <param name="logId">Set null to get all logs</param>
        /// <param name="processId">Set null to get all logs</param>
        /// <param name="actionId">Set null to get all logs</param>
        /// <param name="WhereClause">Passes SQL restriction to method.</param>
        /// <param name="orderBy">Allows to set the column name and vector for data ordering</param> 
        public VeltevikGetLogsResult GET_LogsResult(
            MessageLevels? minLevel = null,
            MessageLevels? maxLevel = null,
            int? logId = null,
            int? processId = null,
            int? actionId = null,
            int? serviceId = null,
            int? serviceActionId = null,
            string recordType = null,
            string recordId = null,
            string WhereClause = "",
            string orderBy = "log_createddate desc",
            int? MaxCount = null,
            int? StartIndex = null)
        {
            // Makes two wrapper calls with the same filter arguments. GetLogs also receives
            // orderBy, MaxCount and StartIndex and fills LogList. GetLogsCount is called without
            // ordering or paging arguments, so TotalCount is not limited by MaxCount or
            // StartIndex.
            return new VeltevikGetLogsResult()
            {
                LogList = VeltevikDatabaseWrapper.Instance.GetLogs(
                minLevel,
                maxLevel,
                logId,
                processId,
                actionId,
                serviceId,
                serviceActionId,
                recordType,
                recordId,
                WhereClause,
                orderBy,
                MaxCount,
                StartIndex),
                TotalCount = VeltevikDatabaseWrapper.Instance.GetLogsCount(
                minLevel,
                maxLevel,
                logId,
                processId,
                actionId,
                serviceId,
                serviceActionId,
                recordType,
                recordId,
                WhereClause)
            };
        }


        /// <summary>
        /// Exports selected logs into Microsoft Excel file.
        /// <param name="minLevel">Minimum log level in selection</param>
        /// <param name="maxLevel">Maximum log level in selection</param>
        /// <param name="logId">Set null to get all logs</param>
        /// <param name="processId">Set null to get all logs</param>
        /// <param name="WhereClause">Passes SQL restriction to method.</param>
        /// <param name="orderBy">Allows to set the column name and vector for data ordering</param> 
        /// </summary>
        public byte[] EXPORT_Logs(
            MessageLevels? minLevel = null,
            MessageLevels? maxLevel = null,
            int? logId = null,
            int? processId = null,
            int? serviceId = null,
            string recordType = null,
            string recordId = null,
            string WhereClause = "",
            string orderBy = "log_createddate desc",
            int? MaxCount = null,
            int? StartIndex = null)
        {
            // Uses the same filters as GET_LogsResult, except that actionId and serviceActionId
            // are always passed as null, so the export cannot narrow by them.
            List<VeltevikLog> logs = VeltevikDatabaseWrapper.Instance.GetLogs(
                minLevel,
                maxLevel,
                logId,
                processId,
                null,
                serviceId,
                null,
                recordType,
                recordId,
                WhereClause,
                orderBy,
                MaxCount,
                StartIndex);

            // The workbook is built in memory with a current cell position: Add writes at that
            // cell, and NextColumn and NextRow move it.
            ExcelEngine excelEngine = new ExcelEngine();

            // Seven localized column titles. Their order must match the seven Add calls in the row
            // loop below, or values land under the wrong heading.
            List<string> Header = new List<string>() { GlobalLocalizedStrings.Localize("COL_LogType"), GlobalLocalizedStrings.Localize("COL_CreatedDate"), GlobalLocalizedStrings.Localize("COL_RecordType"), GlobalLocalizedStrings.Localize("COL_Record"), GlobalLocalizedStrings.Localize("COL_LogMessage"), GlobalLocalizedStrings.Localize("COL_Process"), GlobalLocalizedStrings.Localize("COL_Dataservice") };
            // The sheet must exist before the cursor is positioned and cells are written.
            excelEngine.AddSheet(GlobalLocalizedStrings.Localize("CAPT_Logs"));

            #region Write header
            // Row 1 and column 1 are set explicitly, so the header starts in the top-left cell.
            excelEngine.Row(1);
            excelEngine.Column(1);

            foreach (string item in Header)
            {
                excelEngine.Add(item);
                excelEngine.NextColumn();
            }
            // Selects row 1, columns 1 to Header.Count (1 to 7), so only the header cells become
            // bold.
            excelEngine.Range(1, 1, 1, Header.Count);
            excelEngine.CurrentRange.Style.Font.Bold = true;
            #endregion

            #region Write Rows
            // Data rows start directly below the header, at row 2.
            excelEngine.NextRow();

            // Each log fills one row in the same column order as Header: level name, created date,
            // record type, record id, message, process id, service id.
            foreach (VeltevikLog log in logs)
            {
                excelEngine.Add(log.LevelName);
                excelEngine.NextColumn();
                excelEngine.Add(log.CreatedDate);
                excelEngine.NextColumn();
                excelEngine.Add(log.RecordType);
                excelEngine.NextColumn();
                excelEngine.Add(log.RecordId);
                excelEngine.NextColumn();
                excelEngine.Add(log.LogMessage);
                excelEngine.NextColumn();
                excelEngine.Add(log.ProcessId);
                excelEngine.NextColumn();
                excelEngine.Add(log.ServiceId);
                excelEngine.NextColumn();
                // Moves to the next row after the seventh value of this log.
                excelEngine.NextRow();
            }
            #endregion

            // Width adjustment runs after all rows are written, so it can take every cell's
            // content into account.
            excelEngine.AdjustWidth();

            // The range spans the header row plus one row per log. For example, 3 logs give rows 1
            // to 4 and columns 1 to 7. With no logs, only the header row is covered.
            excelEngine.Range(1, 1, logs.Count + 1, Header.Count);
            excelEngine.CurrentRange.Style.Alignment.WrapText = false;

            //SAVE LOGS DATA TO STREAM
            MemoryStream inputStream = new MemoryStream();
            // The workbook is written into the memory stream, and its bytes are returned to the
            // caller.
            excelEngine.SaveAsStream(inputStream);
            inputStream.Position = 0;

            // ToArray copies the whole stream content regardless of Position, so the returned
            // array is the complete file.
            byte[] result = inputStream.ToArray();
            inputStream.Close();

            return result;
        }


        /// <summary>
        /// Saves log to VeltevikLogs table.
        /// </summary>
        public VeltevikLog SAVE_Log(VeltevikLog log)
        {
            // The debug message is sent before the insert and the feedback message after it, so
            // the feedback appears only if InsertLog returns without throwing.
            OnServerMessage(new VeltevikMessageDebugInfo(string.Format(GlobalLocalizedStrings.Localize("MSG_SaveLog"), log)));
            // Returns the log object the wrapper hands back from the insert, not the argument.
            var result = VeltevikDatabaseWrapper.Instance.InsertLog(log);
            OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_SavedLog")));
            return result;
        }

        /// <summary>
        /// Delete logs from  VeltevikLogs table based on logId.
        /// </summary>
        /// <param name="logId">Set null to get all logs</param>
        /// <param name="WhereClause">Passes SQL restriction to method.</param>
        public int DELETE_Logs(
            MessageLevels? minLevel = null,
            MessageLevels? maxLevel = null,
            int? logId = null,
            int? processId = null,
            int? serviceId = null,
            string recordType = null,
            string recordId = null,
            string WhereClause = "")
        {
            // Takes the same filter set as EXPORT_Logs, minus ordering and paging.
            OnServerMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_DeleteLogs")));
            // The count the wrapper returns is both put into the feedback message and returned to
            // the caller.
            int result = VeltevikDatabaseWrapper.Instance.DeleteLogs(minLevel, maxLevel, logId, processId, serviceId, recordType, recordId, WhereClause);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedLogs"), result)));
            return result;
        }
        #endregion

        #region Connections

        /// <summary>
        /// Lists the .dll files directly inside the configured ConnectionPath. Subfolders are not
        /// searched, and full paths are returned.
        /// </summary>
        public List<string> GET_Connection_Assembly_List()
        {
            var result = new List<string>();
            DirectoryInfo diTop = new DirectoryInfo(VeltevikGlobalConfig.Instance.ConnectionPath);
            foreach (var item in diTop.GetFiles("*.dll", SearchOption.TopDirectoryOnly))
            {
                result.Add(item.FullName);
            }
            return result;
        }

        /// <summary>
        /// Gets all connections from  VeltevikConnections table.
        /// </summary>
        public List<ConnectionBase> GET_Connection_List()
        {
            List<string> errors;

            // The wrapper reports per-connection problems through errors while still returning the
            // connections it could load.
            var data = VeltevikDatabaseWrapper.Instance.GetConnections(out errors);

            // Each error string becomes a separate warning message. Errors do not stop the list
            // from being returned.
            errors.ForEach(m => OnServerMessage(new VeltevikMessageWarning(m)));

            return data;
        }

        /// <summary>
        /// Gets all connections from  VeltevikConnections table.
        /// </summary>
        public List<ConnectionBase> GET_ConnectionBase_List()
        {
            List<string> errors;

            // Loads and reports warnings exactly like GET_Connection_List.
            var data = VeltevikDatabaseWrapper.Instance.GetConnections(out errors);

            errors.ForEach(m => OnServerMessage(new VeltevikMessageWarning(m)));

            var result = new List<ConnectionBase>();
            // Each loaded connection is wrapped in a new ConnectionBase built from it, and the new
            // objects are returned instead of the loaded ones.
            foreach (var item in data)
            {
                result.Add(new ConnectionBase(item));
            }
            return result;
        }

        /// <summary>
        /// Gets a connection from  VeltevikConnections table.
        /// </summary>
        public ConnectionBase GET_Connection(int connectionId)
        {
            // Passes the result straight through from GetConnectionById.
            return VeltevikDatabaseWrapper.Instance.GetConnectionById(connectionId);
        }

        /// <summary>
        /// Gets versions of source system and mapping system for a connection.
        /// </summary>
        public string GET_ConnectionVersion(int connectionId)
        {
            // When the id is unknown (null connection), an empty string is returned instead of a
            // version text.
            ConnectionBase conn = VeltevikDatabaseWrapper.Instance.GetConnectionById(connectionId);
            if (conn != null)
            {
                StringBuilder sb = new StringBuilder();
                // AppendLine puts each version on its own line, and the text ends with a line
                // break.
                sb.AppendLine(conn.GetVersion());
                sb.AppendLine(conn.GetSystemVersion());
                return sb.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// Saves connection to  VeltevikConnections table.
        /// </summary>
        public int SAVE_Connection(ConnectionBase connection)
        {
            // Validate reports a problem by returning an Exception rather than throwing it. Null
            // means the connection passed.
            Exception error = null;
            try
            {
                error = connection.Validate();
            }
            catch (Exception ex)
            {
                // An exception thrown inside Validate is reported to the server error handler and
                // is not passed to the caller.
                OnServerError(ex);
            }

            if (error != null)
            {
                // A returned validation exception is thrown to the caller before any message or
                // save, so an invalid connection is neither announced nor stored.
                throw error;
            }

            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_SaveConnectionDetail"), connection, connection.ID)));
            VeltevikDatabaseWrapper.Instance.SaveConnection(connection);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_SavedConnectionDetail"), connection, connection.ID)));

            // The id is read after SaveConnection, so the caller gets whatever ID the connection
            // holds once the save is done.
            return connection.ID;
        }

        /// <summary>
        /// Refreshes source schema for a connection in  VeltevikConnections table.
        /// </summary>
        public void REFRESH_Schema(ConnectionBase connection)
        {
            // A feedback message goes out before and after the schema refresh. The second one
            // appears only if RefreshConnectionSchema returns without throwing.
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_RefreshSchemaDetail"), connection)));
            VeltevikDatabaseWrapper.Instance.RefreshConnectionSchema(connection);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_RefreshedSchemaDetail"), connection)));
        }

        /// <summary>
        /// Deletes connection from  VeltevikConnections table.
        /// </summary>
        public void DELETE_Connection(int connId)
        {
            // The id is formatted into both messages. The second one is sent only after
            // DeleteConnection returns.
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteConnection"), connId)));
            VeltevikDatabaseWrapper.Instance.DeleteConnection(connId);
            OnServerMessage(new VeltevikMessageFeedback(string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedConnection"), connId)));
        }

        /// <summary>
        /// Has the signature of VoidDelegate&lt;MessageLevels, string, VeltevikObject&gt;, so it
        /// can be attached as a connection's LogMethod. It turns the connection's log output into
        /// server messages with the given level and reference object.
        /// </summary>
        private void OnRunMessage(MessageLevels level, string message, VeltevikObject refObject = null)
        {
            OnServerMessage(new VeltevikMessage(level, message, refObject));
        }

        /// <summary>
        /// Runs a get statement for source system based on the given connectionid and targetObject (the data object which we want to retrieve).
        /// </summary>
        public List<VeltevikObject> RUN_GetData(int ConnectionId, string TargetObject, List<VeltevikParam> GetParams)
        {
            // Two ways to resolve the target. "VeltevikGetPricing" is built by name rather than
            // read from the stored schema. Any other name must exist as a stored schema object for
            // the connection.
            VeltevikSchemaObject targetObject = null;
            ConnectionBase conn = null;
            if (TargetObject == "VeltevikGetPricing")
            {
                targetObject = new VeltevikSchemaObject("VeltevikGetPricing");
                // For pricing, ConnectionId is passed together with the value of the
                // "ClientNumber" parameter to pick the source connection. If GetParams has no
                // ClientNumber entry, Find returns null, and reading Value throws a
                // NullReferenceException.
                conn = VeltevikDatabaseWrapper.Instance.GetSourceConnectionByProcessTarget(ConnectionId, GetParams.Find(item => item.Name == "ClientNumber").Value.ToVeltevikString());
            }
            else
            {
                conn = VeltevikDatabaseWrapper.Instance.GetConnectionById(ConnectionId);
                targetObject = VeltevikDatabaseWrapper.Instance.GetSchemaObject(ConnectionId, TargetObject);

                // An unknown target name fails with a localized missing-schema error before the
                // connection is used.
                if (targetObject == null)
                {
                    throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_MissingSchema"), TargetObject));
                }
            }
            // LogMethod is set before GetData, so messages raised during the call reach the server
            // message stream.
            conn.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnRunMessage);
            List<VeltevikObject> result = conn.GetData(targetObject, GetParams);
            // The connection is closed once the result has been read into the returned list.
            conn.Close();
            return result;
        }

        /// <summary>
        /// Runs a set statement specifying the given connectionid, targetObject (the data object which we want to insert) and the setobject itself (actual object with set values).
        /// </summary>
        public VeltevikObject RUN_SetData(int ConnectionId, string TargetObject, VeltevikObject SetObject)
        {
            ConnectionBase conn = VeltevikDatabaseWrapper.Instance.GetConnectionById(ConnectionId);
            // Unlike RUN_GetData, this method has no special target name. Every target must exist
            // as a stored schema object.
            VeltevikSchemaObject targetObject = VeltevikDatabaseWrapper.Instance.GetSchemaObject(ConnectionId, TargetObject);

            if (targetObject == null)
            {
                throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_MissingSchema"), TargetObject));
            }

            Exception error = null;
            conn.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnRunMessage);
            // Returns the object SetData hands back in place of the argument. The connection is
            // closed right after.
            SetObject = conn.SetData(SetObject, targetObject, out error);

            conn.Close();

            return SetObject;
        }

        /// <summary>
        /// Based on the given instructions in querystructure returns actual object values from source.
        /// </summary>
        public VeltevikQueryResult RUN_GetQueryData(int ConnectionId, VeltevikQuery Query, VeltevikDataMapping DataMapping = null)
        {
            // A missing mapping is replaced by one with empty source and target record ids, so
            // GetQueryData always receives a mapping object.
            if (DataMapping == null)
            {
                DataMapping = new VeltevikDataMapping()
                {
                    SourceRecordId = "",
                    TargetRecordId = ""
                };
            }
            // Unlike RUN_GetData and RUN_SetData, this path sets no LogMethod and does not call
            // Close on the connection.
            ConnectionBase conn = VeltevikDatabaseWrapper.Instance.GetConnectionById(ConnectionId);

            return conn.GetQueryData(Query, DataMapping);
        }

        public VeltevikSchemaObject GET_SchemaObject(int ConnectionId, string TargetObject)
        {
            // Returns null for an unknown target. RUN_GetData and RUN_SetData turn that null into
            // a missing-schema error.
            return VeltevikDatabaseWrapper.Instance.GetSchemaObject(ConnectionId, TargetObject);
        }
        #endregion

        public void SEND_UpdateNotify()
        {
            // The trailing separator is needed because the template file name is appended by plain
            // string concatenation, not Path.Combine.
            string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
            string template = "UpdateMail.htm";

            // Without the template file, no mail is sent and the notified version is left
            // unchanged.
            if (File.Exists(templatesDir + template))
            {
                EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));
                // Fills the template placeholders from the global configuration object's values.
                mails.ParseObject(VeltevikGlobalConfig.Instance);

                string mailTo = VeltevikGlobalConfig.Instance.MailAddressErrors;

                try
                {
                    VeltevikGlobalConfig.Instance.SendMail(mailTo, GlobalLocalizedStrings.Localize("MAIL_NewVersion"), mails.ToString());
                }
                catch (Exception ex)
                {
                    OnServerError(new Exception("Mail", ex));
                }

                // Runs after the try/catch, so NewestVersionNotified is set and saved whether or
                // not sending succeeded.
                VeltevikGlobalConfig.Instance.NewestVersionNotified = VeltevikGlobalConfig.Instance.NewestVersion;
                VeltevikGlobalConfig.Instance.Save();
            }
        }

        public void SEND_ServerErrorMail(string Message)
        {
            string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
            string template = "ServerErrorMail.htm";

            if (File.Exists(templatesDir + template))
            {
                EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));
                // Only the LogMessage placeholder is filled, using the caller's message text.
                mails.ParsePlaceholder("LogMessage", Message);

                try
                {
                    VeltevikGlobalConfig.Instance.SendMail(VeltevikGlobalConfig.Instance.MailAddressErrors, GlobalLocalizedStrings.Localize("MAIL_Error"), mails.ToString());
                }
                catch (Exception ex)
                {
                    OnServerError(new Exception("Mail", ex));
                }
            }
        }

        public void SEND_ErrorMail(ProcessBase process)
        {
            string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
            string template = "ErrorMail.htm";

            if (File.Exists(templatesDir + template))
            {
                EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));

                // Loads logs for the process's current action, filtered with maxLevel set to
                // Error.
                var logs = GET_Logs(actionId: process.Action.ID, maxLevel: MessageLevels.Error);

                // No mail is sent when the action has no matching logs.
                if (logs != null && logs.Count > 0)
                {
                    mails.ParseObjectList("Logs", new List<object>(logs));
                    mails.ParseObject(process);
                    // The process's own ErrorAddress is preferred. A null or empty one falls back
                    // to the global errors address.
                    string sendMailTo = process.ErrorAddress;

                    if (string.IsNullOrEmpty(sendMailTo))
                    {
                        sendMailTo = VeltevikGlobalConfig.Instance.MailAddressErrors;
                    }

                    try
                    {
                        VeltevikGlobalConfig.Instance.SendMail(sendMailTo, GlobalLocalizedStrings.Localize("MAIL_Error"), mails.ToString());
                    }
                    catch (Exception ex)
                    {
                        OnServerError(new Exception("Mail", ex));
                    }
                }
            }
        }

        public void SEND_ServiceErrorMail(DataServiceBase service)
        {
            string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
            string template = "ServiceErrorMail.htm";

            if (File.Exists(templatesDir + template))
            {
                EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));

                // Filters logs by the service's current service action instead of a process
                // action, with the same Error level limit.
                var logs = GET_Logs(serviceActionId: service.ServiceAction.ID, maxLevel: MessageLevels.Error);

                if (logs != null && logs.Count > 0)
                {
                    mails.ParseObjectList("Logs", new List<object>(logs));
                    mails.ParseObject(service);
                    // Service error mails always go to the global errors address, with no
                    // per-service override.
                    string sendMailTo = VeltevikGlobalConfig.Instance.MailAddressErrors;

                    try
                    {
                        VeltevikGlobalConfig.Instance.SendMail(sendMailTo, GlobalLocalizedStrings.Localize("MAIL_Error"), mails.ToString());
                    }
                    catch (Exception ex)
                    {
                        OnServerError(new Exception("Mail", ex));
                    }
                }
            }
        }

        public void SEND_ErrorReportMail(DateTime minCreatedDate)
        {
            string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
            string template = "ErrorReportMail.htm";

            if (File.Exists(templatesDir + template))
            {
                EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));

                // The process list is loaded only to label each log with its process below.
                var ProcessList = GET_ProcessBase_List(0, null, false, false);

                // The date is formatted with VeltevikUtils.SqlDateTimeFormat inside a quoted
                // literal. Ordering by process id and then creation date keeps each process's logs
                // together and in time order.
                var logs = GET_Logs(maxLevel: MessageLevels.Error, WhereClause: "log_createddate >= '" + minCreatedDate.ToString(VeltevikUtils.SqlDateTimeFormat) + "'", orderBy: "log_procid, log_createddate");
                logs.ForEach(log =>
                {
                    // A log whose ProcessId matches no process keeps its existing GroupName.
                    ProcessBase process = ProcessList.Find(item => item.ID == log.ProcessId);
                    if (process != null)
                    {
                        log.GroupName = process.ToString();
                    }
                });

                // A mail is sent even when the log list is empty. Only a null list prevents
                // sending.
                if (logs != null)
                {
                    mails.ParseObjectList("Logs", new List<object>(logs));

                    string sendMailTo = VeltevikGlobalConfig.Instance.MailAddressErrors;

                    try
                    {
                        VeltevikGlobalConfig.Instance.SendMail(sendMailTo, GlobalLocalizedStrings.Localize("MAIL_Error"), mails.ToString());
                    }
                    catch (Exception ex)
                    {
                        OnServerError(new Exception("Mail", ex));
                    }
                }
            }
        }

        public void SEND_WarningMail()
        {
            // Without a warnings address, the method returns before any query runs.
            if (string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.MailAddressWarnings))
                return;

            // The stored LAST_STATUS_EMAIL_DATE limits the query. When it is absent, all logs up
            // to the Warning level are read.
            DateTime? lastNotified = VeltevikGlobalConfig.Instance.GetParam<DateTime?>("LAST_STATUS_EMAIL_DATE", null);
            List<VeltevikLog> logs;
            if (lastNotified.HasValue)
                logs = GET_Logs(maxLevel: MessageLevels.Warning, WhereClause: "log_createddate >= '" + lastNotified.Value.ToString(VeltevikUtils.SqlDateTimeFormat) + "'", orderBy: "log_procid, log_createddate");
            else
                logs = GET_Logs(maxLevel: MessageLevels.Warning, orderBy: "log_procid, log_createddate");

            // Unlike SEND_WarningReportMail, nothing is sent when no logs match.
            if (logs != null && logs.Count > 0)
            {
                string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
                string template = "WarningReportMail.htm";

                if (File.Exists(templatesDir + template))
                {
                    // The process list is loaded only after both matching logs and the template
                    // are found.
                    var ProcessList = GET_ProcessBase_List(0, null, false, false);

                    logs.ForEach(log =>
                    {
                        ProcessBase process = ProcessList.Find(item => item.ID == log.ProcessId);
                        if (process != null)
                        {
                            log.GroupName = process.ToString();
                        }
                    });

                    // Uses the same WarningReportMail.htm template as SEND_WarningReportMail.
                    EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));

                    mails.ParseObjectList("Logs", new List<object>(logs));

                    try
                    {
                        VeltevikGlobalConfig.Instance.SendMail(VeltevikGlobalConfig.Instance.MailAddressWarnings, GlobalLocalizedStrings.Localize("MAIL_Warnings"), mails.ToString());
                    }
                    catch (Exception ex)
                    {
                        OnServerError(new Exception("Mail", ex));
                    }
                }
            }
        }

        public void SEND_WarningReportMail(DateTime minCreatedDate)
        {
            if (string.IsNullOrEmpty(VeltevikGlobalConfig.Instance.MailAddressWarnings))
                return;

            // Same date filter and ordering as SEND_ErrorReportMail, but with maxLevel set to
            // Warning.
            var logs = GET_Logs(maxLevel: MessageLevels.Warning, WhereClause: "log_createddate >= '" + minCreatedDate.ToString(VeltevikUtils.SqlDateTimeFormat) + "'", orderBy: "log_procid, log_createddate");

            // As in SEND_ErrorReportMail, an empty list still produces a mail.
            if (logs != null)
            {
                string templatesDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Templates") + Path.DirectorySeparatorChar;
                string template = "WarningReportMail.htm";

                if (File.Exists(templatesDir + template))
                {
                    // Process names are attached as GroupName exactly as in SEND_WarningMail.
                    var ProcessList = GET_ProcessBase_List(0, null, false, false);

                    logs.ForEach(log =>
                    {
                        ProcessBase process = ProcessList.Find(item => item.ID == log.ProcessId);
                        if (process != null)
                        {
                            log.GroupName = process.ToString();
                        }
                    });

                    EmailTemplateEngine mails = new EmailTemplateEngine(File.ReadAllText(templatesDir + template));

                    mails.ParseObjectList("Logs", new List<object>(logs));

                    try
                    {
                        VeltevikGlobalConfig.Instance.SendMail(VeltevikGlobalConfig.Instance.MailAddressWarnings, GlobalLocalizedStrings.Localize("MAIL_Warnings"), mails.ToString());
                    }
                    catch (Exception ex)
                    {
                        OnServerError(new Exception("Mail", ex));
                    }
                }
            }
        }

        /// <summary>
        /// Sends any new warnings since last email
        /// </summary>
        public void SEND_StatusMail()
        {
            // Passes the stored LAST_STATUS_EMAIL_DATE, or null when none is stored, to
            // SendStatusReportMail.
            SendStatusReportMail(VeltevikGlobalConfig.Instance.GetParam<DateTime?>("LAST_STATUS_EMAIL_DATE", null));
        }


        /// <summary>
        /// Sends a status report for warnings and errors since the given date
        /// </summary>
        public void SEND_StatusReportMail(DateTime minCreatedDate)
        {
            // Uses the same SendStatusReportMail call as SEND_StatusMail, but with the caller's
            // date instead of the stored one.
            SendStatusReportMail(minCreatedDate);
        }

    }
}
