/*
 * Handles the server's startup and shutdown, tracks connecting and logging-in clients, and
 * collects process and data service events for broadcast. It also answers queries for process
 * lists. OnStartUp loads the configuration and copies plugin files. It then checks that the
 * database exists, resets interrupted work, applies the update script and starts the timers. Event
 * callbacks put messages and statuses into shared lists under locks and make sure the message
 * timer exists. Each timer tick snapshots those lists, logs the messages, and sends everything to
 * connected clients on separate tasks. Process queries read through VeltevikDatabaseWrapper and
 * turn its warnings into server warnings.
 */
using Hik.Collections;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Service;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace VELTEVIK.Server
{
    /// <summary>
    /// Server Basisklasse
    /// </summary>
    public partial class GarriVio : ScsService, IGarriVio
    {
        #region Hilfsfunktionen
        /// <summary>
        /// Starten des Servers
        /// </summary>
        public void OnStartUp(bool FirstStart = true)
        {
            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_StartServer")));

            // The configuration is reloaded on every call and before anything else, because the
            // copy targets ProcessPath, ConnectionPath and WebServicePath, and the FirstInitDone
            // check below all come from it.
            VeltevikGlobalConfig.Instance.LoadConfig();

            if (FirstStart)
            {
                // Only on a first start: files from the processes, connections and webservices
                // folders next to the executable are copied into the configured folders,
                // overwriting existing files. Each copy has its own empty catch, so one file that
                // fails is skipped and the rest still go.
                OnServerMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_CopyPlugins")));
                // TrimEnd drops a trailing backslash from the executable's folder before
                // Path.Combine appends the plugin subfolders.
                string ExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\');

                if (Directory.Exists(Path.Combine(ExePath, "processes")))
                {
                    // First pass: every first-level subfolder of processes is created under
                    // ProcessPath, so the third pass has a target folder for its files.
                    foreach (var dir in Directory.GetDirectories(Path.Combine(ExePath, "processes")))
                    {
                        string newDir = VeltevikGlobalConfig.Instance.ProcessPath + @"\" + Path.GetFileName(dir);
                        if (!Directory.Exists(newDir)) Directory.CreateDirectory(newDir);
                    }
                    // Second pass copies only the top-level files of processes; subfolder contents
                    // are handled in the third pass.
                    foreach (var file in Directory.GetFiles(Path.Combine(ExePath, "processes")))
                    {
                        try
                        {
                            File.Copy(file, Path.Combine(VeltevikGlobalConfig.Instance.ProcessPath, Path.GetFileName(file)), true);
                        }
                        catch { }
                    }
                    // Third pass copies the files of each first-level subfolder into the folder
                    // created above. Folders nested deeper than one level are neither created nor
                    // copied.
                    foreach (var dir in Directory.GetDirectories(Path.Combine(ExePath, "processes")))
                    {
                        string newDir = VeltevikGlobalConfig.Instance.ProcessPath + @"\" + Path.GetFileName(dir);
                        foreach (var file in Directory.GetFiles(dir))
                        {
                            try
                            {
                                File.Copy(file, Path.Combine(newDir, Path.GetFileName(file)), true);
                            }
                            catch { }
                        }
                    }
                }
                // Only top-level files are copied, and the target folder is not created here. If
                // ConnectionPath does not exist, every copy throws and is silently skipped.
                if (Directory.Exists(Path.Combine(ExePath, "connections")))
                {
                    foreach (var file in Directory.GetFiles(Path.Combine(ExePath, "connections")))
                    {
                        try
                        {
                            File.Copy(file, Path.Combine(VeltevikGlobalConfig.Instance.ConnectionPath, Path.GetFileName(file)), true);
                        }
                        catch { }
                    }
                }
                if (Directory.Exists(Path.Combine(ExePath, "webservices")))
                {
                    foreach (var file in Directory.GetFiles(Path.Combine(ExePath, "webservices")))
                    {
                        try
                        {
                            File.Copy(file, Path.Combine(VeltevikGlobalConfig.Instance.WebServicePath, Path.GetFileName(file)), true);

                        }
                        catch { }
                    }
                }
            }


            // Without a completed first initialization the method reports an error and returns.
            // The database check, recovery, update and timers are then all skipped, although the
            // plugin files have already been copied on a first start.
            if (!VeltevikGlobalConfig.Instance.FirstInitDone)
            {
                OnServerError(new Exception(GlobalLocalizedStrings.Localize("MSG_FirstInitRequired")));
                return;
            }

            // This connection is opened without a database name so that sys.databases can be
            // queried for the configured one. Single quotes are doubled to keep the name a valid
            // SQL literal, for example O'Brien becomes 'O''Brien'. A null name is searched as an
            // empty string.
            VeltevikSqlWrapper veltevikDb = new VeltevikSqlWrapper(VeltevikGlobalConfig.Instance.DatabaseServer, VeltevikGlobalConfig.Instance.DatabaseUser, VeltevikGlobalConfig.Instance.DatabasePassword);
            System.Data.DataTable dt = veltevikDb.GetDataBySelect("SELECT * FROM sys.databases WHERE name = '" + (VeltevikGlobalConfig.Instance.Database ?? "").Replace("'", "''") + "'", false);
            // The connection is closed right away; only the returned table is used afterwards.
            veltevikDb.Close();


            // If the database is missing, FirstInitDone is set back to false and saved. Every
            // later startup then stops at the check above until initialization is run again.
            if (dt.Rows.Count == 0)
            {
                VeltevikGlobalConfig.Instance.FirstInitDone = false;
                VeltevikGlobalConfig.Instance.Save();
                OnServerError(new Exception(GlobalLocalizedStrings.Localize("ERR_MissingDatabase")));
                return;
            }

            //Serverinfo schreiben
            try
            {
                // The server's info row is looked up by the configured ServerGuid and created when
                // absent. Its name and guid are then overwritten from the ServerName and
                // ServerGuid properties. Any failure is swallowed so startup continues.
                GarriVioInfo info = VeltevikDatabaseWrapper.Instance.GetServerInfo(null, VeltevikGlobalConfig.Instance.ServerGuid);
                if (info == null)
                {

                    info = new GarriVioInfo();
                }
                info.Name = ServerName;
                info.ServerGuid = ServerGuid;
                VeltevikDatabaseWrapper.Instance.SaveServerInfo(info);
            }
            catch { }

            // Recovery, the version update and the timer autostart run only on a first start.
            if (FirstStart)
            {
                OnServerMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_SearchRunningActions")));

                try
                {
                    // Every action still marked InProgress is set back to Pending with an empty
                    // ServerGuid, saved, and reported as a warning with its ID and process id. An
                    // exception ends the loop, so later actions stay unchanged; its message
                    // becomes a warning.
                    foreach (var action in GET_Action_List(null, null, ActionStatus.InProgress, null, null, null, true))
                    {
                        action.Status = ActionStatus.Pending;
                        action.ServerGuid = "";
                        VeltevikDatabaseWrapper.Instance.SaveAction(action);
                        OnServerMessage(new VeltevikMessageWarning(string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessInProgressReset"), action.ID, action.ProcessId)));
                    }
                }
                catch (Exception exp) { OnServerMessage(new VeltevikMessageWarning(exp.Message)); }

                try
                {
                    // Service actions are reset the same way, in their own try block. A failure
                    // while resetting actions therefore does not skip this step.
                    foreach (var serviceAction in GET_ServiceAction_List(null, ServiceActionStatus.InProgress, null, null, null, true))
                    {
                        serviceAction.Status = ServiceActionStatus.Pending;
                        serviceAction.ServerGuid = "";
                        VeltevikDatabaseWrapper.Instance.SaveServiceAction(serviceAction);
                        OnServerMessage(new VeltevikMessageWarning(string.Format(GlobalLocalizedStrings.Localize("MSG_DataServiceInProgressReset"), serviceAction.ID, serviceAction.DataServiceId)));
                    }
                }
                catch (Exception exp) { OnServerMessage(new VeltevikMessageWarning(exp.Message)); }

                //Auf neue Version aktualisieren.
                if (VeltevikGlobalConfig.Instance.Version != VeltevikGlobalConfig.Instance.CurrentVersion)
                {
                    // When the stored version differs from CurrentVersion, the update script runs
                    // against the configured database before the new version is saved, so it runs
                    // once per version change. There is no try block here. If the script throws,
                    // the version stays old and the exception leaves OnStartUp before the timers
                    // start.
                    VeltevikSqlWrapper nsisDb = new VeltevikSqlWrapper(VeltevikGlobalConfig.Instance.DatabaseServer, VeltevikGlobalConfig.Instance.DatabaseUser, VeltevikGlobalConfig.Instance.DatabasePassword, VeltevikGlobalConfig.Instance.Database);
                    nsisDb.ExecuteScript(Properties.Resources.UpdateDatabase);
                    VeltevikGlobalConfig.Instance.Version = VeltevikGlobalConfig.Instance.CurrentVersion;
                    VeltevikGlobalConfig.Instance.Save();

                }

                if (VeltevikGlobalConfig.Instance.AutostartJobExecution)
                {
                    OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_AutoStartProcess")));
                    // Configured intervals are in seconds and are turned into milliseconds, for
                    // example 30 becomes 30000.
                    StartJobTimer(VeltevikGlobalConfig.Instance.JobTimerInterval * 1000);
                }

                if (VeltevikGlobalConfig.Instance.AutostartServiceExecution)
                {
                    OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_AutoStartDataService")));
                    StartDataServiceTimer(VeltevikGlobalConfig.Instance.DataServiceTimerInterval * 1000);
                }
            }
        }

        /// <summary>
        /// Stoppen des Servers
        /// </summary>
        public void OnShutDown()
        {
            // Every handler is removed one by one from SERVER_MESSAGE and SERVER_ERROR. Each cast
            // requires the handlers to be of exactly these delegate types.
            foreach (var del in SERVER_MESSAGE.GetInvocationList())
            {
                SERVER_MESSAGE -= (VoidDelegate<VeltevikMessage>)del;
            }

            foreach (var del in SERVER_ERROR.GetInvocationList())
            {
                SERVER_ERROR -= (VoidDelegate<string, Exception>)del;
            }

            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_StopServer")));

            Thread.Sleep(1000);

            // Clients are disconnected on a background task, and the method waits for it for at
            // most 30 seconds. On timeout an error and a forced-stop message are sent and the
            // method returns without the normal stopped message, while the task keeps running.
            var disconnectTask = Task.Factory.StartNew(() => AllClients.GetAllItems().ForEach(client => client.Client.Disconnect()));
            if (!disconnectTask.Wait(TimeSpan.FromSeconds(30)))
            {
                OnServerError(new Exception(GlobalLocalizedStrings.Localize("ERR_ClientsDisconnect")));
                OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_ForceServerStopped")));
                return;
            }

            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_ServerStopped")));
        }
        #endregion
        #region Interface Funktionen

        /// <summary>
        /// Starten des AutoStart Jobs
        /// </summary>
        /// <param name="interval">interval in ms</param>
        private void OnJobTimerStarted(int interval = 5000)
        {
            // The interval is in milliseconds and defaults to 5000. It is stored in
            // JobControlTimerInterval before the parameterless StartJobTimer is called.
            JobControlTimerInterval = interval;
            StartJobTimer();
            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_JobTimerStarted")));

        }

        /// <summary>
        /// Stoppen des Autostart Jobs
        /// </summary>
        private void OnJobTimerStopped()
        {
            StopJobTimer();
            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_JobTimerStopped")));
        }

        /// <summary>
        /// Starten des Autostart Dienstes
        /// </summary>
        /// <param name="interval">interval in ms</param>
        private void OnDataServiceTimerStarted(int interval = 5000)
        {
            // Works like OnJobTimerStarted, but stores the interval in
            // DataServiceControlTimerInterval and starts the data service timer.
            DataServiceControlTimerInterval = interval;
            StartDataServiceTimer();
            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_ServiceTimerStarted")));

        }

        /// <summary>
        /// Stoppen des Autostart Dienstes
        /// </summary>
        private void OnDataServiceTimerStopped()
        {
            StopDataServiceTimer();
            OnServerMessage(new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_ServiceTimerStopped")));
        }

        #endregion
        #region Communication Events

        /// <summary>
        /// Server - Client Management
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public void OnClientConnected(object sender, ServiceClientEventArgs eventArgs)
        {
            // The client is stored in AllClients under its ClientId. A second connect with the
            // same id replaces the existing entry.
            var currentClient = eventArgs.Client;
            AllClients[currentClient.ClientId] = new BroadcastClient(currentClient);
            OnServerMessage(new VeltevikMessageDebugInfo("Client connected: " + AllClients[eventArgs.Client.ClientId].ToString()));
        }
        /// <summary>
        /// Server - Client Management
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public void OnClientDisconnected(object sender, ServiceClientEventArgs eventArgs)
        {
            // Only clients still present in AllClients are handled. OnUserLogout runs first and
            // removes the client from BroadcastClients. The AllClients entry is removed last, so
            // it is still there for the disconnect message.
            if (AllClients[eventArgs.Client.ClientId] != null)
            {
                OnUserLogout(eventArgs.Client);
                OnServerMessage(new VeltevikMessageDebugInfo("Client disconnected: " + AllClients[eventArgs.Client.ClientId].ToString()));
                AllClients.Remove(eventArgs.Client.ClientId);
            }
        }

        /// <summary>
        /// Login des Clients am Server
        /// </summary>
        /// <param name="currentClient"></param>
        /// <returns></returns>
        public bool OnUserLogin(IScsServiceClient currentClient, string User, string Password, bool silent)
        {
            // The user name is compared without regard to case and the password exactly, so
            // "Admin" matches a configured "admin". Valid credentials still return false if the
            // client is not in AllClients. The silent flag only changes which message text is
            // sent.
            if (User.ToLower() == VeltevikGlobalConfig.Instance.AdministratorUser.ToLower() && Password == VeltevikGlobalConfig.Instance.AdministratorPassword)
            {
                if (AllClients[currentClient.ClientId] != null)
                {
                    if (!silent)
                    {
                        OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_LoginSuccessfull") + User + "@" + AllClients[currentClient.ClientId].ToString()));
                    }
                    else
                    {
                        OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_SilentLoginSuccessfull") + User + "@" + AllClients[currentClient.ClientId].ToString()));
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Logout des Clients am Server
        /// </summary>
        /// <param name="currentClient"></param>
        public void OnUserLogout(IScsServiceClient currentClient)
        {
            // Logout works on BroadcastClients, not AllClients. The message text depends on
            // whether RemoteCalls is set, and the entry is removed from BroadcastClients only.
            BroadcastClient user = BroadcastClients[currentClient.ClientId];
            if (user != null)
            {
                if (user.RemoteCalls != null)
                {
                    OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_LogoutSuccessfull") + user.ToString()));
                }
                else
                {
                    OnServerMessage(new VeltevikMessageFeedback(GlobalLocalizedStrings.Localize("MSG_SilentLogoutSuccessfull") + user.ToString()));
                }
                BroadcastClients.Remove(currentClient.ClientId);
            }

        }
        #endregion
        #region Process Events

        /// <summary>
        /// Auftretende Fehler des Prozesses. An alle Clients senden
        /// </summary>
        /// <param name="Exp"></param>
        public void OnProcessError(ProcessBase Process, Exception Exp, VeltevikObject refObject = null)
        {
            // Errors are queued whatever ProcessDebugLevel is. The local error event fires
            // immediately, while clients receive the queued message on the next timer tick.
            StartMessageTimer();
            VeltevikMessageError message = new VeltevikMessageError(VeltevikUtils.FormatException(Exp));
            // The message carries the process id, the action id when the process has an action,
            // the process name as sender, and the optional reference object. The reference is
            // cleared again before broadcast.
            message.ProcessId = Process.ID;
            if (Process.Action != null) message.ActionId = Process.Action.ID;
            message.Sender = Process.Name;
            if (refObject != null) message.Reference = refObject;
            lock (ProcessMessages) ProcessMessages.Add(message);

            RAISE_LOCAL_ERROR_EVENT(Process.Name, Exp);
        }

        /// <summary>
        /// Auftretende Meldung im Prozess. An alle Clients senden
        /// </summary>
        /// <param name="Message"></param>
        public void OnProcessMessage(ProcessBase Process, VeltevikMessage Message)
        {
            // Null messages and messages whose Level is above ProcessDebugLevel are dropped before
            // the timer is touched. Accepted ones raise the local event at once and are queued for
            // the next tick.
            if (Message != null && Message.Level <= ProcessDebugLevel)
            {
                StartMessageTimer();

                RAISE_LOCAL_MESSAGE_EVENT(Message);

                lock (ProcessMessages) ProcessMessages.Add(Message);
            }
        }

        /// <summary>
        /// Auftretender Prozessstatus. An alle Clients senden
        /// </summary>
        public void OnProcessStatus(ProcessBase Process)
        {
            // The status list keeps one entry per ProcessId. A newer status replaces the older one
            // in place, so each tick sends only the latest state of every process.
            StartMessageTimer();
            lock (this.ProcessStates)
            {
                var index = this.ProcessStates.FindIndex(s => s.ProcessId == Process.ID);
                if (index < 0)
                {
                    this.ProcessStates.Add(Process.ProcessStatus);
                }
                else
                {
                    this.ProcessStates[index] = Process.ProcessStatus;
                }
            }

        }
        #endregion
        #region DataService Events

        /// <summary>
        /// Auftretende Fehler des Dienstes. An alle Clients senden
        /// </summary>
        /// <param name="Exp"></param>
        public void OnDataServiceError(DataServiceBase Dataservice, Exception Exp)
        {
            // The exception chain is walked from the outer exception down to the innermost, giving
            // one error message per level. An exception with one inner exception yields two
            // messages. Each text is Message plus StackTrace, not the FormatException output used
            // for process errors.
            StartMessageTimer();
            // Exp is overwritten while walking the chain, so the outer exception is kept for the
            // local error event.
            Exception originalExp = Exp;
            List<VeltevikMessage> messageList = new List<VeltevikMessage>();
            while (Exp != null)
            {
                VeltevikMessageError message = new VeltevikMessageError(Exp.Message + " " + Exp.StackTrace);
                message.ServiceId = Dataservice.ID;
                if (Dataservice.ServiceAction != null) message.ServiceActionId = Dataservice.ServiceAction.ID;
                message.Sender = Dataservice.Name;
                messageList.Add(message);
                if (Exp.InnerException != null)
                {
                    Exp = Exp.InnerException;
                }
                else
                {
                    Exp = null;
                }
            }
            // All messages from one error are added with a single AddRange under one lock, so they
            // stay next to each other in the queue.
            if (messageList.Count > 0)
                lock (ServiceMessages) ServiceMessages.AddRange(messageList);

            RAISE_LOCAL_ERROR_EVENT(Dataservice.Name, originalExp);
        }

        /// <summary>
        /// Auftretende Meldung im Dienst. An alle Clients senden
        /// </summary>
        /// <param name="Message"></param>
        public void OnDataServiceMessage(DataServiceBase Dataservice, VeltevikMessage Message)
        {
            // Same filter as for process messages, but against DataServiceDebugLevel.
            if (Message != null && Message.Level <= DataServiceDebugLevel)
            {
                StartMessageTimer();
                RAISE_LOCAL_MESSAGE_EVENT(Message);
                lock (ServiceMessages) ServiceMessages.Add(Message);
            }
        }

        /// <summary>
        /// Auftretender Dienststatus. An alle Clients senden
        /// </summary>
        public void OnDataServiceStatus(DataServiceBase Dataservice)
        {
            // One entry per ServiceId, with a newer status replacing the older one, just as for
            // process states.
            StartMessageTimer();
            lock (this.ServiceStates)
            {
                var index = this.ServiceStates.FindIndex(s => s.ServiceId == Dataservice.ID);
                if (index < 0)
                {
                    this.ServiceStates.Add(Dataservice.ServiceStatus);
                }
                else
                {
                    this.ServiceStates[index] = Dataservice.ServiceStatus;
                }
            }

        }
        #endregion
        #region Logging

        /// <summary>
        /// Versenden der gesammelten Nachrichten und Status an die Clients
        /// </summary>
        private void MessageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer has AutoReset off and is restarted in finally. Ticks therefore never
            // overlap, and the next one comes about a second after this one ends, even when it
            // throws; the error then goes to OnServerError.
            try
            {
                MessageTimer.Stop();

                #region Statusmeldungen versenden
                if (this.ProcessStates != null && this.ProcessStates.Count > 0)
                {
                    // Each connected client with RemoteCalls gets its own task. Tasks are not
                    // awaited, so a slow client does not hold up the tick. All of them send the same copy
                    // of the list, taken under its lock.
                    List<VeltevikProcessStatus> States;
                    lock (this.ProcessStates) States = new List<VeltevikProcessStatus>(this.ProcessStates);
                    BroadcastClients.GetAllItems().ForEach(client =>
                    {
                        // A client receives the states only when it is Connected and has
                        // RemoteCalls. With no such client, DONE states are never removed. Because
                        // OnProcessStatus keeps one entry per process, the list still does not
                        // grow past one per process.
                        if (client.Client.CommunicationState == Hik.Communication.Scs.Communication.CommunicationStates.Connected && client.RemoteCalls != null)
                        {

                            var req = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    client.RemoteCalls.OnProcessStates(States);
                                    // Finished states of the copy are removed only after a client has
                                    // received them. States that are not finished stay in the list and
                                    // are sent again on every tick.
                                    lock (this.ProcessStates) this.ProcessStates.RemoveAll(s => s.Status == ProcessStatusTypes.DONE && States.Contains(s));
                                }
                                catch { };

                            });
                        }
                    });
                }

                if (this.ProcessMessages != null && this.ProcessMessages.Count > 0)
                {
                    List<VeltevikMessage> MessageList;
                    // Messages are snapshotted, then removed from the front by the snapshot's
                    // count under a second lock. Messages added between the two locks stay queued
                    // for the next tick. For example, with 5 in the snapshot and 2 arriving
                    // meanwhile, 5 are removed and 2 remain.
                    lock (ProcessMessages) MessageList = new List<VeltevikMessage>(ProcessMessages);

                    // Unlike states, messages leave the queue before sending. A client that is
                    // offline or whose call fails does not get them again.
                    lock (ProcessMessages)
                    {
                        if (ProcessMessages.Count >= MessageList.Count)
                        {
                            ProcessMessages.RemoveRange(0, MessageList.Count);
                        }
                        else
                        {
                            ProcessMessages.Clear();
                        }
                    }

                    //Verteilen der Meldungen
                    LOG_LOCAL_MESSAGES(MessageList);

                    // Messages are logged locally and written to the log table before any client
                    // is sent them.
                    WRITE_TO_LOGTABLE(MessageList);

                    // Reference is cleared on the queued message objects themselves, after logging
                    // and before broadcast, so clients never receive the referenced object. Moving
                    // this line above the logging calls would drop the reference from the log as
                    // well.
                    MessageList.ForEach(m => { m.Reference = null; });

                    BroadcastClients.GetAllItems().ForEach(client =>
                    {
                        if (client.Client.CommunicationState == Hik.Communication.Scs.Communication.CommunicationStates.Connected && client.RemoteCalls != null)
                        {
                            var req = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    client.RemoteCalls.OnProcessMessages(MessageList);
                                }
                                catch { };
                            });
                        }
                    });
                }
                #endregion

                #region Dienstmeldungen versenden
                // Service states are sent and pruned by the same rules as process states: only
                // DONE entries from the copy are removed, and only after a successful send.
                if (this.ServiceStates != null && this.ServiceStates.Count > 0)
                {
                    List<VeltevikDataServiceStatus> States;
                    lock (this.ServiceStates) States = new List<VeltevikDataServiceStatus>(this.ServiceStates);
                    BroadcastClients.GetAllItems().ForEach(client =>
                    {
                        if (client.Client.CommunicationState == Hik.Communication.Scs.Communication.CommunicationStates.Connected && client.RemoteCalls != null)
                        {
                            var req = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    client.RemoteCalls.OnServiceStates(States);
                                    lock (this.ServiceStates) this.ServiceStates.RemoveAll(s => s.Status == DataServiceStatusTypes.DONE && States.Contains(s));
                                }
                                catch { };
                            });
                        }
                    });
                }

                if (this.ServiceMessages != null && this.ServiceMessages.Count > 0)
                {
                    List<VeltevikMessage> MessageList;
                    // Service messages are dequeued the same way as process messages. Here,
                    // though, the send tasks are started before the local log and log table
                    // writes, and Reference is not cleared.
                    lock (ServiceMessages) MessageList = new List<VeltevikMessage>(ServiceMessages);

                    lock (ServiceMessages)
                    {
                        if (ServiceMessages.Count >= MessageList.Count)
                        {
                            ServiceMessages.RemoveRange(0, MessageList.Count);
                        }
                        else
                        {
                            ServiceMessages.Clear();
                        }
                    }

                    //Verteilen der Meldungen
                    BroadcastClients.GetAllItems().ForEach(client =>
                    {
                        if (client.Client.CommunicationState == Hik.Communication.Scs.Communication.CommunicationStates.Connected && client.RemoteCalls != null)
                        {
                            var req = Task.Factory.StartNew(() =>
                                {
                            try
                            {
                                client.RemoteCalls.OnServiceMessages(MessageList);
                            }
                            catch { };
                                });

                        }
                    });

                    LOG_LOCAL_MESSAGES(MessageList);

                    WRITE_TO_LOGTABLE(MessageList);

                }
                #endregion

            }
            catch (Exception exp)
            {
                OnServerError(exp);
            }
            finally
            {
                MessageTimer.Start();
            }

        }

        /// <summary>
        /// The timer is created only once, on the first event. It fires once after 1000 ms, and
        /// MessageTimer_Elapsed restarts it after each tick, so later calls only do the null check.
        /// </summary>
        private void StartMessageTimer()
        {
            if (MessageTimer == null)
            {
                MessageTimer = new System.Timers.Timer(1000);
                MessageTimer.AutoReset = false;
                MessageTimer.Elapsed += MessageTimer_Elapsed;
                MessageTimer.Start();
            }
        }
        #endregion
        #region Process
        /// <summary>
        /// Lists every DLL under ProcessPath, including subfolders, except those whose immediate
        /// folder name starts with "temp" in any case. ProcessPath\Temp1\a.dll is skipped, but
        /// ProcessPath\Temp1\sub\b.dll is listed because its own folder is "sub".
        /// </summary>
        public List<string> GET_Process_Assembly_List()
        {
            List<string> _list = new List<string>();

            DirectoryInfo d = new DirectoryInfo(VeltevikGlobalConfig.Instance.ProcessPath);
            foreach (var _file in d.GetFiles("*.dll", SearchOption.AllDirectories))
            {
                if (!_file.Directory.Name.ToLower().StartsWith("temp"))
                    _list.Add(_file.FullName);
            }
            return _list;
        }


        public List<ProcessBase> GET_Process_List()
        {
            List<string> warnings = new List<string>();
            // Warnings produced while loading processes are passed on as server warnings.
            List<ProcessBase> _list = VeltevikDatabaseWrapper.Instance.GetProcesses(out warnings, false, true);

            warnings.ForEach(m => OnServerMessage(new VeltevikMessageWarning(m)));
            return _list;
        }

        /// <summary>
        /// Processes without a Source are always dropped. A sourceId of zero or less matches any
        /// source, and an empty sourceObject matches any object. Otherwise SourceObject must match
        /// sourceObject without regard to case; the double negation is plain equality. With
        /// onlyAdHoc, SupportAdHoc must be set.
        /// </summary>
        public List<ProcessBase> GET_ProcessBase_List(int sourceId = 0, string sourceObject = null, bool withActions = true, bool onlyAdHoc = false)
        {
            List<string> warnings = new List<string>();
            var _list = VeltevikDatabaseWrapper.Instance.GetProcesses(out warnings, true);
            warnings.ForEach(m => OnServerMessage(new VeltevikMessageWarning(m)));
            List<ProcessBase> result = new List<ProcessBase>();

            foreach (var proc in _list)
            {
                if (proc.Source != null)
                {
                    if (sourceId <= 0 || sourceId == proc.Source.ID)
                    {
                        if (string.IsNullOrEmpty(sourceObject) || !(proc.SourceObject.ToVeltevikString().ToLower() != sourceObject.ToLower()))
                        {
                            if (!onlyAdHoc || proc.SupportAdHoc)
                            {
                                // Each match is wrapped in a new ProcessBase before execution info
                                // is attached.
                                ProcessBase pb = new ProcessBase(proc);
                                if (withActions)
                                {
                                    pb.ProcessExecutionInfo = new VeltevikProcessExecutionInfo();
                                    // Execution info combines the failed Single actions queried
                                    // with 1, 0 and act_datetime descending, the pending AdHoc
                                    // actions, and the in-progress AdHoc actions.
                                    pb.ProcessExecutionInfo.AllActions = GET_Action_List(proc.ID, default(int?), ActionStatus.Failed, ActionStartTypes.Single, default(DateTime?), default(DateTime?), default(bool?), 1, 0, "act_datetime DESC");
                                    pb.ProcessExecutionInfo.AllActions.AddRange(GET_Action_List(proc.ID, default(int?), ActionStatus.Pending, ActionStartTypes.AdHoc, default(DateTime?), default(DateTime?), default(bool?), default(int?), default(int?)));
                                    pb.ProcessExecutionInfo.AllActions.AddRange(GET_Action_List(proc.ID, default(int?), ActionStatus.InProgress, ActionStartTypes.AdHoc));
                                }
                                result.Add(pb);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both filters compare case-insensitively and are combined, so a process must match every
        /// filter that is given. Empty filters keep all processes.
        /// </summary>
        public List<ProcessBase> GET_Process_List_ByObject(string SourceObjectFilter = null, string TargetObjectFilter = null)
        {
            List<string> warnings = new List<string>();
            var _list = VeltevikDatabaseWrapper.Instance.GetProcesses(out warnings, true);
            warnings.ForEach(m => OnServerMessage(new VeltevikMessageWarning(m)));
            if (!string.IsNullOrEmpty(SourceObjectFilter))
            {
                _list = _list.FindAll(p => p.SourceObject.ToVeltevikString().ToLower() == SourceObjectFilter.ToLower());
            }
            if (!string.IsNullOrEmpty(TargetObjectFilter))
            {
                _list = _list.FindAll(p => p.TargetObject.ToVeltevikString().ToLower() == TargetObjectFilter.ToLower());
            }

            return _list;
        }

        /// <summary>
        /// An id of zero or less disables that filter. An active filter drops processes whose
        /// Source or Target is null.
        /// </summary>
        public List<ProcessBase> GET_Process_List_ByConnection(int SourceConnectionId = 0, int TargetConnectionId = 0)
        {
            List<string> warnings = new List<string>();
            var _list = VeltevikDatabaseWrapper.Instance.GetProcesses(out warnings, true);
            warnings.ForEach(m => OnServerMessage(new VeltevikMessageWarning(m)));
            if (SourceConnectionId > 0)
            {
                _list = _list.FindAll(p => p.Source != null && (p.Source.ID == SourceConnectionId));
            }
            if (TargetConnectionId > 0)
            {
                _list = _list.FindAll(p => p.Target != null && (p.Target.ID == TargetConnectionId));
            }

            return _list;
        }

        public List<ProcessBase> GET_ProcessBase_List_ByConnection(int SourceConnectionId = 0, int TargetConnectionId = 0, int BothConnId = 0, bool withActions = true)
        {
         
            // Builds on GET_ProcessBase_List, so processes without a Source are already gone and
            // actions are attached as requested. The filters below are combined, and BothConnId
            // matches either side but requires both Source and Target.
            var _list = GET_ProcessBase_List(withActions:withActions);
            
            if (SourceConnectionId > 0)
            {
                _list = _list.FindAll(p => p.Source != null && (p.Source.ID == SourceConnectionId));
            }
            if (TargetConnectionId > 0)
            {
                _list = _list.FindAll(p => p.Target != null && (p.Target.ID == TargetConnectionId));
            }
            if (BothConnId > 0)
            {
                _list = _list.FindAll(p => p.Source != null && p.Target != null && ((p.Target.ID == BothConnId) || (p.Source.ID == BothConnId)));
            }
            return _list;
        }

        public ProcessBase GET_ProcessBase(int processId)
        {
            // The loaded process is wrapped in a new ProcessBase, and its actions come from
            // GET_Action_List with only the process id.
            var result = new ProcessBase(VeltevikDatabaseWrapper.Instance.GetProcessById(processId, false));
            result.ProcessExecutionInfo = new VeltevikProcessExecutionInfo() { AllActions = GET_Action_List(processId) };
            return result;
        }

        public ProcessBase GET_Process(int processId)
        {
            // Unlike GET_ProcessBase, returns the wrapper's object directly, loaded with different
            // flags and with no execution info attached.
            return VeltevikDatabaseWrapper.Instance.GetProcessById(processId, true, null, true);
        }

        public string GET_ProcessVersion(int processId)
        {
            ProcessBase process = VeltevikDatabaseWrapper.Instance.GetProcessById(processId, false);
            // Returns an empty string when no process with that id is found.
            if (process != null)
                return process.GetVersion();
            return "";
        }
        #endregion
    }
}
