/*
 * Copies address records from the OL source connection into sisturnover__c objects on the SF
 * target, linking each one to the account that an address-to-account process has already mapped.
 * RunProcess picks the records by start type: ad hoc, full, incremental (planned IDs plus
 * addresses whose Kontokorrent changed), or the failed or successful IDs of a previous action. It
 * can then run conversion steps and a second filter over a DataTable copy, and hands each record
 * to ProcessObject, which sends it to the target with an ADD command; one SAVE call follows the
 * loop. FinishProcess turns the collected results into the action's ID lists and status, stores
 * the change version and queues follow-up actions. The record lists inherited from OL_SF and the
 * SubmittedObjects list are the state these methods share.
 */
using System;

namespace SF_OL_Processes
{
    #region Using

    using VELTEVIK.Types;
    using VELTEVIK.Types.Exceptions;
    using VELTEVIK.Types.Interfaces;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.ComponentModel;
    using System.Collections.Generic;
    using VELTEVIK.Common;
    using VELTEVIK.Types.Delegates;
    using VELTEVIK.Types.Const;
    using VELTEVIK.DataConversion;


    #endregion

    /// <summary>
    /// Serializable lets the process instance be serialized with its settings, apart from the
    /// NonSerialized SubmittedObjects list; DefaultProperty makes Name the property selected first
    /// in a property grid.
    /// </summary>
    [Serializable(), DefaultProperty("Name")]
    public class OL_Adresse_SF_VeltevikTurnover : OL_SF
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SF_OL_Processes.OL_Adresse_SF_VeltevikTurnover" /> class.
        /// </summary>
        public OL_Adresse_SF_VeltevikTurnover()
        {
            // Sets the process to read the source object adressen from an OL connection and write
            // sisturnover__c on an SF connection. RunProcess looks both names up in the connection
            // schemas without regard to case, so each must match a schema object name apart from
            // case.
            this.InternalName = "";
            this.Name = "OL Adressen nach SF VeltevikUmsätze";
            this.SourceObject = "adressen";
            this.TargetObject = "sisturnover__c";
            this.SourceType = VELTEVIK.Types.ConnectionTypes.OL;
            this.TargetType = VELTEVIK.Types.ConnectionTypes.SF;
        }

        /// <summary>
        /// Read-only label shown under its category in the property grid; it is fixed for the class
        /// and depends on no setting.
        /// </summary>
        [Category("Zusätzliche Informationen"), DisplayName("Adaptername")]
        public override string AdapterName
        {
            get { return "S100 Adresse => SF VELTEVIK Umsätze"; }
        }

        [Browsable(false)]
        public bool NoComplementarySyncInfoOnInsert { get; set; }

        /// <summary>
        /// Holds the object returned by each ADD call in ProcessObject. After the per-record loop,
        /// RunProcess compares its count with the number of objects the final SAVE call returns,
        /// and a mismatch fails the action.
        /// </summary>
        [NonSerialized()]
        List<VeltevikObject> SubmittedObjects = new List<VeltevikObject>();

        /// <summary>
        /// Runs this instance.
        /// </summary>
        public override void RunProcess()
        {
            // Results gets one VeltevikJobResult per record, from conversion failures and from
            // ProcessObject. It is passed to FinishProcess even after a cancel or error, so every
            // result added before the failure still lands in the action's ID lists.
            List<VeltevikJobResult> Results = new List<VeltevikJobResult>();
            try
            {
                OnProgress(ProcessStatusTypes.STARTED);
                // Both connections are wired to OnMessage and to this process's
                // CancellationPending flag before any call is made to them. This way their
                // messages reach this process's log, and they can query the cancel flag.
                Source.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnMessage);
                Source.GetCancellationPending = new ReturnValueDelegate<bool>(() => CancellationPending);
                Target.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnMessage);
                Target.GetCancellationPending = new ReturnValueDelegate<bool>(() => CancellationPending);

