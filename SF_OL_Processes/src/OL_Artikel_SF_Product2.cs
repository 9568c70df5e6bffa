/*
 * Copies article records from the source connection into the target "product2" schema object and
 * records the outcome on the current action. RunProcess picks the records by the action's start
 * type: one ad hoc id, a full load, a change-version delta merged with repeat and planned ids, or
 * the failed or successful ids of a previous action. It can convert and filter them through a
 * DataTable, then hands each one to ProcessObject, which maps it and sends it with an ADD command,
 * and one SAVE command commits the batch. FinishProcess, called only from RunProcess after all
 * records are handled, sorts the per-record results into the action's id lists, sets its status,
 * advances the stored change version and queues follow-up actions. The Load helpers share one
 * pattern: they build OR filters from at most ten ids, query the source and record each filter on
 * the action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VELTEVIK.Types;
using VELTEVIK.Types.Exceptions;
using System.Data;
using System.Linq;
using VELTEVIK.Types.Const;
using System.Xml.Linq;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;

using VELTEVIK.DataConversion;

namespace SF_OL_Processes
{
    /// <summary>
    /// Serializable lets the process configuration be serialized as a whole; the NonSerialized
    /// SubmittedObjects is left out of that.
    /// </summary>
    [Serializable]
    [DefaultProperty("Name")]
    /// <summary>Synchronisation: Alle Artikel, nach Produkt2 (SAGE->Salesforce)</summary>
    public class OL_Artikel_SF_Product2 : OL_SF
    {
        /// <summary>
        /// Fixed label for the property grid; the synchronisation logic in this class does not read
        /// it.
        /// </summary>
        [Category("Zusätzliche Informationen")]
        [DisplayName("Adaptername")]
        public override string AdapterName
        {
            get
            {
                return "S100 Artikel => SF Product2";
            }
        }

        /// <summary>
        /// Collects every object returned by the ADD calls in ProcessObject. After the write loop,
        /// its count is compared with the number of objects the SAVE command returns to decide
        /// whether the whole transfer succeeded.
        /// </summary>
        [NonSerialized]
        private List<VeltevikObject> SubmittedObjects = new List<VeltevikObject>();

        /// <summary>
        /// RunProcess matches the source and target object names set here against the connections'
        /// schema objects, ignoring case, so they must equal those schema names apart from case.
        /// </summary>
        public OL_Artikel_SF_Product2()
        {
            InternalName = "";
            Name = "Artikel nach SF Produkt";
            SourceObject = "artikel";
            TargetObject = "product2";
            SourceType = ConnectionTypes.OL;
            TargetType = ConnectionTypes.SF;
            
        }

        [Browsable(false)]
        public bool NoComplementarySyncInfoOnInsert { get; set; }

        /// <summary>
        /// Runs one action from start to end. Every exception inside the try is caught: a
        /// cancellation sets the action to Canceled and anything else is logged and sets Failed. In
        /// both cases FinishProcess still evaluates the collected results, and Target.Close runs
        /// afterwards.
        /// </summary>
        public override void RunProcess()
        {
            List<VeltevikJobResult> Results = new List<VeltevikJobResult>();
            try
            {
                // The licence check comes before the STARTED progress report. Its exception lands
                // in the generic handler, so a basic licence ends the action as Failed before
                // anything is loaded.
                if (VeltevikLicenceInfo.Instance.IsBasicVersion) throw new Exception("Ihre Lizenz ist ungültig. Sie benötigen eine \"Extended Version\" für die Synchronisation von Artikeln.");

                OnProgress(ProcessStatusTypes.STARTED);
                // Both connections log through this process and poll its cancellation flag, so
                // these delegates must be set before any Validate or GetData call.
                Source.LogMethod = OnMessage;
                Source.GetCancellationPending = GetCancellationPending;
                Target.LogMethod = OnMessage;
                Target.GetCancellationPending = GetCancellationPending;
                // These stay at -1 and null unless the start type needs a previous action.
                int PreviousActionId = -1;
                VeltevikAction PreviousAction = null;

                // Find returns null when no schema object matches, and the two checks below turn
                // that into errors before any data is touched.
                _SourceSchemaObject = Source.SchemaObjects.Find(item => { return item.Name.ToLower() == SourceObject.ToLower(); });
                _TargetSchemaObject = Target.SchemaObjects.Find(item => { return item.Name.ToLower() == TargetObject.ToLower(); });

                if (SourceSchemaObject == null) throw new Exception("Das Quell-Schema fehlt.");
                if (TargetSchemaObject == null) throw new Exception("Das Ziel-Schema fehlt.");

                // Cleared so that records from an earlier run of the same instance are not written
                // again.
                _AllRecords.Clear();

                OnMessage(MessageLevels.Feedback, "Synchronisierung wird gestartet.");

                //prüfe VERBINDUNG Quelle
                OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.");
                // Validate reports problems by returning an exception instead of throwing one.
                // Rethrowing it sends the run to the generic handler and marks the action Failed.
                Exception ex = Source.Validate();
                if (ex != null) throw ex;
                if (CancellationPending) throw new VeltevikOperationCanceledException();



                // Rollback is rejected before the change version is read or any data is loaded.
                if (Action.StartType == ActionStartTypes.Rollback) throw new Exception("Eine Wiederherstellung für Produkte wird nicht unterstützt.");
                // The source's current change version, defaulting to 0, is read before loading.
                // FinishProcess stores this value as the last synchronised version for scheduled
                // and single runs, so the next delta starts from the version seen here and not
                // from one read after the writes.
                CURRENT_OL_VERSION = Source.GetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION, 0);
                OnMessage(MessageLevels.Debug, "Aktuelle Datensatz-Version lautet: " + CURRENT_OL_VERSION);
                OnProgress(ProcessStatusTypes.GETDATA);

                // A start type not handled in this switch loads nothing, so the count check below
                // reports that no records were found.
                switch (Action.StartType)
                {

                    case ActionStartTypes.AdHoc:
                        _AllRecords = LoadAdhocData();
                        break;

                    case ActionStartTypes.Scheduled:
                    case ActionStartTypes.Single:
                        // A full load happens when a full run is forced or no last version is
                        // stored. Otherwise the delta is built from three sources merged with
                        // AddRangeUnique: the repeat ids of the previous action, the ids planned
                        // for this action, and the records changed since the last version.
                        if (ForceNextRunInitial || ForceQueryAll || !LAST_SYNCH_VERSION_PROCESS.HasValue)
                        {
                            _AllRecords.AddRangeUnique(LoadAllData());
                        }
                        else
                        {
                            // In this branch, a missing or non-positive PREVIOUS_ACTION_ID, or an
                            // action id that cannot be found, only skips the repeat records. The
                            // Successor and FailRepeat branch below treats the same cases as
                            // errors.
                            PreviousActionId = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                            if (PreviousActionId > 0)
                            {
                                PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(PreviousActionId);
                                if (PreviousAction != null)
                                {
                                    _AllRecords.AddRangeUnique(LoadRepeatData(PreviousAction));
                                }
                            }

                            _AllRecords.AddRangeUnique(LoadPlannedData());
                            _AllRecords.AddRangeUnique(LoadChangedData());
                        }
                        break;

                    case ActionStartTypes.Successor:
                    case ActionStartTypes.FailRepeat:
                        // Successor and FailRepeat both depend on a previous action: FailRepeat
                        // reloads its failed ids, and Successor reloads its successful and warned
                        // ids.
                        PreviousActionId = Action.GetParam<int>(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
                        if (PreviousActionId <= 0) throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
                        PreviousAction = VeltevikDatabaseWrapper.Instance.GetActionsById(PreviousActionId);
                        if (PreviousAction == null) throw new Exception("Die zu wiederholende Aktion mit der ID '" + PreviousActionId + "' wurde nicht gefunden.");

                        if (Action.StartType == ActionStartTypes.FailRepeat)
                            _AllRecords.AddRangeUnique(LoadFailedData(PreviousAction));
                        else
                            _AllRecords.AddRangeUnique(LoadSuccessfulData(PreviousAction));
                        break;
                }


                // The write loop indexes _AllRecords from 0 to CountTotal - 1, so this count has
                // to track the number of entries in _AllRecords. The target is validated and
                // written only when the count is above zero.
                if (ProcessStatus.CountTotal > 0)
                {
                    //prüfe VERBINDUNG Ziel
                    OnMessage(MessageLevels.Debug, "Prüfe Verbindung zum CRM.");
                    ex = Target.Validate();
                    if (ex != null) throw ex;
                    // Every loaded record's first id value is stored as an "Artikel" planned id,
                    // and the action is saved before any write. FinishProcess removes the ids of
                    // records that produced a result and moves whatever is left to the failed ids,
                    // so records never reached, for example after a cancellation, are recorded as
                    // failures.
                    Action.PlannedRecordIds.AddRangeUnique(_AllRecords.Select(o => new VeltevikParam("Artikel", o.IdColumns[0].Value)).ToList());
                    Server.SAVE_Action(Action);


                    if (ProcessStatus.CountTotal > 1)
                        OnMessage(MessageLevels.Feedback, "Es wurden " + ProcessStatus.CountTotal + " Datensätze gefunden.");
                    else
                        OnMessage(MessageLevels.Feedback, "Es wurde " + ProcessStatus.CountTotal + " Datensatz gefunden.");

                    OnProgress();

                    if (CancellationPending) throw new VeltevikOperationCanceledException();

                    //transformieren?
                    if (ConversionSteps.Count > 0 || !String.IsNullOrEmpty(SecondWhereClause))
                    {
                        // A DataTable is needed both for the conversion steps and for the second
                        // filter, so it is built when either one is configured.
                        List<VeltevikSchemaColumn> newColumns = new List<VeltevikSchemaColumn>();

                        OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
                        OnProgress(ProcessStatusTypes.CONVERTDATA);

                        //1. Create new DataTable
                        OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");
                        DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));
                        // The loop runs backwards so that RemoveAt(i) on a failing record does not
                        // shift the records still to be visited. As a result the table rows are in
                        // reverse order: for records A, B, C the rows are C, B, A, and the two
                        // blocks below convert row indexes back to record indexes accordingly.
                        for (int i = _AllRecords.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
                            }
                            catch (VeltevikOperationAmbiguousLinkTypeException exc)
                            {
                                //Haufen für FailedRecords

                                VeltevikJobResult r = new VeltevikJobResult();
                                // A record rejected here is removed from _AllRecords and never
                                // written. Its Failed result is still added to Results with
                                // TaskNumber -1, so FinishProcess lists its id among the failed
                                // ids.
                                r.Result = VeltevikJobResultTypes.Failed;
                                r.SourceObject = _AllRecords[i];
                                r.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + (exc.Message != null ? exc.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                Results.Add(r);

                                _AllRecords.RemoveAt(i);
                            }
                            catch (Exception exc)
                            {
                                // For other errors, the result carries a fresh object holding only
                                // the record's name and id columns rather than the record itself;
                                // FinishProcess needs only the first id column.
                                VeltevikJobResult r = new VeltevikJobResult();
                                r.Result = VeltevikJobResultTypes.Failed;
                                r.SourceObject = new VeltevikObject(_AllRecords[i].Name);
                                if (_AllRecords[i].IdColumns.Count > 0) r.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
                                r.TaskNumber = -1;
                                OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + (exc.Message != null ? exc.Message : ""), _AllRecords[i]));
                                _FailedRecords.Add(_AllRecords[i]);
                                Results.Add(r);
                                _AllRecords.RemoveAt(i);
                            }
                        }

                        if (CancellationPending) throw new VeltevikOperationCanceledException();

                        // GetNewColumns is read before Run so that the columns the steps add are
                        // known when values are copied back. The converter works on SourceData in
                        // place.
                        if (ConversionSteps.Count > 0)
                        {
                            VeltevikDataConverter Conv = new VeltevikDataConverter(ConversionSteps);
                            newColumns = Conv.GetNewColumns();
                            Conv.Data = SourceData;
                            Conv.Source = Source;
                            Conv.Target = Target;
                            Conv.LogMethod = OnMessage;
                            OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");
                            Conv.Run();

                            if (CancellationPending) throw new VeltevikOperationCanceledException();

                            OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");
                            // Row i - 1 belongs to record Count - i because the table was filled
                            // in reverse. With three rows, i = 3 pairs record 0 with row 2, and i
                            // = 1 pairs record 2 with row 0. The new columns are appended to the
                            // record first so that FillObjectByDataRow has columns to receive the
                            // converted values.
                            for (int i = SourceData.Rows.Count; i > 0; i--)
                            {
                                foreach (VeltevikSchemaColumn nc in newColumns)
                                {
                                    _AllRecords[SourceData.Rows.Count - i].Columns.Add(nc.ToVeltevikColumn());
                                }
                                _AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
                            }
                        }

                        if (!String.IsNullOrEmpty(SecondWhereClause))
                        {
                            OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");
                            // SecondWhereClause is a DataTable filter expression and is evaluated
                            // on the converted data; rows it does not return are dropped.
                            DataRow[] myDataRows = SourceData.Select(SecondWhereClause);

                            for (int i = 0; i < SourceData.Rows.Count; i++)
                            {
                                if (!myDataRows.Contains(SourceData.Rows[i]))
                                {
                                    // Row i maps to record Count - 1 - i, again because of the
                                    // reverse fill: with three rows, row 0 is record 2. The
                                    // record's id is also removed from the planned ids and the
                                    // action is saved afterwards, so a filtered record is neither
                                    // written nor counted as failed later.
                                    int n = Action.PlannedRecordIds.FindIndex(item => { return item.Name == "Artikel" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value; });
                                    if (n > -1) Action.PlannedRecordIds.RemoveAt(n);
                                    _AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
                                }
                            }

                            Server.SAVE_Action(Action);
                        }

                        // Only the table is released; the converted values already live on the
                        // records.
                        SourceData.Clear();
                        SourceData.Dispose();

                        // When every record was filtered out, the write loop below does nothing,
                        // but the SAVE command after it is still sent.
                        if (ProcessStatus.CountTotal == 0) OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                    }
                    else
                    {
                        OnMessage(MessageLevels.Debug, "Es wurde keine Transformation festgelegt.");
                    }

                    


                    if (CancellationPending) throw new VeltevikOperationCanceledException();                                   


                    //normal prozessieren
                    OnProgress(ProcessStatusTypes.SETDATA);
                    // Records are written one at a time in list order, with their index as task
                    // number. A cancellation between records leaves the rest unprocessed; their
                    // ids stay in the planned ids and become failed ids in FinishProcess.
                    for (int i = 0; i < ProcessStatus.CountTotal; i++)
                    {
                        VeltevikStartObjectProcess StartObject = new VeltevikStartObjectProcess(_AllRecords[i], TargetSchemaObject, i);


                        Results.Add(ProcessObject(StartObject));

                        if (CancellationPending) throw new VeltevikOperationCanceledException();
                    }

                    //CommitAll
                    if(Target.SetData(null, TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam("COMMAND", "SAVE"), new VeltevikParam("CLIENTNUMBER", ClientNumber) }).Count == SubmittedObjects.Count)
                        OnMessage(MessageLevels.Feedback, "Alle Datensätze wurde erfolgreich an Salesforce übertragen.");
                    else
                    {
                        // Reached when the SAVE command, sent with no object, returns a different
                        // number of objects than were handed over with ADD. Only the action status
                        // is set to Failed here and the per-record results stay unchanged, so if
                        // no record failed, FinishProcess reports a global error.
                        OnMessage(MessageLevels.Error, "Es kam zu Fehlern bei der Übertragung an Salesforce. Prüfen Sie die Logfiles.");
                        Action.Status = ActionStatus.Failed;
                    }

                    OnMessage(MessageLevels.Debug, "Schreibvorgang ist abgeschlossen.");

                }
                else
                {
                    // With no records, the target is neither validated nor written, and
                    // FinishProcess finds an empty result list.
                    OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
                }


            }
            catch (VeltevikOperationCanceledException)
            {
                // A cancellation from any check, including those inside the write loop, ends here;
                // FinishProcess reports it as an error afterwards.
                Action.Status = ActionStatus.Canceled;
            }
            catch (Exception ex)
            {
                OnError(ex);
                Action.Status = ActionStatus.Failed;
            }
            // Runs whether the try block finished, was cancelled or failed, so in each of these
            // cases the action is saved with its status and result lists.
            FinishProcess(Results);
            Target.Close();
            
        }

        /// <summary>
        /// Builds the target object for one source record, fills it from Mappings, passes it to the
        /// target with an ADD command and turns the outcome into a job result. Exceptions inside
        /// the try are mapped to result types (skipped, cancelled, ambiguous link, repeat, other),
        /// and the record is added to the matching inherited list. Messages and errors are logged
        /// in the finally block.
        /// </summary>
        private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
        {
            Exception exception = null;

            VeltevikObject from = StartObject.SourceObject;
            VeltevikObject to = null;

            // Starts as Success and points at the source record, because FinishProcess reads the
            // first id column of SourceObject for every result.
            VeltevikJobResult result = new VeltevikJobResult { Result = VeltevikJobResultTypes.Success };
            result.TaskNumber = StartObject.TaskNumber;
            result.SourceObject = from;

            // These lines sit before the try, so a record without id columns throws into
            // RunProcess's handler and fails the whole action instead of this one record.
            string objectInfo = string.Format("Artikel {0}", from.IdColumns[0].Value);
            string methodName = string.Format("ProcessObject => Artikel {0}", from.IdColumns[0].Value);

            int? l_AdrNr = from.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION);
            

            // The record counts as in progress until the finally block removes it.
            _CurrentRecords.Add(from);

            OnProgress();

            try
            {
                if (CancellationPending) throw new VeltevikOperationCanceledException();

                string SourceID = from.IdColumns[0].Value.ToVeltevikString();
                
                to = new VeltevikObject(TargetSchemaObject.Name);
                // The target id is added to both IdColumns and Columns with an empty value. A
                // reference column carries the source id, and its name includes the client number:
                // with ClientNumber 3 it is "veltevik_refid3__c".
                to.IdColumns.Add(new VeltevikColumn(TargetSchemaObject.IdColumns[0].Name, ColumnTypes.String, string.Empty, true));
                to.Columns.Add(new VeltevikColumn(TargetSchemaObject.IdColumns[0].Name, ColumnTypes.String, string.Empty, true));
                to.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber + "__c", ColumnTypes.String, SourceID, true));

                if (CancellationPending) throw new VeltevikOperationCanceledException();


                DateTime executed = DateTime.Now;

                if (to != null)
                {
                    if (CancellationPending) throw new VeltevikOperationCanceledException();

                    // Fill Object by Mapping
                    to = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, to, from, Mappings);

                    if (CancellationPending) throw new VeltevikOperationCanceledException();
                    // The first object returned by the ADD call replaces the mapped one and is
                    // kept in SubmittedObjects for the commit check after the write loop.
                    to = Target.SetData(to, TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam("COMMAND", "ADD"), new VeltevikParam("CLIENTNUMBER", ClientNumber) })[0];
                    SubmittedObjects.Add(to);
                    

                    result.Messages.Add(new VeltevikMessageDebugInfo(objectInfo + " wurde an Connection übergeben."));
                }

                // Bewerte das Ergebnis
                if (result.Messages.Count(m => m.Level <= MessageLevels.Warning) > 0)
                {
                    // Meldungen <= Warning
                    result.Result = VeltevikJobResultTypes.Warnings;
                }
                else
                {
                    // Sucessfull
                    result.Result = VeltevikJobResultTypes.Success;
                }

                if (exception != null) throw exception;
                // Success and Warnings both add the record to _SuccessfulRecords. The distinction
                // survives only in the result type, which FinishProcess sorts into separate id
                // lists.
                _SuccessfulRecords.Add(from);
                result.Messages.Add(new VeltevikMessageFeedback(objectInfo + " wurde erfolgreich synchronisiert."));
            }
            catch (VeltevikOperationSkippedException)
            {
                // A skipped record is also kept among the successful records, so it is not treated
                // as a failure.
                result.Result = VeltevikJobResultTypes.Skipped;
                _SuccessfulRecords.Add(from);
            }
            catch (VeltevikOperationCanceledException)
            {
                result.Result = VeltevikJobResultTypes.Cancelled;
                _FailedRecords.Add(from);
                result.Messages.Add(new VeltevikMessageDebugInfo(objectInfo + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
            }
            catch (VeltevikOperationAmbiguousLinkTypeException exc)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(from);
                result.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + (exc.Message != null ? exc.Message : "")));
            }
            catch (VeltevikOperationRepeatException)
            {
                // Repeat records go to their own list. FinishProcess gives their ids a
                // repeat-count name, so a later LoadRepeatData can limit how often they are loaded
                // again.
                result.Result = VeltevikJobResultTypes.Repeat;
                _RepeatRecords.Add(from);
            }
            catch (Exception ex)
            {
                result.Result = VeltevikJobResultTypes.Failed;
                _FailedRecords.Add(from);
                // The original exception is wrapped with the method name and article id so that
                // the log shows which record failed.
                result.Error = new Exception(methodName + ":", ex);
            }
            finally
            {
                OnProgress();
                _CurrentRecords.Remove(from);

                // Messages are flushed to the log under _locker, so they are not interleaved with
                // other output that takes the same lock.
                lock (_locker)
                {
                    foreach (VeltevikMessage m in result.Messages)
                    {
                        OnMessage(m.Level, m.Message, result.SourceObject);
                    }
                    if (result.Error != null) OnError(result.Error, result.SourceObject);
                }
            }
            return result;
        }


        /// <summary>
        /// Sorts the results into the action's id lists, decides the final action status and saves
        /// the action. It advances the stored change version where allowed and queues the next,
        /// error and post-process actions. Those actions pick up this action's lists through
        /// PREVIOUS_ACTION_ID or PlannedRecordIds.
        /// </summary>
        private void FinishProcess(List<VeltevikJobResult> results)
        {
            //Alle HatCrmID Daten aufnehmen in Bestimmung für nächste Action (bei Error)
            Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Artikel", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Artikel", r.SourceObject.IdColumns[0].Value)).ToList());
            Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Artikel", r.SourceObject.IdColumns[0].Value)).ToList());
            // Cancelled results count as failed, so those records go through the configured error
            // handling like any other failure.
            Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Cancelled || r.Result == VeltevikJobResultTypes.Failed).Select(r => new VeltevikParam("Artikel", r.SourceObject.IdColumns[0].Value)).ToList());
            // For repeat results, the new name is derived with SetRepeatCount from the name the id
            // had in the previous action's repeat list, found by comparing values as strings. When
            // the id was not in that list, the name is derived from "Artikel". LoadRepeatData
            // later reads the count back with GetRepeatCount.
            Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => { VeltevikParam p = RepeatRecordIds.Find(x => x.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString()); return new VeltevikParam(p != null ? VeltevikUtils.SetRepeatCount(p.Name) : VeltevikUtils.SetRepeatCount("Artikel"), r.SourceObject.IdColumns[0].Value); }).ToList());

            // The ids of all results are taken out of the planned ids; whatever is left was
            // planned but never produced a result, and it is recorded as failed.
            VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList());
            //Rest ist fehlgeschlagen
            Action.FailedRecordIds.AddRangeUnique(Action.PlannedRecordIds);
            Action.PlannedRecordIds.Clear();

            // Becomes true only when the action failed without any failed record ids, that is,
            // after a global error such as a failed validation or commit.
            bool ForceEndActionOnError = false;

            //Status der Aktion setzen
            if (Action.Status == ActionStatus.Canceled)
            {
                // Cancellation is checked first and keeps its Canceled status. The remaining
                // branches rank failures, global or per record, above warnings, then repeats, then
                // plain success.
                OnError(new Exception("Abbruch durch Benutzer"),null);
                OnProgress(ProcessStatusTypes.FAILED);
            }
            else if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
            {
                // Any failed id makes the action Failed, even when every other record succeeded.
                Action.Status = ActionStatus.Failed;
                OnProgress(ProcessStatusTypes.FAILED);
                if (Action.FailedRecordIds.Count <= 0)
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.");
                    ForceEndActionOnError = true;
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
            else if (Action.RepeatRecordIds.Count > 0)
            {
                Action.Status = ActionStatus.Complete;
                if (Action.RepeatRecordIds.Count == 1)
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + Action.RepeatRecordIds.Count + " Artikel wurde nicht übertragen und wird mit dem nächsten geplanten Lauf wiederholt.");
                }
                else
                {
                    OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + Action.RepeatRecordIds.Count + " Artikel wurden nicht übertragen und werden mit dem nächsten geplanten Lauf wiederholt.");
                }
                OnProgress(ProcessStatusTypes.DONE);
            }
            else
            {
                Action.Status = ActionStatus.Complete;
                OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde erfolgreich abgeschlossen.");
                OnProgress(ProcessStatusTypes.DONE);
            }
            Action.ProcessStatus = ProcessStatus;

            Server.SAVE_Action(Action);

            //OL_Version wenn alle AllRecordIds abgearbeitet wurden und nicht im Fehlermodus
            if (Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || ErrorAction != ErrorActions.REPEAT_ALL))
            {
                if (!ForceEndActionOnError)
                {
                    // The change version is advanced only for scheduled and single runs that were
                    // not cancelled and had no global error, and then only when the action
                    // completed or the error action is not REPEAT_ALL. A Failed run under
                    // QUERY_NEXT still advances, because its failed ids are handed to the next
                    // action. A Failed run under REPEAT_ALL keeps the old version, so the next run
                    // loads the same changes again.
                    if (Action.StartType == ActionStartTypes.Scheduled || Action.StartType == ActionStartTypes.Single)
                    {
                        SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, CURRENT_OL_VERSION);
                        Server.SAVE_ProcessParams(this);
                    }
                }
            }
            if (ForceEndActionOnError)
            {
                // Setting REPEAT_ALL here makes the error switch below queue nothing and
                // suppresses the post process, because the action is Failed.
                ErrorAction = ErrorActions.REPEAT_ALL;
            }



            VeltevikAction myNextAction = FindOrCreateNextOwnAction();
            if (myNextAction != null)
            {
                // The next action receives this action's id when repeat ids exist, which lets its
                // delta run call LoadRepeatData on them.
                if (Action.RepeatRecordIds.Count > 0)
                {
                    myNextAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
                }
            }

            
            //Fehler abbearbeiten
            if (Action.Status == ActionStatus.Failed)
            {
                // QUERY_NEXT puts the failed ids into the next action's planned ids, where
                // LoadPlannedData reads them; without a next action, it falls back to an error
                // action pointing at this one. REPEAT_DIFFERENCES links an error action through
                // PREVIOUS_ACTION_ID when one is returned. Other error actions queue nothing here.
                switch (ErrorAction)
                {
                    case ErrorActions.QUERY_NEXT:
                        if (myNextAction != null)
                        {
                            myNextAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
                        }
                        else
                        {
                            OnMessage(MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.");
                            VeltevikAction myErrorAction = FindOrCreateNextErrorAction(true);
                            if (myErrorAction != null)
                            {
                                myErrorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                                Server.SAVE_Action(myErrorAction);
                            }
                            else
                            {
                                OnMessage(MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.");
                            }
                        }
                        break;

                    case ErrorActions.REPEAT_DIFFERENCES:
                        VeltevikAction myRepeatAction = FindOrCreateNextErrorAction(false);
                        if (myRepeatAction != null)
                        {
                            myRepeatAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
                            Server.SAVE_Action(myRepeatAction);
                        }
                        break;
                }
            }

            // The next action is saved once, after its planned ids and previous id have been set
            // above.
            if (myNextAction != null) Server.SAVE_Action(myNextAction);


            // Post processing is skipped only when the action failed under REPEAT_ALL.
            if (Action.Status != ActionStatus.Failed || ErrorAction != ErrorActions.REPEAT_ALL)
            {
                // The condition is always true when PostProcessOnlyOnAdhoc is false; otherwise it
                // holds only for AdHoc or Successor starts, so a Scheduled start with the flag set
                // queues nothing.
                if ((PostProcessOnlyOnAdhoc && (Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor)) || !PostProcessOnlyOnAdhoc)
                {
                    
                    if (PostProcess != null)
                    {
                        // The post process is reloaded by id and, if found, gets a Successor
                        // action one minute from now. That action carries this action's start type
                        // and id, and is bound to the server of the process's server constraint
                        // when one is set.
                        ProcessBase myPostProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(PostProcess.ID);
                        if (myPostProcess != null)
                        {
                            VeltevikAction myPostProcessAction = new VeltevikAction();
                            myPostProcessAction.ProcessId = myPostProcess.ID;
                            myPostProcessAction.StartType = ActionStartTypes.Successor;
                            myPostProcessAction.SetParam(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
                            myPostProcessAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
                            myPostProcessAction.ExecuteDate = DateTime.Now.AddMinutes(1);
                            if (myPostProcess.ServerConstraint != null)
                            {
                                myPostProcessAction.ServerGuid = myPostProcess.ServerConstraint.ServerGuid;
                            }
                            Server.SAVE_Action(myPostProcessAction);
                            OnMessage(MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.");
                        }
                    }
                }

                


            }
        }
        #region Load Data Methods

        /// <summary>
        /// Loads the records whose ids the previous action marked for repeat. Every id whose name
        /// starts with "artikel" is copied into this process's RepeatRecordIds, which FinishProcess
        /// consults for the next repeat count. Only ids whose count from GetRepeatCount is at most
        /// MaxRepeatCount are queried again.
        /// </summary>
        private List<VeltevikObject> LoadRepeatData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> myResult = new List<VeltevikObject>();
            if (PreviousAction.RepeatRecordIds != null && PreviousAction.RepeatRecordIds.Count > 0)
            {
                List<string> RepeatIds = new List<string>();


                PreviousAction.RepeatRecordIds.ForEach(o =>
                {
                    // Names are compared case-insensitively by prefix, unlike the exact name match
                    // used by the other loaders.
                    if (o.Name != null && o.Name.ToLower().StartsWith("artikel"))
                    {
                        RepeatRecordIds.AddUnique(o);
                        if (VeltevikUtils.GetRepeatCount(o.Name) <= MaxRepeatCount)
                        {
                            RepeatIds.Add(o.Value.ToVeltevikString());
                        }
                    }
                });

                // Ids are queried in batches of at most ten, each joined into one OR filter on
                // Artikelnummer. With 23 ids the loop runs three times with 10, 10 and 3 ids; n
                // shrinks only on the last batch.
                int n = 10;
                int x = 0;
                while (RepeatIds.Count > 0)
                {
                    x++;
                    string mywhere = "";
                    if (RepeatIds.Count < n) n = RepeatIds.Count;
                    for (int i = 0; i < n; i++)
                    {
                        // Each value is escaped with ToEscapedSql before it is placed between
                        // quotes in the filter.
                        mywhere = mywhere.AddOrWhereClause("Artikelnummer eq '" + RepeatIds[i].ToEscapedSql() + "'");
                    }
                    VeltevikParam myParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, mywhere);
                    myResult.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myParam }));
                    // Each batch's filter is stored on the action under the where-parameter name
                    // with the batch number appended, starting at 1, so several batches do not
                    // overwrite one another.
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + x.ToString(), myParam.Value.ToString());
                    // The batch just queried is removed from the front of the list, backwards so
                    // the remaining indexes stay valid during removal.
                    for (int i = n - 1; i >= 0; i--)
                    {
                        RepeatIds.RemoveAt(i);
                    }
                }
            }
            return myResult;
        }

        /// <summary>
        /// Loads the records whose ids were planned for this action, such as failed ids a previous
        /// run passed on under QUERY_NEXT, using the same ten-id batches. Only names equal to
        /// "artikel", ignoring case, are taken, and the configured WhereClause is not added to
        /// these filters.
        /// </summary>
        private List<VeltevikObject> LoadPlannedData()
        {
            List<VeltevikObject> myResult = new List<VeltevikObject>();
            if (Action.PlannedRecordIds != null && Action.PlannedRecordIds.Count > 0)
            {
                List<string> PlannedIds = new List<string>();
                Action.PlannedRecordIds.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "artikel")
                    {
                        PlannedIds.Add(o.Value.ToVeltevikString());
                    }
                });

                int n = 10;
                int x = 0;
                while (PlannedIds.Count > 0)
                {
                    x++;
                    string mywhere = "";
                    if (PlannedIds.Count < n) n = PlannedIds.Count;
                    for (int i = 0; i < n; i++)
                    {
                        mywhere = mywhere.AddOrWhereClause("Artikelnummer eq '" + PlannedIds[i].ToEscapedSql() + "'");
                    }
                    VeltevikParam myParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, mywhere);
                    myResult.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myParam }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + x.ToString(), myParam.Value.ToString());
                    for (int i = n - 1; i >= 0; i--)
                    {
                        PlannedIds.RemoveAt(i);
                    }
                }
            }
            return myResult;
        }

        /// <summary>
        /// Loads the failed article ids of the previous action for a FailRepeat start, in the same
        /// ten-id batches as LoadPlannedData and without the configured WhereClause.
        /// </summary>
        private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> myResult = new List<VeltevikObject>();
            if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
            {
                List<string> FailedIds = new List<string>();
                PreviousAction.FailedRecordIds.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "artikel")
                    {
                        FailedIds.Add(o.Value.ToVeltevikString());
                    }
                });

                int n = 10;
                int x = 0;
                while (FailedIds.Count > 0)
                {
                    x++;
                    string mywhere = "";
                    if (FailedIds.Count < n) n = FailedIds.Count;
                    for (int i = 0; i < n; i++)
                    {
                        mywhere = mywhere.AddOrWhereClause("Artikelnummer eq '" + FailedIds[i].ToEscapedSql() + "'");
                    }
                    VeltevikParam myParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, mywhere);
                    myResult.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myParam }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + x.ToString(), myParam.Value.ToString());
                    for (int i = n - 1; i >= 0; i--)
                    {
                        FailedIds.RemoveAt(i);
                    }
                }
            }
            return myResult;
        }

        /// <summary>
        /// Loads the records a Successor start passes on: the union of the previous action's
        /// successful and warned ids. Article ids are queried in ten-id batches combined with
        /// WhereClause by AND, so records outside the configured filter are left out.
        /// </summary>
        private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
        {
            List<VeltevikObject> myResult = new List<VeltevikObject>();
            List<VeltevikParam> myList = new List<VeltevikParam>();
            if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
            {
                myList.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
            }
            if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
            {
                myList.AddRangeUnique(PreviousAction.WarnedRecordIds);
            }
            if (myList.Count > 0)
            {
                List<string> SuccessfulIds = new List<string>();

                myList.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "artikel")
                    {
                        SuccessfulIds.Add(o.Value.ToVeltevikString());
                    }
                });

                int n = 10;
                int x = 0;
                while (SuccessfulIds.Count > 0)
                {
                    x++;
                    string mywhere = "";
                    if (SuccessfulIds.Count < n) n = SuccessfulIds.Count;
                    for (int i = 0; i < n; i++)
                    {
                        mywhere = mywhere.AddOrWhereClause("Artikelnummer eq '" + SuccessfulIds[i].ToEscapedSql() + "'");
                    }
                    VeltevikParam myParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(mywhere));
                    myResult.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myParam }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + x.ToString(), myParam.Value.ToString());
                    for (int i = n - 1; i >= 0; i--)
                    {
                        SuccessfulIds.RemoveAt(i);
                    }
                }


                // Entries named "artikelgruppen" hold a serialized column list. Each one is parsed
                // into an AND filter, queried on its own and copied into this action's successful
                // ids. The batch counter x continues from the article batches, so with 12 article
                // ids the filters are numbered 1 and 2, and the first group filter is 3.
                SuccessfulIds = new List<string>();

                myList.ForEach(o =>
                {
                    if (o.Name != null && o.Name.ToLower() == "artikelgruppen")
                    {
                        SuccessfulIds.Add(o.Value.ToVeltevikString());
                        Action.SuccessfullRecordIds.Add(o);
                    }
                });

                foreach (string id in SuccessfulIds)
                {
                    x++;
                    string mywhere = "";
                    VeltevikUtils.StringToColumnList(id).ForEach(c =>
                    {
                        mywhere = mywhere.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
                    });
                    VeltevikParam myParam = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(mywhere));
                    myResult.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myParam }));
                    Action.SetParam(DefaultParamNames.GETDATA_WHERE.ToString() + x.ToString(), myParam.Value.ToString());
                }
            }
            return myResult;
        }

        /// <summary>
        /// Loads the single record named by the action's "artikel" parameter, matched
        /// case-insensitively. A value containing "|:|" is parsed as a column list, and each column
        /// becomes an AND condition; any other value is taken as an Artikelnummer. The query must
        /// return exactly one record: none or several throw, which fails the action.
        /// </summary>
        private List<VeltevikObject> LoadAdhocData()
        {
            OnMessage(MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.");
            List<VeltevikObject> myResult = new List<VeltevikObject>();

            VeltevikParam idParam = Action.Params.Find(a => a.Name.ToLower() == "artikel");
            if (idParam == null || String.IsNullOrEmpty(idParam.Value.ToVeltevikString())) throw new Exception("Der Startparameter 'artikel' wurde nicht im Actiondatensatz gefunden.");

            string myWhereClause = "";
            if (idParam.Value.ToVeltevikString().Contains("|:|")) //Id-Columns
            {
                List<VeltevikColumn> idColumns = VeltevikUtils.StringToColumnList(idParam.Value.ToVeltevikString());
                if (idColumns.Count == 0) throw new Exception("Der Startparameter '" + idParam.Value.ToVeltevikString() + "' ist ungültig.");
                idColumns.ForEach(c =>
                {
                    myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
                });

            }
            else
            {
                myWhereClause = "Artikelnummer eq '" + idParam.Value.ToVeltevikString().ToEscapedSql() + "'";
            }

            // The configured WhereClause is combined by AND, and the same filter is stored on the
            // action.
            List<VeltevikObject> myData = Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause)) });
            Action.SetParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause));
            if (myData.Count == 1)
            {
                myResult.Add(myData[0]);
            }
            else
            {
                throw new Exception("Der Datensatz mit der Id " + idParam.Value.ToVeltevikString() + " wurde nicht gefunden.");
            }
            return myResult;
        }

        /// <summary>
        /// Loads every source record matching WhereClause, ordered by the schema's first id column,
        /// and appends the query parameters to the action's params as a record of the run.
        /// </summary>
        private List<VeltevikObject> LoadAllData()
        {
            OnMessage(MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.");
            List<VeltevikParam> myParams = new List<VeltevikParam>();

            myParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
            myParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_ORDER, SourceSchemaObject.IdColumns[0].Name));
            Action.Params.AddRange(myParams);
            return Source.GetData(SourceSchemaObject, myParams);
        }

        /// <summary>
        /// Loads the records changed since the stored last version. It is called only when that
        /// version has a value, which RunProcess checks before choosing the delta path. WhereClause
        /// is added only when it is not empty, and the parameters are appended to the action's
        /// params after the query.
        /// </summary>
        private List<VeltevikObject> LoadChangedData()
        {
            List<VeltevikObject> myResult = new List<VeltevikObject>();

            OnMessage(MessageLevels.Feedback, "Lade geänderte Datensätze seit Version: " + LAST_SYNCH_VERSION_PROCESS);
            List<VeltevikParam> myParams = new List<VeltevikParam>();

            myParams.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));
            
            if (!String.IsNullOrEmpty(WhereClause))
            {
                myParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
            }
                

            myResult = Source.GetData(SourceSchemaObject, myParams);

            Action.Params.AddRange(myParams);

            if (myResult.Count == 1)
            {
                OnMessage(MessageLevels.Feedback, "Es wurde " + myResult.Count + " Datensatz gefunden, der sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert hat.");
            }
            else
            {
                OnMessage(MessageLevels.Feedback, "Es wurden " + myResult.Count + " Datensätze gefunden, die sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert haben.");
            }
            return myResult;
        }
        #endregion
    }
}
