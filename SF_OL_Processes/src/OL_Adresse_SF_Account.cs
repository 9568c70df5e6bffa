/*
 * Synchronizes address records read from the OL source connection into account records on the SF
 * target connection, one process run at a time. RunProcess chooses which records to load by the
 * action's start type (ad hoc, scheduled or single, fail repeat, successor or rollback). When
 * conversion steps or a second filter are configured, it pushes the records through a DataTable,
 * then passes each record to ProcessObject. ProcessObject resolves or builds the data mapping
 * through FindOrCreateDataMapping, checks versions and dates for conflicts, writes the target and
 * advances the mappings. FinishProcess then files the collected results on the action, sets its
 * status, decides whether the process's last synchronized version moves forward and queues
 * follow-up actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using VELTEVIK.Common;
using VELTEVIK.DataConversion;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.Exceptions;


namespace SF_OL_Processes
{
    /// <summary>
    /// Serializable lets the configured process be serialized with its settings, and
    /// DefaultProperty points property grids at Name, which the constructor sets to the display
    /// label.
    /// </summary>
    [Serializable]
    [DefaultProperty("Name")]

    public class OL_Adresse_SF_Account : OL_SF
    {
        #region Constructors

        /// <summary>
        /// Overrides the base adapter name with a fixed label; the getter returns the same constant
        /// every time, so it is not a setting that varies per instance.
        /// </summary>
        [Category("Zusätzliche Informationen"), DisplayName("Adaptername")]
        public override string AdapterName
        {
            get { return "S100 Adresse => SF Account"; }
        }

 	    /// <summary>
 	    /// Presets the identity of the process. SourceObject and TargetObject are the schema object
 	    /// names that RunProcess later looks up case-insensitively on each connection. The
 	    /// connection types fix which side is read and which is written, and InternalName starts
 	    /// empty.
 	    /// </summary>
 	    public OL_Adresse_SF_Account() : base()
        {
            InternalName = "";
            Name = "OL Adresse nach SF Account";
            SourceObject = "adressen";
            TargetObject = "account";
            DialogInfo = "Das verfügbare Kontokorrent wird in den Verbindungseinstellungen konfiguriert.";
            SourceType = ConnectionTypes.OL;
            TargetType = ConnectionTypes.SF;
        }
        #endregion


        #region Zusätzliche Methoden
        
        /// <summary>
        /// Run this process
        /// </summary>
        public override void RunProcess()
        {
            // Collects one result per record from every path of the run, including records dropped
            // while the DataTable is built and the result of a rollback. It is handed to
            // FinishProcess or FinishProcessRollback after the try block, so results gathered
            // before an exception are still recorded.
            List<VeltevikJobResult> jobResults = new List<VeltevikJobResult>();
            

            try
            {
                OnProgress(ProcessStatusTypes.STARTED);

                // Set LogMethods
                Source.LogMethod = OnMessage;
                // Both connections report through this process's message handler and poll the same
                // cancellation delegate, so a cancel request is seen inside connection calls as
                // well as by the checks in this method.
                Source.GetCancellationPending = GetCancellationPending;
                Target.LogMethod = OnMessage;
                Target.GetCancellationPending = GetCancellationPending;
                

                // Stays -1 unless a delta, fail-repeat or successor run reads a previous action
                // id; a parameter value of 0 or below means there is no predecessor.
                int RepeatId = -1;
                
                // Schema objects are matched by lower-cased name, so 'Adressen' and 'adressen' are
                // equal. If either lookup finds nothing, the run stops with an exception before
                // any data is read.
                _SourceSchemaObject = Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObject.ToLower());
                _TargetSchemaObject = Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObject.ToLower());


                if (SourceSchemaObject == null)
                    throw new Exception("Das Quell-Schema fehlt.");
                if (TargetSchemaObject == null)
                    throw new Exception("Das Ziel-Schema fehlt.");

                // Quellratens löschen
                _AllRecords.Clear();

                // _AllRecords was emptied just above, so only records loaded by the branches below
                // reach the conversion and write steps.
                OnMessage(MessageLevels.Feedback, "Synchronisierung wird gestartet.");
                OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.");
                // Only the source is validated at this point. The target is validated later, and
                // only when at least one record was found, so a run that finds nothing ends
                // without a target check.
                Exception error = Source.Validate();
                if (error != null)
                    throw error;
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                int RollBackDataId;
                List<VeltevikIntData> IntDatas;
                // A rollback run restores one stored snapshot. ROLLBACK_INTDATA_ID names the
                // stored data, and RollBackObject writes it back only when exactly one entry
                // matches. The rollback exception is thrown in every case, even when the id is 0
                // or nothing was found. That jumps to the catch that marks the action Complete,
                // and FinishProcessRollback runs instead of FinishProcess.
                if (Action.StartType == ActionStartTypes.Rollback)
                {
                    // Mit RollBack werden bereits übertragene Datensätze zurückgerollt
                    RollBackDataId = Action.GetParam<int>(DefaultParamNames.ROLLBACK_INTDATA_ID,0);
                    if (RollBackDataId > 0)
                    {
                        OnProgress(ProcessStatusTypes.GETDATA);
                        IntDatas = VeltevikDatabaseWrapper.Instance.GetIntData("data_id = " + RollBackDataId);
                        if (IntDatas.Count == 1)
                        {
                            OnProgress(ProcessStatusTypes.SETDATA);
                            jobResults.Add(RollBackObject(IntDatas[0]));
                        }
                    }
                    throw new VeltevikOperationRollbackException();
                }

                //Finde die letzte Version.
                //Wird benötigt, um die Synchversionen aller Datensätze zu aktualisieren.
                CURRENT_OL_VERSION = Source.GetParam<int>(VELTEVIK.Types.DefaultParamNames.SYS_CHANGE_VERSION, 0);

                // CURRENT_OL_VERSION is read before any records are loaded. FinishProcess stores
                // it as the process's last synchronized version after a qualifying run.
                // ProcessObject and RollBackObject fall back to it when a record or mapping has no
                // version of its own.
                OnMessage(MessageLevels.Debug, "Aktuelle Datensatz-Version lautet: " + CURRENT_OL_VERSION);
                OnProgress(ProcessStatusTypes.GETDATA);

                // Nach Start-Art die Datensatze finden
                switch (Action.StartType)
                {
                    // An ad hoc start loads the single record named by the action's 'adressen'
                    // parameter; LoadAdhocData throws unless exactly one record matches.
                    case ActionStartTypes.AdHoc:
                        _AllRecords = LoadAdhocData();
                        break;

                    // Scheduled and single starts do a full load when forced or when the process
                    // has no stored last synchronized version; otherwise they do a delta load. In
                    // the delta branch LAST_SYNCH_VERSION_PROCESS is therefore non-null, which
                    // lets LoadChangedData and its helpers read .Value directly.
                    case ActionStartTypes.Scheduled:
                    case ActionStartTypes.Single:
                        if (ForceNextRunInitial || ForceQueryAll || LAST_SYNCH_VERSION_PROCESS == null)
                            //Starte einen INITIAL-Lauf
                            _AllRecords.AddRangeUnique(LoadAllData());
                        else
                        {
                            // Starte einen DELTA-Lauf
                            // auf jeden Fall, die WiderholungsDatensätze laden
                            RepeatId = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                            // In a delta run a missing or zero PREVIOUS_ACTION_ID just skips the
                            // repeat load, whereas the fail-repeat branch below treats it as an
                            // error. The repeat, planned and changed loads are merged into
                            // _AllRecords in that order through AddRangeUnique.
                            if (RepeatId > 0)
                            {
                                VeltevikAction PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(RepeatId);
                                if (PreviousAction != null)
                                {
                                    _AllRecords.AddRangeUnique(LoadRepeatData(PreviousAction));
                                }
                            }
                            // die geplanten Datensätze laden
                            _AllRecords.AddRangeUnique(LoadPlannedData());

                            // dann die neuer und geänderten Datensätze laden
                            _AllRecords.AddRangeUnique(LoadChangedData());
                        }
                        break;

                    // Both start types need a predecessor action and throw when its id is missing
                    // or unknown. FailRepeat reloads the predecessor's failed ids. Successor
                    // reloads its successful and warned ids, which LoadSuccessfulData also
                    // restricts by this process's WhereClause.
                    case ActionStartTypes.FailRepeat:
                    case ActionStartTypes.Successor:
                        RepeatId = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                        if (RepeatId <= 0)
                        {
                            throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
                        }
                        VeltevikAction previousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(RepeatId);
                        if (previousAction == null)
                        {
                            throw new Exception("Die zu wiederholende Aktion mit der ID '" + RepeatId + "' wurde nicht gefunden.");
                        }
                        if (Action.StartType == ActionStartTypes.FailRepeat)
                        {
                            _AllRecords.AddRangeUnique(LoadFailedData(previousAction));
                        }
                        else
                        {
                            _AllRecords.AddRangeUnique(LoadSuccessfulData(previousAction));
                        }
                        break;
                }

                // Wenn Datensätze vorhanden sind, dann Ziel prüfen, laden, Felder abgleichen und schreiben
                if (ProcessStatus.CountTotal > 0) 
                {
                    OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Salesforce.");
                    error = Target.Validate();
                    if (error != null)
                        throw error;

                    //Die Planned Id's solange zwischenspeichern, bis sie mit einem
                    //Link zu einem echten Datensatz aufgelöst wurden im Ziel
                    Action.PlannedRecordIds.AddRangeUnique(_AllRecords.Select(o => new VeltevikParam("Adressen", o.IdColumns[0].Value)).ToList());
                    Server.SAVE_Action(Action);

                    if (ProcessStatus.CountTotal > 1)
                        OnMessage(MessageLevels.Feedback, "Es wurden " + ProcessStatus.CountTotal + " Datensätze gefunden.");
                    else
                        OnMessage(MessageLevels.Feedback, "Es wurde " + ProcessStatus.CountTotal + " Datensatz gefunden.");

                    OnProgress();

                    // Cancellation is checked between stages. The cancel exception lands in the
                    // outer catch, which marks the action Canceled, and the finish step still runs
                    // with the results gathered so far.
                    if (CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    // The DataTable detour is taken only when conversion steps or a second filter
                    // exist; otherwise the loaded records go to the write loop unchanged.
                    if (ConversionSteps.Count > 0 || !string.IsNullOrEmpty(SecondWhereClause))
                    {
                        List<VeltevikSchemaColumn> newVeltevikColumns = new List<VeltevikSchemaColumn>();
                        OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
                        OnProgress(ProcessStatusTypes.CONVERTDATA);

                        OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");
                        // The table starts empty, named after SourceObject, with columns for every
                        // column of the source schema object; the loop below appends one row per
                        // record.
                        DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));
                        //Erstelle die Tabelle mit den ORIGINAL-Daten, damit auch die transofmierten Spalten erst mal vorhanden sind
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                        {
                            // Records are visited from last to first, so RemoveAt on a failing
                            // record does not shift records still to be visited. The rows
                            // therefore end up in reverse order: with records A, B, C, row 0 is C
                            // and row 2 is A. If B fails, the list becomes A, C and the rows are
                            // C, A, still mirrored.
                            try
                            {
                                SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                            }
                            catch (VeltevikOperationAmbiguousLinkTypeException aex) 
                            {
                                // A record with a duplicate link type is reported as failed with
                                // task number -1, moved to _FailedRecords and dropped from this
                                // run; its result carries the full record as SourceObject.
                                VeltevikJobResult result = new VeltevikJobResult();
                                result.Result = VeltevikJobResultTypes.Failed;
                                result.SourceObject = _AllRecords[i];
                                result.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + (aex.Message != null ? aex.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                jobResults.Add(result);
                                _AllRecords.RemoveAt(i);
                            }
                            catch (Exception ex)
                            {
                                // Any other conversion error is handled the same way, but the
                                // result carries a fresh object holding only the record's name and
                                // id columns instead of the record itself.
                                VeltevikJobResult result = new VeltevikJobResult();
                                result.Result = VeltevikJobResultTypes.Failed;
                                result.SourceObject = new VeltevikObject(_AllRecords[i].Name);
                                if (_AllRecords[i].IdColumns.Count > 0)
                                    result.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
                                result.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + (ex.Message != null ? ex.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                jobResults.Add(result);
                                _AllRecords.RemoveAt(i);
                            }
                        }


                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();


                        if (ConversionSteps.Count > 0)
                        {
                            // The converter works on SourceData in place. GetNewColumns lists the
                            // columns the steps add, and after Run the converted values are in
                            // SourceData's rows.
                            VeltevikDataConverter converter = new VeltevikDataConverter(ConversionSteps);

                            // Hole die NEUEN Spalten
                            newVeltevikColumns = converter.GetNewColumns();
                            converter.Data = SourceData;
                            converter.Source = Source;
                            converter.Target = Target;
                            converter.LogMethod = OnMessage;
                            OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");
                            converter.Run();
                            // Nach der Transformation liegen die auch transofmierten Daten im Quell-Array

                            if (CancellationPending)
                                throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");
                            // Konvertiertes Datenobjekt erstellen
                            for (int i = SourceData.Rows.Count; i > 0; i--)
                            {
                                // Record k is paired with row Rows.Count - 1 - k, which undoes the
                                // reverse row order from the building loop. With three rows, i = 3
                                // pairs record 0 with row 2, and i = 1 pairs record 2 with row 0.
                                // New columns are appended to the record first, so
                                // FillObjectByDataRow has a column to copy each converted value
                                // into.
                                foreach (VeltevikSchemaColumn newColumn in newVeltevikColumns)
                                {
                                    _AllRecords[SourceData.Rows.Count - i].Columns.Add(newColumn.ToVeltevikColumn());
                                }
                                _AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
                            }
                        }
                        // The second filter is a DataTable.Select expression evaluated against the
                        // converted rows, so it can test columns created by conversion steps.
                        if (!string.IsNullOrEmpty(SecondWhereClause))
                        {
                            OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");
                            DataRow[] whereRows = SourceData.Select(SecondWhereClause);
                            // For each row that Select did not return, the record at index
                            // Rows.Count - 1 - i is removed from _AllRecords. The matching
                            // 'Adressen' entry is also dropped from PlannedRecordIds, so
                            // FinishProcess does not later file that id as failed. Rows themselves
                            // stay in the table, so the row count used here does not change during
                            // the loop.
                            for (int i = 0; i < SourceData.Rows.Count; i++)
                            {
                                if (!whereRows.Contains(SourceData.Rows[i]))
                                {
                                    int plannedRecordsIndex = Action.PlannedRecordIds.FindIndex(item => item.Name == "Adressen" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value);
                                    if (plannedRecordsIndex > -1)
                                        Action.PlannedRecordIds.RemoveAt(plannedRecordsIndex);

                                    _AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
                                }
                            }
                            // The action is saved again so that the trimmed PlannedRecordIds are
                            // persisted.
                            Server.SAVE_Action(Action);
                        }
                        // The table is cleared and disposed once its values have been copied back;
                        // from here on, records continue only as objects.
                        SourceData.Clear();
                        SourceData.Dispose();
                        if (ProcessStatus.CountTotal == 0)
                        {
                            OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                        }
                    }
                    else
                    {
                        OnMessage(MessageLevels.Debug, "Es wurde keine Transformation oder zweiter Filter festgelegt.");
                    }

                    if (CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    OnProgress(ProcessStatusTypes.SETDATA);
                    // Records are written one after another in list order, each with its index as
                    // task number. A cancel request stops the loop after the current record's
                    // result has been added.
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        VeltevikStartObjectProcess StartObject = new VeltevikStartObjectProcess(_AllRecords[i], TargetSchemaObject, i);
                        jobResults.Add(ProcessObject(StartObject));
                        if (CancellationPending)
                            throw new VeltevikOperationCanceledException();
                    }
                    OnMessage(MessageLevels.Debug, "Schreibvorgang ist abgeschlossen.");
                }
                else
                    OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
            
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancel ends as Canceled. A rollback ends as Complete here, with the per-record
                // outcome carried only in jobResults. Any other exception is logged and marks the
                // action Failed. In each case the finish step below runs and the target is closed.
                Action.Status = ActionStatus.Canceled;
            }
            catch (VeltevikOperationRollbackException)
            {
                Action.Status = ActionStatus.Complete;
            }
            catch (Exception ex)
            {
                OnError(ex);
                Action.Status = ActionStatus.Failed;
            }
            if (Action.StartType == ActionStartTypes.Rollback)
                FinishProcessRollback(jobResults);
            else
                FinishProcess(jobResults);

            Target.Close();
        }


        /// <summary>
        /// Ein Objekte von dem letzten Stand zurückrollen
        /// </summary>
        /// <param name="IntData"></param>
        private VeltevikJobResult RollBackObject(VeltevikIntData IntData)
        {
            // Writes a stored snapshot, IntData.Object, back over the current target record named
            // by the mapping's TargetRecordId. Only columns whose stored value differs from the
            // current target value are flagged as updated. Stored group objects with no current
            // counterpart lose their ids, so the write creates them. Afterwards the own,
            // complementary and parallel mappings are advanced.
            VeltevikObject TargetObject = null;

            Exception writeEx = null;
            VeltevikJobResult jobresult = new VeltevikJobResult() { Result = VeltevikJobResultTypes.None };
            jobresult.SourceObject = IntData.Object;
            // The snapshot needs at least one id column. These lines run outside the try block, so
            // an empty list raises an exception out of this method into RunProcess's general
            // catch.
            string auditMessageTarget = String.Format("Account {0}", IntData.Object.IdColumns[0].Value);

            string debugPrefix = String.Format("RollBackObject => Account {0}", IntData.Object.IdColumns[0].Value);

            OnProgress();

            try
            {
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                jobresult.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Zieldatensatz mit der ID '" + IntData.DataMapping.TargetRecordId + "' wird nachgeladen."));
                // The current target record is fetched by an Id filter. Anything other than
                // exactly one hit raises ObjectNotFound, which the general catch below turns into
                // a Failed result.
                List<VeltevikObject> targetObjects = Target.GetData(TargetSchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id = '" + IntData.DataMapping.TargetRecordId + "'") });
                if (targetObjects.Count == 1)
                {
                    // The single match becomes the object to compare against, and its current
                    // state is stored for this mapping through SaveIntData before it is
                    // overwritten.
                    TargetObject = targetObjects[0];
                    //Nehme die Metadaten hier mit
                    VeltevikDatabaseWrapper.Instance.SaveIntData(TargetObject, IntData.DataMapping);
                }
                else
                    throw new ObjectNotFound();

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                //Bereite das neue Objekt vor
                //Trage die veränderten Felder ein
                foreach (VeltevikColumn column in IntData.Object.Columns)
                {
                    // Comparison is by string form. A column counts as updated only when the
                    // target has it and the two values render differently: stored 'Main St 1'
                    // against current 'Main St 2' flags the column, while a column the target
                    // lacks stays unflagged.
                    if (TargetObject[column.Name] != null)
                        if (TargetObject[column.Name].Value.ToVeltevikString() != column.Value.ToVeltevikString())
                            column.SetIsUpdated(true);
                        else
                            column.SetIsUpdated(false);
                    else
                        column.SetIsUpdated(false);
                }


                // Groups are matched by lower-cased name, and objects inside a group by
                // lower-cased link type; a matched object gets the same per-column comparison as
                // the top level.
                foreach (VeltevikObjectGroup ObjectGroup in IntData.Object.ObjectGroups)
                {
                    //existiert die gleiche ObjectGroup auch in der aktuellen Version?
                    VeltevikObjectGroup TargetObjectGroup = TargetObject.ObjectGroups.Find(o => o.Name.ToLower() == ObjectGroup.Name.ToLower());
                    // When the group exists on the current target, each stored object is either
                    // compared with its match or turned into a new object. When the whole group is
                    // missing, every stored object in it is turned into a new object.
                    if (TargetObjectGroup != null)
                    {
                        // Trage die veränderten Felder ein
                        foreach (VeltevikObject GroupObject in ObjectGroup.Objects)
                        {
                            // existiert das GroupObject schon in der aktuellen Version?
                            VeltevikObject TargetGroupObject = TargetObjectGroup.Objects.Find(o => o.LinkType.ToVeltevikString().ToLower() == GroupObject.LinkType.ToVeltevikString().ToLower());
                            if (TargetGroupObject != null)
                            {
                                // Trage die veränderten Felder ein
                                foreach (VeltevikColumn column in GroupObject.Columns)
                                {
                                    if (TargetGroupObject[column.Name] != null)
                                        if (TargetGroupObject[column.Name].Value.ToVeltevikString() != column.Value.ToVeltevikString())
                                            column.SetIsUpdated(true);
                                        else
                                            column.SetIsUpdated(false);
                                    else
                                        column.SetIsUpdated(false);
                                }
                            }
                            else
                            {
                                //um als NEUOBJEKT erkannt zu werden
                                //müssen die ObjectIds raus, die evtl schon gesetzt worden sind
                                VeltevikColumn column = GroupObject.Columns.Find(item => item.Name.ToLower() == GroupObject.IdColumns[0].Name.ToLower());
                                if (column != null)
                                    GroupObject.Columns.Remove(column);
                                GroupObject.IdColumns = new List<VeltevikColumn>();
                            }
                        }
                    }
                    else
                    {
                        //um als NEUOBJEKT erkannt zu werden
                        //müssen die ObjectIds raus, die evtl schon gesetzt worden sind
                        foreach (VeltevikObject GroupObject in ObjectGroup.Objects)
                        {
                            VeltevikColumn column = GroupObject.Columns.Find(item => item.Name.ToLower() == GroupObject.IdColumns[0].Name.ToLower());
                            if (column != null)
                                GroupObject.Columns.Remove(column);
                            GroupObject.IdColumns = new List<VeltevikColumn>();
                        }
                    }
                }


                // The write uses the snapshot object itself, now carrying the updated flags. A
                // write error comes back through writeEx instead of as an exception and is
                // rethrown only after the mappings have been advanced; the catch then overrides
                // the Success result with Failed.
                TargetObject = Target.SetData(IntData.Object, TargetSchemaObject, out writeEx);
                jobresult.Messages.Add(new VeltevikMessageDebugInfo(auditMessageTarget + " wurde gespeichert."));

                // Erhöhe das Mapping
                DateTime targetDate = DateTime.Now;
                // The target's update timestamp becomes the mapping date. Without one, the current
                // system time is used and an error message is recorded; that message does not
                // change the Success result.
                if (TargetObject.UpdatedDateColumn != null && TargetObject.UpdatedDateColumn.HasValue)
                    targetDate = (DateTime)TargetObject.UpdatedDateColumn.Value;
                else
                    jobresult.Messages.Add(new VeltevikMessageError("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));

                // The version comes from the mapping's LAST_SYNCHRONIZATION_VERSION when set,
                // otherwise from CURRENT_OL_VERSION. For example, a mapping at 57 with a current
                // version of 80 is advanced with 57. Of the three calls, only the parallel one
                // passes true as the fifth argument.
                int? SourceCurrentId = IntData.DataMapping.GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION);
                IncreaseOwnDataMapping(IntData.DataMapping, (SourceCurrentId.HasValue ? SourceCurrentId.Value : CURRENT_OL_VERSION), targetDate, ref jobresult, false, false);
                IncreaseComplementaryMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, (SourceCurrentId.HasValue ? SourceCurrentId.Value : CURRENT_OL_VERSION), targetDate, ref jobresult, false, false);
                IncreaseParallelMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, (SourceCurrentId.HasValue ? SourceCurrentId.Value : CURRENT_OL_VERSION), targetDate, ref jobresult, true, false);

                jobresult.Result = VeltevikJobResultTypes.Success;
                if (writeEx != null)
                    throw writeEx;
                jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageTarget + " wurde erfolgreich wiederhergestellt."));
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancel is reported as Cancelled with a debug message. Any other failure wraps
                // the exception with the method prefix, so the log shows which account it
                // concerns.
                jobresult.Result = VeltevikJobResultTypes.Cancelled;
                jobresult.Messages.Add(new VeltevikMessageDebugInfo(auditMessageTarget + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (Exception ex)
            {
                jobresult.Result = VeltevikJobResultTypes.Failed;
                jobresult.Error = new Exception(debugPrefix + ":", ex);
            }
            finally
            {
                OnProgress();
                // Messages gathered on the result during the work are flushed here under _locker,
                // so all lines for one record are emitted together, followed by its error.
                lock (_locker)
                {
                    foreach (VeltevikMessage message in jobresult.Messages)
                    {
                        OnMessage(message.Level, message.Message, jobresult.SourceObject);
                    }
                    if (jobresult.Error != null)
                        OnError(jobresult.Error, jobresult.SourceObject);
                }
            }

            return jobresult;
        }

        /// <summary>
        /// Synchronisiert ein Objekt aus der Quelle zum Ziel
        /// </summary>
        /// <param name="StartObject"></param>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            // skip marks a version or date conflict. created records whether the target was new
            // before the write, which later decides the complementary flag when
            // NoComplementarySyncInfoOnInsert is set.
            bool skip = false;
            bool created = false;
            Exception writeEx = null;
            VeltevikObject SourceObject = StartObject.SourceObject;
            VeltevikObject TargetObject = null;
            VeltevikJobResult jobresult = new VeltevikJobResult() { Result = VeltevikJobResultTypes.None };
            jobresult.TaskNumber = StartObject.TaskNumber;
            jobresult.SourceObject = SourceObject;
            string auditMessageSource = String.Format("Adresse {0}", SourceObject.IdColumns[0].Value);
            string debugPrefix = String.Format("ProcessObject => Adresse {0}", SourceObject.IdColumns[0].Value);
            // The record's own change version. A value of 0 or none skips the version check, and
            // the mapping updates then fall back to CURRENT_OL_VERSION.
            int? SourceCurrentId = SourceObject.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION);

            // The record is listed in _CurrentRecords while it is being worked on and is removed
            // again in the finally block, whatever the outcome.
            _CurrentRecords.Add(SourceObject);
            OnProgress();
            try
            {
                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();


                // Finde das zugehörige Mapping
                string SourceId = SourceObject.IdColumns[0].Value.ToVeltevikString();
                // Returns null when the record is to be skipped, and otherwise a found or newly
                // built mapping. It sets TargetObject to a loaded target record, to a new empty
                // object when a record is to be created, or to null when only the mapping is to be
                // kept.
                VeltevikDataMapping mapping = FindOrCreateDataMapping(SourceObject, out TargetObject, jobresult);

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                // A null mapping ends the record as Skipped. The Description set next is refreshed
                // from the source's Matchcode on every run, not only for new mappings, and is
                // appended to the final success message.
                if (mapping == null)
                    throw new VeltevikOperationSkippedException();

                //wenn das Mapping neu angelegt worden ist, setze noch die Mapping-Description
                mapping.Description = SourceObject["Matchcode"].Value.ToVeltevikString();

                // Prüfen, ob die Ziel-Version höher ist, als das Mapping
                if (!ForceQueryAll && mapping.ID > 0 && TargetObject != null)
                {
                    //auf bestehendes Mapping prüfen
                    int? targetCurrentId = null;
                    // Conflict checks run only for a stored mapping (ID above 0) with a loaded
                    // target, and only when ForceQueryAll is off. targetCurrentId and targetDate
                    // stay null unless a conflict sets them; USE_TARGET below records them in the
                    // mapping.
                    DateTime? targetDate = null;

                    int? SourceLastId = mapping.GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION);
                    DateTime? SourceDate = mapping.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE);

                    // A target without an update timestamp yields null, which later skips the date
                    // check with a feedback message.
                    DateTime? TargetDate = TargetObject.UpdatedDateColumn == null || !TargetObject.UpdatedDateColumn.HasValue ? null : (DateTime?)TargetObject.UpdatedDateColumn.Value;

                    // Version check traced. Mapping 120 against record 100 gives a warning and a
                    // conflict. Mapping 100 against record 100 means already in sync: every start
                    // type except AdHoc skips the record, while AdHoc carries on and writes again.
                    // Mapping 100 against record 120 passes. A record version of 0 counts as
                    // missing.
                    if (!SourceLastId.HasValue)
                    {
                        jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + " hat keine Versionsnummer im Mapping. Versionsprüfung wird übersprungen."));
                    }
                    else if (!SourceCurrentId.HasValue || (SourceCurrentId.HasValue && SourceCurrentId.Value == 0))
                    {
                        jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + " hat keine Versionsnummer im Datensatz. Versionsprüfung wird übersprungen."));
                    }
                    else if (SourceLastId.Value > SourceCurrentId.Value)
                    {
                        targetCurrentId = SourceCurrentId;
                        jobresult.Messages.Add(new VeltevikMessageWarning(auditMessageSource +
                                                                     String.Format(" hat eine höhere Version im Mapping ({0}), als in der Quelle ({1})",
                                                                                   SourceLastId.Value,
                                                                                   SourceCurrentId.Value)));
                        skip = true;
                    }
                    else if (SourceCurrentId.Value == SourceLastId.Value)
                    {
                        if (Action.StartType != ActionStartTypes.AdHoc ||
                            (Action.StartType == ActionStartTypes.Successor && Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Scheduled) == ActionStartTypes.AdHoc))
                        {
                            jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource +
                                                                         String.Format(" ist bereits synchron: Version Mapping = {0}, Version Quelle = {1}.",
                                                                                       SourceLastId.Value,
                                                                                       SourceCurrentId.Value)));
                            throw new VeltevikOperationSkippedException();
                        }
                    }

                    // The date check runs only when no version conflict was found. If the target
                    // changed after the date stored in the mapping, for example target 10:05
                    // against mapping 10:00, the record is flagged as a conflict.
                    if (!skip)
                    {
                        //auf Datumswerte prüfen
                        if (!TargetDate.HasValue)
                        {
                            jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + " hat kein Datum im Ziel. Prüfung wird übersprungen."));
                        }
                        else if (!SourceDate.HasValue)
                        {
                            jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + " hat kein Datum im Mapping. Prüfung wird übersprungen."));
                        }
                        else if (TargetDate.Value.DateTimeCompareTo(SourceDate.Value) > 0)
                        {
                            targetDate = TargetDate;
                            jobresult.Messages.Add(new VeltevikMessageWarning(auditMessageSource +
                                                                         String.Format(" hat ein höheres Änderungsdatum im Ziel ({0}), als im Mapping ({1})",
                                                                                       TargetDate.Value,
                                                                                       SourceDate.Value)));
                            skip = true;
                        }
                    }


                    if (skip)
                    {
                        // SKIP and USE_TARGET end the record as Skipped without writing;
                        // USE_TARGET first stores targetCurrentId or targetDate in the mapping
                        // through IncreaseOwnDataMapping. USE_SOURCE and IGNORE continue and
                        // overwrite the target.
                        switch (ConflictAction)
                        {
                            case ConflictActions.SKIP:
                                jobresult.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'SKIP' angewendet."));
                                throw new VeltevikOperationSkippedException();
                            case ConflictActions.USE_TARGET:
                                if (targetCurrentId != null)
                                    IncreaseOwnDataMapping(mapping, targetCurrentId, DateTime.Now, ref jobresult, false, true);
                                if (targetDate != null)
                                    IncreaseOwnDataMapping(mapping, targetCurrentId, targetDate.Value, ref jobresult, true, false);
                                jobresult.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_TARGET' angewendet."));
                                throw new VeltevikOperationSkippedException();
                            case ConflictActions.USE_SOURCE:
                                jobresult.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_SOURCE' angewendet."));
                                break;
                            case ConflictActions.IGNORE:
                                jobresult.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'IGNORE' angewendet."));
                                break;
                        }
                    }
                }

                if (CancellationPending)
                    throw new VeltevikOperationCanceledException();

                // Default sync date. It is replaced by the target's update timestamp after a
                // write, or by the mapping's stored date when there is no target object.
                DateTime synchDate = DateTime.Now;

                // A null target object means only the mapping is kept. In the MAPPING_ONLY cases,
                // FindOrCreateDataMapping stored the found record's date in the mapping, and the
                // else branch below reads it back.
                if (TargetObject != null)
                {
                    //nur bei vorhandenem Mapping mit Metadaten speichern
                    if (mapping.ID > 0)
                    {
                        // A newly built mapping has no ID yet, so the target state is stored only
                        // for mappings that already exist.
                        VeltevikDatabaseWrapper.Instance.SaveIntData(TargetObject, mapping);
                    }
                    if (CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    // Copies mapped source values into the target object according to Mappings and
                    // the target schema. The status, reference and message columns handled below
                    // are adjusted after this call.
                    TargetObject = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, TargetObject, SourceObject, Mappings);

                    // The field name depends on the client number. With ClientNumber 2 the name is
                    // "veltevik_status2__c". It is only filled when the target schema has the
                    // field; otherwise a warning is logged and the record counts as warned.
                    string linkColumn = "veltevik_status" + ClientNumber.ToString() + "__c";
                    if (TargetSchemaObject[linkColumn] != null)
                    {
                        if (TargetObject[linkColumn] == null)
                            TargetObject.Columns.Add(new VeltevikColumn(linkColumn, ColumnTypes.String, "Linked", true));
                        else if (TargetObject[linkColumn].Value.ToVeltevikString() != "Linked")
                            TargetObject[linkColumn].Value = "Linked";
                    }
                    else
                    {
                        jobresult.Messages.Add(new VeltevikMessageWarning("Es war vorgesehen, die Spalte '" + linkColumn + "' mit dem Wert 'Linked' zu füllen. Die Spalte ist im aktuellen Schema allerdings nicht vorhanden."));
                    }

                    //Objekt-Information
                    if (TargetSchemaObject["veltevik_refid" + ClientNumber.ToString() + "__c"] != null)
                    {
                        // The reference column for this client number gets the source id only when
                        // it is absent or empty, so an id already held on the target stays. With
                        // ClientNumber 2 the column is veltevik_refid2__c.
                        if (TargetObject["veltevik_refid" + ClientNumber.ToString() + "__c"] == null)
                            TargetObject.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber.ToString() + "__c", ColumnTypes.String, SourceId, true));
                        else if (string.IsNullOrEmpty(TargetObject["veltevik_refid" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString()))
                            TargetObject["veltevik_refid" + ClientNumber.ToString() + "__c"].Value = SourceId;
                    }
                    // The message column for this client number is set to a single space when
                    // absent or when it holds text, which clears any earlier message; an empty
                    // value is left as it is.
                    if (TargetSchemaObject["veltevik_message" + ClientNumber.ToString() + "__c"] != null)
                    {
                        if (TargetObject["veltevik_message" + ClientNumber.ToString() + "__c"] == null)
                            TargetObject.Columns.Add(new VeltevikColumn("veltevik_message" + ClientNumber.ToString() + "__c", ColumnTypes.String, " ", true));
                        else if (!string.IsNullOrEmpty(TargetObject["veltevik_message" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString()))
                            TargetObject["veltevik_message" + ClientNumber.ToString() + "__c"].Value = " ";
                    }

                    if (CancellationPending)
                        throw new VeltevikOperationCanceledException();

                    // Das Objekt schreiben
                    if (TargetObject.IsNewObject)
                        created = true;
                    // created is captured before the write because TargetObject is replaced by
                    // SetData's return value. If the returned object is still marked new, the
                    // record is logged and ends as Skipped without a mapping being advanced.
                    TargetObject = Target.SetData(TargetObject, TargetSchemaObject, out writeEx);
                    if (TargetObject.IsNewObject)
                    {
                        jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + " wurde übersprungen."));
                        throw new VeltevikOperationSkippedException();
                    }
                    else
                    {
                        jobresult.Messages.Add(new VeltevikMessageDebugInfo(auditMessageSource + " wurde gespeichert."));
                        // The target id returned by the write becomes the mapping's target id; for
                        // a new account this is where the link to the address is first set.
                        mapping.TargetRecordId = TargetObject.IdColumns[0].Value.ToVeltevikString();

                        // Hat das Ziel eine Versionierung?
                        if (TargetObject.UpdatedDateColumn != null && TargetObject.UpdatedDateColumn.HasValue)
                            synchDate = (DateTime)TargetObject.UpdatedDateColumn.Value;
                        else
                            jobresult.Messages.Add(new VeltevikMessageError("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));
                    }
                }
                else
                {
                    // Wenn das Object NULL ist, dann müssen wir die DatumsId aus dem Mapping holen
                    synchDate = mapping.GetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, DateTime.Now);
                }

                // TargetRecordID kann "" sein, wenn ein Fehler beim Schreiben auftritt
                // muss hier verhindert werden, dass Mappings bei leerer Ziel-ID angelegt werden
                if (String.IsNullOrEmpty(mapping.TargetRecordId))
                {
                    throw new Exception(debugPrefix + ": Die TargetID des Mappings war leer.");
                }


                // The own mapping is advanced on every path that gets this far, including
                // conflicts resolved with USE_SOURCE or IGNORE. It uses the record's own version
                // when present, otherwise CURRENT_OL_VERSION.
                IncreaseOwnDataMapping(mapping, (SourceCurrentId.HasValue ? SourceCurrentId.Value : CURRENT_OL_VERSION), synchDate, ref jobresult, false, false);
                // Die Versionen in den anderen Mappings nicht erhöhen, wenn ein Konflikt ignoriert wurde
                if (!skip || ConflictAction != ConflictActions.IGNORE)
                {
                    // SKIP and USE_TARGET have already left through the skip exception, and IGNORE
                    // conflicts do not enter this block. So skip being true here means a
                    // USE_SOURCE conflict, which, like a new record under
                    // NoComplementarySyncInfoOnInsert, sets the last flag to true.
                    IncreaseComplementaryMappings(SourceId, mapping.TargetRecordId, (SourceCurrentId.HasValue ? SourceCurrentId.Value : CURRENT_OL_VERSION), synchDate, ref jobresult, false, (NoComplementarySyncInfoOnInsert && created) || skip);
                    IncreaseParallelMappings(SourceId, mapping.TargetRecordId, (SourceCurrentId.HasValue ? SourceCurrentId.Value : CURRENT_OL_VERSION), synchDate, ref jobresult, true, false);
                }

                // Any message whose level has a numeric value at or below Warning, such as the
                // warnings added above, turns the result into Warnings instead of Success.
                if (jobresult.Messages.Count(m => (int)m.Level <= (int)MessageLevels.Warning) > 0)
                    jobresult.Result = VeltevikJobResultTypes.Warnings;
                else
                    jobresult.Result = VeltevikJobResultTypes.Success;

                // A write error from SetData is rethrown only after the mappings have been
                // advanced and the result set; the general catch then turns the record into
                // Failed.
                if (writeEx != null)
                    throw writeEx;
                _SuccessfulRecords.Add(SourceObject);

                if (mapping != null && !String.IsNullOrEmpty(mapping.Description))
                    auditMessageSource = auditMessageSource + " - \"" + mapping.Description + "\"";

                jobresult.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + " wurde erfolgreich synchronisiert."));
            }
            catch (VeltevikOperationSkippedException)
            {
                // Skipped records join _SuccessfulRecords like written ones. The result type still
                // keeps them apart when FinishProcess files the ids.
                jobresult.Result = VeltevikJobResultTypes.Skipped;
                _SuccessfulRecords.Add(SourceObject);
            }
            catch (VeltevikOperationCanceledException)
            {
                jobresult.Result = VeltevikJobResultTypes.Cancelled;
                _FailedRecords.Add(SourceObject);
                jobresult.Messages.Add(new VeltevikMessageDebugInfo(auditMessageSource + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (VeltevikOperationAmbiguousLinkTypeException aex)
            {
                jobresult.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(SourceObject);
                jobresult.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + (aex.Message != null ? aex.Message : "")));
            }
            catch (VeltevikOperationRepeatException)
            {
                // A repeat request raised by FindOrCreateDataMapping ends here. FinishProcess
                // carries the record into RepeatRecordIds with a repeat count in its name.
                jobresult.Result = VeltevikJobResultTypes.Repeat;
                _RepeatRecords.Add(SourceObject);
            }
            catch (Exception ex)
            {
                jobresult.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(SourceObject);
                jobresult.Error = new Exception(debugPrefix + ":", ex);
            }
            finally
            {
                OnProgress();
                _CurrentRecords.Remove(SourceObject);

                // The same per-record flush as in RollBackObject, done after the record has been
                // removed from _CurrentRecords.
                lock (_locker)
                {
                    foreach (VeltevikMessage message in jobresult.Messages)
                    {
                        OnMessage(message.Level, message.Message, jobresult.SourceObject);
                    }
                    if (jobresult.Error != null)
                        OnError(jobresult.Error, jobresult.SourceObject);
                }
            }
            

            return jobresult;
        }

        /// <summary>
        /// Schließt den Prozess ab und überträgt die Ergebnisse auf die Aktion
        /// </summary>
        /// <param name="results"></param>
        private void FinishProcess(List<VeltevikJobResult> results)
        {
            // Each result type feeds one id list on the action, keyed 'Adressen' with the record's
            // first id value. Success, Warnings and Skipped each get their own list, while
            // Cancelled and Failed go together into FailedRecordIds.
            Action.SuccessfullRecordIds.AddRangeUnique(
                results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList()
            );
            Action.WarnedRecordIds.AddRangeUnique(
                results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList()
            );
            Action.SkippedRecordIds.AddRangeUnique(
                results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList()
            );
            Action.FailedRecordIds.AddRangeUnique(
                results.Where(r => r.Result == VeltevikJobResultTypes.Cancelled || r.Result == VeltevikJobResultTypes.Failed).Select(r => new VeltevikParam("Adressen", r.SourceObject.IdColumns[0].Value)).ToList()
            );
            Action.RepeatRecordIds.AddRangeUnique(
                results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => 
                    {
                        // Repeat ids get a name built by SetRepeatCount: from the name already
                        // held in RepeatRecordIds when this record was loaded as a repeat,
                        // otherwise from 'Adressen'. LoadRepeatData reads the count back with
                        // GetRepeatCount and stops reloading once it exceeds MaxRepeatCount.
                        VeltevikParam repeat = RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString());
                        if (repeat != null)
                            return new VeltevikParam(repeat.Name.SetRepeatCount(), r.SourceObject.IdColumns[0].Value);
                        else
                            return new VeltevikParam("Adressen".SetRepeatCount(), r.SourceObject.IdColumns[0].Value);
                    }
                ).ToList()
            );
            // Ids that received a result are removed from the planned list by their string value.
            // Planned ids of records that were loaded but never reached, for example after a
            // cancel, remain.
            VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList());
            //alles was übrig bleibt ist danach FailedRecordIds zuordnen
            Action.FailedRecordIds.AddRangeUnique(Action.PlannedRecordIds);
            // The planned list is emptied once its leftovers have been moved, so those ids are
            // held only in FailedRecordIds.
            Action.PlannedRecordIds.Clear();

            bool finishWithError = false;
            // A cancel stays Canceled. A failed run or any failed id makes the action Failed.
            // Otherwise it is Complete, with a warning summary when warned ids exist.
            // finishWithError marks a failure with no failed ids, where the error hit the run as a
            // whole rather than single records.
            if (Action.Status == ActionStatus.Canceled)
            {
                OnError(new Exception("Abbruch durch Benutzer"));
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                if (Action.FailedRecordIds.Count <= 0)
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.");
                    finishWithError = true;
                }
                else
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.FailedRecordIds.Count + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + ErrorAction + "' angewendet.");
                }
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

            // ProcessStatus zu Action übertragen
            Action.ProcessStatus = ProcessStatus;

            // The action is saved with its status and progress before any follow-up action is
            // created.
            Server.SAVE_Action(Action);

            // Die Versionierung des letzten Laufes wird bei bestimmten Aktionen nur erhöht
            if (Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || ErrorAction != ErrorActions.REPEAT_ALL))
            {
                // The last synchronized version moves to CURRENT_OL_VERSION only for scheduled and
                // single runs that were not cancelled, had no global error, and either completed
                // or use an error action other than REPEAT_ALL. A scheduled run with two failed
                // records under QUERY_NEXT still advances, because the failed ids are handed on.
                // Under REPEAT_ALL it does not, so the next delta run reloads the same changes.
                if (!finishWithError)
                {
                    if (Action.StartType == ActionStartTypes.Scheduled || Action.StartType == ActionStartTypes.Single)
                    {
                        SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, CURRENT_OL_VERSION);
                        Server.SAVE_ProcessParams(this);
                    }
                }
            }
            // After a global error the error action is switched to REPEAT_ALL. This also keeps the
            // post process below from being queued for this failed run.
            if (finishWithError)
                ErrorAction = ErrorActions.REPEAT_ALL;
            

            // Nachbehandlung des Resultats
            VeltevikAction repeatAction = FindOrCreateNextOwnAction();
            //Wenn der Prozess wiederholt wird, soll dieser auf seine zu wiederholenden Datensätze zugreifen

            if (repeatAction != null
                && Action.RepeatRecordIds.Count > 0) 
            {
                    repeatAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
            }

            //Fehleranalyse
            if (Action.Status == ActionStatus.Failed)
            {
                // QUERY_NEXT plans the failed ids into the next own action, where LoadPlannedData
                // picks them up. Without a next action, it falls back to an error action that
                // points back here. REPEAT_DIFFERENCES uses such an error action directly.
                // REPEAT_ALL adds nothing, since the version was not advanced.
                switch (ErrorAction)
                {
                    case ErrorActions.QUERY_NEXT:
                        //wenn nächste Iteration des Prozesses, dann übernehmen ins den nächsten Action Datensatz
                        if (repeatAction != null)
                        {
                            repeatAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
                        }
                        else
                        {
                            OnMessage(MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.");
                            //dann mit Typ => Aktion wiederholen
                            VeltevikAction repeatAction2 = FindOrCreateNextErrorAction(true);
                            if (repeatAction2 != null)
                            {
                                repeatAction2.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                                Server.SAVE_Action(repeatAction2);
                            }
                            else
                            {
                                OnMessage(MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.");
                            }
                        }
                        break;
                    case ErrorActions.REPEAT_DIFFERENCES:
                        //falls vorhanden, Wiederholung für FailedRecords einrichten und eintragen
                        VeltevikAction errorAction;
                        errorAction = FindOrCreateNextErrorAction(false);
                        if (errorAction != null)
                        {
                            errorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                            Server.SAVE_Action(errorAction);
                        }
                        break;
                }
            }
            //repeatAction speichern
            if (repeatAction != null)
                Server.SAVE_Action(repeatAction);




            //Post-Process-Abarbeitung wird hier eingeleitet
            if (Action.Status != ActionStatus.Failed || ErrorAction != ErrorActions.REPEAT_ALL)
            {
                // The follow-up process is queued after every run except a failed one under
                // REPEAT_ALL. With PostProcessOnlyOnAdhoc set, it is limited to ad hoc and
                // successor starts.
                if (!PostProcessOnlyOnAdhoc || Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor)
                {
                    if (PostProcess != null)
                    {
                        //Plane den Folgeprozess direkt in 1 Minute ein.
                        ProcessBase postProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(PostProcess.ID);
                        if (postProcess != null)
                        {
                            // The successor action is queued one minute ahead with start type
                            // Successor, carrying this action's start type and id. A successor run
                            // of this class loads this action's successful and warned ids, and
                            // ProcessObject reads PREVIOUS_STARTTYPE. A server constraint on the
                            // post process pins the action to that server.
                            VeltevikAction postAction = new VeltevikAction();
                            postAction.ProcessId = postProcess.ID;
                            postAction.StartType = ActionStartTypes.Successor;
                            postAction.SetParam(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
                            postAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
                            postAction.ExecuteDate = DateTime.Now.AddMinutes(1);
                            //gewährleistet, dass der passende Server sich der nächsten Action annimmt
                            if (postProcess.ServerConstraint != null)
                            {
                                postAction.ServerGuid = postProcess.ServerConstraint.ServerGuid;
                            }
                            Server.SAVE_Action(postAction);
                            OnMessage(MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sucht das Mapping anhand der Quell-Id
        /// </summary>
        /// <param name="CurrentSourceObject"></param>
        /// <param name="FoundTargetObject"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private VeltevikDataMapping FindOrCreateDataMapping(VeltevikObject CurrentSourceObject, out VeltevikObject FoundTargetObject, VeltevikJobResult result)
        {
            // Lookup order: a direct mapping for this source id; then a complementary mapping on
            // 'account', whose SourceRecordId becomes the target id; then a parallel mapping,
            // whose TargetRecordId is reused. Last comes a search in the target using
            // ClientWhereClause. Mappings from the first three steps are handled by the final else
            // branch, which loads the target record by id.
            List<VeltevikObject> foundObjects = new List<VeltevikObject>();
            VeltevikDataMapping mapping = null;
            FoundTargetObject = null;
            string auditMessageSource = String.Format("Adresse {0}", CurrentSourceObject.IdColumns[0].Value.ToVeltevikString());
            string debugPrefix = String.Format("FindOrCreateDataMapping => Adresse {0}", CurrentSourceObject.IdColumns[0].Value.ToVeltevikString());

            string CurrentSourceId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();

            try
            {
                // Suche direktes Mapping
                mapping = VeltevikDatabaseWrapper.Instance.GetDataMappingBySourceId(ID, CurrentSourceId);

                if (mapping == null)
                {
                    /// Wenn kein direktes Mapping gefunden wurde, suche nach 1:n Mappings (1 Datensatz im Ziel für mehrere Quelldatensätze)
                    List<VeltevikDataMapping> complementaryMapping = VeltevikDatabaseWrapper.Instance.GetDataMappingComplementaryBySourceId(ID, CurrentSourceId, "account");
                    if (complementaryMapping.Count > 0)
                    {
                        // Das 1:n-Mapping wird als Mapping zum Ziel übernommen
                        // aber Achtung - als Complementary-Mapping zurückgeschrieben
                        mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceId, TargetRecordId = complementaryMapping[0].SourceRecordId };
                    }
                }

                if (mapping == null)
                {
                    // Wenn kein komplementäres Mapping gefunden wurde, suche nach parallelen Mappings (parallele Synchronisierung)
                    List<VeltevikDataMapping> parallelMapping = VeltevikDatabaseWrapper.Instance.GetDataMappingParallelBySourceId(ID, CurrentSourceId);
                    if (parallelMapping.Count > 0)
                    {
                        // Das parallele Mapping wird als Mapping zum Ziel übernommen
                        mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceId, TargetRecordId = parallelMapping[0].TargetRecordId };
                    }
                }

                if (mapping == null)
                { /// Wenn immer noch kein Mapping gefunden wurde, dann
                    // führe eine Suche nach Datensätzen im Ziel anhand einer WhereClause durch
                    // und prüfe, ob es schon ein Mapping zu einem gefundenen Datensatz gibt
                    result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde kein direktes Mapping gefunden."));
                    // Without ClientWhereClause no search is made, foundObjects stays empty and
                    // the no-match rule applies.
                    if (!string.IsNullOrEmpty(ClientWhereClause))
                    {
                        // The where clause for this record comes from ParseWhereClause and is
                        // logged before the target query.
                        string implodedWhereClause = ParseWhereClause(CurrentSourceObject);
                        result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Suche vorhandene Datensätze mit der WhereClause '" + implodedWhereClause + "'"));
                        foundObjects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { 
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, implodedWhereClause)
                        });

                        // Target records that another mapping already points to are dropped as
                        // duplicates. The walk goes backwards, so RemoveAt leaves unvisited
                        // entries in place; three hits with the middle one mapped leave two.
                        for (int i = foundObjects.Count; i > 0; i--)
                        {
                            VeltevikDataMapping mapping1 = VeltevikDatabaseWrapper.Instance.GetDataMappingByTargetId(ID, foundObjects[i - 1].IdColumns[0].Value.ToVeltevikString());
                            if (mapping1 != null)
                            {
                                result.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + ": Es wurde eine Dublette gefunden => " + String.Format("Id={0}, ProcessId={1}, SourceId={2}, TargetId={3}, LastSynchDate={4}", mapping1.ID, mapping1.ProcessId, mapping1.SourceRecordId, mapping1.TargetRecordId, mapping1.LastSyncDate)));
                                foundObjects.RemoveAt(i - 1);
                            }
                        }
                    }

                    // The number of unmapped hits selects the rule: none uses
                    // DublettActionNoMatch, one uses DublettActionOneMatch, and more than one uses
                    // DublettActionMultipleMatches. The skip variants return a null mapping, so
                    // ProcessObject ends the record as Skipped.
                    if (foundObjects.Count <= 0)
                    {
                        // Es wurden keine Übereinstimmungen gefunden
                        if (DublettActionNoMatch == DublettActionsNoMatch.SKIP || DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING)
                        {
                            if (DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING)
                                result.Messages.Add(new VeltevikMessageWarning(auditMessageSource + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            else
                                result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            FoundTargetObject = null;
                            mapping = null;
                        }
                        else if (DublettActionNoMatch == DublettActionsNoMatch.WRITE)
                        {
                            // A new empty target object plus a mapping without target id make
                            // ProcessObject create the account and take its id from the write.
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
                            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT)
                        {
                            // REPEAT defers the record each time there is no match. The repeat
                            // exception passes through this method's catch unchanged to
                            // ProcessObject.
                            result.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                            throw new VeltevikOperationRepeatException();
                        }
                        else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT_WRITE)
                        {
                            // REPEAT_WRITE retries until the count in the repeat name reaches
                            // MaxRepeatCount, then writes a new record. With MaxRepeatCount 3, a
                            // record not yet in RepeatRecordIds or with count 2 is repeated, and
                            // count 3 creates the record. Names are matched by prefix against the
                            // process's SourceObject name.
                            VeltevikParam repeat = RepeatRecordIds.Find(
                                p => 
                                    p.Name.ToLower().StartsWith(SourceObject.ToLower()) && 
                                    p.Value.ToVeltevikString() == CurrentSourceId
                            );
                            if (repeat == null)
                            {
                                result.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                                throw new VeltevikOperationRepeatException();
                            }
                            else if (repeat.Name.GetRepeatCount() < MaxRepeatCount)
                            {
                                result.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                                throw new VeltevikOperationRepeatException();
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
                                FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                                mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                            }
                        }
                        else
                            throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
                    }
                    else if (foundObjects.Count == 1)
                    {
                        // genau ein Datensatz wurde gefunden
                        if (DublettActionOneMatch == DublettActionsOneMatch.SKIP || DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING)
                        {
                            if (DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING)
                                result.Messages.Add(new VeltevikMessageWarning(auditMessageSource + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            else
                                result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            FoundTargetObject = null;
                            mapping = null;
                        }
                        else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_ONLY)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt."));

                            // MAPPING_ONLY links the found record without writing it.
                            // FoundTargetObject stays null, and the found record's update date
                            // becomes the mapping's sync date, which ProcessObject uses when it
                            // saves the mapping.
                            DateTime synchDate = DateTime.Now;
                            //die Mappingdaten sind hier quasi ungültig, weil der Datensatz nicht mit dem anderen verknüpft ist.
                            if (foundObjects[0].UpdatedDateColumn != null && foundObjects[0].UpdatedDateColumn.HasValue)
                                synchDate = (DateTime)foundObjects[0].UpdatedDateColumn.Value;
                            else
                                result.Messages.Add(new VeltevikMessageWarning("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));

                            FoundTargetObject = null;
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = foundObjects[0].IdColumns[0].Value.ToVeltevikString() };
                            mapping.SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, synchDate);
                        }
                        else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_AND_SYNCH)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt und der Datensatz synchronisiert."));
                            // The found record is returned as the target, so ProcessObject fills
                            // and writes it under the new mapping.
                            FoundTargetObject = foundObjects[0];
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = foundObjects[0].IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionOneMatch == DublettActionsOneMatch.WRITE_NEW)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurde genau 1 Datensatz gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
                            // WRITE_NEW ignores the match and creates another account next to it.
                            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else
                            throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
                    }
                    else if (foundObjects.Count > 1)
                    {
                        // These are the same options as for one match, applied to the first hit
                        // left after duplicates are removed; which hit is first depends on the
                        // order the target query returned.
                        if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP || DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING)
                        {
                            if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING)
                                result.Messages.Add(new VeltevikMessageWarning(auditMessageSource + ": Es wurden " + foundObjects.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
                            else
                                result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurden " + foundObjects.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
                            FoundTargetObject = null;
                            mapping = null;
                        }
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_ONLY_FIRST)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurden " + foundObjects.Count + " Übereinstimmungen im Zielsystem gefunden und ein neues Mapping für den ersten Treffer angelegt."));

                            DateTime synchDate = DateTime.Now;
                            //die Mappingdaten sind hier quasi ungültig, weil der Datensatz nicht mit dem anderen verknüpft ist.
                            if (foundObjects[0].UpdatedDateColumn != null && foundObjects[0].UpdatedDateColumn.HasValue)
                                synchDate = (DateTime)foundObjects[0].UpdatedDateColumn.Value;
                            else
                                result.Messages.Add(new VeltevikMessageWarning("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));

                            FoundTargetObject = null;
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = foundObjects[0].IdColumns[0].Value.ToVeltevikString() };
                            mapping.SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, synchDate);
                        }
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_AND_SYNCH_FIRST)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurden " + foundObjects.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping für den ersten Treffer angelegt und der Datensatz synchronisiert."));
                            FoundTargetObject = foundObjects[0];
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString(), TargetRecordId = FoundTargetObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.WRITE_NEW)
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Es wurden " + foundObjects.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping und ein neuer Datensatz angelegt."));
                            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else
                            throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
                    }
                    else
                        throw new ArgumentOutOfRangeException("TargetClientList", "Die Anzahl der Übereinstimmungen im Zielsystem hat eine Ausnahme verursacht.");

                    
                }
                else
                {
                    // An existing mapping marked as deleted makes the record be skipped without
                    // any target lookup.
                    if (mapping.TargetIsDeleted)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(auditMessageSource + ": Mapping wurde als gelöscht markiert."));
                        mapping = null;
                    }
                    else
                    {
                        // A stored mapping without a target id is replaced by a newly built one
                        // and a new target record; the stored mapping itself is not changed here.
                        if (String.IsNullOrEmpty(mapping.TargetRecordId))
                        {
                            result.Messages.Add(new VeltevikMessageWarning(auditMessageSource + ": Das DataMapping mit der ID " + mapping.ID + " enthielt keine Ziel-Id. Es wird ein neues Mapping erzeugt und ein neuer Datensatz angelegt."));
                            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                            mapping = new VeltevikDataMapping() { ProcessId = ID, SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString() };
                        }
                        else
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(debugPrefix + ": Zieldatensatz mit der ID '" + mapping.TargetRecordId + "' wird nachgeladen."));
                            // The target record is loaded by its Id. If the query does not return
                            // exactly one record, the mapping is marked deleted, saved and the
                            // record skipped; later runs then skip it through the TargetIsDeleted
                            // check above.
                            List<VeltevikObject> targetObjects = Target.GetData(TargetSchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id = '" + mapping.TargetRecordId + "'") });
                            if (targetObjects.Count == 1)
                            {
                                FoundTargetObject = targetObjects[0];
                            }
                            if (FoundTargetObject == null)
                            {
                                result.Messages.Add(new VeltevikMessageWarning(auditMessageSource + ": Zieldatensatz mit der ID '" + mapping.TargetRecordId + "' wurde nicht gefunden. Mapping wird als gelöscht markiert."));
                                mapping.TargetIsDeleted = true;
                                VeltevikDatabaseWrapper.Instance.SaveDataMapping(mapping);
                                mapping = null;
                            }
                        }
                    }
                }
            }
            catch (VeltevikOperationRepeatException ex)
            {
                // Repeat requests are passed on unchanged. Any other error first adds a warning to
                // the result messages and is then passed on, so ProcessObject reports the record
                // as Failed alongside that warning.
                throw ex;
            }
            catch (Exception ex)
            {
                result.Messages.Add(new VeltevikMessageWarning(debugPrefix + ": Fehler bei der Suche nach dem Mapping"));
                throw ex;
            }

            return mapping;
        }

        #endregion


        #region private Methods

        /// <summary>
        /// Lädt die im Action gespeicherten zu wiederholende Datensätze
        /// </summary>
        /// <param name="PreviousAction"></param>
        /// <returns></returns>
        private List<VeltevikObject> LoadRepeatData(VeltevikAction PreviousAction)
        {
            // Reads the previous action's repeat ids for addresses and registers each in
            // RepeatRecordIds, where FindOrCreateDataMapping and FinishProcess look up its count.
            // Only ids whose count is at or below MaxRepeatCount are reloaded from the source.
            List<VeltevikObject> allRecords =  new List<VeltevikObject>();

            if (PreviousAction.RepeatRecordIds != null && PreviousAction.RepeatRecordIds.Count > 0)
            {
                List<int> RepeatIds = new List<int>();
                PreviousAction.RepeatRecordIds.ForEach(o => 
                    { 
                        // Names are matched by prefix here, while the planned, failed and
                        // successful loaders require the exact name 'adressen' in any case.
                        if (o.Name != null && o.Name.ToLower().StartsWith("adressen"))
                        {
                            RepeatRecordIds.AddUnique(o);
                            if (o.Name.GetRepeatCount() <= MaxRepeatCount) 
                                RepeatIds.Add(o.Value.ToVeltevikString().ToInt());
                        }
                    }
                );
                // Ids are fetched in batches of ten joined with OR, so 23 ids give three queries
                // of 10, 10 and 3. countPerLoop only shrinks on the last batch, when fewer than
                // ten ids remain.
                int countPerLoop = 10;
                int loop = 0;
                while (RepeatIds.Count > 0)
                {
                    loop++;
                    string whereClause = "";

                    if (RepeatIds.Count < countPerLoop)
                        countPerLoop = RepeatIds.Count;

                    for (int i = 0; i < countPerLoop; i++)
                    {
                        whereClause = whereClause.AddOrWhereClause("Adresse eq '" + RepeatIds[i].ToString() + "'");
                    }
                    VeltevikParam whereParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, whereClause);
                    allRecords.AddRange(
                        Source.GetData(SourceSchemaObject, new List<VeltevikParam> { whereParam })
                    );
                    // Each batch's where clause is stored on the action as GETDATA_WHERE followed
                    // by the batch number: 1, 2, 3 and so on.
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loop.ToString(), whereParam.Value.ToString());

                    // The ids of the batch just queried are removed from the end backwards, so the
                    // first countPerLoop entries are gone before the next batch is built.
                    for (int i = countPerLoop - 1; i >= 0; i--)
                    {
                        RepeatIds.RemoveAt(i);
                    }

                }
            }

            return allRecords;

        }

        /// <summary>
        /// Lädt die im Action gespeicherten für diesen oder den nächsten Lauf geplanten Datensätze
        /// </summary>
        /// <returns></returns>
        private List<VeltevikObject> LoadPlannedData()
        {
            // Reloads the records planned on the current action, such as failed ids handed over by
            // an earlier run's QUERY_NEXT handling. It uses the same ten-per-query batching and
            // records each clause on the action.
            List<VeltevikObject> allRecords = new List<VeltevikObject>();

            if (Action.PlannedRecordIds != null && Action.PlannedRecordIds.Count > 0)
            {
                List<int> PlannedIds = new List<int>();
                Action.PlannedRecordIds.ForEach(o =>
                    {
                        if (o.Name != null && o.Name.ToLower() == "adressen")
                            PlannedIds.Add(o.Value.ToVeltevikString().ToInt());
                    }
                );
                int countPerLoop = 10;
                int loop = 0;
                while (PlannedIds.Count > 0)
                {
                    loop++;
                    string whereClause = "";

                    if (PlannedIds.Count < countPerLoop)
                        countPerLoop = PlannedIds.Count;

                    for (int i = 0; i < countPerLoop; i++)
                    {
                        whereClause = whereClause.AddOrWhereClause("Adresse eq '" + PlannedIds[i].ToString().ToEscapedSql() + "'");
                    }
                    VeltevikParam whereParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, whereClause);
                    allRecords.AddRange(
                        Source.GetData(SourceSchemaObject, new List<VeltevikParam> { whereParam })
                    );
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loop.ToString(), whereParam.Value.ToString());

                    for (int i = countPerLoop - 1; i >= 0; i--)
                    {
                        PlannedIds.RemoveAt(i);
                    }

                }
            }

            return allRecords;
        }

       
        /// <summary>
        /// Lädt die fehlerhaften Datensätze aus der vorhergehenden Aktion
        /// </summary>
        /// <param name="PreviousAction"></param>
        /// <returns></returns>
        private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
        {
            // Reloads the predecessor's failed ids with the same batching. As FinishProcess files
            // them, these include cancelled records and planned ids that were left unprocessed.
            List<VeltevikObject> allRecords = new List<VeltevikObject>();

            if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
            {
                List<int> FailedIds = new List<int>();
                PreviousAction.FailedRecordIds.ForEach(o =>
                    {
                        if (o.Name != null && o.Name.ToLower() == "adressen")
                            FailedIds.Add(o.Value.ToVeltevikString().ToInt());
                    }
                );
                int countPerLoop = 10;
                int loop = 0;
                while (FailedIds.Count > 0)
                {
                    loop++;
                    string whereClause = "";

                    if (FailedIds.Count < countPerLoop)
                        countPerLoop = FailedIds.Count;

                    for (int i = 0; i < countPerLoop; i++)
                    {
                        whereClause = whereClause.AddOrWhereClause("Adresse eq '" + FailedIds[i].ToString().ToEscapedSql() + "'");
                    }
                    VeltevikParam whereParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, whereClause);
                    allRecords.AddRange(
                        Source.GetData(SourceSchemaObject, new List<VeltevikParam> { whereParam })
                    );
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loop.ToString(), whereParam.Value.ToString());

                    for (int i = countPerLoop - 1; i >= 0; i--)
                    {
                        FailedIds.RemoveAt(i);
                    }

                }
            }

            return allRecords;
        }

        /// <summary>
        /// Lädt die erfolgreichen Datensätze aus der vorhergehenden Aktion
        /// </summary>
        /// <param name="PreviousAction"></param>
        /// <returns></returns>
        private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
        {
            // Merges the predecessor's successful and warned ids into one list; its skipped ids
            // are not part of it.
            List<VeltevikObject> allRecords = new List<VeltevikObject>();
            List<VeltevikParam> successRecords = new List<VeltevikParam>();

            if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
                successRecords.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
            if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
                successRecords.AddRangeUnique(PreviousAction.WarnedRecordIds);


            if (successRecords.Count > 0)
            {
                        
                List<int> SuccessfulIds = new List<int>();
                successRecords.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "adressen")
                        SuccessfulIds.Add(o.Value.ToVeltevikString().ToInt());
                    }
                );
                int countPerLoop = 10;
                int loop = 0;
                while (SuccessfulIds.Count > 0)
                {
                    loop++;
                    string whereClause = "";

                    if (SuccessfulIds.Count < countPerLoop)
                        countPerLoop = SuccessfulIds.Count;

                    for (int i = 0; i < countPerLoop; i++)
                    {
                        whereClause = whereClause.AddOrWhereClause("Adresse eq '" + SuccessfulIds[i].ToString().ToEscapedSql() + "'");
                    }
                    // Unlike the failed and planned loaders, each batch is also restricted by the
                    // process's WhereClause, combined with AND.
                    VeltevikParam whereParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(whereClause));
                    
                    allRecords.AddRange(
                        Source.GetData(SourceSchemaObject, new List<VeltevikParam> { whereParam })
                    );
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loop.ToString(), whereParam.Value.ToString());

                    for (int i = countPerLoop - 1; i >= 0; i--)
                    {
                        SuccessfulIds.RemoveAt(i);
                    }

                }
            }

            return allRecords;
        }

        /// <summary>
        /// Lädt den AdHoc-Datensatz
        /// </summary>
        /// <returns></returns>
        private List<VeltevikObject> LoadAdhocData()
        {
            OnMessage(MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.");
            List<VeltevikObject> allRecords = new List<VeltevikObject>();
            // The id comes from the action parameter named 'adressen' in any case; a missing or
            // empty value stops the run.
            VeltevikParam SID = Action.Params.Find(a => a.Name.ToLower() == "adressen");
            if (SID == null || string.IsNullOrEmpty(SID.Value.ToVeltevikString()))
                throw new Exception("Der Startparameter 'adressen' wurde nicht im Actiondatensatz gefunden.");

            string myWhereClause = "";

            // A value containing '|:|' is a compound key. StringToColumnList turns it into
            // columns, and each becomes a 'name eq value' term joined with AND. Any other value is
            // taken as the Adresse key.
            if (SID.Value.ToVeltevikString().Contains("|:|"))
            {
                //ComplexKey
                List<VeltevikColumn> complexKey = VeltevikUtils.StringToColumnList(SID.Value.ToVeltevikString());
                if (complexKey.Count == 0)
                    throw new Exception("Der Startparameter '" + SID.Value.ToVeltevikString() + "' ist ungültig.");

                complexKey.ForEach(
                    c => myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'")
                );
            }
            else
                myWhereClause = "Adresse eq '" + SID.Value.ToVeltevikString().ToEscapedSql() + "'";

            // The process WhereClause is combined with AND, so an address outside the configured
            // filter is not found and the ad hoc run fails; the clause used is stored on the
            // action.
            List<VeltevikObject> tempRecord = Source.GetData(SourceSchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause)) });
            Action.SetParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause));
            // Zero matches and several matches both count as not found.
            if (tempRecord.Count == 1)
            {
                allRecords.Add(tempRecord[0]);
            }
            else
                throw new Exception("Der Datensatz mit der Id " + SID.Value.ToVeltevikString() + " wurde nicht gefunden.");
            
            
            return allRecords;
        }

        /// <summary>
        /// Lädt alle Datensätze im Rahmen einer Komplett- bzw. Initial-Synchronisierung 
        /// </summary>
        /// <returns></returns>
        private List<VeltevikObject> LoadAllData()
        {
            // Loads everything matching WhereClause, ordered by the first source id column; the
            // same parameters are appended to the action's params as a record of the query.
            OnMessage(MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.");
            List<VeltevikParam> loadAllParams = new List<VeltevikParam>();
            loadAllParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
            loadAllParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_ORDER, SourceSchemaObject.IdColumns[0].Name));
            Action.Params.AddRange(loadAllParams);
            return Source.GetData(SourceSchemaObject, loadAllParams);
        }

        /// <summary>
        /// Lädt alle zu synchronisierenden Datensätze, die sich seit der letzten Synchronsisierung geändert haben bzw. neu hinzugekommen sind
        /// </summary>
        /// <returns></returns>
        private List<VeltevikObject> LoadChangedData()
        {
            // Delta load in three parts: addresses changed since LAST_SYNCH_VERSION_PROCESS, then
            // addresses whose Kontokorrent rows changed, then addresses whose
            // adressenbelegartenkommunikation rows changed. LAST_SYNCH_VERSION_PROCESS must be
            // set, which RunProcess ensures before calling this.
            List<VeltevikObject> allRecords = new List<VeltevikObject>();
            OnMessage(MessageLevels.Feedback, "Lade geänderte Datensätze seit Version: " + LAST_SYNCH_VERSION_PROCESS);
            List<VeltevikParam> loadChangedParams = new List<VeltevikParam>();
            loadChangedParams.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));
            // WhereClause is added only when set, so an empty clause leaves the version as the
            // only filter.
            if (!string.IsNullOrEmpty(WhereClause))
                loadChangedParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
            allRecords = Source.GetData(SourceSchemaObject, loadChangedParams);
            Action.Params.AddRange(loadChangedParams);


            // An address already in the list is not loaded twice. A changed Kontokorrent row
            // brings in its address only if the filtered lookup finds it exactly once and its
            // first Kontokorrent object has the same Kto. A change on Kto 2 of an address whose
            // first Kontokorrent object is Kto 1 is ignored.
            foreach (VeltevikObject KontoObject in LoadChangedKontokorrent())
            {
                if (!allRecords.Exists(o => o.IdColumns[0].Value.ToVeltevikString() == KontoObject["Adresse"].Value.ToVeltevikString()))
                {
                    List<VeltevikObject> tempRecord = Source.GetData(SourceSchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("Adresse eq '" + KontoObject["Adresse"].Value.ToVeltevikString().ToEscapedSql() + "'")) });
                    if (tempRecord.Count == 1)
                    {
                        VeltevikObjectGroup KontoGroup = tempRecord[0].ObjectGroups.Find(o => o.Name.ToLower() == "kontokorrent");
                        if (KontoGroup != null && KontoGroup.Objects != null && KontoGroup.Objects.Count > 0 && KontoGroup.Objects[0]["Kto"].Value.ToVeltevikString() == KontoObject["Kto"].Value.ToVeltevikString())
                            allRecords.Add(tempRecord[0]);
                    }
                }
            }
            // Changed adressenbelegartenkommunikation rows bring in their address without any Kto
            // check, again only when the filtered lookup returns exactly one record.
            foreach (VeltevikObject BelegartenKommunikationObject in LoadChangedBelegartenKommunikation())
            {
                if (!allRecords.Exists(o => o.IdColumns[0].Value.ToVeltevikString() == BelegartenKommunikationObject["Adresse"].Value.ToVeltevikString()))
                {
                    List<VeltevikObject> tempRecord = Source.GetData(SourceSchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("Adresse eq '" + BelegartenKommunikationObject["Adresse"].Value.ToVeltevikString().ToEscapedSql() + "'")) });
                    if (tempRecord.Count == 1)
                    {
                        allRecords.Add(tempRecord[0]);
                    }
                }
            }
            if (allRecords.Count == 1)
                OnMessage(MessageLevels.Feedback, "Es wurde " + allRecords.Count + " Datensatz gefunden, der sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert hat.");
            else
                OnMessage(MessageLevels.Feedback, "Es wurden " + allRecords.Count + " Datensätze gefunden, die sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert haben.");
            return allRecords;
        }

        /// <summary>
        /// Returns the Kontokorrent rows changed since the last process version, or an empty list
        /// when the source schema has no group of that name.
        /// </summary>
        private List<VeltevikObject> LoadChangedKontokorrent()
        {
            List<VeltevikObject> changedKontoObjects = new List<VeltevikObject>();
            List<VeltevikParam> loadChangedKonto = new List<VeltevikParam>();
            loadChangedKonto.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));
            VeltevikSchemaObjectGroup KontoGroup = SourceSchemaObject.ObjectGroups.Find(item => item.Name.ToLower() == "kontokorrent");
            if (KontoGroup != null)
            {
                changedKontoObjects = Source.GetData(KontoGroup.SchemaObject, loadChangedKonto);
            }
            return changedKontoObjects;
        }

        /// <summary>
        /// Works like LoadChangedKontokorrent for the adressenbelegartenkommunikation group; the
        /// local name KontoGroup is reused for that group.
        /// </summary>
        private List<VeltevikObject> LoadChangedBelegartenKommunikation()
        {
            List<VeltevikObject> changedBelegartenKommunikationObjects = new List<VeltevikObject>();
            List<VeltevikParam> loadChangedBelegartenKommunikation = new List<VeltevikParam>();
            loadChangedBelegartenKommunikation.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));
            VeltevikSchemaObjectGroup KontoGroup = SourceSchemaObject.ObjectGroups.Find(item => item.Name.ToLower() == "adressenbelegartenkommunikation");
            if (KontoGroup != null)
            {
                changedBelegartenKommunikationObjects = Source.GetData(KontoGroup.SchemaObject, loadChangedBelegartenKommunikation);
            }
            return changedBelegartenKommunikationObjects;
        }

        #endregion

    }
}
