/*
 * Synchronises contact records read over the SF source connection into ansprechpartner records on
 * the OL target connection, one action per run. RunProcess loads records according to the action's
 * start type and may transform and filter them through a DataTable. It then passes each record to
 * ProcessObject, which finds the owning address through account mappings, gets a mapping and
 * target object from FindOrCreateDataMapping, writes the target and advances the mappings. All
 * per-record results go into one list, which FinishProcess turns into the action's id lists, final
 * status, process sync date and follow-up actions. A rollback start type instead restores one
 * stored target state through RollBackObject. The lists _AllRecords, _SuccessfulRecords,
 * _FailedRecords, _RepeatRecords and _CurrentRecords are shared state that these methods fill in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;

using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Exceptions;


using VELTEVIK.Common;

namespace SF_OL_Processes
{
    /// <summary>
    /// Process definition for the contact-to-ansprechpartner direction. Its connections, field
    /// mappings, conflict and duplicate actions and ClientNumber come from the SF_OL base. The
    /// address lookup in ProcessObject depends on account-to-adressen mappings that other processes
    /// on the same pair of connections have stored.
    /// </summary>
    [Serializable, DefaultProperty("Name")]
    public class SF_Contact_OL_Ansprechpartner : SF_OL
    {
        /// <summary>
        /// Fixed label for the property grid. It is the same whatever the configured objects are.
        /// </summary>
        [Category("Zusätzliche Informationen"), DisplayName("Adaptername")]
        public override string AdapterName
        {
            get
            {
                return "SF Contact => S100 Ansprechpartner";
            }
        }

        /// <summary>
        /// Sets the fixed object names that RunProcess uses to find the schema objects by
        /// case-insensitive name. It also sets the connection types, SF for the source and OL for
        /// the target. DialogInfo is the hint shown to the user about checking the contact name and
        /// phone number formats produced by the default templates.
        /// </summary>
        public SF_Contact_OL_Ansprechpartner()
        {
            InternalName = "";
            Name = "SF Contact nach Ansprechpartner";
            SourceObject = "contact";
            TargetObject = "ansprechpartner";
            DialogInfo = "Kontrollieren Sie das Format vom Feld Ansprechpartner und den Telefonnummern.\r\n" +
                "Die Standardvorlagen setzen die Inhalte aus CRM-Felder zusammen, wobei das gewünschte Format abweichen kann.";

            SourceType = ConnectionTypes.SF;
            TargetType = ConnectionTypes.OL;
        }

        /// <summary>
        /// Runs one action of this process from start to finish. Every exception raised inside the
        /// try block is caught and mapped to an action status. Control then always reaches
        /// FinishProcess or FinishProcessRollback, so results collected before an error are still
        /// recorded on the action before the source connection is closed.
        /// </summary>
        public override void RunProcess()
        {
            // Holds one VeltevikJobResult per handled record, including records that fail while
            // being put into the DataTable. FinishProcess sorts these by their Result into the
            // action's id lists, so a record without an entry here counts as unprocessed.
            List<VeltevikJobResult> results = new List<VeltevikJobResult>();

            try
            {
                OnProgress(ProcessStatusTypes.STARTED);

                // Both connections write their log lines through OnMessage and poll cancellation
                // through GetCancellationPending on this process. A user cancel is therefore
                // visible to connection calls as well as to the checks in this method.
                Source.LogMethod = new Delegates.VoidDelegate<MessageLevels, string, VeltevikObject>(this.OnMessage);
                Source.GetCancellationPending = new Delegates.ReturnValueDelegate<bool>(this.GetCancellationPending);

                Target.LogMethod = new Delegates.VoidDelegate<MessageLevels, string, VeltevikObject>(this.OnMessage);
                Target.GetCancellationPending = new Delegates.ReturnValueDelegate<bool>(this.GetCancellationPending);

                // These keep -1 and null unless the start type needs a previous action. In the
                // incremental branch a missing previous action is allowed, but Successor and
                // FailRepeat fail the run without one.
                int previousActionId = -1;
                VeltevikAction previousAction = null;

                // Names are compared lower-cased against SourceObject and TargetObject. When no
                // schema object matches, Find returns null, and the two checks below throw, so the
                // general catch marks the action Failed before any data is loaded.
                _SourceSchemaObject = Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObject.ToLower());
                _TargetSchemaObject = Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObject.ToLower());

                if (SourceSchemaObject == null)
                {
                    throw new Exception("Das Quell-Schema fehlt.");
                }
                if (TargetSchemaObject == null)
                {
                    throw new Exception("Das Ziel-Schema fehlt.");
                }

                // The list is emptied so that records from an earlier run of the same instance are
                // not loaded on top of this run's records.
                this._AllRecords.Clear();

                OnMessage(MessageLevels.Feedback, "Synchronisierung wird gestartet.");
                OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu SF.");

                    // Validate hands back an exception instead of throwing it, and a non-null one
                    // is rethrown here so that the action ends Failed. The target connection is
                    // validated later, and only when there are records to write.
                    Exception valEx = Source.Validate();
                    if (valEx != null)
                    {
                        throw valEx;
                    }

                    // A cancel at this point ends the run before anything is loaded. FinishProcess
                    // still runs, with an empty result list.
                    if (CancellationPending)
                    {
                        throw new VeltevikOperationCanceledException();
                    }



                    // A rollback restores one stored target state and then throws
                    // VeltevikOperationRollbackException to skip normal loading. The catch block below
                    // sets the status to Success, and FinishProcessRollback reports the result.
                    if (Action.StartType == ActionStartTypes.Rollback)
                    {
                        // The id of the stored integration data to restore. With the default 0 or
                        // a negative value nothing is restored, but the rollback exception below
                        // is still thrown, so the action ends Complete with no result.
                        Int32 COMM_COL = Action.GetParam<int>(VeltevikUtils.GetParamName(DefaultParamNames.ROLLBACK_INTDATA_ID), 0);

                        if (COMM_COL > 0)
                        {
                            OnProgress(ProcessStatusTypes.GETDATA);

                            // The snapshot is looked up by its data_id. Any count other than
                            // exactly one row is ignored, and the run ends without a result.
                            List<VeltevikIntData> rbData = VeltevikDatabaseWrapper.Instance.GetIntData("data_id = " + COMM_COL.ToString(), null, null, null);

                            if (rbData.Count == 1)
                            {
                                OnProgress(ProcessStatusTypes.SETDATA);
                                results.Add(this.RollBackObject(rbData[0])); 
                            }
                        }

                        throw new VeltevikOperationRollbackException();
                    }




                // The current sync date is set to now only on a first run, when there is no
                // earlier process date. Otherwise it is set from the records' updated dates in
                // FinishProcess.
                if (!LAST_SYNCH_DATE_PROCESS.HasValue)
                {
                    CURRENT_SYNCH_DATE = DateTime.Now;
                }

                    OnMessage(MessageLevels.Debug, "Daten werden aus SF geladen.");

                    OnProgress(ProcessStatusTypes.GETDATA);

                    // Rollback never reaches this switch because it threw above. A start type with
                    // no case here loads nothing and leaves _AllRecords empty.
                    switch (Action.StartType)
                    {
                        case ActionStartTypes.AdHoc:

                            // AdHoc replaces the list instead of merging into it. LoadAdhocData
                            // returns exactly one record or throws.
                            _AllRecords = LoadAdhocData();

                            break;
                        case ActionStartTypes.Scheduled:
                        case ActionStartTypes.Single:

                            // A full load happens on a forced initial run, when querying all is
                            // forced, or when no earlier sync date exists. Otherwise, repeat
                            // records of the previous action, planned ids and records changed
                            // since the last date are merged without duplicates.
                            if (ForceNextRunInitial || ForceQueryAll || !LAST_SYNCH_DATE_PROCESS.HasValue)
                            {
                                _AllRecords.AddRangeUnique(LoadAllData());
                            }
                            else
                            {
                                // In the incremental case a missing PREVIOUS_ACTION_ID or an
                                // unknown action only leaves out the repeat records. The planned
                                // and changed records are still loaded.
                                previousActionId = Action.GetParam<int>(VeltevikUtils.GetParamName(DefaultParamNames.PREVIOUS_ACTION_ID), 0);

                                if (previousActionId > 0)
                                {
                                    previousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(previousActionId);

                                    if (previousAction != null)
                                    {
                                        _AllRecords.AddRangeUnique(LoadRepeatData(previousAction));
                                    }
                                }

                                // LoadPlannedData reads this action's own PlannedRecordIds.
                                // FinishProcess of an earlier run fills these on the next
                                // scheduled action when ErrorAction is QUERY_NEXT.
                                _AllRecords.AddRangeUnique(LoadPlannedData());

                                _AllRecords.AddRangeUnique(LoadChangedData());
                            }

                            break;
                        case ActionStartTypes.Successor:
                        case ActionStartTypes.FailRepeat:

                            // Successor and FailRepeat both need the previous action's id lists.
                            // Unlike the incremental case, a missing id or an unknown action
                            // throws, and the action ends Failed.
                            previousActionId = Action.GetParam<int>(VeltevikUtils.GetParamName(DefaultParamNames.PREVIOUS_ACTION_ID), 0);

                            if (previousActionId <= 0)
                            {
                                throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
                            }

                            previousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(previousActionId);

                            if (previousAction == null)
                            {
                                throw new Exception("Die zu wiederholende Aktion mit der ID '" + previousActionId + "' wurde nicht gefunden.");
                            }

                            // Repair reloads the failed and unhandled records of the given action.
                            // Next reloads its successful and warned ones.
                            if (Action.StartType == ActionStartTypes.FailRepeat)
                            {
                                this._AllRecords.AddRangeUnique(LoadFailedData(previousAction));
                            }
                            else
                            {
                                this._AllRecords.AddRangeUnique(LoadSuccessfulData(previousAction));
                            }

                            break;
                    }



                // DATA TRANSFORMATION

                if (ProcessStatus.CountTotal > 0)
                {
                    // This point is reached only when the counted total is above zero. A run with
                    // nothing to do therefore never validates or writes to the target connection.
                    OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.");

                    valEx = Target.Validate();
                    if (valEx != null)
                    {
                        throw valEx;
                    }

                    // Planned ids are saved before any record is written, so that ids a run never
                    // reaches can still be found and marked as failed later.
                    Action.PlannedRecordIds.AddRangeUnique(_AllRecords.Select(o => new VeltevikParam("Contact", o.IdColumns[0].Value)).ToList());
                    // The action is saved at once, so the planned ids exist before the first
                    // write. Each id is stored under the name "Contact" with the value of the
                    // record's first id column. FinishProcess and the loaders use the same shape.
                    Server.SAVE_Action(Action);

                    if (this.ProcessStatus.CountTotal > 1)
                    {
                        OnMessage(MessageLevels.Feedback, "Es wurden " + this.ProcessStatus.CountTotal + " Datensätze gefunden.");
                    }
                    else
                    {
                        OnMessage(MessageLevels.Feedback, "Es wurde " + this.ProcessStatus.CountTotal + " Datensatz gefunden.");
                    }

                    OnProgress();

                    if (this.CancellationPending)
                    {
                        throw new VeltevikOperationCanceledException();
                    }

                    // The DataTable round trip is built only when conversion steps exist or a
                    // second filter is set. Otherwise the records go to ProcessObject as loaded.
                    if (base.ConversionSteps.Count > 0 ||
                        !string.IsNullOrEmpty(SecondWhereClause))
                    {
                        List<VeltevikSchemaColumn> newColumns = new List<VeltevikSchemaColumn>();


                        OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
                        OnProgress(ProcessStatusTypes.CONVERTDATA);


                        OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");

                        // Creates an empty table with one column for each column of the source
                        // schema object. The loop below appends one row per record.
                        DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));

                        // This loop walks backwards so that RemoveAt on a failing record does not
                        // shift records that have not been visited yet. Because of this order, the
                        // table rows end up reversed relative to _AllRecords, and the index
                        // arithmetic further down relies on that.
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                // A record that cannot be added as a row is reported Failed with
                                // TaskNumber -1 and removed from _AllRecords. It therefore never
                                // reaches conversion, filtering or writing.
                                SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                            }
                            catch (VeltevikOperationAmbiguousLinkTypeException lEx)
                            {
                                VeltevikJobResult result = new VeltevikJobResult();

                                result.Result = VeltevikJobResultTypes.Failed;
                                result.SourceObject = _AllRecords[i];
                                result.TaskNumber = -1;

                                OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + (lEx.Message ?? ""), _AllRecords[i]));

                                _FailedRecords.Add(_AllRecords[i]);
                                results.Add(result);

                                _AllRecords.RemoveAt(i);
                            }
                            catch (Exception ex)
                            {
                                // Unlike the link-type catch, this result holds a new object with
                                // only the record's name and id columns, not the full record.
                                VeltevikJobResult result = new VeltevikJobResult();

                                result.Result = VeltevikJobResultTypes.Failed;
                                result.SourceObject = new VeltevikObject(_AllRecords[i].Name);
                                if (_AllRecords[i].IdColumns.Count > 0)
                                {
                                    result.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
                                }
                                result.TaskNumber = -1;

                                OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + (ex.Message ?? ""), _AllRecords[i]));

                                _FailedRecords.Add(_AllRecords[i]);
                                results.Add(result);

                                _AllRecords.RemoveAt(i);
                            }
                        }




                        if (CancellationPending)
                        {
                            throw new VeltevikOperationCanceledException();
                        }

                        // When only SecondWhereClause is set, the table is filtered as built,
                        // without any conversion.
                        if (base.ConversionSteps.Count > 0)
                        {
                            VELTEVIK.DataConversion.VeltevikDataConverter converter = new VELTEVIK.DataConversion.VeltevikDataConverter(base.ConversionSteps);

                            // The new columns are taken from the steps before the run, so that
                            // each record can get a slot for them when the converted rows are
                            // copied back below.
                            newColumns = converter.GetNewColumns();

                            converter.Data = SourceData;

                            converter.Source = Source;
                            converter.Target = Target;

                            converter.LogMethod = new Delegates.VoidDelegate<MessageLevels, string, VeltevikObject>(this.OnMessage);

                            OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");

                            // The converted values are read back below from SourceData, the same
                            // table given to the converter as Data.
                            converter.Run();

                            if (CancellationPending)
                            {
                                throw new VeltevikOperationCanceledException();
                            }



                            OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");

                            // The data table was filled while walking _AllRecords from the end, so
                            // its rows are in reverse order. Here i runs from the row count down
                            // to 1, which pairs record Count - i with row i - 1. With 3 records,
                            // record 0 gets row 2, record 1 gets row 1 and record 2 gets row 0.
                            for (int i = SourceData.Rows.Count; i > 0; i--)
                            {
                                foreach (VeltevikSchemaColumn col in newColumns)
                                {
                                    // Each new column is added to the record before
                                    // FillObjectByDataRow copies the row's values onto it. This
                                    // gives the record a place for every column that the
                                    // conversion created.
                                    _AllRecords[SourceData.Rows.Count - i].Columns.Add(col.ToVeltevikColumn());
                                }

                                _AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
                            }
                        }




                        if (!string.IsNullOrEmpty(SecondWhereClause))
                        {
                            OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");

                            // DataTable.Select evaluates SecondWhereClause with DataTable
                            // expression syntax against the table's current columns, converted
                            // ones included, and returns the rows that pass.
                            System.Data.DataRow[] rows = SourceData.Select(SecondWhereClause);

                            // Rows run forward while records are removed from the back. With 4
                            // rows, rows 0 to 3 visit records 3, 2, 1 and 0 in that order. Each
                            // RemoveAt therefore only shifts records whose rows were already
                            // visited.
                            for (int i = 0; i < SourceData.Rows.Count; i++)
                            {
                                if (!rows.Contains(SourceData.Rows[i]))
                                {
// Rows are in reverse record order, so row i belongs to record Count - 1 - i. With 4 rows, row 0
// is record 3 and row 3 is record 0. The record's id is also removed from PlannedRecordIds, so
// FinishProcess does not count a filtered record as failed.
int tempindex = Action.PlannedRecordIds.FindIndex(item => item.Name == "Contact" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value);

if (tempindex > -1)
{
    Action.PlannedRecordIds.RemoveAt(tempindex);
}

_AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
                                }
                            }

                            // Saved again so that the shortened PlannedRecordIds is persisted
                            // before writing starts.
                            Server.SAVE_Action(Action);
                        }




                        // The table is no longer needed, because every record already carries its
                        // converted values.
                        SourceData.Clear();
                        SourceData.Dispose();

                        // Conversion failures and the second filter can remove every record. In
                        // that case only this message is written, and the write loop below runs
                        // zero times.
                        if (ProcessStatus.CountTotal == 0)
                        {
                            OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                        }
                    }
                    else
                    {
                        OnMessage(MessageLevels.Debug, "Es wurde keine Transformation festgelegt.");
                    }

                    if (CancellationPending)
                    {
                        throw new VeltevikOperationCanceledException();
                    }



                    OnProgress(ProcessStatusTypes.SETDATA);
                    // The loop indexes _AllRecords by ProcessStatus.CountTotal, so that count must
                    // equal the number of records left after the conversion and second-filter
                    // removals.
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        // The list index becomes the task number, which ProcessObject copies into
                        // the result's TaskNumber.
                        VeltevikStartObjectProcess start = new VeltevikStartObjectProcess(this._AllRecords[i], TargetSchemaObject, i);
                        // Records are written one after another. ProcessObject catches per-record
                        // errors itself and returns them in its result, so one failing record does
                        // not stop the loop.
                        results.Add(this.ProcessObject(start));
                        
                        // A cancel between records stops the loop. Records not yet reached keep
                        // their planned ids, and FinishProcess then counts those ids as failed.
                        if (CancellationPending)
                        {
                            throw new VeltevikOperationCanceledException();
                        }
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
                // Cancel can come from any stage of loading, conversion or writing. FinishProcess
                // reports it as a user cancel and does not move the process sync date.
                Action.Status = ActionStatus.Canceled;
            }
            catch (VeltevikOperationRollbackException)
            {
                // Every rollback run ends here through the exception thrown after the restore. The
                // outcome for the restored record is kept only in its result, not in this status.
                Action.Status = ActionStatus.Complete;
            }
            catch (Exception e)
            {
                // OnError logs the exception before the action is marked Failed. FinishProcess
                // treats this as a global error unless failed record ids also exist.
                OnError(e);

                Action.Status = ActionStatus.Failed;
            }

            // Rollback and normal runs use different finishers. Both receive the same results
            // list.
            if (Action.StartType == ActionStartTypes.Rollback)
            {
                this.FinishProcessRollback(results);
            }
            else
            {
                this.FinishProcess(results);
            }

            Source.Close();
        }

        /// <summary>
        /// Restores the target ansprechpartner held in one integration data snapshot. It reloads
        /// the current target by Nummer and stores that state as a new snapshot. It then flags the
        /// snapshot columns that differ, writes them back with SetData and advances the own,
        /// complementary and parallel mappings with the version the saved target reports. Cancel
        /// and errors are turned into the returned result instead of being thrown.
        /// </summary>
        private VeltevikJobResult RollBackObject(VeltevikIntData IntData)
        {
            VeltevikObject CurrentSourceObject = IntData.Object;
            VeltevikObject CurrentTargetObject = null;

            Exception SaveException = null;

            VeltevikJobResult report = new VeltevikJobResult();

            // The result starts at the enum's default value. It becomes Success only after the
            // mappings are advanced, and the catch blocks override it on cancel or error.
            report.Result = default(VeltevikJobResultTypes);
            report.SourceObject = IntData.Object;

            // Message prefixes use the value of the snapshot's first id column.
            string CurrentSourceName = string.Format("Ansprechpartner {0}",
                CurrentSourceObject.IdColumns[0].Value);
            string CurrentPositionInfo = string.Format("RollBackObject => Ansprechpartner {0}",
                CurrentSourceObject.IdColumns[0].Value);

            this.OnProgress();
            
            try
            {
                if (this.CancellationPending)
                {
                    throw new VeltevikOperationCanceledException();
                }

                report.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Zieldatensatz mit der ID '" + IntData.DataMapping.TargetRecordId + "' wird nachgeladen."));
                
                // The lookup uses the TargetRecordId of the snapshot's mapping as Nummer. Zero or
                // several matches raise ObjectNotFound, which the generic catch turns into a
                // Failed result.
                List<VeltevikObject> targetObjects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Nummer eq '" + IntData.DataMapping.TargetRecordId.ToEscapedSql() + "'") });
                
                if(targetObjects.Count == 1)
                {
                    CurrentTargetObject = targetObjects[0];

                    // The current target state is saved before it is overwritten, so that this
                    // rollback can itself be rolled back.
                    VeltevikDatabaseWrapper.Instance.SaveIntData(CurrentTargetObject, IntData.DataMapping);
                }
                else
                {
                    throw new ObjectNotFound();
                }

                if (this.CancellationPending)
                {
                    throw new VeltevikOperationCanceledException();
                }












// Only columns whose stored value differs from the current target are flagged as updated, so the
// rollback writes back just those columns.
foreach (VeltevikColumn cl in IntData.Object.Columns)
{
    // Values are compared through ToVeltevikString. Two values of different types with the same
    // string form therefore count as unchanged and are not flagged.
    if (CurrentTargetObject[cl.Name] != null)
    {
        if (CurrentTargetObject[cl.Name].Value.ToVeltevikString() != cl.Value.ToVeltevikString())
        {
            cl.SetIsUpdated(true);
        }
        else
        {
            cl.SetIsUpdated(false);
        }
    }
    else
    {
        cl.SetIsUpdated(false);
    }
}

// SetData reports a save error through the out parameter. Its returned object is then used for the
// version number.
CurrentTargetObject = Target.SetData(IntData.Object, TargetSchemaObject, out SaveException);
report.Messages.Add(new VeltevikMessageDebugInfo(CurrentSourceName + " wurde gespeichert."));

// The version is read as a parameter of the returned target. When it is missing, the mappings are
// still advanced with a null version, and only a warning is added.
Int32? TargetVersionNumber = CurrentTargetObject.GetParam<Int32?>(DefaultParamNames.SYS_CHANGE_VERSION);

if (TargetVersionNumber == null)
{
    report.Messages.Add(new VeltevikMessageWarning("Das gespeicherte Zielobjekt wurde nachgeladen, enthält aber keine Versionsnummer."));
}

DateTime? mappingDate = IntData.DataMapping.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE);
                DateTime currentDate = DateTime.Now;

// The mappings keep the stored sync date. Only when none exists is the current time used.
this.IncreaseOwnDataMapping(IntData.DataMapping, TargetVersionNumber,
    mappingDate != null ? mappingDate.Value : currentDate, ref report, false, false);

// The complementary and parallel mappings get the same source and target ids, version and date as
// the own mapping. Only the two trailing flags differ between the three calls.
this.IncreaseComplementaryMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, TargetVersionNumber,
    mappingDate != null ? mappingDate.Value : currentDate, ref report, false, false);

this.IncreaseParallelMappings(IntData.DataMapping.SourceRecordId, IntData.DataMapping.TargetRecordId, TargetVersionNumber,
    mappingDate != null ? mappingDate.Value : currentDate, ref report, false, true);







                report.Result = VeltevikJobResultTypes.Success;
                
                // The save error is thrown only after the mappings were advanced, so the mappings
                // still reflect a partly saved target.
                if (SaveException != null)
                {
                    throw SaveException;
                }
                
                report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " wurde erfolgreich wiederhergestellt."));
            }
            catch (VeltevikOperationCanceledException)
            {
                report.Result = VeltevikJobResultTypes.Cancelled;
                report.Messages.Add(new VeltevikMessageDebugInfo(CurrentSourceName + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (Exception e)
            {
                report.Result = VeltevikJobResultTypes.Failed;
                report.Error = new Exception(CurrentPositionInfo + ":", e);
            }
            finally
            {
                this.OnProgress();

                // Messages and the error are replayed under _locker, so the lines of this record
                // are not interleaved with those of another caller holding the same lock. Because
                // this runs in finally, they reach the log on every path.
                lock (_locker)
                {
                    foreach (VeltevikMessage message in report.Messages)
                    {
                        this.OnMessage(message.Level, message.Message, report.SourceObject);
                    }

                    if (report.Error != null)
                    {
                        this.OnError(report.Error, report.SourceObject);
                    }
                }
            }
            
            return report;
        }

        /// <summary>
        /// Processes one source Object
        /// </summary>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            // isUpdate marks a detected conflict from the date or version check, and isCreated
            // marks a new target record. Both decide how the mappings are advanced at the end.
            bool isUpdate = false;
            bool isCreated = false;
            Exception SaveException = null;

            VeltevikObject CurrentSourceObject = StartObject.SourceObject;
            VeltevikObject CurrentTargetObject = null;

            VeltevikJobResult report = new VeltevikJobResult();

            report.Result = default(VeltevikJobResultTypes);
            report.TaskNumber = StartObject.TaskNumber;
            report.SourceObject = CurrentSourceObject;



string CurrentSourceName = string.Format("Contact {0}",
    CurrentSourceObject.IdColumns[0].Value);
string CurrentPositionInfo = string.Format("ProcessObject => Contact {0}",
    CurrentSourceObject.IdColumns[0].Value);



            // The record counts as in progress from here until the finally block removes it.
            this._CurrentRecords.Add(CurrentSourceObject);
            this.OnProgress();

            try
            {
                if (this.CancellationPending)
                {
                    throw new VeltevikOperationCanceledException();
                }








// CurrentSourceId is the key for all mapping lookups of this record, and for the complementary and
// parallel mapping updates at the end.
string CurrentSourceId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
// A contact without an account cannot be placed under an address. It is repeated rather than
// failed, because its account may be linked later.
string currentAccountId = CurrentSourceObject["AccountId"].Value.ToVeltevikString();
string CurrentAdresseId = null;
// The source date is null when the record has no updated-date column or that column is empty. A
// null date turns off the date check below and makes the sync date fall back to the current time.
DateTime? currentSourceDate = CurrentSourceObject.UpdatedDateColumn != null && CurrentSourceObject.UpdatedDateColumn.Value != null ? (DateTime?)CurrentSourceObject.UpdatedDateColumn.Value : null;
List<VeltevikDataMapping> mappings;
VeltevikDataMapping objectMapping;
Int32? TargetVersionNumber;
Exception SaveException2;
bool isSame;
VeltevikObject sourceIdTemplate;

if (string.IsNullOrEmpty(currentAccountId))
{
    report.Messages.Add(new VeltevikMessageFeedback("Der Contact ist nicht mit einem Account verknüpft. Datensatz wird wiederholt."));

    throw new VeltevikOperationRepeatException();
}

// This finds the address that the account's own account-to-Adressen process mapped, for the same
// connections and client number. The address id is then the mapping's target id.
StringBuilder sb = new StringBuilder();
// The connection ids and ClientNumber are appended as they are, while the account id is quoted and
// escaped. ClientNumber is compared with the first ClientNumber node in each stored process's XML,
// so only processes for the same client count.
sb.Append("map_procid IN ");
sb.Append("(SELECT p.proc_id FROM Processes p " +
                        " WHERE ");
sb.Append("lower(p.proc_targetobject) = 'adressen' AND ");
sb.Append("lower(p.proc_sourceobject) = 'account' AND ");
sb.Append("p.proc_sourceid = " + SourceConnectionId + " AND ");
sb.Append("p.proc_targetid = " + TargetConnectionId + " AND ");
sb.Append("p.proc_xml.value('(/ProcessBase//ClientNumber/node())[1]', 'nvarchar(50)') = " + ClientNumber + ") AND ");
sb.Append("map_sourceid = '" + currentAccountId.ToEscapedSql() + "'");

// When several mappings match, only the first one in the returned list is used.
mappings = VeltevikDatabaseWrapper.Instance.GetDataMapping(sb.ToString());

// A deleted address skips the contact instead of failing or repeating it, so the record is not
// retried on the next run.
if (mappings.Count > 0)
{
    if (mappings[0].TargetIsDeleted)
    {
        report.Messages.Add(new VeltevikMessageFeedback("Die Adresse zum Account des Contact wurde als gelöscht markiert. Datensatz wird übersprungen."));

        throw new VeltevikOperationSkippedException();
    }

    CurrentAdresseId = mappings[0].TargetRecordId;
}
else
{
    // As a fallback, the mapping of the reverse Adressen-to-account process is used. In that
    // direction the address is the mapping's source id.
    sb = new StringBuilder();
    sb.Append("map_procid IN ");
    sb.Append("(SELECT p.proc_id FROM Processes p " +
                            " WHERE ");
    sb.Append("lower(p.proc_targetobject) = 'account' AND ");
    sb.Append("lower(p.proc_sourceobject) = 'adressen' AND ");
    // The connection ids swap places here, because the reverse process reads from this process's
    // target connection and writes to its source connection.
    sb.Append("p.proc_sourceid = " + TargetConnectionId + " AND ");
    sb.Append("p.proc_targetid = " + SourceConnectionId + " AND ");
    sb.Append("p.proc_xml.value('(/ProcessBase//ClientNumber/node())[1]', 'nvarchar(50)') = " + ClientNumber + ") AND ");
    sb.Append("map_targetid = '" + currentAccountId.ToEscapedSql() + "'");

    mappings = VeltevikDatabaseWrapper.Instance.GetDataMapping(sb.ToString());

    if (mappings.Count > 0)
    {
        if (mappings[0].TargetIsDeleted)
        {
            report.Messages.Add(new VeltevikMessageFeedback("Die Adresse zum Account des Contact wurde als gelöscht markiert. Datensatz wird übersprungen."));

            throw new VeltevikOperationSkippedException();
        }

        CurrentAdresseId = mappings[0].SourceRecordId;
    }

    // If neither direction knows the account, the record is repeated, so that the company sync can
    // run first.
    if (mappings.Count == 0)
    {
        report.Messages.Add(new VeltevikMessageFeedback("Die Adresse zum Account des Contacts wurde nicht gefunden. Datensatz wird wiederholt."));

        throw new VeltevikOperationRepeatException();
    }
}



// CurrentTargetObject comes back as the stored target, a template for a new record, or null when
// only a mapping is to be set. Only a mapping with ID above zero counts as already stored, which
// the conflict check and the snapshot save below rely on.
objectMapping = this.FindOrCreateDataMapping(CurrentSourceObject, out CurrentTargetObject, CurrentAdresseId, report);

if (CancellationPending)
{
    throw new VeltevikOperationCanceledException();
}

                // A null mapping means the match rules chose to skip this record.
                if (objectMapping == null)
                {
                    throw new VeltevikOperationSkippedException();
                }

                // The mapping description is first name and last name joined by a space and
                // trimmed. A contact with only a last name therefore gets no leading space.
                objectMapping.Description = (CurrentSourceObject["FirstName"].Value.ToVeltevikString() + " " +
                    CurrentSourceObject["LastName"].Value.ToVeltevikString()).Trim();
                
                // The conflict checks run only for a stored mapping with a loaded target, and not
                // under ForceQueryAll. New mappings and mapping-only matches go straight on to
                // writing.
                if (!ForceQueryAll && objectMapping.ID > 0 && CurrentTargetObject != null)
                {
                    TargetVersionNumber = null;

                    DateTime? SynchDate = null;

                    DateTime? mappingDate = objectMapping.GetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE);
                    Int32? TargetCurrentVersionNumber = CurrentTargetObject.GetParam<Int32?>(DefaultParamNames.SYS_CHANGE_VERSION);
                    Int32? mappingVersionNumber = objectMapping.GetParam<Int32?>(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION);

                    // The date checks run in this order: missing mapping date, missing source
                    // date, mapping date later, dates equal. A source date later than the mapping
                    // date matches none of them. That is the normal changed case, and isUpdate
                    // stays false.
                    if (mappingDate == null)
                    {
                        report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " hat kein Datum im Mapping. Prüfung wird übersprungen."));
                    }
                    else if (currentSourceDate == null)
                    {
                        report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " hat kein Datum in der Quelle. Prüfung wird übersprungen."));
                    }
                    else if (mappingDate.Value.DateTimeCompareTo(currentSourceDate.Value) > 0)
                    {
                        // For example, a mapping date five minutes later than the source date
                        // means the mapping was already advanced past the record's own date.
                        // SynchDate keeps the older source date, and USE_TARGET writes it into the
                        // mapping.
                        SynchDate = currentSourceDate;
                        report.Messages.Add(new VeltevikMessageWarning(string.Format(
                            CurrentSourceName + " hat bereits ein höheres Synchronisierungsdatum, als sein Aktualisierungsdatum: Datum Mapping = {0}, Datum Quelle = {1}.",
                            VeltevikUtils.DateTimeToString(mappingDate.Value), VeltevikUtils.DateTimeToString(currentSourceDate.Value))));
                        
                        isUpdate = true;
                    }
                    else if (mappingDate.Value.DateTimeCompareTo(currentSourceDate.Value) == 0)
                    {
                        // Equal mapping and source dates mean the record was already synchronised,
                        // and it is skipped for every start type except AdHoc. An AdHoc run
                        // therefore writes the record again even when nothing changed.
                        if (Action.StartType != ActionStartTypes.AdHoc ||
                            (Action.StartType == ActionStartTypes.Successor && Action.GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE, ActionStartTypes.Scheduled) == ActionStartTypes.AdHoc))
                        {
                            report.Messages.Add(new VeltevikMessageFeedback(string.Format(
                                CurrentSourceName + " ist bereits synchron: Datum Mapping = {0}, Datum Quelle = {1}.",
                                VeltevikUtils.DateTimeToString(mappingDate.Value), VeltevikUtils.DateTimeToString(currentSourceDate.Value))));

                            throw new VeltevikOperationSkippedException();
                        }
                    }



                    // The version check runs only when the date check found no conflict. A target
                    // version above the one stored in the mapping means the target was changed
                    // outside this process.
                    if (!isUpdate)
                    {
                        if (mappingVersionNumber == null)
                        {
                            report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " hat keine Versionsnummer im Mapping. Versionsprüfung wird übersprungen."));
                        }
                        else if (TargetCurrentVersionNumber == null)
                        {
                            report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " hat keine Versionsnummer im Datensatz. Versionsprüfung wird übersprungen."));
                        }
                        else if (TargetCurrentVersionNumber.Value > mappingVersionNumber.Value)
                        {
                            // TargetVersionNumber is set only here. USE_TARGET below therefore
                            // stores a version only for a version conflict.
                            TargetVersionNumber = TargetCurrentVersionNumber;
                            report.Messages.Add(new VeltevikMessageWarning(string.Format(
                                CurrentSourceName + " hat im Ziel eine höhere Version, als im Mapping (Version Ziel: {0}, Version Mapping ({1}).",
                                TargetCurrentVersionNumber.Value, mappingVersionNumber.Value)));
                            
                            isUpdate = true;
                        }
                    }




                    if (isUpdate)
                    {
                        // ConflictAction decides what a detected conflict does. USE_SOURCE and
                        // IGNORE both go on to write the source data. IGNORE differs only at the
                        // end, where the complementary and parallel mappings are left out. A value
                        // without a case here also falls through to writing.
                        switch (ConflictAction)
                        {
                            case ConflictActions.SKIP:

                                report.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'SKIP' angewendet."));

                                throw new VeltevikOperationSkippedException();

                            case ConflictActions.USE_TARGET:

                                // UseTarget only records the current target version and/or source
                                // date in the mapping and then skips the record, so no data is
                                // written to the target.
                                if (TargetVersionNumber != null)
                                {
                                    // At most one of the two calls runs. A date conflict sets only
                                    // SynchDate, and a version conflict sets only
                                    // TargetVersionNumber, because the version check is skipped
                                    // once the date check has set isUpdate.
                                    IncreaseOwnDataMapping(objectMapping, TargetVersionNumber, DateTime.Now, ref report, false, true);
                                }

                                if (SynchDate != null)
                                {
                                    IncreaseOwnDataMapping(objectMapping, TargetVersionNumber, SynchDate.Value, ref report, true, false);
                                }

                                report.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_TARGET' angewendet."));

                                throw new VeltevikOperationSkippedException();

                            case ConflictActions.USE_SOURCE:

                                report.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'USE_SOURCE' angewendet."));
                                break;

                            case ConflictActions.IGNORE:

                                report.Messages.Add(new VeltevikMessageFeedback("Es wird die Konfliktaktion 'IGNORE' angewendet."));
                                break;
                        }
                    }
                }


                if (CancellationPending)
                {
                    throw new VeltevikOperationCanceledException();
                }



                // Writing happens only when a target object exists. For a stored mapping the
                // current target state is first saved as integration data, which RollBackObject
                // can later write back.
                if (CurrentTargetObject != null)
                {
                    if (objectMapping.ID > 0)
                    {
                        VeltevikDatabaseWrapper.Instance.SaveIntData(CurrentTargetObject, objectMapping);
                    }

                    if (CancellationPending)
                    {
                        throw new VeltevikOperationCanceledException();
                    }

                    // Source values are copied onto the target object according to the configured
                    // Mappings. The address is set separately just below.
                    CurrentTargetObject = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, CurrentTargetObject, CurrentSourceObject, Mappings);

                    // An empty or non-positive Adresse is filled with the account's address. An
                    // existing different address stops the record, so that a contact is never
                    // moved to another company.
                    if (CurrentTargetObject["Adresse"] == null || !CurrentTargetObject["Adresse"].HasValue || CurrentTargetObject["Adresse"].Value.ToVeltevikString().ToInt() <= 0)
                    {
                        // The new Adresse column is a string column that holds the address id
                        // found through the account mappings.
                        CurrentTargetObject["Adresse"] = new VeltevikColumn("Adresse", ColumnTypes.String, CurrentAdresseId, true);
                    }
                    else
                    {
                        if (CurrentAdresseId != CurrentTargetObject["Adresse"].Value.ToVeltevikString())
                        {
                            throw new Exception("Die Adresse-Ansprechpartner-Kombination stimmt nicht mit der Account-Contact-Kombination überein. Erwartet " + CurrentAdresseId + " Vorhanden " + CurrentTargetObject["Adresse"].Value.ToVeltevikString());
                        }
                    }

                    if (CancellationPending)
                    {
                        throw new VeltevikOperationCanceledException();
                    }

                    // IsNewObject is read before SetData, because the object SetData returns is
                    // checked again below to find out whether the save stored anything.
                    if (CurrentTargetObject.IsNewObject)
                    {
                        isCreated = true;
                    }

                    CurrentTargetObject = Target.SetData(CurrentTargetObject, TargetSchemaObject, out SaveException);

                    // A target object that is still new after SetData was not stored, and the
                    // record counts as skipped.
                    if (CurrentTargetObject.IsNewObject)
                    {
                        report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " wurde übersprungen."));

                        throw new VeltevikOperationSkippedException();
                    }

                    // A newly created record is read back by its Nummer to get its full state,
                    // including the version number. A failed reload is kept as the save error.
                    if (isCreated)
                    {
                        try
                        {
                            // A reload that returns no record or more than one leaves
                            // CurrentTargetObject as SetData returned it.
                            List<VeltevikObject> cons = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Nummer eq '" + CurrentTargetObject.IdColumns[0].Value.ToVeltevikString().ToEscapedSql() + "'") });
                            
                            if (cons.Count == 1)
                            {
                                CurrentTargetObject = cons[0];
                            }
                        }
                        catch (Exception e)
                        {
                            SaveException = e;
                        }
                    }

report.Messages.Add(new VeltevikMessageDebugInfo(CurrentSourceName + " wurde gespeichert."));

                    // The mapping takes the target's first id value, which is known only after the
                    // save for a new record.
                    objectMapping.TargetRecordId = CurrentTargetObject.IdColumns[0].Value.ToVeltevikString();                    
                }

                // An empty target id here means that neither a write nor the mapping supplied one.
                // The record fails, and no mapping is advanced.
                if (string.IsNullOrEmpty(objectMapping.TargetRecordId))
                {
                    throw new Exception(CurrentPositionInfo + ": Die TargetID des Mappings war leer.");
                }

                // When a mapping was found without writing data (for example OverMap), the target
                // record is loaded only to read its version.
                if (CurrentTargetObject == null)
                {
                    // A target that is not found exactly once leaves CurrentTargetObject null
                    // before the version is read.
                    List<VeltevikObject> objectsTarget = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Nummer eq '" + objectMapping.TargetRecordId.ToEscapedSql() + "'") });

                    if (objectsTarget.Count == 1)
                    {
                        CurrentTargetObject = objectsTarget[0];
                    }
                }

                TargetVersionNumber = CurrentTargetObject.GetParam<Int32?>(DefaultParamNames.SYS_CHANGE_VERSION);

                if (TargetVersionNumber == null)
                {
                    report.Messages.Add(new VeltevikMessageWarning("Das gespeicherte Zielobjekt wurde nachgeladen, enthält aber keine Versionsnummer."));
                }

                SaveException2 = null;
                isSame = false;

                // The template gets the source object's name, so SetData addresses the same source
                // object type. It starts without columns and only receives the link fields that
                // need changing.
                sourceIdTemplate = new VeltevikObject(CurrentSourceObject.Name);

// isSame is set when at least one link field on the CRM record differs from the wanted state. Only
// those fields go into the template, because a Keep column is written only when it is listed, so
// unchanged fields are not rewritten.
if (CurrentSourceObject["veltevik_refid" + ClientNumber.ToString() + "__c"] == null ||
    string.IsNullOrEmpty(CurrentSourceObject["veltevik_refid" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString()))
{
    // An empty or missing ref id field gets the target's first id value, which links the CRM
    // record to its ansprechpartner.
    isSame = true;

    sourceIdTemplate.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber.ToString() + "__c", ColumnTypes.String,
        CurrentTargetObject.IdColumns[0].Value.ToVeltevikString(), true));
}

if (CurrentSourceObject["veltevik_status" + ClientNumber.ToString() + "__c"] == null ||
    (CurrentSourceObject["veltevik_status" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString().Trim() != "Linked" && CurrentSourceObject["veltevik_status" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString().Trim() != "Verknüpft"))
{
    // After trimming, both "Linked" and "Verknüpft" count as already linked. Any other value, or a
    // missing field, is set to "Linked".
    isSame = true;

    sourceIdTemplate.Columns.Add(new VeltevikColumn("veltevik_status" + ClientNumber.ToString() + "__c", ColumnTypes.String,
        "Linked", true));
}

if (CurrentSourceObject["veltevik_message" + ClientNumber.ToString() + "__c"] != null)
{
    if (!string.IsNullOrEmpty(CurrentSourceObject["veltevik_message" + ClientNumber.ToString() + "__c"].Value.ToVeltevikString()))
    {
        isSame = true;

        // A non-empty message field is replaced by a single space, so text left from an earlier
        // error no longer stands on the record.
        sourceIdTemplate.Columns.Add(new VeltevikColumn("veltevik_message" + ClientNumber.ToString() + "__c", ColumnTypes.String,
            " ", true));
    }
}

if (isSame)
{
    // A copy of the source id column makes the write address this CRM record, without sharing the
    // column object with the loaded record.
    sourceIdTemplate.IdColumns.Add(CurrentSourceObject.IdColumns[0].Copy());

    try
    {
        // Writing the link status changes the CRM record's updated date. The new date is used as
        // the sync date so that this write-back is not found again as a change on the next
        // incremental run. A failed write-back leaves the earlier date and does not fail the
        // record.
        VeltevikObject newsource = Source.SetData(sourceIdTemplate, SourceSchemaObject, out SaveException2);

        // When the returned record has no updated date, currentSourceDate keeps the date read at
        // load time.
        if (newsource.UpdatedDateColumn.HasValue)
        {
            currentSourceDate = (DateTime)newsource.UpdatedDateColumn.Value;
        }
    }
    catch
    {
    }
}




DateTime syncDate;

if (currentSourceDate != null)
{
    syncDate = currentSourceDate.Value;
}
else
{
    report.Messages.Add(new VeltevikMessageWarning("Das Aktualisierungsdatum war leer. Es wird das aktuelle Systemdatum verwendet."));

    syncDate = DateTime.Now;
}

IncreaseOwnDataMapping(objectMapping, TargetVersionNumber, syncDate,
    ref report, false, false);

// When a conflict is resolved with Ignore, only this process's own mapping is advanced. The
// complementary and parallel mappings keep their old state. On an insert with
// NoComplementarySyncInfoOnInsert, or on any update conflict, the complementary mapping gets the
// flag passed as true.
if (!isUpdate || ConflictAction != ConflictActions.IGNORE)
{
    // The complementary and parallel mappings receive the same target id, version and sync date as
    // the own mapping.
    IncreaseComplementaryMappings(CurrentSourceId, objectMapping.TargetRecordId, TargetVersionNumber, syncDate,
        ref report, (NoComplementarySyncInfoOnInsert && isCreated) || isUpdate, false);

    IncreaseParallelMappings(CurrentSourceId, objectMapping.TargetRecordId, TargetVersionNumber, syncDate,
        ref report, false, true);
}



                // Any message at Warning level or more severe turns the result into Warning
                // instead of Success.
                if (report.Messages.Count(m => m.Level <= MessageLevels.Warning) > 0)
                {
                    // Every message of this record counts here, including warnings added by
                    // FindOrCreateDataMapping and by the date and version checks.
                    report.Result = VeltevikJobResultTypes.Warnings;
                }
                else
                {
                    report.Result = VeltevikJobResultTypes.Success;
                }

                // A save error is thrown only after the mappings were advanced. The record then
                // fails in its result while its mappings already hold the new state.
                if (SaveException != null)
                {
                    throw SaveException;
                }

                // Only a record that gets here without a save error is added to the successful
                // records.
                _SuccessfulRecords.Add(CurrentSourceObject);

                if (objectMapping != null && !string.IsNullOrEmpty(objectMapping.Description))
                {
                    CurrentSourceName = CurrentSourceName + " - \"" + objectMapping.Description + "\"";
                }
                report.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + " wurde erfolgreich synchronisiert."));
            }
            catch (VeltevikOperationSkippedException)
            {
                report.Result = VeltevikJobResultTypes.Skipped;

                // Skipped records count as successful records, so they are not reloaded as failed.
                _SuccessfulRecords.Add(CurrentSourceObject);
            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancelled record is added to _FailedRecords, and FinishProcess also puts its
                // id into FailedRecordIds.
                report.Result = VeltevikJobResultTypes.Cancelled;
                
                _FailedRecords.Add(CurrentSourceObject);

                report.Messages.Add(new VeltevikMessageDebugInfo(CurrentSourceName + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (VeltevikOperationAmbiguousLinkTypeException lEx)
            {
                report.Result = VeltevikJobResultTypes.Failed;
                
                _FailedRecords.Add(CurrentSourceObject);
                
                // The message is added to the record's messages and report.Error stays null, so
                // OnError is not called for this case.
                report.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + (lEx.Message ?? "")));
            }
            catch (VeltevikOperationRepeatException)
            {
                // A repeat is not a failure. FinishProcess lists the id in RepeatRecordIds with a
                // counter, and the next run can load it again through LoadRepeatData.
                report.Result = VeltevikJobResultTypes.Repeat;

                _RepeatRecords.Add(CurrentSourceObject);
            }
            catch (Exception e)
            {
                report.Result = VeltevikJobResultTypes.Failed;
                
                _FailedRecords.Add(CurrentSourceObject);
                
                report.Error = new Exception(CurrentPositionInfo + ":", e);

                // The error is written back to the CRM record as status and message. Failures of
                // this write-back are ignored so that the original error is the one reported.
                try
                {
                    Exception unknown = null;

                    // The status object holds only the status column, the formatted error text and
                    // the id. The id is added both as a data column and as an id column, so the
                    // write addresses this record.
                    VeltevikObject statusSourceObject = new VeltevikObject(CurrentSourceObject.Name);
                    
                    statusSourceObject.Columns.Add(new VeltevikColumn("veltevik_status" + ClientNumber.ToString() + "__c", ColumnTypes.String, 
                        "Error", true));
                    statusSourceObject.Columns.Add(new VeltevikColumn("veltevik_message" + ClientNumber.ToString() + "__c", ColumnTypes.String,
                        VeltevikUtils.FormatException(e), true));

                    statusSourceObject.Columns.Add(CurrentSourceObject.IdColumns[0].Copy());
                    statusSourceObject.IdColumns.Add(CurrentSourceObject.IdColumns[0].Copy());
                    
                    // The out error of this write-back is not checked, so a failed write-back
                    // leaves nothing in the result.
                    Source.SetData(statusSourceObject, SourceSchemaObject, out unknown);
                }
                catch
                {
                }
            }
            finally
            {
                this.OnProgress();

                // The record leaves _CurrentRecords on every path, because this runs in finally.
                _CurrentRecords.Remove(CurrentSourceObject);

                lock (_locker)
                {
                    foreach (VeltevikMessage message in report.Messages)
                    {
                        this.OnMessage(message.Level, message.Message, report.SourceObject);
                    }

                    if (report.Error != null)
                    {
                        this.OnError(report.Error, report.SourceObject);
                    }
                }
            }

            return report;
        }

        /// <summary>
        /// Turns the per-record results into the action's id lists and decides the final status. It
        /// then moves the process sync date forward under the conditions below and queues follow-up
        /// actions. Each id comes from the first id column of the result's source object. Ids are
        /// stored under "Contact", except repeat entries, whose names carry a counter.
        /// </summary>
        private void FinishProcess(List<VeltevikJobResult> results)
        {
            // Cancelled and Failed results both go to FailedRecordIds. Skipped results get their
            // own list and do not make the action fail.
            Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Contact", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Contact", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Contact", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Cancelled || r.Result == VeltevikJobResultTypes.Failed).Select(r => new VeltevikParam("Contact", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => 
            {
                // The repeat counter is continued from the entry loaded from the previous action,
                // and a first repeat starts from "Contact". SetRepeatCount derives the next name
                // from the name it is given.
                VeltevikParam thisRepeat = RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString());
                if (thisRepeat != null)
                {
                    return new VeltevikParam(VeltevikUtils.SetRepeatCount(thisRepeat.Name), r.SourceObject.IdColumns[0].Value);
                }
                return new VeltevikParam(VeltevikUtils.SetRepeatCount("Contact"), r.SourceObject.IdColumns[0].Value);
            }).ToList());

            // CURRENT_SYNCH_DATE is raised to the latest updated date among the results, as chosen
            // for the error action, so the next incremental load starts after these records.
            DateTime? MaxUpdatedDate = VeltevikUtils.GetMaxUpdatedDate(results, this.ErrorAction);
            // RunProcess sets CURRENT_SYNCH_DATE only on a first run. Otherwise it is still null
            // here and simply takes the latest date found. A set date is never lowered by an
            // earlier maximum.
            if (MaxUpdatedDate != null)
            {
                if (CURRENT_SYNCH_DATE == null || CURRENT_SYNCH_DATE.Value < MaxUpdatedDate.Value)
                {
                    CURRENT_SYNCH_DATE = MaxUpdatedDate;
                }
            }

            // Planned ids that produced no result, for example after a cancel or an exception
            // before they were processed, are moved to FailedRecordIds, so that Repair can pick
            // them up again.
            VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList());

            Action.FailedRecordIds.AddRangeUnique(Action.PlannedRecordIds);
            Action.PlannedRecordIds.Clear();

            bool skipReset = false;

            // The branches exclude each other: Canceled first, then Failed or any failed id, then
            // warnings, otherwise Complete. A run with failed ids is set to Failed even when the
            // try block in RunProcess finished normally.
            if (Action.Status == ActionStatus.Canceled)
            {
                this.OnError(new Exception("Abbruch durch Benutzer"), null);

                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Failed;

                OnProgress(ProcessStatusTypes.FAILED);

                if (Action.FailedRecordIds.Count > 0)
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.FailedRecordIds.Count + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + this.ErrorAction + "' angewendet.");
                }
                else
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.");
                    
                    // skipReset is set only for a Failed status with no failed ids. This is how a
                    // global error is told apart from record errors.
                    skipReset = true;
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

            // The final counters are copied onto the action before it is saved.
            Action.ProcessStatus = this.ProcessStatus;
            Server.SAVE_Action(Action);




// The process sync date moves forward only for Normal and Workflow runs, only without a global
// error, and only when the run succeeded or the error action is not Stop. It never moves
// backwards.
if (CURRENT_SYNCH_DATE != null)
{
    // For example, a Failed run with ErrorAction QUERY_NEXT passes this check, while a Failed run
    // with REPEAT_ALL does not. A Canceled run never passes.
    if (Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || this.ErrorAction != ErrorActions.REPEAT_ALL))
    {
        if (!skipReset) // that was no global error
        {
            if (Action.StartType == ActionStartTypes.Scheduled ||
                Action.StartType == ActionStartTypes.Single) // initial or refresh
            {
                // On a first run, LAST_SYNCH_DATE_PROCESS is set in memory to the current date, so
                // the comparison below passes.
                if (LAST_SYNCH_DATE_PROCESS == null)
                {
                    LAST_SYNCH_DATE_PROCESS = CURRENT_SYNCH_DATE;
                }

                if (CURRENT_SYNCH_DATE.Value >= LAST_SYNCH_DATE_PROCESS.Value)
                {
                    SetParam<DateTime?>(DefaultParamNames.LAST_SYNCHRONIZATION_DATE, CURRENT_SYNCH_DATE);
                }

                // The process params are saved for every Scheduled or Single run that gets this
                // far, even when the date was not raised.
                Server.SAVE_ProcessParams(this);
            }
        }
    }
}

// A global error forces ErrorAction to Stop, so no follow-up process is queued further down.
if (skipReset)
{
    this.ErrorAction = ErrorActions.REPEAT_ALL;
}



            // The next own action of the schedule, or null when none exists. It is changed below
            // and saved once at the end.
            VeltevikAction NextAction = this.FindOrCreateNextOwnAction();

            // The next scheduled action links back to this one only when records are waiting for
            // repeat, so that LoadRepeatData can find them there.
            if (NextAction != null && Action.RepeatRecordIds.Count > 0)
            {
                NextAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
            }

            if (Action.Status == ActionStatus.Failed)
            {
                switch (this.ErrorAction)
                {
                    case ErrorActions.QUERY_NEXT:

                        if (NextAction != null)
                        {
                            // QUERY_NEXT hands the failed ids to the next scheduled action as
                            // planned ids. LoadPlannedData reads them from there on that run.
                            NextAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
                        }
                        else
                        {
                            OnMessage(MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.");

                            // Without a next action, an error action is found or created instead.
                            // It is linked back to this action through PREVIOUS_ACTION_ID and
                            // saved.
                            VeltevikAction origAction = FindOrCreateNextErrorAction(true);

                            if (origAction != null)
                            {
                                origAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);

                                Server.SAVE_Action(origAction);
                            }
                            else
                            {
                                OnMessage(MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.");
                            }
                        }

                        break;

                    // These error actions queue nothing for the failed records.
                    case ErrorActions.STOP:
                    case ErrorActions.IGNORE:
                    case ErrorActions.REPEAT_ALL:


                        break;

                    case ErrorActions.REPEAT_DIFFERENCES:

                        // REPEAT_DIFFERENCES always finds or creates an error action linked to
                        // this action. It passes false where QUERY_NEXT passes true.
                        VeltevikAction origAction2 = FindOrCreateNextErrorAction(false);

                        if (origAction2 != null)
                        {
                            origAction2.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);

                            Server.SAVE_Action(origAction2);
                        }

                        break;
                }
            }

            if (NextAction != null)
            {
                Server.SAVE_Action(NextAction);
            }

            // The follow-up process is queued unless the run failed under Stop. With
            // PostProcessOnlyOnAdhoc set, it is queued only after AdHoc or Next runs. It starts
            // one minute later as a Next run and receives the original start type.
            if (Action.Status != ActionStatus.Failed || this.ErrorAction != ErrorActions.REPEAT_ALL)
            {
                if (!PostProcessOnlyOnAdhoc || Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor)
                {
                    if (PostProcess != null)
                    {
                        // The post process is read again by its ID. When it no longer exists,
                        // nothing is queued.
                        ProcessBase dependendProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(PostProcess.ID);

                        if (dependendProcess != null)
                        {
                            VeltevikAction postAction = new VeltevikAction();

                            postAction.ProcessId = dependendProcess.ID;
                            postAction.StartType = ActionStartTypes.Successor;

                            postAction.SetParam(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
                            postAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);

                            postAction.ExecuteDate = DateTime.Now.AddMinutes(1);

                            // A server constraint on the post process pins the queued action to
                            // that server.
                            if (dependendProcess.ServerConstraint != null)
                            {
                                postAction.ServerGuid = dependendProcess.ServerConstraint.ServerGuid;
                            }

                            Server.SAVE_Action(postAction);

                            OnMessage(MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the mapping to use for one contact, or null to skip it, and sets
        /// FoundTargetObject to the object to write. A mapping found by any of the three lookups
        /// has its target loaded by Nummer. Without a mapping, the ClientWhereClause search and the
        /// three Dublett settings choose between skip, repeat, mapping only, mapping with sync, or
        /// a new record.
        /// </summary>
        private VeltevikDataMapping FindOrCreateDataMapping(VeltevikObject CurrentSourceObject, out VeltevikObject FoundTargetObject, string CurrentAdresseId, VeltevikJobResult result)
        {
            List<VeltevikObject> objects = new List<VeltevikObject>();
            VeltevikDataMapping mapping = null;
            FoundTargetObject = null;

string CurrentSourceName = string.Format("Contact {0}",
    CurrentSourceObject.IdColumns[0].Value);
string CurrentPositionInfo = string.Format("FindOrCreateDataMapping => Contact {0}",
    CurrentSourceObject.IdColumns[0].Value);

string CurrentSourceId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();

            try
            {
                // The order of lookup is: this process's own mapping, then the reverse process's
                // mapping for Ansprechpartner, then a parallel mapping. In the reverse mapping,
                // the Ansprechpartner id is the source id.
                mapping = VeltevikDatabaseWrapper.Instance.GetDataMappingBySourceId(ID, CurrentSourceId);

                if (mapping == null)
                {
                    // The complementary and parallel hits build a new mapping without setting its
                    // ID, so ProcessObject runs no conflict check and saves no snapshot for it.
                    // The new mapping then follows the same path as a stored one, and its target
                    // is loaded by Nummer below.
                    List<VeltevikDataMapping> l = VeltevikDatabaseWrapper.Instance.GetDataMappingComplementaryBySourceId(ID, CurrentSourceId, "ansprechpartner");
                    
                    if (l.Count > 0)
                    {
                        mapping = new VeltevikDataMapping();

                        mapping.ProcessId = ID;
                        mapping.SourceRecordId = CurrentSourceId;
                        mapping.TargetRecordId = l[0].SourceRecordId;
                    }
                }

                if (mapping == null)
                {
                    // The parallel mapping supplies its target id. The complementary mapping above
                    // supplies its source id.
                    List<VeltevikDataMapping> parallel = VeltevikDatabaseWrapper.Instance.GetDataMappingParallelBySourceId(ID, CurrentSourceId);

                    if (parallel.Count > 0)
                    {
                        mapping = new VeltevikDataMapping();

                        mapping.ProcessId = ID;
                        mapping.SourceRecordId = CurrentSourceId;
                        mapping.TargetRecordId = parallel[0].TargetRecordId;
                    }
                }






                    if (mapping == null)
                    {
                        // NO MAPPING FOUND
                        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde kein direktes Mapping gefunden."));








if (!string.IsNullOrEmpty(ClientWhereClause))
{
    // Without a ClientWhereClause no search is made, and objects stays empty, so the no-match
    // setting applies. Otherwise ParseWhereClause builds the search filter from this source
    // record.
    string whereClause = ParseWhereClause(CurrentSourceObject);
    
    // The duplicate search is limited to contacts under the same address, so that a person with
    // the same name at another company does not match.
    if (!string.IsNullOrEmpty(CurrentAdresseId))
    {
        // For example, a filter X with address 42 becomes "(X) and Adresse eq '42'".
        whereClause = "(" + whereClause + ") and Adresse eq '" + CurrentAdresseId + "'";
    }

    result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Suche vorhandene Datensätze mit der WhereClause '" + whereClause + "'"));

    objects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, whereClause) });

    // This walks backwards because target records that are already mapped to any source are
    // removed as duplicates and must not be linked twice.
    for (int i = objects.Count; i > 0; i--)
    {
        // A target record counts as taken when a mapping of this process, looked up by this
        // process's ID, already points to it.
        VeltevikDataMapping linkedMapping = VeltevikDatabaseWrapper.Instance.GetDataMappingByTargetId(ID, objects[i - 1].IdColumns[0].Value.ToVeltevikString());

        if (linkedMapping != null)
        {
            result.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + ": Es wurde eine Dublette gefunden => " + string.Format(
                "Id={0}, ProcessId={1}, SourceId={2}, TargetId={3}, LastSynchDate={4}",
                linkedMapping.ID, linkedMapping.ProcessId, linkedMapping.SourceRecordId, linkedMapping.TargetRecordId, linkedMapping.LastSyncDate)));

            objects.RemoveAt(i - 1);
        }
    }
}





// No match: OverSkip and OverCreate both skip, differing only in the message level. Created makes
// a new record from the target's template, OverRepeat repeats, and AutoRepeatCreate repeats until
// the limit.
if (objects.Count <= 0)
{
    // NO MATCH FOUND
    if (DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING ||
        DublettActionNoMatch == DublettActionsNoMatch.SKIP)
    {
        if (DublettActionNoMatch == DublettActionsNoMatch.SKIP_WITH_WARNING)
        {
            result.Messages.Add(new VeltevikMessageWarning(CurrentSourceName + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
        }
        else
        {
            result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde keine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
        }

        FoundTargetObject = null;
        mapping = null;
    }
    else if (DublettActionNoMatch == DublettActionsNoMatch.WRITE)
    {
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
        result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));

        // GET_OL_TEMPLATE asks the target connection for a template record. Without one, an empty
        // object with the target schema's name is used.
        objects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

        if (objects.Count > 0)
        {
            FoundTargetObject = objects[0];
        }
        else
        {
            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
        }

        // The new mapping has no target id yet. ProcessObject fills it after the save.
        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
    }
    else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT)
    {
        result.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));

        throw new VeltevikOperationRepeatException();
    }
    else if (DublettActionNoMatch == DublettActionsNoMatch.REPEAT_WRITE)
    {
        // AutoRepeatCreate keeps returning the record for repeat until its repeat counter reaches
        // MaxRepeatCount. Only after that is a new target record created. A record without a
        // counter yet is always repeated first.
        VeltevikParam repCounter = RepeatRecordIds.Find(p => p.Name.ToLower().StartsWith(SourceObject.ToLower()) && p.Value.ToVeltevikString() == CurrentSourceId);

        // The counter entry is matched by a name that starts with the source object name in any
        // case and by the source id. For example, with MaxRepeatCount 3, a counter of 2 repeats
        // again and a counter of 3 goes on to create the record.
        if (repCounter == null)
        {
            result.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));

            throw new VeltevikOperationRepeatException();
        }
        else
        {
            if (VeltevikUtils.GetRepeatCount(repCounter.Name) < MaxRepeatCount)
            {
                result.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + ": Es wurde keine Übereinstimmung im Zielsystem gefunden. Der Datensatz wird wiederholt."));

                throw new VeltevikOperationRepeatException();
            }
        }

        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde keine Übereinstimmung gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
        
        // Unlike the WRITE case, no template is loaded here, and the new record starts as an empty
        // object.
        FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);

        mapping = new VeltevikDataMapping();
        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
    }
    else
    {
        throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
    }
}
else if (objects.Count == 1)
{
    // ONE MATCH FOUND
    if (DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING ||
        DublettActionOneMatch == DublettActionsOneMatch.SKIP)
    {
        if (DublettActionOneMatch == DublettActionsOneMatch.SKIP_WITH_WARNING)
        {
            result.Messages.Add(new VeltevikMessageWarning(CurrentSourceName + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
        }
        else
        {
            result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde eine Übereinstimmung im Zielsystem gefunden und der Datensatz übersprungen."));
        }

        FoundTargetObject = null;
        mapping = null;
    }
    else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_ONLY)
    {
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt."));

        // MAPPING_ONLY links the match without writing it. ProcessObject then loads the target
        // only to read its version.
        FoundTargetObject = null;

        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
        mapping.TargetRecordId = objects[0].IdColumns[0].Value.ToVeltevikString();
    }
    else if (DublettActionOneMatch == DublettActionsOneMatch.MAPPING_AND_SYNCH)
    {
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde genau 1 Datensatz gefunden. Ein neues Mapping wird angelegt und der Datensatz synchronisiert."));

        // MAPPING_AND_SYNCH links the match and also writes the source data onto it.
        FoundTargetObject = objects[0];

        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
        mapping.TargetRecordId = objects[0].IdColumns[0].Value.ToVeltevikString();
    }
    else if (DublettActionOneMatch == DublettActionsOneMatch.WRITE_NEW)
    {
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurde genau 1 Datensatz gefunden. Es wird ein neues Mapping und ein neuer Datensatz angelegt."));
        result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));

        // WRITE_NEW ignores the match and creates a new record from the template.
        objects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

        if (objects.Count > 0)
        {
            FoundTargetObject = objects[0];
        }
        else
        {
            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
        }

        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
    }
    else
    {
        throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
    }
}
else if (objects.Count > 1)
{
    // MULTIPLE MATCHES FOUND
    if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING ||
        DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP)
    {
        if (DublettActionMultipleMatches == DublettActionsMultipleMatches.SKIP_WITH_WARNING)
        {
            result.Messages.Add(new VeltevikMessageWarning(CurrentSourceName + ": Es wurden " + objects.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
        }
        else
        {
            result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurden " + objects.Count + " Übereinstimmungen im Zielsystem gefunden und der Datensatz übersprungen."));
        }

        FoundTargetObject = null;
        mapping = null;
    }
    else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_ONLY_FIRST)
    {
        // The first record in the order GetData returned is the one that gets linked.
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurden " + objects.Count + " Übereinstimmungen im Zielsystem gefunden und ein neues Mapping für den ersten Treffer angelegt."));

        FoundTargetObject = null;

        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
        mapping.TargetRecordId = objects[0].IdColumns[0].Value.ToVeltevikString();
    }
    else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.MAPPING_AND_SYNCH_FIRST)
    {
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurden " + objects.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping für den ersten Treffer angelegt und der Datensatz synchronisiert."));

        FoundTargetObject = objects[0];

        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
        mapping.TargetRecordId = FoundTargetObject.IdColumns[0].Value.ToVeltevikString();
    }
    else if (DublettActionMultipleMatches == DublettActionsMultipleMatches.WRITE_NEW)
    {
        result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Es wurden " + objects.Count + " Übereinstimmungen im Zielsystem gefunden, ein neues Mapping und ein neuer Datensatz angelegt."));
        result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));

        objects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

        if (objects.Count > 0)
        {
            FoundTargetObject = objects[0];
        }
        else
        {
            FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
        }

        mapping = new VeltevikDataMapping();

        mapping.ProcessId = ID;
        mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
    }
    else
    {
        throw new InvalidEnumArgumentException("Unbekannter Wert für DublettActionMultipleMatches: " + DublettActionMultipleMatches);
    }
}
else
{
    throw new ArgumentOutOfRangeException("TargetClientList", "Die Anzahl der Übereinstimmungen im Zielsystem hat eine Ausnahme verursacht.");
}
                    }
                    else
                    {
                        // MAPPING FOUND
                        if (mapping.TargetIsDeleted)
                        {
                            // A mapping marked deleted skips the contact on every run, without a
                            // new duplicate search.
                            result.Messages.Add(new VeltevikMessageFeedback(CurrentSourceName + ": Mapping wurde als gelöscht markiert."));

FoundTargetObject = null;
mapping = null;
                        }
                        else
                        {
                            // A mapping without a target id is replaced by a new one, and a new
                            // record is created from the template.
                            if (string.IsNullOrEmpty(mapping.TargetRecordId))
                            {
                                // The stored mapping without a target id is replaced here by a new
                                // mapping, and a new record is created from the template.
                                result.Messages.Add(new VeltevikMessageWarning(CurrentSourceName + ": Das DataMapping mit der ID " + mapping.ID + " enthielt keine Ziel-Id. Es wird ein neues Mapping erzeugt und ein neuer Datensatz angelegt."));
                                result.Messages.Add(new VeltevikMessageDebugInfo("Template für neuen Datensatz laden."));

                                objects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GET_OL_TEMPLATE, "") });

                                if (objects.Count > 0)
                                {
                                    FoundTargetObject = objects[0];
                                }
                                else
                                {
                                    FoundTargetObject = new VeltevikObject(TargetSchemaObject.Name);
                                }

                                mapping = new VeltevikDataMapping();

                                mapping.ProcessId = ID;
                                mapping.SourceRecordId = CurrentSourceObject.IdColumns[0].Value.ToVeltevikString();
                            }
                            else
                            {
                                result.Messages.Add(new VeltevikMessageDebugInfo(CurrentPositionInfo + ": Zieldatensatz mit der ID '" + mapping.TargetRecordId + "' wird nachgeladen."));

                                // When no record or several records match, FoundTargetObject stays
                                // null and the deleted handling below runs.
                                List<VeltevikObject> targetObjects = Target.GetData(TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Nummer eq '" + mapping.TargetRecordId.ToEscapedSql() + "'") });
                                if (targetObjects.Count == 1)
                                {
                                    FoundTargetObject = targetObjects[0];
                                }
                                // A mapped target record that no longer exists marks the mapping
                                // as deleted and sets the CRM status to Deleted. The record is
                                // then skipped, and later runs skip it through TargetIsDeleted.
                                if (FoundTargetObject == null)
                                {
                                    result.Messages.Add(new VeltevikMessageWarning(CurrentSourceName + ": Zieldatensatz mit der ID '" + mapping.TargetRecordId + "' wurde nicht gefunden. Mapping wird als gelöscht markiert."));

                                    mapping.TargetIsDeleted = true;
                                    // The mapping is saved at once, so the deleted mark persists
                                    // even though null is returned to ProcessObject.
                                    VeltevikDatabaseWrapper.Instance.SaveDataMapping(mapping);

                                    Exception exd = null;

                                    VeltevikObject statusSourceObject = new VeltevikObject(CurrentSourceObject.Name);

                                    statusSourceObject.Columns.Add(new VeltevikColumn("veltevik_status" + ClientNumber.ToString() + "__c", ColumnTypes.String,
                        "Deleted", true));

                                    statusSourceObject.Columns.Add(CurrentSourceObject.IdColumns[0].Copy());
                                    statusSourceObject.IdColumns.Add(CurrentSourceObject.IdColumns[0].Copy());

                                    // Only the status column and the id are written, and the out
                                    // error of this write is not checked.
                                    Source.SetData(statusSourceObject, SourceSchemaObject, out exd);






FoundTargetObject = null;
mapping = null;
                                }
                            }
                        }
                    }
                }
                catch (VeltevikOperationRepeatException fex)
                {
                    // A repeat request passes through unchanged. Any other error adds a warning
                    // and then propagates to ProcessObject.
                    throw fex;
                }
                catch (Exception e)
                {
                    result.Messages.Add(new VeltevikMessageWarning(CurrentPositionInfo + ": Fehler bei der Suche nach dem Mapping"));

                    throw e;
                }

            return mapping;
        }

        /// <summary>
        /// Loads the contact records that the previous action listed as repeat entries, in batches
        /// of ids. Along the way it copies every contact repeat entry into RepeatRecordIds, so
        /// FinishProcess can continue the counters.
        /// </summary>
        private List<VeltevikObject> LoadRepeatData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> ret = new List<VeltevikObject>();

            if (PreviousAction.RepeatRecordIds != null && PreviousAction.RepeatRecordIds.Count > 0)
            {
                List<string> RepeatIds = new List<string>();
                
                PreviousAction.RepeatRecordIds.ForEach(o => 
                {
                    // Repeat names are matched with StartsWith, while the other loaders need an
                    // exact name, because FinishProcess stores repeat entries under names built by
                    // SetRepeatCount.
                    if (o.Name != null && o.Name.ToLower().StartsWith("contact"))
                    {
                        RepeatRecordIds.AddUnique(o);

                        // Every contact repeat entry is copied into RepeatRecordIds so that
                        // FinishProcess can continue its counter. Only entries whose count is
                        // still within MaxRepeatCount are loaded again.
                        if (VeltevikUtils.GetRepeatCount(o.Name) <= MaxRepeatCount)
                        {
                            RepeatIds.Add(o.Value.ToVeltevikString());
                        }
                    }
                });






// Ids are queried in batches of 10. For 23 ids the batches are 10, 10 and 3, and each filter is
// kept on the action as WHERE_CLAUSE1, WHERE_CLAUSE2 and WHERE_CLAUSE3.
int maxpos = 10;
int loopcount = 0;

while (RepeatIds.Count > 0)
{
    loopcount++;

    string filter = "";

    // The last batch lowers maxpos to the number of ids left, so the loop never indexes past the
    // end of the list.
    if (RepeatIds.Count < maxpos)
    {
        maxpos = RepeatIds.Count;
    }

    for (int i = 0; i < maxpos; i++)
    {
        // Each id is quoted and followed by a comma, and the trailing comma is trimmed before the
        // IN list is built.
        filter = filter + "'" + RepeatIds[i] + "',";
    }

    List<VeltevikParam> Params = new List<VeltevikParam>();
    Params.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id IN (" + filter.Trim(new char[] { ',' }) + ")"));

    ret.AddRange(Source.GetData(SourceSchemaObject, Params));

    // Each batch's filter is stored on the action under GETDATA_WHERE plus the batch number.
    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loopcount.ToString(), Params[0].Value.ToString());

    // This removes from the end so that the first maxpos ids are dropped without shifting the ones
    // still to be removed.
    for (int i = maxpos - 1; i >= 0; i--)
    {
        RepeatIds.RemoveAt(i);
    }
}
            }

            return ret;
        }

        /// <summary>
        /// Loads the records whose ids are planned on the current action under the name "contact"
        /// in any case, in batches of ten like LoadRepeatData. The batch filters contain only the
        /// ids and do not add WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadPlannedData()
        {
            List<VeltevikObject> ret = new List<VeltevikObject>();

            if (Action.PlannedRecordIds != null && Action.PlannedRecordIds.Count > 0)
            {
                List<string> PlannedIds = new List<string>();

                Action.PlannedRecordIds.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "contact")
                    {
                        PlannedIds.Add(o.Value.ToVeltevikString());
                    }
                });






int maxpos = 10;
int loopcount = 0;

while (PlannedIds.Count > 0)
{
    loopcount++;

    string filter = "";

    if (PlannedIds.Count < maxpos)
    {
        maxpos = PlannedIds.Count;
    }

    for (int i = 0; i < maxpos; i++)
    {
        filter = filter + "'" + PlannedIds[i] + "',";
    }

    List<VeltevikParam> Params = new List<VeltevikParam>();
    Params.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id IN (" + filter.Trim(new char[] { ',' }) + ")"));

    ret.AddRange(Source.GetData(SourceSchemaObject, Params));

    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loopcount.ToString(), Params[0].Value.ToString());

    for (int i = maxpos - 1; i >= 0; i--)
    {
        PlannedIds.RemoveAt(i);
    }
}
            }

            return ret;
        }

        /// <summary>
        /// Loads the previous action's failed contact ids, in batches of ten. As in the planned and
        /// repeat loads, each filter contains only the ids, without WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> ret = new List<VeltevikObject>();

            if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
            {
                List<string> FailedIds = new List<string>();

                PreviousAction.FailedRecordIds.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "contact")
                    {
                        FailedIds.Add(o.Value.ToVeltevikString());
                    }
                });






int maxpos = 10;
int loopcount = 0;

while (FailedIds.Count > 0)
{
    loopcount++;

    string filter = "";

    if (FailedIds.Count < maxpos)
    {
        maxpos = FailedIds.Count;
    }

    for (int i = 0; i < maxpos; i++)
    {
        filter = filter + "'" + FailedIds[i] + "',";
    }

    List<VeltevikParam> Params = new List<VeltevikParam>();
    Params.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Id IN (" + filter.Trim(new char[] { ',' }) + ")"));

    ret.AddRange(Source.GetData(SourceSchemaObject, Params));

    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loopcount.ToString(), Params[0].Value.ToString());

    for (int i = maxpos - 1; i >= 0; i--)
    {
        FailedIds.RemoveAt(i);
    }
}
            }

            return ret;
        }

        /// <summary>
        /// Loads the previous action's successful and warned records again. Both lists are merged
        /// first, so an id in both is queried once. Unlike the other id loaders, each batch filter
        /// is joined with WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> ret = new List<VeltevikObject>();
            List<VeltevikParam> paramList = new List<VeltevikParam>();

            if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
            {
                paramList.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
            }
            if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
            {
                paramList.AddRangeUnique(PreviousAction.WarnedRecordIds);
            }

            if (paramList.Count > 0)
            {
                List<string> SuccessfulIds = new List<string>();

                paramList.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "contact")
                    {
                        SuccessfulIds.Add(o.Value.ToVeltevikString());
                    }
                });





int maxpos = 10;
int loopcount = 0;

while (SuccessfulIds.Count > 0)
{
    loopcount++;

    string filter = "";

    if (SuccessfulIds.Count < maxpos)
    {
        maxpos = SuccessfulIds.Count;
    }

    for (int i = 0; i < maxpos; i++)
    {
        filter = filter + "'" + SuccessfulIds[i] + "',";
    }

    List<VeltevikParam> Params = new List<VeltevikParam>();
    Params.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("Id IN (" + filter.Trim(new char[] { ',' }) + ")")));

    ret.AddRange(Source.GetData(SourceSchemaObject, Params));

    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loopcount.ToString(), Params[0].Value.ToString());

    for (int i = maxpos - 1; i >= 0; i--)
    {
        SuccessfulIds.RemoveAt(i);
    }
}




// Account entries of the previous action are carried over as successful on this action, and their
// ids are queried against the contact object too. loopcount continues, so the stored where-clause
// names do not collide with the contact batches.
SuccessfulIds = new List<string>();

// The merged list is scanned a second time for entries named "account".
paramList.ForEach(o =>
{
    if (o.Name != null && o.Name.ToLower() == "account")
    {
        SuccessfulIds.Add(o.Value.ToVeltevikString());

        // Each account entry is added straight to this action's SuccessfullRecordIds.
        Action.SuccessfullRecordIds.Add(o);
    }
});





// maxpos is reset, because the contact loop above may have lowered it for its last batch.
maxpos = 10;

while (SuccessfulIds.Count > 0)
{
    loopcount++;

    string filter = "";

    if (SuccessfulIds.Count < maxpos)
    {
        maxpos = SuccessfulIds.Count;
    }

    for (int i = 0; i < maxpos; i++)
    {
        filter = filter + "'" + SuccessfulIds[i] + "',";
    }

    List<VeltevikParam> Params = new List<VeltevikParam>();
    Params.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("Id IN (" + filter.Trim(new char[] { ',' }) + ")")));

    ret.AddRange(Source.GetData(SourceSchemaObject, Params));

    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + loopcount.ToString(), Params[0].Value.ToString());

    for (int i = maxpos - 1; i >= 0; i--)
    {
        SuccessfulIds.RemoveAt(i);
    }
}
            }

            return ret;
        }

        /// <summary>
        /// Load the One Record to Update with DataJob
        /// </summary>
        private List<VeltevikObject> LoadAdhocData()
        {
            OnMessage(MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.");

            List<VeltevikObject> ret = new List<VeltevikObject>();

            // The start parameter is found by the name "contact" in any case. A missing or empty
            // value fails the run.
            VeltevikParam param = Action.Params.Find(a => a.Name.ToLower() == "contact");

            if (param == null || string.IsNullOrEmpty(param.Value.ToVeltevikString()))
            {
                throw new Exception("Der Startparameter 'contact' wurde nicht im Actiondatensatz gefunden.");
            }

            string myWhereClause = "";

            // A value containing "|:|" is a column list, and each column becomes an equality
            // condition joined with AND. Any other value is taken as the record Id.
            if (param.Value.ToVeltevikString().Contains("|:|"))
            {
                List<VeltevikColumn> columns = VeltevikUtils.StringToColumnList(param.Value.ToVeltevikString());

                if(columns.Count == 0)
                {
                    throw new Exception("Der Startparameter '" + param.Value.ToVeltevikString() + "' ist ungültig.");
                }

                columns.ForEach(c => 
                {
                    // For example, columns Email=a and LastName=b become "Email = 'a'" and
                    // "LastName = 'b'", joined by AddAndWhereClause.
                    myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " = '" + c.Value.ToVeltevikString() + "'");
                });
            }
            else
            {
                myWhereClause = "Id = '" + param.Value.ToVeltevikString() + "'";
            }

            // WhereClause is always joined in, so the configured filter also applies to an AdHoc
            // record.
            List<VeltevikObject> data = Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause)) });

            // The final filter is stored on the action, and the lookup can be traced there.
            Action.SetParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause));

            // Exactly one record must match. None or several both fail the AdHoc run.
            if (data.Count == 1)
            {
                ret.Add(data[0]);
            }
            else
            {
                throw new Exception("Der Datensatz mit der Id " + param.Value.ToVeltevikString() + " wurde nicht gefunden.");
            }

            return ret;
        }

        /// <summary>
        /// Load all Records (INITIAL Task)
        /// </summary>
        private List<VeltevikObject> LoadAllData()
        {
            OnMessage(MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.");

// Only contacts whose account carries a link status for this client are loaded, so that contacts
// of companies that were never synchronised are left out.
this.Action.Params.AddRange(new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, 
    WhereClause.AddAndWhereClause(" Account.veltevik_status" + ClientNumber + "__c != null")) });

// The filter sent to the source is built from the same text as the one added to the action's
// params above.
return Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, 
    WhereClause.AddAndWhereClause(" Account.veltevik_status" + ClientNumber + "__c != null")) });
        }

        /// <summary>
        /// Load Changed Data (TIMED Tasks)
        /// </summary>
        private List<VeltevikObject> LoadChangedData()
        {
            List<VeltevikObject> ret = new List<VeltevikObject>();

            // This load is reached only when LAST_SYNCH_DATE_PROCESS has a value, so the cast to
            // DateTime below always gets one.
            OnMessage(MessageLevels.Feedback, "Lade geänderte Datensätze seit: " + LAST_SYNCH_DATE_PROCESS);




List<VeltevikParam> pl = new List<VeltevikParam>();
// QUERY_ALL is passed alongside the filter. The parameters are also stored on the action so the
// query can be traced.
pl.Add(new VeltevikParam(DefaultParamNames.GET_DELETED_DATA, ""));




StringBuilder whereclause = new StringBuilder();
// The updated-date column comes from the source schema object. The comparison is strictly greater,
// so a record changed exactly at the last date is not loaded again.
whereclause.Append(SourceSchemaObject.UpdatedDateColumn.Name);
whereclause.Append(" > ");
// The last sync date is sent in UTC in sortable format with a Z suffix, which is how the CRM query
// compares it against the updated-date column.
whereclause.Append(((DateTime)LAST_SYNCH_DATE_PROCESS).ToUniversalTime().ToString("s") + "Z");
// Uses the same account link-status condition as LoadAllData, so incremental and full loads cover
// the same contacts.
whereclause.Append(" AND Account.veltevik_status" + ClientNumber + "__c != null");

string sqlclause = WhereClause.AddAndWhereClause(whereclause.ToString());

pl.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, sqlclause));

ret = Source.GetData(SourceSchemaObject, pl);

Action.Params.AddRange(pl);




            if (ret.Count == 1)
            {
                OnMessage(MessageLevels.Feedback, "Es wurde " + ret.Count + " Datensatz gefunden, der sich seit " + LAST_SYNCH_DATE_PROCESS + " geändert hat.");
            }
            else
            {
                OnMessage(MessageLevels.Feedback, "Es wurden " + ret.Count + " Datensätze gefunden, die sich seit " + LAST_SYNCH_DATE_PROCESS + " geändert haben.");
            }

            return ret;
        }
    }
}
