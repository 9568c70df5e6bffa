/*
 * Runs a SQL-backed data service and stores its results. RunService first writes the service
 * description into CRM storage (the sisdataservice schema). It then picks the data mappings to
 * process from how the action was started and calls QueryAndCalcData for each one.
 * QueryAndCalcData queries the source and stores every row as serialized XML with an MD5 checksum
 * in sisservicedata, or hands the data to the database wrapper when CRM saving is off.
 * FinishDataService turns the per-mapping results into a final action status, saves the action and
 * queues follow-up or error-repeat actions. RunServiceDirect queries without storing, and the
 * dialog methods lazily build configuration controls.
 */
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Exceptions;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Types.PropertyGridEditors;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELTEVIK.Common
{
    /// <summary>
    /// Abstract base for data services whose query runs as SQL against the source connection. The
    /// four control fields are NonSerialized, so they are null after deserialization; each
    /// Get...Control method tests for null and creates its control on first use.
    /// </summary>
    [Serializable]
    [DefaultProperty("Name")]
    public abstract class DataServiceSql : DataServiceBase
    {
        /// <summary>
        /// Created once by GetScheduleControl and then reused; never serialized with the service
        /// configuration.
        /// </summary>
        [NonSerialized]
        private Controls.DefaultDataServiceScheduleControl ScheduleControl;
        /// <summary>
        /// Created by GetConfigControl; ConfigDialog_BeforeSave and ConfigDialog_ValueChanged are
        /// hooked up only when it is created.
        /// </summary>
        [NonSerialized]
        private Controls.DefaultDataServiceControl ConfigDialog;
        /// <summary>
        /// Created by GetQueryControl; ConfigDialog_ValueChanged and XmlDialog_ValueChanged call
        /// LoadParams on it only when it already exists.
        /// </summary>
        [NonSerialized]
        private Controls.DefaultDataServiceQueryControl QueryDialog;
        /// <summary>
        /// Created by GetXmlControl; XmlDialog_BeforeOpen points it at this instance each time it
        /// opens.
        /// </summary>
        [NonSerialized]
        private Controls.DefaultDataServiceXmlEditor XmlDialog;

        /// <summary>
        /// Picks German texts for every culture whose name starts with "de" (de, de-DE, de-CH and
        /// so on) and English texts for all other cultures. A key not handled in the matching
        /// switch falls through to GlobalLocalizedStrings.Localize, so keys shared with other
        /// services still resolve. The Localized* attributes on UseDatabaseForWriting name this
        /// type, so the property grid also gets its captions here.
        /// </summary>
        public static string GetLocalizedString(string Key)
        {
            if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("de"))
            {
                switch (Key)
                {
                    case "DatabaseWriting":
                        return "1. Datenbankverbindung für Schreibaktionen verwenden";
                    case "CAT_CrmOptions":
                        return "3. CRM Optionen";
                    case "DESC_DatabaseWriting":
                        return "ACHTUNG: Dieser Parameter darf nicht für die Synchronisation verwendet werden!\r\nMit diesem Parameter wird keine CRM-interne Business-Logik ausgeführt und es findet auch keine Mutationserkennung statt.\r\nDieser Parameter kann für Massenaktualisierungen (z.B. Umsatzzahlen oder geänderte Zuordnung) eingesetzt werden.";
                    case "MSG_StartDataService":
                        return "Datendienst wird gestartet.";
                    case "MSG_CrmStorage":
                        return "Der CRM Speicher wird überprüft.";
                    case "MSG_SaveServiceDescription":
                        return "Speichere Datendienst-Beschreibung im CRM.";
                    case "MSG_CleanCrmStorage":
                        return "Der CRM Speicher wird von Artefakten bereinigen.";
                    case "ERR_ParamDataMapping":
                        return "Der Startparameter 'DataMapping' wurde nicht im Actiondatensatz gefunden.";
                    case "MSG_FoundRecord":
                        // The {0} placeholder is filled with ServiceStatus.CountTotal in
                        // RunService; this key is chosen only when the count is exactly 1.
                        return "Es wurde {0} Abbildung gefunden.";
                    case "MSG_FoundRecords":
                        return "Es wurden {0} Abbildungen gefunden.";
                    case "MSG_NoDataMapping":
                        return "Es wurden keine Abbildungen zum Prozess gefunden.";
                    case "MSG_ErrorRepeat":
                        return "Es wird eine Fehlerwiederholung des Datendienstes zur sofortigen Ausführung eingereiht.";
                }
            }
            else
            {
                switch (Key)
                {
                    case "DatabaseWriting":
                        return "1. Use database connection for write actions";
                    case "CAT_CrmOptions":
                        return "3.CRM options";
                    case "DESC_DatabaseWriting":
                        return "This parameter must not be used for synchronization! With this parameter, no CRM-internal business logic is executed and no mutation detection takes place. This parameter can be used for bulk updates (for example, sales figures or changed assignment).";
                    case "MSG_StartDataService":
                        return "Data service is started.";
                    case "MSG_CrmStorage":
                        return "The CRM storage is checked.";
                    case "MSG_SaveServiceDescription":
                        return "Save data service description in CRM.";
                    case "MSG_CleanCrmStorage":
                        return "The CRM storage will clean up of artifacts.";
                    case "ERR_ParamDataMapping":
                        return "The start parameter 'DataMapping' was not found in the action record.";
                    case "MSG_FoundRecord":
                        return "{0} mapping found.";
                    case "MSG_FoundRecords":
                        return "{0} mappings found.";
                    case "MSG_NoDataMapping":
                        return "No mappings were found for the process.";
                    case "MSG_ErrorRepeat":
                        return "An error repeat of the data service is queued for immediate execution.";
                }
            }
            // Reached for any key the culture's switch does not handle, including every key when
            // the culture has no entry for it.
            return GlobalLocalizedStrings.Localize(Key);
        }

        /// <summary>
        /// Shown in the property grid under the CRM options category with a Yes/No converter. When
        /// true, RunService passes the "UseDatabaseForWriting" parameter to Target before any CRM
        /// read or write, so every later SetData call in the run sees it.
        /// </summary>
        [LocalizedDisplayName(typeof(DataServiceSql), "DatabaseWriting")]
        [LocalizedCategory(typeof(DataServiceSql), "CAT_CrmOptions")]
        [LocalizedDescription(typeof(DataServiceSql), "DESC_DatabaseWriting")]
        [TypeConverter(typeof(YesNoTypeConverter))]
        public bool UseDatabaseForWriting { get; set; }

        /// <summary>
        /// Guards the message and error flush in the finally block of QueryAndCalcData, so one
        /// mapping's messages and error are emitted together even if several threads finish
        /// mappings at the same time.
        /// </summary>
        [NonSerialized]
        private readonly object _locker = new object();

        /// <summary>
        /// Both schema objects are looked up anew in each RunService call from TargetConnectionId.
        /// QueryAndCalcData writes to CRM only when SchemaVeltevikServiceDataObject is non-null, so
        /// calling it without RunService sends data to SaveServiceData instead.
        /// </summary>
        [NonSerialized]
        public VeltevikSchemaObject SchemaVeltevikServiceDataObject;
        [NonSerialized]
        public VeltevikSchemaObject SchemaVeltevikDataServiceObject;
        /// <summary>
        /// Passed to GetServiceQueryStatement and GetServiceQueryCountStatement in RunServiceDirect
        /// so the paging, ordering and filter SQL fits the source's ODBC dialect.
        /// </summary>
        [NonSerialized]
        public OdbcTypes OdbcType;

        #region DataService-Methoden

        /// <summary>
        /// Order of work: report STARTED, wire logging and cancellation into Source and Target,
        /// require both CRM schemas, reconcile CRM storage, choose the mappings, then process each
        /// mapping in turn. Every exception is caught here, so FinishDataService, the final
        /// progress call and Target.Close run after success, cancellation and failure alike.
        /// </summary>
        public override void RunService()
        {
            // Filled with one result per processed mapping. After a cancellation or exception it
            // holds only the mappings finished so far, and FinishDataService reads it as it
            // stands.
            var results = new System.Collections.Generic.List<VeltevikDataServiceResult>();

            try
            {
                OnProgress(DataServiceStatusTypes.STARTED);
                // Lets Source and Target log through this service's OnMessage and poll
                // cancellation during long reads and writes; this must happen before the first
                // GetData call below.
                Source.LogMethod = OnMessage;
                Source.GetCancellationPending = GetCancellationPending;
                Target.LogMethod = OnMessage;
                Target.GetCancellationPending = GetCancellationPending;
                // Set before any Target call so that the CRM description writes and all mapping
                // writes already use the database-writing mode.
                if (UseDatabaseForWriting)
                {
                    Target.SetParam<bool>("UseDatabaseForWriting", true);
                }
                #region Serviceparameter ermitteln

                Exception ex = null;

                // Both lookups must succeed. A missing schema throws, the catch below marks the
                // action Failed, and no mapping is processed.
                SchemaVeltevikDataServiceObject = VeltevikDatabaseWrapper.Instance.GetSchemaObject(TargetConnectionId, "sisdataservice");
                SchemaVeltevikServiceDataObject = VeltevikDatabaseWrapper.Instance.GetSchemaObject(TargetConnectionId, "sisservicedata");

                if (SchemaVeltevikDataServiceObject == null)
                {
                    throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_MissingSchema"), "sisdataservice"));
                }

                if (SchemaVeltevikServiceDataObject == null)
                {
                    throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_MissingSchema"), "sisservicedata"));
                }

                OnMessage(MessageLevels.Feedback, GetLocalizedString("MSG_StartDataService"));

                OnMessage(MessageLevels.Feedback, GetLocalizedString("MSG_CrmStorage"));

                // Loads every description record whose dase_id equals this service's ID; there may
                // be none, one, or several duplicates.
                var currentServicesCrm = Target.GetData(SchemaVeltevikDataServiceObject, new System.Collections.Generic.List<VeltevikParam>
				{
					new VeltevikParam(DefaultParamNames.GETDATA_WHERE,"dase_id = " + ID),
				});

                // With CRM saving on, exactly one description record is kept. None found creates a
                // new object and one found is reused. With several, the first is kept and every
                // other one is soft-deleted with dase_deleted = 1. Example: three records, so [0]
                // is updated below and [1] and [2] get dase_deleted = 1.
                if (SaveToCRM)
                {
                    VeltevikObject serviceObj = null;
                    if (currentServicesCrm.Count == 0)
                    {
                        serviceObj = new VeltevikObject(SchemaVeltevikDataServiceObject.Name);
                    }
                    else if (currentServicesCrm.Count == 1)
                    {
                        serviceObj = currentServicesCrm[0];
                    }
                    else
                    {
                        serviceObj = currentServicesCrm[0];
                        for (int i = 1; i < currentServicesCrm.Count; i++)
                        {
                            // A loaded record may not contain the column at all (the indexer then
                            // yields null), so the column is added before its value is set.
                            if (currentServicesCrm[i]["dase_deleted"] == null)
                            {
                                currentServicesCrm[i].Columns.Add(new VeltevikColumn("dase_deleted", ColumnTypes.Numeric));
                            }
                            currentServicesCrm[i]["dase_deleted"].Value = 1;
                            Target.SetData(currentServicesCrm[i], SchemaVeltevikDataServiceObject, out ex);
                        }
                    }
                    if (serviceObj != null)
                    {
                        #region Beschreibung des Datendienstes aktualisieren

                        // A freshly created object has none of these columns, and a loaded one may
                        // lack some, so each is added only when missing before the values are
                        // assigned.
                        if (serviceObj["dase_id"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_id", ColumnTypes.Numeric)); }
                        if (serviceObj["dase_name"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_name", ColumnTypes.String)); }
                        if (serviceObj["dase_schemacolumns"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_schemacolumns", ColumnTypes.String)); }
                        if (serviceObj["dase_permission"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_permission", ColumnTypes.Selection)); }
                        if (serviceObj["dase_visible"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_visible", ColumnTypes.Selection)); }
                        if (serviceObj["dase_displaymode"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_displaymode", ColumnTypes.Selection)); }
                        if (serviceObj["dase_targetobject"] == null) { serviceObj.Columns.Add(new VeltevikColumn("dase_targetobject", ColumnTypes.Selection)); }

                        serviceObj["dase_id"].Value = ID;
                        serviceObj["dase_name"].Value = Name;
                        // Stores the query's column schema as XML so the CRM side can read the
                        // column layout of the stored rows.
                        serviceObj["dase_schemacolumns"].Value = VeltevikUtils.SerializeIntoXml<VeltevikQuerySchemaColumnList>(new VeltevikQuerySchemaColumnList(Query.Columns));
                        serviceObj["dase_permission"].Value = PermissionGroup;
                        serviceObj["dase_displaymode"].Value = DisplayMode.ToVeltevikString().ToUpper();
                        serviceObj["dase_targetobject"].Value = TargetObject.ToVeltevikString();
                        // The visible flag is stored as "Y" for visible and as an empty string
                        // otherwise.
                        if (Visible)
                        {
                            serviceObj["dase_visible"].Value = "Y";
                        }
                        else
                        {
                            serviceObj["dase_visible"].Value = "";
                        }

                        OnMessage(MessageLevels.DebugInfo, GetLocalizedString("MSG_SaveServiceDescription"));
                        Target.SetData(serviceObj, SchemaVeltevikDataServiceObject, out ex);

                        #endregion
                    }
                }
                else
                {
                    // With CRM saving off, every description record and every sisservicedata row
                    // of this service is soft-deleted, so CRM keeps no stale data for a service
                    // that no longer writes there.
                    OnMessage(MessageLevels.DebugInfo, GetLocalizedString("MSG_CleanCrmStorage"));
                    foreach (VeltevikObject obj in currentServicesCrm)
                    {
                        if (obj["dase_deleted"] == null)
                        {
                            obj.Columns.Add(new VeltevikColumn("dase_deleted", ColumnTypes.Numeric));
                        }
                        obj["dase_deleted"].Value = 1;
                        Target.SetData(obj, SchemaVeltevikDataServiceObject, out ex);
                    }
                    // Reuses the same variable for the service data rows linked through
                    // seda_daseid; the description records are no longer needed at this point.
                    currentServicesCrm = Target.GetData(SchemaVeltevikServiceDataObject, new System.Collections.Generic.List<VeltevikParam>
					{
						new VeltevikParam(DefaultParamNames.GETDATA_WHERE,"seda_daseid = " + ID),
					});
                    foreach (VeltevikObject obj in currentServicesCrm)
                    {
                        if (obj["seda_deleted"] == null)
                        {
                            obj.Columns.Add(new VeltevikColumn("seda_deleted", ColumnTypes.Numeric));
                        }
                        obj["seda_deleted"].Value = 1;
                        Target.SetData(obj, SchemaVeltevikServiceDataObject, out ex);
                    }
                }

                OnProgress(DataServiceStatusTypes.GETDATA);
                #endregion

                #region Zeilen des Prozesses ermitteln

                // The start type decides the mapping list. Single and Scheduled load all
                // not-deleted mappings of the process and call DeactiveServiceData first.
                // FailRepeat reloads the mappings that failed in the previous action. AdHoc takes
                // the single mapping named by the "DataMapping" parameter. Any other start type
                // adds nothing.
                switch (ServiceAction.StartType)
                {
                    case ServiceActionStartTypes.Single:
                    case ServiceActionStartTypes.Scheduled:
                        _AllMappings = VeltevikDatabaseWrapper.Instance.GetDataMapping("map_isdeleted IS NULL AND map_procid = " + Process.ID);
                        VeltevikDatabaseWrapper.Instance.DeactiveServiceData(ID);
                        break;
                    case ServiceActionStartTypes.FailRepeat:
                        // A missing parameter yields the default 0, which the check below turns
                        // into an exception.
                        var previosActionId = ServiceAction.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                        if (previosActionId <= 0)
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_MissingPreviousActionId"));
                        }
                        // The previous action is needed because its FailedMappingIds, written by
                        // FinishDataService, list the mappings to retry.
                        var previousServiceAction = VeltevikDatabaseWrapper.Instance.GetServiceActionsById(previosActionId);
                        if (previousServiceAction == null)
                        {
                            throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_InvalidPreviousActionId"), previosActionId));
                        }
                        _AllMappings.AddRange(LoadFailedData(previousServiceAction));
                        break;
                    case ServiceActionStartTypes.AdHoc:
                        // The parameter name is matched case-insensitively through ToLower. A
                        // missing parameter or an empty value stops the run with
                        // ERR_ParamDataMapping.
                        var mappingParam = ServiceAction.Params.Find(a => a.Name.ToLower() == "datamapping");
                        if (mappingParam == null || string.IsNullOrEmpty(mappingParam.Value.ToVeltevikString()))
                        {
                            throw new Exception(GetLocalizedString("ERR_ParamDataMapping"));
                        }
                        // A mapping that belongs to another process is skipped without an error,
                        // so the run may end with the "no mappings" message.
                        var m = VeltevikDatabaseWrapper.Instance.GetDataMappingById(mappingParam.Value.ToVeltevikString().ToInt());
                        if (m.ProcessId == Process.ID)
                        {
                            _AllMappings.Add(m);
                        }
                        break;
                }

                // The loop below indexes _AllMappings from 0 up to ServiceStatus.CountTotal, so
                // that count must not exceed the number of mappings collected above.
                if (ServiceStatus.CountTotal > 0)
                {
                    #region Sortierung der Spalten vornehmen

                    // Sorts the shared column list ascending by Order before any query runs.
                    // Example: Orders 3, 1, 2 become 1, 2, 3. Each result's SchemaColumns refers
                    // to this same sorted list.
                    Query.Columns.Sort((C1, C2) => C1.Order.CompareTo(C2.Order));

                    #endregion

                    // Chooses the plural text for counts above 1 and the singular text for exactly
                    // 1.
                    if (ServiceStatus.CountTotal > 1)
                    {
                        OnMessage(MessageLevels.Feedback, string.Format(GetLocalizedString("MSG_FoundRecords"), ServiceStatus.CountTotal));
                    }
                    else
                    {
                        OnMessage(MessageLevels.Feedback, string.Format(GetLocalizedString("MSG_FoundRecord"), ServiceStatus.CountTotal));
                    }
                    OnProgress(DataServiceStatusTypes.STARTED);

                    #region Daten ermitteln

                    // Mappings run one after another. QueryAndCalcData catches its own
                    // cancellation and returns a Cancelled result, so this check throws afterwards
                    // to stop the remaining mappings; those are never added to results.
                    for (int i = 0; i < ServiceStatus.CountTotal; i++)
                    {
                        results.Add(QueryAndCalcData(_AllMappings[i]));
                        //Wenn der BackgroundWorker abgebrochen wurde
                        if (CancellationPending)
                        {
                            throw new VeltevikOperationCanceledException();
                        }
                    }

                    OnMessage(MessageLevels.DebugInfo, GlobalLocalizedStrings.Localize("MSG_SaveCompleted"));

                    #endregion
                }
                else
                {
                    OnMessage(MessageLevels.Feedback, GetLocalizedString("MSG_NoDataMapping"));
                }

                #endregion
            }
            catch (VeltevikOperationCanceledException)
            {
                // Cancellation only sets the status here; FinishDataService reports it as an error
                // and sets FAILED progress.
                ServiceAction.Status = ServiceActionStatus.Canceled;
            }
            catch (Exception ex)
            {
                // Any other error (missing schema, missing or invalid start parameter) is reported
                // and marks the whole action Failed, while FailedMappingIds may stay empty.
                OnError(ex);
                ServiceAction.Status = ServiceActionStatus.Failed;
            }

            // Runs on every path because all exceptions are caught above, so status, saving and
            // scheduling always happen.
            FinishDataService(results);

            OnProgress();

            Target.Close();
        }

        /// <summary>
        /// Führt für eine Abbildung den Datendienst aus
        /// </summary>
        public VeltevikDataServiceResult QueryAndCalcData(VeltevikDataMapping DataMapping)
        {
            // Collects the first write error of the CRM path: each SetData call passes its error
            // through "ex = ex ?? writeError", which keeps the earliest non-null one. All writes
            // are still attempted before it is thrown.
            Exception ex = null;
            var result = new VeltevikDataServiceResult { Result = VeltevikDataServiceResultTypes.Success };
            result.DataMapping = DataMapping;

            // Prefix for every message of this mapping. Example: ID 7 and SourceRecordId "42" give
            // "Mapping-ID 7. Source-ID 42".
            var recordId = string.Format("Mapping-ID {0}. Source-ID {1}", DataMapping.ID, DataMapping.SourceRecordId);

            #region Status > in Bearbeitung

            // Marks the mapping as in progress; the finally block removes it again whatever the
            // outcome.
            _CurrentMappings.Add(DataMapping);
            string serviceDataTargetId = DataMapping.TargetRecordId;
            // A composite target ID containing "|:|" is parsed into columns, and only the first
            // column's value is used as seda_targetid. If parsing yields no columns, the raw
            // string stays in use.
            if (serviceDataTargetId.Contains("|:|"))
            {
                var serviceDataTargetIdColumns = VeltevikUtils.StringToColumnList(serviceDataTargetId);
                if (serviceDataTargetIdColumns.Count > 0)
                {
                    serviceDataTargetId = serviceDataTargetIdColumns[0].Value.ToVeltevikString();
                }
            }
            #endregion
            try
            {
                // Checked before the source query so a cancelled run does not start new queries.
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }

                #region Data lesen

                result.Messages.Add(new VeltevikMessageDebugInfo("Query: " + recordId));
                // One source query per mapping; the shared, already sorted Query.Columns is
                // attached as the result's schema.
                var data = Source.GetQueryData(Query, DataMapping);
                data.SchemaColumns = Query.Columns;
                result.Messages.Add(new VeltevikMessageDebugInfo("Result " + recordId + ": " + data.Rows.Count.ToString() + " rows"));

                #endregion

                #region Daten speichern

                // The CRM path needs both CRM saving and the schema from RunService; otherwise the
                // data goes to SaveServiceData in the database wrapper.
                if (SaveToCRM && SchemaVeltevikServiceDataObject != null)
                {
                    var currentData = new System.Collections.Generic.List<VeltevikObject>();

                    // Loads only the ID, checksum and heading flag of this service's existing rows
                    // for the same target. The rows are matched by checksum below, so unchanged
                    // rows are never rewritten.
                    currentData = Target.GetData(SchemaVeltevikServiceDataObject, new System.Collections.Generic.List<VeltevikParam>
					{
						new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "seda_daseid = " + ID + " AND seda_targetid = " + serviceDataTargetId),
						new VeltevikParam(DefaultParamNames.GETDATA_FIELDLIST, "seda_sisservicedataid,seda_checksum,seda_isheading")
					});

                    if (CancellationPending) { throw new VeltevikOperationCanceledException(); }

                    // At most one heading record is kept per service and target, marked by
                    // seda_isheading = "Y".
                    if (data.HasHeadingRow)
                    {
                        var heading = new VeltevikObject(SchemaVeltevikServiceDataObject.Name);
                        if (heading["seda_daseid"] == null) { heading.Columns.Add(new VeltevikColumn("seda_daseid", ColumnTypes.Numeric)); }
                        if (heading["seda_targetid"] == null) { heading.Columns.Add(new VeltevikColumn("seda_targetid", ColumnTypes.Numeric)); }
                        if (heading["seda_datetime"] == null) { heading.Columns.Add(new VeltevikColumn("seda_datetime", ColumnTypes.Date)); }
                        if (heading["seda_xml"] == null) { heading.Columns.Add(new VeltevikColumn("seda_xml", ColumnTypes.String)); }
                        if (heading["seda_isheading"] == null) { heading.Columns.Add(new VeltevikColumn("seda_isheading", ColumnTypes.Selection)); }
                        if (heading["seda_checksum"] == null) { heading.Columns.Add(new VeltevikColumn("seda_checksum", ColumnTypes.Selection)); }

                        heading["seda_daseid"].Value = ID;
                        heading["seda_targetid"].Value = serviceDataTargetId;
                        heading["seda_datetime"].Value = DateTime.Now;
                        heading["seda_xml"].Value = VeltevikUtils.SerializeIntoXml<VeltevikRow>(data.HeadingRow);
                        heading["seda_isheading"].Value = "Y";
                        // The checksum is the MD5 hash of the serialized XML, so any change in the
                        // heading's content changes it.
                        heading["seda_checksum"].Value = VeltevikUtils.GetMD5Hash(heading["seda_xml"].Value.ToVeltevikString());

                        // Finds the existing heading by its flag alone; non-heading records are
                        // ignored here.
                        int dataExists = currentData.FindIndex(o => o["seda_isheading"].Value.ToVeltevikString() == "Y");

                        if (dataExists > -1)
                        {
                            // Checksums are compared case-insensitively and trimmed. When they
                            // differ, the existing record's ID column is copied into both Columns
                            // and IdColumns, so SetData updates that record instead of inserting a
                            // second heading.
                            if (currentData[dataExists]["seda_checksum"].Value.ToVeltevikString().ToLower().Trim() != heading["seda_checksum"].Value.ToVeltevikString().ToLower().Trim())
                            {
                                heading.Columns.Add(currentData[dataExists].IdColumns[0]);
                                heading.IdColumns.Add(currentData[dataExists].IdColumns[0]);
                                Target.SetData(heading, SchemaVeltevikServiceDataObject, out Exception writeError); ex = ex ?? writeError;
                            }
                            // A matched heading is removed from currentData whether or not it was
                            // rewritten, so the cleanup loop below does not delete it.
                            currentData.RemoveAt(dataExists);
                        }
                        else
                        {
                            // No stored heading yet, so the new one is inserted without an ID
                            // column.
                            Target.SetData(heading, SchemaVeltevikServiceDataObject, out Exception writeError); ex = ex ?? writeError;
                        }
                    }

                    // Each data row becomes a record with the hash of its XML. A stored
                    // non-heading record with the same checksum is kept unchanged; otherwise a new
                    // record is inserted. Changed rows are never updated in place. Example: stored
                    // {A, B} and new rows {A, C}: A is kept, C is inserted, B is deleted below.
                    foreach (var row in data.Rows)
                    {
                        if (CancellationPending) { throw new VeltevikOperationCanceledException(); }

                        VeltevikObject ServiceDataObject = new VeltevikObject(SchemaVeltevikServiceDataObject.Name);
                        if (ServiceDataObject["seda_daseid"] == null) { ServiceDataObject.Columns.Add(new VeltevikColumn("seda_daseid", ColumnTypes.Numeric)); }
                        if (ServiceDataObject["seda_targetid"] == null) { ServiceDataObject.Columns.Add(new VeltevikColumn("seda_targetid", ColumnTypes.Numeric)); }
                        if (ServiceDataObject["seda_datetime"] == null) { ServiceDataObject.Columns.Add(new VeltevikColumn("seda_datetime", ColumnTypes.Date)); }
                        if (ServiceDataObject["seda_xml"] == null) { ServiceDataObject.Columns.Add(new VeltevikColumn("seda_xml", ColumnTypes.String)); }
                        if (ServiceDataObject["seda_checksum"] == null) { ServiceDataObject.Columns.Add(new VeltevikColumn("seda_checksum", ColumnTypes.Selection)); }

                        ServiceDataObject["seda_daseid"].Value = ID;
                        ServiceDataObject["seda_targetid"].Value = serviceDataTargetId;
                        ServiceDataObject["seda_datetime"].Value = DateTime.Now;
                        ServiceDataObject["seda_xml"].Value = VeltevikUtils.SerializeIntoXml<VeltevikRow>(row);
                        ServiceDataObject["seda_checksum"].Value = VeltevikUtils.GetMD5Hash(ServiceDataObject["seda_xml"].Value.ToVeltevikString());

                        // Each match consumes one stored record, so duplicates pair up. Example:
                        // two identical new rows against one stored record with their checksum
                        // mean one is kept and one new record is inserted.
                        int dataExists = currentData.FindIndex(o => string.IsNullOrEmpty(o["seda_isheading"].Value.ToVeltevikString()) && o["seda_checksum"].Value.ToVeltevikString().ToLower().Trim() == ServiceDataObject["seda_checksum"].Value.ToVeltevikString().ToLower().Trim());

                        if (dataExists > -1)
                        {
                            currentData.RemoveAt(dataExists);
                        }
                        else
                        {
                            Target.SetData(ServiceDataObject, SchemaVeltevikServiceDataObject, out Exception writeError); ex = ex ?? writeError;
                        }
                    }

                    // Whatever is left in currentData was not produced by this query and is
                    // soft-deleted with seda_deleted = 1.
                    for (int j = 0; j < currentData.Count; j++)
                    {
                        if (CancellationPending) { throw new VeltevikOperationCanceledException(); }

                        if (currentData[j]["seda_deleted"] == null)
                        {
                            currentData[j].Columns.Add(new VeltevikColumn("seda_deleted", ColumnTypes.Numeric));
                        }
                        currentData[j]["seda_deleted"].Value = 1;
                        Target.SetData(currentData[j], SchemaVeltevikServiceDataObject, out Exception writeError); ex = ex ?? writeError;
                    }
                }
                else
                {
                    // Without CRM saving, the whole result is handed over together with the
                    // service ID and mapping ID.
                    VeltevikDatabaseWrapper.Instance.SaveServiceData(ID, DataMapping.ID, data);
                }

                // Thrown only after all writes were attempted, so the mapping is reported Failed
                // even when some of its rows were written.
                if (ex != null) { throw ex; }

                #endregion

                // Reached only when the query and every write succeeded.
                _SuccessfulMappings.Add(DataMapping);
                result.Messages.Add(new VeltevikMessageFeedback(recordId + GlobalLocalizedStrings.Localize("MSG_ProcessedSuccessful")));
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancelled mapping is recorded as a failed mapping, so FinishDataService adds
                // its ID to FailedMappingIds for a later repeat.
                result.Result = VeltevikDataServiceResultTypes.Cancelled;
                _FailedMappings.Add(DataMapping);
                result.Messages.Add(new VeltevikMessageDebugInfo(recordId + GlobalLocalizedStrings.Localize("MSG_ProcessedCancel")));
            }
            catch (Exception ex1)
            {
                result.Result = VeltevikDataServiceResultTypes.Failed;
                _FailedMappings.Add(DataMapping);
                // Wraps the cause with the record prefix; the original exception stays available
                // as InnerException.
                result.Error = new Exception(recordId + ":", ex1);
            }
            finally
            {
                // Runs for success, cancellation and failure, so progress is reported and the
                // mapping leaves _CurrentMappings in every case.
                OnProgress();
                _CurrentMappings.Remove(DataMapping);
                lock (_locker)
                {
                    foreach (var Message in result.Messages)
                    {
                        OnMessage(Message.Level, Message.Message);
                    }
                    if (result.Error != null)
                    {
                        OnError(result.Error);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Führt nach RunService() den Rest aus.
        /// </summary>
        /// <param name="results">Ergebnissen von QueryAndCalcData(VeltevikProcessMapping DataMapping)</param>
        public void FinishDataService(System.Collections.Generic.List<VeltevikDataServiceResult> results)
        {
            // Each Cancelled or Failed result adds a "DataMapping" parameter with the mapping's
            // ID. AddUnique keeps one entry per ID, and LoadFailedData reads these entries on a
            // FailRepeat run.
            foreach (var res in results)
            {
                switch (res.Result)
                {
                    case VeltevikDataServiceResultTypes.Cancelled:
                    case VeltevikDataServiceResultTypes.Failed:
                        ServiceAction.FailedMappingIds.AddUnique(new VeltevikParam("DataMapping", res.DataMapping.ID));
                        break;
                }
            }

            #region Ergebnisstatus

            // Canceled stays Canceled. A Failed status or at least one failed mapping gives
            // Failed; otherwise the result is Complete. Example: five results with one Failed give
            // FailedMappingIds.Count 1, so the action becomes Failed and the message reports 1
            // error and the ErrorAction.
            if (ServiceAction.Status == ServiceActionStatus.Canceled)
            {
                OnError(new Exception(GlobalLocalizedStrings.Localize("ERR_CancelByUser")));
                OnProgress(DataServiceStatusTypes.FAILED);
            }
            else if (ServiceAction.Status == ServiceActionStatus.Failed || ServiceAction.FailedMappingIds.Count > 0)
            {
                ServiceAction.Status = ServiceActionStatus.Failed;
                OnProgress(DataServiceStatusTypes.FAILED);
                // Failed with no failed mapping IDs means the run itself failed in RunService, so
                // the general failure message is shown.
                if (ServiceAction.FailedMappingIds.Count <= 0)
                {
                    OnMessage(MessageLevels.Feedback, GlobalLocalizedStrings.Localize("MSG_DataServiceGlobal"));
                }
                else
                {
                    OnMessage(MessageLevels.Feedback, string.Format(GlobalLocalizedStrings.Localize("MSG_DataServiceErrors"), ServiceAction.FailedMappingIds.Count, ErrorAction));
                }
            }
            else
            {
                ServiceAction.Status = ServiceActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, GlobalLocalizedStrings.Localize("MSG_DataServiceCompleted"));
                OnProgress(DataServiceStatusTypes.DONE);
            }

            #endregion

            // The action is saved with its final status before cleanup and scheduling, which read
            // that status.
            ServiceAction.ServiceStatus = ServiceStatus;
            Server.SAVE_ServiceAction(ServiceAction);

            #region Fremdschlüssel entfernen, die nicht mehr benötigt werden 

            // Only complete Single or Scheduled runs delete inactive data. These are the start
            // types whose RunService branch called DeactiveServiceData, so a failed or cancelled
            // run keeps the older data.
            if (ServiceAction.StartType == ServiceActionStartTypes.Single || ServiceAction.StartType == ServiceActionStartTypes.Scheduled)
            {
                if (ServiceAction.Status == ServiceActionStatus.Complete)
                {
                    VeltevikDatabaseWrapper.Instance.DeleteInactiveServiceData(ID);
                }
            }
            #endregion

            #region Nächste Aktion einreihen: Fehlerwiederholung oder nächste Schedule

            // Computed before the error branch; for a Scheduled action that failed with
            // REPEAT_ALL, both this action and the error action below are saved.
            var nextOwnAction = FindOrCreateNextOwnAction();
            if (ServiceAction.Status == ServiceActionStatus.Failed)
            {
                // Only REPEAT_ALL queues a repeat. PREVIOUS_ACTION_ID carries this action's ID, so
                // the FailRepeat run loads exactly the mappings listed in this action's
                // FailedMappingIds.
                switch (ErrorAction)
                {
                    case ServiceErrorActions.REPEAT_ALL:
                        var nextErrorAction = FindOrCreateNextErrorAction();
                        if (nextErrorAction != null)
                        {
                            nextErrorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, ServiceAction.ID);
                            Server.SAVE_ServiceAction(nextErrorAction);
                        }
                        break;
                }
            }
            // Saves the next scheduled run, whether a reused pending action or a new one.
            if (nextOwnAction != null)
            {
                Server.SAVE_ServiceAction(nextOwnAction);
            }
            #endregion
        }

        /// <summary>
        /// Führt den DataService direkt aus ohne das Datenbankupdate 
        /// </summary>
        public override VeltevikQueryResult RunServiceDirect(VeltevikDataMapping DataMapping, int? MaxCount = null, int? StartIndex = null, string orderBy = null, System.Collections.Generic.List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null)
        {
            // Runs the query without writing service data and returns the rows directly. Errors go
            // into result.Message instead of being thrown, and the export branch then still runs
            // with whatever rows exist.
            Source.LogMethod = OnMessage;
            Target.LogMethod = OnMessage;

            var result = new VeltevikQueryResult();
            try
            {
                var query = new VeltevikQuery(QueryTypes.SQL);
                query.Columns = Query.Columns;

                // Without an explicit order, the first column marked DefaultSortBy is used, with "
                // DESC" appended when it sorts descending. Example: column "Revenue" with
                // SortDescending gives "Revenue DESC".
                if (string.IsNullOrEmpty(orderBy))
                {
                    VeltevikQuerySchemaColumn defaultOrderBy = Query.Columns.Find(c => c.DefaultSortBy);
                    if (defaultOrderBy != null)
                    {
                        orderBy = defaultOrderBy.Name;
                        if (defaultOrderBy.SortDescending)
                        {
                            orderBy += " DESC";
                        }
                    }
                }

                // The "#UserService#" placeholder is replaced case-insensitively in a copy of the
                // statement; Query.Statement itself is left unchanged.
                var serviceQuery = new VeltevikQuery(Query.QueryType, Regex.Replace(Query.Statement, "#UserService#", userService.ToVeltevikString(), RegexOptions.IgnoreCase), Query.Columns);

                query.Statement = VeltevikUtils.GetServiceQueryStatement(serviceQuery, MaxCount, StartIndex, orderBy, filterBy, OdbcType, customWhereClause);
                // A separate count statement is built only without a summary row; with a summary
                // row the total comes from the fetched rows instead.
                if (!Query.HasSummaryRow)
                {
                    query.CountStatement = VeltevikUtils.GetServiceQueryCountStatement(serviceQuery, MaxCount, StartIndex, orderBy, filterBy, OdbcType, customWhereClause);
                }

                // The returned result replaces the empty one created above, so QueryDate and
                // SchemaColumns are set on the source's object.
                result = Source.GetQueryData(query, DataMapping);
                result.QueryDate = DateTime.Now;
                result.SchemaColumns = Query.Columns;

                #region SummaryRow ermitteln

                // With a summary row, TotalRowCount is the number of rows fetched. An aggregate is
                // computed for each column whose summary type is not NONE and which is not a
                // heading column; only those columns go into the summary row. Paging is then
                // applied in memory.
                if (result.HasSummaryRow)
                {
                    result.TotalRowCount = result.Rows.Count;
                    VeltevikRow summaryRow = new VeltevikRow();
                    foreach (VeltevikQuerySchemaColumn SchemaColumn in result.SchemaColumns)
                    {
                        VeltevikColumn Column = SchemaColumn.ToVeltevikColumn();
                        if (SchemaColumn.SummaryType != QuerySummaryTypes.NONE && !SchemaColumn.DisplayHeading)
                        {
                            switch (SchemaColumn.SummaryType)
                            {
                                case QuerySummaryTypes.COUNT:
                                    // COUNT counts rows whose value is not empty. Example: values
                                    // "5", "" and "7" give 2.
                                    Column.Value = result.Rows.Count(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())); break;
                                case QuerySummaryTypes.AVG:
                                    #region Berechnung
                                    if (SchemaColumn.ColumnType == ColumnTypes.Date || SchemaColumn.ColumnType == ColumnTypes.Datetime)
                                    {
                                        // Dates are averaged by their ticks over non-empty values
                                        // and turned back into a DateTime. With no values the
                                        // average is null, which becomes 0, and the column stays
                                        // unset.
                                        var d = (long)(result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Average(r => (long?)(((DateTime)r[SchemaColumn.Name].Value).Ticks)) ?? 0);
                                        if (d > 0)
                                        {
                                            Column.Value = new DateTime(d);
                                        }
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.Average(r => (double?)(r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.Average(r => (double?)(r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    {
                                        Column.Value = result.Rows.Average(r => (int?)(r[SchemaColumn.Name].Value.ToVeltevikString().ToInt()));
                                    }
                                    break;
                                #endregion
                                case QuerySummaryTypes.MAX:
                                    #region Berechnung
                                    if (SchemaColumn.ColumnType == ColumnTypes.Date || SchemaColumn.ColumnType == ColumnTypes.Datetime)
                                    {
                                        // MAX for dates skips empty values before comparing; Max
                                        // over nullable values returns null when nothing remains.
                                        Column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Max(r => (DateTime?)r[SchemaColumn.Name].Value);
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.Max(r => (double?)(r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.Max(r => (double?)(r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    {
                                        Column.Value = result.Rows.Max(r => (int?)(r[SchemaColumn.Name].Value.ToVeltevikString().ToInt()));
                                    }
                                    break;
                                #endregion
                                case QuerySummaryTypes.MIN:
                                    #region Berechnung
                                    if (SchemaColumn.ColumnType == ColumnTypes.Date || SchemaColumn.ColumnType == ColumnTypes.Datetime)
                                    {
                                        // MIN for dates, integers and numbers first drops empty
                                        // values, so an empty cell never counts as the smallest
                                        // value.
                                        Column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (DateTime?)r[SchemaColumn.Name].Value);
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    {
                                        Column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (int?)(r[SchemaColumn.Name].Value.ToString().ToInt()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (double?)(r[SchemaColumn.Name].Value.ToString().ToDouble()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.FindAll(r => !string.IsNullOrEmpty(r[SchemaColumn.Name].Value.ToVeltevikString())).Min(r => (double?)(r[SchemaColumn.Name].Value.ToString().ToDouble()));
                                    }
                                    break;
                                #endregion
                                case QuerySummaryTypes.SUM:
                                    #region Berechnung
                                    if (SchemaColumn.ColumnType == ColumnTypes.Integer)
                                    {
                                        Column.Value = result.Rows.Sum(r => (r[SchemaColumn.Name].Value.ToVeltevikString().ToInt()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.Sum(r => (r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble()));
                                    }
                                    if (SchemaColumn.ColumnType == ColumnTypes.Numeric)
                                    {
                                        Column.Value = result.Rows.Sum(r => (r[SchemaColumn.Name].Value.ToVeltevikString().ToDouble()));
                                    }
                                    break;
                                    #endregion
                            }
                            summaryRow.Columns.Add(Column);
                        }
                    }
                    result.SummaryRow = summaryRow;
                    // A start index at or past the row count is reset to 0. Example: 30 rows,
                    // StartIndex 40, MaxCount 10 return rows 0 to 9.
                    if (StartIndex.HasValue && StartIndex >= result.Rows.Count)
                    {
                        StartIndex = 0;
                    }
                    // Paging is applied only when both the size and the start are given; otherwise
                    // all fetched rows are returned.
                    if (MaxCount.HasValue && StartIndex.HasValue)
                    {
                        result.Rows = result.Rows.Skip(StartIndex.Value).Take(MaxCount.Value).ToList();
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Only the message is kept; the caller checks result.Message to detect the
                // failure.
                result.Message = ex.Message;
            }

            // if Export
            if (ServiceAction != null && SendAsExport)
            {
                // In export mode, every row counts as one successful result with a placeholder
                // mapping added to _SuccessfulMappings and _AllMappings. FinishDataService then
                // saves the action and schedules the next run as RunService does. Because every
                // result is Success, the status becomes Complete unless it was already Failed or
                // Canceled.
                System.Collections.Generic.List<VeltevikDataServiceResult> Result = new System.Collections.Generic.List<VeltevikDataServiceResult>();
                result.Rows.ForEach(r =>
                {
                    Result.Add(new VeltevikDataServiceResult { Result = VeltevikDataServiceResultTypes.Success });
                    _SuccessfulMappings.Add(new VeltevikDataMapping());
                    _AllMappings.Add(new VeltevikDataMapping());
                });
                FinishDataService(Result);

                // The "no result" feedback is given only when the query produced no error and no
                // rows.
                if (string.IsNullOrEmpty(result.Message) && result.Rows.Count == 0)
                {
                    OnMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_DataServiceNoResult")));
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers the int values of every parameter named "datamapping" (case-insensitive) and
        /// loads those mappings in batches of at most 50 IDs, each through one IN clause. Example:
        /// 120 IDs give batches of 50, 50 and 20. The cast to int needs each value to be a boxed
        /// int.
        /// </summary>
        private System.Collections.Generic.List<VeltevikDataMapping> LoadFailedData(VeltevikServiceAction PreviousAction)
        {
            System.Collections.Generic.List<VeltevikDataMapping> list = new System.Collections.Generic.List<VeltevikDataMapping>();

            if (PreviousAction.FailedMappingIds != null && PreviousAction.FailedMappingIds.Count > 0)
            {
                System.Collections.Generic.List<int> FailedIds = new System.Collections.Generic.List<int>();
                PreviousAction.FailedMappingIds.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "datamapping")
                    {
                        FailedIds.Add((int)o.Value);
                    }
                });
                int take = 50;
                while (FailedIds.Count > 0)
                {
                    string Ids = "";
                    // The batch size shrinks to the remaining count for the last batch and stays
                    // at that size afterwards.
                    if (FailedIds.Count < take)
                    {
                        take = FailedIds.Count;
                    }
                    for (int i = 0; i < take; i++)
                    {
                        Ids += FailedIds[i].ToString() + ",";
                    }
                    list.AddRange(VeltevikDatabaseWrapper.Instance.GetDataMapping("map_id IN (" + Ids.Trim(',') + ")"));
                    // Removes the batch from the back towards the front so the indices still to be
                    // removed do not shift.
                    for (int i = (take - 1); i >= 0; i--)
                    {
                        FailedIds.RemoveAt(i);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Only Scheduled actions get a follow-up. Failed with STOP gives none, and Failed with
        /// REPEAT_ALL gives a copy due one minute later. Otherwise the earliest other pending
        /// scheduled action of this service is reused, and failing that a new action is built for
        /// the schedule's next date. A server constraint pins the result to its server.
        /// </summary>
        private VeltevikServiceAction FindOrCreateNextOwnAction()
        {
            VeltevikServiceAction nextAction = null;

            if (ServiceAction.StartType != ServiceActionStartTypes.Scheduled)
            {
                return null;
            }
            if (ServiceAction.Status == ServiceActionStatus.Failed && ErrorAction == ServiceErrorActions.STOP)
            {
                return null;
            }
            if (ServiceAction.Status == ServiceActionStatus.Failed && ErrorAction == ServiceErrorActions.REPEAT_ALL)
            {
                nextAction = new VeltevikServiceAction(ServiceAction)
                {
                    ExecuteDate = DateTime.Now.AddMinutes(1),
                };

                if (ServerConstraint != null)
                {
                    nextAction.ServerGuid = ServerConstraint.ServerGuid;
                }

                return nextAction;
            }

            // The current action's ID is excluded so it cannot find itself; only entries with the
            // pending status are considered.
            System.Collections.Generic.List<VeltevikServiceAction> nextActions = VeltevikDatabaseWrapper.Instance.GetServiceActions("dasq_daseid = " + ID + " AND dasq_status = '" + ServiceActionStatus.Pending + "' AND dasq_id <> " + ServiceAction.ID);
            if (nextActions != null && nextActions.Count > 0)
            {
                nextActions = nextActions.FindAll(act => act.StartType == ServiceActionStartTypes.Scheduled);
                if (nextActions != null && nextActions.Count > 0)
                {
                    // Ordering by ExecuteDate makes First return the earliest pending scheduled
                    // action.
                    nextActions = nextActions.OrderBy(act => act.ExecuteDate).ToList();
                    nextAction = nextActions.First();
                }
            }
            // A new action is created only when no pending one exists and the schedule's
            // Validate(false) returns null.
            if (nextAction == null && ServiceSchedule != null && ServiceSchedule.Validate(false) == null)
            {
                // A null date means the schedule has no further run, which is logged as expired
                // and leaves no next action.
                DateTime? dat = GetNextScheduleDate(false);
                if (dat.HasValue)
                {
                    nextAction = new VeltevikServiceAction(ServiceAction);
                    nextAction.ExecuteDate = dat.Value;
                    OnMessage(MessageLevels.DebugInfo, GlobalLocalizedStrings.Localize("MSG_NextSchedule") + dat.Value);
                }
                else
                {
                    OnMessage(MessageLevels.DebugInfo, GlobalLocalizedStrings.Localize("MSG_ScheduleExpired"));
                }
            }

            if (nextAction != null && ServerConstraint != null)
            {
                nextAction.ServerGuid = ServerConstraint.ServerGuid;
            }

            return nextAction;
        }

        /// <summary>
        /// An error repeat is created only for a failed action with REPEAT_ALL, and never from a
        /// FailRepeat action, so failures are repeated once. The new action is a FailRepeat copy
        /// due one minute later and pinned to the constrained server if there is one.
        /// </summary>
        private VeltevikServiceAction FindOrCreateNextErrorAction()
        {
            if (ServiceAction.Status != ServiceActionStatus.Failed)
            {
                return null;
            }
            if (ServiceAction.StartType == ServiceActionStartTypes.FailRepeat)
            {
                OnMessage(MessageLevels.DebugInfo, VELTEVIK.Types.GlobalLocalizedStrings.Localize("MSG_ErrorRepeatOnce"));
                return null;
            }
            if (ErrorAction != ServiceErrorActions.REPEAT_ALL)
            {
                return null;
            }

            VeltevikServiceAction nextErrorAction = new VeltevikServiceAction(ServiceAction)
            {
                StartType = ServiceActionStartTypes.FailRepeat,
                ExecuteDate = DateTime.Now.AddMinutes(1)
            };
            OnMessage(MessageLevels.DebugInfo, GetLocalizedString("MSG_ErrorRepeat"));

            if (ServerConstraint != null)
            {
                nextErrorAction.ServerGuid = ServerConstraint.ServerGuid;
            }

            return nextErrorAction;
        }

        #endregion

        #region Dialog-Methoden

        /// <summary>
        /// Builds the four controls in a fixed order (configuration, query, schedule, XML); each
        /// getter reuses its control once created.
        /// </summary>
        public override System.Collections.Generic.List<IVeltevikConfigControl<DataServiceBase>> GetAllConfigControls()
        {
            return new System.Collections.Generic.List<IVeltevikConfigControl<DataServiceBase>>
            {
                GetConfigControl(),
                GetQueryControl(),
                GetScheduleControl(),
                GetXmlControl()
            };
        }

        /// <summary>
        /// For a service not yet saved (ID &lt;= 0) with a process chosen, copies the process's
        /// connection IDs and Source and Target. A connection ID is overwritten only when the
        /// process has one.
        /// </summary>
        public IVeltevikConfigControl<DataServiceBase> GetConfigControl()
        {
            if (ConfigDialog == null)
            {
                ConfigDialog = new Controls.DefaultDataServiceControl(this);
                ConfigDialog.BeforeSave = ConfigDialog_BeforeSave;
                ConfigDialog.ValueChanged += ConfigDialog_ValueChanged;
                if (ID <= 0 && Process != null)
                {
                    // This local hides the Process property; this.Process refers to the property
                    // in the lookup.
                    ProcessBase Process = AvailableProcesses.Find(p => p.ID == this.Process.ID);
                    if (Process != null)
                    {
                        if (Process.SourceConnectionId.HasValue)
                        {
                            SourceConnectionId = Process.SourceConnectionId.Value;
                        }
                        Source = Process.Source;
                        if (Process.TargetConnectionId.HasValue)
                        {
                            TargetConnectionId = Process.TargetConnectionId.Value;
                        }
                        Target = Process.Target;
                    }
                }
            }
            return ConfigDialog;
        }

        /// <summary>
        /// Saving needs a process. A server constraint with an empty ServerGuid is dropped, so
        /// later actions are not pinned to an empty server.
        /// </summary>
        void ConfigDialog_BeforeSave()
        {
            if (Process == null)
            {
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_SelectProcess"));
            }
            if (ServerConstraint != null && string.IsNullOrEmpty(ServerConstraint.ServerGuid))
            {
                ServerConstraint = null;
            }
        }

        /// <summary>
        /// On a process change, looks up the process by the Process property rather than by
        /// propertyValue, so the property must already be set when this fires. The process's
        /// connections are then copied and the query dialog reloads its parameters.
        /// </summary>
        void ConfigDialog_ValueChanged(string propertyName, object propertyValue)
        {
            if (propertyName.ToLower() == "process" && propertyValue != null)
            {
                ProcessBase Process = AvailableProcesses.Find(p => p.ID == this.Process.ID);
                if (Process != null)
                {
                    if (Process.SourceConnectionId.HasValue)
                    {
                        SourceConnectionId = Process.SourceConnectionId.Value;
                    }
                    Source = Process.Source;
                    if (Process.TargetConnectionId.HasValue)
                    {
                        TargetConnectionId = Process.TargetConnectionId.Value;
                    }
                    Target = Process.Target;
                }

                if (QueryDialog != null)
                {
                    QueryDialog.LoadParams();
                }
            }
        }

        public IVeltevikConfigControl<DataServiceBase> GetScheduleControl()
        {
            if (ScheduleControl == null)
            {
                ScheduleControl = new Controls.DefaultDataServiceScheduleControl(this);
                ScheduleControl.BeforeSave = ScheduleControl_BeforeSave;
            }
            return ScheduleControl;
        }

        /// <summary>
        /// Validates the schedule, then clears the fields its trigger type does not use. "once"
        /// clears DayNames, Days and Months; "weekly" clears Days and Months; "monthly" clears Days
        /// for automatic day choice and DayNames otherwise. Other trigger types keep all fields.
        /// </summary>
        void ScheduleControl_BeforeSave()
        {
            if (ServiceSchedule != null)
            {
                ServiceSchedule.Validate(true);
                switch (ServiceSchedule.TriggerType)
                {
                    case TaskSchedulerTriggerTypes.once:
                        ServiceSchedule.DayNames = null;
                        ServiceSchedule.Days = null;
                        ServiceSchedule.Months = null;
                        break;
                    case TaskSchedulerTriggerTypes.weekly:
                        ServiceSchedule.Days = null;
                        ServiceSchedule.Months = null;
                        break;
                    case TaskSchedulerTriggerTypes.monthly:
                        if (ServiceSchedule.MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.automatic)
                        {
                            ServiceSchedule.Days = null;
                        }
                        else
                        {
                            ServiceSchedule.DayNames = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The XML editor works on this service object itself; its changes mark the service as
        /// changed.
        /// </summary>
        public IVeltevikConfigControl<DataServiceBase> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new Controls.DefaultDataServiceXmlEditor(this);
                XmlDialog.BeforeOpen = XmlDialog_BeforeOpen;
                XmlDialog.ValueChanged += XmlDialog_ValueChanged;
            }
            return XmlDialog;
        }

        /// <summary>
        /// Reassigned on every open so the editor always shows this instance.
        /// </summary>
        void XmlDialog_BeforeOpen()
        {
            XmlDialog.SelectedObject = this;
        }

        /// <summary>
        /// Any XML edit marks the service changed and reloads the query dialog's parameters, since
        /// the edit may change the query.
        /// </summary>
        void XmlDialog_ValueChanged(string propertyName, object propertyValue)
        {
            HasChanged = true;
            if (QueryDialog != null)
            {
                QueryDialog.LoadParams();
            }
        }

        public IVeltevikConfigControl<DataServiceBase> GetQueryControl()
        {
            if (QueryDialog == null)
            {
                QueryDialog = new Controls.DefaultDataServiceQueryControl(this);
                QueryDialog.BeforeOpen = QueryDialog_BeforeOpen;
            }
            return QueryDialog;
        }

        /// <summary>
        /// The query dialog refuses to open until a saved process (ID above 0) is selected.
        /// </summary>
        void QueryDialog_BeforeOpen()
        {
            if (Process == null || Process.ID <= 0)
            {
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_SelectProcess"));
            }
        }

        #endregion
    }
}
