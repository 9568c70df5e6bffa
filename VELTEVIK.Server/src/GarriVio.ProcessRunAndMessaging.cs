/*
 * Runs server processes and decides each run's final action status, and routes server messages and
 * errors to three places: connected remote clients, daily log files and local host events.
 * RunProcess records the action outcome and can schedule a retry after a failure. It then clears
 * the process from the running-action tables and disposes it. OnServerMessage and OnServerError
 * are the common entry points: each broadcasts asynchronously to registered clients, writes log
 * files, then raises SERVER_MESSAGE or SERVER_ERROR. The other members list resource templates and
 * log files, and query, add, save and delete service actions and server info records through the
 * database wrapper singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.Data;
using System.IO.Compression;
using System.Threading.Tasks;
using System.ComponentModel;

using Hik.Communication.Scs.Communication;
using Hik.Collections;

using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.Delegates;
using VELTEVIK.Types.PropertyGridEditors;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types.Const;
using Hik.Communication.ScsServices.Service;

namespace VELTEVIK.Server {
  public partial class GarriVio : ScsService, IGarriVio {

    /// <summary>
    /// Executes one process for its current action and persists the outcome, so process.Action must
    /// already be set. Exceptions from the run are not rethrown; they are reported and turned into
    /// a Failed status. The finally block always removes the action from the running tables and
    /// disposes the process, whether the run succeeded or failed.
    /// </summary>
    public void RunProcess(ProcessBase process) {
      try {
        process.RegisterLocalServer(this);
        OnServerMessage(new VeltevikMessageMessage(String.Format(GlobalLocalizedStrings.Localize("MSG_ProcessStarted"), process.ToString())));
        process.RunProcess();
        // Only an action the process left InProgress is given a final status here; any status the
        // process set itself, such as Failed, is saved unchanged.
        if (process.Action.Status == ActionStatus.InProgress) {
          // For a scheduled run, the query looks for other Pending actions of the same process. If
          // at least one exists, this action is marked Complete. If none exists, this action
          // itself goes back to Pending.
          if (process.Action.StartType == ActionStartTypes.Scheduled) {
            List<VeltevikAction> dependantActions = VeltevikDatabaseWrapper.Instance.GetActions("act_procid = " + process.ID + " AND act_status = 'Pending'");
            if (dependantActions != null && dependantActions.Count > 0) {
              process.Action.Status = ActionStatus.Complete;
            } else {
              process.Action.Status = ActionStatus.Pending;
            }
          } else {
            process.Action.Status = ActionStatus.Complete;
          }
        }
        process.Action.FinishDate = DateTime.Now;
        VeltevikDatabaseWrapper.Instance.SaveAction(process.Action);
        OnServerMessage(new VeltevikMessageMessage(String.Format(GlobalLocalizedStrings.Localize("MSG_ProcessCompletedDetail"), process.ToString())));
      } catch (Exception Exp) {
        // The failed status is saved before the error events are raised, so listeners that read
        // the database see the failure.
        process.Action.Status = ActionStatus.Failed;
        VeltevikDatabaseWrapper.Instance.SaveAction(process.Action);
        OnProcessError(process, Exp);
        OnServerError(Exp);
        // A retry is queued only when the process's error action is not STOP and the run was
        // scheduled. It is skipped if a Pending Scheduled or Pending FailRepeat action already
        // exists for this process, so repeated failures do not pile up retries.
        if (process.ErrorAction != ErrorActions.STOP && process.Action.StartType == ActionStartTypes.Scheduled) {
          List<VeltevikAction> pendingActions = GET_Action_List(process.ID, null, ActionStatus.Pending, ActionStartTypes.Scheduled);
          List<VeltevikAction> retryActions = GET_Action_List(process.ID, null, ActionStatus.Pending, ActionStartTypes.FailRepeat);
          if (pendingActions.Count == 0 && retryActions.Count == 0) {
            VeltevikAction retryAction = new VeltevikAction(process.Action);
            // The retry copies the failed action and merges its planned and failed record ids
            // without duplicates. If planned holds {1,2} and failed holds {2,3}, the retry gets
            // {1,2,3}.
            retryAction.PlannedRecordIds.AddRangeUnique(process.Action.PlannedRecordIds);
            retryAction.PlannedRecordIds.AddRangeUnique(process.Action.FailedRecordIds);
            // The next slot from the process schedule is used when there is one; otherwise the
            // retry runs one minute after the failure.
            DateTime? nextDate = process.ProcessSchedule.GetNextActionDate(true);
            if (nextDate.HasValue) {
              retryAction.ExecuteDate = nextDate.Value;
            } else {
              retryAction.ExecuteDate = DateTime.Now.AddMinutes(1);
            }
            VeltevikDatabaseWrapper.Instance.SaveAction(retryAction);
          }
        }
      } finally {
        process.UnregisterLocalServer();
        // The three running tables are keyed by action id and updated together under one lock on
        // RunningActions, so other code taking that lock never sees them out of step.
        lock (RunningActions) {
          BackgroundWorker thread = RunningThreads[process.Action.ID];
          RunningActions.Remove(process.Action.ID);
          RunningProcesses.Remove(process.Action.ID);
          RunningThreads.Remove(process.Action.ID);
        }
        // The error mail is sent after cleanup and before Dispose, while the process object is
        // still usable.
        SEND_ErrorMail(process);
        process.Dispose();
        process = null;
        GC.Collect();
      }
    } // RunProcess

    /// <summary>
    /// Reads and writes the server log level in the global config; every set saves the config at
    /// once. The two properties below do the same for process and data service levels.
    /// </summary>
    public static MessageLevels ServerDebugLevel {
      get {
        return VeltevikGlobalConfig.Instance.LogLevelServer;
      }
      set {
        VeltevikGlobalConfig.Instance.LogLevelServer = value;
        VeltevikGlobalConfig.Instance.Save();
      }
    }
    public static MessageLevels ProcessDebugLevel {
      get {
        return VeltevikGlobalConfig.Instance.LogLevelProcesses;
      }
      set {
        VeltevikGlobalConfig.Instance.LogLevelProcesses = value;
        VeltevikGlobalConfig.Instance.Save();
      }
    }
    public static MessageLevels DataServiceDebugLevel {
      get {
        return VeltevikGlobalConfig.Instance.LogLevelDataServices;
      }
      set {
        VeltevikGlobalConfig.Instance.LogLevelDataServices = value;
        VeltevikGlobalConfig.Instance.Save();
      }
    }
    #region Private Functions
    /// <summary>
    /// Send given message object to all active remote clients.
    /// </summary>
    private void SEND_BROADCAST_MESSAGE(VeltevikMessage Message) {
      // Each client is served through RAISE_REMOTE_EVENT, which starts a task per client, so this
      // call returns without waiting for any client.
      BroadcastClients.GetAllItems().ForEach(client => SEND_MESSAGE_TO_CLIENT(client, Message));
    }
    /// <summary>
    /// Broadcast given exception to remote clients.
    /// </summary>
    private void THROW_BROADCAST_EXCEPTION(Exception Exp) {
      BroadcastClients.GetAllItems().ForEach(client => THROW_EXCEPTION_TO_CLIENT(client, Exp));
    }
    /// <summary>
    /// Send given message object to one remote client.
    /// </summary>
    private void SEND_MESSAGE_TO_CLIENT(BroadcastClient Client, VeltevikMessage Message) {
      // Clients without a proxy get nothing. THROW_EXCEPTION_TO_CLIENT below applies the same
      // check and wraps the exception in an ScsRemoteException before sending.
      if (Client.RemoteCalls != null)
        RAISE_REMOTE_EVENT<VeltevikMessage>(Client, Client.RemoteCalls.OnMessage, Message);
    }
    /// <summary>
    /// Send given exception to one remote client.
    /// </summary>
    private void THROW_EXCEPTION_TO_CLIENT(BroadcastClient Client, Exception Exp) {
      if (Client.RemoteCalls != null)
        RAISE_REMOTE_EVENT(Client, Client.RemoteCalls.OnError, new Hik.Communication.ScsServices.Communication.Messages.ScsRemoteException(Exp.Message, Exp));
    }

    /// <summary>
    /// Log local error messages
    /// </summary>
    private void LOG_LOCAL_ERROR(Exception Exp) {
      // Flattens the exception and all its inner exceptions into one error message, one line each
      // with message and stack trace, outermost first.
      if (Exp != null) {
        StringBuilder ErrorMessage = new StringBuilder();
        while (Exp != null) {
          ErrorMessage.AppendLine(Exp.Message + " " + Exp.StackTrace);
          Exp = Exp.InnerException;
        }
        LOG_LOCAL_MESSAGES(new List<VeltevikMessage> { new VeltevikMessageError(ErrorMessage.ToString()) });
      }
    }

    /// <summary>
    /// Log local messages to hard drive.
    /// </summary>
    private void LOG_LOCAL_MESSAGES(List<VeltevikMessage> Messages) {
      // The LogSupressLogFiles setting turns off all file logging.
      if (!VeltevikGlobalConfig.Instance.LogSupressLogFiles) {
        if (Messages.Count == 0)
          return;
        // Process Related Log Messages
        foreach (Int32 ProcessId in Messages.Select(m => m.ProcessId).Distinct().ToList()) {
          WRITE_TO_FILE("process_" + ProcessId, Messages.Where(m => m.ProcessId == ProcessId).OrderBy(m => m.CreatedDate).ToList());
        }
        // Data Service Related Log Messages
        foreach (Int32 ServiceId in Messages.Select(m => m.ServiceId).Distinct().ToList()) {
          WRITE_TO_FILE("service_" + ServiceId, Messages.Where(m => m.ServiceId == ServiceId).OrderBy(m => m.CreatedDate).ToList());
        }
        // General Server Log Messages
        WRITE_TO_FILE("SERVER", Messages.Where(m => (m.ProcessId <= 0 && m.ServiceId <= 0)).OrderBy(m => m.CreatedDate).ToList());
      }
    }

    /// <summary>
    /// Call Server Error event
    /// </summary>
    private void RAISE_LOCAL_ERROR_EVENT(String Sender, Exception Exp) {
      // Raises the event only when a host has subscribed.
      if (SERVER_ERROR != null) {
        SERVER_ERROR(Sender, Exp);
      }
    }

    /// <summary>
    /// Call the local event to allow listening hosts (Service or Application) to log the given message.
    /// </summary>
    private void RAISE_LOCAL_MESSAGE_EVENT(VeltevikMessage Message) {
      // The sender defaults to "SERVER" only when a subscriber exists. Level filtering applies
      // only to this local event; broadcast and file logging in OnServerMessage are not filtered.
      if (SERVER_MESSAGE != null) {
        if (String.IsNullOrEmpty(Message.Sender))
          Message.Sender = "SERVER";

        // A message passes if any category it belongs to has a configured level at or above its
        // own. A message with ProcessId 5 and ServiceId 0 is raised when ProcessDebugLevel >=
        // Level. A message with no ids is checked against ServerDebugLevel instead.
        if ((Message.ProcessId > 0 && ProcessDebugLevel >= Message.Level)
          || (Message.ServiceId > 0 && DataServiceDebugLevel >= Message.Level)
          || ((Message.ProcessId <= 0 && Message.ServiceId <= 0) && ServerDebugLevel >= Message.Level)) {
          SERVER_MESSAGE(Message);
        }
      }
    }

    /// <summary>
    /// RAise Remote event in aspect of remote clients.
    /// </summary>
    private void RAISE_REMOTE_EVENT<T>(BroadcastClient Recipient, VoidDelegate<T> Method, T Arg) {
      // Only clients still registered and connected are called. Each call runs on its own task and
      // any exception is swallowed, so a failing or slow client cannot stop the broadcast or the
      // caller.
      if (BroadcastClients.ContainsKey(Recipient.Client.ClientId) && Recipient.Client.CommunicationState == CommunicationStates.Connected) {
        Task.Factory.StartNew(() => {
          try {
            Method(Arg);
          } catch { }
        });
      }
    }

    /// <summary>
    /// Write Message to log text file
    /// </summary>
    private void WRITE_TO_FILE(string Filename, List<VeltevikMessage> Messages) {
      // Appends the messages to <LogPath>\<yyyy.MM.dd>_<Filename>.log, creating the folder if
      // needed. A list for process 7 goes to "<today>_process_7.log".
      if (Messages.Count == 0)
        return;
      StreamWriter writer = null;
      DateTime nowTime = DateTime.Now;
      // The write is retried for up to five seconds while opening or writing fails, for example
      // while another writer holds the file. After that the messages are dropped without an error.
      while (nowTime.AddSeconds(5) > DateTime.Now) {
        try {
          string logPath = VeltevikGlobalConfig.Instance.LogPath.TrimEnd('\\') + "\\";
          if (!Directory.Exists(logPath))
            Directory.CreateDirectory(logPath);
          writer = new StreamWriter(Path.Combine(logPath, DateTime.Today.ToString("yyyy.MM.dd") + "_" + Filename + ".log"), true, Encoding.Default);
          foreach (VeltevikMessage message in Messages) {
            writer.WriteLine(message.ToString());
          }
          writer.Close();
        } catch (Exception) {
          if (writer != null) {
            writer.Close();
          }
          continue;
        }
        break;
      }
    }

    /// <summary>
    /// Insert messages into Database.
    /// </summary>
    private void WRITE_TO_LOGTABLE(List<VeltevikMessage> Messages) {
      // Builds one log row per message and inserts the whole batch with a single InsertLogs call.
      List<VeltevikLog> LogList = new List<VeltevikLog>();
      foreach (VeltevikMessage Message in Messages) {
        VeltevikLog Log = new VeltevikLog();
        Log.Level = Message.Level;
        Log.LogMessage = Message.Message;
        // When a message refers to an operation object, the row records that object, its name as
        // record type, and its id columns joined into one string as record id.
        if (Message.Reference != null) {
          Log.OperationObject = Message.Reference;
          Log.RecordType = Message.Reference.Name;
          Log.RecordId = VeltevikUtils.ColumnListToString(Message.Reference.IdColumns);
        }
        // Process, service, action and service action ids are copied only when positive, so rows
        // without them keep the VeltevikLog defaults.
        if (Message.ProcessId > 0) {
          Log.ProcessId = Message.ProcessId;
        }
        if (Message.ServiceId > 0) {
          Log.ServiceId = Message.ServiceId;
        }
        if (Message.ActionId > 0) {
          Log.ActionId = Message.ActionId;
        }
        if (Message.ServiceActionId > 0) {
          Log.ServiceActionId = Message.ServiceActionId;
        }
        LogList.Add(Log);
      }
      VeltevikDatabaseWrapper.Instance.InsertLogs(LogList);
    }

    /// <summary>
    /// Get files from Resources folder.
    /// </summary>
    public List<VeltevikResourceFile> GET_ResourceFiles_List() {
      List<VeltevikResourceFile> Files = new List<VeltevikResourceFile>();
      // Looks in the Resources folder next to the executing assembly; if it is missing, an empty
      // list is returned.
      DirectoryInfo resourcesFolder =
        new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\");
      if (resourcesFolder.Exists) {
        FileInfo[] ResourceFiles = resourcesFolder.GetFiles();
        List<OperationBase> operationTypes = VeltevikGlobalConfig.Instance.OperationTypes;
        List<ProcessBase> processTypes = VeltevikGlobalConfig.Instance.ProcessTypes;
        List<DataServiceBase> dataServiceTypes = VeltevikGlobalConfig.Instance.DataServiceTypes;
        // Known types for XML deserialization are laid out as operations, then processes, then
        // data services, with ProcessChoice and ServerChoice in the last two slots. With 3
        // operations, 2 processes and 1 service the array has 8 entries: 0-2 operations, 3-4
        // processes, 5 the service, 6 ProcessChoice and 7 ServerChoice.
        Type[] knownTypes = new Type[processTypes.Count + operationTypes.Count + dataServiceTypes.Count + 2];
        for (Int32 i = 0; i < operationTypes.Count; i++) {
          knownTypes[i] = operationTypes[i].GetType();
        }
        for (Int32 i = 0; i < processTypes.Count; i++) {
          knownTypes[i + operationTypes.Count] = processTypes[i].GetType();
        }
        for (Int32 i = 0; i < dataServiceTypes.Count; i++) {
          knownTypes[i + operationTypes.Count + processTypes.Count] = dataServiceTypes[i].GetType();
        }
        knownTypes[knownTypes.Length - 2] = typeof(ProcessChoice);
        knownTypes[knownTypes.Length - 1] = typeof(ServerChoice);
        foreach (FileInfo ResourceFile in ResourceFiles) {
          // Files without an extension are skipped. Every other file is listed, even one that
          // matches no template type, with its ResourceFileType left at the default.
          if (!String.IsNullOrEmpty(ResourceFile.Extension)) {
            VeltevikResourceFile Resource = new VeltevikResourceFile();
            Resource.FileName = ResourceFile.Name;
            Resource.FullName = ResourceFile.FullName;
            // A .zip whose name starts with "garvorio_" in any letter case is treated as a
            // component package, without opening it.
            if (ResourceFile.Extension.ToLower() == ".zip" && ResourceFile.Name.ToLower().StartsWith("garvorio_")) { // Template Package
              Resource.ResourceFileType = ResourceFileTypes.CrmComponent;
            } else if (ResourceFile.Extension.ToLower() == ".xml") {
              // An XML file is tried first as a process template. A failed parse is ignored and
              // the file is then tried as a data service template.
              try {
                ProcessBase proTemp =
                  VeltevikUtils.DeserializeFromXml<ProcessBase>(File.ReadAllText(ResourceFile.FullName), knownTypes);
                proTemp.AdditionalTypes = new Type[operationTypes.Count];
                for (Int32 i = 0; i < operationTypes.Count; i++) {
                  proTemp.AdditionalTypes[i] = operationTypes[i].GetType();
                }
                // The template's own id and connection ids are cleared, and a post process that
                // refers to a stored record (ID > 0) is dropped.
                proTemp.ID = 0;
                proTemp.SourceConnectionId = null;
                proTemp.TargetConnectionId = null;
                if (proTemp.PostProcess != null && proTemp.PostProcess.ID > 0)
                  proTemp.PostProcess = null;

                Resource.ProcessTemplate = proTemp;
                Resource.Description = proTemp.ToString();
                Resource.ResourceFileType = ResourceFileTypes.ProcessTemplate;
              } catch { }
              // The data service attempt runs only if the process attempt did not set the type to
              // ProcessTemplate.
              if (Resource.ResourceFileType != ResourceFileTypes.ProcessTemplate) {
                try {
                  DataServiceBase dasTemp =
                    VeltevikUtils.DeserializeFromXml<DataServiceBase>(File.ReadAllText(ResourceFile.FullName), knownTypes);
                  // As with processes, the id, source connection and owning process are cleared.
                  // Drill-down links to stored services (ID > 0) are removed from every query
                  // column.
                  dasTemp.ID = 0;
                  dasTemp.SourceConnectionId = 0;
                  dasTemp.Process = null;
                  if (dasTemp.Query != null && dasTemp.Query.Columns != null) {
                    foreach (VeltevikQuerySchemaColumn orCol in dasTemp.Query.Columns) {
                      if (orCol.DrillService != null && orCol.DrillService.ID > 0) {
                        orCol.DrillService = null;
                        orCol.DrillColumn = null;
                      }
                    }
                  }

                  Resource.DataServiceTemplate = dasTemp;
                  Resource.Description = dasTemp.ToString();
                  Resource.ResourceFileType = ResourceFileTypes.ServiceTemplate;
                } catch { }
              }
            }
            Files.Add(Resource);
          }
        }
      }
      return Files;
    }
    /// <summary>
    /// Get files from Logs folder.
    /// </summary>
    public List<VeltevikResourceFile> GET_LogFiles_List() {
      List<VeltevikResourceFile> Files = new List<VeltevikResourceFile>();
      // Lists every file in the configured log folder with its size and last write time, with no
      // filter on name or extension.
      DirectoryInfo logFolder = new DirectoryInfo(VeltevikGlobalConfig.Instance.LogPath);
      if (logFolder.Exists) {
        FileInfo[] LogFiles = logFolder.GetFiles();
        foreach (FileInfo LogFile in LogFiles) {
          VeltevikResourceFile Resource = new VeltevikResourceFile();
          Resource.FileName = LogFile.Name;
          Resource.FullName = LogFile.FullName;
          Resource.ModifiedDate = LogFile.LastWriteTime;
          Resource.FileSize = LogFile.Length;
          Files.Add(Resource);
        }
      }
      return Files;
    }

    public List<GarriVioInfo> GET_ServerInfo_List() {
      return VeltevikDatabaseWrapper.Instance.GetServerInfos();
    }
    public GarriVioInfo GET_ServerInfo(String ServerId = null, String ServerGuid = null) {
      return VeltevikDatabaseWrapper.Instance.GetServerInfo(ServerId, ServerGuid);
    }
    public void DELETE_ServerInfo(Int32 infoId) {
      VeltevikDatabaseWrapper.Instance.DeleteServerInfo(infoId);
    }

    public void SET_ReadyForReceive() {
      // Registers the calling client for broadcasts under its client id, replacing any earlier
      // entry for the same id. The welcome message then doubles as a first delivery through the
      // new proxy.
      BroadcastClient Client =
        new BroadcastClient(CurrentClient, CurrentClient.GetClientProxy<IVeltevikClient>(), VeltevikGlobalConfig.Instance.AdministratorUser.ToLower());
      BroadcastClients[Client.Client.ClientId] = Client;
      SEND_MESSAGE_TO_CLIENT(Client, new VeltevikMessageMessage(GlobalLocalizedStrings.Localize("MSG_Welcome")));
    }

    public VeltevikServiceAction GET_ServiceAction(Int32 actionid) {
      return VeltevikDatabaseWrapper.Instance.GetServiceActionsById(actionid);
    }
    public List<VeltevikServiceAction> GET_ServiceAction_List(Int32? serviceId = null, ServiceActionStatus? status = null, ServiceActionStartTypes? startType = null, DateTime? minDateTime = null, DateTime? maxDateTime = null,
      Boolean? OnlyCurrentServer = null, Int32? MaxCount = null, Int32? StartIndex = null, String orderBy = null) {
      // Builds the WHERE expression one clause at a time; with no filters set it stays empty.
      String searchExp = "";
      if (serviceId.HasValue) {
        searchExp = searchExp.AddAndWhereClause("dasq_daseId = " + serviceId.Value);
      }
      if (status.HasValue) {
        searchExp = searchExp.AddAndWhereClause("dasq_status = '" + status.Value + "'");
      }
      if (minDateTime.HasValue) {
        searchExp = searchExp.AddAndWhereClause("dasq_datetime >= '" + minDateTime.Value.ToString(VeltevikUtils.SqlDateTimeFormat) + "'");
      }
      if (maxDateTime.HasValue) {
        searchExp = searchExp.AddAndWhereClause("dasq_datetime <= '" + maxDateTime.Value.ToString(VeltevikUtils.SqlDateTimeFormat) + "'");
      }
      if (OnlyCurrentServer != null && OnlyCurrentServer.Value) {
        searchExp = searchExp.AddAndWhereClause("dasq_server = '" + this.ServerGuid + "'");
      }
      // Start type is not part of the database expression. When it is given, database paging is
      // turned off, the full result is filtered in memory, and paging is applied afterwards. With
      // MaxCount 10 and StartIndex 20, the code keeps matching rows 20 to 29. Without MaxCount,
      // StartIndex is ignored in this branch.
      List<VeltevikServiceAction> actions = VeltevikDatabaseWrapper.Instance.GetServiceActions(searchExp, startType.HasValue ? (Int32?)null : MaxCount, startType.HasValue ? (Int32?)null : StartIndex, orderBy);
      if (startType != null && startType.HasValue) {
        actions = actions.FindAll(a => a.StartType == startType.Value);
        if (MaxCount.HasValue) {
          actions = actions.Skip(StartIndex ?? 0).Take(MaxCount.Value).ToList();
        }
      }
      return actions;
    }
    public VeltevikGetServiceActionsResult GET_ServiceActionListResult(Int32? serviceId = null, Int32? MaxCount = null, Int32? StartIndex = null, String orderBy = null) {
      String searchExp = "";
      if (serviceId.HasValue) {
        searchExp = searchExp.AddAndWhereClause("dasq_daseId = " + serviceId.Value);
      }
      // TotalCount comes from the same filter without paging, so a caller can work out the page
      // count from one call.
      return new VeltevikGetServiceActionsResult() { ServiceActionList = VeltevikDatabaseWrapper.Instance.GetServiceActions(searchExp, MaxCount, StartIndex, orderBy), TotalCount = VeltevikDatabaseWrapper.Instance.GetServiceActionsCount(searchExp) };
    }
    public Int32 ADD_ServiceAction(Int32 serviceId, ServiceActionStartTypes startType, DateTime startDate, List<VeltevikParam> actionParams = null, String ServerGuid = null) {
      VeltevikServiceAction Action = new VeltevikServiceAction();
      Action.CreatedDate = DateTime.Now;
      Action.DataServiceId = serviceId;
      Action.StartType = startType;
      Action.Status = ServiceActionStatus.Pending;
      Action.ExecuteDate = startDate;
      if (actionParams != null) {
        Action.Params.AddRange(actionParams);
      }
      if (ServerGuid != null)
        Action.ServerGuid = ServerGuid;
      // The id comes from the object returned by SaveServiceAction, not from the object built
      // here.
      Action = VeltevikDatabaseWrapper.Instance.SaveServiceAction(Action);
      return Action.ID;
    }

    public VeltevikServiceAction SAVE_ServiceAction(VeltevikServiceAction Action) {
      // Feedback messages are sent before and after the save; the second shows the id of the
      // returned action.
      OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_SaveAction"), Action.ID)));
      Action = VeltevikDatabaseWrapper.Instance.SaveServiceAction(Action);
      OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_SavedAction"), Action.ID)));
      return Action;
    }


    public Int32 DELETE_ServiceActions(Int32? serviceId = null, Int32? serviceActionId = null, ServiceActionStatus? status = null, ServiceActionStartTypes? startType = null, DateTime? fromDate = null, DateTime? toDate = null, String whereClause = "") {
      OnServerMessage(new VeltevikMessageDebugInfo(GlobalLocalizedStrings.Localize("MSG_DeleteActions")));
      // Filters left null are passed through as they are, together with the optional raw where
      // clause; the number of deleted rows is returned and reported.
      Int32 count = VeltevikDatabaseWrapper.Instance.DeleteServiceAction(serviceId, serviceActionId, status, startType, fromDate, toDate, whereClause: whereClause);
      OnServerMessage(new VeltevikMessageFeedback(String.Format(GlobalLocalizedStrings.Localize("MSG_DeletedActions"), count)));
      return count;
    }
    #endregion Functions
    #region Communication
    #region Local Communication Events
    public event VoidDelegate<String, Exception> SERVER_ERROR;
    public event VoidDelegate<VeltevikMessage> SERVER_MESSAGE;

    public void OnServerError(Exception Exp) {
      // The exception is broadcast to clients first, then logged to file, then raised to the local
      // host as coming from "SERVER".
      THROW_BROADCAST_EXCEPTION(Exp);
      LOG_LOCAL_ERROR(Exp);
      RAISE_LOCAL_ERROR_EVENT("SERVER", Exp);
    }
    public void OnServerMessage(VeltevikMessage Message) {
      // Same order as OnServerError, but only the local event at the end is filtered by the debug
      // levels.
      SEND_BROADCAST_MESSAGE(Message);
      LOG_LOCAL_MESSAGES(new List<VeltevikMessage> { Message });
      RAISE_LOCAL_MESSAGE_EVENT(Message);
    }
    #endregion
    #endregion Communication
  }
}
