/*
 * Copies account records from the source connection into address records of the target connection,
 * and can create or update a linked current-account ("Kontokorrent") record on the way. RunProcess
 * chooses the record set from the action's start type, can transform and filter it through a
 * DataTable, and prepares a default current-account template. It then passes each record to
 * ProcessObject. ProcessObject uses FindOrCreateDataMapping to decide whether to skip, only link
 * or write, checks dates and versions for conflicts, writes the target, writes status fields back
 * to the source and advances the stored mappings. FinishProcess sorts the per-record results into
 * the action's id lists, sets the final status, stores the last sync date and queues follow-up
 * actions. The template fields are filled by RunProcess and read by ProcessObject, so they must be
 * prepared before the per-record loop starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Exceptions;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Common;
using VELTEVIK.DataConversion;

namespace SF_OL_Processes
{
    /// <summary>
    /// Adapter process that reads "account" objects from the source and writes "adressen" objects
    /// to the target. It relies on inherited state such as Action, Source, Target, _AllRecords and
    /// the record bookkeeping lists, which the methods below fill and read in a fixed order during
    /// one run.
    /// </summary>
    [Serializable()]
    [DefaultProperty("Name")]
    public class SF_Account_OL_Adresse : SF_OL
    {
        /// <summary>
        /// Cache of current-account templates that were selected through KtoKontokorrentColumn.
        /// Each entry is a copy that still holds its full "Kto" value, so later records with the
        /// same source value reuse it without querying the target again. It is not serialized, so
        /// it starts empty when an instance is created.
        /// </summary>
        [NonSerialized]
        private List<VeltevikObject> KontokorrentTemplateList = new List<VeltevikObject>();
        /// <summary>
        /// Default current-account template that RunProcess prepares. It stays null when neither
        /// the configured account number nor the target's own template yields exactly one record.
        /// ProcessObject starts every record from this reference.
        /// </summary>
        [NonSerialized]
        private VeltevikObject KontokorrentTemplate;
        /// <summary>
        /// Set to true in RunProcess when any field mapping targets the "kontokorrent" group.
        /// ProcessObject does the per-record template lookup only while this is true. Nothing shown
        /// here resets it to false.
        /// </summary>
        [NonSerialized]
        private bool HasKontokorrentMapping;
        /// <summary>
        /// The target schema's "kontokorrent" object group, found by a case-insensitive name match.
        /// Its SchemaObject is the schema used for every account-number query against the target.
        /// </summary>
        [NonSerialized]
        private VeltevikSchemaObjectGroup KontoSchemaGroup;

        [Category("Zusätzliche Informationen")]
        [DisplayName("Adaptername")]
        public override string AdapterName
        {
            // Fixed display text for the adapter. It does not depend on any configured value.
            get { return "SF Account => S100 Adresse"; }
        }

        #region Konstruktor
        /// <summary>
        /// Initializes a new instance of the <see cref="SF_Account_OL_Adresse"/> class.
        /// </summary>
        public SF_Account_OL_Adresse()
        {
            // An empty InternalName and the fixed Name are the defaults for a newly created
            // process of this type.
            InternalName = "";
            Name = "SF Account nach OL Adresse";

            // RunProcess matches these names case-insensitively against the schema object names of
            // the two connections. If either name is missing from its schema, the run fails before
            // any data is read.
            SourceObject = "account";
            TargetObject = "adressen";
            DialogInfo = @"Wenn bei der ersten Übertragung ein Kontokorrent angelegt werden soll, muss mindestens ein Feld zugeordnet werden. Dafür eignet sich die Kontonummer. Außerdem sollten Sie für diesen Fall eine Konto-Vorlage verwenden.";
            SourceType = ConnectionTypes.SF;
            TargetType = ConnectionTypes.OL;
        }
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Account number of an existing target current account to use as the default template.
        /// RunProcess queries "Kto eq '&lt;value&gt;'" and uses the result only if exactly one
        /// record matches. The template's "Kto" is then cut to its first two characters, so "10012"
        /// becomes "10".
        /// </summary>
        [Category("5. Optionen")]
        [DisplayName("1. Kontonummer einer Kontokorrent-Vorlage für die Neuanlage eines Kontokorrents")]
        [Description("Die Felder dieser Vorlage werden für die Anlage eines neuen Kontokorrents verwendet. Die ersten zwei Zeichen der Kontonummer wird für die neu zu vergebende Kontonummer verwendet. Alle zugeordneten Daten überschreiben die Vorgaben aus der Vorlage. Ohne die Angabe einer Kontenvorlage kann die Anlage eines neuen Kontos zu Fehlern führen.")]
        public string KtoKontokorrentTemplate { get; set; }

        /// <summary>
        /// Name of a source column whose value is looked up per record as a "Kto" in the target. A
        /// single match replaces the default template for that record. An empty or missing value
        /// keeps the default.
        /// </summary>
        [Category("5. Optionen")]
        [DisplayName("2. Spalte mit Kontonummer einer Kontokorrent-Vorlage für die Neuanlage eines Kontokorrents")]
        [Description("Es wird der Wert aus diesem Feld für die Auswahl einer Kontokorrent-Vorlage verwendet. Ohne Ergebnis wird die Standard-Vorlage dieses Prozesses verwendet.")]
        public string KtoKontokorrentColumn { get; set; }

        #endregion Eigenschaften

        #region Prozess
        /// <summary>
        /// Runs one synchronisation action. Every exception is caught inside this method and turned
        /// into an action status: cancellation gives Canceled, the rollback signal gives Complete
        /// and anything else gives Failed. Control then always reaches FinishProcess, or
        /// FinishProcessRollback for rollback runs, and afterwards Source.Close, so the results
        /// collected so far are recorded even when the run stops early.
        /// </summary>
        public override void RunProcess()
        {
            // Collects one VeltevikJobResult per handled record. This includes records that fail
            // during the DataTable conversion, which are never passed to ProcessObject.
            List<VeltevikJobResult> results = new List<VeltevikJobResult>();

            try
            {
                // Allgemeine Verbindungsdaten abrufen und prüfen
                OnProgress(ProcessStatusTypes.STARTED);
                // Both connections get the logging and cancellation callbacks before their first
                // use, so Validate, GetData and SetData can report messages and notice a cancel
                // request.
                Source.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnMessage);
                Source.GetCancellationPending = new ReturnValueDelegate<bool>(GetCancellationPending);

                Target.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnMessage);
                Target.GetCancellationPending = new ReturnValueDelegate<bool>(GetCancellationPending);

                // Both lookups lower-case the two names before comparing them, so "Account" and
                // "account" match.
                this._SourceSchemaObject = Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObject.ToLower());
                this._TargetSchemaObject = Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObject.ToLower());

                if (SourceSchemaObject == null)
                    throw new Exception("Das Quell-Schema fehlt.");
                if (TargetSchemaObject == null)
                    throw new Exception("Das Ziel-Schema fehlt.");

                // Clears records that may still be held from an earlier run of the same instance.
                // The following loads add to this list with AddRangeUnique.
                this._AllRecords.Clear();

                OnMessage(MessageLevels.Feedback, "Synchronisierung wird gestartet.");
                OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Salesforce.");
                // Validate returns its error instead of throwing it. Rethrowing it here sends the
                // run to the general catch, which sets the action status to Failed.
                Exception e = Source.Validate();
                if (e != null) throw e;

                // Cancellation is checked between stages. The exception it throws jumps to the
                // catch that sets the status to Canceled and skips all remaining stages.
                if (CancellationPending) throw new VeltevikOperationCanceledException();

                // Rollback-Operationen
                if (Action.StartType == ActionStartTypes.Rollback)
                {
                    // A rollback restores only the single stored record named by the DataId
                    // parameter. It always ends by throwing VeltevikOperationRollbackException, which
                    // sets the status to Info and sends the run to FinishProcessRollback.
                    int SourceID = Action.GetParam<int>(DefaultParamNames.ROLLBACK_INTDATA_ID);
                    // A DataId of zero or less, for example when the parameter is missing, skips
                    // the restore. The run still throws the rollback exception and ends with no
                    // results.
                    if (SourceID > 0)
                    {
                        OnProgress(ProcessStatusTypes.GETDATA);
                        // The id is inserted as a number into the filter text, so a value of 42
                        // produces "data_id = 42".
                        List<VeltevikIntData> ints = VeltevikDatabaseWrapper.Instance.GetIntData(String.Format("data_id = {0}", SourceID));

                        // Only an unambiguous stored entry is restored. Zero or several entries
                        // restore nothing.
                        if (ints.Count == 1)
                        {
                            OnProgress(ProcessStatusTypes.SETDATA);
                            results.Add(RollBackObject(ints[0]));
                        }
                    }

                    throw new VeltevikOperationRollbackException();
                }

                // On the very first run there is no stored date, so the start time of this run
                // becomes the candidate sync date. FinishProcess may later replace it with the
                // newest source update date among the results.
                if (!LAST_SYNCH_DATE_PROCESS.HasValue)
                    CURRENT_SYNCH_DATE = DateTime.Now;

                OnMessage(MessageLevels.Debug, "Daten werden aus Salesforce geladen.");
                // Aktualisierte Datensätze holen
                OnProgress(ProcessStatusTypes.GETDATA);

                // -1 means no previous action. Only the branches that read PREVIOUS_ACTION_ID
                // overwrite it.
                int PreviousActionID = -1;
                switch (Action.StartType)
                {
                    // An ad-hoc start loads exactly one record through LoadAdhocData. The
                    // assignment replaces the cleared list, and a missing or ambiguous record
                    // throws.
                    case ActionStartTypes.AdHoc:
                        // Bei AdHoc-Synchronisierung einen Datensatz holen
                        this._AllRecords = LoadAdhocData();

                        break;
                    // Single and Scheduled starts do a full load when a full run is forced or no
                    // sync date exists yet. Otherwise they merge repeat records, planned records
                    // and records changed since the last sync, and AddRangeUnique prevents the
                    // same record from being added twice.
                    case ActionStartTypes.Single:
                    case ActionStartTypes.Scheduled:

                        // Wenn es noch keine letzte Synchronisierung gab, werden alle Datensätze synchronisiert
                        // oder wenn die Ausführungsoption auf "InitialRun" gesetzt ist oder QueryAll eingestellt ist, werden alle Datensätze geholt.
                        if (ForceNextRunInitial == true || ForceQueryAll == true || !LAST_SYNCH_DATE_PROCESS.HasValue)
                        {
                            // A full load replaces the incremental path entirely, so repeat and
                            // planned records are not loaded separately in this case.
                            _AllRecords.AddRangeUnique(LoadAllData());
                        }
                        else
                        {
                            // Wiederholte Datensätze holen wenn vorhanden
                            PreviousActionID = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID);
                            // Repeat records come from the previous action only when one is named.
                            // A missing or unknown previous action silently skips this part.
                            if (PreviousActionID > 0)
                            {
                                VeltevikAction PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(PreviousActionID);
                                if (PreviousAction != null)
                                {
                                    _AllRecords.AddRangeUnique(LoadRepeatData(PreviousAction));
                                }
                            }

                            // Ausgeplante Datensätze holen
                            _AllRecords.AddRangeUnique(LoadPlannedData());

                            // Geänderte Datensätze holen
                            _AllRecords.AddRangeUnique(LoadChangedData());
                        }

                        break;
                    // FailRepeat reloads the previous action's failed records. Successor reloads
                    // its successful and warned records. Both start types need a valid previous
                    // action id and throw without one.
                    case ActionStartTypes.FailRepeat:
                    case ActionStartTypes.Successor:
                        // Wiederholte Datensätze holen wenn vorhanden
                        PreviousActionID = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID);
                        if (PreviousActionID <= 0)
                        {
                            throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
                        }
                        else
                        {
                            VeltevikAction PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(PreviousActionID);
                            if (PreviousAction == null)
                            {
                                throw new Exception("Die zu wiederholende Aktion mit der ID '" + PreviousActionID.ToString() + "' wurde nicht gefunden.");
                            }
                            else
                            {
                                if (Action.StartType == ActionStartTypes.FailRepeat)
                                {
                                    _AllRecords.AddRangeUnique(LoadFailedData(PreviousAction));
                                }
                                else
                                {
                                    // Successor runs are queued by FinishProcess as follow-up
                                    // processes, so here the records that the previous process
                                    // wrote are loaded again.
                                    _AllRecords.AddRangeUnique(LoadSuccessfulData(PreviousAction));
                                }
                            }
                        }

                        break;
                }

                // The target connection is validated only when there is work to do. An empty load
                // ends with just a feedback message.
                if (ProcessStatus.CountTotal > 0)
                {
                    OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.");
                    e = Target.Validate();
                    if (e != null) throw e;
                    // Every loaded record is registered as planned under the name "Account" with
                    // its first id value, and the action is saved immediately. FinishProcess later
                    // moves any planned id that received no result into FailedRecordIds.
                    Action.PlannedRecordIds.AddRangeUnique(this._AllRecords.Select(o => new VeltevikParam("Account", o.IdColumns[0].Value)).ToList());
                    Server.SAVE_Action(Action);

                    // The two branches differ only in singular and plural wording.
                    if (ProcessStatus.CountTotal > 1)
                        OnMessage(MessageLevels.Feedback, "Es wurden " + ProcessStatus.CountTotal + " Datensätze gefunden.");
                    else
                        OnMessage(MessageLevels.Feedback, "Es wurde " + ProcessStatus.CountTotal + " Datensatz gefunden.");
                    OnProgress();

                    if (CancellationPending) throw new VeltevikOperationCanceledException();

                    // Transformation
                    if (ConversionSteps.Count > 0 || !String.IsNullOrEmpty(this.SecondWhereClause))
                    {
                        // Stays empty unless conversion steps exist. In that case it holds the
                        // columns that the converter adds.
                        List<VeltevikSchemaColumn> newColumns = new List<VeltevikSchemaColumn>();

                        OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
                        OnProgress(ProcessStatusTypes.CONVERTDATA);

                        OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");
                        // The table starts with one column per column of the source schema. Each
                        // record's data columns are then added as a row.
                        DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));
                        // The list is walked from the end, so RemoveAt(i) does not shift records
                        // that are still to be visited. As a result, rows are appended in reverse
                        // order: with records r0, r1 and r2 the table holds rows r2, r1, r0, and
                        // later code maps row indexes back with that reversal.
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                // The method returns the table to use from now on. The assignment
                                // is replaced only when the call succeeds, so a failing record
                                // leaves no row behind.
                                SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                            }
                            catch (VeltevikOperationAmbiguousLinkTypeException ex)
                            {
                                // The ambiguous-link-type case keeps the complete record as
                                // SourceObject. TaskNumber -1 marks a result that did not come
                                // from the processing loop.
                                VeltevikJobResult result = new VeltevikJobResult();

                                result.Result = VeltevikJobResultTypes.Failed;
                                result.SourceObject = _AllRecords[i];
                                result.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + (ex.Message != null ? ex.Message : ""), _AllRecords[i]));

                                _FailedRecords.Add(_AllRecords[i]);
                                results.Add(result);
                                _AllRecords.RemoveAt(i);
                            }
                            catch (Exception ex)
                            {
                                VeltevikJobResult result = new VeltevikJobResult();
                                result.Result = VeltevikJobResultTypes.Failed;
                                // For other conversion errors the result gets a new object that
                                // carries only the name and the id columns. FinishProcess still
                                // finds IdColumns[0] on it.
                                result.SourceObject = new VeltevikObject(_AllRecords[i].Name);
                                if (_AllRecords[i].IdColumns.Count > 0)
                                    result.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
                                result.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + (ex.Message != null ? ex.Message : ""), _AllRecords[i]));

                                _FailedRecords.Add(_AllRecords[i]);
                                results.Add(result);
                                _AllRecords.RemoveAt(i);
                            }
                        }
                        // Cancellation is checked again after the conversion loop, before any
                        // transformation runs.
                        if (CancellationPending) throw new VeltevikOperationCanceledException();

                        // Zusätzlichen Transformationsschritt anwenden (Hinzufügen von Spalten und/oder Zeilen oder Modifikation bestehender Spalten)
                        if (ConversionSteps.Count > 0)
                        {
                            // GetNewColumns is read before Run, so the same column definitions can
                            // be added to every record after the converter has changed SourceData.
                            VeltevikDataConverter converter = new VeltevikDataConverter(ConversionSteps);
                            newColumns = converter.GetNewColumns();

                            converter.Data = SourceData;
                            converter.Source = this.Source;
                            converter.Target = this.Target;
                            converter.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnMessage);
                            OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");
                            converter.Run();

                            if (CancellationPending) throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");
                            // Row i-1 belongs to record Rows.Count-i because the rows were added
                            // in reverse. With 3 rows, i=3 pairs record 0 with row 2 and i=1 pairs
                            // record 2 with row 0.
                            for (int i = SourceData.Rows.Count; i > 0; i--)
                            {
                                foreach (VeltevikSchemaColumn resultColumn in newColumns)
                                {
                                    // The new columns are added first, so that FillObjectByDataRow
                                    // has a column on the record to receive each converted value.
                                    _AllRecords[SourceData.Rows.Count - i].Columns.Add(resultColumn.ToVeltevikColumn());
                                }

                                _AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
                            }
                        }

                        // weiteren Datenfilter anwenden auf die transformierten Daten
                        if (!String.IsNullOrEmpty(this.SecondWhereClause))
                        {
                            OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");
                            DataRow[] matchingRows;
                            // DataTable.Select evaluates SecondWhereClause in DataColumn
                            // expression syntax against the transformed table, so columns added by
                            // the converter can be used. An invalid expression throws and sends
                            // the run to the general catch.
                            matchingRows = SourceData.Select(this.SecondWhereClause);
                            for (int i = 0; i < SourceData.Rows.Count; i++)
                            {
                                if (!matchingRows.Contains(SourceData.Rows[i]))
                                {
                                    // Row i corresponds to record Rows.Count-1-i because of the
                                    // reversed row order. The matching planned id is removed, so
                                    // FinishProcess does not report the filtered record as failed.
                                    int ind = Action.PlannedRecordIds.FindIndex(item => item.Name == "Account" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value);
                                    if (ind > -1)
                                        Action.PlannedRecordIds.RemoveAt(ind);
                                    _AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
                                }
                            }
                            // Saves the action again because PlannedRecordIds was changed by the
                            // filter.
                            Server.SAVE_Action(Action);
                        }

                        // The table is cleared and disposed as soon as its values have been copied
                        // back into the records.
                        SourceData.Clear();
                        SourceData.Dispose();

                        // Reports when the second filter or the conversion errors have left
                        // nothing to process.
                        if (ProcessStatus.CountTotal == 0)
                            OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                    }
                    else
                    {
                        OnMessage(MessageLevels.Debug, "Es wurde keine Transformation festgelegt.");
                    }

                    if (CancellationPending) throw new VeltevikOperationCanceledException();

                    // Template preparation runs only when at least one mapping writes into the
                    // "kontokorrent" group. The target group name is compared case-insensitively.
                    if (Mappings.Find(item => item.TargetGroup.ToVeltevikString().ToLower() == "kontokorrent") != null)
                    {
                        // Mapping für eine Kontigruppe ist vorhanden, also Template laden
                        this.HasKontokorrentMapping = true;
                        // If the target schema has no such group, the flag stays true but no
                        // template is loaded.
                        this.KontoSchemaGroup = this.TargetSchemaObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent");
                        if (this.KontoSchemaGroup != null)
                        {
                            OnMessage(MessageLevels.Debug, "Kontokorrent Template für neuen Datensatz laden.");

                            if (!String.IsNullOrEmpty(this.KtoKontokorrentTemplate))
                            {
                                // The configured account number is escaped with ToEscapedSql
                                // before it is put into the query. Only a single exact match
                                // becomes the default template.
                                List<VeltevikObject> foundKontokorrent = Target.GetData(this.KontoSchemaGroup.SchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Kto eq '" + this.KtoKontokorrentTemplate.ToEscapedSql() + "'") });
                                if (foundKontokorrent.Count == 1)
                                    this.KontokorrentTemplate = foundKontokorrent[0];
                            }

                            if (this.KontokorrentTemplate == null)
                            {
                                // Used when no account number is configured or when the lookup did
                                // not return exactly one record. GET_OL_TEMPLATE with an empty
                                // value asks the target connection for its own template record.
                                List<VeltevikObject> foundKontokorrent = Target.GetData(this.KontoSchemaGroup.SchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });
                                if (foundKontokorrent.Count == 1)
                                    this.KontokorrentTemplate = foundKontokorrent[0];
                            }

                            if (this.KontokorrentTemplate != null)
                            {
                                // Removes "Mandant" and resets "KtoTyp" to 0 so that these values
                                // are not copied into a new current account.
                                if (this.KontokorrentTemplate["Mandant"] != null)
                                    this.KontokorrentTemplate.Columns.Remove(this.KontokorrentTemplate["Mandant"]);
                                if (this.KontokorrentTemplate["KtoTyp"] != null)
                                    this.KontokorrentTemplate["KtoTyp"].Value = 0;
                                // Only the "kto" id column survives, cut to its first two
                                // characters, which needs a value of at least two characters.
                                // Every other id column is removed from Columns, so the target has
                                // to assign those values itself.
                                foreach (VeltevikColumn col in this.KontokorrentTemplate.IdColumns)
                                {
                                    if (this.KontokorrentTemplate[col.Name] != null)
                                    {
                                        if (col.Name.ToLower() == "kto" && !String.IsNullOrEmpty(this.KontokorrentTemplate[col.Name].Value.ToVeltevikString()))
                                        {
                                            this.KontokorrentTemplate[col.Name].Value = this.KontokorrentTemplate[col.Name].Value.ToVeltevikString().Substring(0, 2);
                                        }
                                        else
                                        {
                                            this.KontokorrentTemplate.Columns.Remove(this.KontokorrentTemplate[col.Name]);
                                        }
                                    }
                                }

                                // Clearing IdColumns and setting LinkType "___first___" turns the
                                // template into a new first entry. ProcessObject finds the group's
                                // first entry by this LinkType after the write.
                                this.KontokorrentTemplate.IdColumns = new List<VeltevikColumn>();
                                this.KontokorrentTemplate.LinkType = "___first___";
                            }
                        }
                    }

                    // Daten verarbeiten
                    OnProgress(ProcessStatusTypes.SETDATA);
                    // The loop index is passed as the task number and matches the record's
                    // position in _AllRecords. A cancel request is checked after each record, so
                    // the records before it keep their results.
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        VeltevikStartObjectProcess StartObject = new VeltevikStartObjectProcess(this._AllRecords[i], this.TargetSchemaObject, i);
                        results.Add(ProcessObject(StartObject));

                        if (CancellationPending) throw new VeltevikOperationCanceledException();
                    }

                    OnMessage(MessageLevels.Debug, "Schreibvorgang ist abgeschlossen.");
                }
                else
                {
                    // Keine Datensätze gefunden
                    OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                }
            }
            catch (VeltevikOperationCanceledException)
            {
                // Cancellation takes priority over a failure. FinishProcess reports it as an error
                // and does not store a sync date.
                Action.Status = ActionStatus.Canceled;
            }
            catch (VeltevikOperationRollbackException)
            {
                // The rollback path always ends here, which stops the normal synchronisation
                // branch from running.
                Action.Status = ActionStatus.Complete;
            }
            catch (Exception ex)
            {
                // Any other exception is logged without a record and marks the whole action as
                // failed. FinishProcess counts this as a global error when no record ids have
                // failed.
                base.OnError(ex, null);
                Action.Status = ActionStatus.Failed;
            }

            // Rollback runs use a separate finishing step. All other start types go through
            // FinishProcess, which also schedules follow-up actions.
            if (Action.StartType == ActionStartTypes.Rollback)
                FinishProcessRollback(results);
            else
                FinishProcess(results);
            // Only the source connection is closed here.
            Source.Close();
        }
        #endregion Prozess

        #region Eigene Methoden
        /// <summary>
        /// Stellt einen durch die Synchronisierung geänderten Datensatz im Zielsystem wieder her.
        /// </summary>
        /// <param name="IntData"></param>
        /// <returns></returns>
        private VeltevikJobResult RollBackObject(VeltevikIntData IntData)
        {
            // Writes a stored target snapshot back to the target. The method first reloads the
            // current target record and saves that state as new stored data. It then marks as
            // updated only the columns whose stored value differs from the current one, writes the
            // snapshot and moves the own, complementary and parallel mappings forward. Every
            // outcome is returned as a result, and none of its exceptions leave the method.
            VeltevikObject TargetObj = null;

            Exception error = null;
            VeltevikJobResult result = new VeltevikJobResult();
            result.Result = VeltevikJobResultTypes.None;
            result.SourceObject = IntData.Object;

            // Both labels take the first id column of the stored object, so the stored object
            // needs at least one id column.
            string ObjInfo = String.Format("Adresse {0}", IntData.Object.IdColumns[0].Value);
            string ObjInfo2 = String.Format("RollBackObject => Adresse {0}", IntData.Object.IdColumns[0].Value);

            OnProgress();

            try
            {
                if (CancellationPending) throw new VeltevikOperationCanceledException();

                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Zieldatensatz mit der ID '" + IntData.DataMapping.TargetRecordId + "' wird nachgeladen."));
                // The target record is reloaded by the address id stored in the mapping. The id is
                // escaped before it is inserted into the query text.
                List<VeltevikObject> rf = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Adresse eq '" + IntData.DataMapping.TargetRecordId.ToEscapedSql() + "'") });
                // Exactly one match is required. Zero or several matches throw ObjectNotFound,
                // which turns into a Failed result.
                if (rf.Count == 1)
                {
                    TargetObj = rf[0];
                    // The current target state is saved before the overwrite, so the state being
                    // replaced is also kept as stored data.
                    VeltevikDatabaseWrapper.Instance.SaveIntData(TargetObj, IntData.DataMapping);
                }
                else
                {
                    throw new ObjectNotFound();
                }

                if (CancellationPending) throw new VeltevikOperationCanceledException();

                // Datenobjekte extrahieren und dabei Übereinstimmungen feststellen und als IsChanged markieren
                // Nur Zielspalten markieren, die geändert sind
                foreach (VeltevikColumn col in IntData.Object.Columns)
                {
                    // Values are compared as strings through ToVeltevikString. A column that the
                    // current target does not have is never marked as updated.
                    if (TargetObj[col.Name] != null)
                    {
                        if (TargetObj[col.Name].Value.ToVeltevikString() != col.Value.ToVeltevikString())
                            col.SetIsUpdated(true);
                        else
                            col.SetIsUpdated(false);
                    }
                    else
                    {
                        col.SetIsUpdated(false);
                    }
                }

                foreach (VeltevikObjectGroup ObjectGroup in IntData.Object.ObjectGroups)
                {
                    // Group names are compared case-insensitively, and objects inside a group are
                    // paired by LinkType. This allows a stored group entry to be matched with the
                    // live one.
                    VeltevikObjectGroup TargetGroup = TargetObj.ObjectGroups.Find(o => o.Name.ToLower() == ObjectGroup.Name.ToLower());
                    if (TargetGroup != null)
                    {
                        foreach (VeltevikObject GroupObject in ObjectGroup.Objects)
                        {
                            VeltevikObject TargetGroupObject = TargetGroup.Objects.Find(o => o.LinkType.ToVeltevikString().ToLower() == GroupObject.LinkType.ToVeltevikString().ToLower());
                            if (TargetGroupObject != null)
                            {
                                foreach (VeltevikColumn col in GroupObject.Columns)
                                {
                                    if (TargetGroupObject[col.Name] != null)
                                    {
                                        if (TargetGroupObject[col.Name].Value.ToVeltevikString() != col.Value.ToVeltevikString())
                                            col.SetIsUpdated(true);
                                        else
                                            col.SetIsUpdated(false);
                                    }
                                    else
                                    {
                                        col.SetIsUpdated(false);
                                    }
                                }
                            }
                            else
                            {
                                // A stored group object with no live counterpart loses its id
                                // column and its IdColumns, so it is written as a new object
                                // instead of pointing at an id that no longer exists.
                                VeltevikColumn id = GroupObject.Columns.Find(item => item.Name.ToLower() == GroupObject.IdColumns[0].Name.ToLower());

                                if (id != null)
                                    GroupObject.Columns.Remove(id);
                                GroupObject.IdColumns = new List<VeltevikColumn>();
                            }
                        }
                    }
                    else
                    {
                        // When the whole group is missing in the target, every stored object in it
                        // is turned into a new object in the same way.
                        foreach (VeltevikObject GroupObject in ObjectGroup.Objects)
                        {
                            VeltevikColumn id = GroupObject.Columns.Find(item => item.Name.ToLower() == GroupObject.IdColumns[0].Name.ToLower());
                            if (id != null)
                                GroupObject.Columns.Remove(id);
                            GroupObject.IdColumns = new List<VeltevikColumn>();
                        }
                    }
                }

                // SetData reports its error through the out parameter. That error is thrown only
                // after the mappings have been advanced, so the mappings move forward even when
                // the write reported a problem.
                TargetObj = Target.SetData(IntData.Object, TargetSchemaObject, out error);
                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo + " wurde gespeichert."));
                // A missing change version is only a warning. The mappings are still advanced,
                // with a null version.
                int? TargetVersion = TargetObj.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION);
                if (!TargetVersion.HasValue)
                    result.Messages.Add(new VeltevikMessageWarning("Das gespeicherte Zielobjekt wurde nachgeladen, enthält aber keine Versionsnummer."));
                // The date comes from the stored mapping's last sync date and falls back to the
                // current time. For example, when the mapping has no date, all three mapping
                // updates use the current time.
                DateTime? TimeStamp = IntData.DataMapping.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE);
                DateTime UpdateTimeStamp = DateTime.Now;

                IncreaseOwnDataMapping(IntData.DataMapping, TargetVersion, TimeStamp.HasValue ? TimeStamp.Value : UpdateTimeStamp, ref result, false, false);
                IncreaseComplementaryMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, TargetVersion, TimeStamp.HasValue ? TimeStamp.Value : UpdateTimeStamp, ref result, false, false);
                IncreaseParallelMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, TargetVersion, TimeStamp.HasValue ? TimeStamp.Value : UpdateTimeStamp, ref result, false, true);

                // Success is set before the deferred error check. A stored write error turns the
                // result into Failed in the catch below.
                result.Result = VeltevikJobResultTypes.Success;
                if (error != null) throw error;
                result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " wurde erfolgreich wiederhergestellt."));
            }
            catch (VeltevikOperationCanceledException)
            {
                result.Result = VeltevikJobResultTypes.Cancelled;
                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (Exception ex)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                result.Error = new Exception(ObjInfo2 + ":", ex);
            }
            finally
            {
                OnProgress();
                // Messages and the error are reported under _locker, so each record's output stays
                // together when several callers report at the same time.
                lock (_locker)
                {
                    foreach (VeltevikMessage item in result.Messages)
                    {
                        OnMessage(item.Level, item.Message, result.SourceObject);
                    }

                    if (result.Error != null)
                        base.OnError(result.Error, result.SourceObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Verarbeitet einen Datensatz: Mapping abgleichen, Konflikt behandeln und schreiben.
        /// </summary>
        /// <param name="StartObject"></param>
        /// <returns></returns>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            // Synchronises a single source account and returns a result instead of throwing. The
            // steps are: choose a current-account template, get a mapping from
            // FindOrCreateDataMapping, run the date and version conflict checks, write the target,
            // reload it when new parts were created, write status fields back to the source and
            // advance the mappings. Skip, cancel, repeat and failure exceptions each set their own
            // result type and add the record to the matching bookkeeping list.
            bool isUpdate = false;
            bool isNew = false;
            Exception error = null;
            VeltevikObject CurrentSourceObject = StartObject.SourceObject;
            VeltevikObject TargetObject = null;
            // Starts as the same object that the shared default template field holds. A single
            // match from KtoKontokorrentColumn replaces it for this record only.
            VeltevikObject CurrentKontokorrentTemplate = this.KontokorrentTemplate;
            VeltevikJobResult result = new VeltevikJobResult();
            result.Result = VeltevikJobResultTypes.None;
            result.TaskNumber = StartObject.TaskNumber;
            result.SourceObject = CurrentSourceObject;

            // Both labels and the source id use the first id column, so every record needs at
            // least one id column.
            string ObjInfo = String.Format("Account {0}", CurrentSourceObject.IdColumns[0].Value);
            string ObjInfo2 = String.Format("ProcessObject => Account {0}", CurrentSourceObject.IdColumns[0].Value);

            // The record is listed as current until the finally block removes it. Every exit path
            // therefore removes it again.
            _CurrentRecords.Add(CurrentSourceObject);
            OnProgress();

            try
            {
                if (CancellationPending) throw new VeltevikOperationCanceledException();

                string currentSourceId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
                // Null when the record has no updated-date column or no value in it. The date
                // check below then skips its comparison.
                DateTime? currentSourceUpdated = CurrentSourceObject.UpdatedDateColumn == null || CurrentSourceObject.UpdatedDateColumn.Value == null ? (DateTime?)null : (DateTime?)CurrentSourceObject.UpdatedDateColumn.Value;

                // The per-record template lookup runs only with a current-account mapping, a
                // configured column and a non-empty value in that column.
                if (HasKontokorrentMapping && !String.IsNullOrEmpty(this.KtoKontokorrentColumn) && CurrentSourceObject[this.KtoKontokorrentColumn] != null && !String.IsNullOrEmpty(CurrentSourceObject[this.KtoKontokorrentColumn].Value.ToVeltevikString()))
                {
                    // Prüfen ob Template schon im Sage 100 vorhanden
                    VeltevikObject kontokorrent_kto = this.KontokorrentTemplateList.Find(o => o["Kto"].Value.ToVeltevikString() == CurrentSourceObject[this.KtoKontokorrentColumn].Value.ToVeltevikString());
                    if (kontokorrent_kto == null)
                    {
                        // Template noch nicht im Sage 100 vorhanden
                        List<VeltevikObject> foundKontokorrent = Target.GetData(this.KontoSchemaGroup.SchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Kto eq '" + CurrentSourceObject[this.KtoKontokorrentColumn].Value.ToVeltevikString().ToEscapedSql() + "'") });
                        // If the query does not return exactly one record, the record keeps the
                        // default template.
                        if (foundKontokorrent.Count == 1)
                        {
                            // Neues Template im Sage 100 gefunden, in Template-Liste übernehmen
                            CurrentKontokorrentTemplate = foundKontokorrent[0];
                            if (CurrentKontokorrentTemplate["Mandant"] != null)
                                CurrentKontokorrentTemplate.Columns.Remove(CurrentKontokorrentTemplate["Mandant"]);
                            if (CurrentKontokorrentTemplate["KtoTyp"] != null)
                                CurrentKontokorrentTemplate["KtoTyp"].Value = 0;
                            foreach (VeltevikColumn col in CurrentKontokorrentTemplate.IdColumns)
                            {
                                if (CurrentKontokorrentTemplate[col.Name] != null)
                                {
                                    // Unlike RunProcess, the "kto" column is not cut here. It
                                    // keeps the full number until after the copy has been cached,
                                    // and is cut at the end of this block.
                                    if (col.Name.ToLower() != "kto")
                                    {
                                        // Bei der ersten Anlage des Kontokorrents nur Kontonummer zuordnen
                                        CurrentKontokorrentTemplate.Columns.Remove(CurrentKontokorrentTemplate[col.Name]);
                                    }
                                }
                            }
                            CurrentKontokorrentTemplate.IdColumns = new List<VeltevikColumn>();
                            CurrentKontokorrentTemplate.LinkType = "___first___";
                            // A copy is cached, so the truncation and the later changes to
                            // CurrentKontokorrentTemplate do not change the cached entry.
                            this.KontokorrentTemplateList.Add(CurrentKontokorrentTemplate.Copy());
                        }
                    }
                    else
                    {
                        // Template schon im Sage 100 gefunden, in Template-Liste verwenden
                        CurrentKontokorrentTemplate = kontokorrent_kto.Copy();
                    }

                    // Nur die ersten zwei Stellen der Konto-Nr verwenden
                    if (CurrentKontokorrentTemplate["Kto"] != null && !String.IsNullOrEmpty(CurrentKontokorrentTemplate["Kto"].Value.ToVeltevikString()))
                    {
                        // Only the first two characters of the account number are kept, so "10012"
                        // becomes "10". This needs a value of at least two characters.
                        CurrentKontokorrentTemplate["Kto"].Value = CurrentKontokorrentTemplate["Kto"].Value.ToVeltevikString().Substring(0, 2);
                    }
                }

                // Mapping anlegen oder suchen und gegebenenfalls den Zieldatensatz holen (TargetObject ist bei Dublettensuche gefüllt oder bei vorhandenem Mapping)
                VeltevikDataMapping mapping = FindOrCreateDataMapping(CurrentSourceObject, CurrentKontokorrentTemplate, out TargetObject, result);

                if (CancellationPending) throw new VeltevikOperationCanceledException();
                if (mapping == null)
                    throw new VeltevikOperationSkippedException();

                // The account's "name" value becomes the mapping description and is appended to
                // the success message.
                mapping.Description = CurrentSourceObject["name"].Value.ToVeltevikString();

                // Mapping vorhanden, prüfen, ob die drei Möglichkeiten korrekt sind und gegebenenfalls die Synchronisierung verhindern
                // Es muss ein Mapping vorhanden sein, ein Datum im Mapping und ein Timestamp im Datensatz
                // Die Versionsprüfung setzt eine vorhandene Versionsnummer und einen zugeordneten Zieldatensatz voraus
                // Wenn geforced ist, wird diese Prüfung übersprungen
                if (!ForceQueryAll && mapping.ID > 0 && TargetObject != null)
                {
                    // TargetVersion is set only by the version conflict and MappingTimeStamp only
                    // by the date conflict. USE_TARGET uses them to decide which mapping updates
                    // to run.
                    int? TargetVersion = null;
                    DateTime? MappingTimeStamp = null;
                    DateTime? MappingTimeStamp2 = mapping.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE);
                    int? MappingVersion = TargetObject.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION);
                    int? MappingVersion2 = mapping.GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION);

                    // Prüfung der Datenverfügbarkeit
                    if (!MappingTimeStamp2.HasValue)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " hat kein Datum im Mapping. Prüfung wird übersprungen."));
                    }
                    else if (!currentSourceUpdated.HasValue)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " hat kein Datum in der Quelle. Prüfung wird übersprungen."));
                    }
                    else if (MappingTimeStamp2.Value.DateTimeCompareTo(currentSourceUpdated.Value) > 0) // Quelldatum ist kleiner als im Mapping
                    {
                        MappingTimeStamp = currentSourceUpdated;
                        result.Messages.Add(new VeltevikMessageWarning(String.Format(ObjInfo + " hat bereits ein höheres Synchronisierungsdatum, als sein Aktualisierungsdatum: Datum Mapping = {0}, Datum Quelle = {1}.", VeltevikUtils.DateTimeToString(MappingTimeStamp2.Value), VeltevikUtils.DateTimeToString(currentSourceUpdated.Value))));
                        isUpdate = true;
                    }
                    else if (MappingTimeStamp2.Value.DateTimeCompareTo(currentSourceUpdated.Value) == 0) // Quelldatum ist gleich dem im Mapping
                    {
                        // Because && binds tighter than || and a Successor start is never AdHoc,
                        // this test is true for every start type except AdHoc. As a result, only
                        // ad-hoc runs write a record whose mapping and source dates are equal.
                        if (Action.StartType != ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor && Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Single) == ActionStartTypes.AdHoc)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(String.Format(ObjInfo + " ist bereits synchron: Datum Mapping = {0}, Datum Quelle = {1}.", VeltevikUtils.DateTimeToString(MappingTimeStamp2.Value), VeltevikUtils.DateTimeToString(currentSourceUpdated.Value))));
                            throw new VeltevikOperationSkippedException();
                        }
                    }

                    // Prüfung der Datenverfügbarkeit für Versionsprüfung
                    if (!isUpdate)
                    {
                        if (!MappingVersion2.HasValue)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " hat keine Versionsnummer im Mapping. Versionsprüfung wird übersprungen."));
                        }
                        else if (!MappingVersion.HasValue)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " hat keine Versionsnummer im Datensatz. Versionsprüfung wird übersprungen."));
                        }
                        else if (MappingVersion.Value > MappingVersion2.Value)
                        {
                            TargetVersion = MappingVersion;
                            result.Messages.Add(new VeltevikMessageWarning(String.Format(ObjInfo + " hat im Ziel eine höhere Version, als im Mapping (Version Ziel: {0}, Version Mapping ({1}).", MappingVersion.Value, MappingVersion2.Value)));
                            isUpdate = true;
                        }
                    }

                    // Frage nach Konfliktmaßnahme (nur falls es bei den Prüfungen Unstimmigkeiten gab)
                    if (isUpdate)
                    {
                        // USE_TARGET also moves the mapping up to the target version and to the
                        // older date, so the same conflict is not raised again.
                        switch (ConflictAction)
                        {
                            // SKIP leaves the target and the mapping unchanged. The skip exception
                            // makes the result Skipped.
                            case ConflictActions.SKIP:
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'SKIP' angewendet."));
                                throw new VeltevikOperationSkippedException();
                            case ConflictActions.USE_TARGET:
                                // The version update uses the current time. The date update uses
                                // the older source date. The last two flags differ between the two
                                // calls.
                                if (TargetVersion != null)
                                    IncreaseOwnDataMapping(mapping, TargetVersion, DateTime.Now, ref result, false, true);
                                if (MappingTimeStamp != null)
                                    IncreaseOwnDataMapping(mapping, TargetVersion, MappingTimeStamp.Value, ref result, true, false);
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_TARGET' angewendet."));
                                throw new VeltevikOperationSkippedException();
                            // USE_SOURCE and IGNORE only log their choice and continue, so the
                            // source data overwrites the target. IGNORE also limits the mapping
                            // updates further down.
                            case ConflictActions.USE_SOURCE:
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_SOURCE' angewendet."));
                                break;
                            case ConflictActions.IGNORE:
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'IGNORE' angewendet."));
                                break;
                        }
                    }
                }

                if (CancellationPending) throw new VeltevikOperationCanceledException();

                // A null target object means the record is only linked, as with MAPPING_ONLY. In
                // that case the write below is skipped and the target is reloaded further down.
                if (TargetObject != null)
                {
                    if (mapping.ID > 0)
                    {
                        // For an already stored mapping, the current target state is saved before
                        // the overwrite. This is the kind of stored data that RollBackObject
                        // writes back.
                        VeltevikDatabaseWrapper.Instance.SaveIntData(TargetObject, mapping);
                    }

                    if (CancellationPending) throw new VeltevikOperationCanceledException();

                    // Mapping vorhanden, also Daten konvertieren und Datensatz schreiben
                    TargetObject = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, TargetObject, CurrentSourceObject, Mappings);

                    if (CancellationPending) throw new VeltevikOperationCanceledException();

                    // A new main record, a new first current account or a new communication entry
                    // all mean that the target assigns ids during the write. Those ids are picked
                    // up by the reload after SetData.
                    if (TargetObject.IsNewObject)
                    {
                        isNew = true;
                    }

                    // Neue Objekte in den Gruppen erfordern ein Nachladen des Zieldatensatzes
                    VeltevikObjectGroup KontokorrentGroup = TargetObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent");
                    if (KontokorrentGroup != null)
                    {
                        // The first current account is found by the LinkType that the templates
                        // were given.
                        VeltevikObject KontokorrentFirst = KontokorrentGroup.Objects.Find(item => item.LinkType == "___first___");
                        if (KontokorrentFirst != null && KontokorrentFirst.IsNewObject)
                            isNew = true;
                    }
                    VeltevikObjectGroup CommunicationGroup = TargetObject.ObjectGroups.Find(item => item.Name.ToLower() == "adressenbelegartenkommunikation");
                    if (CommunicationGroup != null)
                    {
                        if (CommunicationGroup.Objects.Find(item => item.IsNewObject) != null)
                            isNew = true;
                    }

                    // The write error is held back until the mappings have been advanced further
                    // below.
                    TargetObject = Target.SetData(TargetObject, TargetSchemaObject, out error);

                    // If the object is still marked as new after the write, the target has not
                    // created it, so the record is treated as skipped.
                    if (TargetObject.IsNewObject)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " wurde übersprungen."));
                        throw new VeltevikOperationSkippedException();
                    }

                    if (isNew)
                    {
                        try
                        {
                            // Reloads the written address by its new id to get ids and the change
                            // version set by the target. A failed reload is stored as the deferred
                            // error instead of stopping the record.
                            List<VeltevikObject> targets = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Adresse eq '" + TargetObject.IdColumns[0].Value.ToVeltevikString().ToEscapedSql() + "'") });
                            if (targets.Count == 1)
                                TargetObject = targets[0];
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                    }

                    result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo + " wurde gespeichert."));

                    // The mapping now points at the id of the written record, which may have been
                    // assigned only during this write.
                    mapping.TargetRecordId = TargetObject.IdColumns[0].Value.ToVeltevikString();
                }

                // Ziel-Datensatz nachladen, falls Mapping neu angelegt wurde
                if (String.IsNullOrEmpty(mapping.TargetRecordId))
                {
                    // A record that is only linked gets its target id from
                    // FindOrCreateDataMapping. Any other path that still has no id fails the
                    // record here.
                    throw new Exception(ObjInfo2 + ": Die TargetID des Mappings war leer.");
                }

                // Only a record that was linked but not written arrives here without a target
                // object. It is reloaded by the mapping's target id.
                if (TargetObject == null)
                {
                    List<VeltevikObject> rf = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Adresse eq '" + mapping.TargetRecordId.ToEscapedSql() + "'") });
                    if (rf.Count == 1)
                        TargetObject = rf[0];
                }

                // The change version read after the write is stored in the mappings. A missing
                // version is only reported as a warning.
                int? TargetVersion2 = TargetObject.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION);
                if (!TargetVersion2.HasValue)
                    result.Messages.Add(new VeltevikMessageWarning("Das gespeicherte Zielobjekt wurde nachgeladen, enthält aber keine Versionsnummer."));

                Exception err2 = null;
                bool SetVeltevikStatus = false;

                // A sparse update object that contains only the status fields that need to change.
                // Each field name carries the client number, so with ClientNumber 2 the status
                // field is "veltevik_status2__c".
                VeltevikObject SF_CurrentSourceObject = new VeltevikObject(CurrentSourceObject.Name);

                // The status is set to "Linked" when it is missing or, after trimming, is neither
                // "Linked" nor "Verknüpft". The && pair is evaluated before the ||.
                if (CurrentSourceObject["veltevik_status" + ClientNumber.ToString() + "__c"] == null || CurrentSourceObject["veltevik_status" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString().Trim() != "Linked" && CurrentSourceObject["veltevik_status" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString().Trim() != "Verknüpft")
                {
                    SetVeltevikStatus = true;
                    SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_status" + ClientNumber.ToString() + "__c", ColumnTypes.String, "Linked", true));
                }
                // A missing or empty reference id is filled with the first id of the target
                // record.
                if (CurrentSourceObject["veltevik_refid" + ClientNumber.ToString() + "__c"] == null || String.IsNullOrEmpty(CurrentSourceObject["veltevik_refid" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString()))
                {
                    SetVeltevikStatus = true;
                    SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber.ToString() + "__c", ColumnTypes.String, TargetObject.IdColumns[0].Value.ToVeltevikString(), true));
                }
                // An existing message is overwritten with a single space rather than an empty
                // string.
                if (CurrentSourceObject["veltevik_message" + ClientNumber.ToString() + "__c"] != null)
                {
                    if (!String.IsNullOrEmpty(CurrentSourceObject["veltevik_message" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString()))
                    {
                        SetVeltevikStatus = true;
                        SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_message" + ClientNumber.ToString() + "__c", ColumnTypes.String, " ", true));
                    }
                }

                // Salesforce Account Übergabe
                // Hier werden die neuen Werte aus dem Target sofort in die Quelle geschrieben
                // Update des Kontokorrentbuchs
                VeltevikObjectGroup KontokorrentObjGroup = TargetObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent");
                if (KontokorrentObjGroup != null)
                {
                    // Kontokorrentstamm updaten
                    VeltevikObject KontokorrentObj = KontokorrentObjGroup.Objects.Find(item => item.LinkType == "___first___");
                    if (KontokorrentObj != null && KontokorrentObj["Kto"] != null)
                    {
                        if (CurrentSourceObject["veltevik_account" + ClientNumber.ToString() + "__c"] == null || CurrentSourceObject["veltevik_account" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString().Trim() != KontokorrentObj["Kto"].Value.ToVeltevikString())
                        {
                            SetVeltevikStatus = true;
                            SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_account" + ClientNumber.ToString() + "__c", ColumnTypes.String, KontokorrentObj["Kto"].Value.ToVeltevikString(), true));
                        }
                    }
                }

                // Wenn die Felder in SF nicht richtig befüllt sind soll der Datensatz aktualisiert werden
                if (SetVeltevikStatus)
                {
                    // The source id column is attached, so the source connection updates the
                    // existing account instead of creating a new one.
                    SF_CurrentSourceObject.IdColumns.Add(CurrentSourceObject.IdColumns[0].Copy());
                    try
                    {
                        // When the source reports a new update date, that date replaces the one
                        // read at the start. The mapping then stores the date of the account's
                        // state after this write-back. Write errors, thrown or reported through
                        // err2, are ignored here.
                        VeltevikObject CurrentSourceObject2 = Source.SetData(SF_CurrentSourceObject, SourceSchemaObject, out err2);
                        if (CurrentSourceObject2.UpdatedDateColumn.HasValue)
                            currentSourceUpdated = (DateTime?)CurrentSourceObject2.UpdatedDateColumn.Value;
                    }
                    catch { }
                }

                // Datensatz im Zielsystem erfolgreich geschrieben und keine Salesforce SetData Probleme, also Mapping aktualisieren
                DateTime UpdateDateTime = DateTime.Now;

                // Datum aus synchronisiertem Datensatz übernehmen (wird später im Blick auf Quelldatum aktualisiert)
                if (currentSourceUpdated.HasValue)
                {
                    // The mapping date is the source update date when one exists and the current
                    // time otherwise.
                    UpdateDateTime = (DateTime)currentSourceUpdated;
                }
                else
                {
                    result.Messages.Add(new VeltevikMessageWarning("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));
                }

                // Wenn im Feedback kein besonderer Konfliktstatus gesetzt wurde, dann auch die Fremdschlüssel updaten.
                IncreaseOwnDataMapping(mapping, TargetVersion2, UpdateDateTime, ref result, false, false);

                // With IGNORE after a conflict, only the own mapping is updated. Complementary
                // and parallel mappings keep their state.
                if (!isUpdate || ConflictAction != ConflictActions.IGNORE)
                {
                    // & is evaluated before ||, so the flag is true either for an insert while
                    // NoComplementarySyncInfoOnInsert is set, or for any record with a conflict.
                    // For example, a new record without a conflict and with the option off passes
                    // false.
                    IncreaseComplementaryMappings(currentSourceId, mapping.TargetRecordId, TargetVersion2, UpdateDateTime, ref result, NoComplementarySyncInfoOnInsert & isNew || isUpdate, false);
                    IncreaseParallelMappings(currentSourceId, mapping.TargetRecordId, TargetVersion2, UpdateDateTime, ref result, false, true);
                }

                // A message whose level value is at or below Warning's makes the result Warnings
                // instead of Success.
                if (result.Messages.Count(m => (int)m.Level <= (int)MessageLevels.Warning) > 0)
                    result.Result = VeltevikJobResultTypes.Warnings;
                else
                    result.Result = VeltevikJobResultTypes.Success;
                // A deferred write or reload error is thrown only after all mappings have been
                // advanced. The record then ends as Failed, and an error status is written back to
                // the source.
                if (error != null) throw error;
                // Only records that reach this point without an error are added to the successful
                // list.
                _SuccessfulRecords.Add(CurrentSourceObject);
                if (mapping != null && !String.IsNullOrEmpty(mapping.Description))
                    ObjInfo += " - \"" + mapping.Description + "\"";
                result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + " wurde erfolgreich synchronisiert."));
            }
            catch (VeltevikOperationSkippedException)
            {
                // Skipped records are added to the successful list, not the failed one.
                // FinishProcess still counts them separately through their Skipped result.
                result.Result = VeltevikJobResultTypes.Skipped;
                _SuccessfulRecords.Add(CurrentSourceObject);
            }
            catch (VeltevikOperationCanceledException)
            {
                result.Result = VeltevikJobResultTypes.Cancelled;
                _FailedRecords.Add(CurrentSourceObject);
                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (VeltevikOperationAmbiguousLinkTypeException ex)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(CurrentSourceObject);
                // A duplicate LinkType is reported as an error message on the result instead of
                // through result.Error.
                result.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + (ex.Message != null ? ex.Message : "")));
            }
            catch (VeltevikOperationRepeatException)
            {
                // Repeat requests add the record to _RepeatRecords. FinishProcess turns them into
                // RepeatRecordIds with a repeat count.
                result.Result = VeltevikJobResultTypes.Repeat;
                _RepeatRecords.Add(CurrentSourceObject);
            }
            catch (Exception ex)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(CurrentSourceObject);
                // The original exception is wrapped with the record label, so the log shows which
                // account failed.
                result.Error = new Exception(ObjInfo2 + ":", ex);

                try
                {
                    Exception err = null;
                    VeltevikObject SF_CurrentSourceObject = new VeltevikObject(CurrentSourceObject.Name);

                    // Writes the status "Error" and the formatted exception text back to the
                    // source account. The status update's own failures are ignored, so the result
                    // stays Failed with the original error.
                    SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_status" + ClientNumber.ToString() + "__c", ColumnTypes.String, "Error", true));
                    SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_message" + ClientNumber.ToString() + "__c", ColumnTypes.String, VeltevikUtils.FormatException(ex), true));
                    SF_CurrentSourceObject.Columns.Add(CurrentSourceObject.IdColumns[0].Copy());
                    SF_CurrentSourceObject.IdColumns.Add(CurrentSourceObject.IdColumns[0].Copy());

                    Source.SetData(SF_CurrentSourceObject, SourceSchemaObject, out err);
                }
                catch { }
            }
            finally
            {
                OnProgress();
                // The record leaves the current list on every path, including skip and cancel.
                _CurrentRecords.Remove(CurrentSourceObject);
                lock (_locker)
                {
                    foreach (VeltevikMessage item in result.Messages)
                    {
                        OnMessage(item.Level, item.Message, result.SourceObject);
                    }

                    if (result.Error != null)
                        base.OnError(result.Error, result.SourceObject);
                }
            }

            return result;
        }

        /// <summary>
        /// Turns the per-record results into the action's id lists, sets the final status, stores
        /// the sync date and queues the follow-up actions. Statuses already set by RunProcess, such
        /// as Canceled or Failed, take priority over the record counts. The method saves the action
        /// before it may save the process parameters and the next actions.
        /// </summary>
        private void FinishProcess(List<VeltevikJobResult> results)
        {
            // Each list gets one "Account" param per result, keyed by the first id of the result's
            // source object. Cancelled and failed results are both listed as failed.
            Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Account", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Account", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Account", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Cancelled || r.Result == VeltevikJobResultTypes.Failed).Select(r => new VeltevikParam("Account", r.SourceObject.IdColumns[0].Value)).ToList());
            // A repeat that continues an earlier repeat reuses that entry's name through
            // SetRepeatCount. A first repeat starts from "Account". LoadRepeatData and
            // FindOrCreateDataMapping compare GetRepeatCount of these names with MaxRepeatCount.
            Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString()) != null ? new VeltevikParam(RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString()).Name.SetRepeatCount(), r.SourceObject.IdColumns[0].Value) : new VeltevikParam("Account".SetRepeatCount(), r.SourceObject.IdColumns[0].Value)).ToList());

            // The newest update date among the results, which ErrorAction can also influence,
            // moves the candidate sync date forward but never back.
            DateTime? newestUpdated = VeltevikUtils.GetMaxUpdatedDate(results, ErrorAction);
            if (newestUpdated.HasValue && (!CURRENT_SYNCH_DATE.HasValue || CURRENT_SYNCH_DATE.Value < newestUpdated.Value))
            {
                CURRENT_SYNCH_DATE = newestUpdated;
            }

            // Planned ids that received no result, for example after a cancel or a global error,
            // are moved to FailedRecordIds.
            VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList());
            Action.FailedRecordIds.AddRangeUnique(Action.PlannedRecordIds);
            Action.PlannedRecordIds.Clear();

            // Set only for a failed action with no failed ids. In that case no sync date is saved
            // and ErrorAction is switched to REPEAT_ALL.
            bool LastSyncSaved = false;

            // A canceled run is reported as an error, and its progress ends as FAILED.
            if (Action.Status == ActionStatus.Canceled)
            {
                base.OnError(new Exception("Abbruch durch Benutzer"), null);
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                if (Action.FailedRecordIds.Count <= 0)
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.");
                    LastSyncSaved = true;
                }
                else
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.FailedRecordIds.Count + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + ErrorAction + "' angewendet.");
            }
            else if (Action.WarnedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.WarnedRecordIds.Count + " Warnung(en) abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE);
            }
            else
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde erfolgreich abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE);
            }

            // The progress counters are copied onto the action before it is saved.
            Action.ProcessStatus = ProcessStatus;
            Server.SAVE_Action(Action);

            // The sync date is stored only for Single and Scheduled runs that were not canceled
            // and had no global error. A run that completed, or failed under an error action other
            // than REPEAT_ALL, qualifies.
            if (CURRENT_SYNCH_DATE.HasValue && Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || ErrorAction != ErrorActions.REPEAT_ALL) && !LastSyncSaved && (Action.StartType == ActionStartTypes.Single || Action.StartType == ActionStartTypes.Scheduled))
            {
                // On the first stored run, the candidate date becomes the comparison base.
                if (!LAST_SYNCH_DATE_PROCESS.HasValue)
                    LAST_SYNCH_DATE_PROCESS = CURRENT_SYNCH_DATE;
                // The stored date never moves backwards. A candidate earlier than the current
                // stored date leaves it unchanged.
                if (CURRENT_SYNCH_DATE.Value >= LAST_SYNCH_DATE_PROCESS.Value)
                    SetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, CURRENT_SYNCH_DATE);

                Server.SAVE_ProcessParams(this);
            }
            else
            {
                if (LastSyncSaved)
                    ErrorAction = ErrorActions.REPEAT_ALL;
            }

            // When records are to be repeated, the next action points to this one, so its Single
            // or Scheduled start can load them through LoadRepeatData.
            VeltevikAction nextAction = FindOrCreateNextOwnAction();
            if (nextAction != null && Action.RepeatRecordIds.Count > 0)
                nextAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);

            if (Action.Status == ActionStatus.Failed)
            {
                switch (ErrorAction)
                {
                    case ErrorActions.REPEAT_ALL:
                    case ErrorActions.IGNORE:
                    case ErrorActions.STOP:
                        // keine Aktion nötig, da alle aktuell fehlerhaften Datensätze im aktuellen Actionslog-Eintrag stehen bleiben und per Refresh manuell wiederholt werden können (hier bei Ignore kann ggf der Refresh/Retry aus dem Nachfolge-Prozess benutzt werden)
                        break;
                    // REPEAT_DIFFERENCES points a separate error action at this action, so a run
                    // of that action can find this action's record ids.
                    case ErrorActions.REPEAT_DIFFERENCES:
                        VeltevikAction nextErrorAction = FindOrCreateNextErrorAction(false);
                        if (nextErrorAction != null)
                        {
                            nextErrorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                            Server.SAVE_Action(nextErrorAction);
                        }
                        break;
                    // QUERY_NEXT adds the failed ids to the next action's planned ids, which
                    // LoadPlannedData reads. Without a next action it falls back to an error
                    // action.
                    case ErrorActions.QUERY_NEXT:
                        if (nextAction != null)
                        {
                            nextAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
                        }
                        else
                        {
                            OnMessage(MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.");
                            VeltevikAction nextErrorAction2 = FindOrCreateNextErrorAction(true);
                            if (nextErrorAction2 != null)
                            {
                                nextErrorAction2.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                                Server.SAVE_Action(nextErrorAction2);
                            }
                            else
                            {
                                OnMessage(MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.");
                            }
                        }
                        break;
                }
            }

            // The next action is saved only after every parameter for it has been set.
            if (nextAction != null)
                Server.SAVE_Action(nextAction);

            // A follow-up process is queued unless the action failed under REPEAT_ALL.
            // PostProcessOnlyOnAdhoc further limits this to AdHoc and Successor starts.
            if (Action.Status != ActionStatus.Failed || ErrorAction != ErrorActions.REPEAT_ALL)
            {
                if (PostProcessOnlyOnAdhoc == false || (Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor))
                {
                    if (PostProcess != null)
                    {
                        ProcessBase pProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(PostProcess.ID);
                        if (pProcess != null)
                        {
                            VeltevikAction postAction = new VeltevikAction();
                            postAction.ProcessId = pProcess.ID;
                            // The follow-up starts as Successor and knows this action's id and
                            // start type, which ProcessObject and LoadSuccessfulData read. It runs
                            // one minute from now, on the follow-up process's fixed server if it
                            // has one.
                            postAction.StartType = ActionStartTypes.Successor;
                            postAction.SetParam(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
                            postAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
                            postAction.ExecuteDate = DateTime.Now.AddMinutes(1);
                            if (pProcess.ServerConstraint != null)
                                postAction.ServerGuid = pProcess.ServerConstraint.ServerGuid;

                            Server.SAVE_Action(postAction);

                            OnMessage(MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.");
                        }
                    }
                }
            }
        }
        #endregion Eigene Methoden

        #region Tools
        /// <summary>
        /// The out parameter is non-null only when the record is to be written. The return value is
        /// null when the record is to be skipped. Repeat requests and lookup errors propagate to
        /// ProcessObject; lookup errors first add a warning.
        /// </summary>
        private VeltevikDataMapping FindOrCreateDataMapping(VeltevikObject CurrentSourceObject, VeltevikObject CurrentKontokorrentTemplate, out VeltevikObject FoundTargetObject, VeltevikJobResult result)
        {
            // Das Mapping wird nach folgendem Schema gesucht:
            // 1. Ein Mapping existiert für diesen Datensatz => Daten werden synchronisiert
            // 2. Kein Mapping gefunden => WhereClause unter Zielsystem ausführen
            // 3. Wenn 1 Treffer DublettActionOneMatch-Einstellung
            // 4. Wenn 0 Treffer DublettActionNoMatch-Einstellung
            // 5. Wenn > 1 Treffer DublettActionMultipleMatches-Einstellung

            List<VeltevikObject> targetClients = new List<VeltevikObject>();
            // Set on every path that does not throw. Mappings created here are new objects that
            // ProcessObject fills and advances.
            VeltevikDataMapping mapping = null;
            FoundTargetObject = null;

            string ObjInfo = String.Format("Account {0}", CurrentSourceObject.IdColumns[0].Value.ToVeltevikString());
            string ObjInfo2 = String.Format("FindOrCreateDataMapping => Account {0}", CurrentSourceObject.IdColumns[0].Value.ToVeltevikString());

            // The source id is the key for every mapping lookup below.
            string CurrentSourceId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();

            try
            {
                // 1. Vorhandenes Mapping suchen
                mapping = VeltevikDatabaseWrapper.Instance.GetDataMappingBySourceId(this.ID, CurrentSourceId);

                // 1.1 Evtl. komplementäre Mappings suchen (Adresse) wenn das Mapping nicht gefunden wurde
                if (mapping == null)
                {
                    // Another process mapping addresses to accounts may know this account. The new
                    // mapping takes that process's SourceRecordId as the address id and is then
                    // handled like an existing mapping further below.
                    List<VeltevikDataMapping> mappingComplementary = VeltevikDatabaseWrapper.Instance.GetDataMappingComplementaryBySourceId(this.ID, CurrentSourceId, "adressen");
                    if (mappingComplementary.Count > 0)
                        mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceId, TargetRecordId = mappingComplementary[0].SourceRecordId };
                }

                // 1.2 Evtl. parallele Mappings suchen (Adresse) wenn das Mapping nicht gefunden wurde
                if (mapping == null)
                {
                    // A parallel mapping that already has a target address supplies that address
                    // id in the same way.
                    List<VeltevikDataMapping> mappingParallel = VeltevikDatabaseWrapper.Instance.GetDataMappingParallelBySourceId(this.ID, CurrentSourceId);
                    if (mappingParallel.Count > 0)
                        mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceId, TargetRecordId = mappingParallel[0].TargetRecordId };
                }

                if (mapping == null)
                {
                    // Dublettensuche notwendig!
                    result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde kein direktes Mapping gefunden."));

                    // Without a configured search clause the candidate list stays empty, so the
                    // no-match rule always applies.
                    if (!String.IsNullOrEmpty(ClientWhereClause))
                    {
                        // Builds the target query from this record's values. The result is logged
                        // before the query runs.
                        string WhereClause = ParseWhereClause(CurrentSourceObject);

                        result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Suche vorhandene Datensätze mit der WhereClause '" + WhereClause + "'"));
                        targetClients = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause) });

                        // Candidates that already belong to a mapping of this process are dropped.
                        // Walking backwards keeps RemoveAt valid. For example, 3 hits with 1
                        // already mapped leave 2 hits, which the multiple-match rule handles.
                        for (int i = targetClients.Count; i > 0; i--)
                        {
                            VeltevikDataMapping tm = VeltevikDatabaseWrapper.Instance.GetDataMappingByTargetId(this.ID, targetClients[i - 1].IdColumns[0].Value.ToVeltevikString());
                            if (tm != null)
                            {
                                result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + ": Es wurde eine Dublette gefunden => " + String.Format("Id={0}, ProcessId={1}, SourceId={2}, TargetId={3}, LastSynchDate={4}", tm.ID, tm.ProcessId, tm.SourceRecordId, tm.TargetRecordId, tm.LastSyncDate)));
                                targetClients.RemoveAt(i - 1);
                            }
                        }
                    }

                    // No match: SKIP and SKIP_WITH_WARNING differ only in how the message is
                    // logged. WRITE creates a new address. REPEAT always requests a repeat.
                    // REPEAT_WRITE repeats until the repeat limit is reached and then writes.
                    if (targetClients.Count <= 0)
                    {
                        // 4. Kein Datensatz gefunden
                        if (DublettActionNoMatch == DublettActionsNoMatch.SKIP || DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING)
                        {
                            if (DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING)
                            {
                                // Objektinfo wird auch als Feedback Meldung verwendet
                                result.Messages.Add(new VeltevikMessageWarning(ObjInfo + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            FoundTargetObject = null;
                            mapping = null;
                        }
                        else if (DublettActionNoMatch == DublettActionsNoMatch.WRITE)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));

                            result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));
                            // The target's template record is the base for a new address. When the
                            // target returns none, an empty object of the schema type is used.
                            targetClients = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

                            if (targetClients.Count > 0)
                                FoundTargetObject = targetClients[0];
                            else
                                FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                            if (CurrentKontokorrentTemplate != null)
                                FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));

                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                            throw new VeltevikOperationRepeatException();
                        }
                        else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT_WRITE)
                        {
                            // Gibt es ein RepeatRecordParam, dass noch nicht im SourceObjectKeyParam verwendet wird und maxrepeatcount nicht überschritten hat => Repeat
                            VeltevikParam param = RepeatRecordIds.Find(p => p.Name.ToLower().StartsWith(SourceObject.ToLower())
                                && p.Value.ToVeltevikString() == CurrentSourceId);

                            if (param == null)
                            {
                                // Es besteht kein RepeatRecordParam, es besteht also noch keine Wiederholungsmarkierung
                                result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                                throw new VeltevikOperationRepeatException();
                            }
                            else
                            {
                                // Es ist bereits eine Wiederholung vorgemerkt, also Wiederholungszähler prüfen
                                if (param.Name.GetRepeatCount() < MaxRepeatCount)
                                {
                                    // Grenze nicht überschritten, also Wiederholung anfordern
                                    result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                                    throw new VeltevikOperationRepeatException();
                                }
                                else
                                {
                                    // Grenze überschritten, es darf keine Wiederholung mehr angefordert werden also neuen Datensatz anlegen
                                    result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));

                                    // This branch creates an empty object of the schema type,
                                    // without the target template and without a current-account
                                    // group.
                                    FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                                    mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                                }
                            }
                        }
                        else
                        {
                            throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
                        }
                    }
                    else if (targetClients.Count == 1)
                    {
                        // One match: both SKIP variants skip, MAPPING_ONLY only links,
                        // MAPPING_AND_SYNCH links and writes into the match, and WRITE_NEW creates
                        // another address.
                        if (DublettActionOneMatch == DublettActionsOneMatch.SKIP || DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING)
                        {
                            if (DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING)
                            {
                                // Objektinfo wird auch als Feedback Meldung verwendet
                                result.Messages.Add(new VeltevikMessageWarning(ObjInfo + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            FoundTargetObject = null;
                            mapping = null;
                        }
                        else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_ONLY)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt."));
                            // No target object is returned, so ProcessObject does not write and
                            // reloads the match by its id later.
                            FoundTargetObject = null;
                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = targetClients[0].IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_AND_SYNCH)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt und der Datensatz synchronisiert."));
                            FoundTargetObject = targetClients[0];
                            // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                            if (CurrentKontokorrentTemplate != null)
                            {
                                // The template is attached only when the match has no
                                // current-account group yet, so an existing group is kept as it
                                // is.
                                if (FoundTargetObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent") == null)
                                    FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));
                            }
                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = targetClients[0].IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionOneMatch == DublettActionsOneMatch.WRITE_NEW)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurde genau 1 Datensatz gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));

                            result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));
                            targetClients = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

                            if (targetClients.Count > 0)
                                FoundTargetObject = targetClients[0];
                            else
                                FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                            if (CurrentKontokorrentTemplate != null)
                                FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));

                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else
                        {
                            throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
                        }
                    }
                    else if (targetClients.Count > 1)
                    {
                        // Several matches: the same choices as for one match, but the linking
                        // variants always use the first hit in the order the target returned them.
                        if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP || DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING)
                        {
                            if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING)
                            {
                                // Objektinfo wird auch als Feedback Meldung verwendet
                                result.Messages.Add(new VeltevikMessageWarning(ObjInfo + ": Es wurden " + targetClients.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurden " + targetClients.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            FoundTargetObject = null;
                            mapping = null;
                        }
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_ONLY_FIRST)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurden " + targetClients.Count + " Übereinstimmungen im Zielsystem gefunden und ein neues Mapping für den ersten Treffer angelegt."));
                            FoundTargetObject = null;
                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = targetClients[0].IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_AND_SYNCH_FIRST)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurden " + targetClients.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping für den ersten Treffer angelegt und der Datensatz synchronisiert."));
                            FoundTargetObject = targetClients[0];
                            // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                            if (CurrentKontokorrentTemplate != null)
                            {
                                if (FoundTargetObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent") == null)
                                    FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));
                            }
                            // The target id is taken from FoundTargetObject, which is the first
                            // hit.
                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = FoundTargetObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.WRITE_NEW)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Es wurden " + targetClients.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping und ein neuer Datensatz angelegt."));

                            result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));
                            targetClients = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

                            if (targetClients.Count > 0)
                                FoundTargetObject = targetClients[0];
                            else
                                FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                            if (CurrentKontokorrentTemplate != null)
                                FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));

                            mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else
                        {
                            throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
                        }
                    }
                    else
                    {
                        // Fehlermeldung, Anzahl des Targetclients < 0 (Out of Range)
                        throw new ArgumentOutOfRangeException("TargetClientList", "Die Anzahl der Übereinstimmungen im Zielsystem hat eine Ausnahme verursacht.");
                    }
                }
                else
                {
                    // An existing mapping is handled in three ways. A target marked as deleted
                    // skips the record. An empty target id creates a new address. Otherwise the
                    // mapped address is loaded.
                    if (mapping.TargetIsDeleted)
                    {
                        // Datensatz wurde aktiv im Zielsystem als gelöscht markiert, also überspringen.
                        result.Messages.Add(new VeltevikMessageFeedback(ObjInfo + ": Mapping wurde als gelöscht markiert."));
                        mapping = null;
                    }
                    else if (String.IsNullOrEmpty(mapping.TargetRecordId))
                    {
                        // Targetrecordid hat keine Objekt-ID
                        result.Messages.Add(new VeltevikMessageWarning(ObjInfo + ": Das DataMapping mit der ID " + mapping.ID + " enthielt keine Ziel-Id. Es wird ein neues Mapping erzeugt und ein neuer Datensatz angelegt."));

                        result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));
                        targetClients = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

                        if (targetClients.Count > 0)
                            FoundTargetObject = targetClients[0];
                        else
                            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                        // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                        if (CurrentKontokorrentTemplate != null)
                            FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));

                        // The new mapping replaces the empty one and carries no target id until
                        // ProcessObject has written the new address.
                        mapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                    }
                    else
                    {
                        // Versuch das zugeordnete Zielobjekt zu laden
                        result.Messages.Add(new VeltevikMessageDebugInfo(ObjInfo2 + ": Zieldatensatz mit der ID '" + mapping.TargetRecordId + "' wird nachgeladen."));
                        // The mapped address is reloaded by its escaped id. Only a single hit is
                        // used.
                        List<VeltevikObject> foundTargets = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Adresse eq '" + mapping.TargetRecordId.ToEscapedSql() + "'") });

                        if (foundTargets.Count == 1)
                            FoundTargetObject = foundTargets[0];

                        if (FoundTargetObject == null)
                        {
                            result.Messages.Add(new VeltevikMessageWarning(ObjInfo + ": Zieldatensatz mit der ID '" + mapping.TargetRecordId + "' wurde nicht gefunden. Mapping wird als gelöscht markiert."));
                            // A missing target is marked as deleted and saved, so later runs skip
                            // this account through the TargetIsDeleted branch.
                            mapping.TargetIsDeleted = true;
                            VeltevikDatabaseWrapper.Instance.SaveDataMapping(mapping);

                            // Datensatz in SF auf "Deleted" setzen
                            Exception errx = null;
                            VeltevikObject SF_CurrentSourceObject = new VeltevikObject(CurrentSourceObject.Name);

                            // The source account gets the status "Deleted". Errors reported
                            // through errx are not checked, but a thrown exception reaches the
                            // catch below.
                            SF_CurrentSourceObject.Columns.Add(new VeltevikColumn("veltevik_status" + ClientNumber.ToString() + "__c", ColumnTypes.String, "Deleted", true));
                            SF_CurrentSourceObject.Columns.Add(CurrentSourceObject.IdColumns[0].Copy());
                            SF_CurrentSourceObject.IdColumns.Add(CurrentSourceObject.IdColumns[0].Copy());

                            Source.SetData(SF_CurrentSourceObject, SourceSchemaObject, out errx);

                            mapping = null;
                        }
                        else
                        {
                            // Wenn im Zielsystem der neue Kundenstamm (Debitor) angelegt wird, muss die Kontokorrent-Gruppe zugeordnet sein.
                            if (CurrentKontokorrentTemplate != null)
                            {
                                // As with the duplicate search, the template is added only when
                                // the loaded address has no current-account group yet.
                                if (FoundTargetObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent") == null)
                                    FoundTargetObject.ObjectGroups.Add(new VeltevikObjectGroup("Kontokorrent", CurrentKontokorrentTemplate.Copy()));
                            }
                        }
                    }
                }
            }
            catch (VeltevikOperationRepeatException ex)
            {
                // Repeat requests are passed on without an extra warning, so ProcessObject records
                // them as repeats.
                throw ex;
            }
            catch (Exception ex)
            {
                // Other errors add a warning to the result before they propagate and make the
                // record fail in ProcessObject.
                result.Messages.Add(new VeltevikMessageWarning(ObjInfo2 + ": Fehler bei der Suche nach dem Mapping"));
                throw ex;
            }

            return mapping;
        }

        private List<VeltevikObject> LoadRepeatData(VeltevikAction PreviousAction)
        {
            // Collects repeat records of the previous action. Every marker is remembered in
            // RepeatRecordIds for FinishProcess and REPEAT_WRITE, but only ids at or below
            // MaxRepeatCount are loaded again.
            List<VeltevikObject> results = new List<VeltevikObject>();

            if (PreviousAction.RepeatRecordIds != null && PreviousAction.RepeatRecordIds.Count > 0)
            {
                List<string> RepeatIds = new List<string>();

                PreviousAction.RepeatRecordIds.ForEach(delegate(VeltevikParam o)
                {
                    // This match is by prefix, while the other loaders require the exact name
                    // "account".
                    if (o.Name != null && o.Name.ToLower().StartsWith("account"))
                    {
                        RepeatRecordIds.AddUnique(o);
                        if (o.Name.GetRepeatCount() <= MaxRepeatCount)
                            RepeatIds.Add(o.Value.ToVeltevikString());
                    }
                });

                // Ids are queried in batches of 10. For example, 23 ids give batches of 10, 10 and
                // 3, and the batch size shrinks only for the last, shorter batch.
                int maxRecordsPerIteration = 10;
                int c = 0;
                while (RepeatIds.Count > 0)
                {
                    c++;
                    string s = "";
                    if (RepeatIds.Count < maxRecordsPerIteration)
                        maxRecordsPerIteration = RepeatIds.Count;
                    for (int i = 0; i < maxRecordsPerIteration; i++)
                    {
                        // Each id is quoted and followed by a comma, and Trim removes the trailing
                        // comma, so two ids give "Id IN ('a','b')".
                        s += "'" + RepeatIds[i] + "',";
                    }
                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id IN (" + s.Trim(',') + ")");
                    results.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    // Each batch's filter is stored on the action as GETDATA_WHERE followed by the
                    // batch number, so the queries of a run can be looked up later.
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + c.ToString(), param.Value.ToString());
                    for (int i = maxRecordsPerIteration - 1; i >= 0; i--)
                    {
                        // The processed ids are removed from the end of the batch backwards, so
                        // the remaining indexes stay valid.
                        RepeatIds.RemoveAt(i);
                    }
                }
            }

            return results;
        }

        private List<VeltevikObject> LoadPlannedData()
        {
            // Loads the accounts listed as planned on the current action, for example ids moved
            // there by QUERY_NEXT. These batches do not apply the process WhereClause.
            List<VeltevikObject> results = new List<VeltevikObject>();

            if (Action.PlannedRecordIds != null && Action.PlannedRecordIds.Count > 0)
            {
                List<string> PlannedIds = new List<string>();

                Action.PlannedRecordIds.ForEach(delegate(VeltevikParam o)
                {
                    // Only params named exactly "account", in any letter case, are loaded.
                    if (o.Name != null && o.Name.ToLower() == "account")
                    {
                        PlannedIds.Add(o.Value.ToVeltevikString());
                    }
                });

                // Uses the same batching of 10 ids as LoadRepeatData, and the batch filters are
                // stored on the action in the same way.
                int maxRecordsPerIteration = 10;
                int c = 0;
                while (PlannedIds.Count > 0)
                {
                    c++;
                    string s = "";
                    if (PlannedIds.Count < maxRecordsPerIteration)
                        maxRecordsPerIteration = PlannedIds.Count;
                    for (int i = 0; i < maxRecordsPerIteration; i++)
                    {
                        s += "'" + PlannedIds[i] + "',";
                    }
                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id IN (" + s.Trim(',') + ")");
                    results.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + c.ToString(), param.Value.ToString());
                    for (int i = maxRecordsPerIteration - 1; i >= 0; i--)
                    {
                        PlannedIds.RemoveAt(i);
                    }
                }
            }

            return results;
        }

        private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
        {
            // Loads the previous action's failed accounts for a FailRepeat run, in batches of 10
            // and without the process WhereClause.
            List<VeltevikObject> results = new List<VeltevikObject>();

            if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
            {
                List<string> FailedIds = new List<string>();

                PreviousAction.FailedRecordIds.ForEach(delegate(VeltevikParam o)
                {
                    // Only params named exactly "account", in any letter case, are loaded. Other
                    // names in the failed list are ignored.
                    if (o.Name != null && o.Name.ToLower() == "account")
                    {
                        FailedIds.Add(o.Value.ToVeltevikString());
                    }
                });

                // The batch numbers restart at 1 for each loader, so a later loader overwrites the
                // action params stored under the same numbers by an earlier one.
                int maxRecordsPerIteration = 10;
                int c = 0;
                while (FailedIds.Count > 0)
                {
                    c++;
                    string s = "";
                    if (FailedIds.Count < maxRecordsPerIteration)
                        maxRecordsPerIteration = FailedIds.Count;
                    for (int i = 0; i < maxRecordsPerIteration; i++)
                    {
                        s += "'" + FailedIds[i] + "',";
                    }
                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id IN (" + s.Trim(',') + ")");
                    results.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + c.ToString(), param.Value.ToString());
                    for (int i = maxRecordsPerIteration - 1; i >= 0; i--)
                    {
                        FailedIds.RemoveAt(i);
                    }
                }
            }

            return results;
        }

        private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
        {
            // Loads the previous action's successful and warned accounts for a Successor run.
            // AddRangeUnique keeps an id that appears in both lists from being loaded twice.
            List<VeltevikObject> results = new List<VeltevikObject>();
            List<VeltevikParam> SuccessfullRecordIds = new List<VeltevikParam>();

            if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
            {
                SuccessfullRecordIds.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
            }

            if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
            {
                SuccessfullRecordIds.AddRangeUnique(PreviousAction.WarnedRecordIds);
            }

            if (SuccessfullRecordIds.Count > 0)
            {
                List<string> SuccessfulIds = new List<string>();

                SuccessfullRecordIds.ForEach(delegate(VeltevikParam o)
                {
                    if (o.Name != null && o.Name.ToLower() == "account")
                    {
                        SuccessfulIds.Add(o.Value.ToVeltevikString());
                    }
                });

                // Batches of 10 ids, as in the other loaders.
                int maxRecordsPerIteration = 10;
                int c = 0;
                while (SuccessfulIds.Count > 0)
                {
                    c++;
                    string s = "";
                    if (SuccessfulIds.Count < maxRecordsPerIteration)
                        maxRecordsPerIteration = SuccessfulIds.Count;
                    for (int i = 0; i < maxRecordsPerIteration; i++)
                    {
                        s += "'" + SuccessfulIds[i] + "',";
                    }

                    // Unlike the other batch loaders, this one also applies the process
                    // WhereClause, so accounts that no longer match the filter are left out.
                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause("Id IN (" + s.Trim(',') + ")"));

                    results.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + c.ToString(), param.Value.ToString());
                    for (int i = maxRecordsPerIteration - 1; i >= 0; i--)
                    {
                        SuccessfulIds.RemoveAt(i);
                    }
                }
            }

            return results;
        }

        private List<VeltevikObject> LoadAdhocData()
        {
            // Loads exactly one account for an ad-hoc start, selected by the action's "account"
            // parameter.
            OnMessage(MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.");

            List<VeltevikObject> results = new List<VeltevikObject>();
            // The parameter name is compared case-insensitively. A missing or empty value throws
            // before any query runs.
            VeltevikParam param = Action.Params.Find(a => a.Name.ToLower() == "account");
            if (param == null || String.IsNullOrEmpty(param.Value.ToVeltevikString()))
                throw new Exception("Der Startparameter 'account' wurde nicht im Actiondatensatz gefunden.");

            string myWhereClause = "";

            // A value containing "|:|" is read as a list of columns, and each column becomes an
            // equality condition joined with AND. Any other value is used as the account id.
            if (param.Value.ToVeltevikString().Contains("|:|"))
            {
                // WhereClauseParam
                List<VeltevikColumn> cols = param.Value.ToVeltevikString().StringToColumnList();
                if (cols.Count == 0)
                    throw new Exception("Der Startparameter '" + param.Value.ToVeltevikString() + "' ist ungültig.");
                cols.ForEach(delegate(VeltevikColumn c)
                {
                    myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " = '" + c.Value.ToVeltevikString() + "'");
                });
            }
            else
            {
                myWhereClause = "Id = '" + param.Value.ToVeltevikString() + "'";
            }

            // The process WhereClause is combined with the selection, so a selected account
            // outside the filter is not found.
            List<VeltevikObject> sourceObjects = Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause(myWhereClause)) });
            Action.SetParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause(myWhereClause));
            // Exactly one record is required. Zero or several matches throw with the requested
            // value in the message.
            if (sourceObjects.Count == 1)
            {
                results.Add(sourceObjects[0]);
            }
            else
            {
                throw new Exception("Der Datensatz mit der Id " + param.Value.ToVeltevikString() + " wurde nicht gefunden.");
            }

            return results;
        }

        private List<VeltevikObject> LoadAllData()
        {
            // Loads every account that has a status field value and matches the process
            // WhereClause. The query parameters are also added to the action's params.
            OnMessage(MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.");

            List<VeltevikParam> additionalParams = new List<VeltevikParam>();
            additionalParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause(" veltevik_status" + ClientNumber.ToString() + "__c != null")));
            Action.Params.AddRange(additionalParams);

            return Source.GetData(SourceSchemaObject, additionalParams);
        }

        private List<VeltevikObject> LoadChangedData()
        {
            // Loads the accounts updated after the last sync date. This needs a stored date and an
            // updated-date column in the source schema.
            List<VeltevikObject> results = new List<VeltevikObject>();
            OnMessage(MessageLevels.Feedback, "Lade geänderte Datensätze seit: " + LAST_SYNCH_DATE_PROCESS);
            List<VeltevikParam> additionalParams = new List<VeltevikParam>();

            StringBuilder compareValue = new StringBuilder();
            compareValue.Append(SourceSchemaObject.UpdatedDateColumn.Name);
            // The stored local time is converted to UTC and written in the sortable pattern
            // yyyy-MM-ddTHH:mm:ss with a trailing Z, the date form that the source query expects.
            compareValue.Append(" > " + LAST_SYNCH_DATE_PROCESS.Value.ToUniversalTime().ToString("s") + "Z");
            // As in a full load, only accounts whose status field has a value are included.
            compareValue.Append(" AND veltevik_status" + ClientNumber.ToString() + "__c != null");
            string myWhereClause = this.WhereClause.AddAndWhereClause(compareValue.ToString());

            additionalParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause));

            results = Source.GetData(SourceSchemaObject, additionalParams);
            // The query parameters are added to the action's params so the action shows which
            // filter was used.
            Action.Params.AddRange(additionalParams);

            if (results.Count == 1)
                OnMessage(MessageLevels.Feedback, "Es wurde " + results.Count + " Datensatz gefunden, der sich seit " + LAST_SYNCH_DATE_PROCESS + " geändert hat.");
            else
                OnMessage(MessageLevels.Feedback, "Es wurden " + results.Count + " Datensätze gefunden, die sich seit " + LAST_SYNCH_DATE_PROCESS + " geändert haben.");

            return results;
        }
        #endregion

    }
}
