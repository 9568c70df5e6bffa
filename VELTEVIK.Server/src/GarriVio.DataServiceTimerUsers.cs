/*
 * Runs data services on a timer loop. Each tick first checks the licence and the program version,
 * then resets service actions left InProgress with no live thread, then claims pending actions for
 * this server up to a concurrency limit and starts each one on a BackgroundWorker.
 * RunningServiceActions, RunningDataServices and RunningDataServiceThreads are keyed by the
 * service action ID and are all guarded by locking RunningServiceActions. ExcecuteDataService adds
 * to all three lists, and the finally block of RunDataService removes from them. For export
 * services, RunDataService builds a workbook with ExportServiceData and mails it. The user methods
 * at the end pass straight through to the database wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using VELTEVIK.Types;
using VELTEVIK.Common;
using Hik.Collections;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Service;
using System.IO;
using System.Timers;
using VELTEVIK.ClientServer.Interfaces;
using System.Security.Cryptography.X509Certificates;
using VELTEVIK.ClientServer.Classes;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.Common.Classes;
using System.Reflection;
using VELTEVIK.Common.Licence;
using ClosedXML.Excel;

namespace VELTEVIK.Server
{
    public partial class GarriVio : ScsService, IGarriVio
    {


        #region Member

        /// <summary>
        /// Pairs one connected client with its remote callback proxy, its user name and a debug
        /// level, so broadcasts can reach the client and its host can be named in messages.
        /// </summary>
        public class BroadcastClient
        {
            public string User { get; set; }

            public IScsServiceClient Client { get; set; }

            public IVeltevikClient RemoteCalls { get; set; }

            public int DebugLevel { get; set; }

            /// <summary>
            /// remoteCalls and user are assigned only when they are given. A null proxy or an empty
            /// user name leaves that property at its default null.
            /// </summary>
            public BroadcastClient(IScsServiceClient client, IVeltevikClient remoteCalls = null, string user = null)
            {
                Client = client;
                if (remoteCalls != null) RemoteCalls = remoteCalls;
                if (!string.IsNullOrEmpty(user)) User = user;
            }

            /// <summary>
            /// A null Client, or any exception while reading its endpoint, gives an empty HostInfo
            /// instead of an exception. This means ToString always has a host value to format.
            /// </summary>
            public HostInfo ClientInformation
            {
                get
                {
                    try
                    {
                        if (Client != null) return HostInfo.FromScsEndpoint(Client.RemoteEndPoint);
                    }
                    catch { }
                    return new HostInfo();
                }
            }

            public override string ToString()
            {
                // With User set, the result is the user name, an "@" and the host text. With no
                // user, it is the host text alone.
                return (string.IsNullOrEmpty(User) ? "" : User + "@") + ClientInformation.HostNameAndIpAddress;
            }
        }

        /// <summary>
        /// Ties an action to the process that runs it, with an optional error and message. The
        /// parameterless constructor leaves all four properties null.
        /// </summary>
        public class JobRunningArgs
        {
            public VeltevikAction Action { get; set; }

            public ProcessBase Process { get; set; }

            public Exception Error { get; set; }

            public string Message { get; set; }

            public JobRunningArgs()
            {
            }

            public JobRunningArgs(VeltevikAction action, ProcessBase process)
            {
                Action = action;
                Process = process;
            }
        }



        /// <summary>
        /// Alle derzeit verbunden Clients, welche Broadcast unterstützen
        /// </summary>
        private static readonly ThreadSafeSortedList<long, BroadcastClient> BroadcastClients = new ThreadSafeSortedList<long, BroadcastClient>();

        /// <summary>
        /// Alle derzeit verbunden Clients, inkl. ID 0, welche im Background laufen
        /// </summary>
        private static readonly ThreadSafeSortedList<long, BroadcastClient> AllClients = new ThreadSafeSortedList<long, BroadcastClient>();


        /// <summary>
        /// Derzeit ausgeführte Actionen - International
        /// </summary>
        SortedList<int, VeltevikAction> RunningActions = new SortedList<int, VeltevikAction>();

        /// <summary>
        /// Derzeit ausgeführte Porzesses - International
        /// </summary>
        SortedList<int, ProcessBase> RunningProcesses = new SortedList<int, ProcessBase>();

        /// <summary>
        /// Aktulle Threads, in welchen der Process läuft
        /// </summary>
        SortedList<int, BackgroundWorker> RunningThreads = new SortedList<int, BackgroundWorker>();

        /// <summary>
        /// Intervall des JobTimer 
        /// </summary>
        int JobControlTimerInterval = 5000;

        /// <summary>
        /// Server Mitteilungen
        /// </summary>
        List<VeltevikMessage> ProcessMessages = new List<VeltevikMessage>();

        /// <summary>
        /// Status der Processse
        /// </summary>
        List<VeltevikProcessStatus> ProcessStates = new List<VeltevikProcessStatus>();

        /// <summary>
        /// Server Mitteilungen
        /// </summary>
        List<VeltevikMessage> ServiceMessages = new List<VeltevikMessage>();

        /// <summary>
        /// Status Änderungen
        /// </summary>
        List<VeltevikDataServiceStatus> ServiceStates = new List<VeltevikDataServiceStatus>();



        /// <summary>
        /// Derzeit ausgeführte Datenanalysen - International
        /// </summary>
        SortedList<int, VeltevikServiceAction> RunningServiceActions = new SortedList<int, VeltevikServiceAction>();

        /// <summary>
        /// Derzeit ausgeführte Datenanalysen - International
        /// </summary>
        SortedList<int, DataServiceBase> RunningDataServices = new SortedList<int, DataServiceBase>();

        /// <summary>
        /// Aktulle Threads, in welchen der Process läuft
        /// </summary>
        SortedList<int, BackgroundWorker> RunningDataServiceThreads = new SortedList<int, BackgroundWorker>();


        /// <summary>
        /// Intervall des JobTimer 
        /// </summary>
        int DataServiceControlTimerInterval = 5000;


        /// <summary>
        /// Prüft, ob die ServiceAction derzeit ausgeführt wird
        /// </summary>
        private bool IsServiceActionRunning(int id)
        {
            // Takes the same lock that ExcecuteDataService and RunDataService hold while they
            // change the three running lists, so it never sees a half-registered action.
            lock (RunningServiceActions) return RunningServiceActions.ContainsKey(id);
        }

        /// <summary>
        /// Prüft, ob die Action derzeit ausgeführt wird
        /// </summary>
        private bool IsActionRunning(int id)
        {
            // Locks RunningActions on its own and reports only whether the action ID is present.
            lock (RunningActions) return RunningActions.ContainsKey(id);
        }


        /// <summary>
        /// Stop timer for ControlDataServices
        /// </summary>
        private void StopDataServiceTimer()
        {
            // Stops the timer only if it exists and is enabled.
            if (DataServiceControlTimer != null && DataServiceControlTimer.Enabled) DataServiceControlTimer.Stop();
            // The Elapsed handler is detached before the field is cleared, so a stopped timer
            // instance no longer calls back into this class.
            if (DataServiceControlTimer != null) DataServiceControlTimer.Elapsed -= new ElapsedEventHandler(DataServiceControlTimer_Elapsed);
            // With the field null, the finally block of DataServiceControlTimer_Elapsed skips its
            // restart, so the loop stays stopped.
            DataServiceControlTimer = null;
        }


        /// <summary>
        /// Control timer to start Queued DataServices
        /// </summary>
        private void DataServiceControlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Holds the service loaded for the queue entry being handled. It stays null when no
            // entry gets that far.
            DataServiceBase QueuedDataService = null;
            int AvailableThreads;
            try
            {
                // The timer is stopped at the start of each tick and started again only in
                // finally, so a new tick cannot begin while this one is still doing database work.
                if (DataServiceControlTimer != null) DataServiceControlTimer.Stop();

                // Stop all DataServices, if Licence is not valid

                VeltevikLicenceInfo.Instance.QueryLicenceState();
                // QueryLicenceState refreshes the licence first, so this check uses the current
                // state.
                if (!VeltevikLicenceInfo.Instance.Licenced)
                {
                    // Clearing the field makes the finally block skip the restart, so the loop
                    // ends after this tick. The exception thrown below reaches OnServerError
                    // through the catch.
                    DataServiceControlTimer = null; // Bricht Timer ab

                    // The text holds the licence message, the licensed connection count, the
                    // serial and the licence, one per line. The same text is mailed and used as
                    // the exception message.
                    StringBuilder SB = new StringBuilder();
                    SB.AppendLine(VeltevikLicenceInfo.Instance.Message);
                    SB.AppendLine(GlobalLocalizedStrings.Localize("LIC_MaxCountConnections") + VeltevikLicenceInfo.Instance.LicencedConnections.ToVeltevikString());
                    SB.AppendLine(GlobalLocalizedStrings.Localize("LIC_Serial") + VeltevikLicenceInfo.Instance.Serial.ToVeltevikString());
                    SB.AppendLine(GlobalLocalizedStrings.Localize("LIC_Licence") + VeltevikLicenceInfo.Instance.Licence.ToVeltevikString());

                    SEND_ServerErrorMail(SB.ToString());

                    throw new Exception(SB.ToString());
                }


                // Check version info. Stop service, if version invalid

                if (!VeltevikLicenceInfo.Instance.CheckVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    // Uses the same stop pattern as the licence check when CheckVersion rejects
                    // the running assembly version.
                    DataServiceControlTimer = null; // Bricht Timer ab
                    string Msg = GlobalLocalizedStrings.Localize("LIC_InvalidVersion") +
                                 VeltevikLicenceInfo.Instance.MaxVersion;
                    SEND_ServerErrorMail(Msg);
                    throw new Exception(Msg);
                }

                // A basic licence stops the data-service loop in the same way.
                if (VeltevikLicenceInfo.Instance.IsBasicVersion)
                {
                    DataServiceControlTimer = null; // Bricht Timer ab
                    string Msg = GlobalLocalizedStrings.Localize("LIC_ExtendedRequired");
                    SEND_ServerErrorMail(Msg);
                    throw new Exception(Msg);
                }

                // Check for a newer version
                if (VeltevikLicenceInfo.Instance.CheckUpdateNotify(Assembly.GetExecutingAssembly().GetName().Version.ToString(), VeltevikGlobalConfig.Instance.NewestVersionNotified)) SEND_UpdateNotify();


                // Thread-Status Runnning prüfen, nicht veraltete dazu löschen (Bugs).
                foreach (VeltevikServiceAction ServAct in GET_ServiceAction_List(null, ServiceActionStatus.InProgress, null, null, null, true))
                {
                    // A service action marked InProgress in the store but missing from
                    // RunningServiceActions has no worker in this process, so it counts as stale.
                    if (!IsServiceActionRunning(ServAct.ID))
                    {
                        // The action is read again by ID because its status may have changed since
                        // the list query. It is reset only if it is still InProgress.
                        VeltevikServiceAction serviceAction = VeltevikDatabaseWrapper.Instance.GetServiceActionsById(ServAct.ID);
                        if (serviceAction != null && serviceAction.Status == ServiceActionStatus.InProgress)
                        {
                            // Setting it to Pending and clearing ServerGuid puts it back in the
                            // queue, so a later tick can claim it.
                            serviceAction.Status = ServiceActionStatus.Pending;
                            serviceAction.ServerGuid = "";
                            VeltevikDatabaseWrapper.Instance.SaveServiceAction(serviceAction);
                            OnServerMessage(new VeltevikMessageWarning(string.Format(GlobalLocalizedStrings.Localize("MSG_DataServiceInProgressReset"), serviceAction.ID, serviceAction.DataServiceId)));
                        }
                    }
                }


                QueuedDataService = null;

                // Example: with MaxConcurrentDataServices at 4 and 3 actions running,
                // AvailableThreads is 1, so at most one action is requested for this server. At 0
                // or below nothing is fetched.
                lock (RunningServiceActions) AvailableThreads = VeltevikGlobalConfig.Instance.MaxConcurrentDataServices - RunningServiceActions.Count;
                if (AvailableThreads > 0)
                {
                    // Hole Auftrag
                    foreach (VeltevikServiceAction QueuedServiceAction in VeltevikDatabaseWrapper.Instance.GetServiceActionsForServer(ServerGuid, AvailableThreads))
                    {

                        // Thread with Queued Service starten
                        if (!IsServiceActionRunning(QueuedServiceAction.ID))
                        {
                            // If another run of the same data service is marked running in the
                            // database, this entry is skipped for now and only a debug message
                            // goes out. It stays queued for a later tick.
                            if (VeltevikDatabaseWrapper.Instance.DataServiceIsRunning(QueuedServiceAction.DataServiceId))
                            {
                                OnServerMessage(new VeltevikMessageDebugInfo(string.Format(GlobalLocalizedStrings.Localize("MSG_DataServiceIsRunningDelay"), QueuedServiceAction.DataServiceId)));
                            }
                            else
                            {
                                OnServerMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_LoadDataservice") + QueuedServiceAction.DataServiceId));
                                // The service is loaded together with its associated data before
                                // it runs.
                                QueuedDataService = VeltevikDatabaseWrapper.Instance.GetDataServiceById(QueuedServiceAction.DataServiceId, loadAssociates: true);
                                // A service that cannot be loaded throws. The catch below then
                                // ends this tick's loop, while services already started keep
                                // running on their workers.
                                if (QueuedDataService == null) throw new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_LoadDataService"), QueuedServiceAction.DataServiceId));

                                // Execute
                                ExcecuteDataService(QueuedServiceAction, QueuedDataService);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is wrapped with the timer name, so reports show where it came from.
                // The finally block still runs.
                OnServerError(new Exception("DataServiceControlTimer", ex));
            }
            finally
            {
                // Reactivation sits in finally, so it also runs on ticks that threw, unless the
                // config switch is off.
                if (VeltevikGlobalConfig.Instance.ReactivateSchedulingEnabled)
                {
                    // Activate Services, if not reactivated 
                    DateTime? NextReactivateTime = VeltevikGlobalConfig.Instance.GetParam<DateTime?>("NEXT_REACTIVATE_SERVICE");
                    // Runs when no time is stored or the stored time has passed. The next time is
                    // stored and saved before the services are reactivated, so this happens once
                    // per stored time. Example: a tick at 14:00 stores 06:00 of the next day.
                    if (NextReactivateTime == null || DateTime.Now > NextReactivateTime)
                    {
                        //  Reactivate services at "morning" everyday
                        VeltevikGlobalConfig.Instance.SetParam<DateTime>("NEXT_REACTIVATE_SERVICE", DateTime.Today.AddDays(1).AddHours(6));
                        VeltevikGlobalConfig.Instance.Save();

                        VeltevikDatabaseWrapper.Instance.ReactivateSchedulingEnabledServices();
                    }
                }


                // Reset timer timer and restart DataServiceControlTimer
                if (DataServiceControlTimer != null)
                {
                    // DataServiceTimerInterval is given in seconds and multiplied by 1000 for the
                    // timer's milliseconds, so 30 becomes 30000. It is read again on every tick,
                    // so a changed setting applies from the next restart.
                    DataServiceControlTimer.Interval = VeltevikGlobalConfig.Instance.DataServiceTimerInterval * 1000;
                    DataServiceControlTimer.Start();
                }
            }
        }


        /// <summary>
        /// Call from QueueTimer - calls local ExcecuteJob in a new thread + Subscription to outputs and events
        /// </summary>
        /// <param name="QueuedServiceAction">Analyse, welche in der QueueTabelle geführt wird.</param>
        /// <param name="QueuedDataService">Dataservice welche in der QueueTabelle geführt wird.</param>
        private void ExcecuteDataService(VeltevikServiceAction QueuedServiceAction, DataServiceBase QueuedDataService)
        {
            // The action is attached before the worker starts, because RunDataService reads,
            // changes and saves it through dataservice.ServiceAction.
            QueuedDataService.ServiceAction = QueuedServiceAction;

            //Call as thread
            BackgroundWorker Runner = new BackgroundWorker();
            Runner.WorkerReportsProgress = true;
            Runner.WorkerSupportsCancellation = true;
            // DoWork only calls RunDataService. That method catches its own exceptions and always
            // removes the registry entries.
            Runner.DoWork += (sender, e) => { RunDataService(QueuedDataService); };

            //Action,Process und Thread registrieren, Thread ist an processId gebunden
            lock (RunningServiceActions)
            {
                // All three entries are added under one lock before the worker starts, so the
                // finally block in RunDataService can always find them. SortedList.Add throws on a
                // duplicate ID, which is why the timer checks IsServiceActionRunning first.
                RunningServiceActions.Add(QueuedServiceAction.ID, QueuedServiceAction);
                RunningDataServices.Add(QueuedServiceAction.ID, QueuedDataService);
                RunningDataServiceThreads.Add(QueuedServiceAction.ID, Runner);
            }

            // RunWorkerAsync returns at once and the service runs on a worker thread, so the timer
            // tick goes on to the next queued entry.
            Runner.RunWorkerAsync();
        }


        /// <summary>
        /// Runs on the worker thread. It saves the action as InProgress, runs the service, then
        /// marks it Complete only if the status is still InProgress, so a status set by the service
        /// itself is kept. On any exception the action is saved as Failed and a repeat may be
        /// planned. The finally block always unregisters, frees the slot, sends the error mail call
        /// and disposes the service.
        /// </summary>
        public void RunDataService(DataServiceBase dataservice)
        {
            try
            {
                // Gives the service access to this server while it runs. UnregisterLocalServer in
                // finally undoes this.
                dataservice.RegisterLocalServer(this);

                //Setze Processstatus auf start
                dataservice.ServiceAction.Status = ServiceActionStatus.InProgress;
                VELTEVIK.Common.VeltevikDatabaseWrapper.Instance.SaveServiceAction(dataservice.ServiceAction);

                OnServerMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_DataServiceStarted"), dataservice.ToString())));

                // Service aufrufen
                // Definiere so eine Art Status-Mapping für die Erstellung des Exports, da es keines gibt. Hier ist aber das Konzept der Services falsch verstanden worden
                // Herkömmliche Services brauchen ein Mapping zu den Daten, die sie ausspielen. Das ist in dieser Implementierung ausgereizt...
                if (dataservice.SendAsExport)
                {
                    // The export path calls RunServiceDirect, which takes a mapping. A mapping
                    // with ID 0 and record IDs "0" is passed.
                    VeltevikDataMapping statusMapping = new VeltevikDataMapping();
                    statusMapping.ID = 0;
                    statusMapping.TargetRecordId = "0";
                    statusMapping.SourceRecordId = "0";

                    VeltevikQueryResult QueryResult = dataservice.RunServiceDirect(statusMapping);

                    // A mail goes out only when the result has a message or at least one row. A
                    // null result, or an empty one with no message, sends nothing.
                    if (QueryResult != null && (!string.IsNullOrEmpty(QueryResult.Message) || QueryResult.Rows.Count > 0))
                    {
                        QueryResult.ServiceInfo = dataservice.GetServiceInfo();
                        MemoryStream attachmentStream = new MemoryStream();
                        // The workbook bytes are copied into a stream, and the stream is rewound
                        // to position 0 so the attachment is read from its start.
                        var excelData = ExportServiceData(QueryResult);
                        attachmentStream.Write(excelData, 0, excelData.Length);
                        attachmentStream.Position = 0;
                        try
                        {
                            // The report goes to the service's ErrorAddress with the service name
                            // as subject. A mail failure is reported but does not fail the service
                            // action.
                            VeltevikGlobalConfig.Instance.SendMail(dataservice.ErrorAddress, dataservice.Name, "", AttachmentStream: attachmentStream, AttachmentName: "Report.xlsx");
                        }
                        catch (Exception mex)
                        {
                            OnServerError(new Exception("Mail", mex));
                        }
                        attachmentStream.Close();
                    }
                }
                else
                {
                    dataservice.RunService();
                }

                // Auftrag auf Completed
                if (dataservice.ServiceAction.Status == ServiceActionStatus.InProgress) dataservice.ServiceAction.Status = ServiceActionStatus.Complete;
                // FinishDate is set whatever status the action ended with, before the save.
                dataservice.ServiceAction.FinishDate = DateTime.Now;
                VELTEVIK.Common.VeltevikDatabaseWrapper.Instance.SaveServiceAction(dataservice.ServiceAction);

                OnServerMessage(new VeltevikMessageMessage(string.Format(GlobalLocalizedStrings.Localize("MSG_DataServiceCompletedDetail"), dataservice.ToString())));
            }
            catch (Exception ex)
            {
                // Auftrag steht auf Error
                dataservice.ServiceAction.Status = ServiceActionStatus.Failed;
                // The Failed status is saved before the errors are reported, so the store reflects
                // the failure even if reporting throws.
                VELTEVIK.Common.VeltevikDatabaseWrapper.Instance.SaveServiceAction(dataservice.ServiceAction);

                OnDataServiceError(dataservice, ex);
                OnServerError(ex);

                // A repeat is considered only for actions started by the schedule whose service
                // error action is not STOP.
                if (dataservice.ErrorAction != ServiceErrorActions.STOP && dataservice.ServiceAction.StartType == ServiceActionStartTypes.Scheduled)
                {
                    IEnumerable<VeltevikServiceAction> QueuedActions = GET_ServiceAction_List(dataservice.ID, ServiceActionStatus.Pending, ServiceActionStartTypes.Scheduled);
                    IEnumerable<VeltevikServiceAction> FutureActions = GET_ServiceAction_List(dataservice.ID, ServiceActionStatus.Pending, ServiceActionStartTypes.FailRepeat);
                    // A repeat is planned only when the service has no pending Scheduled and no
                    // pending FailRepeat action, so repeated failures do not pile up queued
                    // entries.
                    if (QueuedActions.Count() == 0 && FutureActions.Count() == 0)
                    {
                        // Neuen Service evtl. planen
                        VeltevikServiceAction RepeatAction = new VeltevikServiceAction(dataservice.ServiceAction);

                        // The new action covers both the mappings that were planned for the failed
                        // run and the mappings that failed in it.
                        RepeatAction.PlannedMappingIds.AddRangeUnique(dataservice.ServiceAction.PlannedMappingIds);
                        RepeatAction.PlannedMappingIds.AddRangeUnique(dataservice.ServiceAction.FailedMappingIds);

                        // The schedule gives the next date. Without one, the repeat runs one
                        // minute from now.
                        DateTime? NextRun = dataservice.ServiceSchedule.GetNextActionDate(true);
                        if (NextRun != null) RepeatAction.ExecuteDate = (DateTime)NextRun;
                        else RepeatAction.ExecuteDate = DateTime.Now.AddMinutes(1);
                        VELTEVIK.Common.VeltevikDatabaseWrapper.Instance.SaveServiceAction(RepeatAction);
                    }
                }
            }
            finally
            {
                //Release remote callbacks from service
                dataservice.UnregisterLocalServer();

                // Thread, ServiceAction und JobDefinition aus Prozessliste nehmen
                lock (RunningServiceActions)
                {
                    // Inside the same lock used for the adds, the three entries for this action ID
                    // are removed. This frees a slot that the next timer tick counts in
                    // AvailableThreads.
                    BackgroundWorker runner = RunningDataServiceThreads[dataservice.ServiceAction.ID];
                    RunningServiceActions.Remove(dataservice.ServiceAction.ID);
                    RunningDataServices.Remove(dataservice.ServiceAction.ID);
                    RunningDataServiceThreads.Remove(dataservice.ServiceAction.ID);
                }


                //Send message on error
                SEND_ServiceErrorMail(dataservice);

                // The service is disposed only after its entries are gone from the running lists.
                dataservice.Dispose();
                dataservice = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Builds a one-sheet workbook and returns its bytes. The sheet has a bold header of
        /// captions, one row per result row, an optional bold summary row, and the result message.
        /// Only columns with Display set and DisplayHeading not set are written, with the same test
        /// in every section, so the cells line up under their headers. A null result returns null.
        /// </summary>
        public byte[] ExportServiceData(VeltevikQueryResult QueryResult)
        {
            if (QueryResult != null)
            {

                // Sorts the schema columns by Order in place. This also changes the column order
                // on the QueryResult passed in.
                QueryResult.SchemaColumns.Sort((C1, C2) => C1.Order.CompareTo(C2.Order));
                ExcelEngine Excel = new ExcelEngine();

                // Sheetname kann maximal 31 Zeichen lang sein; AddSheet kürzt ihn
                Excel.AddSheet(QueryResult.ServiceInfo.Name);
                // Counts the visible columns so the header range can be bolded. Example: 5 visible
                // columns bold row 1, columns 1 to 5.
                int Count = 0;
                //Header
                foreach (var column in QueryResult.SchemaColumns)
                {
                    if (column.Display && !column.DisplayHeading)
                    {
                        Count++;
                        // A visible column with an empty caption still moves to the next column,
                        // leaving an empty header cell that keeps the layout aligned.
                        if (!string.IsNullOrEmpty(column.Caption)) Excel.Add(column.Caption);
                        Excel.NextColumn();
                    }
                }
                if (Count > 0)
                {
                    Excel.Range(1, 1, 1, Count);
                    Excel.CurrentRange.Style.Font.Bold = true;
                }


                // Moves past the header row before the body rows are written.
                Excel.NextRow();
                foreach (VeltevikRow resultRow in QueryResult.Rows)
                {
                    //Body
                    foreach (VeltevikQuerySchemaColumn column in QueryResult.SchemaColumns)
                    {
                        if (column.Display && !column.DisplayHeading)
                        {
                            string ValueTag = "";
                            // A column with a Parameter writes that fixed text in every row
                            // instead of the row's value.
                            if (string.IsNullOrEmpty(column.Parameter)) ValueTag = VeltevikUtils.VeltevikColumnValue(column, resultRow[column.Name].Value);
                            else
                            {
                                ValueTag = column.Parameter;
                            }
                            Excel.Add(ValueTag);

                            //change column datatype
                            switch (column.ColumnType)
                            {
                                case ColumnTypes.Filepath:
                                case ColumnTypes.String:
                                case ColumnTypes.MultiString:
                                    break;
                                case ColumnTypes.Numeric:
                                case ColumnTypes.Currency:
                                    // Selects only the current cell, so the data type and number
                                    // format calls after it apply to that one cell.
                                    Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                    Excel.CurrentRange.DataType = XLDataType.Number;
                                    Excel.CurrentRange.SetDataType(XLDataType.Number);
                                    // Currency cells get a thousands separator and two decimals.
                                    // Numeric cells keep the default format.
                                    if (column.ColumnType != ColumnTypes.Numeric) Excel.CurrentRange.Style.NumberFormat.Format = "#,##0.00";
                                    break;
                                case ColumnTypes.Integer:
                                    break;
                                case ColumnTypes.Boolean:
                                    break;
                                case ColumnTypes.Date:
                                case ColumnTypes.Datetime:
                                    // Date and Datetime cells are typed as DateTime. String,
                                    // Integer and Boolean cells are left as written.
                                    Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                    Excel.CurrentRange.DataType = XLDataType.DateTime;
                                    Excel.CurrentRange.SetDataType(XLDataType.DateTime);
                                    break;
                                default:
                                    break;
                            }

                            //set cell alignment
                            switch (column.ListAlignment)
                            {
                                case ColumnAlignment.CENTER:
                                    // Alignment is set per cell. Any other alignment value leaves
                                    // the default.
                                    Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                    Excel.CurrentRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                                    break;
                                case ColumnAlignment.RIGHT:
                                    Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                    Excel.CurrentRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                                    break;
                                default:
                                    break;
                            }

                            Excel.NextColumn();
                        }
                    }
                    Excel.NextRow();
                }

                //GrandTotalRow (Summenfelder)
                if (QueryResult.HasSummaryRow && QueryResult.SummaryRow != null)
                {
                    foreach (var Column in QueryResult.SchemaColumns)
                    {
                        if (Column.Display && !Column.DisplayHeading)
                        {
                            // A visible column missing from the summary row gets no value, but
                            // NextColumn below still advances, so later totals stay under their
                            // headers.
                            if (QueryResult.SummaryRow.Columns.Find(item => item.Name == Column.Name) != null)
                            {
                                // Find value Tag
                                string ValueTag = VeltevikUtils.VeltevikColumnValue(Column, QueryResult.SummaryRow[Column.Name].Value);
                                Excel.Add(ValueTag);

                                //change column datatype
                                switch (Column.ColumnType)
                                {
                                    case ColumnTypes.Filepath:
                                    case ColumnTypes.String:
                                    case ColumnTypes.MultiString:
                                        break;
                                    case ColumnTypes.Numeric:
                                    case ColumnTypes.Currency:
                                        Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                        Excel.CurrentRange.DataType = XLDataType.Number;
                                        Excel.CurrentRange.SetDataType(XLDataType.Number);
                                        if (Column.ColumnType != ColumnTypes.Numeric) Excel.CurrentRange.Style.NumberFormat.Format = "#,##0.00";
                                        break;
                                    case ColumnTypes.Integer:
                                        break;
                                    case ColumnTypes.Boolean:
                                        break;
                                    case ColumnTypes.Date:
                                    case ColumnTypes.Datetime:
                                        Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                        Excel.CurrentRange.DataType = XLDataType.DateTime;
                                        Excel.CurrentRange.SetDataType(XLDataType.DateTime);
                                        break;
                                    default:
                                        break;
                                }

                                //set cell alignment
                                switch (Column.ListAlignment)
                                {
                                    case ColumnAlignment.CENTER:
                                        Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                        Excel.CurrentRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                                        break;
                                    case ColumnAlignment.RIGHT:
                                        Excel.Range(Excel.CurrentRow, Excel.CurrentColumns, Excel.CurrentRow, Excel.CurrentColumns);
                                        Excel.CurrentRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                                        break;
                                    default:
                                        break;
                                }

                            }
                            Excel.NextColumn();
                        }
                    }
                    // Bolds the summary row from column 1 up to the current column.
                    Excel.Range(Excel.CurrentRow, 1, Excel.CurrentRow, Excel.CurrentColumns);
                    Excel.CurrentRange.Style.Font.Bold = true;
                }

                //Include resultMessage
                if (!string.IsNullOrEmpty(QueryResult.Message))
                {
                    // Moves to a new row before writing the message, so it sits below the data.
                    Excel.NextRow();
                    Excel.Add(QueryResult.Message);
                }

                // Widths are adjusted after all cells are written, and the bytes are taken with
                // ToArray before the stream is closed.
                Excel.AdjustWidth();
                MemoryStream memoryStream = new MemoryStream();
                Excel.SaveAsStream(memoryStream);
                byte[] outByte = memoryStream.ToArray();
                memoryStream.Close();

                return outByte;
            }

            //if NoData-Fallback
            return null;
        }

        # endregion 

        #region ISIS-Server-Implementierung

        /// <summary>
        /// Passes the optional where clause straight to GetUsers. Null means no filter is given.
        /// </summary>
        public List<VeltevikUser> GET_User_List(string WhereClause = null)
        {
            return (VeltevikDatabaseWrapper.Instance.GetUsers(WhereClause));
        }

        public VeltevikUser GET_User(int UserId)
        {
            return (VeltevikDatabaseWrapper.Instance.GetUser(UserId));
        }

        /// <summary>
        /// Returns the same object it was given, after SaveUser has run on it.
        /// </summary>
        public VeltevikUser SAVE_User(VeltevikUser User)
        {
            VeltevikDatabaseWrapper.Instance.SaveUser(User);
            return (User);
        }

        public void DELETE_User(int UserId)
        {
            VeltevikDatabaseWrapper.Instance.DeleteUser(UserId);
        }

        /// <summary>
        /// Loads the full user, changes only IsActive and saves the whole record back.
        /// </summary>
        public void SET_ACTIVE_User(int UserId, bool IsActive)
        {
            VeltevikUser User = VeltevikDatabaseWrapper.Instance.GetUser(UserId);
            User.IsActive = IsActive;
            VeltevikDatabaseWrapper.Instance.SaveUser(User);
        }

        /// <summary>
        /// Logs on with name and password. LOGON_UserSession below uses the other LogonUser
        /// overload, which takes a session ID.
        /// </summary>
        public VeltevikUser LOGON_User(string User, string Password, string UserAddress)
        {
            return (VeltevikDatabaseWrapper.Instance.LogonUser(User, Password, UserAddress));
        }

        public VeltevikUser LOGON_UserSession(string SessionId, string UserAddress)
        {
            // SessionId ist die Rückgabeinfo vom Anmelden/Logon
            // UserAddress wird für sicheres Session-Handling genutzt 
            return (VeltevikDatabaseWrapper.Instance.LogonUser(SessionId, UserAddress));
        }

        #endregion
    }
}
