/*
 * Runs a query against the source connection and writes each result row into an object of the
 * target connection, and supplies the configuration controls for that job. The dialog getters
 * build their controls lazily and link them through ValueChanged handlers, so an edit in one
 * control reloads the controls that depend on it. RunProcess fills the version and date
 * placeholders in the query, collects the rows into _AllRecords, can transform and filter them
 * through a DataTable, and hands each record to ProcessObject. ProcessObject searches the target
 * for matches and inserts, updates or skips the record. FinishProcess then sets the action status,
 * advances the stored version and date markers, and queues the next scheduled action.
 */
using VELTEVIK.DataConversion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Exceptions;
using VELTEVIK.Types.Interfaces;
using VELTEVIK.Types.PropertyGridEditors;
using VELTEVIK.Common.Licence;
using VELTEVIK.Common.Controls;

namespace SF_OL_Processes
{
    [Serializable]
    [DefaultPropertyAttribute("Name")]
    public class OL_SF_Event : EventBase
    {
        #region NonSerialized Fields

        /// <summary>
        /// The dialog controls are UI objects that are not serialized with the process; each one is
        /// created on the first call to its getter and reused after that.
        /// </summary>
        [NonSerialized]
        private DefaultProcessScheduleControl ScheduleControl;

        [NonSerialized]
        private DefaultProcessControl ConfigDialog;

        [NonSerialized]
        private EventQueryControl QueryDialog;

        [NonSerialized]
        private DefaultProcessConversionControl ConversionDialog;

        [NonSerialized]
        private DefaultProcessMappingControl MappingDialog;

        [NonSerialized]
        private DefaultProcessXmlEditor XmlDialog;

        /// <summary>
        /// Guards the per-record message output at the end of ProcessObject, so one record's
        /// messages and error are written as a block.
        /// </summary>
        [NonSerialized]
        private readonly object _locker = new object();

        #endregion

        #region Properties

        [CategoryAttribute("Zusätzliche Informationen"),
        DisplayName("Adaptername")]
        public override string AdapterName
        {
            // The adapter name is fixed for this class and cannot be set.
            get { return "S100 Abfrage => SF"; }
        }

