/*
 * Copies contact-person records from an OL connection into SF contact records, linking each one to
 * the SF account already mapped to the contact's Adresse. RunProcess chooses which records to load
 * from the action's start type, can transform and filter them in a DataTable, then hands each
 * record to ProcessObject and collects every VeltevikJobResult in one list. ProcessObject resolves
 * the account, gets a mapping and target object from FindOrCreateDataMapping, settles version or
 * date conflicts, writes the record and advances the mappings. FinishProcess turns the results
 * into the action's id lists and status, stores the new sync version and queues follow-up, repeat
 * and post-process actions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Data.OleDb;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Common;
using VELTEVIK.Types.Exceptions;
using VELTEVIK.DataConversion;


namespace SF_OL_Processes
{
    /// <summary>
    /// Concrete OL-to-SF process for contact persons. Its only own fields are the two NonSerialized
    /// ones below. The record lists _AllRecords, _FailedRecords, _SuccessfulRecords, _RepeatRecords
    /// and _CurrentRecords are not declared in this class; RunProcess and ProcessObject fill them
    /// during one run.
    /// </summary>
    [Serializable]
    [System.ComponentModel.DefaultProperty("Name")]
    public class OL_Ansprechpartner_SF_Contact : SF_OL_Processes.OL_SF
    {
        /// <summary>
        /// Account schema of the target connection. RunProcess loads it on every run and aborts
        /// with a fatal error if it is null, so a target connection without an "account" schema
        /// object can never synchronize contacts. NonSerialized, so it is not stored with the
        /// process definition.
        /// </summary>
        [NonSerialized]
        private VeltevikSchemaObject SchemaAccountObject = null;
        /// <summary>
        /// Read-only label shown in the property grid under "Zusätzliche Informationen". The getter
        /// always returns the same fixed string.
        /// </summary>
        [System.ComponentModel.Category("Zusätzliche Informationen")]
        [System.ComponentModel.DisplayName("Adaptername")]
        public override string AdapterName
        {
            get
            {
                return "S100 Ansprechpartner => SF Contact";
            }
        }

        /// <summary>
        /// SF account ids collected in FinishProcess from Success results that carry an "Account"
        /// parameter. When the post-process reads from "account", these ids become its planned
        /// records. NonSerialized, so they exist only for the current run.
        /// </summary>
        [NonSerialized]
        List<string> _SuccessfulAccountIds = new List<string>();

        #region Initialisierer


        //Default Ctor für Datenbaklage aus Nicht-DesktopClienten! Nötig, damit der DeSerializer das Objekt erstellen kann!            
        public OL_Ansprechpartner_SF_Contact() : base()
        {
            //Internen Namen setzen            
            base.InternalName = "";
            // SourceObject and TargetObject are compared case-insensitively with schema object
            // names in RunProcess. SourceObject is also the name prefix that
            // FindOrCreateDataMapping looks for in RepeatRecordIds. Changing either string changes
            // which schemas are found and which repeat entries match.
            base.Name = "Ansprechpartner nach SF Contact";
            base.SourceObject = "ansprechpartner";
            base.TargetObject = "contact";
            // Text shown to the user when the process is configured. It warns that the templates
            // read the single name fields and not the combined Ansprechpartner field.
            base.DialogInfo = "Kontrollieren Sie die Datenqualität der Felder Ansprechpartner, Anrede, Vorname und Nachname.\r\n" +
"Die Standardvorlagen verwenden die Einzelfelder als Quelle. Falls nur das Feld Ansprechpartner gepflegt ist, kann es zu Datenverlust kommen.";
            // Fixes the direction: reads from an OL connection and writes to an SF connection.
            // ProcessObject relies on this when it swaps SourceConnectionId and TargetConnectionId
            // to search mappings of the reverse account process.
            base.SourceType = ConnectionTypes.OL;
            base.TargetType = ConnectionTypes.SF;            
        }



        #endregion

        #region RunProcess
        /// <summary>
        /// Runs one action end to end: load, transform, filter, write and finish. Every failure
        /// inside the try is turned into an action status: a cancel exception gives Canceled, the
        /// rollback exception gives Complete, and any other exception gives Failed. FinishProcess
        /// or FinishProcessRollback then always runs with whatever results were collected before
        /// the failure, and the target connection is closed at the end.
        /// </summary>
        public override void RunProcess()
        {
            // Declared outside the try so that results collected before a fatal error still reach
            // FinishProcess. It receives rollback results, records that failed DataTable
            // conversion, and one entry per record from ProcessObject.
            List<VeltevikJobResult> results = new List<VeltevikJobResult>();
            try
            {                
                //Sicherstellen, dass der Prozess in Wartestatus bleibt
                //Damit wird gewährleistet, dass VBS-Prozesse nicht automatisch auf fertigstellen
                //gestellt werden
                OnProgress(ProcessStatusTypes.STARTED);
                
                #region Prozesssteuerung
                //Prozesssteuerung//////////////////////////////////////////////////////////                
                _Source.LogMethod = OnMessage;
                // Hands the process's logging and cancel callbacks to both connectors, so that
                // long GetData and SetData calls can report messages and notice a user cancel.
                _Source.GetCancellationPending = GetCancellationPending;                
                _Target.LogMethod = OnMessage;
                _Target.GetCancellationPending = GetCancellationPending; 
                //Prozesssteuerung//////////////////////////////////////////////////////////
                #endregion
                //SchemaAccountObject für Ansprechpartner =============================================
                int PreviousActionId = -1;
                // Set only on the Scheduled, Single, Successor and FailRepeat paths, from the
                // PREVIOUS_ACTION_ID parameter. It tells the loaders which earlier action's
                // repeat, failed or successful lists to reload.
                VeltevikAction PreviousAction = null;

                // Schema lookup ignores case on both sides, so a schema object named
                // "Ansprechpartner" matches the SourceObject "ansprechpartner". If no match is
                // found, the field stays null and the checks below abort the run.
                _SourceSchemaObject= Source.SchemaObjects.Find(delegate(VeltevikSchemaObject item) { return item.Name.ToLower() == this.SourceObject.ToLower(); });                
                _TargetSchemaObject = Target.SchemaObjects.Find(delegate(VeltevikSchemaObject item) { return item.Name.ToLower() == this.TargetObject.ToLower(); });
                // The account schema is read straight from the stored schema of the target
                // connection, not from the connector's live SchemaObjects list like the two
                // lookups above.
                SchemaAccountObject = VeltevikDatabaseWrapper.Instance.GetSchemaObject((int)this.TargetConnectionId, "account");

                //Fehlerprüfung Properties ================================
                if (SourceSchemaObject == null)
                {
                    // These exceptions land in the generic catch, so a missing schema gives a
                    // Failed action with no records processed. In FinishProcess this takes the
                    // global-error path, because FailedRecordIds stays empty.
                    throw new Exception("Das Quell-Schema fehlt.");
                }
                if (TargetSchemaObject == null)
                {
                    throw new Exception("Das Ziel-Schema fehlt.");
                }
                if (SchemaAccountObject == null)
                {
                    throw new Exception("Das Account-Schema fehlt.");
                }
                //End Fehlerprüfung Properties ================================

                _AllRecords.Clear();
                // _AllRecords was cleared just above, so a process instance that is run again
                // starts from an empty record list and does not carry over records from the
                // previous run.
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Synchronisierung wird gestartet.", null);
                                
                //Verbindung zum Quellsystem prüfen
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.", null);
                // Validate returns the problem as an Exception instead of throwing it. Rethrowing
                // it here turns a broken source connection into a Failed action before any data is
                // loaded.
                Exception validation = Source.Validate();
                if (validation != null) throw validation;
                // A cancel requested before loading skips all loading. FinishProcess then sees
                // Canceled status and empty result lists.
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                //Aktion Rollback ===============================================================
                if (this.Action.StartType == ActionStartTypes.Rollback)
                {
                    // Rollback restores at most one record: the int data entry whose data_id
                    // equals this parameter. Whether or not that entry exists and the restore
                    // succeeds, the rollback exception below always follows. It ends the try with
                    // status Complete, and FinishProcessRollback then evaluates the single result.
                    int i_UndoActionId = Action.GetParam<int>(DefaultParamNames.ROLLBACK_INTDATA_ID, 0);
                    if (i_UndoActionId > 0)
                    {
                        OnProgress(VELTEVIK.Types.ProcessStatusTypes.GETDATA);
                        // The filter is built from an int, so only a plain number is put into it.
                        // More or fewer than exactly one matching entry means nothing is restored.
                        List<VeltevikIntData> dataList = VeltevikDatabaseWrapper.Instance.GetIntData("data_id = " + i_UndoActionId.ToString());
                        if (dataList.Count == 1)
                        {
                            OnProgress(VELTEVIK.Types.ProcessStatusTypes.SETDATA);
                            results.Add(RollBackObject(dataList[0]));                            
                        }
                    }
                    // Used as a jump out of the try. The Rollback path must never go on to the
                    // normal loading below.
                    throw new VeltevikOperationRollbackException();
                }
                //End Aktion Rollback ===============================================================
                //Prozess VBS-Datensatzversion aus VBS Datensatz holen
                CURRENT_OL_VERSION = this.Source.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION, 0);
                // CURRENT_OL_VERSION was just read from the source connection's SYS_CHANGE_VERSION
                // parameter, with 0 as the fallback. FinishProcess later stores it as the last
                // synchronized version, and records that carry no version of their own use it when
                // their mappings are advanced.
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Aktuelle Datensatz-Version lautet: " + CURRENT_OL_VERSION, null);
                OnProgress(VELTEVIK.Types.ProcessStatusTypes.GETDATA);
                
                // Chooses the record set. A start type not listed here (Rollback has already left
                // the try) leaves _AllRecords empty, and the run then ends with the "no records
                // found" message.
                switch (this.Action.StartType)
                {
                    case ActionStartTypes.AdHoc:
                        // AdHoc replaces the list instead of merging into it. LoadAdhocData
                        // returns exactly one record or throws, so an AdHoc run writes one contact
                        // or fails as a whole.
                        _AllRecords = LoadAdhocData();
                        break;
                    case ActionStartTypes.Scheduled:
                    case ActionStartTypes.Single:
                        // Incremental loading happens only when no full run is forced and a last
                        // synchronized version exists. Otherwise every record allowed by
                        // WhereClause is loaded. In incremental mode, repeat, planned and changed
                        // records are merged with AddRangeUnique, so a record found by more than
                        // one loader is not added again.
                        if (!this.ForceNextRunInitial && !this.ForceQueryAll && LAST_SYNCH_VERSION_PROCESS != null)
                        {
                            // Laden, wenn eine vorherige Aktion angegeben wurde
                            PreviousActionId = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                            // In scheduled runs the previous action is optional. It is only used
                            // to pick up records that an earlier run marked for repetition;
                            // FinishProcess sets this parameter on the next own action when
                            // repeats exist.
                            if (PreviousActionId > 0)
                            {
                                PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(PreviousActionId);
                                if (PreviousAction != null)
                                {
                                    _AllRecords.AddRangeUnique(LoadRepeatData(PreviousAction));
                                }
                            }
                            
                            // Geplante Datensätze laden
                            _AllRecords.AddRangeUnique(LoadPlannedData());
                            
                            //Geänderte Sätze laden
                            _AllRecords.AddRangeUnique(LoadChangedData());
                        }
                        else
                        {
                            _AllRecords.AddRangeUnique(LoadAllData());
                        }
                        break;
                    // Successor runs are queued by another process's FinishProcess and reprocess
                    // that action's successful and warned records. FailRepeat runs reprocess its
                    // failed records. Both require a valid previous action and otherwise fail
                    // before any writing.
                    case ActionStartTypes.Successor:
                    case ActionStartTypes.FailRepeat:
                        // Laden von Aktion (Wiederholung)
                        PreviousActionId = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                        
                        if (PreviousActionId <= 0)
                        {
                            throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
                        }
                        
                        PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(PreviousActionId);
                        if (PreviousAction == null)
                        {
                            throw new Exception("Die zu wiederholende Aktion mit der ID '" + PreviousActionId + "' wurde nicht gefunden.");
                        }

                        if(this.Action.StartType == ActionStartTypes.FailRepeat)
                        {
                            _AllRecords.AddRangeUnique(LoadFailedData(PreviousAction));
                        }
                        else
                        {
                            _AllRecords.AddRangeUnique(LoadSuccessfulData(PreviousAction));
                        }
                        break;
                }
                
                //Synchronisieren
                if (this.ProcessStatus.CountTotal > 0)
                {
                    // The target connection is validated only when there is at least one record to
                    // write, so an empty run never touches the target.
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Prüfe Verbindung zu SF.", null);
                    validation = Target.Validate();
                    if (validation != null)
                        throw validation;
                    
                    // Process über Plan setzen
                    Action.PlannedRecordIds.AddRangeUnique(_AllRecords.Select(o => new VeltevikParam("Ansprechpartner", o.IdColumns[0].Value)).ToList());
                    Server.SAVE_Action(Action);
                    //Ausgabe

                    if (this.ProcessStatus.CountTotal > 1)
                    {
                        // Only the wording changes: "Datensätze" for more than one record,
                        // "Datensatz" for exactly one.
                        OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Es wurden " + ProcessStatus.CountTotal + " Datensätze gefunden.", null);
                    }//if ProcessStatus.CountTotal > 1
                    else
                    {
                        OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Es wurde " + ProcessStatus.CountTotal + " Datensatz gefunden.", null);
                    }//else => if ProcessStatus.CountTotal > 1
                    
                    //ProgressReport
                    OnProgress();
                    // Cancelling here happens after the planned ids are saved. FinishProcess will
                    // report every planned record as failed.
                    if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                    
                    // WhereClause und Transformation beachten
                    if (this.ConversionSteps.Count > 0 || !String.IsNullOrEmpty(SecondWhereClause))
                    {
                        // Holds the columns that the conversion steps add. It stays empty when
                        // only the second filter is configured.
                        List<VeltevikSchemaColumn> newColumns = new List<VeltevikSchemaColumn>();
                        OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Transformation wird durchgeführt.", null);

                        //ProgressReport
                        OnProgress(VELTEVIK.Types.ProcessStatusTypes.CONVERTDATA);

                        OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Transformationstabelle wird erstellt.", null);
                        // Builds an empty table with one DataColumn per column of the source
                        // schema, including all object columns. The records are then added to it
                        // one row each.
                        System.Data.DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));

                        // Walks the records from last to first, so RemoveAt on a failing record
                        // does not shift the records still to be visited. As a result the table
                        // rows are in reverse order: with records A, B, C, row 0 holds C, row 1
                        // holds B and row 2 holds A. The two index mappings further down depend on
                        // this reversal.
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                            }
                            catch (VeltevikOperationAmbiguousLinkTypeException e)
                            {
                                // A record with an ambiguous link type fails as a whole. It is
                                // logged, added to _FailedRecords, given a Failed result with
                                // TaskNumber -1 and taken out of _AllRecords, so it is neither
                                // transformed nor written. Its planned id is removed in
                                // FinishProcess because a result for it now exists.
                                VeltevikJobResult result2 = new VeltevikJobResult();
                                result2.Result = VeltevikJobResultTypes.Failed;
                                result2.SourceObject = _AllRecords[i];
                                result2.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + (e.Message != null ? e.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                results.Add(result2);
                                _AllRecords.RemoveAt(i);
                            }
                            catch (Exception e)
                            {
                                // Any other conversion error is handled the same way. The result's
                                // source object is a fresh object with only the record's name and
                                // id columns; FinishProcess needs just the first id column from
                                // it.
                                VeltevikJobResult result2 = new VeltevikJobResult();
                                result2.Result = VeltevikJobResultTypes.Failed;
                                result2.SourceObject = new VeltevikObject(_AllRecords[i].Name);
                                if (_AllRecords[i].IdColumns.Count > 0)
                                {
                                    result2.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
                                }
                                result2.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + (e.Message != null ? e.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                results.Add(result2);
                                _AllRecords.RemoveAt(i);
                            }
                        }
                        //ProgressReport
                        if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                        // WhereClause und Transformation beachten
                        if (this.ConversionSteps.Count > 0)
                        {
                            // GetNewColumns is read before Run, so the added columns are known
                            // when they are appended to each record below. The converter works
                            // directly on SourceData and gets both connectors for lookups, plus
                            // the process log.
                            VeltevikDataConverter converter = new VeltevikDataConverter(this.ConversionSteps);
                            newColumns = converter.GetNewColumns();
                            converter.Data = SourceData;
                            converter.Source = _Source;
                            converter.Target = _Target;                        
                            converter.LogMethod = OnMessage;
                            OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Transformation wird gestartet.", null);
                            converter.Run();
                            //ProgressReport
                            if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                            OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Resultat der Transformation wird übernommen.", null);
                            if (SourceData.Rows.Count > 0)
                            {
                                // Undoes the reverse row order. For 3 rows: i=3 gives record 0 and
                                // row 2, i=2 gives record 1 and row 1, i=1 gives record 2 and row
                                // 0. Each record first receives the new columns and is then
                                // overwritten with the converted row values, which also carry the
                                // new columns' results. The two lists only stay aligned if the
                                // converter keeps the row count.
                                for (int i = SourceData.Rows.Count; i > 0; i--)
                                {
                                    foreach (VeltevikSchemaColumn column in newColumns)
                                    {
                                        _AllRecords[SourceData.Rows.Count - i].Columns.Add(column.ToVeltevikColumn());
                                    }
                                    _AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
                                }
                            }
                        }

                        
                        //Second Filter
                        if (!String.IsNullOrEmpty(SecondWhereClause))
                        {
                            OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.", null);
                            // SecondWhereClause uses DataTable.Select filter-expression syntax and
                            // runs on the transformed values, so it can filter on columns that
                            // only the conversion produced.
                            System.Data.DataRow[] filteredDataRow = SourceData.Select(SecondWhereClause);
                            
                            // Row i belongs to record Count-1-i because of the reverse fill. As i
                            // rises, removals happen at falling record indexes, which never shifts
                            // a record still to be checked. Example with 3 rows where only row 0
                            // fails: record 2 is removed and records 0 and 1 keep their indexes.
                            // The table itself is not changed, so its row count stays fixed during
                            // the loop.
                            for (int i = 0; i < SourceData.Rows.Count; i++)
                            {
                                if (!filteredDataRow.Contains(SourceData.Rows[i]))
                                {

                                    // A filtered-out record also loses its planned entry.
                                    // FinishProcess would otherwise move it to FailedRecordIds,
                                    // because it never gets a result.
                                    int plannedIndex = this.Action.PlannedRecordIds.FindIndex(item => item.Name == "Ansprechpartner" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value);
                                    if (plannedIndex > -1) this.Action.PlannedRecordIds.RemoveAt(plannedIndex);
                                    _AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
                                    
                                }
                            }
                            // Saves the reduced planned list so that the stored action matches
                            // what is actually written.
                            Server.SAVE_Action(Action);
                        }
                        // The table only served as a workspace. The records keep the converted
                        // values, and CountTotal can now be 0, in which case the write loop below
                        // does nothing.
                        SourceData.Clear();
                        SourceData.Dispose();
                        if (ProcessStatus.CountTotal == 0) { OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.", null); }
                    }
                    else
                    {
                        OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Es wurde keine Transformation festgelegt.", null);
                    }
                    //ProgressReport
					if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                    // Writing is sequential. Each record gets its index as task number, and a
                    // cancel is checked after every record. Records not reached yet stay in
                    // PlannedRecordIds and end up as failed in FinishProcess. The loop indexes
                    // _AllRecords up to ProcessStatus.CountTotal, so that count has to match the
                    // list size after conversion and filtering.
                    OnProgress(VELTEVIK.Types.ProcessStatusTypes.SETDATA);
                    
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        VeltevikStartObjectProcess StartObject = new VeltevikStartObjectProcess(_AllRecords[i], _TargetSchemaObject, i);
                        results.Add(this.ProcessObject(StartObject));
                        if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                    }

                    //ProgressReport
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Schreibvorgang ist abgeschlossen.", null);
                }// if (this.ProcessStatus.CountTotal > 0)
                else
                {
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.", null);
                }
            }//Try(Source)
            catch(VeltevikOperationCanceledException)
            {
                // The user cancelled somewhere in the try. FinishProcess reports this as an error
                // and does not advance the synchronization version.
                Action.Status = ActionStatus.Canceled;
            }//On VeltevikOperationCanceledException 
            catch(VeltevikOperationRollbackException)
            {
                // The normal end of a rollback run. Complete is set here no matter what
                // RollBackObject returned; the per-record outcome is in results.
                Action.Status = ActionStatus.Complete;
            }//On VeltevikOperationRollbackException 
            catch(Exception fatal)
            {
                // Any other exception aborts the remaining records. It is logged without a source
                // object, and FinishProcess decides between a global error (no failed ids) and
                // record failures (unprocessed planned ids count as failed).
                OnError(fatal, null);
                Action.Status = ActionStatus.Failed;
            }
            // Nachbereitung, Plaubilitätsprüfung, ...
            if (Action.StartType == ActionStartTypes.Rollback)
            {
                // Rollback results are evaluated separately from normal runs. The version update
                // and the follow-up actions in FinishProcess are therefore not applied to a
                // rollback.
                FinishProcessRollback(results);
            }
            else
            {
                FinishProcess(results);
            }
            // Verbindungen schließen
            _Target.Close();
        }
        #endregion

        #region ProcessObjectMethods
        
        /// <summary>
        /// Writes a stored snapshot of a contact back to SF. It reloads the current target record
        /// by the mapping's target id and stores that current state as new int data under the same
        /// mapping. It marks as updated only the snapshot columns whose value differs from the
        /// current target, removes target ids from group objects that no longer exist in SF, writes
        /// the snapshot and advances the mappings. Returns Success, Cancelled or Failed; its
        /// messages are always logged in finally.
        /// </summary>
        private VeltevikJobResult RollBackObject(VeltevikIntData IntData)
        {
            VeltevikObject NewObject = null;
            Exception SaveException = null;
            VeltevikJobResult result = new VeltevikJobResult();
            result.Result = VeltevikJobResultTypes.None;
            result.SourceObject = IntData.Object;
            // The first id column of the stored object is assumed to exist; it identifies the
            // record in every message of this method.
            string objectDescription = string.Format("Contact {0}", IntData.Object.IdColumns[0].Value);
            string methodDescription = string.Format("RollBackObject => Contact {0}", IntData.Object.IdColumns[0].Value);
            //ProgressReport
            OnProgress();
            try
            {                
                //ProgressReport
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Zieldatensatz mit der ID '" + IntData.DataMapping.TargetRecordId + "' wird nachgeladen."));
                List<VeltevikParam> param = new List<VeltevikParam>();
                // The id is quoted here, as in the lookup in FindOrCreateDataMapping.
                param.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id = '" + IntData.DataMapping.TargetRecordId + "'"));
                List<VeltevikObject> list = Target.GetData(TargetSchemaObject, param);
                // Exactly one target record has to exist. None or several leads to ObjectNotFound,
                // and the catch then marks the result Failed without writing anything.
                if (list.Count == 1)
                {
                    NewObject = list[0];
                    //Columns, die vorhanden sind => IsUpdated = true, die nicht vorhanden sind => IsUpdated = false;
                    VeltevikDatabaseWrapper.Instance.SaveIntData(NewObject, IntData.DataMapping);
                }
                else
                {
                    //ObjectNotFound Exception erstellen
                    throw new ObjectNotFound();
                }
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                
                // Marks only real differences as updated. Values are compared as strings from
                // ToVeltevikString, so 5 and "5" count as equal. A column that the current target
                // record does not have is never sent as updated.
                foreach (VeltevikColumn column in IntData.Object.Columns)
                {
                    if (NewObject[column.Name] != null)
                    {
                        if (Extensions.ToVeltevikString(NewObject[column.Name].Value) != Extensions.ToVeltevikString(column.Value))
                        {
                            column.SetIsUpdated(true);
                        }
                        else
                        {
                            column.SetIsUpdated(false);
                        }
                    }
                    else
                    {
                        column.SetIsUpdated(false);
                    }
                }
                // Group objects are paired by case-insensitive group name, and inside a group by
                // case-insensitive link type. Matched members get the same per-column comparison
                // as the main object.
                foreach (VeltevikObjectGroup ObjectGroup in IntData.Object.ObjectGroups)
                {
                    VeltevikObjectGroup TargetObjectGroup = NewObject.ObjectGroups.Find(delegate(VeltevikObjectGroup o) { return o.Name.ToLower() == ObjectGroup.Name.ToLower(); });
                    if (TargetObjectGroup != null)
                    {
                        foreach (VeltevikObject GroupObject in ObjectGroup.Objects)
                        {
                            VeltevikObject TargetGroupObject = TargetObjectGroup.Objects.Find(delegate(VeltevikObject o) { return Extensions.ToVeltevikString(o.LinkType).ToLower() == Extensions.ToVeltevikString(GroupObject.LinkType).ToLower(); });
                            if (TargetGroupObject != null)
                            {
                                foreach (VeltevikColumn column in GroupObject.Columns)
                                {
                                    if (TargetGroupObject[column.Name] != null)
                                    {
                                        if (Extensions.ToVeltevikString(TargetGroupObject[column.Name].Value) != Extensions.ToVeltevikString(column.Value))
                                        {
                                            column.SetIsUpdated(true);
                                        }
                                        else
                                        {
                                            column.SetIsUpdated(false);
                                        }
                                    }
                                    else
                                    {
                                        column.SetIsUpdated(false);
                                    }
                                }
                            }
                            else
                            {
                                //GroupObject existiert nicht => löschen
                                VeltevikColumn idColumn = GroupObject.Columns.Find(item => item.Name.ToLower() == GroupObject.IdColumns[0].Name.ToLower());
                                // The snapshot member has no counterpart in the target anymore.
                                // Dropping its id column and clearing IdColumns means the write
                                // does not refer to a target group record that is missing.
                                if (idColumn != null)
                                {
                                    GroupObject.Columns.Remove(idColumn);
                                }
                                GroupObject.IdColumns = new List<VeltevikColumn>();
                            }
                        }
                    }
                    else
                    {
                        //ObjektGrouop existiert nicht => löschen
                        foreach (VeltevikObject GroupObject in ObjectGroup.Objects)
                        {
                            VeltevikColumn idColumn = GroupObject.Columns.Find(item => item.Name.ToLower() == GroupObject.IdColumns[0].Name.ToLower());
                            if (idColumn != null)
                            {
                                GroupObject.Columns.Remove(idColumn);
                            }
                            GroupObject.IdColumns = new List<VeltevikColumn>();
                        }
                    }
                }

                // SetData reports a save problem through SaveException instead of throwing. That
                // exception is rethrown only after the mappings below have been advanced, and the
                // catch then turns the result into Failed.
                NewObject = Target.SetData(IntData.Object, TargetSchemaObject, out SaveException);
                result.Messages.Add(new VeltevikMessageDebugInfo(objectDescription + " wurde gespeichert."));
                // Prefers the target's own last-modified value, so the mapping date matches SF.
                // Without it the local time is used and an error-level message is added.
                DateTime dtLastModified = DateTime.Now;
                
                if (NewObject.UpdatedDateColumn != null
                    && NewObject.UpdatedDateColumn.HasValue)
                {
                    dtLastModified = (DateTime)NewObject.UpdatedDateColumn.Value;
                }
                else
                {
                    result.Messages.Add(new VeltevikMessageError("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));
                }
                
                // The mapping keeps the version it had before the rollback. Only a mapping without
                // a stored version falls back to CURRENT_OL_VERSION. The own, complementary and
                // parallel mappings all get the same version and date.
                int? oldVersion = IntData.DataMapping.GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, null);
                IncreaseOwnDataMapping(IntData.DataMapping, oldVersion.HasValue ? oldVersion.Value : CURRENT_OL_VERSION, dtLastModified, ref result, false, false);
                IncreaseComplementaryMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, oldVersion.HasValue ? oldVersion.Value : CURRENT_OL_VERSION, dtLastModified, ref result, false, false);
                IncreaseParallelMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, oldVersion.HasValue ? oldVersion.Value : CURRENT_OL_VERSION, dtLastModified, ref result, true, false);
                result.Result = VeltevikJobResultTypes.Success;
                
                if (SaveException != null)
                {
                    throw SaveException;
                }

                result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " wurde erfolgreich wiederhergestellt."));
            }
            catch (VeltevikOperationCanceledException)//Canceled
            {
                //ObjectDescription vor jede Feedbackmeldung einfügen
                result.Result = VeltevikJobResultTypes.Cancelled;
                result.Messages.Add(new VeltevikMessageDebugInfo(objectDescription + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }//On (VeltevikOperationCanceledException aus ProcessSource)
            catch (Exception e)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                //MethodDescription vor jede Fehlerausgabe einfügen
                result.Error = new Exception(methodDescription + ":", e); ;
            }//On (Exception aus ProcessSource)
            finally
            {
                //ProgressReport
                OnProgress();
                // The lock keeps one record's messages together when several records are handled
                // at the same time. Messages and errors are only written to the log here in
                // finally, so cancelled and failed records report their collected messages as
                // well.
                lock (_locker)
                {
                    foreach (VeltevikMessage m in result.Messages)
                    {
                        OnMessage(m.Level, m.Message, result.SourceObject);
                    }
                    if (result.Error != null) { OnError(result.Error, result.SourceObject); }
                }
            }//finally => On (Alle Exceptions aus ProcessObject)
            return result;
        }

        /// <summary>
        /// Überträgt einen einzelnen Datensatz an das CRM-System.
        /// </summary>
        /// <param name="StartObject">Der Datensatz, der übertragen werden soll, mit seiner Indexnummer.</param>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            // bCrmChanged becomes true when the mapping shows a higher version than the source, or
            // when the target changed after the last sync. bNew records whether the target object
            // was new before SetData. Both flags decide later how far the mappings are advanced.
            bool bCrmChanged = false;
            bool bNew = false;
            Exception ex = null;
            VeltevikObject CurrentSourceObject = StartObject.SourceObject;
            VeltevikObject CurrentTargetObject = null;
            VeltevikJobResult result = new VeltevikJobResult();
            result.Result = VeltevikJobResultTypes.None;
            result.TaskNumber = StartObject.TaskNumber;
            result.SourceObject = CurrentSourceObject;

            // Every record must have at least one id column. Its first value names the record in
            // messages, is the source id of the mapping, and is the id that FinishProcess files
            // the result under.
            string objectDescription = string.Format("Nummer {0}", CurrentSourceObject.IdColumns[0].Value);
            string methodDescription = string.Format("ProcessObject => Nummer {0}", CurrentSourceObject.IdColumns[0].Value);
            // Change version of this single record. Null or 0 disables the version check, and
            // CURRENT_OL_VERSION is used instead when the mappings are advanced.
            Nullable<int> VBSVersion = CurrentSourceObject.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION, null);

            // Marks the record as in progress for the length of this call; finally takes it out
            // again.
            _CurrentRecords.Add(CurrentSourceObject);
            //ProgressReport
            OnProgress();
            try
            {
                //ProgressReport
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }                
                
                string CurrentSourceId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value);
                // The Adresse column of the contact links it to an account mapping. If the column
                // is missing, reading its Value fails and the record ends as Failed.
                string CurrentAdressenId = Extensions.ToVeltevikString(CurrentSourceObject["Adresse"].Value);
                string CurrentAccountId = null;
                
                StringBuilder builder = new StringBuilder();
                // Looks up the account for the contact's address in the mappings of the matching
                // forward process. That process has to read "adressen" and write "account", use
                // the same source and target connections, and carry the same ClientNumber in its
                // stored XML. Its source id must be the address id. Only the first hit is used;
                // its TargetRecordId is the SF account id.
                builder.Append("map_procid IN ");
                builder.Append("(SELECT p.proc_id FROM Processes p  WHERE ");
                builder.Append("lower(p.proc_targetobject) = 'account' AND ");
                builder.Append("lower(p.proc_sourceobject) = 'adressen' AND ");
                builder.Append("p.proc_sourceid = " + SourceConnectionId + " AND ");
                builder.Append("p.proc_targetid = " + TargetConnectionId + " AND ");
                builder.Append("p.proc_xml.value('(/ProcessBase//ClientNumber/node())[1]', 'nvarchar(50)') = " + ClientNumber.ToString() + ") AND ");
                builder.Append("map_sourceid = '" + Extensions.ToEscapedSql(CurrentAdressenId) + "'");

                List<VeltevikDataMapping> adressList = VeltevikDatabaseWrapper.Instance.GetDataMapping(builder.ToString(), null);
                if (adressList.Count > 0)
                {
                    // A deleted account causes a skip, not a failure. The contact is counted among
                    // the successful records and is not retried.
                    if (adressList[0].TargetIsDeleted)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback("Der Account zur Adresse des Ansprechpartners wurde als gelöscht markiert. Datensatz wird übersprungen."));
                        throw new VeltevikOperationSkippedException();
                    }
                    CurrentAccountId = adressList[0].TargetRecordId;
                }
                else
                {
                    // Prüfung auf umgedrehte Synchronisierung
                    builder = new StringBuilder();
                    // If no forward mapping exists, the reverse process is tried. It reads
                    // "account" and writes "adressen", so the connection ids are swapped and the
                    // address id is matched on the target side. The account id then comes from
                    // SourceRecordId of that mapping. The same deleted flag as above leads to a
                    // skip.
                    builder.Append("map_procid IN ");
                    builder.Append("(SELECT p.proc_id FROM Processes p  WHERE ");
                    builder.Append("lower(p.proc_targetobject) = 'adressen' AND ");
                    builder.Append("lower(p.proc_sourceobject) = 'account' AND ");
                    builder.Append("p.proc_sourceid = " + TargetConnectionId + " AND ");
                    builder.Append("p.proc_targetid = " + SourceConnectionId + " AND ");
                    builder.Append("p.proc_xml.value('(/ProcessBase//ClientNumber/node())[1]', 'nvarchar(50)') = " + ClientNumber.ToString() + ") AND ");
                    builder.Append("map_targetid = '" + Extensions.ToEscapedSql(CurrentAdressenId) + "'");

                    adressList = VeltevikDatabaseWrapper.Instance.GetDataMapping(builder.ToString(), null);
                    
                    // Prüfung
                    if (adressList.Count > 0)
                    {

                        if (adressList[0].TargetIsDeleted)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback("Der Account zur Adresse des Ansprechpartners wurde als gelöscht markiert. Datensatz wird übersprungen."));
                            throw new VeltevikOperationSkippedException();
                        }
                        CurrentAccountId = adressList[0].SourceRecordId;                        
                    }

                    if (adressList.Count == 0)
                    {
                        // No account means the contact cannot be attached. The record ends as
                        // Repeat, goes to _RepeatRecords, and FinishProcess enters it into
                        // RepeatRecordIds with a raised count. The next run picks it up again
                        // through LoadRepeatData.
                        result.Messages.Add(new VeltevikMessageFeedback("Der Account zur Adresse des Ansprechpartners wurde nicht gefunden. Datensatz wird wiederholt."));
                        throw new VeltevikOperationRepeatException();                        
                    }

                }
                
                //ProgressReport
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                

                //****************** Mapping
                VeltevikDataMapping currentMapping = this.FindOrCreateDataMapping(CurrentSourceObject, out CurrentTargetObject, CurrentAccountId, result);
                // A null mapping stands for every "do not write" decision in
                // FindOrCreateDataMapping: a deleted mapping, a SKIP rule, or a target record that
                // has disappeared. All of them end as Skipped.
                if (currentMapping == null) { throw new VeltevikOperationSkippedException(); }

                // Name des Ansprechpartners einfügen
                currentMapping.Description = Extensions.ToVeltevikString(CurrentSourceObject["Ansprechpartner"].Value);

                //****************** Conflict
                if (!ForceQueryAll && currentMapping.ID > 0 && CurrentTargetObject != null)
                {
                    // The conflict check runs only for a mapping that is already stored (ID above
                    // 0) and has a loaded target record, and only if ForceQueryAll is off. Newly
                    // created mappings and mapping-only cases go straight to writing.
                    Nullable<int> SourceVersion = null;
                    Nullable<DateTime> TargetDate = null;
                    Nullable<int> MappingVersion = currentMapping.GetParam<int?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, null);
                    Nullable<DateTime> MappingDate = currentMapping.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, null);
                    Nullable<DateTime> TargetModified = CurrentTargetObject.UpdatedDateColumn != null && CurrentTargetObject.UpdatedDateColumn.HasValue ? (DateTime)CurrentTargetObject.UpdatedDateColumn.Value : (DateTime?)null;

                    // Version rules, for example with mapping version 120: source 140 passes on to
                    // the date check; source 120 means the record is already in sync and is
                    // skipped unless the run is AdHoc; source 100 is lower than the mapping and
                    // counts as a conflict. A missing mapping version or a missing or zero source
                    // version skips the version check with a note.
                    if (MappingVersion == null)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " hat keine Versionsnummer im Mapping. Versionsprüfung wird übersprungen."));
                    }
                    else if (VBSVersion == null || (VBSVersion != null && VBSVersion.Value == 0))
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " hat keine Versionsnummer im Datensatz. Versionsprüfung wird übersprungen."));
                    }
                    else if (MappingVersion.Value > VBSVersion.Value)
                    {
                        SourceVersion = VBSVersion;
                        result.Messages.Add(new VeltevikMessageWarning(String.Format(objectDescription + " hat eine höhere Version im Mapping ({0}), als in der Quelle ({1})", MappingVersion.Value, VBSVersion.Value)));
                        bCrmChanged = true;
                    }
                    else if (VBSVersion.Value == MappingVersion.Value)
                    {
                        //Nachzügler ignorieren
                        if (Action.StartType != ActionStartTypes.AdHoc
                            || (Action.StartType == ActionStartTypes.Successor && Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Scheduled) == ActionStartTypes.AdHoc))
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(String.Format(objectDescription + " ist bereits synchron: Version Mapping = {0}, Version Quelle = {1}.", MappingVersion.Value, VBSVersion.Value)));
                            throw new VeltevikOperationSkippedException();
                        }
                    }

                    // The date check runs only if there is no version conflict. If SF shows a
                    // modification later than the stored sync date, the target was changed outside
                    // this process. SourceVersion and TargetDate are therefore never both set.
                    if (!bCrmChanged)
                    {
                        if (TargetModified == null)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " hat kein Datum im Ziel. Prüfung wird übersprungen."));
                        }
                        else if (MappingDate == null)
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " hat kein Datum im Mapping. Prüfung wird übersprungen."));
                        }
                        else if (Extensions.DateTimeCompareTo((DateTime)TargetModified, (DateTime)MappingDate) > 0)
                        {
                            TargetDate = TargetModified;
                            result.Messages.Add(new VeltevikMessageWarning(String.Format(objectDescription + " hat ein größeres Datum im Ziel ({0}), als im Mapping ({1})", TargetModified, MappingDate)));
                            bCrmChanged = true;
                        }
                    }

                    // SKIP leaves both sides unchanged. USE_TARGET leaves SF unchanged but
                    // advances the own mapping so the same conflict is not reported again.
                    // USE_SOURCE and IGNORE both overwrite SF; IGNORE also keeps the complementary
                    // and parallel mappings from being advanced further below. A value not listed
                    // here also goes on to writing.
                    if(bCrmChanged)
                    {
                        //Konflikt behandeln laut Einstellung
                        switch (ConflictAction)
                        {
                            case ConflictActions.SKIP:
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'SKIP' angewendet."));
                                throw new VeltevikOperationSkippedException();
                            case ConflictActions.USE_TARGET:
                                //Quelle und/oder Ziel zum Mapping dazuaddieren
                                if (SourceVersion != null)
                                {
                                    // At most one of these two calls runs. The date variant passes
                                    // the null SourceVersion together with the target date.
                                    IncreaseOwnDataMapping(currentMapping, SourceVersion, System.DateTime.Now, ref result, false, true);
                                }
                                if (TargetDate != null)
                                {
                                    IncreaseOwnDataMapping(currentMapping, SourceVersion, (DateTime)TargetDate, ref result, true, false);
                                }
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_TARGET' angewendet."));
                                throw new VeltevikOperationSkippedException();
                            case ConflictActions.USE_SOURCE:
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_SOURCE' angewendet."));
                                break;
                            case ConflictActions.IGNORE:
                                result.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'IGNORE' angewendet."));
                                break;
                        }
                    }
                }//if(!Process.bForceQueryAll && currentMapping.ID > 0)
                //ProgressReport
                if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                //******************/Conflict
                
                //****************** SETLocal
                DateTime dtLastModified = DateTime.Now;                
                // A null target object with a valid mapping is the mapping-only result of
                // FindOrCreateDataMapping. Nothing is written in that case and the mapping is only
                // stored.
                if (CurrentTargetObject != null)
                {                    
                    if(currentMapping.ID > 0)
                    {
                        // Saves the target's state before overwriting it, as int data tied to the
                        // mapping. RollBackObject restores this kind of entry. New mappings have
                        // nothing to save.
                        VeltevikDatabaseWrapper.Instance.SaveIntData(CurrentTargetObject, currentMapping);
                    }
                    //ProgressReport
                    if (CancellationPending) { throw new VeltevikOperationCanceledException(); }

                    //Objekt-LocalItem erstellen
                    CurrentTargetObject = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, CurrentTargetObject, CurrentSourceObject, Mappings);

                    // Account-Contact-Kombination prüfen
                    if (CurrentTargetObject["AccountId"] == null || !CurrentTargetObject["AccountId"].HasValue || String.IsNullOrEmpty((string)CurrentTargetObject["AccountId"].Value))
                    {
                        // An empty AccountId is filled with the resolved account. An existing but
                        // different AccountId fails the record instead of moving the contact to
                        // another account. For example, resolved A1 against A2 already in SF gives
                        // Failed, and SF stays unchanged.
                        CurrentTargetObject["AccountId"] = new VeltevikColumn("AccountId", ColumnTypes.String, CurrentAccountId, true);
                    }
                    else
                    {
                        if (CurrentAccountId != Extensions.ToVeltevikString(CurrentTargetObject["AccountId"].Value))
                        {
                            throw new Exception("Die Account-Contact-Kombination im CRM stimmt nicht mit der Ansprechpartner-Adressen-Kombination überein. Erwartet " + CurrentAccountId + " Vorhanden " + Extensions.ToVeltevikString(CurrentTargetObject["AccountId"].Value));
                        }
                    }
                    
                    //ResetAdHoc Felder
                    string TargetFieldState = "veltevik_status" + ClientNumber.ToString() + "__c";
                    // The field names depend on ClientNumber; with ClientNumber 2 this one is
                    // "veltevik_status2__c". The status is set to "Linked" unless it already holds
                    // "Linked" or "Verknüpft". If the field is missing from the schema, a warning
                    // is added, and that alone turns the result into Warnings.
                    if (_TargetSchemaObject[TargetFieldState] != null)
                    {
                        if (CurrentTargetObject[TargetFieldState] == null)
                        {
                            CurrentTargetObject.Columns.Add(new VeltevikColumn(TargetFieldState, ColumnTypes.String, "Linked", true));
                        }
                        else
                        {
                            if (Extensions.ToVeltevikString(CurrentTargetObject[TargetFieldState].Value) != "Linked" && Extensions.ToVeltevikString(CurrentTargetObject[TargetFieldState].Value) != "Verknüpft")
                            {
                                CurrentTargetObject[TargetFieldState].Value = "Linked";
                            }
                        }
                    }
                    else
                    {
                        result.Messages.Add(new VeltevikMessageWarning("Es war vorgesehen, die Spalte '" + TargetFieldState + "' mit dem Wert 'Linked' zu füllen. Die Spalte ist im aktuellen Schema allerdings nicht vorhanden."));
                    }
                    // The reference field is only filled when empty. A source id that is already
                    // stored in SF is never overwritten.
                    if (_TargetSchemaObject["veltevik_refid" + ClientNumber.ToString() + "__c"] != null)
                    {
                        if (CurrentTargetObject["veltevik_refid" + ClientNumber.ToString() + "__c"] == null)
                        {
                            CurrentTargetObject.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber.ToString() + "__c", ColumnTypes.String, CurrentSourceId, true));
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(Extensions.ToVeltevikString(CurrentTargetObject["veltevik_refid" + ClientNumber.ToString() + "__c"].Value)))
                            {
                                CurrentTargetObject["veltevik_refid" + ClientNumber.ToString() + "__c"].Value = CurrentSourceId;
                            }
                        }
                    }
                    // The message field is reset to a single space and not to an empty string,
                    // both when it is added and when an older text is cleared.
                    if (_TargetSchemaObject["veltevik_message" + ClientNumber.ToString() + "__c"] != null)
                    {
                        if (CurrentTargetObject["veltevik_message" + ClientNumber.ToString() + "__c"] == null)
                        {
                            CurrentTargetObject.Columns.Add(new VeltevikColumn("veltevik_message" + ClientNumber.ToString() + "__c", ColumnTypes.String, " ", true));
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(Extensions.ToVeltevikString(CurrentTargetObject["veltevik_message" + ClientNumber.ToString() + "__c"].Value)))
                            {
                                CurrentTargetObject["veltevik_message" + ClientNumber.ToString() + "__c"].Value = " ";
                            }
                        }
                    }
                    //ProgressReport
                    if (CancellationPending) { throw new VeltevikOperationCanceledException(); }
                    // Read before SetData, because SetData returns the saved object. For new
                    // records the flag decides whether complementary sync info is suppressed.
                    if (CurrentTargetObject.IsNewObject)
                    {
                        bNew = true;
                    }
                    CurrentTargetObject = Target.SetData(CurrentTargetObject, TargetSchemaObject, out ex);
                    if (ex != null)
                    {
                        throw ex;
                    }
                    // If the object is still marked new after the write, SF did not create it. The
                    // record is skipped, and the mapping is neither saved nor advanced.
                    if (CurrentTargetObject.IsNewObject)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " wurde übersprungen."));
                        throw new VeltevikOperationSkippedException();
                    }
                    result.Messages.Add(new VeltevikMessageDebugInfo(objectDescription + " wurde gespeichert."));

                    // For new contacts this is where the mapping first gets its target id. For
                    // existing ones the id is written again with the same value.
                    currentMapping.TargetRecordId = Extensions.ToVeltevikString(CurrentTargetObject.IdColumns[0].Value);

                    if (CurrentTargetObject.UpdatedDateColumn != null
                        && CurrentTargetObject.UpdatedDateColumn.HasValue)
                    {
                        dtLastModified = (DateTime)CurrentTargetObject.UpdatedDateColumn.Value;
                    }
                    else
                    {
                        result.Messages.Add(new VeltevikMessageError("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));
                    }
                }//if(TargetLocalItem != null)
                else //if(TargetLocalItem == null)
                {
                    // Mapping-only path: FindOrCreateDataMapping stored the target's last-modified
                    // value as the sync date, so the mapping keeps SF's date instead of the
                    // current time.
                    dtLastModified = currentMapping.GetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, DateTime.Now);
                }
                //******************/SETLocal
                
                if (String.IsNullOrEmpty(currentMapping.TargetRecordId))
                {
                    // Every mapping written from here on must point to a target record; an empty
                    // target id fails the record.
                    throw new Exception(methodDescription + ": Die TargetID des Mappings war leer.");
                }
                // The own mapping is always advanced. The other mappings are skipped only when a
                // conflict was resolved with IGNORE. In the last argument && binds tighter than
                // ||: with NoComplementarySyncInfoOnInsert set it is true for a new contact, and
                // it is true after any conflict.
                IncreaseOwnDataMapping(currentMapping, VBSVersion.HasValue ? VBSVersion.Value : CURRENT_OL_VERSION, dtLastModified, ref result, false, false);
                if (!bCrmChanged || ConflictAction != ConflictActions.IGNORE)
                {
                    IncreaseComplementaryMappings(CurrentSourceId, currentMapping.TargetRecordId, VBSVersion.HasValue ? VBSVersion.Value : CURRENT_OL_VERSION, dtLastModified, ref result, false, base.NoComplementarySyncInfoOnInsert && bNew || bCrmChanged);
                    IncreaseParallelMappings(CurrentSourceId, currentMapping.TargetRecordId, VBSVersion.HasValue ? VBSVersion.Value : CURRENT_OL_VERSION, dtLastModified, ref result, true, false);
                }

                // A message with a numeric level at or below Warning, which also covers error
                // messages, gives Warnings instead of Success. For example, the error message
                // about an empty last-modified value still leaves the record written, but with
                // Warnings.
                if (result.Messages.Count(m => (int)m.Level <= (int)VELTEVIK.Types.Const.MessageLevels.Warning) > 0)
                {
                    result.Result = VeltevikJobResultTypes.Warnings;
                }
                else
                {
                    result.Result = VeltevikJobResultTypes.Success;
                }

                if (ex != null) { throw ex; }
                //ProgressReport
                this._SuccessfulRecords.Add(CurrentSourceObject);
                if (currentMapping != null && !String.IsNullOrEmpty(currentMapping.Description))
                {
                    // Adds the contact name stored in the mapping's Description, so the final
                    // message names the record by number and name.
                    objectDescription = objectDescription + " - \"" + currentMapping.Description + "\"";
                }
                result.Messages.Add(new VeltevikMessageFeedback(objectDescription + " wurde erfolgreich synchronisiert."));                
            }
            catch (VeltevikOperationSkippedException)//Skipped
            {
                // Skipped records count as successful records of the run. FinishProcess lists them
                // under SkippedRecordIds, and they are not retried.
                result.Result = VeltevikJobResultTypes.Skipped;
                _SuccessfulRecords.Add(CurrentSourceObject);
            }//On VeltevikOperationSkippedException
            catch (VeltevikOperationCanceledException)//Canceled
            {
                // The cancelled record counts as failed. Because the cancel exception is caught
                // here, RunProcess's loop stops only at its own cancel check after this record.
                result.Result = VeltevikJobResultTypes.Cancelled;
                //ObjectDescription vor jede Feedbackmeldung einfügen
                this._FailedRecords.Add(CurrentSourceObject);
                result.Messages.Add(new VeltevikMessageDebugInfo(objectDescription + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }//On (VeltevikOperationCanceledException aus ProcessSource)
            catch (VeltevikOperationAmbiguousLinkTypeException e)//Exception
            {
                result.Result = VeltevikJobResultTypes.Failed;
                //ObjectDescription vor jede Feedbackmeldung einfügen
                this._FailedRecords.Add(CurrentSourceObject);
                result.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + (e.Message != null ? e.Message : "")));
            }//On (Exception aus ProcessSource)
            catch (VeltevikOperationRepeatException)//Repeat
            {
                // Repeat is the only outcome that sends the record to _RepeatRecords.
                // FinishProcess raises its repeat count, and the next run reloads it as long as
                // the count allows.
                result.Result = VeltevikJobResultTypes.Repeat;
                //ObjectDescription vor jede Feedbackmeldung einfügen
                this._RepeatRecords.Add(CurrentSourceObject);
            }//On VeltevikOperationRepeatException
            catch (Exception e)//Exception
            {
                result.Result = VeltevikJobResultTypes.Failed;
                //ObjectDescription vor jede Feedbackmeldung einfügen
                this._FailedRecords.Add(CurrentSourceObject);
                //MethodDescription vor jede Fehlerausgabe einfügen
                result.Error = new Exception(methodDescription + ":", e); ;
            }//On (Exception aus ProcessSource)
            finally
            {
                //ProgressReport
                OnProgress();
                // The record is taken out of the in-progress list whatever the outcome, before its
                // messages are written to the log.
                _CurrentRecords.Remove(CurrentSourceObject);
                lock (_locker)
                {
                    foreach (VeltevikMessage message in result.Messages)
                    {
                        OnMessage(message.Level, message.Message, result.SourceObject);
                    }
                    if (result.Error != null) { OnError(result.Error, result.SourceObject); }
                }
            }//finally => On (Alle Exceptions aus ProcessObject)

            return result;
        }
        #endregion

        #region ProcessFinish
        /// <summary>
        /// Sorts the results by outcome into the action's id lists, all under "Ansprechpartner" and
        /// keyed by the first id column. It then derives the action status, stores the new sync
        /// version and saves the action. Finally it prepares the next own action, an error-repeat
        /// action if needed, and a post-process action one minute later.
        /// </summary>
        private void FinishProcess(List<VeltevikJobResult> results)
        {
            //Alle Message-VeltevikParams aus den FeedbackJobResults generieren

            // Erfolgreiche
            Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Ansprechpartner", r.SourceObject.IdColumns[0].Value)).ToList());
            // Only Success results that carry a non-empty "Account" parameter give an account id
            // here; Warnings and Skipped results are left out.
            this._SuccessfulAccountIds.AddRange(results.Where(r => r.Result == VeltevikJobResultTypes.Success && !String.IsNullOrEmpty(r.GetParam<string>("Account", null))).Select(r => r.GetParam<string>("Account", null)).ToList());
            
            // Warnungen
            Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Ansprechpartner", r.SourceObject.IdColumns[0].Value)).ToList());

            //Skipped
            Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Ansprechpartner", r.SourceObject.IdColumns[0].Value)).ToList());

            //Failed + Canceled
            Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Failed || r.Result == VeltevikJobResultTypes.Cancelled).Select(r => new VeltevikParam("Ansprechpartner", r.SourceObject.IdColumns[0].Value)).ToList());

            //Repeated
            Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => {
                
                // The repeat count is kept in the parameter name and raised through
                // SetRepeatCount. If the id already has an entry in this process's
                // RepeatRecordIds, which LoadRepeatData copies from the previous action, the count
                // is raised from that entry's name. Otherwise a count is started from the plain
                // "Ansprechpartner" name.
                VeltevikParam param = RepeatRecordIds.Find(p => Extensions.ToVeltevikString(p.Value) == Extensions.ToVeltevikString(r.SourceObject.IdColumns[0].Value));
                if(param != null) {
                    return new VeltevikParam(VeltevikUtils.SetRepeatCount(param.Name), r.SourceObject.IdColumns[0].Value);
                }
                return new VeltevikParam(VeltevikUtils.SetRepeatCount("Ansprechpartner"), r.SourceObject.IdColumns[0].Value);
            }).ToList());
            
            // Planned entfernen
            Action.PlannedRecordIds.RemoveFromList(results.Select(r => Extensions.ToVeltevikString(r.SourceObject.IdColumns[0].Value)).ToList());
            // Failed + Planned
            Action.FailedRecordIds.AddRangeUnique(Action.PlannedRecordIds);
            // Planned ids that still have no result were loaded but never processed, for example
            // because of a cancel or a crash. They are counted as failed, and the planned list is
            // emptied.
            Action.PlannedRecordIds.Clear();
            
            // Aktionszusammenfassung und Statusangabe            
            // Cancel
            bool bLastGlobalError = false;
            // Status order: a cancel always wins; then any failure or failed id gives Failed;
            // otherwise warnings, repeats or a clean run all give Complete with their own message.
            // Because unprocessed planned ids become failed ids, a crash after loading counts as a
            // record failure. Only a crash before loading is a global error.
            if(Action.Status == ActionStatus.Canceled)
            {
                OnError(new Exception("Abbruch durch Benutzer"), null);
                OnProgress(ProcessStatusTypes.FAILED);
            }//if user canceled => Action.Status = 4
            else if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                if (Action.FailedRecordIds.Count <= 0)
                {
                    //Wenn der Prozess mit einem globalen Fehler abgebrochen wurde, dann steht Action.FailedRecordIds.Count bei 0
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.", null);
                    bLastGlobalError = true;
                }//if failed actions > 0
                else
                {
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.FailedRecordIds.Count + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + ErrorAction + "' angewendet.", null);
                }//else => if failed actions > 0
            }//else if failed actions > 0 => Action.Status = 3
            else if (Action.WarnedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.WarnedRecordIds.Count + " Warnung(en) abgeschlossen.", null);
                OnProgress(ProcessStatusTypes.DONE);
            }//else if warned actions > 0
            else if (Action.RepeatRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Complete;
                if (Action.RepeatRecordIds.Count == 1)
                {
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + Action.RepeatRecordIds.Count + " Ansprechpartner wurde nicht übertragen und wird mit dem nächsten geplanten Lauf wiederholt.", null);
                }
                else
                {
                    OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + Action.RepeatRecordIds.Count + " Ansprechpartner wurden nicht übertragen und werden mit dem nächsten geplanten Lauf wiederholt.", null);
                }

                OnProgress(ProcessStatusTypes.DONE);
            }//else if repeat actions > 0
            else
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Synchronisierung wurde erfolgreich abgeschlossen.", null);
                OnProgress(ProcessStatusTypes.DONE);
            }//else => ok actions > 0

            // Stores the counters and the final status together with all id lists before follow-up
            // actions are created, which refer to this action's ID.
            Action.ProcessStatus = this.ProcessStatus;
            Server.SAVE_Action(Action);   

            // The version moves forward only for Scheduled and Single runs that were not cancelled
            // and had no global error, and only when the run completed or the error action is not
            // REPEAT_ALL. For example, a failed scheduled run with QUERY_NEXT still advances the
            // version, because its failed ids are carried forward as planned records.
            if (Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || ErrorAction != ErrorActions.REPEAT_ALL))
            {
                if (!bLastGlobalError)
                {
                    if (this.Action.StartType == ActionStartTypes.Scheduled || this.Action.StartType == ActionStartTypes.Single)
                    {
                        this.SetParam<int>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, CURRENT_OL_VERSION);
                        Server.SAVE_ProcessParams(this);
                    }
                }
            }
            if (bLastGlobalError)
            {
                // From here on this instance treats a global error as REPEAT_ALL. This blocks the
                // error switch below and the post-process queue.
                ErrorAction = ErrorActions.REPEAT_ALL;
            }

            //Nächste Aktion bestimmen, Action wird gespeichert
            //Fail- und Repeat-Records weitergeben
            VeltevikAction NextAction = FindOrCreateNextOwnAction();
            // The next own action learns of this action only when repeats exist. A Scheduled or
            // Single run reads PREVIOUS_ACTION_ID to feed LoadRepeatData.
            if (NextAction != null && Action.RepeatRecordIds.Count > 0)
            {
                // Die Aktion, die die fehlgeschlagenen Sätze mit sich bringt
                NextAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
            }

            if (Action.Status == ActionStatus.Failed)
            {
                // Only a failed run creates error follow-ups. QUERY_NEXT adds the failed ids to
                // the planned ids of the next own action, where LoadPlannedData reads them.
                // Without a next action, an error action pointing back to this action is created
                // instead. REPEAT_DIFFERENCES always creates such an action. Other values add
                // nothing here.
                switch (ErrorAction)
                {
                    //FailedRecords in naechste geplante Aktion packen
                    case ErrorActions.QUERY_NEXT:
                        if (NextAction != null)
                        {
                            NextAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
                        }
                        else
                        {
                            OnMessage(VELTEVIK.Types.Const.MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.", null);
                            VeltevikAction RepeatAction = FindOrCreateNextErrorAction(true);
                            if (RepeatAction != null)
                            {
                                RepeatAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                                Server.SAVE_Action(RepeatAction);
                            }
                            else
                            {
                                // Sollte nicht auftreten
                                OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.", null);
                            }
                        }
                        break;
                    //FailedRecords in einmalige Aktion packen
                    case ErrorActions.REPEAT_DIFFERENCES:
                        VeltevikAction RepeatNextAction = FindOrCreateNextErrorAction(false);
                        if (RepeatNextAction != null)
                        {
                            RepeatNextAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                            Server.SAVE_Action(RepeatNextAction);
                        }
                        break;
                    default:
                        break;
                }
            }//switch(ErrorAction)

            if (NextAction != null)
            {
                // Saved after all changes, so both the previous-action link and the added planned
                // ids are stored.
                Server.SAVE_Action(NextAction);
            }

            //Nachfolgeprozess in einer Minute einreihen
            if (Action.Status != ActionStatus.Failed || ErrorAction != ErrorActions.REPEAT_ALL) {
                // The post-process is queued unless the run failed with REPEAT_ALL. With
                // PostProcessOnlyOnAdhoc set, only AdHoc and Successor runs queue it. Its action
                // is of type Successor, so it reprocesses this action's successful and warned
                // records. It also receives this run's start type, which the version check in
                // ProcessObject reads.
                if (!PostProcessOnlyOnAdhoc || Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor)
                {
                    if (this.PostProcess != null)
                    {
                        //PostProcessTask laden                                            
                        ProcessBase post = VeltevikDatabaseWrapper.Instance.GetProcessById(this.PostProcess.ID);
                        if (post != null)
                        {

                            VeltevikAction NextPostProcessAction = new VeltevikAction();
                            //PostProcess einreihen
                            NextPostProcessAction.ProcessId = post.ID;
                            NextPostProcessAction.StartType = ActionStartTypes.Successor;
                            NextPostProcessAction.SetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
                            NextPostProcessAction.SetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
                            NextPostProcessAction.ExecuteDate = DateTime.Now.AddMinutes(1);

                            // A post-process that reads accounts also gets the collected account
                            // ids as planned records.
                            if (post.SourceObject.ToLower() == "account" && this._SuccessfulAccountIds.Count > 0)
                            {
                                _SuccessfulAccountIds.ForEach(o => NextPostProcessAction.PlannedRecordIds.AddUnique(new VeltevikParam("Account", o)));
                            }
                            
                            //ServerConstraint dem PostProcess mitgeben
                            if (post.ServerConstraint != null)
                            {
                                // The follow-up runs on the server of its own constraint.
                                NextPostProcessAction.ServerGuid = post.ServerConstraint.ServerGuid;
                            }
                            Server.SAVE_Action(NextPostProcessAction);
                            OnMessage(VELTEVIK.Types.Const.MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.", null);
                        }//if(PostProcess != null)
                    }// if (this.PostProcess != null)
                }
            }

        }
        #endregion

        #region FindMapping
        /// <summary>
        /// Returns the mapping to write under and, through FoundTargetObject, what to write: a
        /// loaded SF record, a fresh object for a new record, or null for mapping-only. A null
        /// mapping means skip. Lookup order: direct mapping of this process, complementary mapping
        /// of the reverse process, parallel mapping, and finally a search in SF. A search happens
        /// only when no mapping exists. Its outcome is decided by the rules for no match, one match
        /// and several matches.
        /// </summary>
        private VeltevikDataMapping FindOrCreateDataMapping(VeltevikObject CurrentSourceObject, out VeltevikObject FoundTargetObject, string CurrentAccountId, VeltevikJobResult result)
        {
            DateTime dtTrueLastModified;
            List<VeltevikObject> TargetClientList = new List<VeltevikObject>();            
            
            VeltevikDataMapping currentMapping = null;
            FoundTargetObject = null;
            string objectDescription = string.Format("Nummer {0}", Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value));
            string methodDescription = string.Format("FindOrCreateDataMapping => Nummer {0}", Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value));
            string CurrentSourceId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value);
            
            try
            {
                
                // An existing mapping of this process for the source id always wins. The search
                // and the duplicate rules are used only when none is found.
                currentMapping = VeltevikDatabaseWrapper.Instance.GetDataMappingBySourceId(this.ID, CurrentSourceId);
                if (currentMapping == null)
                {                    
                    //Prüfung der Komplementären Zuordnung, falls im ersten Anlauf der Eintrag nicht gefunden wird
                    //Beispiel: Sage100 Kunden => SF Account
                    List<VeltevikDataMapping> complementaryMappings = VeltevikDatabaseWrapper.Instance.GetDataMappingComplementaryBySourceId(this.ID, CurrentSourceId, "contact");
                    if (complementaryMappings.Count > 0)
                    {
                        // The reverse process stores the contact id on its source side, so that
                        // SourceRecordId becomes the target id of the new mapping.
                        currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceId, TargetRecordId = complementaryMappings[0].SourceRecordId };
                    }
                }
                if (currentMapping == null)
                {
                    List<VeltevikDataMapping> parallelMappings = VeltevikDatabaseWrapper.Instance.GetDataMappingParallelBySourceId(this.ID, CurrentSourceId);
                    if (parallelMappings.Count > 0)
                    {
                        // A parallel mapping already stores the contact id on the target side and
                        // is copied unchanged.
                        currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = CurrentSourceId, TargetRecordId = parallelMappings[0].TargetRecordId };
                    }
                }
                //Doppelter Schlüssel => es gibt doch was => weg mit der Doublette
                if (currentMapping == null)
                {
                    result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde kein direktes Mapping gefunden."));
                    //Gibt es eine WhereClause für die Suche im CRM?                    
                    if (!String.IsNullOrEmpty(this.ClientWhereClause))
                    {
                        // ParseWhereClause fills the configured search clause from the source
                        // record. With an account id the clause is narrowed further: "LastName =
                        // 'X'" with account A1 becomes "(LastName = 'X') AND AccountId = 'A1'".
                        // Matches under other accounts are therefore never found.
                        string ClientWhereClause = ParseWhereClause(CurrentSourceObject);
                        if (!String.IsNullOrEmpty(CurrentAccountId))
                        {
                            ClientWhereClause = "(" + ClientWhereClause + ") AND AccountId = '" + CurrentAccountId + "'";
                        }
                        result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Suche vorhandene Datensätze mit der WhereClause '" + ClientWhereClause + "'"));
                        List<VeltevikParam> param = new List<VeltevikParam>();
                        param.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, ClientWhereClause));
                        TargetClientList = Target.GetData(TargetSchemaObject, param);
                        
                        // Dublettenprüfung
 
                        for (int i = TargetClientList.Count; i > 0; i--)
                        {
                            // Walks backwards so RemoveAt keeps the indexes that are still to be
                            // checked. Any candidate that already has a mapping of this process is
                            // taken out, so one SF contact is never linked to two source contacts.
                            VeltevikDataMapping dataMapping = VeltevikDatabaseWrapper.Instance.GetDataMappingByTargetId(this.ID, Extensions.ToVeltevikString(TargetClientList[i - 1].IdColumns[0].Value));
                            if (dataMapping != null)
                            {
                                result.Messages.Add(new VeltevikMessageFeedback(objectDescription + ": Es wurde eine Dublette gefunden => " + String.Format("Id={0}, ProcessId={1}, SourceId={2}, TargetId={3}, LastSynchDate={4}", dataMapping.ID, dataMapping.ProcessId, dataMapping.SourceRecordId, dataMapping.TargetRecordId, dataMapping.LastSyncDate)));
                                TargetClientList.RemoveAt(i - 1);
                            }
                        }
                        
                    }
                    
                    // Without a ClientWhereClause the list stays empty, so the no-match rule
                    // always applies.
                    if (TargetClientList.Count <= 0)//Keine trefferwahrscheinlichen Übereinstimmung gefunden
                    {
                        // SKIP and SKIP_WITH_WARNING return null and only differ in message level,
                        // Warning versus debug. WRITE creates a new record at once. REPEAT retries
                        // forever.
                        if (DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING || DublettActionNoMatch == DublettActionsNoMatch.SKIP)//Skip oder Ignore
                        {
                            if (DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING)
                            {
                                result.Messages.Add(new VeltevikMessageWarning(objectDescription + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            FoundTargetObject = null;
                            currentMapping = null;
                        }//if DublettAction == Skip
                        else if (DublettActionNoMatch == DublettActionsNoMatch.WRITE)//AddSourceObject
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
                            FoundTargetObject = new VeltevikObject(_TargetSchemaObject.Name);
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value) };
                        }//if DublettAction == AddSourceObject
                        else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT)//Repeat
                        {
                            result.Messages.Add(new VeltevikMessageFeedback(objectDescription + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                            throw new VeltevikOperationRepeatException();
                        }//if DublettAction == Repeat
                        else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT_WRITE)//MaxRepeat
                        {
                            // REPEAT_WRITE retries until the count in the name of the record's
                            // repeat entry reaches MaxRepeatCount, and then creates the record.
                            // For example, with MaxRepeatCount 3 a stored count of 2 repeats once
                            // more and a count of 3 creates. A record with no entry repeats first.
                            // LoadRepeatData still loads ids whose count equals the maximum, so
                            // that last run can create the record.
                            VeltevikParam param = this.RepeatRecordIds.Find(p => p.Name.ToLower().StartsWith(this.SourceObject.ToLower()) && Extensions.ToVeltevikString(p.Value) == CurrentSourceId);
                            if(param == null) { //Wiederholungen für diesen Datensatz nicht gefunden
                                result.Messages.Add(new VeltevikMessageFeedback(objectDescription + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                                throw new VeltevikOperationRepeatException();
                                
                            } else {
                                if(VeltevikUtils.GetRepeatCount(param.Name) < MaxRepeatCount) {
                                    result.Messages.Add(new VeltevikMessageFeedback(objectDescription + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));
                                    throw new VeltevikOperationRepeatException();
                                }
                                
                                result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
                                FoundTargetObject = new VeltevikObject(_TargetSchemaObject.Name);
                                currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value) };
                            }
                        }
                        else//Fehlerausgabe
                        {
                            throw new System.ComponentModel.InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + this.DublettActionMultipleMatches);
                        }//else DublettAction != (Skip| AddSourceObject | Repeat)
                    }//if CrmObject == null
                    else if (TargetClientList.Count == 1)//Es gibt genau eine Übereinstimmung
                    {
                        // One match: SKIP variants return null. MAPPING_ONLY links without
                        // writing. MAPPING_AND_SYNCH links and overwrites the found record.
                        // WRITE_NEW ignores the match and creates a second record.
                        if (DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING || DublettActionOneMatch == DublettActionsOneMatch.SKIP)//Skip
                        {
                            if (DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING)
                            {
                                result.Messages.Add(new VeltevikMessageWarning(objectDescription + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            FoundTargetObject = null;
                            currentMapping = null;
                        }//if DublettActionOneMatch == Skip
                        else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_ONLY)//NewMappingWithoutSync
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt."));

                            // Mapping-only stores SF's last-modified value as the sync date. The
                            // next run then sees no date conflict unless SF changes again.
                            dtTrueLastModified = DateTime.Now;
                            if (TargetClientList[0].UpdatedDateColumn != null
                                && TargetClientList[0].UpdatedDateColumn.HasValue)
                            {
                                dtTrueLastModified = (DateTime)TargetClientList[0].UpdatedDateColumn.Value;
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageWarning("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));
                            }

                            FoundTargetObject = null;
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value), TargetRecordId = Extensions.ToVeltevikString(TargetClientList[0].IdColumns[0].Value) };
                            currentMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, dtTrueLastModified);
                        }//if DublettAction == UpdateMapping
                        else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_AND_SYNCH)//UpdateMapping
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt und der Datensatz synchronisiert."));
                            FoundTargetObject = TargetClientList[0];
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value), TargetRecordId = Extensions.ToVeltevikString(TargetClientList[0].IdColumns[0].Value) };
                        }//if DublettAction == UpdateMapping
                        else if (DublettActionOneMatch == DublettActionsOneMatch.WRITE_NEW)//AddSourceObject
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurde genau 1 Datensatz gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
                            FoundTargetObject = new VeltevikObject(_TargetSchemaObject.Name);
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value) };
                        }//if DublettActionOneMatch == AddSourceObject
                        else
                        {
                            throw new System.ComponentModel.InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + this.DublettActionMultipleMatches);
                        }//else not known
                    }//if Count == 1
                    else if (TargetClientList.Count > 1)//Es gibt mehrere Übereinstimmungen
                    {
                        // Several matches follow the same rules as one match, but both linking
                        // variants always use the first record that GetData returned.
                        if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING || DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP)//Skip
                        {
                            if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING)
                            {
                                result.Messages.Add(new VeltevikMessageWarning(objectDescription + ": Es wurden " + TargetClientList.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurden " + TargetClientList.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
                            }
                            FoundTargetObject = null;
                            currentMapping = null;
                        }//if DublettActionMultipleMatches == Skip
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_ONLY_FIRST)//NewMappingWithoutSync
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurden " + TargetClientList.Count + " Übereinstimmungen im Zielsystem gefunden und ein neues Mapping für den ersten Treffer angelegt."));
                            
                            dtTrueLastModified = DateTime.Now;
                            if (TargetClientList[0].UpdatedDateColumn != null
                                && TargetClientList[0].UpdatedDateColumn.HasValue)
                            {
                                dtTrueLastModified = (DateTime)TargetClientList[0].UpdatedDateColumn.Value;
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageWarning("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));
                            }

                            FoundTargetObject = null;
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value), TargetRecordId = Extensions.ToVeltevikString(TargetClientList[0].IdColumns[0].Value) };
                            currentMapping.SetParam<DateTime>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, dtTrueLastModified);
                        }//if DublettAction == UpdateMapping
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_AND_SYNCH_FIRST)//UpdateMapping
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurden " + TargetClientList.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping für den ersten Treffer angelegt und der Datensatz synchronisiert."));
                            FoundTargetObject = TargetClientList[0];
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value), TargetRecordId = Extensions.ToVeltevikString(FoundTargetObject.IdColumns[0].Value) };
                        }//if DublettAction == UpdateMapping
                        else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.WRITE_NEW)//AddSourceObject
                        {
                            result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Es wurden " + TargetClientList.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping und ein neuer Datensatz angelegt."));
                            FoundTargetObject = new VeltevikObject(_TargetSchemaObject.Name);
                            currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value) };
                        }//if DublettActionMultipleMatches == AddSourceObject
                        else
                        {
                            throw new System.ComponentModel.InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + this.DublettActionMultipleMatches);
                        }//else not known
                    }//if Count > 1
                    else
                    {
                        throw new ArgumentOutOfRangeException("TargetClientList", "Die Anzahl der Übereinstimmungen im Zielsystem hat eine Ausnahme verursacht.");
                    }
                }
                else//if(currentMapping == null)
                {
                    // A deleted mapping stays deleted. The record is skipped and no new search
                    // happens, because the mapping was found directly.
                    if (currentMapping.TargetIsDeleted)
                    {
                        result.Messages.Add(new VeltevikMessageFeedback(objectDescription + ": Mapping wurde als gelöscht markiert."));
                        currentMapping = null;
                    }
                    else if (String.IsNullOrEmpty(currentMapping.TargetRecordId))
                    {
                        // The stored mapping without a target id is replaced in memory by a fresh
                        // one, and a new SF record is created.
                        result.Messages.Add(new VeltevikMessageWarning(objectDescription + ": Das DataMapping mit der ID " + currentMapping.ID + " enthielt keine Ziel-Id. Es wird ein neues Mapping erzeugt und ein neuer Datensatz angelegt."));
                        FoundTargetObject = new VeltevikObject(_TargetSchemaObject.Name);
                        currentMapping = new VeltevikDataMapping() { ProcessId = this.ID, SourceRecordId = Extensions.ToVeltevikString(CurrentSourceObject.IdColumns[0].Value) };
                    }
                    else
                    {
                        List<VeltevikParam> sqlList = new List<VeltevikParam>();
                        // Reloads the linked record by its id. If not exactly one record comes
                        // back, the link counts as broken.
                        sqlList.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id = '" + currentMapping.TargetRecordId + "'"));
                        result.Messages.Add(new VeltevikMessageDebugInfo(methodDescription + ": Zieldatensatz mit der ID '" + currentMapping.TargetRecordId + "' wird nachgeladen."));
                        List<VeltevikObject> currentTargetObjects = Target.GetData(TargetSchemaObject, sqlList);
                        
                        if (currentTargetObjects.Count == 1)
                        {
                            FoundTargetObject = currentTargetObjects[0];
                        }
                        if (FoundTargetObject == null)
                        {
                            result.Messages.Add(new VeltevikMessageWarning(objectDescription + ": Zieldatensatz mit der ID '" + currentMapping.TargetRecordId + "' wurde nicht gefunden. Mapping wird als gelöscht markiert."));
                            // The mapping is marked deleted and saved, so later runs skip this
                            // contact through the deleted branch above instead of searching SF
                            // again.
                            currentMapping.TargetIsDeleted = true;
                            VeltevikDatabaseWrapper.Instance.SaveDataMapping(currentMapping);
                            currentMapping = null;
                        }
                    }//else => (!String.IsNullOrEmpty(MyLocalMapping.TargetID)) 
                }//else(MyLocalMapping != null)
            }
            catch (VeltevikOperationRepeatException e1)//Custom  
            {
                // Repeat decisions pass through unchanged. Every other error adds a warning to the
                // result and is rethrown, so ProcessObject marks the record Failed.
                throw e1;
            }
            catch (Exception e)//Exception 
            {
                result.Messages.Add(new VeltevikMessageWarning(methodDescription + ": Fehler bei der Suche nach dem Mapping"));
                throw e;
            }

            return currentMapping;
        }//FindOrCreateDataMapping
        #endregion

        #region Dataload
        #region Repeat


        /// <summary>
        /// Collects the ids of the previous action's repeat list and reloads those records from the
        /// source in batches of 10 ids per query. Each query is recorded as a numbered
        /// GETDATA_WHERE parameter on the action.
        /// </summary>
        private List<VeltevikObject> LoadRepeatData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> repeatList = new List<VeltevikObject>();
            //Wiederholungskinder aus der Repeat_Liste extrahieren

            if (PreviousAction.RepeatRecordIds != null && PreviousAction.RepeatRecordIds.Count > 0)
            {
                List<int> RepeatIds = new List<int>();
                PreviousAction.RepeatRecordIds.ForEach(o =>
                {
                    // Repeat names carry a count and so are matched by prefix only. Every entry is
                    // copied into this process's RepeatRecordIds, so FinishProcess and
                    // FindOrCreateDataMapping can read and raise its count. Only entries with a
                    // count of at most MaxRepeatCount are loaded again.
                    if (o.Name != null && o.Name.ToLower().StartsWith("ansprechpartner"))
                    {
                        this.RepeatRecordIds.AddUnique(o);
                        if (VeltevikUtils.GetRepeatCount(o.Name) <= this.MaxRepeatCount)
                        {
                            RepeatIds.Add(Extensions.ToInt(Extensions.ToVeltevikString(o.Value)));
                        }
                    }
                });
                // Batching example with 23 ids: parts 1 and 2 take 10 ids each. Part 3 shrinks
                // maxAtOnce to 3 and takes the rest. After each query the first maxAtOnce ids are
                // removed from back to front, so the next part starts at index 0.
                int maxAtOnce = 10;                
                int part = 0;
                while (RepeatIds.Count > 0)
                {
                    part++;
                    string localOrWhereClause = "";
                    if (RepeatIds.Count < maxAtOnce) { maxAtOnce = RepeatIds.Count; }
                    for (int i = 0; i < maxAtOnce; i++)
                    {
                        // Ids are turned into int and back, so a non-numeric id becomes whatever
                        // ToInt returns before it is queried. Conditions are joined with OR, and
                        // unlike the ad-hoc and successful loaders no WhereClause is added.
                        localOrWhereClause = localOrWhereClause.AddOrWhereClause("Nummer eq '" + RepeatIds[i].ToString().ToEscapedSql() + "'");
                    }

                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, localOrWhereClause);
                    repeatList.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + part.ToString(), param.Value.ToString());
                    for (int i = (maxAtOnce - 1); i >= 0; i--)
                    {
                        RepeatIds.RemoveAt(i);
                    }
                }
            }

            return repeatList;
        }
        #endregion
        #region Planned
        /// <summary>
        /// Reloads the records planned for this action, for example failed ids that an earlier run
        /// passed on through QUERY_NEXT. It uses the same 10-id batching as LoadRepeatData and no
        /// WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadPlannedData()
        {
            List<VeltevikObject> plannedList = new List<VeltevikObject>();
            
            //Geplante Datensätze aus der Planned_Liste extrahieren                                    
            if (Action.PlannedRecordIds != null && Action.PlannedRecordIds.Count > 0)
            {
                List<int> PlannedIds = new List<int>();
                Action.PlannedRecordIds.ForEach(o =>
                    {
                        // Only an exact, case-insensitive "ansprechpartner" name counts. Entries
                        // with a repeat count in their name are left to LoadRepeatData.
                        if (o.Name != null && o.Name.ToLower() == "ansprechpartner")
                        {
                            PlannedIds.Add(Extensions.ToInt(Extensions.ToVeltevikString(o.Value)));
                        }
                    });
                int maxAtOnce = 10;
                int part = 0;
                while (PlannedIds.Count > 0)
                {
                    part++;
                    string localOrWhereClause = "";
                    if (PlannedIds.Count < maxAtOnce) { maxAtOnce = PlannedIds.Count; }
                    for (int i = 0; i < maxAtOnce; i++)
                    {
                        localOrWhereClause = localOrWhereClause.AddOrWhereClause("Nummer eq '" + PlannedIds[i].ToString().ToEscapedSql() + "'");
                    }

                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, localOrWhereClause);
                    plannedList.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + part.ToString(), param.Value.ToString());
                    for (int i = (maxAtOnce - 1); i >= 0; i--)
                    {
                        PlannedIds.RemoveAt(i);
                    }
                }
            }
            
            return plannedList;
        }
        #endregion
        #region Failed/Successful
        /// <summary>
        /// Reloads the previous action's failed "ansprechpartner" ids for a FailRepeat run, in
        /// batches of 10 ids, without WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
        {            
            List<VeltevikObject> FailedList = new List<VeltevikObject>();

            //Fehlgeschlagene Datensätze aus der Failed_Liste extrahieren                                    
            if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
            {
                List<int> FailedIds = new List<int>();
                PreviousAction.FailedRecordIds.ForEach(o =>
                    {
                        if (o.Name != null && o.Name.ToLower() == "ansprechpartner")
                        {
                            FailedIds.Add(Extensions.ToInt(Extensions.ToVeltevikString(o.Value)));
                        }
                    });
                int maxAtOnce = 10;
                int part = 0;
                while (FailedIds.Count > 0)
                {
                    part++;
                    string localOrWhereClause = "";
                    if (FailedIds.Count < maxAtOnce) { maxAtOnce = FailedIds.Count; }
                    for (int i = 0; i < maxAtOnce; i++)
                    {
                        localOrWhereClause = localOrWhereClause.AddOrWhereClause("Nummer eq '" + FailedIds[i].ToString().ToEscapedSql() + "'");
                    }

                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, localOrWhereClause);
                    FailedList.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + part.ToString(), param.Value.ToString());
                    for (int i = (maxAtOnce - 1); i >= 0; i--)
                    {
                        FailedIds.RemoveAt(i);
                    }
                }
            }
            return FailedList;
        }

        /// <summary>
        /// Reloads the successful and warned records of the previous action for a Successor run.
        /// Contact ids load by Nummer. Address ids from a preceding address process load every
        /// contact with that Adresse. Both kinds of query are ANDed with WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> OKList = new List<VeltevikObject>();

            //Erfolgreiche Datensätze aus der Successful- und Warned-Liste extrahieren                                    
            List<VeltevikParam> SuccessfulIds = new List<VeltevikParam>();
            if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
            {
                SuccessfulIds.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
            }

            if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
            {
                SuccessfulIds.AddRangeUnique(PreviousAction.WarnedRecordIds);
            }

            if (SuccessfulIds.Count > 0)
            {
                
                List<int> SuccessfulAdressenIds = new List<int>();
                List<int> SuccessfulAnsprechpartnerIds = new List<int>();
                
                SuccessfulIds.ForEach(o =>
                    {                        
                        if (o.Name != null && o.Name.ToLower() == "adressen")
                        {
                        	SuccessfulAdressenIds.Add(Extensions.ToInt(Extensions.ToVeltevikString(o.Value)));
                            // Address entries are also copied to this action's successful ids, so
                            // the address results remain visible on the successor action.
                            Action.SuccessfullRecordIds.Add(o);
                        }
                        if (o.Name != null && o.Name.ToLower() == "ansprechpartner")
                        {
                            SuccessfulAnsprechpartnerIds.Add(Extensions.ToInt(Extensions.ToVeltevikString(o.Value)));
                        }
                    });
                int maxAtOnce = 10;
                int part = 0;
                while (SuccessfulAnsprechpartnerIds.Count > 0)
                {
                    part++;
                    string localOrWhereClause = "";
                    if (SuccessfulAnsprechpartnerIds.Count < maxAtOnce) { maxAtOnce = SuccessfulAnsprechpartnerIds.Count; }
                    for (int i = 0; i < maxAtOnce; i++)
                    {
                        localOrWhereClause = localOrWhereClause.AddOrWhereClause("Nummer eq '" + SuccessfulAnsprechpartnerIds[i].ToString().ToEscapedSql() + "'");
                    }

                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(localOrWhereClause));
                    OKList.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + part.ToString(), param.Value.ToString());
                    for (int i = (maxAtOnce - 1); i >= 0; i--)
                    {
                        SuccessfulAnsprechpartnerIds.RemoveAt(i);
                    }
                }
                // maxAtOnce may have shrunk in the first loop and is reset for the address
                // batches. part keeps counting, so the stored query parameters continue numbering
                // after the contact queries.
                maxAtOnce = 10;
                while (SuccessfulAdressenIds.Count > 0)
                {
                    part++;
                    string localOrWhereClause = "";
                    if (SuccessfulAdressenIds.Count < maxAtOnce) { maxAtOnce = SuccessfulAdressenIds.Count; }
                    for (int i = 0; i < maxAtOnce; i++)
                    {
                        localOrWhereClause = localOrWhereClause.AddOrWhereClause("Adresse eq '" + SuccessfulAdressenIds[i].ToString().ToEscapedSql() + "'");
                    }

                    VeltevikParam param = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(localOrWhereClause));
                    OKList.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { param }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + part.ToString(), param.Value.ToString());
                    for (int i = (maxAtOnce - 1); i >= 0; i--)
                    {
                        SuccessfulAdressenIds.RemoveAt(i);
                    }
                }
            }
            return OKList;
        }
        #endregion
        #region AdHoc
        /// <summary>
        /// Loads the single contact named by the action's "ansprechpartner" parameter. A value
        /// containing "|:|" is parsed into columns, and each column becomes one AND condition "Name
        /// eq 'value'". Any other value is used as the Nummer. The clause is combined with
        /// WhereClause; anything other than exactly one hit throws, which makes the whole run fail.
        /// </summary>
        private List<VeltevikObject> LoadAdhocData()
        {
            OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.", null);
            List<VeltevikObject> localList = new List<VeltevikObject>();
            
            VeltevikParam nummer = this.Action.Params.Find(a => a.Name.ToLower() == "ansprechpartner");                        
            if (nummer == null || String.IsNullOrEmpty(nummer.Value.ToVeltevikString()))
            {
                throw new Exception("Der Startparameter 'ansprechpartner' wurde nicht im Actiondatensatz gefunden.");
            }
            string localOrWhereClause = "";
            if (nummer.Value.ToVeltevikString().Contains("|:|"))
            {
                List<VeltevikColumn> columns = VeltevikUtils.StringToColumnList(nummer.Value.ToVeltevikString());
                if (columns.Count == 0)
                {//wenn beim letzten durchlauf ein fehler passiert ist wird der wert fuer filter leer, und es scheitert auch beim zweiten; darum fehlermeldung
                    throw new Exception("Der Startparameter '" + nummer.Value.ToVeltevikString() + "' ist ungültig.");
                }//if (col.Count == 0)
                columns.ForEach(c => localOrWhereClause = localOrWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'"));
            }
            else
            {
                localOrWhereClause = "Nummer eq '" + nummer.Value.ToVeltevikString().ToEscapedSql() + "'";
            }

            List<VeltevikObject> q = Source.GetData(SourceSchemaObject, new List<VeltevikParam> { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(localOrWhereClause)) });
            
            // Stores the query actually used on the action.
            Action.SetParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(localOrWhereClause));
            
            if (q.Count == 1)
            {
                localList.Add(q[0]);
            }
            else
            {
                throw new Exception("Der Datensatz mit der Id " + nummer.Value.ToVeltevikString() + " wurde nicht gefunden.");
            }
            
            return localList;
        }
        #endregion
        #region All
        /// <summary>
        /// Full load: every source record allowed by WhereClause, ordered by the first id column of
        /// the schema. The query parameters are appended to the action's parameters.
        /// </summary>
        private List<VeltevikObject> LoadAllData()
        {
            OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.", null);
            List<VeltevikParam> additionalSqlParams = new List<VeltevikParam>();
            additionalSqlParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
            additionalSqlParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_ORDER, SourceSchemaObject.IdColumns[0].Name));
            this.Action.Params.AddRange(additionalSqlParams);
            return Source.GetData(SourceSchemaObject, additionalSqlParams);            
        }
        #endregion
        #region Changed
        /// <summary>
        /// Loads records changed since the last synchronized version; the source connector
        /// evaluates the version parameter. RunProcess calls this only when
        /// LAST_SYNCH_VERSION_PROCESS is set, so reading .Value here does not fail. WhereClause is
        /// added only when it is not empty.
        /// </summary>
        private List<VeltevikObject> LoadChangedData()
        {
            List<VeltevikObject> localList = new List<VeltevikObject>();

            OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Lade geänderte Datensätze seit Version: " + LAST_SYNCH_VERSION_PROCESS, null);
            List<VeltevikParam> sqlList = new List<VeltevikParam>();
            sqlList.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));
            if (!String.IsNullOrEmpty(this.WhereClause))
            {
                sqlList.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
            }
            localList = Source.GetData(SourceSchemaObject, sqlList);
            Action.Params.AddRange(sqlList);
            
            // Only the wording changes: exactly one record is reported in the singular, zero or
            // several in the plural.
            if (localList.Count == 1)
            {
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Es wurde " + localList.Count + " Datensatz gefunden, der sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert hat.", null);
            }
            else
            {
                OnMessage(VELTEVIK.Types.Const.MessageLevels.Feedback, "Es wurden " + localList.Count + " Datensätze gefunden, die sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert haben.", null);
            }
            
            return localList;
        }
        #endregion
        #endregion
    }
}
