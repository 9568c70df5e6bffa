/*
 * Synchronises price list articles from an OL source connection into Salesforce pricebook entries,
 * driven by RunProcess. RunProcess checks the licence, schemas and connections, and gathers
 * records through the Load* method that matches the action's start type. It can transform and
 * filter them through a DataTable, then hands each record to ProcessObject and closes with one
 * SAVE command to the target. ProcessObject queues an ADD for the record's own price list and for
 * derived lists reached through the Basisliste chain in PreislistenList, and files the record into
 * the inherited success, failure or repeat lists. FinishProcess turns the job results into
 * record-id lists on the action, sets the final status, advances the stored sync version and
 * schedules follow-up actions.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;

using VELTEVIK.DataConversion;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.Exceptions;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;

using System.Data;

#endregion

namespace SF_OL_Processes
	{
	/// <summary>
	/// Serializable, but the schema, submitted-object and price-list fields below are marked
	/// NonSerialized and are only filled while a run is in progress.
	/// </summary>
	[Serializable]
	[System.ComponentModel.DefaultProperty("Name")]
	public class OL_Preislitenartikel_SF_PricebookEntry : OL_SF
		{
		#region Fields

		/// <summary>
		/// Schema of the "preislisten" object on the source connection, looked up by connection id
		/// in RunProcess; it is required before any data is read and is used to query every price
		/// list into PreislistenList.
		/// </summary>
		[NonSerialized]
		private VeltevikSchemaObject SchemaPreislistenObject;

		/// <summary>
		/// Fixed display text shown under the "Zusätzliche Informationen" category wherever the
		/// process is edited through a property grid.
		/// </summary>
		[System.ComponentModel.Category("Zusätzliche Informationen")]
		[System.ComponentModel.DisplayName("Adaptername")]
		public override string AdapterName { get { return "S100 Preislistenartikel => SF Pricebookentry"; } }

		#endregion

		#region private fields

		/// <summary>
		/// Target objects returned by each ADD in ProcessObject; RunProcess compares their count
		/// with the count returned by the closing SAVE to decide whether the transfer to the target
		/// failed.
		/// </summary>
		[NonSerialized]
		private List<VeltevikObject> SubmittedObjects = new List<VeltevikObject>();

		/// <summary>
		/// All price lists of the source, queried once per run before records are processed;
		/// ProcessObject reads IstBruttopreis and Basisliste from these entries for every record.
		/// </summary>
		[NonSerialized]
		private List<VeltevikObject> PreislistenList = new List<VeltevikObject>();

		#endregion

		#region Construction

		/// <summary>
		/// SourceObject and TargetObject set here are the names RunProcess later matches, ignoring
		/// case, against the schema objects of the source and target connections.
		/// </summary>
		public OL_Preislitenartikel_SF_PricebookEntry()
			{
			// Standard-Name für diesen Prozess
			this.InternalName = "";

			// Default-Name für diesen Prozess
			this.Name = "OL Preislistenartikel nach SF Preisbucheintrag";

			// Quell-Objekt
			SourceObject = "preislistenartikel";

			// Ziel-Objekt
			TargetObject = "pricebookentry";

			// Connection-Typ der Quelle
			SourceType = ConnectionTypes.OL;

			// Connection-Typ des Ziels
			TargetType = ConnectionTypes.SF;
			}

		#endregion

		#region Properties

		[System.ComponentModel.Browsable(false)]
		public bool NoComplementarySyncInfoOnInsert { get; set; }


		#endregion

		#region public methods

		/// <summary>
		/// Any exception inside the try ends the run early, but FinishProcess and Target.Close
		/// still run afterwards, so the results collected so far in Results are recorded on the
		/// action.
		/// </summary>
		public override void RunProcess()
			{
			// Collects one job result per record, including records dropped during the DataTable
			// conversion, and is handed to FinishProcess at the end.
			List<VeltevikJobResult> Results = new List<VeltevikJobResult>();

			try
				{
				// A basic licence stops the run before either connection is used; the exception
				// reaches the generic catch, which logs it and marks the action Failed.
				if (VeltevikLicenceInfo.Instance.IsBasicVersion)
					{
					throw new Exception("Ihre Lizenz ist ungültig. Sie benötigen eine \"Extended Version\" für die Synchronisation von Artikeln.");
					}

				// Fortschritt aktuallisieren
				OnProgress(ProcessStatusTypes.STARTED);		// Start

				// Delegates übergeben
				Source.LogMethod = OnMessage;
				// Both connections get the log and cancellation delegates before any call, so
				// their own messages and cancellation checks go through this process.
				Source.GetCancellationPending = GetCancellationPending;
				Target.LogMethod = OnMessage;
				Target.GetCancellationPending = GetCancellationPending;

				int RepeatActionID = -1;
				VeltevikAction RepeatAction = null;

				// Schema holen
				_SourceSchemaObject = Source.SchemaObjects.Find(item => item.Name.ToLower() == SourceObject.ToLower());
				// Schema names are compared in lower case; a missing match leaves the field null,
				// which is rejected just below.
				_TargetSchemaObject = Target.SchemaObjects.Find(item => item.Name.ToLower() == TargetObject.ToLower());

				// Schema holen
				SchemaPreislistenObject = VeltevikDatabaseWrapper.Instance.GetSchemaObject(base.SourceConnectionId.Value, "preislisten");

				// The price list schema is checked before the source and target schemas, so a
				// missing "preislisten" object is reported first.
				if (SchemaPreislistenObject == null)
					{
					throw new Exception("Das preislisten-Schema fehlt.");
					}

				if (SourceSchemaObject == null)
					{
					throw new Exception("Das Quell-Schema fehlt.");
					}

				if (TargetSchemaObject == null)
					{
					throw new Exception("Das Ziel-Schema fehlt.");
					}

				// _AllRecords is emptied so records from an earlier run of the same instance are
				// not processed again.
				_AllRecords.Clear();

				// Log einrichten
				OnMessage(MessageLevels.Feedback, "Synchronisierung wird gestartet.");
				OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu Sage 100.");

				// Validate returns the problem instead of throwing it; it is rethrown here so the
				// generic catch logs it and fails the action.
				Exception myException = Source.Validate();
				if (myException != null)
					{
					throw myException;
					}

				if (CancellationPending)
					{
					throw new VeltevikOperationCanceledException();
					}

				// Rollback starts are refused before the change version is read or any data is
				// loaded.
				if (Action.StartType == ActionStartTypes.Rollback)
					{
					throw new Exception("Eine Wiederherstellung für Preisbucheinträge wird nicht unterstützt.");
					}

				// The version is read before any data is loaded; FinishProcess stores it as
				// LAST_SYNCHRONIZATION_VERSION after a successful scheduled or single run, so the
				// next incremental run asks for changes from this point.
				CURRENT_OL_VERSION = Source.GetParam(DefaultParamNames.SYS_CHANGE_VERSION, 0);
				OnMessage(MessageLevels.Debug, "Aktuelle Datensatz-Version lautet: " + CURRENT_OL_VERSION);

				// Fortschritt aktualisieren
				OnProgress(ProcessStatusTypes.GETDATA);

				// Betroffene Datensätze nachschlagen
				switch (Action.StartType)
					{
					// AdHoc starts sync exactly one record, named by the "preislistenartikel"
					// action parameter; LoadAdhocData throws if it is missing or not found.
					case ActionStartTypes.AdHoc:
						_AllRecords = LoadAdhocData();
						break;

					case ActionStartTypes.Scheduled:
					case ActionStartTypes.Single:
						// A forced initial run, a forced full query or a process without a stored
						// sync version loads every record; otherwise the run is incremental.
						if (ForceNextRunInitial || ForceQueryAll || !LAST_SYNCH_VERSION_PROCESS.HasValue)
							{
							_AllRecords.AddRangeUnique(LoadAllData());
							}
						else
							{
							// In an incremental run a previous action id, if present, adds that
							// action's repeat records; a missing id or action is ignored here,
							// unlike the FailRepeat and Successor cases below.
							RepeatActionID = Action.GetParam(DefaultParamNames.PREVIOUS_ACTION_ID, 0);
							if (RepeatActionID > 0)
								{
								RepeatAction = VeltevikDatabaseWrapper.Instance.GetActionsById(RepeatActionID);
								if (RepeatAction != null)
									{
									_AllRecords.AddRangeUnique(LoadRepeatData(RepeatAction));
									}
								}

							// Geplante Datensätze nachladen
							_AllRecords.AddRangeUnique(LoadPlannedData());

							// Changed records are loaded last and merged through AddRangeUnique
							// with the repeat and planned records gathered above.
							_AllRecords.AddRangeUnique(LoadChangedData());
							}
						break;

					case ActionStartTypes.FailRepeat:
					case ActionStartTypes.Successor:
						// FailRepeat reloads the failed ids of the previous action and Successor
						// its successful and warned ids; both throw if no previous action id is
						// set or the action cannot be found.
						RepeatActionID = Action.GetParam(DefaultParamNames.PREVIOUS_ACTION_ID, 0);

						if (RepeatActionID <= 0)
							{
							throw new Exception("Es wurde keine Vorgänger-Aktion angegeben, deren FailedRecords nachgeholt werden sollen.");
							}
						RepeatAction = VeltevikDatabaseWrapper.Instance.GetActionsById(RepeatActionID);

						if (RepeatAction == null)
							{
							throw new Exception("Die zu wiederholende Aktion mit der ID '" + RepeatActionID + "' wurde nicht gefunden.");
							}

						if (Action.StartType == ActionStartTypes.FailRepeat)
							{
							_AllRecords.AddRangeUnique(LoadFailedData(RepeatAction));
							}
						else
							{
							_AllRecords.AddRangeUnique(LoadSuccessfulData(RepeatAction));
							}
						break;
					}

				// The target connection is validated only when records were found; with none, the
				// run just logs and goes on to FinishProcess.
				if (ProcessStatus.CountTotal > 0)
					{
					OnMessage(MessageLevels.Debug, "Prüfe Verbindung zu SF.");
					myException = Target.Validate();
					if (myException != null)
						{
						throw myException;
						}

					// Geänderte Datensätze in den Aktionssatz übernehmen
					Action.PlannedRecordIds.AddRangeUnique(_AllRecords.Select(o => new VeltevikParam("Preislistenartikel", o.IdColumns[0].Value)).ToList());
					Server.SAVE_Action(Action);

					// Infonachricht ausgeben
					if (ProcessStatus.CountTotal > 1)
						{
						OnMessage(MessageLevels.Feedback, "Es wurden " + ProcessStatus.CountTotal + " Datensätze gefunden.");
						}
					else
						{
						OnMessage(MessageLevels.Feedback, "Es wurde " + ProcessStatus.CountTotal + " Datensatz gefunden.");
						}

					// Fortschrittsbalken aktualisieren
					OnProgress();

					// Verarbeitung abbrechen?
					if (CancellationPending)
						{
						throw new VeltevikOperationCanceledException();
						}

					// Transformationen anwenden
					if (ConversionSteps.Count > 0 || !String.IsNullOrEmpty(SecondWhereClause))
						{
						List<VeltevikSchemaColumn> NewColumns = new List<VeltevikSchemaColumn>();

						// log
						OnMessage(MessageLevels.Feedback, "Transformation wird durchgeführt.");
						OnProgress(ProcessStatusTypes.CONVERTDATA);

						OnMessage(MessageLevels.Debug, "Transformationstabelle wird erstellt.");
						// The table gets one column per source schema column; each record then
						// becomes one row.
						DataTable SourceData = VeltevikUtils.CreateDataTableFromColumnList(SourceObject, VeltevikUtils.GetAllObjectColumns(SourceSchemaObject));

						// The loop runs backwards so RemoveAt(i) on a failed record does not shift
						// records still to be visited; as a result row 0 holds the last record,
						// row 1 the one before it, and so on.
						for (int i = _AllRecords.Count - 1; i >= 0; i--)
							{
							try
								{
								SourceData = VeltevikUtils.AddColumnListToDataTable(SourceData, VeltevikUtils.GetAllObjectDataColumns(_AllRecords[i]));
								}
							catch (VeltevikOperationAmbiguousLinkTypeException ex)
								{
								// A duplicate link type keeps the whole record as the result's
								// source object, while the generic case below copies only its name
								// and id columns.
								VeltevikJobResult myResult = new VeltevikJobResult();
								myResult.Result = VeltevikJobResultTypes.Failed;
								myResult.SourceObject = _AllRecords[i];
								myResult.TaskNumber = -1;

								OnMessage(new VeltevikMessageError("Doppelter LinkType bei " + (ex.Message ?? ""), _AllRecords[i]));

								_FailedRecords.Add(_AllRecords[i]);

								Results.Add(myResult);
								_AllRecords.RemoveAt(i);
								}
							catch (Exception ex)
								{
								VeltevikJobResult myResult = new VeltevikJobResult();
								myResult.Result = VeltevikJobResultTypes.Failed;
								myResult.SourceObject = new VeltevikObject(_AllRecords[i].Name);

								if (_AllRecords[i].IdColumns.Count > 0)
									{
									myResult.SourceObject.IdColumns.AddRange(_AllRecords[i].IdColumns);
									}

								myResult.TaskNumber = -1;

								OnMessage(new VeltevikMessageError("Fehler bei Konvertierung in DataTable " + (ex.Message ?? ""), _AllRecords[i]));

								_FailedRecords.Add(_AllRecords[i]);

								Results.Add(myResult);
								_AllRecords.RemoveAt(i);
								}
							}

						// Verarbeitung abbrechen?
						if (CancellationPending)
							{
							throw new VeltevikOperationCanceledException();
							}

						// Only the conversion steps rewrite the records; a second where clause
						// without steps only filters the rows already in the table.
						if (ConversionSteps.Count > 0)
							{
							// Datenkonvertierung vorbereiten
							VeltevikDataConverter Conv = new VeltevikDataConverter(ConversionSteps);
							// NewColumns are the columns the conversion adds; each record receives
							// them before its row is copied back, so FillObjectByDataRow has a
							// column for every converted value.
							NewColumns = Conv.GetNewColumns();
							Conv.Data = SourceData;
							Conv.Source = Source;
							Conv.Target = Target;
							Conv.LogMethod = OnMessage;

							OnMessage(MessageLevels.Debug, "Transformation wird gestartet.");
							Conv.Run();

							// Verarbeitung abbrechen?
							if (CancellationPending)
								{
								throw new VeltevikOperationCanceledException();
								}

							OnMessage(MessageLevels.Debug, "Resultat der Transformation wird übernommen.");
							// Resultat der Datenkonvertierung wieder in Datenelemente-Array zurückschreiben

							for (int i = SourceData.Rows.Count; i > 0; i--)
								{
								foreach (VeltevikSchemaColumn col in NewColumns)
									{
									_AllRecords[SourceData.Rows.Count - i].Columns.Add(col.ToVeltevikColumn());
									}

								_AllRecords[SourceData.Rows.Count - i] = VeltevikUtils.FillObjectByDataRow(_AllRecords[SourceData.Rows.Count - i], SourceData.Rows[i - 1]);
								}
							}

						if (!String.IsNullOrEmpty(SecondWhereClause))
							{
							OnMessage(MessageLevels.Feedback, "Zweiter Filter wird ausgeführt.");
							// DataTable.Select evaluates SecondWhereClause as a filter expression
							// on the converted rows; rows it does not return are dropped from the
							// run.
							DataRow[] FilteredData = SourceData.Select(SecondWhereClause);

							for (int i = 0; i < SourceData.Rows.Count; i++)
								{
								if (!FilteredData.Contains(SourceData.Rows[i]))
									{
									// Using the same reversed mapping, a dropped row's record is
									// also removed from the planned ids, so FinishProcess does not
									// count it as failed.
									int j = Action.PlannedRecordIds.FindIndex(item => item.Name == "Preislistenartikel" && item.Value == _AllRecords[SourceData.Rows.Count - 1 - i].IdColumns[0].Value);
									if (j > -1)
										{
										Action.PlannedRecordIds.RemoveAt(j);
										}

									_AllRecords.RemoveAt(SourceData.Rows.Count - 1 - i);
									}
								}
							// The action is saved again so the stored planned ids match the
							// filtered set.
							Server.SAVE_Action(Action);
							}

						// Aufräumen - Datenkopie löschen
						SourceData.Clear();
						// The table only served conversion and filtering; the records in
						// _AllRecords already carry its results.
						SourceData.Dispose();

						// Reached when conversion failures and the second filter removed every
						// record.
						if (ProcessStatus.CountTotal == 0)
							{
							OnMessage(MessageLevels.Feedback, "Es wurden keine aktualisierten Datensätze gefunden.");
							}
						}
					else
						{// Keine Transformationen anwenden
						OnMessage(MessageLevels.Debug, "Es wurde keine Transformation festgelegt.");
						}

					OnMessage(MessageLevels.Feedback, "Preislisten werden abgefragt.");
					// Every price list is queried with an empty where parameter; ProcessObject
					// needs the full set to follow Basisliste links between lists.
					PreislistenList = Source.GetData(SchemaPreislistenObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "") });

					// Verarbeitung abbrechen?
					if (CancellationPending)
						{
						throw new VeltevikOperationCanceledException();
						}

					// Fortschritt aktualisieren
					OnProgress(ProcessStatusTypes.SETDATA);

					// Datensätze verarbeiten
					for (int i = 0; i < ProcessStatus.CountTotal; i++)
						{
						// The record index becomes the task number of its job result.
						VeltevikStartObjectProcess StartObject = new VeltevikStartObjectProcess(_AllRecords[i], TargetSchemaObject, i);

						Results.Add(ProcessObject(StartObject));

						// Verarbeitung abbrechen?
						if (CancellationPending)
							{
							throw new VeltevikOperationCanceledException();
							}
						}

					// Daten in Zielsystem einspielen (Sammelankommen)
					if (Target.SetData(null, TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam("COMMAND", "SAVE"),new VeltevikParam("CLIENTNUMBER",ClientNumber) }).Count >= SubmittedObjects.Count)
						{
						OnMessage(MessageLevels.Feedback, "Alle Datensätze wurde erfolgreich an Salesforce übertragen.");
						}
					else
						{
						OnMessage(MessageLevels.Warning, "Es kam zu Fehlern bei der Übertragung an Salesforce. Prüfen Sie die Logfiles.");
						Action.Status = ActionStatus.Failed;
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
				// A cancellation is not logged as an error here; FinishProcess reports it and
				// keeps the Canceled status.
				Action.Status = ActionStatus.Canceled;
				}
			catch (Exception ex)
				{
				// Fehlerprotokoll ausgeben
				OnError(ex, null);

				// Status des Aktionssatzes auf Fehler setzen
				Action.Status = ActionStatus.Failed;
				}

			// Verarbeitung beenden
			FinishProcess(Results);

			// The target is closed after FinishProcess whether the try block succeeded, was
			// cancelled or failed.
			Target.Close();
			}

		#endregion

		#region private methods

		/// <summary>
		/// Exceptions raised in the try block are turned into result types rather than rethrown;
		/// the result's messages and error are written to the log only in the finally block.
		/// </summary>
		private VeltevikJobResult ProcessObject(VeltevikStartObjectProcess StartObject)
			{
			// Exception erstellen, die im Ziel geworfen wurde
			Exception InternalException = null;
			VeltevikObject CurrentSourceObject = StartObject.SourceObject;
			VeltevikObject XObject = null;
			// The result starts as None and is set to Success or Warnings in each loop pass, or
			// replaced by a catch block.
			VeltevikJobResult myResult = new VeltevikJobResult() { Result = VeltevikJobResultTypes.None };
			myResult.TaskNumber = StartObject.TaskNumber;
			myResult.SourceObject = CurrentSourceObject;

			// Ausführlich
			string myApplication = String.Format("Artikel {0}", VeltevikUtils.ColumnListToString(CurrentSourceObject.IdColumns));
			string myPosition = String.Format("ProcessObject => Artikel {0}", VeltevikUtils.ColumnListToString(CurrentSourceObject.IdColumns));

			CurrentSourceObject.GetParam<int?>(DefaultParamNames.SYS_CHANGE_VERSION, null);
			// The record is listed as in progress for the progress display and removed again in
			// finally, whatever the outcome.
			_CurrentRecords.Add(CurrentSourceObject);
			OnProgress();

			try
				{
				if (CancellationPending)
					{
					throw new VeltevikOperationCanceledException();
					}

				// The source key is rebuilt for each target list in the loop below, with its
				// ListeID replaced by the list being written.
				string currentSourceObjectKey = VeltevikUtils.ColumnListToString(CurrentSourceObject.IdColumns);
				string currentSourceArticleNumber = CurrentSourceObject["Artikelnummer"].Value.ToVeltevikString();
				string currentSourceListeId = CurrentSourceObject["ListeID"].Value.ToVeltevikString();
				List<string> preislistenIdQueue = new List<string>();
				preislistenIdQueue.Add(currentSourceListeId);

				// The record's own price list is found by its first id column; if none matches,
				// the price is left unchanged.
				var myPreisliste = PreislistenList.Find(p => p.IdColumns[0].Value.ToVeltevikString() == currentSourceListeId);
				// IstBruttopreis is compared as text in lower case, so "True" and "true" both
				// count.
				if (myPreisliste != null && myPreisliste["IstBruttopreis"].Value.ToVeltevikString().ToLower() == "true")
					{
					// The price is divided by 1.19 once, before the loop, and CurrentSourceObject
					// itself is changed, so every entry mapped below uses the divided value: 119
					// becomes 100.
					CurrentSourceObject["Einzelpreis"].Value = CurrentSourceObject["Einzelpreis"].Value.ToVeltevikString().ToDouble() / (1.19);
					}

				// Breadth-first walk over price lists, starting with the record's own list: each
				// pass writes one entry and queues the lists derived from the current one that
				// have no own entry for this article.
				while (preislistenIdQueue.Count > 0)
					{
					string myPreislistenId = preislistenIdQueue[0];
					preislistenIdQueue.RemoveAt(0);

					// Example: lists B and C have Basisliste A and the article has its own row
					// only in C; starting from A, B is queued and C is not, and a list based on B
					// is then checked in B's pass.
					foreach (var temp in PreislistenList.FindAll(p => p["Basisliste"].Value.ToVeltevikString() == myPreislistenId))
						{
						// One source query per derived list checks whether the article already has
						// its own row there, combined with the process WhereClause.
						if (Source.GetData(SourceSchemaObject, new List<VeltevikParam>(){
							new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("ListeID eq '" + temp.IdColumns[0].Value.ToVeltevikString().ToEscapedSql() + "'").AddAndWhereClause("Artikelnummer eq '" + currentSourceArticleNumber.ToEscapedSql() + "'"))
						}).Count == 0)
							{
							preislistenIdQueue.Add(temp.IdColumns[0].Value.ToVeltevikString());
							}
						}

					XObject = new VeltevikObject(SourceSchemaObject.Name);
					XObject.IdColumns.AddRange(VeltevikUtils.StringToColumnList(currentSourceObjectKey));
					// The key must contain a column named listeid; without one, Find returns null,
					// the assignment throws and the record fails in the generic catch.
					XObject.IdColumns.Find(col => col.Name.ToLower() == "listeid").Value = myPreislistenId;
					currentSourceObjectKey = VeltevikUtils.ColumnListToString(XObject.IdColumns);

					// Neues Zielobjekt erstellen
					XObject = new VeltevikObject(TargetSchemaObject.Name);

					#region XObject Verarbeitung

					// Element hinzufügen, über das der Quelldatensatz wiedergefunden werden kann (Alternate-Key)
					XObject.IdColumns.Add(new VeltevikColumn(TargetSchemaObject.IdColumns[0].Name, ColumnTypes.String, String.Empty, true));
					XObject.Columns.Add(new VeltevikColumn(TargetSchemaObject.IdColumns[0].Name, ColumnTypes.String, String.Empty, true));

					// The reference id holds the source key with the current list id, which ties
					// each pricebook entry to one source row and one price list.
					XObject.Columns.Add(new VeltevikColumn("veltevik_refid" + ClientNumber + "__c", ColumnTypes.String, currentSourceObjectKey, true));

					if (!String.IsNullOrEmpty(myPreislistenId))
						{
						// Pricebook2 is linked through the price list's reference id, and only
						// when the list id is not empty.
						XObject.Columns.Add(new VeltevikColumn("Pricebook2.veltevik_refid" + ClientNumber + "__c", ColumnTypes.String, myPreislistenId, true));
						}

					if (CurrentSourceObject.Columns.Find(col => col.Name.ToLower() == "artikelnummer") != null)
						{
						if (CurrentSourceObject.Columns.Find(col => col.Name.ToLower() == "artikelnummer").HasValue)
							{
							// Product2 is linked through the article number, and only when the
							// source has a non-empty Artikelnummer column.
							XObject.Columns.Add(new VeltevikColumn("Product2.veltevik_refid" + ClientNumber + "__c", ColumnTypes.String, CurrentSourceObject.Columns.Find(col => col.Name.ToLower() == "artikelnummer").Value.ToVeltevikString(), true));
							}
						}

					if (CancellationPending)
						{
						throw new VeltevikOperationCanceledException();
						}

					if (XObject != null)
						{
						// Einmalige Konvertierungen
						if (CancellationPending)
							{
							throw new VeltevikOperationCanceledException();
							}

						// Daten vom Quelldatensatz in den Zieldatensatz mappen
						XObject = VeltevikUtils.FillObjectByMapping(TargetSchemaObject, XObject, CurrentSourceObject, Mappings);

						// Einmalige Konvertierungen
						if (CancellationPending)
							{
							throw new VeltevikOperationCanceledException();
							}

						// ADD queues the entry in the target and the first returned object is
						// kept; the actual transfer happens with the SAVE at the end of
						// RunProcess.
						XObject = Target.SetData(XObject, TargetSchemaObject, new List<VeltevikParam>() { new VeltevikParam("COMMAND", "ADD"),new VeltevikParam("CLIENTNUMBER",ClientNumber) })[0];
						SubmittedObjects.Add(XObject);

						myResult.Messages.Add(new VeltevikMessageDebugInfo(myApplication + " wurde an Connection übergeben."));
						}

					#endregion XObject Verarbeitung

					// Any message whose level value is at most that of Warning turns the result
					// into Warnings instead of Success.
					if (myResult.Messages.Count(m => (int)m.Level <= (int)MessageLevels.Warning) > 0)
						{
						myResult.Result = VeltevikJobResultTypes.Warnings;
						}
					else
						{
						myResult.Result = VeltevikJobResultTypes.Success;
						}

					if (InternalException != null)
						{
						throw InternalException;
						}

					// This runs once per loop pass, so an article written to three price lists
					// adds its source record three times to _SuccessfulRecords.
					_SuccessfulRecords.Add(CurrentSourceObject);
					myResult.Messages.Add(new VeltevikMessageFeedback(myApplication + " wurde erfolgreich synchronisiert."));
					}
				}
			catch (VeltevikOperationSkippedException)
				{
				// A skipped record still counts as successful.
				myResult.Result = VeltevikJobResultTypes.Skipped;
				_SuccessfulRecords.Add(CurrentSourceObject);
				}
			catch (VeltevikOperationCanceledException)
				{
				// A cancellation inside the record is treated as a failure of this record, and
				// FinishProcess files Cancelled results with the failed ids.
				myResult.Result = VeltevikJobResultTypes.Cancelled;
				_FailedRecords.Add(CurrentSourceObject);
				myResult.Messages.Add(new VeltevikMessageDebugInfo(myApplication + " wurde wegen Abbruch durch Benutzer nicht synchronisiert."));
				}
			catch (VeltevikOperationAmbiguousLinkTypeException SOALTex)
				{
				myResult.Result = VeltevikJobResultTypes.Failed;
				_FailedRecords.Add(CurrentSourceObject);
				myResult.Messages.Add(new VeltevikMessageError("Doppelter LinkType bei " + (SOALTex.Message ?? "")));
				}
			catch (VeltevikOperationRepeatException)
				{
				// Repeat results go to _RepeatRecords, and FinishProcess gives them a repeat-count
				// name on the action.
				myResult.Result = VeltevikJobResultTypes.Repeat;
				_RepeatRecords.Add(CurrentSourceObject);
				}
			catch (Exception ex)
				{
				myResult.Result = VeltevikJobResultTypes.Failed;
				_FailedRecords.Add(CurrentSourceObject);

				// The original exception is wrapped with myPosition, so the log names the article
				// key where processing stopped.
				myResult.Error = new Exception(myPosition + ":", ex);
				}
			finally
				{
				// Fortschritt aktualisieren
				OnProgress();

				// Datensatz aus aktueller Queue löschen
				_CurrentRecords.Remove(CurrentSourceObject);

				// Messages and the error are written to the log under _locker only after the
				// result has its final type.
				lock (_locker)
					{
					foreach (VeltevikMessage msg in myResult.Messages)
						{
						OnMessage(msg.Level, msg.Message, myResult.SourceObject);
						}

					if (myResult.Error != null)
						{
						OnError(myResult.Error, myResult.SourceObject);
						}
					}
				}
			return myResult;
			}

		/// <summary>
		/// Turns the run's results into record-id lists on the action, decides the final status,
		/// saves the action and the sync version, and queues follow-up actions according to
		/// ErrorAction and PostProcess.
		/// </summary>
		private void FinishProcess(List<VeltevikJobResult> results)
			{
			// Each list uses the first id column of the result's source object, named
			// "Preislistenartikel" as when the ids were planned in RunProcess.
			Action.SuccessfullRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Success).Select(r => new VeltevikParam("Preislistenartikel", r.SourceObject.IdColumns[0].Value)).ToList());
			Action.WarnedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Warnings).Select(r => new VeltevikParam("Preislistenartikel", r.SourceObject.IdColumns[0].Value)).ToList());
			Action.SkippedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Skipped).Select(r => new VeltevikParam("Preislistenartikel", r.SourceObject.IdColumns[0].Value)).ToList());
			// Cancelled results are stored with the failed ids, so a later FailRepeat run picks
			// them up again.
			Action.FailedRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Failed || r.Result == VeltevikJobResultTypes.Cancelled).Select(r => new VeltevikParam("Preislistenartikel", r.SourceObject.IdColumns[0].Value)).ToList());
			// A repeat id already listed in RepeatRecordIds, filled by LoadRepeatData, keeps its
			// earlier name passed through SetRepeatCount; a new one starts from
			// "Preislistenartikel".
			Action.RepeatRecordIds.AddRangeUnique(results.Where(r => r.Result == VeltevikJobResultTypes.Repeat).Select(r => { VeltevikParam repeatparam = RepeatRecordIds.Find(p => p.Value.ToVeltevikString() == r.SourceObject.IdColumns[0].Value.ToVeltevikString()); return (repeatparam != null) ? new VeltevikParam(VeltevikUtils.SetRepeatCount(repeatparam.Name), r.SourceObject.IdColumns[0].Value) : new VeltevikParam(VeltevikUtils.SetRepeatCount("Preislistenartikel"), r.SourceObject.IdColumns[0].Value); }).ToList());

			// Geplante Datensätze, die nicht mehr auftauchen, als fehlerhaft markieren
			VeltevikUtils.RemoveFromList(Action.PlannedRecordIds, results.Select(r => r.SourceObject.IdColumns[0].Value.ToVeltevikString()).ToList());
			// noch übrige an die fehlerhaften übergeben (z.B. BusinessObject-Fehler - FailedCount und TotalCount würden nicht übereinstimmen, und vom Fehlerprozess gelöscht)
			Action.FailedRecordIds.AddRangeUnique(Action.PlannedRecordIds);
			// Planned ids that received no result have just been moved to the failed ids, so
			// nothing stays planned on a finished action.
			Action.PlannedRecordIds.Clear();

			// Set when the action failed without a single failed record id, meaning the whole run
			// failed rather than individual records.
			bool ErrorProcessFailure = false;
			// The checks run in priority order: cancelled, then failed or with failed ids, then
			// warnings, then repeats, then plain success.
			if (Action.Status == ActionStatus.Canceled)
				{
				OnError(new Exception("Abbruch durch Benutzer"), null);
				OnProgress(ProcessStatusTypes.FAILED);
				}
			else
			if (Action.Status == ActionStatus.Failed || Action.FailedRecordIds.Count > 0)
				{
				Action.Status = ActionStatus.Failed;
				// Fortschritt aktuallisieren
				OnProgress(ProcessStatusTypes.FAILED);

				// Failed status without failed ids means the exception came from RunProcess
				// itself, for example a missing schema or an invalid licence.
				if (Action.FailedRecordIds.Count <= 0)
					{
					OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit einem globalen Fehler abgeschlossen.");
					ErrorProcessFailure = true;
					}
				else
					{
					OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.FailedRecordIds.Count + " Fehler(n) abgeschlossen. Es wird die Fehlermethode '" + ErrorAction + "' angewendet.");
					}
				}
			else
				if (Action.WarnedRecordIds.Count > 0)
					{
					// Warnings still complete the action.
					Action.Status = ActionStatus.Complete;
					OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde mit " + Action.WarnedRecordIds.Count + " Warnung(en) abgeschlossen.");
					// Fortschritt aktuallisieren
					OnProgress(ProcessStatusTypes.DONE);
					}
				else
					if (Action.RepeatRecordIds.Count > 0)
						{
						// Repeat records do not fail the action; they are picked up by the next
						// scheduled run through LoadRepeatData.
						Action.Status = ActionStatus.Complete;

						if (Action.RepeatRecordIds.Count == 1)
							{
							OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + Action.RepeatRecordIds.Count + " Artikel wurde nicht übertragen und wird mit dem nächsten geplanten Lauf wiederholt.");
							}
						else
							{
							OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde abgeschlossen. " + Action.RepeatRecordIds.Count + " Artikel wurden nicht übertragen und werden mit dem nächsten geplanten Lauf wiederholt.");
							}

						// Fortschritt aktuallisieren
						OnProgress(ProcessStatusTypes.DONE);
						}
					else
						{
						Action.Status = ActionStatus.Complete;
						OnMessage(MessageLevels.Feedback, "Die Synchronisierung wurde erfolgreich abgeschlossen.");
						// Fortschritt aktuallisieren
						OnProgress(ProcessStatusTypes.DONE);
						}

			// The progress counters are copied onto the action before it is saved.
			Action.ProcessStatus = ProcessStatus;
			Server.SAVE_Action(Action);

			// The sync version moves forward unless the run was cancelled, failed while
			// ErrorAction is REPEAT_ALL, or ended with a global error, and only for scheduled and
			// single starts.
			if (Action.Status != ActionStatus.Canceled && (Action.Status == ActionStatus.Complete || ErrorAction != ErrorActions.REPEAT_ALL))
				{
				if (!ErrorProcessFailure)
					{
					if (Action.StartType == ActionStartTypes.Scheduled || Action.StartType == ActionStartTypes.Single)
						{
						// Aktuelle Version des Datensatzes verwenden (CURRENT_OL_VERSION) - Normalfall

						SetParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, CURRENT_OL_VERSION);
						// Saving the process parameters keeps the new version for the next
						// incremental run's LoadChangedData.
						Server.SAVE_ProcessParams(this);
						}
					}
				}

			if (ErrorProcessFailure)
				{
				// After a global error the error action is switched to REPEAT_ALL, so the sync
				// version stays and the next run covers the same changes again.
				ErrorAction = ErrorActions.REPEAT_ALL;
				}

			// Neuen Aktionssatz für den Prozess erstellen
			VeltevikAction myAction = FindOrCreateNextOwnAction();

			// Einrichten der Fehlerverarbeitung

			// Einlesen der ID des vorhandenen/neuen Actionsatzes
			if (myAction != null && Action.RepeatRecordIds.Count > 0)
				{
				// The next run learns this action's id only when it has repeat records to reload.
				myAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
				}

			// ErrorAction decides follow-up only for failed actions; REPEAT_ALL and IGNORE add
			// nothing here.
			if (Action.Status == ActionStatus.Failed)
				{
				switch (ErrorAction)
					{
					case ErrorActions.REPEAT_ALL:
						break;

					case ErrorActions.IGNORE:
						break;

					case ErrorActions.QUERY_NEXT:
						if (myAction != null)
							{
							// QUERY_NEXT hands the failed ids to the next scheduled action as
							// planned ids, which LoadPlannedData reloads.
							myAction.PlannedRecordIds.AddRangeUnique(Action.FailedRecordIds);
							}
						else
							{
							// Fehler gemeldet, und kein Folgezeitpunkt im Plan
							OnMessage(MessageLevels.Warning, "Laut Ausführungsplan gibt es keine nächste Ausführungszeit, an die die fehlerhaften Datensätze übergeben werden können.");

							// Without a next scheduled action, an error action that points back to
							// this action is created or found instead.
							VeltevikAction ErrorAction = FindOrCreateNextErrorAction(true);

							if (ErrorAction != null)
								{
								ErrorAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
								Server.SAVE_Action(ErrorAction);
								}
							else
								{
								OnMessage(MessageLevels.Feedback, "Die Aktion für die Fehlerwiederholung war NULL.");
								}
							}
						break;

					case ErrorActions.REPEAT_DIFFERENCES:
						// REPEAT_DIFFERENCES always asks for an error action linked to this action
						// through PREVIOUS_ACTION_ID.
						VeltevikAction RepeatAction = FindOrCreateNextErrorAction(false);

						if (RepeatAction != null)
							{
							RepeatAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID, Action.ID);
							Server.SAVE_Action(RepeatAction);
							}
						break;

					default:
						break;
					}
				}

			// The next action is saved last, after it may have received the previous action id and
			// the failed ids.
			if (myAction != null)
				{
				Server.SAVE_Action(myAction);
				}

			// Aufruf des Postprozesses
			if (Action.Status != ActionStatus.Failed || ErrorAction != ErrorActions.REPEAT_ALL)
				{
				// When PostProcessOnlyOnAdhoc is set, only AdHoc and Successor runs start the
				// follow-up process.
				if (!PostProcessOnlyOnAdhoc || Action.StartType == ActionStartTypes.AdHoc || Action.StartType == ActionStartTypes.Successor)
					{
					if (PostProcess != null)
						{
						// The follow-up process is loaded fresh by id; if it no longer exists,
						// nothing is queued.
						ProcessBase MyPostProcess = VeltevikDatabaseWrapper.Instance.GetProcessById(PostProcess.ID, false);
						if (MyPostProcess != null)
							{
							VeltevikAction MyAction = new VeltevikAction();
							MyAction.ProcessId = MyPostProcess.ID;
							MyAction.StartType = ActionStartTypes.Successor;
							MyAction.SetParam(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), Action.StartType);
							MyAction.SetParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), Action.ID);
							// The successor starts one minute later, carries this run's start type
							// and action id, and is bound to the follow-up process's server
							// constraint when one is set.
							MyAction.ExecuteDate = DateTime.Now.AddMinutes(1);

							if (MyPostProcess.ServerConstraint != null)
								{
								MyAction.ServerGuid = MyPostProcess.ServerConstraint.ServerGuid;
								}
							Server.SAVE_Action(MyAction);

							OnMessage(MessageLevels.Debug, "Der Nachfolgeprozess wurde eingereiht.");
							}
						}
					}
				}
			}

		/// <summary>
		/// Reloads the repeat ids of a previous action, one source query per id, and records each
		/// where clause on the current action.
		/// </summary>
		private List<VeltevikObject> LoadRepeatData(VeltevikAction PreviousAction)
			{
			List<VeltevikObject> ReturnData = new List<VeltevikObject>();

			if (PreviousAction.RepeatRecordIds != null && PreviousAction.RepeatRecordIds.Count > 0)
				{
				List<string> RepeatIds = new List<string>();

				// Alle Positionen
				PreviousAction.RepeatRecordIds.ForEach(o =>
				{
					// Repeat names start with "preislistenartikel" but can differ from it, so
					// StartsWith is used here, unlike the exact match in the other loaders.
					if (o.Name != null && o.Name.ToLower().StartsWith("preislistenartikel"))
						{
						RepeatRecordIds.AddUnique(o);

						// Every matching id is kept in RepeatRecordIds for FinishProcess, but only
						// ids whose repeat count does not exceed MaxRepeatCount are queried again.
						if (VeltevikUtils.GetRepeatCount(o.Name) <= MaxRepeatCount)
							{
							RepeatIds.Add(o.Value.ToVeltevikString());
							}
						}
				});

				int Params = 0;
				// Jede Preislistenartikel in Bucket schicken
				for (int i = 0; i < RepeatIds.Count; i++)
					{
					Params++;
					string myWhereClause = "";

					// The id string is split into its key columns, and each becomes a "name eq
					// 'value'" condition joined through AddAndWhereClause; the process WhereClause
					// is not added here.
					VeltevikUtils.StringToColumnList(RepeatIds[i].ToString()).ForEach(c =>
					{
						myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
					});

					VeltevikParam myUsedWhereClause = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause);
					ReturnData.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myUsedWhereClause }));

					// Clauses are stored as GETDATA_WHERE followed by a counter starting at 1, so
					// three ids give three separate parameters.
					Action.SetParam(DefaultParamNames.GETDATA_WHERE + Params.ToString(), myUsedWhereClause.Value.ToString());
					}
				}

			return ReturnData;
			}

		/// <summary>
		/// Reloads the ids planned on the current action, as QUERY_NEXT stores them in
		/// FinishProcess, using the same key-to-clause steps as LoadRepeatData.
		/// </summary>
		private List<VeltevikObject> LoadPlannedData()
			{
			List<VeltevikObject> ReturnData = new List<VeltevikObject>();

			if (Action.PlannedRecordIds != null && Action.PlannedRecordIds.Count > 0)
				{
				List<string> PlannedIds = new List<string>();

				// Alle Positionen
				Action.PlannedRecordIds.ForEach(o =>
				{
					// Only ids named exactly "preislistenartikel", ignoring case, are taken.
					if (o.Name != null && o.Name.ToLower() == "preislistenartikel")
						{
						PlannedIds.Add(o.Value.ToVeltevikString());
						}
				});

				int Params = 0;
				// Jede Preislistenartikel in Bucket schicken
				for (int i = 0; i < PlannedIds.Count; i++)
					{
					Params++;
					string myWhereClause = "";

					VeltevikUtils.StringToColumnList(PlannedIds[i].ToString()).ForEach(c =>
					{
						myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
					});

					VeltevikParam myUsedWhereClause = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause);
					ReturnData.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myUsedWhereClause }));

					Action.SetParam(DefaultParamNames.GETDATA_WHERE + Params.ToString(), myUsedWhereClause.Value.ToString());
					}
				}

			return ReturnData;
			}

		/// <summary>
		/// Reloads the failed ids of the previous action for a FailRepeat start, building one key
		/// clause per id as LoadPlannedData does.
		/// </summary>
		private List<VeltevikObject> LoadFailedData(VeltevikAction PreviousAction)
			{
			List<VeltevikObject> ReturnData = new List<VeltevikObject>();

			if (PreviousAction.FailedRecordIds != null && PreviousAction.FailedRecordIds.Count > 0)
				{
				List<string> FailedIds = new List<string>();

				// Alle Positionen
				PreviousAction.FailedRecordIds.ForEach(o =>
				{
					if (o.Name != null && o.Name.ToLower() == "preislistenartikel")
						{
						FailedIds.Add(o.Value.ToVeltevikString());
						}
				});

				int Params = 0;
				// Jede Preislistenartikel in Bucket schicken
				for (int i = 0; i < FailedIds.Count; i++)
					{
					Params++;
					string myWhereClause = "";

					VeltevikUtils.StringToColumnList(FailedIds[i].ToString()).ForEach(c =>
					{
						myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
					});

					VeltevikParam myUsedWhereClause = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause);
					ReturnData.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myUsedWhereClause }));

					Action.SetParam(DefaultParamNames.GETDATA_WHERE + Params.ToString(), myUsedWhereClause.Value.ToString());
					}
				}

			return ReturnData;
			}

		/// <summary>
		/// Reloads the successful and warned ids of the previous action for a Successor start, plus
		/// all articles and price lists that action recorded as successful.
		/// </summary>
		private List<VeltevikObject> LoadSuccessfulData(VeltevikAction PreviousAction)
			{
			List<VeltevikObject> ReturnData = new List<VeltevikObject>();
			List<VeltevikParam> SuccessfulAndWarnedRecordIds = new List<VeltevikParam>();

			if (PreviousAction.SuccessfullRecordIds != null && PreviousAction.SuccessfullRecordIds.Count > 0)
				{
				// Successful and warned ids are merged through AddRangeUnique before filtering.
				SuccessfulAndWarnedRecordIds.AddRangeUnique(PreviousAction.SuccessfullRecordIds);
				}

			if (PreviousAction.WarnedRecordIds != null && PreviousAction.WarnedRecordIds.Count > 0)
				{
				SuccessfulAndWarnedRecordIds.AddRangeUnique(PreviousAction.WarnedRecordIds);
				}

			if (SuccessfulAndWarnedRecordIds.Count > 0)
				{
				List<string> SuccessfulIds = new List<string>();

				// Alle Positionen
				SuccessfulAndWarnedRecordIds.ForEach(o =>
				{
					if (o.Name != null && o.Name.ToLower() == "preislistenartikel")
						{
						SuccessfulIds.Add(o.Value.ToVeltevikString());
						}
				});

				int Params = 0;
				for (int i = 0; i < SuccessfulIds.Count; i++)
					{
					Params++;
					string myWhereClause = "";

					VeltevikUtils.StringToColumnList(SuccessfulIds[i].ToString()).ForEach(c =>
					{
						myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
					});

					VeltevikParam myUsedWhereClause = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause);
					ReturnData.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myUsedWhereClause }));

					Action.SetParam(DefaultParamNames.GETDATA_WHERE + Params.ToString(), myUsedWhereClause.Value.ToString());
					}

				SuccessfulIds = new List<string>();

				// Alle weiteren erfolgreichen Relationen
				SuccessfulAndWarnedRecordIds.ForEach(o =>
				{
					// "artikel" ids are article numbers from another process; every price list row
					// of that article is loaded, and the id is also copied onto this action's
					// successful ids.
					if (o.Name != null && o.Name.ToLower() == "artikel")
						{
						SuccessfulIds.Add(o.Value.ToVeltevikString());
						Action.SuccessfullRecordIds.Add(o);
						}
				});

				foreach (string myKey in SuccessfulIds)
					{
					Params++;
					// Unlike the key clauses above, these queries are combined with the process
					// WhereClause.
					VeltevikParam myUsedWhereClause = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("Artikelnummer eq '" + myKey.ToEscapedSql() + "'"));
					ReturnData.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myUsedWhereClause }));

					Action.SetParam(DefaultParamNames.GETDATA_WHERE + Params.ToString(), myUsedWhereClause.Value.ToString());
					}

				SuccessfulIds = new List<string>();

				// Alle weiteren erfolgreichen Relationen
				SuccessfulAndWarnedRecordIds.ForEach(o =>
				{
					if (o.Name != null && o.Name.ToLower() == "preislisten")
						{
						SuccessfulIds.Add(o.Value.ToVeltevikString());
						Action.SuccessfullRecordIds.Add(o);
						}
				});

				foreach (string myKey in SuccessfulIds)
					{
					Params++;
					// "preislisten" ids load every article row of that price list, again limited
					// by the process WhereClause.
					VeltevikParam myUsedWhereClause = new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause("ListeID eq '" + myKey.ToEscapedSql() + "'"));
					ReturnData.AddRange(Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { myUsedWhereClause }));

					Action.SetParam(DefaultParamNames.GETDATA_WHERE + Params.ToString(), myUsedWhereClause.Value.ToString());
					}
				}

			return ReturnData;
			}

		/// <summary>
		/// Loads the single record named by the action's "preislistenartikel" parameter; anything
		/// other than exactly one match throws and fails the run.
		/// </summary>
		private List<VeltevikObject> LoadAdhocData()
			{
			OnMessage(MessageLevels.Feedback, "Lade Daten für AdHoc-Synchronisierung.");

			List<VeltevikObject> ReturnData = new List<VeltevikObject>();
			// The parameter name is matched in lower case, and an empty value counts as missing.
			VeltevikParam PKParam = Action.Params.Find(a => a.Name.ToLower() == "preislistenartikel");

			if (PKParam == null || String.IsNullOrEmpty(PKParam.Value.ToVeltevikString()))
				{
				throw new Exception("Der Startparameter 'preislistenartikel' wurde nicht im Actiondatensatz gefunden.");
				}

			// A value that yields no key columns is rejected before any query.
			List<VeltevikColumn> PKColumns = VeltevikUtils.StringToColumnList(PKParam.Value.ToVeltevikString());
			if (PKColumns.Count == 0)
				{
				throw new Exception("Der Startparameter '" + PKParam.Value.ToVeltevikString() + "' ist ungültig.");
				}

			string myWhereClause = "";
			PKColumns.ForEach(c =>
			{
				myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " eq '" + c.Value.ToVeltevikString().ToEscapedSql() + "'");
			});

			// The key clause is combined with the process WhereClause, so a record outside the
			// configured filter is reported as not found.
			List<VeltevikObject> AdHocData = Source.GetData(SourceSchemaObject, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause)) });
			Action.SetParam(DefaultParamNames.GETDATA_WHERE, WhereClause.AddAndWhereClause(myWhereClause));

			// Zero or several matches both throw the same not-found error.
			if (AdHocData.Count == 1)
				{
				ReturnData.Add(AdHocData[0]);
				}
			else
				{
				throw new Exception("Der Datensatz mit der Id " + PKParam.Value.ToVeltevikString() + " wurde nicht gefunden.");
				}

			return ReturnData;
			}

		/// <summary>
		/// Loads every record matching the process WhereClause, ordered by the first id column of
		/// the source schema.
		/// </summary>
		private List<VeltevikObject> LoadAllData()
			{
			OnMessage(MessageLevels.Feedback, "Lade alle Datensätze für Komplett-Synchronisierung.");

			List<VeltevikParam> myParams = new List<VeltevikParam>();
			myParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
			myParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_ORDER, SourceSchemaObject.IdColumns[0].Name));

			// The query parameters are also stored on the action, so the run records which query
			// produced its records.
			Action.Params.AddRange(myParams);
			return Source.GetData(SourceSchemaObject, myParams);
			}

		/// <summary>
		/// Loads records changed since the stored sync version; RunProcess calls it only when
		/// LAST_SYNCH_VERSION_PROCESS has a value, so reading Value cannot fail here.
		/// </summary>
		private List<VeltevikObject> LoadChangedData()
			{
			List<VeltevikObject> ChangedObjects = new List<VeltevikObject>();

			OnMessage(MessageLevels.Feedback, "Lade geänderte Datensätze seit Version: " + LAST_SYNCH_VERSION_PROCESS);
			List<VeltevikParam> myParams = new List<VeltevikParam>();

			// VERSION aus Prozess holen
			myParams.Add(new VeltevikParam(DefaultParamNames.LAST_SYNCHRONIZATION_VERSION, LAST_SYNCH_VERSION_PROCESS.Value));

			// An empty WhereClause is left out, so the source receives only the version parameter.
			if (!String.IsNullOrEmpty(WhereClause))
				{
				myParams.Add(new VeltevikParam(DefaultParamNames.GETDATA_WHERE, WhereClause));
				}

			ChangedObjects = Source.GetData(SourceSchemaObject, myParams);
			// As in LoadAllData, the parameters are stored on the action after the query.
			Action.Params.AddRange(myParams);

			// The count only chooses between singular and plural wording.
			if (ChangedObjects.Count == 1)
				{
				OnMessage(MessageLevels.Feedback, "Es wurde " + ChangedObjects.Count + " Datensatz gefunden, der sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert hat.");
				}
			else
				{
				OnMessage(MessageLevels.Feedback, "Es wurden " + ChangedObjects.Count + " Datensätze gefunden, die sich seit Version " + LAST_SYNCH_VERSION_PROCESS + " geändert haben.");
				}

			return ChangedObjects;
			}

		#endregion
		}
	}