        /// <summary>
        /// The stored sync version lives in the parameter collection rather than in XML. It reads
        /// as null until a run has stored one, and RunProcess then treats it as 0.
        /// </summary>
        [CategoryAttribute("Zusätzliche Informationen"),
            DisplayName("Letzte Datensatzversion"),
            XmlIgnore]
        public int? LAST_SYNCH_VERSION_PROCESS
        {
            // GetParam is passed null as the fallback, so a process that has never run reports no
            // version.
            get { return GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, null); }
            set { SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, value); }
        }

        [CategoryAttribute("Zusätzliche Informationen"),
            DisplayName("Letztes Synchronisierungsdatum"),
            XmlIgnore]
        public DateTime? LAST_SYNCH_DATE_PROCESS
        {
            get { return GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, null); }
            set { SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, value); }
        }

        /// <summary>
        /// Holds the source's change version for the current run only; FinishProcess writes it back
        /// as the new last version.
        /// </summary>
        [Browsable(false)]
        private int CURRENT_OL_VERSION { get; set; }

        /// <summary>
        /// Starts each run from the stored sync date and can only be moved forward by
        /// FinishProcess, using the largest LastDatetimeColumn value among the processed records.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public DateTime? CURRENT_SYNCH_DATE { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the defaults for a new process: source type OL, target type SF and SourceObject
        /// "query". That same string names every record built in RunProcess and prefixes the
        /// placeholders in ParseWhereClause.
        /// </summary>
        public OL_SF_Event()
        {
            InternalName = "";
            Name = "OL Abfrage nach SF";

            //Default Params
            SourceType = ConnectionTypes.OL;
            TargetType = ConnectionTypes.SF;
            this.DialogInfo = "Für eine änderungsgesteuerte Ausführung, aktivieren Sie die Änderungsnachverfolgung der Tabelle und formulieren Sie die Abfrage dementsprechend. Über die Übereinstimmungsregel kann eine Aktualisierung von Zieldaten ausgelöst werden.";
            // Used as the object name when records are built and as the first part of the
            // qualified placeholder names.
            SourceObject = "query";
        }

        #endregion

        #region Protected Methods

        #endregion

        #region Public Methods

        #region Dialog Methods

        /// <summary>
        /// The handlers are attached only when the control is created, so repeated calls never
        /// attach ValueChanged twice.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetConfigControl()
        {
            if (ConfigDialog == null)
            {
                ConfigDialog = new DefaultProcessControl(this);
                ConfigDialog.BeforeSave = ConfigDialog_BeforeSave;
                ConfigDialog.ValueChanged += ConfigDialog_ValueChanged;
            }
            return ConfigDialog;
        }

        /// <summary>
        /// A save is blocked unless both connections exist and have a positive ID. A query process
        /// without a positive ID and a server constraint without a guid are stored as null, because
        /// later code only tests for null.
        /// </summary>
        void ConfigDialog_BeforeSave()
        {
            if (Source == null || Source.ID <= 0)
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            if (Target == null || Target.ID <= 0)
                throw new Exception("Sie müssen eine Zielverbindung angeben.");
            // RunProcess and FindOrCreateNextOwnAction treat a null QueryProcess or
            // ServerConstraint as "not set", so placeholder objects are cleared here.
            if (QueryProcess != null && QueryProcess.ID <= 0)
                QueryProcess = null;
            if (ServerConstraint != null && string.IsNullOrEmpty(ServerConstraint.ServerGuid))
                ServerConstraint = null;
        }

        /// <summary>
        /// Property names are compared in lower case, so "Source" and "source" are handled the same
        /// way.
        /// </summary>
        void ConfigDialog_ValueChanged(string propertyName, object propertyValue)
        {
            // Keeps SourceConnectionId in step with the newly chosen source connection.
            if (propertyName.ToLower() == "source")
                SourceConnectionId = Source.ID;
            // Changing either connection changes the schema objects the query control offers, so
            // that control is reloaded if it has already been created.
            if (propertyName.ToLower() == "source" || propertyName.ToLower() == "target")
            {
                if (QueryDialog != null)
                    QueryDialog.LoadParams();
            }
        }

        /// <summary>
        /// The schedule control has only a BeforeSave hook; it does not refresh any other dialog.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetScheduleControl()
        {
            if (ScheduleControl == null)
            {
                ScheduleControl = new DefaultProcessScheduleControl(this);
                ScheduleControl.BeforeSave = ScheduleControl_BeforeSave;
            }
            return ScheduleControl;
        }

        /// <summary>
        /// Validates the schedule and then clears the fields the chosen trigger type does not use,
        /// so leftover values are not stored with the schedule.
        /// </summary>
        void ScheduleControl_BeforeSave()
        {
            if (ProcessSchedule != null)
            {
                // Validate is called with true here and with false in FindOrCreateNextOwnAction.
                // There a null result is taken to mean the schedule is valid.
                ProcessSchedule.Validate(true);

                switch (ProcessSchedule.TriggerType)
                {
                    // A one-time trigger uses no day names, days or months.
                    case TaskSchedulerTriggerTypes.once:
                        ProcessSchedule.DayNames = null;
                        ProcessSchedule.Days = null;
                        ProcessSchedule.Months = null;
                        break;
                    // A weekly trigger keeps only DayNames; days of the month and months are
                    // cleared.
                    case TaskSchedulerTriggerTypes.weekly:
                        ProcessSchedule.Days = null;
                        ProcessSchedule.Months = null;
                        break;
                    // A monthly trigger keeps one of the two day lists. The automatic choice keeps
                    // DayNames and clears Days, while any other choice keeps Days and clears
                    // DayNames.
                    case TaskSchedulerTriggerTypes.monthly:
                        if (ProcessSchedule.MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.automatic)
                            ProcessSchedule.Days = null;
                        else
                            ProcessSchedule.DayNames = null;
                        break;
                }
            }
        }

        /// <summary>
        /// The query control reloads the mapping and conversion controls whenever the target object
        /// or the query changes.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetQueryControl()
        {
            if (QueryDialog == null)
            {
                QueryDialog = new EventQueryControl(this);
                QueryDialog.BeforeOpen = QueryDialog_BeforeOpen;
                QueryDialog.ValueChanged += QueryDialog_ValueChanged;
            }
            return QueryDialog;
        }


        /// <summary>
        /// Opening the query control needs both connections, because LoadSchemaObjects reads the
        /// schema objects offered for selection.
        /// </summary>
        void QueryDialog_BeforeOpen()
        {
            if (Source == null || Source.ID <= 0)
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            if (Target == null || Target.ID <= 0)
                throw new Exception("Sie müssen eine Zielverbindung angeben.");
            // Runs only after both connection checks pass; a missing connection throws first.
            QueryDialog.LoadSchemaObjects();
        }

        /// <summary>
        /// The mapping and conversion controls depend on the query's columns and the target object,
        /// so both are reloaded, but only those already created.
        /// </summary>
        void QueryDialog_ValueChanged(string propertyName, object propertyValue)
        {
            if (propertyName.ToLower() == "targetobject" || propertyName.ToLower() == "query")
            {
                if (ConversionDialog != null)
                    ConversionDialog.LoadParams();
                if (MappingDialog != null)
                    MappingDialog.LoadParams();
            }
        }

        /// <summary>
        /// The mapping control cannot open until connections, a target object and a query with
        /// columns exist; see MappingDialog_BeforeOpen.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetMappingControl()
        {
            if (MappingDialog == null)
            {
                MappingDialog = new DefaultProcessMappingControl(this);
                MappingDialog.BeforeOpen = MappingDialog_BeforeOpen;
                MappingDialog.ValueChanged += MappingDialog_ValueChanged;
            }
            return MappingDialog;
        }

        /// <summary>
        /// Checks run in a fixed order, so the message names the first missing piece. For example,
        /// with both connections set but no target object, the user is told about the target object
        /// even if the query is also empty.
        /// </summary>
        void MappingDialog_BeforeOpen()
        {
            if (Source == null || Source.ID <= 0)
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            if (Target == null || Target.ID <= 0)
                throw new Exception("Sie müssen eine Zielverbindung angeben.");
            // Mapping needs a target object so that target columns can be listed.
            if (string.IsNullOrEmpty(TargetObject))
                throw new Exception("Sie müssen erst ein Ziel-Objekt angeben.");
            if (Query == null || Query.Columns.Count <= 0)
                throw new Exception("Sie müssen eine Abfrage angeben.");
        }

        /// <summary>
        /// Marks the process as changed and reloads the conversion control. ConversionDialog is not
        /// null-checked here; GetAllConfigControls creates it before the mapping control.
        /// </summary>
        void MappingDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
            // Conversion settings can depend on the mapped columns, so they are reloaded after
            // every mapping edit.
            ConversionDialog.LoadParams();
        }

        /// <summary>
        /// Opens under the same preconditions as the mapping control, and each of the two controls
        /// reloads the other on change.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetConversionControl()
        {
            if (ConversionDialog == null)
            {
                ConversionDialog = new DefaultProcessConversionControl(this);
                ConversionDialog.BeforeOpen = ConversionDialog_BeforeOpen;
                ConversionDialog.ValueChanged += ConversionDialog_ValueChanged;
            }
            return ConversionDialog;
        }

        void ConversionDialog_BeforeOpen()
        {
            if (Source == null || Source.ID <= 0)
                throw new Exception("Sie müssen eine Quellverbindung angeben.");
            if (Target == null || Target.ID <= 0)
                throw new Exception("Sie müssen eine Zielverbindung angeben.");
            if (string.IsNullOrEmpty(TargetObject))
                throw new Exception("Sie müssen ein Ziel-Objekt angeben.");
            if (Query == null || Query.Columns.Count <= 0)
                throw new Exception("Sie müssen eine Abfrage angeben.");
        }

        /// <summary>
        /// MappingDialog is dereferenced without a null check. It exists once GetAllConfigControls
        /// has built the full list, which creates the mapping control directly after this one.
        /// </summary>
        void ConversionDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
            MappingDialog.LoadParams();
        }

        /// <summary>
        /// The XML editor works on the whole process object, so any edit in it can affect every
        /// other control.
        /// </summary>
        public IVeltevikConfigControl<ProcessBase> GetXmlControl()
        {
            if (XmlDialog == null)
            {
                XmlDialog = new DefaultProcessXmlEditor(this);
                XmlDialog.BeforeOpen = XmlDialog_BeforeOpen;
                XmlDialog.ValueChanged += XmlDialog_ValueChanged;
            }
            return XmlDialog;
        }

        /// <summary>
        /// Points the editor at this instance each time it opens, so it shows the current state.
        /// </summary>
        void XmlDialog_BeforeOpen()
        {
            XmlDialog.SelectedObject = this;
        }

        /// <summary>
        /// An XML edit can change the query, mappings and conversions at once, so every dependent
        /// dialog that already exists is reloaded.
        /// </summary>
        void XmlDialog_ValueChanged(string propertyName, object propertyValue)
        {
            this.HasChanged = true;
            if (QueryDialog != null)
                QueryDialog.LoadParams();
            if (ConversionDialog != null)
                ConversionDialog.LoadParams();
            if (MappingDialog != null)
                MappingDialog.LoadParams();
        }

        /// <summary>
        /// Builds every control in the order of this list. It first replaces the source's schema
        /// objects with a single one derived from the query, so the controls see only the query's
        /// columns.
        /// </summary>
        public override List<IVeltevikConfigControl<ProcessBase>> GetAllConfigControls()
        {
            // Without a source connection the schema objects are left as they are, and the
            // controls are still created.
            if (Source != null)
            {
                Source.SchemaObjects = new List<VeltevikSchemaObject>();
                Source.SchemaObjects.Add(GetSchemaObjectFromQuery());
            }

            // This order also ensures that the conversion and mapping controls both exist before
            // either of their ValueChanged handlers can fire.
            var ctrls = new List<IVeltevikConfigControl<ProcessBase>>()
            {
                GetConfigControl(),
                GetScheduleControl(),
                GetQueryControl(),
                GetConversionControl(),
                GetMappingControl(),
                GetXmlControl()
            };

            return ctrls;
        }
        #endregion

        #region Process Methods

        /// <summary>
        /// Names a column of the query result whose latest value becomes the next sync date. When
        /// it is empty, the date is neither logged nor advanced.
        /// </summary>
        [CategoryAttribute("2. Daten und Verbindungen"),
         DisplayName("6. Spaltenname für LastDatetime")]
        public string LastDatetimeColumn { get; set; }

        /// <summary>
        /// Reports the version of the assembly that contains this class.
        /// </summary>
        public override string GetVersion()
        {
            return "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Runs the whole job: checks, query, optional transformation and second filter, then one
        /// ProcessObject call per record. Cancellation, rollback and other errors are turned into
        /// an action status, and FinishProcess and Target.Close run after any of them.
        /// </summary>
        public override void RunProcess()
        {
            var results = new List<VeltevikJobResult>();
            try
            {
                // Query processing requires an extended licence; a basic licence fails the run
                // before anything starts.
                if (VeltevikLicenceInfo.Instance.IsBasicVersion)
                    throw new Exception("Ihre Lizenz ist ungültig. Sie benötigen eine \"Extended Version\" für die Verarbeitung von Abfragen.");

                //Start
                OnProgress(ProcessStatusTypes.STARTED);
                // Routes connection logs and cancellation checks through this process so that both
                // connections report and stop together with it.
                Source.LogMethod = OnMessage;
                Source.GetCancellationPending = GetCancellationPending;
                Target.LogMethod = OnMessage;
                Target.GetCancellationPending = GetCancellationPending;
                // The source schema is rebuilt from the query on each run. The target schema is
                // matched by name ignoring case, and Find returns null when nothing matches, which
                // the checks below turn into an error.
                _SourceSchemaObject = GetSchemaObjectFromQuery();
                _TargetSchemaObject = Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObject.ToLower());

                //Check
                if (SourceSchemaObject == null)
                    throw new Exception("Das Quell-Schema fehlt.");
                if (TargetSchemaObject == null)
                    throw new Exception("Das Ziel-Schema fehlt.");
                // Clears records left over from an earlier run before new rows are collected.
                _AllRecords.Clear();

                //Source
                OnMessage(MessageLevels.Feedback, "Abfragenverarbeitung wird gestartet.");

                OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.");
                // Validate returns an exception instead of throwing it; it is rethrown so the
                // general catch marks the action Failed.
                Exception connEx = Source.Validate();
                if (connEx != null)
                    throw connEx;
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                // The source's current change version, defaulting to 0, is kept for FinishProcess
                // to store as the new last version.
                CURRENT_OL_VERSION = Source.GetParam(DefaultParamNames.SYS_CHANGE_VERSION, 0);
                OnMessage(MessageLevels.Debug, "Aktuelle Datensatz-Version lautet: " + CURRENT_OL_VERSION);
                // Starts from the stored sync date, with DateTime.Now passed as the fallback, so
                // the #LastDatetime# placeholder always receives a value.
                CURRENT_SYNCH_DATE = GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, DateTime.Now);
                if (!string.IsNullOrEmpty(LastDatetimeColumn))
                    OnMessage(MessageLevels.Debug, "Aktuelles Datensatz-Datum lautet: " + CURRENT_SYNCH_DATE.Value);


                OnProgress(ProcessStatusTypes.GETDATA);
                // Without a stored version the query runs with 0. For example, on a first run
                // "#LastVersion#" becomes "0".
                int lastVersion = 0;
                if (LAST_SYNCH_VERSION_PROCESS != null)
                    lastVersion = LAST_SYNCH_VERSION_PROCESS.Value;
                VeltevikQueryResult queryResult = new VeltevikQueryResult();

                //Abfrage formatieren
                Query.Statement = Regex.Replace(Query.Statement, @"#LastVersion#", lastVersion.ToString(), RegexOptions.IgnoreCase);
                // Placeholders are matched ignoring case and the result is written back to
                // Query.Statement. The date is formatted with SqlDateTimeFormat and wrapped in
                // single quotes, so the query receives it as a literal string.
                Query.Statement = Regex.Replace(Query.Statement, @"#LastDatetime#", "'" + CURRENT_SYNCH_DATE.Value.ToString(VeltevikUtils.SqlDateTimeFormat) + "'", RegexOptions.IgnoreCase);

                // With a linked query process, the query runs once per data mapping of that
                // process and all rows are appended to _AllRecords. Otherwise it runs once with an
                // empty mapping.
                if (QueryProcess != null && QueryProcess.ID > 0)
                {
                    OnMessage(MessageLevels.Debug, "Abfragen per Mappings ausführen.");
                    //Mapping ist gesetzt
                    var mappings = VeltevikDatabaseWrapper.Instance.GetDataMapping("map_isdeleted IS NULL AND map_procid = " + QueryProcess.ID);
                    foreach (var mapping in mappings)
                    {
                        // queryResult is replaced on every pass; rows from earlier mappings are
                        // already in _AllRecords.
                        queryResult = Source.GetQueryData(Query, mapping);
                        foreach (var queryRow in queryResult.Rows)
                        {
                            var sourceObject = new VeltevikObject("query");
                            foreach (var queryColumn in queryRow.Columns)
                                sourceObject.Columns.Add(queryColumn);
                            _AllRecords.Add(sourceObject);
                        }
                    }
                }
                else
                {
                    OnMessage(MessageLevels.Debug, "Globale Abfrage ausführen.");
                    //ohne Mapping
                    VeltevikDataMapping map = new VeltevikDataMapping();
                    // Empty source and target record IDs make the global query run without a
                    // per-mapping record.
                    map.SourceRecordId = "";
                    map.TargetRecordId = "";
                    queryResult = Source.GetQueryData(Query, map);
                    foreach (var queryRow in queryResult.Rows)
                    {
                        var sourceObject = new VeltevikObject("query");
                        foreach (var queryColumn in queryRow.Columns)
                            sourceObject.Columns.Add(queryColumn);
                        _AllRecords.Add(sourceObject);
                    }
                }

                // Everything after the query, including the target connection check, is skipped
                // when no records were found.
                if (ProcessStatus.CountTotal > 0)
                {
                    //Target
                    OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu SF.");
                    // The target is validated only when there is something to write.
                    connEx = Target.Validate();
                    if (connEx != null)
                        throw connEx;
                    if (ProcessStatus.CountTotal > 1)
                        OnMessage(MessageLevels.Feedback, "Es wurden " + ProcessStatus.CountTotal + " Datensätze gefunden.");
                    else
                        OnMessage(MessageLevels.Feedback, "Es wurde " + ProcessStatus.CountTotal + " Datensatz gefunden.");
                    OnProgress();
                    if (CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    //Transformation
                    if (ConversionSteps.Count > 0 || !string.IsNullOrEmpty(SecondWhereClause))
                    {
                        // The transformation block runs when there are conversion steps or a
                        // second filter, since both work on a DataTable built from the records.
                        var newColumns = new List<VeltevikSchemaColumn>();
                        OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
                        OnProgress(ProcessStatusTypes.CONVERTDATA);


                        OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");
                        // The table's columns come from the query schema, so every record fits the
                        // same layout.
                        DataTable dataTable = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));
                        // Records are added from last to first, so table rows are in reverse
                        // record order. With three records, row 0 holds record 2 and row 2 holds
                        // record 0.
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                            dataTable = VeltevikUtils.AddColumnListToDataTable(dataTable, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();


                        if (ConversionSteps.Count > 0)
                        {
                            VeltevikDataConverter dataConverter = new VeltevikDataConverter(ConversionSteps);
                            // The new columns are read from the converter before it runs, so each
                            // record can receive them before it is refilled from its row.
                            newColumns = dataConverter.GetNewColumns();
                            dataConverter.Data = dataTable;
                            dataConverter.Source = Source;
                            dataConverter.Target = Target;
                            dataConverter.LogMethod = OnMessage;


                            OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");
                            dataConverter.Run();
                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");
                            // Pairs record k with row n-1-k to undo the reverse order. With n = 3,
                            // i = 3 fills record 0 from row 2, and i = 1 fills record 2 from row
                            // 0.
                            for (int i = dataTable.Rows.Count; i > 0; i--)
                            {
                                foreach (var column in newColumns)
                                    _AllRecords[dataTable.Rows.Count - i].Columns.Add(column.ToVeltevikColumn());
                                _AllRecords[dataTable.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[dataTable.Rows.Count - i], dataTable.Rows[i - 1]);
                            }
                        }

                        // SecondWhereClause is a DataTable.Select filter expression, applied to
                        // the table after any conversion has run.
                        if (!string.IsNullOrEmpty(SecondWhereClause))
                        {
                            OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");

                            //Anwenden
                            var dataRows = dataTable.Select(SecondWhereClause);
                            // Row i stands for record n-1-i. Because i rises, removals go from the
                            // end of the list downward, so the indices still to be removed are not
                            // shifted.
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                                if (!dataRows.Contains(dataTable.Rows[i]))
                                    _AllRecords.RemoveAt(dataTable.Rows.Count - 1 - i);

                            //Speichern, da evtl. weniger Datensätze
                            Server.SAVE_Action(Action);
                        }

                        // The table is only a working copy; the records in _AllRecords keep the
                        // converted values.
                        dataTable.Clear(); dataTable.Dispose();

                        // The second filter can remove every record, in which case the user is
                        // told that nothing was found.
                        if (ProcessStatus.CountTotal == 0)
                            OnMessage(MessageLevels.Feedback, "Es wurden keine Datensätze gefunden.");
                    }
                    else
                        OnMessage(MessageLevels.Debug, "Es wurde keine Transformation festgelegt.");
                    if (CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    //Ziel
                    OnProgress(ProcessStatusTypes.SETDATA);
                    // Records are written one after another in list order, and a cancellation
                    // stops the loop after the current record.
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        var startObject = new VeltevikStartObjectProcess(_AllRecords[i], TargetSchemaObject, i);
                        results.Add(ProcessObject(startObject));
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();
                    }
                    OnMessage(MessageLevels.Debug, "Schreibvorgang ist abgeschlossen.");

                }
                else
                    OnMessage(MessageLevels.Feedback, "Es wurden keine Datensätze gefunden.");
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancellation anywhere in the run ends here; FinishProcess reports it and does
                // not store new markers.
                Action.Status = ActionStatus.Canceled;
            }
            catch (VeltevikOperationRollbackException)
            {
                // A rollback exception ends the run but counts it as complete.
                Action.Status = ActionStatus.Complete;
            }
            catch (Exception ex)
            {
                OnError(ex);
                Action.Status = ActionStatus.Failed;
            }
            // FinishProcess and Target.Close run after any of the catches, including a failed
            // licence or connection check.
            FinishProcess(results);
            Target.Close();
        }

        /// <summary>
        /// Processes one record and returns its result without throwing. The outcome is recorded in
        /// _SuccessfulRecords or _FailedRecords, and the record's messages are logged in the
        /// finally block.
        /// </summary>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            bool isUpdate = false;
            Exception exResult = null;
            VeltevikObject CurrentSourceObject = StartObject.SourceObject;
            VeltevikObject CurrentTargetObject = null;
            List<VeltevikObject> existingObjects = new List<VeltevikObject>();

            VeltevikJobResult result = new VeltevikJobResult() { Result = VeltevikJobResultTypes.None };
            result.TaskNumber = StartObject.TaskNumber;
            result.SourceObject = CurrentSourceObject;
            // TaskNumber is zero-based, so task 0 is reported as "Query 1".
            string preMsg = "Query " + (StartObject.TaskNumber + 1).ToVeltevikString(); var preMethod = "ProcessObject => Query";

            // The record counts as in flight until the finally block removes it, with a progress
            // update on each side.
            _CurrentRecords.Add(CurrentSourceObject);
            OnProgress();

            try
            {
                //beim Überspringen! => im finally läuft ansonsten noch mal ein Progress, der zu viel ist.
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();


                // Without a ClientWhereClause the target is not searched, and existingObjects
                // stays empty.
                if (!string.IsNullOrEmpty(ClientWhereClause))
                {
                    string whereClause = ParseWhereClause(CurrentSourceObject);
                    result.Messages.Add(new VeltevikMessageDebugInfo(preMethod + ": Suche vorhandene Datensätze mit der WhereClause '" + whereClause + "'"));
                    // Passing an empty field list with the where clause asks the target for the
                    // matching records.
                    existingObjects = Target.GetData(TargetSchemaObject,
                        new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, whereClause),
                                             new VeltevikParam(DefaultParamNames.GETDATA_FIELDLIST, "") });
                }

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();


                // How existing target records are handled is decided by the number of matches.
                // With no WhereClause the list stays empty, so every record falls under the
                // no-match rule. Skipping throws VeltevikOperationSkippedException, and the record is
                // then counted as successful.
                if (existingObjects.Count <= 0 && QueryActionNoMatch == QueryActionsNoMatch.SKIP)
                    throw new VeltevikOperationSkippedException();
                else if (existingObjects.Count == 1)
                {
                    // With exactly one match, any action other than SKIP or UPDATE leaves isUpdate
                    // false, so a new target record is created.
                    if (QueryActionOneMatch == QueryActionsOneMatch.SKIP)
                        throw new VeltevikOperationSkippedException();
                    else if (QueryActionOneMatch == QueryActionsOneMatch.UPDATE)
                        isUpdate = true;
                }
                else if (existingObjects.Count > 1)
                {
                    // Multiple matches follow the same rule under their own setting; with UPDATE,
                    // every match is updated.
                    if (QueryActionMultipleMatches == QueryActionsMultipleMatches.SKIP)
                        throw new VeltevikOperationSkippedException();
                    else if (QueryActionMultipleMatches == QueryActionsMultipleMatches.UPDATE)
                        isUpdate = true;
                }


                // isUpdate is true only for one or more matches with the UPDATE action; every
                // other case that was not skipped inserts a new record.
                if (isUpdate)
                {
                    result.Messages.Add(new VeltevikMessageDebugInfo(preMethod + ": Aktualisierung wird ausgeführt"));
                    // Each match is filled from the source record through the mappings and written
                    // back. exResult holds the outcome of the last SetData call.
                    foreach (var existingObject in existingObjects)
                    {
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();

                        CurrentTargetObject = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, existingObject, CurrentSourceObject, Mappings);
                        CurrentTargetObject = Target.SetData(CurrentTargetObject, TargetSchemaObject, out exResult);
                    }
                }
                else
                {
                    result.Messages.Add(new VeltevikMessageDebugInfo(preMethod + ": Neuanlage wird ausgeführt"));
                    var targetSchemaObject = TargetSchemaObject;
                    // A new target object is named after the target schema and then filled from
                    // the source record through the mappings.
                    CurrentTargetObject = new VeltevikObject(targetSchemaObject.Name);
                    CurrentTargetObject = VeltevikUtils.FillObjectByMapping(targetSchemaObject, CurrentTargetObject, CurrentSourceObject, Mappings);
                    CurrentTargetObject = Target.SetData(CurrentTargetObject, targetSchemaObject, out exResult);
                }

                // Message levels at or below Warning are treated as warnings or worse, so any such
                // message turns the result into Warnings.
                if (result.Messages.Count(m => m.Level <= MessageLevels.Warning) > 0)
                    result.Result = VeltevikJobResultTypes.Warnings;
                else
                    result.Result = VeltevikJobResultTypes.Success;
                // A SetData error replaces the result just set, because the general catch marks
                // the record Failed.
                if (exResult != null)
                    throw exResult;

                
                // Reached only when there was neither a skip nor a write error.
                _SuccessfulRecords.Add(CurrentSourceObject);
                result.Messages.Add(new VeltevikMessageFeedback(preMsg + " wurde erfolgreich verarbeitet."));

            }
            catch (VeltevikOperationSkippedException)
            {
                // A skipped record adds no message of its own.
                result.Result = VeltevikJobResultTypes.Skipped;
                _SuccessfulRecords.Add(CurrentSourceObject);
            }
            catch (VeltevikOperationCanceledException)
            {
                // A record cancelled mid-way is counted as failed but marked Cancelled, not
                // Failed.
                result.Result = VeltevikJobResultTypes.Cancelled;
                _FailedRecords.Add(CurrentSourceObject);
                result.Messages.Add(new VeltevikMessageDebugInfo(preMsg + " wurde wegen Abbruch durch Benutzer nicht verarbeitet."));
            }
            catch (Exception ex)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(CurrentSourceObject);
                // The error is wrapped with the method name as its message and logged in the
                // finally block.
                result.Error = new Exception(preMethod + ":", ex);
            }
            finally
            {
                // This second progress update matches the one at the start; the early cancellation
                // check above exists so a skipped record does not trigger it twice.
                OnProgress();
                _CurrentRecords.Remove(CurrentSourceObject);

                // The lock keeps one record's messages and error together when more than one
                // thread runs ProcessObject.
                lock (_locker)
                {
                    foreach (var msg in result.Messages)
                        OnMessage(msg.Level, msg.Message, result.SourceObject);
                    if (result.Error != null)
                        OnError(result.Error, result.SourceObject);
                }
            }
            return result;
        }

        private void FinishProcess(List<VeltevikJobResult> results)
        {
            // Only results marked Failed count as errors; skipped, cancelled and warning results
            // do not.
            int countGlobalErrors = results.Count(r => (r.Result == VeltevikJobResultTypes.Failed));

            if (!string.IsNullOrEmpty(LastDatetimeColumn))
            {
                // Only records that have a value in LastDatetimeColumn take part, and that value
                // is cast to DateTime below.
                List<VeltevikJobResult> resultsWithValidDatetime = results.Where(r => r.SourceObject[LastDatetimeColumn] != null && r.SourceObject[LastDatetimeColumn].HasValue).ToList();
                if (resultsWithValidDatetime.Count > 0)
                {
                    // The sync date only moves forward. For example, with a stored date of the 1st
                    // and record dates of the 3rd and 5th, it becomes the 5th.
                    DateTime maxDate = resultsWithValidDatetime.Max(r => (DateTime)r.SourceObject[LastDatetimeColumn].Value);
                    if (CURRENT_SYNCH_DATE == null || CURRENT_SYNCH_DATE.Value < maxDate)
                        CURRENT_SYNCH_DATE = maxDate;
                }
            }



            // A cancellation takes priority; otherwise a global failure or any per-record error
            // marks the action Failed, and only a clean run is Complete.
            if (Action.Status == ActionStatus.Canceled)
            {
                OnError(new Exception("Abbruch durch Benutzer"));
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (Action.Status == ActionStatus.Failed || countGlobalErrors > 0)
            {
                // A run that did not fail globally but has failed records is still saved as
                // Failed.
                Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                if (countGlobalErrors <= 0)
                    OnMessage(MessageLevels.Feedback, "Der Prozess wurde mit einem globalen Fehler abgeschlossen.");
                else
                    OnMessage(MessageLevels.Feedback, "Der Prozess wurde mit " + countGlobalErrors + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + EventErrorAction + "' angewendet.");
            }
            else
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Der Prozess wurde erfolgreich abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE); 
            }

            // The status and progress are saved before the markers, so the action is recorded even
            // if saving the parameters fails.
            Action.ProcessStatus = ProcessStatus;
            Server.SAVE_Action(Action);

            //Configparams speichern
            if (Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || EventErrorAction != EventErrorActions.REPEAT_ALL))
            {
                // Markers are stored after scheduled runs that were not cancelled, and after
                // failures only if the error action is not REPEAT_ALL. A repeated run therefore
                // reads the same version and date again.
                if (Action.StartType == ActionStartTypes.Scheduled || Action.StartType == ActionStartTypes.Scheduled)
                {
                    SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, CURRENT_OL_VERSION);
                    if (!string.IsNullOrEmpty(LastDatetimeColumn))
                    {
                        // A process without a stored date takes the current one, and the
                        // comparison below then passes.
                        if (LAST_SYNCH_DATE_PROCESS == null)
                            LAST_SYNCH_DATE_PROCESS = CURRENT_SYNCH_DATE;
                        // The stored date is written only if it does not go backwards.
                        if (CURRENT_SYNCH_DATE.Value >= LAST_SYNCH_DATE_PROCESS.Value)
                            SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, CURRENT_SYNCH_DATE);
                    }
                    Server.SAVE_ProcessParams(this);
                }
            }

            // The next action is looked up or created after the parameters are saved; a null
            // result means nothing is queued.
            VeltevikAction newAction = FindOrCreateNextOwnAction();
            if (newAction != null)
                Server.SAVE_Action(newAction);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the next scheduled action to save, or null. A failure with REPEAT_ALL is retried
        /// one minute later. Otherwise the earliest pending scheduled action of this process is
        /// used, and if there is none, a new action is built from the schedule.
        /// </summary>
        private VeltevikAction FindOrCreateNextOwnAction()
        {
            VeltevikAction newAction = null;
            // Manually started runs never queue a follow-up.
            if (Action.StartType != ActionStartTypes.Scheduled) //Nur für Automatische Prozesse 
                return null;
            if (Action.Status == ActionStatus.Failed && EventErrorAction == EventErrorActions.STOP) //wenn fehlerhaft und gestoppt => nix tun
                return null;
            // The retry copies the current action with an execution time one minute from now and
            // keeps the server constraint.
            if (Action.Status == ActionStatus.Failed && EventErrorAction == EventErrorActions.REPEAT_ALL) //wenn fehlerhaft und erneut => Einie in 1min
            {
                newAction = new VeltevikAction(Action) { ExecuteDate = DateTime.Now.AddMinutes(1) };
                if (ServerConstraint != null)
                    newAction.ServerGuid = ServerConstraint.ServerGuid;
                return newAction;
            }

            // Looks for pending actions of this process other than the current one; the IDs are
            // joined into the filter text.
            List<VeltevikAction> nextOwnActions = VeltevikDatabaseWrapper.Instance.GetActions("act_procId = " + ID + " AND act_status = '" + ActionStatus.Pending + "' AND act_id <> " + Action.ID);

            if (nextOwnActions != null && nextOwnActions.Count > 0)
            {
                // Only scheduled actions are kept, and the earliest by ExecuteDate is chosen. More
                // than one pending action produces a warning.
                nextOwnActions = nextOwnActions.FindAll(act => act.StartType == ActionStartTypes.Scheduled);
                if (nextOwnActions != null && nextOwnActions.Count > 0)
                {
                    nextOwnActions = nextOwnActions.OrderBy(act => act.ExecuteDate).ToList();
                    newAction = nextOwnActions.First();
                    if (nextOwnActions.Count > 1)
                        OnMessage(MessageLevels.Warning, "ACHTUNG! Es wurden " + nextOwnActions.Count + " anstehende Operationen für den Prozess gefunden.");
                }
            }

            if (newAction == null) //keine gefunden
            {
                // A missing schedule, or one that Validate(false) does not accept, ends
                // rescheduling with a warning.
                if (ProcessSchedule != null && ProcessSchedule.Validate(false) == null) //Zeitplan OK?
                {
                    // A null next date means the schedule has no further run, so nothing is
                    // queued.
                    DateTime? nextScheduleDate = GetNextScheduleDate(false);
                    if (nextScheduleDate != null)
                    {
                        //Neue AdpterOperation einreihen
                        newAction = new VeltevikAction(Action);
                        newAction.ExecuteDate = nextScheduleDate.Value;
                        OnMessage(MessageLevels.Debug, "Der Prozess wird erneut für folgende Uhrzeit eingereiht: " + nextScheduleDate.Value);
                    }
                    else
                        OnMessage(MessageLevels.Debug, "Der Zeitplan ist abgelaufen. Der Prozess wird nicht erneut eingereiht.");
                }
                else
                    OnMessage(MessageLevels.Warning, "Der Zeitplan wurde während der Ausführung entfernt oder ist ungültig. Der Prozess wird nicht erneut eingereiht.");
            }

            // A pending or newly created action is pinned to the constrained server, if one is
            // set.
            if (newAction != null && ServerConstraint != null)
                newAction.ServerGuid = ServerConstraint.ServerGuid;
            return newAction;
        }

        /// <summary>
        /// Builds the target where clause for one record by replacing #placeholders# with the
        /// record's escaped column values. For SourceObject "query" and a column named Nr with
        /// value 5, "#query.dbo.Nr#", "#query.Nr#" and "#Nr#" all become "5", ignoring case.
        /// </summary>
        private string ParseWhereClause(VeltevikObject CurrentSourceObject)
        {
            var whereClause = ClientWhereClause;
            foreach (var column in CurrentSourceObject.Columns)
            {
                // Each column can be written fully qualified, qualified by the object name only,
                // or by its bare name.
                var arrPatterns = new List<string> { SourceObject + ".dbo." + column.Name, SourceObject + "." + column.Name, column.Name };
                // The value is converted to a string and escaped for SQL before it goes into the
                // clause.
                var value = column.Value.ToVeltevikString().ToEscapedSql();
                // The # signs are escaped because IgnorePatternWhitespace treats a bare # as the
                // start of a comment. The pattern goes through Regex.Escape so dots match
                // literally, and the evaluator returns the value as is, so a $ in it is not read
                // as a substitution.
                foreach (var pattern in arrPatterns)
                    whereClause = Regex.Replace(whereClause, (@"\#" + Regex.Escape(pattern) + @"\#"), m => value, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
            }
            // Columns of grouped objects take the group name, and the LinkType when one is set, as
            // extra qualifiers. For example, a group G with link type L gives "#G.L.Col#" and
            // "#L.Col#" as well as the forms prefixed with the object name.
            foreach (var objectGroup in CurrentSourceObject.ObjectGroups)
                foreach (var obj in objectGroup.Objects)
                    foreach (var column in obj.Columns)
                    {
                        List<string> arrPatterns;
                        if (!string.IsNullOrEmpty(obj.LinkType))
                            arrPatterns = new List<string> { SourceObject + ".dbo." + objectGroup.Name + "." + obj.LinkType + "." + column.Name, SourceObject + "." + objectGroup.Name + "." + obj.LinkType + "." + column.Name, objectGroup.Name + "." + obj.LinkType + "." + column.Name, obj.LinkType + "." + column.Name };
                        else
                            arrPatterns = new List<string> { SourceObject + ".dbo." + objectGroup.Name + "." + column.Name, SourceObject + "." + objectGroup.Name + "." + column.Name, objectGroup.Name + "." + column.Name };
                        var value = column.Value.ToVeltevikString().ToEscapedSql();
                        foreach (var pattern in arrPatterns)
                            whereClause = Regex.Replace(whereClause, (@"\#" + Regex.Escape(pattern) + @"\#"), m => value, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
                    }
            // Placeholders with no matching column are left in the clause unchanged.
            return whereClause;
        }

        #endregion

        #endregion
    }
}