                // The schema lookup ignores case. A missing schema aborts the run through the
                // generic catch, which marks the action failed.
                _SourceSchemaObject = Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObject.ToLower());
                _TargetSchemaObject = Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObject.ToLower());

                if (this.SourceSchemaObject == null)
                    throw new Exception("Das Quell-Schema fehlt.");
                if (this.TargetSchemaObject == null)
                    throw new Exception("Das Ziel-Schema fehlt.");

                // Cleared so that records held from an earlier call on this instance cannot leak
                // into this run. The AdHoc branch below replaces the list; the other branches
                // append to it with AddRangeUnique.
                this._AllRecords.Clear();

                OnMessage(MessageLevels.Feedback, "Synchronisierung wird gestartet.");
                OnMessage(MessageLevels.Debug, String.Concat("Prüfe Verbindung zu Sage 100."));
                // Validate returns the failure instead of throwing it. Rethrowing sends it to the
                // generic catch, so a source that fails validation fails the whole action before
                // any data is read.
                Exception ex = Source.Validate();
                if (ex != null)
                    throw ex;
                if (this.CancellationPending)
                    throw new VeltevikOperationCanceledException();
                // Rollback is rejected after validation, before the change version is read or any
                // record is loaded.
                if (this.Action.StartType == ActionStartTypes.Rollback)
                    throw new Exception("Eine Wiederherstellung für Produkte wird nicht unterstützt.");

                // The current change version is read before any data is loaded and is written back
                // as LAST_SYNCHRONIZATION_VERSION only in FinishProcess. The next incremental run
                // therefore asks for changes since the version seen at the start of this one.
                CURRENT_OL_VERSION = Source.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION);
                OnMessage(MessageLevels.Debug, "Aktuelle Datensatz-Version lautet: " + CURRENT_OL_VERSION);
                OnProgress(ProcessStatusTypes.GETDATA);
                switch (this.Action.StartType)
                {
                    // AdHoc assigns the list instead of merging into it. LoadAdhocData throws
                    // unless exactly one record matches.
                    case ActionStartTypes.AdHoc:
                        this._AllRecords = LoadAdhocData();
                        break;
                    case ActionStartTypes.Single:
                    case ActionStartTypes.Scheduled:
                        // A full load runs when forced or when no previous version is stored.
                        // Otherwise the planned IDs of the action are reloaded and merged, through
                        // AddRangeUnique, with the addresses changed since
                        // LAST_SYNCH_VERSION_PROCESS.
                        if (ForceNextRunInitial || ForceQueryAll || !LAST_SYNCH_VERSION_PROCESS.HasValue)
                        {
                            _AllRecords.AddRangeUnique(LoadAllData());
                        }
                        else
                        {
                            _AllRecords.AddRangeUnique(LoadPlannedData());
                            _AllRecords.AddRangeUnique(LoadChangedAddresses());
                        }
                        break;
                    // Both start types re-run records of the earlier action named by
                    // PREVIOUS_ACTION_ID: FailRepeat reloads its failed IDs, Successor its
                    // successful and warned IDs. A missing or non-positive ID, or an action that
                    // cannot be found, aborts the run.
                    case ActionStartTypes.Successor:
                    case ActionStartTypes.FailRepeat:
                        int ActionId = this.Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID);
                        if (ActionId <= 0)
                            throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
                        VeltevikAction PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(ActionId);
                        if (PreviousAction == null)
                            throw new Exception("Die zu wiederholende Aktion mit der ID '" + ActionId + "' wurde nicht gefunden.");
                        if (this.Action.StartType == ActionStartTypes.FailRepeat)
                            _AllRecords.AddRangeUnique(LoadFailedData(PreviousAction));
                        else
                            _AllRecords.AddRangeUnique(LoadSuccessfulData(PreviousAction));
                        break;
                }
                // Nothing below runs when no record was found. In that case the target connection
                // is never validated, and the run ends in FinishProcess with an empty result list.
                if (this.ProcessStatus.CountTotal > 0)
                {
                    OnMessage(MessageLevels.Debug, String.Concat("Prüfe Verbindung zu SF."));
                    ex = Target.Validate();
                    if (ex != null)
                        throw ex;
                    // The first ID column of every loaded record is saved as a planned ID before
                    // any processing. FinishProcess can then mark planned IDs that never got a
                    // result as failed.
                    this.Action.PlannedRecordIds.AddRangeUnique(_AllRecords.Select(o => new VeltevikParam("Adressen", o.IdColumns[0].Value)).ToList());
                    this.Server.SAVE_Action(this.Action);
                    if (this.ProcessStatus.CountTotal > 1)
                        OnMessage(MessageLevels.Feedback, "Es wurden " + this.ProcessStatus.CountTotal + " Datensätze gefunden.");
                    else
                        OnMessage(MessageLevels.Feedback, "Es wurde " + this.ProcessStatus.CountTotal + " Datensatz gefunden.");
                    OnProgress();
                    // Cancel checks sit between the phases, so a cancel requested while a call is
                    // running is acted on here only after that call returns.
                    if (this.CancellationPending)
                        throw new VeltevikOperationCanceledException();
                    // The DataTable round trip is needed only for conversion steps or a second
                    // filter, because both of these work on DataRows rather than on
                    // VeltevikObjects.
                    if (this.ConversionSteps.Count > 0 || !String.IsNullOrEmpty(this.SecondWhereClause))
                    {
                        List<VeltevikSchemaColumn> NewColumnsFromConverters = new List<VeltevikSchemaColumn>();
                        OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
                        this.OnProgress(ProcessStatusTypes.CONVERTDATA);
                        OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");
                        // The table is built from all columns of the source schema, so every
                        // record gets the same column layout whatever columns it carries itself.
                        DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(this.SourceSchemaObject));
                        // Records are added from last to first, so row 0 holds the last record:
                        // with records A, B, C the rows are C, B, A. The loops below depend on
                        // this reversed order. Walking backwards also keeps RemoveAt(i) from
                        // shifting records not yet visited.
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                            }
                            catch (VeltevikOperationAmbiguousLinkTypeException ex2)
                            {
                                // A record whose columns cannot be added is reported as failed
                                // with task number -1, added to _FailedRecords and removed from
                                // _AllRecords. It therefore gets no row and never reaches
                                // ProcessObject.
                                VeltevikJobResult DataResult = new VeltevikJobResult();
                                DataResult.Result = VeltevikJobResultTypes.Failed;
                                DataResult.SourceObject = _AllRecords[i];
                                DataResult.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + ((ex2.Message != null) ? ex2.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                Results.Add(DataResult);
                                _AllRecords.RemoveAt(i);
                            }
                            catch (Exception ex2)
                            {
                                // Unlike the branch above, this result carries a new object
                                // holding only the record's name and ID columns. That is enough
                                // for FinishProcess to file its ID as failed.
                                VeltevikJobResult DataResult = new VeltevikJobResult();
                                DataResult.Result = VeltevikJobResultTypes.Failed;
                                DataResult.SourceObject = new VeltevikObject(_AllRecords[i].Name);
                                if (_AllRecords[i].IdColumns.Count > 0)
                                    DataResult.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
                                DataResult.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + ((ex2.Message != null) ? ex2.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                Results.Add(DataResult);
                                _AllRecords.RemoveAt(i);
                            }
                        }
                        if (this.CancellationPending)
                            throw new VeltevikOperationCanceledException();
                        if (this.ConversionSteps.Count > 0)
                        {
                            // GetNewColumns is read before Run, so the extra columns the
                            // conversion steps produce can be added to each record before its row
                            // is copied back.
                            VeltevikDataConverter Converter = new VeltevikDataConverter(this.ConversionSteps);
                            NewColumnsFromConverters = Converter.GetNewColumns();
                            Converter.Data = SourceData;
                            Converter.Source = Source;
                            Converter.Target = Target;
                            Converter.LogMethod = new VoidDelegate<MessageLevels, string, VeltevikObject>(OnMessage);
                            OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");
                            Converter.Run();
                            if (this.CancellationPending)
                                throw new VeltevikOperationCanceledException();
                            OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");
                            // Row i-1 is paired with record Rows.Count-i to undo the reversed
                            // order. With three rows, i = 3 pairs record 0 with row 2, and i = 1
                            // pairs record 2 with row 0. Each record first gets the converter's
                            // new columns, so FillObjectByDataRow has a place for their values.
                            for (int i = SourceData.Rows.Count; i > 0; i--)
                            {
                                foreach (VeltevikSchemaColumn item in NewColumnsFromConverters)
                                    _AllRecords[SourceData.Rows.Count - i].Columns.Add(item.ToVeltevikColumn());
                                _AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
                            }

                        }
                        if (!String.IsNullOrEmpty(this.SecondWhereClause))
                        {
                            OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");
                            // Select applies SecondWhereClause, in DataTable expression syntax, to
                            // the possibly converted rows. Rows it does not return are dropped
                            // from _AllRecords and from the planned IDs, so FinishProcess does not
                            // count them as failed. The action is then saved again.
                            DataRow[] myRows = SourceData.Select(this.SecondWhereClause);
                            for (int i = 0; i < SourceData.Rows.Count; i++)
                            {
                                if (!myRows.Contains(SourceData.Rows[i]))
                                {
                                    // Row i belongs to record Rows.Count-1-i because of the
                                    // reversed fill. The planned entry is matched by the name
                                    // Adressen and the record's first ID value.
                                    int index = Action.PlannedRecordIds.FindIndex(item => item.Name == "Adressen" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value);
                                    if (index > -1)
                                        Action.PlannedRecordIds.RemoveAt(index);
                                    _AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
                                }
                            }
                            this.Server.SAVE_Action(this.Action);
                        }
                        // The table is only a working copy; the records now carry the converted
                        // values, so it is cleared and disposed here.
                        SourceData.Clear();
                        SourceData.Dispose();
                        if (this.ProcessStatus.CountTotal == 0)
                            OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                    }
                    else
                        OnMessage(MessageLevels.Debug, "Es wurde keine Transformation festgelegt.");
                    if (this.CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    // Each record is passed with its index as task number. The loop bound comes
                    // from ProcessStatus.CountTotal while the records come from _AllRecords, so
                    // the two counts must agree after the removals above.
                    this.OnProgress(ProcessStatusTypes.SETDATA);
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        VeltevikStartObjectProcess StartObject = new VeltevikStartObjectProcess(_AllRecords[i], TargetSchemaObject, i);
                        Results.Add(ProcessObject(StartObject));
                        if (this.CancellationPending)
                            throw new VeltevikOperationCanceledException();
                    }
                    // ProcessObject only sent each record with ADD; this SAVE call, with a null
                    // object, follows them. A returned count that differs from
                    // SubmittedObjects.Count fails the whole action, even where the individual
                    // results say Success.
                    if (Target.SetData(null, TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam("COMMAND", "SAVE"), new VeltevikParam("CLIENTNUMBER", ClientNumber) }).Count == SubmittedObjects.Count)
                    {
                        OnMessage(MessageLevels.Feedback, "Alle Datensätze wurde erfolgreich an Salesforce übertragen.");
                    }
                    else
                    {
                        OnMessage(MessageLevels.Error, "Es kam zu Fehlern bei der Übertragung an Salesforce. Prüfen Sie die Logfiles.");
                        this.Action.Status = ActionStatus.Failed;
                    }
                    OnMessage(MessageLevels.Debug, "Schreibvorgang ist abgeschlossen.");
                }
                else
                {
                    OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                }
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancel only sets the status here. FinishProcess then reports it and files
                // unprocessed planned IDs as failed.
                this.Action.Status = ActionStatus.Canceled;
            }
            catch (Exception ex)
            {
                // Any other exception, including a rethrown validation error, is logged without a
                // record and fails the action. FinishProcess still runs with the results gathered
                // so far.
                OnError(ex, null);
                this.Action.Status = ActionStatus.Failed;
            }
            // FinishProcess runs after every path through the try, and the target connection is
            // closed after it.
            FinishProcess(Results);
            Target.Close();
        }

        /// <summary>
        /// Builds one turnover object for a source address and sends it to the target. Exceptions
        /// become result types instead of propagating: Skipped counts as successful, Cancelled and
        /// Failed go to _FailedRecords, and Repeat goes to _RepeatRecords. The finally block writes
        /// the result's messages and error to the log under _locker.
        /// </summary>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            Exception myException = null;
            VeltevikObject SourceObject = StartObject.SourceObject;
            VeltevikObject TargetObject = null;
            VeltevikJobResult Result = new VeltevikJobResult();
            Result.Result = VeltevikJobResultTypes.None;
            Result.TaskNumber = StartObject.TaskNumber;
            Result.SourceObject = SourceObject;
            // Every record needs at least one ID column. These prefixes are built before the try,
            // so an indexing failure here escapes to RunProcess instead of becoming a result.
            string feedBackPre = String.Format("Adresse {0}", SourceObject.IdColumns[0].Value);
            string errorPre = String.Format("ProcessObject => Adresse {0}", SourceObject.IdColumns[0].Value);
            int? CurrentVersion = SourceObject.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION);

            // The record stays in _CurrentRecords only while it is being handled; the finally
            // block removes it on every path.
            _CurrentRecords.Add(SourceObject);
            this.OnProgress();
            try
            {
                #region proof

                if (this.CancellationPending)
                    throw new VeltevikOperationCanceledException();

                #endregion

                #region CreateSfObject

                // The where clause looks up the data mappings of a process that syncs the same
                // addresses to account. It must have the same source and target connection IDs,
                // source object adressen, target object account, and a ClientNumber read from that
                // process's XML. Only mappings whose source ID is this address are returned.
                string myAdresseId = SourceObject.IdColumns[0].Value.ToVeltevikString();
                StringBuilder myDataMappingWhereClause = new StringBuilder();
                myDataMappingWhereClause.Append("map_procid IN ");
                myDataMappingWhereClause.Append("(SELECT p.proc_id FROM Processes p ");
                myDataMappingWhereClause.Append(" WHERE ");
                myDataMappingWhereClause.Append("lower(p.proc_targetobject) = 'account' AND ");
                myDataMappingWhereClause.Append("lower(p.proc_sourceobject) = 'adressen' AND ");
                myDataMappingWhereClause.Append("p.proc_sourceid = " + SourceConnectionId + " AND ");
                myDataMappingWhereClause.Append("p.proc_targetid = " + TargetConnectionId + " AND ");
                myDataMappingWhereClause.Append("p.proc_xml.value('(/ProcessBase//ClientNumber/node())[1]', 'nvarchar(50)') = " + ClientNumber + ") AND ");
                // Single quotes in the address ID are doubled so the value stays inside the SQL
                // string literal; a null ID becomes an empty string.
                myDataMappingWhereClause.Append("map_sourceid = '" + (myAdresseId ?? String.Empty).Replace("'", "''") + "'");
                List<VeltevikDataMapping> myLocalMappings = VeltevikDatabaseWrapper.Instance.GetDataMapping(myDataMappingWhereClause.ToString());

                TargetObject = new VeltevikObject(this.TargetSchemaObject.Name);
                // With at least one mapping, the target record ID of the first mapping becomes
                // Account__c, and the address ID goes into a client-specific field. With
                // ClientNumber 2, for example, that field is veltevik_refid2__c. The target ID
                // column is added with an empty value to both IdColumns and Columns.
                if (myLocalMappings.Count > 0)
                {
                    TargetObject.IdColumns.Add(new VeltevikColumn(this.TargetSchemaObject.IdColumns[0].Name, ColumnTypes.String, String.Empty, true));
                    TargetObject.Columns.Add(new VeltevikColumn(this.TargetSchemaObject.IdColumns[0].Name, ColumnTypes.String, String.Empty, true));
                    TargetObject.Columns.Add(new VeltevikColumn("Account__c", ColumnTypes.String, myLocalMappings[0].TargetRecordId, true));
                    TargetObject.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber + "__c", ColumnTypes.String, myAdresseId, true));
                }
                else
                {
                    // An address without an account mapping is logged as an error but ends as
                    // Skipped. The catch below also adds it to _SuccessfulRecords, so it is not
                    // retried as a failure.
                    OnMessage(MessageLevels.Error, "Es konnte keine Salesforce ID für die Adresse aus den Mappings ermittelt werden.");
                    throw new VeltevikOperationSkippedException("Es konnte keine Salesforce ID für die Adresse aus den Mappings ermittelt werden.");
                }

                #endregion

                if (this.CancellationPending)
                    throw new VeltevikOperationCanceledException();

                DateTime TimeStamp = DateTime.Now;

                if (TargetObject != null)
                {

                    if (this.CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    // The configured field mappings fill the remaining target columns from the
                    // source record, on top of the columns set above.
                    TargetObject = VeltevikUtils.FillObjectByMapping(this.TargetSchemaObject, (VeltevikObject)TargetObject, SourceObject, Mappings);

                    #region proof

                    if (this.CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    #endregion

                    // The first object returned by the ADD call is kept in SubmittedObjects for
                    // the SAVE count check in RunProcess. If the returned list is empty, indexing
                    // it throws and the generic catch files the record as failed.
                    TargetObject = Target.SetData(TargetObject, this.TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam("COMMAND", "ADD"), new VeltevikParam("CLIENTNUMBER", ClientNumber) })[0];
                    SubmittedObjects.Add(TargetObject);
                    Result.Messages.Add(new VeltevikMessageDebugInfo(feedBackPre + " wurde an Connection übergeben."));
                }

                // Any message at Warning or a lower enum level turns the result into Warnings.
                // FinishProcess files such records under WarnedRecordIds instead of
                // SuccessfullRecordIds.
                if (Result.Messages.Count(m => m.Level <= MessageLevels.Warning) > 0)
                    Result.Result = VeltevikJobResultTypes.Warnings;
                else
                    Result.Result = VeltevikJobResultTypes.Success;

                if (myException != null)
                    throw myException;

                this._SuccessfulRecords.Add(SourceObject);
                Result.Messages.Add(new VeltevikMessageFeedback(feedBackPre + " wurde erfolgreich synchronisiert."));
            }
            catch (VeltevikOperationSkippedException)
            {
                // Skipped records are added to _SuccessfulRecords, while FinishProcess files their
                // IDs under SkippedRecordIds.
                Result.Result = VeltevikJobResultTypes.Skipped;
                this._SuccessfulRecords.Add(SourceObject);
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancel inside one record fails only that record here; the cancel check that
                // RunProcess makes after the call then stops the loop.
                Result.Result = VeltevikJobResultTypes.Cancelled;
                this._FailedRecords.Add(SourceObject);
                Result.Messages.Add(new VeltevikMessageDebugInfo(feedBackPre + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (VeltevikOperationAmbiguousLinkTypeException ex)
            {
                Result.Result = VeltevikJobResultTypes.Failed;
                this._FailedRecords.Add(SourceObject);
                Result.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + ((ex.Message != null) ? ex.Message : "")));
            }
            catch (VeltevikOperationRepeatException)
            {
                // A repeat request files the record in _RepeatRecords, and FinishProcess gives its
                // ID a name passed through SetRepeatCount.
                Result.Result = VeltevikJobResultTypes.Repeat;
                this._RepeatRecords.Add(SourceObject);
            }
            catch (Exception ex)
            {
                // Other errors are wrapped with the address prefix, so the log shows which record
                // failed.
                Result.Result = VeltevikJobResultTypes.Failed;
                this._FailedRecords.Add(SourceObject);
                Result.Error = new Exception(errorPre + ":", ex);
            }
            finally
            {
                this.OnProgress();
                _CurrentRecords.Remove(SourceObject);
                // Messages are collected in the result during processing and written only here,
                // under _locker, once the outcome is settled.
                lock (_locker)
                {
                    foreach (VeltevikMessage myMessage in Result.Messages)
                        OnMessage(myMessage.Level, myMessage.Message, Result.SourceObject);
                    if (Result.Error != null)
                        OnError(Result.Error, Result.SourceObject);
                }
            }
            return Result;
        }

        /// <summary>
        /// Turns the per-record results into the action's ID lists, derives the final status,
        /// stores the change version when the outcome allows it and schedules follow-up actions.
        /// The order matters: the status decides the version update and the error handling, and the
        /// next own action must exist before failed IDs can be passed to it.
        /// </summary>
        private void FinishProcess(List<VeltevikJobResult> results)
        {
            // Each entry is named Adressen and carries the record's first ID value. Cancelled
            // results are filed together with Failed ones.
            this.Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList());
            this.Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList());
            this.Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList());
            this.Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Cancelled | r.Result == VeltevikJobResultTypes.Failed).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList());
            this.Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r =>
            {
                // This looks in the process's own RepeatRecordIds, not in Action.RepeatRecordIds.
                // When it holds an entry with the same ID, SetRepeatCount is applied to that
                // entry's name; otherwise it is applied to Adressen.
                VeltevikParam RepeatParam = RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString());
                if (RepeatParam != null)
                    return new VeltevikParam(VeltevikUtils.SetRepeatCount(RepeatParam.Name), r.SourceObject.IdColumns[0].Value);
                else
                    return new VeltevikParam(VeltevikUtils.SetRepeatCount("Adressen"), r.SourceObject.IdColumns[0].Value);
            }).ToList());
            // Planned IDs that got no result are exactly the records that were never processed,
            // for example after a cancel or a global error. The next lines mark them as failed.
            VeltevikUtils.RemoveFromList(this.Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList());
            this.Action.FailedRecordIds.AddRangeUnique(this.Action.PlannedRecordIds);
            this.Action.PlannedRecordIds.Clear();
            // NoRepeatWithFaultTolerance marks a failure that left no failed IDs at all. It blocks
            // the version update and forces REPEAT_ALL below.
            bool NoRepeatWithFaultTolerance = false;
            // The status is chosen by priority: canceled, then failed or any failed ID, then
            // warnings, then repeats, then success. For example, two warned IDs and one failed ID
            // give Failed, not Complete.
            if (this.Action.Status == ActionStatus.Canceled)
            {
                OnError(new Exception("Abbruch durch Benutzer"), null);
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (this.Action.Status == ActionStatus.Failed | this.Action.FailedRecordIds.Count > 0)
            {
                this.Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                // Leftover planned IDs were already moved into FailedRecordIds, so this count is
                // zero only when the run failed before any planned ID was recorded, or when none
                // were planned.
                if (this.Action.FailedRecordIds.Count <= 0)
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.");
                    NoRepeatWithFaultTolerance = true;
                }
                else
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + this.Action.FailedRecordIds.Count + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + this.ErrorAction + "' angewendet.");
            }
            else if (this.Action.WarnedRecordIds.Count > 0)
            {
                this.Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + this.Action.WarnedRecordIds.Count + " Warnung(en) abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE);
            }
            else if (this.Action.RepeatRecordIds.Count > 0)
            {
                this.Action.Status = ActionStatus.Complete;
                if (this.Action.RepeatRecordIds.Count == 1)
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + this.Action.RepeatRecordIds.Count + " Umsatzdaten wurde nicht übertragen und wird mit dem nächsten geplanten Lauf wiederholt.");
                else
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + this.Action.RepeatRecordIds.Count + " Umsatzdaten wurden nicht übertragen und werden mit dem nächsten geplanten Lauf wiederholt.");
                OnProgress(ProcessStatusTypes.DONE);
            }
            else
            {
                this.Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde erfolgreich abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE);
            }
            // The process status is copied into the action before saving, so the stored action
            // holds the final counts.
            this.Action.ProcessStatus = this.ProcessStatus;
            this.Server.SAVE_Action(this.Action);
            // The change version is not stored after a cancel, after a failure under REPEAT_ALL,
            // or after a global error, and only Single and Scheduled runs store it, since AdHoc
            // and repeat runs load only chosen records. A failed scheduled run under another error
            // action still advances the version, and its failed IDs are left to that error action.
            if (this.Action.Status != ActionStatus.Canceled && (this.Action.Status == ActionStatus.Complete || this.ErrorAction != ErrorActions.REPEAT_ALL))
            {
                if (!NoRepeatWithFaultTolerance)
                {
                    if (this.Action.StartType == ActionStartTypes.Single || this.Action.StartType == ActionStartTypes.Scheduled)
                    {
                        this.SetParam<int>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, CURRENT_OL_VERSION);
                        Server.SAVE_ProcessParams(this);
                    }
                }
            }
            // After a global error, setting ErrorAction to REPEAT_ALL makes the switch below take
            // neither of its cases, and it also blocks the post process.
            if (NoRepeatWithFaultTolerance)
                ErrorAction = ErrorActions.REPEAT_ALL;

            // The action returned here is saved only at the end, after the repeat link and
            // QUERY_NEXT have been added to it. When repeat IDs exist, it gets this action's ID as
            // PREVIOUS_ACTION_ID.
            VeltevikAction NextOwnAction = FindOrCreateNextOwnAction();
            if (NextOwnAction != null && this.Action.RepeatRecordIds.Count > 0)
                NextOwnAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), this.Action.ID);

            if (this.Action.Status == ActionStatus.Failed)
            {
                switch (ErrorAction)
                {
                    // REPEAT_DIFFERENCES saves a separate error action that points at this action
                    // through PREVIOUS_ACTION_ID.
                    case ErrorActions.REPEAT_DIFFERENCES:
                        VeltevikAction NextErrorAction = FindOrCreateNextErrorAction(false);
                        if (NextErrorAction != null)
                        {
                            NextErrorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, this.Action.ID);
                            Server.SAVE_Action(NextErrorAction);
                        }
                        break;
                    // QUERY_NEXT adds the failed IDs to the planned IDs of the next own action,
                    // which LoadPlannedData reloads on that run. Without a next action it warns
                    // and falls back to FindOrCreateNextErrorAction(true).
                    case ErrorActions.QUERY_NEXT:
                        if (NextOwnAction != null)
                            NextOwnAction.PlannedRecordIds.AddRangeUnique(this.Action.FailedRecordIds);
                        else
                        {
                            OnMessage(MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.");
                            VeltevikAction NextPeriodErrorAction = FindOrCreateNextErrorAction(true);
                            if (NextPeriodErrorAction != null)
                            {
                                NextPeriodErrorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, this.Action.ID);
                                Server.SAVE_Action(NextPeriodErrorAction);
                            }
                            else
                                OnMessage(MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.");
                        }
                        break;
                }
            }
            if (NextOwnAction != null)
            {
                Server.SAVE_Action(NextOwnAction);
            }
            // The successor process is queued unless the run failed under REPEAT_ALL. When
            // PostProcessOnlyOnAdhoc is set, it is queued only after AdHoc or Successor runs. It
            // is scheduled one minute from now as a Successor action carrying this action's start
            // type and ID.
            if (this.Action.Status != ActionStatus.Failed || this.ErrorAction != ErrorActions.REPEAT_ALL)
            {
                if (!this.PostProcessOnlyOnAdhoc || this.Action.StartType == ActionStartTypes.AdHoc || this.Action.StartType == ActionStartTypes.Successor)
                    if ((PostProcess != null))
                    {
                        ProcessBase NextProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(PostProcess.ID);
                        if (NextProcess != null)
                        {
                            VeltevikAction NextAction = new VeltevikAction();
                            NextAction.ProcessId = NextProcess.ID;
                            NextAction.StartType = ActionStartTypes.Successor;
                            NextAction.SetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), this.Action.StartType);
                            NextAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), this.Action.ID);
                            NextAction.ExecuteDate = DateTime.Now.AddMinutes(1);
                            // This checks the next process's constraint and copies its
                            // ServerGuid.
                            if (NextProcess.ServerConstraint != null)
                                NextAction.ServerGuid = NextProcess.ServerConstraint.ServerGuid;
                            Server.SAVE_Action(NextAction);
                            OnMessage(MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.");
                        }
                    }
            }
        }

        /// <summary>
        /// Reloads the records listed in this action's planned IDs whose name is adressen, in any
        /// case, querying the source ten IDs at a time with OR-joined Adresse filters. For example,
        /// 23 IDs give batches of 10, 10 and 3, and the filters are stored on the action under
        /// GETDATA_WHERE suffixed with 1, 2 and 3. The process WhereClause is not applied here.
        /// </summary>
        private List<VeltevikObject> LoadPlannedData()
        {
            List<VeltevikObject> List = new List<VeltevikObject>();
            if (this.Action.PlannedRecordIds != null && this.Action.PlannedRecordIds.Count > 0)
            {
                List<int> PlannedIds = new List<int>();
                this.Action.PlannedRecordIds.ForEach(o =>
                {
                    if (o.Name != null)
                        if (o.Name.ToLower() == "adressen")
                            PlannedIds.Add(o.Value.ToVeltevikString().ToInt());
                });
                // i is the batch size and shrinks to the remaining count for the last batch; i2
                // numbers the batches for the parameter names.
                int i = 10;
                int i2 = 0;
                while (PlannedIds.Count > 0)
                {
                    i2 = i2 + 1;

                    String myWhereClause = "";
                    if (PlannedIds.Count < i)
                        i = PlannedIds.Count;
                    for (int j = 0; j < i; j++)
                    {
                        myWhereClause = myWhereClause.AddOrWhereClause("Adresse eq '" + PlannedIds[j] + "'");
                    }

                    VeltevikParam Filter = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause);
                    List.AddRange(this.Source.GetData(this.SourceSchemaObject, new List<VeltevikParam>() { Filter }));
                    this.Action.SetParam(DefaultParamNames.GETDATA_WHERE + i2.ToString(), Filter.Value.ToString());
                    // The IDs just queried are removed from the front, walking backwards so each
                    // RemoveAt index stays valid.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        PlannedIds.RemoveAt(j);
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// Uses the same batching as LoadPlannedData, but over the failed IDs of the previous
        /// action; the filters are still stored on the current action.
        /// </summary>
        private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> List = new List<VeltevikObject>();
            if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
            {
                List<int> FailedIds = new List<int>();
                PreviousAction.FailedRecordIds.ForEach(o =>
                {
                    if (o.Name != null)
                        if (o.Name.ToLower() == "adressen")
                            FailedIds.Add(o.Value.ToVeltevikString().ToInt());
                });
                int i = 10;
                int i2 = 0;
                while (FailedIds.Count > 0)
                {
                    i2 = i2 + 1;

                    String myWhereClause = "";
                    if (FailedIds.Count < i)
                        i = FailedIds.Count;
                    for (int j = 0; j < i; j++)
                    {
                        myWhereClause = myWhereClause.AddOrWhereClause("Adresse eq '" + FailedIds[j] + "'");
                    }

                    VeltevikParam Filter = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause);
                    List.AddRange(this.Source.GetData(this.SourceSchemaObject, new List<VeltevikParam>() { Filter }));
                    this.Action.SetParam(DefaultParamNames.GETDATA_WHERE + i2.ToString(), Filter.Value.ToString());
                    for (int j = i - 1; j >= 0; j--)
                    {
                        FailedIds.RemoveAt(j);
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// Successful and warned IDs of the previous action are merged first, so a Successor run
        /// reloads both. Each batch is ANDed with the process WhereClause, so records that no
        /// longer match it are left out.
        /// </summary>
        private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> List = new List<VeltevikObject>();
            List<VeltevikParam> MyIds = new List<VeltevikParam>();
            if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
                MyIds.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
            if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
                MyIds.AddRangeUnique(PreviousAction.WarnedRecordIds);
            if (MyIds.Count > 0)
            {
                List<int> SuccessfulIds = new List<int>();
                MyIds.ForEach(o =>
                {
                    if (o.Name != null)
                        if (o.Name.ToLower() == "adressen")
                            SuccessfulIds.Add(o.Value.ToVeltevikString().ToInt());
                });
                int i = 10;
                int i2 = 0;
                while (SuccessfulIds.Count > 0)
                {
                    i2 = i2 + 1;

                    String myWhereClause = "";
                    if (SuccessfulIds.Count < i)
                        i = SuccessfulIds.Count;
                    for (int j = 0; j < i; j++)
                    {
                        myWhereClause = myWhereClause.AddOrWhereClause("Adresse eq '" + SuccessfulIds[j] + "'");
                    }

                    VeltevikParam Filter = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause(myWhereClause));
                    List.AddRange(this.Source.GetData(this.SourceSchemaObject, new List<VeltevikParam>() { Filter }));
                    this.Action.SetParam(DefaultParamNames.GETDATA_WHERE + i2.ToString(), Filter.Value.ToString());
                    for (int j = i - 1; j >= 0; j--)
                    {
                        SuccessfulIds.RemoveAt(j);
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// The ad hoc action names its record in a parameter called adressen. A value containing
        /// |:| is parsed into column and value pairs that are ANDed together; any other value is
        /// taken as an Adresse ID. The filter is combined with WhereClause, stored on the action,
        /// and must return exactly one record, so zero or several matches both abort the run.
        /// </summary>
        private List<VeltevikObject> LoadAdhocData()
        {
            OnMessage(MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.");
            List<VeltevikObject> List = new List<VeltevikObject>();
            VeltevikParam ActionRecordId = Action.Params.Find(a => a.Name.ToLower() == "adressen");
            if (ActionRecordId == null || String.IsNullOrEmpty(ActionRecordId.Value.ToVeltevikString()))
                throw new Exception("Der Startparameter 'adressen' wurde nicht im Actiondatensatz gefunden.");
            string myWhereClause = String.Empty;
            if (ActionRecordId.Value.ToVeltevikString().Contains("|:|"))
            {
                List<VeltevikColumn> MyPairs = VeltevikUtils.StringToColumnList(ActionRecordId.Value.ToVeltevikString());
                if (MyPairs.Count == 0)
                    throw new Exception("Der Startparameter '" + ActionRecordId.Value.ToVeltevikString() + "' ist ungültig.");
                MyPairs.ForEach(c => myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString() + "'"));
            }
            else
                myWhereClause = "Adresse eq '" + ActionRecordId.Value.ToVeltevikString() + "'";
            List<VeltevikObject> Result = this.Source.GetData(this.SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause(myWhereClause)) });
            this.Action.SetParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause.AddAndWhereClause(myWhereClause));
            if (Result.Count == 1)
                List.Add(Result[0]);
            else
                throw new Exception("Der Datensatz mit der Id " + ActionRecordId.Value.ToVeltevikString() + " wurde nicht gefunden.");
            return List;
        }

        /// <summary>
        /// Loads every source record that passes WhereClause, and appends the filter to
        /// Action.Params so the saved action holds the query used.
        /// </summary>
        private List<VeltevikObject> LoadAllData()
        {
            OnMessage(MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.");
            var Filter = new List<VeltevikParam>();
            Filter.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause));
            Action.Params.AddRange(Filter);
            return this.Source.GetData(this.SourceSchemaObject, Filter);
        }

        /// <summary>
        /// Returns the addresses changed since LAST_SYNCH_VERSION_PROCESS, plus addresses whose
        /// Kontokorrent changed since then. For each changed Kontokorrent, an address already in
        /// the list only has its change version raised. Any other address is loaded by ID under
        /// WhereClause and added only if its own Kontokorrent group contains that Kontokorrent's
        /// ID.
        /// </summary>
        private List<VeltevikObject> LoadChangedAddresses()
        {
            List<VeltevikObject> List = new List<VeltevikObject>();
            OnMessage(MessageLevels.Feedback, "Lade geänderte Datensätze seit Version: " + LAST_SYNCH_VERSION_PROCESS);
            var Filter = new List<VeltevikParam>();
            // RunProcess calls this only when LAST_SYNCH_VERSION_PROCESS has a value, because
            // otherwise it takes the full load; .Value would throw on null.
            Filter.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));
            if (!String.IsNullOrEmpty(this.WhereClause))
                Filter.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, this.WhereClause));
            List = this.Source.GetData(this.SourceSchemaObject, Filter);
            Action.Params.AddRange(Filter);
            if (List.Count == 1)
                OnMessage(MessageLevels.Feedback, "Es wurde " + List.Count + " Datensatz gefunden, der sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert hat.");
            else
                OnMessage(MessageLevels.Feedback, "Es wurden " + List.Count + " Datensätze gefunden, die sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert haben.");
            List<VeltevikObject> ChangedKontokorrents = LoadChangedKontokorrents();
            SortedList<int, VeltevikObject> ManualLoadedAddresses = new SortedList<int, VeltevikObject>();
            foreach (VeltevikObject Kontokorrent in ChangedKontokorrents)
            {
                int KontoAdresseId = 0;
                if (this.CancellationPending)
                    throw new VeltevikOperationCanceledException();

                // Every changed Kontokorrent must carry an adresse column with a value and a
                // non-zero change version. Either gap aborts the whole load instead of skipping
                // one entry.
                VeltevikColumn MyAddresseColumn = Kontokorrent.Columns.Find(c => c.Name.ToLower() == "adresse");
                if (MyAddresseColumn == null || !MyAddresseColumn.HasValue)
                    throw new Exception("In den Kontokorrent-Objekten ist keine Adressspalte vorhanden.");

                // The cast unboxes, so the column value must be a boxed int; any other numeric
                // type throws InvalidCastException. The same holds for the address IDs compared
                // below.
                KontoAdresseId = (int)MyAddresseColumn.Value;

                if (Kontokorrent.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION) == 0)
                    throw new Exception("In den Kontokorrenten wird keine Versionnummer zurückgeliefert.");
                else
                    Kontokorrent.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION);

                VeltevikObject MyAdresse = null;

                MyAdresse = List.Find(addr => (int)addr.IdColumns[0].Value == KontoAdresseId);

                if (MyAdresse != null)
                {
                    // For example, address version 40 and Kontokorrent version 55 give 55; a lower
                    // Kontokorrent version leaves the address unchanged.
                    if (Kontokorrent.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION) > MyAdresse.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION))
                        MyAdresse.SetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION, Kontokorrent.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION));
                }
                else
                {
                    // ManualLoadedAddresses caches addresses fetched here, keyed by ID. An address
                    // added to List is found by List.Find next time, so the cache is hit only for
                    // an address loaded earlier whose group did not contain that earlier
                    // Kontokorrent.
                    if (ManualLoadedAddresses.Keys.Contains(KontoAdresseId))
                    {
                        MyAdresse = ManualLoadedAddresses[KontoAdresseId];
                    }
                    else
                    {
                        String myIdFilter = "Adresse eq " + "'" + KontoAdresseId + "'";
                        myIdFilter = myIdFilter.AddAndWhereClause(this.WhereClause);
                        OnMessage(MessageLevels.Debug, "Suche Adresse des geänderten Kontokorrentes mit folgender WhereClause: '" + myIdFilter + "'");
                        List<VeltevikObject> AddressObjects = this.Source.GetData(this.SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myIdFilter) });
                        int AddressCount = AddressObjects.Count;
                        // No match means the address is absent or excluded by WhereClause, and the
                        // Kontokorrent is ignored. More than one match aborts the load.
                        if (AddressCount == 0)
                            continue;
                        else if (AddressCount == 1)
                        {
                            MyAdresse = AddressObjects[0];
                            ManualLoadedAddresses.Add(KontoAdresseId, MyAdresse);
                        }
                        else
                            throw new Exception("Die Adresse mit der Id '" + KontoAdresseId + "' wurde mehrfach gefunden.");
                    }
                    // The address is added only when one of its own Kontokorrent objects has the
                    // changed Kontokorrent's ID, compared as lowercase strings. It then takes that
                    // Kontokorrent's version outright, not the larger of the two.
                    List<VeltevikObject> AdresseKontokorrents = FindAllKontokorrentsFromAddress(MyAdresse);
                    foreach (VeltevikObject AdresseKontokorrent in AdresseKontokorrents)
                    {
                        if (AdresseKontokorrent.IdColumns[0].Value.ToVeltevikString().ToLower() == Kontokorrent.IdColumns[0].Value.ToVeltevikString().ToLower())
                        {
                            OnMessage(MessageLevels.Debug, "Die Adresse '" + KontoAdresseId + "' wude als geändert identifiziert, da sich das dazugehörige Kontokorrent '" + Kontokorrent.IdColumns[0].Value + "' geändert hat.");
                            MyAdresse.SetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION, Kontokorrent.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION));
                            List.Add(MyAdresse);
                            break;
                        }
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// Queries the schema object of the source schema's kontokorrent group for entries changed
        /// since LAST_SYNCH_VERSION_PROCESS. Without that group it warns and returns an empty list,
        /// so only direct address changes are found.
        /// </summary>
        private List<VeltevikObject> LoadChangedKontokorrents()
        {
            List<VeltevikObject> List = new List<VeltevikObject>();

            var Filter = new List<VeltevikParam>();
            Filter.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));

            VeltevikSchemaObjectGroup SourceKontokorrentGroup = SourceSchemaObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent");
            if (SourceKontokorrentGroup != null)
            {
                List = this.Source.GetData(SourceKontokorrentGroup.SchemaObject, Filter);
            }
            else
                OnMessage(MessageLevels.Warning, "Die Beschreibung Ihrer Daten enthielt keine Definition für Kontokorrente. Adressen werden hier deshalb nicht als geändert erkannt, wenn sich ausschließlich deren Kontokorrent geändert hat.");

            return List;
        }

        /// <summary>
        /// Reads the Kontokorrent objects nested in a loaded address's kontokorrent object group,
        /// found without regard to case. It queries nothing and returns an empty list when the
        /// group is missing or holds no objects.
        /// </summary>
        private List<VeltevikObject> FindAllKontokorrentsFromAddress(VeltevikObject AdresseObject)
        {
            List<VeltevikObject> List = new List<VeltevikObject>();
            VeltevikObjectGroup SourceKontokorrentObjectGroup = AdresseObject.ObjectGroups.Find(og => og.Name.ToLower() == "kontokorrent");
            if (SourceKontokorrentObjectGroup != null)
            {
                if (SourceKontokorrentObjectGroup.Objects != null && SourceKontokorrentObjectGroup.Objects.Count > 0)
                    List.AddRange(SourceKontokorrentObjectGroup.Objects);
            }
            return List;
        }
    }
}
