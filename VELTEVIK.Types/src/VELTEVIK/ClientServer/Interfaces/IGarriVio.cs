/*
 * Declares the remote contract a server exposes through Hik.Communication.ScsServices with
 * ScsService version 2.0, so clients call these methods across the connection. It covers sign-in
 * and server settings, connections with direct data reads and writes, processes and data services
 * with their queued actions, mapping, IntData and ChangedData records, logs, incoming events,
 * mails, files and users. Several groups share one shape: list and single fetch, a SAVE that takes
 * the whole object, a DELETE, and for processes and data services START, CANCEL and a status
 * query. Mapping, IntData, ChangedData and log queries each pair a list method with a Result
 * variant over the same parameters.
 */
using System;
using System.Collections.Generic;
using Hik.Communication.ScsServices.Service;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.ClientServer.Classes;

namespace VELTEVIK.ClientServer.Interfaces
{
    /// <summary>
    /// This interface must be implemented by server application to make its methods remotely callable.
    /// </summary>
    [ScsService(Version = "2.0")]
    public interface IGarriVio
    {
        #region Server-Funktionen

        bool Login(string User, string Password);

        bool SilentLogin(string User, string Password);

        void Logout();

        HostInfo GET_ServerHostInfo();

        void SET_ReadyForReceive();

        void SET_ServerDebugLevel(MessageLevels debugLevel);

        void SET_ProcessDebugLevel(MessageLevels debugLevel);
        #endregion

        #region Global config

        List<VeltevikParam> GET_GlobalConfig();

        /// <summary>
        /// FirstInit and Update both default to false, so a plain call passes only the parameter
        /// list.
        /// </summary>
        void SET_GlobalConfig(List<VeltevikParam> myParams, bool FirstInit = false, bool Update = false);

        #endregion

        #region Server info

        bool RUN_ConnectionCheck();

        List<GarriVioInfo> GET_ServerInfo_List();

        /// <summary>
        /// Both identifiers are optional strings that default to null; a caller may give ServerId,
        /// ServerGuid, or neither.
        /// </summary>
        GarriVioInfo GET_ServerInfo(string ServerId = null, string ServerGuid = null);

        /// <summary>
        /// Deletion takes the int infoId, not the string ServerId or ServerGuid used for fetching.
        /// </summary>
        void DELETE_ServerInfo(int infoId);

        #endregion
        #region Connections

        List<string> GET_Connection_Assembly_List();

        List<ConnectionBase> GET_Connection_List();

        List<ConnectionBase> GET_ConnectionBase_List();

        ConnectionBase GET_Connection(int connectionId);

        string GET_ConnectionVersion(int connectionId);

        int SAVE_Connection(ConnectionBase connection);

        void REFRESH_Schema(ConnectionBase connection);

        void DELETE_Connection(int connId);

        /// <summary>
        /// GetParams is a list of VeltevikParam values, so names from DefaultParamNames such as
        /// GETDATA_WHERE can be passed here.
        /// </summary>
        List<VeltevikObject> RUN_GetData(int ConnectionId, string TargetObject, List<VeltevikParam> GetParams);

        /// <summary>
        /// Sends one VeltevikObject and gets one back, whereas RUN_GetData returns a list.
        /// </summary>
        VeltevikObject RUN_SetData(int ConnectionId, string TargetObject, VeltevikObject SetObject);

        VeltevikSchemaObject GET_SchemaObject(int ConnectionId, string TargetObject);

        /// <summary>
        /// DataMapping is optional and defaults to null, so a query can run without a mapping.
        /// </summary>
        VeltevikQueryResult RUN_GetQueryData(int ConnectionId, VeltevikQuery Query, VeltevikDataMapping DataMapping = null);

        #endregion

        #region DataMappings
        VeltevikDataMapping SAVE_DataMapping(VeltevikDataMapping DataMapping);
        #endregion

        #region Processes

        List<string> GET_Process_Assembly_List();

        List<ProcessBase> GET_Process_List();

        /// <summary>
        /// Defaults are sourceId 0, sourceObject null, withActions true and onlyAdHoc false, so a
        /// call with no arguments includes actions and does not limit results to ad hoc processes.
        /// </summary>
        List<ProcessBase> GET_ProcessBase_List(int sourceId = 0, string sourceObject = null, bool withActions = true, bool onlyAdHoc = false);

        List<ProcessBase> GET_Process_List_ByObject(string SourceObjectFilter = null, string TargetObjectFilter = null);

        List<ProcessBase> GET_Process_List_ByConnection(int SourceConnectionId = 0, int TargetConnectionId = 0);

        /// <summary>
        /// Besides separate source and target ids, this method adds BothConnId; all three default
        /// to 0, and withActions defaults to true.
        /// </summary>
        List<ProcessBase> GET_ProcessBase_List_ByConnection(int SourceConnectionId = 0, int TargetConnectionId = 0, int BothConnId = 0, bool withActions = true);

        ProcessBase GET_ProcessBase(int processId);

        ProcessBase GET_Process(int processId);

        string GET_ProcessVersion(int processId);

        bool GET_ProcessHasScheduledActions(int processId);

        int SAVE_Process(ProcessBase process);

        void SAVE_ProcessParams(ProcessBase process);

        void SAVE_ProcessScheduled(int processId, bool scheduled);

        /// <summary>
        /// All five bool flags default to true, so DELETE_Process(id) asks to remove actions, logs,
        /// IntData, mappings and the data service together; pass false for each part that should
        /// stay.
        /// </summary>
        void DELETE_Process(int processId, bool deleteActions = true, bool deleteLogs = true, bool deleteIntData = true, bool deleteMappings = true, bool deleteDataService = true);

        /// <summary>
        /// Takes the start type as ActionStartTypes, while START_DataService takes
        /// ServiceActionStartTypes; idValues and ServerGuid are optional and default to null.
        /// </summary>
        void START_Process(int processId, ActionStartTypes startType, List<VeltevikParam> idValues = null, string ServerGuid = null);

        void CANCEL_Process(int processId);

        /// <summary>
        /// Returns a VeltevikProcessStatus, the same type clients receive in batches through
        /// IVeltevikClient.OnProcessStates.
        /// </summary>
        VeltevikProcessStatus GET_ProcessStatus(int processId);

        VeltevikProcessExecutionInfo GET_ProcessExecutionInfo(int processId);

        #endregion

        #region DataServices

        List<DataServiceBase> GET_DataService_List();

        /// <summary>
        /// GET_DataServiceBase_List and GET_DataServiceInfo_List take the same filters (target
        /// connection, object and id, plus optional PermissionGroups) and differ only in the
        /// element type they return.
        /// </summary>
        List<DataServiceBase> GET_DataServiceBase_List(int targetConnectionId, string targetObject, string targetId, string PermissionGroups = null);

        List<VeltevikDataServiceInfo> GET_DataServiceInfo_List(int targetConnectionId, string targetObject, string targetId, string PermissionGroups = null);

        DataServiceBase GET_DataService(int serviceId);

        DataServiceBase GET_DataServiceBase(int serviceId);

        VeltevikDataServiceInfo GET_DataServiceInfo(int serviceId);

        string GET_DataServiceVersion(int serviceId);

        bool GET_DataServiceHasScheduledActions(int serviceId);

        int SAVE_DataService(DataServiceBase service);

        void SAVE_DataServiceScheduled(int serviceId, bool scheduled);

        void DELETE_DataService(int serviceId);

        void CLEAR_DataService(int serviceId);

        void START_DataService(int serviceId, ServiceActionStartTypes startType);

        void CANCEL_DataService(int serviceId);

        VeltevikDataServiceStatus GET_DataServiceStatus(int serviceId);

        VeltevikQueryResult GET_DataServiceSchema(int SourceConnectionId, VeltevikQuery Query);

        /// <summary>
        /// These three reads share serviceId, targetId, paging through MaxCount and StartIndex,
        /// orderBy, filterBy, userService, customWhereClause and PermissionGroups.
        /// GET_ServiceData_Xml returns a string, while GET_ServiceData and GET_ServiceDataDirect
        /// both return VeltevikQueryResult and add WithServiceInfos, which defaults to true.
        /// </summary>
        string GET_ServiceData_Xml(int serviceId, string targetId, int? MaxCount = null, int? StartIndex = null, string orderBy = null, List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null);

        VeltevikQueryResult GET_ServiceData(int serviceId, string targetId, int? MaxCount = null, int? StartIndex = null, string orderBy = null, List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null, bool WithServiceInfos = true);

        VeltevikQueryResult GET_ServiceDataDirect(int serviceId, string targetId, int? MaxCount = null, int? StartIndex = null, string orderBy = null, List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null, bool WithServiceInfos = true);

        /// <summary>
        /// The export takes the same filters as the reads above but no MaxCount or StartIndex, and
        /// it returns raw bytes.
        /// </summary>
        byte[] EXPORT_ServiceData(int serviceId, string targetId, string orderBy = null, List<VeltevikQueryFilter> filterBy = null, string userService = null, string customWhereClause = null, string PermissionGroups = null);

        byte[] GET_FILE(string filename);

        void SAVE_FILE(string filename, byte[] content);

        void DELETE_FILE(string filename);

        string GET_DataServicetimer_Status();

        /// <summary>
        /// The data service timer and the job timer below each have their own start, stop and
        /// string status methods.
        /// </summary>
        void START_DataServicetimer(int interval);

        void STOP_DataServicetimer();

        #endregion

        #region Jobs

        string GET_Jobtimer_Status();

        void START_Jobtimer(int interval);

        void STOP_Jobtimer();

        #endregion

        #region Actions

        VeltevikAction GET_Action(int actionId);

        /// <summary>
        /// Every filter is nullable with a null default, and paging uses MaxCount and StartIndex;
        /// GET_ActionListResult below accepts only processId plus paging and ordering.
        /// </summary>
        List<VeltevikAction> GET_Action_List(int? processId = null, int? connId = null, ActionStatus? status = null, ActionStartTypes? startType = null, DateTime? minDateTime = null, DateTime? maxDateTime = null,
        bool? OnlyCurrentServer = null, int? MaxCount = null, int? StartIndex = null, string orderBy = null);

        VeltevikGetActionsResult GET_ActionListResult(int? processId = null, int? MaxCount = null, int? StartIndex = null, string orderBy = null);

        /// <summary>
        /// Needs a startDate along with the ActionStartTypes value; actionParams is a VeltevikParam
        /// list, the same element type that DefaultParamNames entries are used for.
        /// </summary>
        int ADD_Action(int processId, ActionStartTypes startType, DateTime startDate, List<VeltevikParam> actionParams = null, string ServerGuid = null);

        VeltevikAction SAVE_Action(VeltevikAction Action);

        /// <summary>
        /// Returns an int and takes filters like GET_Action_List, but has no paging or ordering.
        /// </summary>
        int DELETE_Actions(int? processId = null, int? actionId = null, ActionStatus? status = null, ActionStartTypes? startType = null, DateTime? fromDate = null, DateTime? toDate = null, string whereClause = "");

        VeltevikServiceAction GET_ServiceAction(int actionId);

        /// <summary>
        /// Service actions follow the process action methods but use ServiceActionStatus and
        /// ServiceActionStartTypes in place of ActionStatus and ActionStartTypes.
        /// </summary>
        List<VeltevikServiceAction> GET_ServiceAction_List(int? serviceId = null, ServiceActionStatus? status = null, ServiceActionStartTypes? startType = null, DateTime? minDateTime = null, DateTime? maxDateTime = null,
        bool? OnlyCurrentServer = null, int? MaxCount = null, int? StartIndex = null, string orderBy = null);

        VeltevikGetServiceActionsResult GET_ServiceActionListResult(int? serviceId = null, int? MaxCount = null, int? StartIndex = null, string orderBy = null);

        int ADD_ServiceAction(int serviceId, ServiceActionStartTypes startType, DateTime startDate, List<VeltevikParam> actionParams = null, string ServerGuid = null);

        VeltevikServiceAction SAVE_ServiceAction(VeltevikServiceAction Action);

        int DELETE_ServiceActions(int? serviceId = null, int? serviceActionId = null, ServiceActionStatus? status = null, ServiceActionStartTypes? startType = null, DateTime? fromDate = null, DateTime? toDate = null, string whereClause = "");

        #endregion

        #region Mappings

        /// <summary>
        /// WhereClause is required here; the Result variant below takes the same parameters in the
        /// same order: WhereClause, MaxCount, StartIndex, orderBy.
        /// </summary>
        List<VeltevikDataMapping> GET_DataMapping_List(string WhereClause, int? MaxCount = null, int? StartIndex = null, string orderBy = null);

        VeltevikGetDataMappingResult GET_DataMappingListResult(string WhereClause, int? MaxCount = null, int? StartIndex = null, string orderBy = null);

        VeltevikDataMapping GET_DataMapping_ById(int mappingId);

        VeltevikDataMapping GET_DataMapping_BySourceId(int processId, string sourceRecordId);

        VeltevikDataMapping GET_DataMapping_ByTargetId(int processId, string targetRecordId);

        /// <summary>
        /// Mappings are created here through ADD_DataMapping and in the DataMappings region through
        /// SAVE_DataMapping; both take and return a VeltevikDataMapping.
        /// </summary>
        VeltevikDataMapping ADD_DataMapping(VeltevikDataMapping DataMapping);

        void DELETE_DataMappings_ByProcessId(int processId);

        void DELETE_DataMapping(int dataMappingId);

        void SET_DELETED_DataMapping(int dataMappingId, bool isDeleted);

        /// <summary>
        /// Takes the same processId as DELETE_DataMappings_ByProcessId but is a separate operation;
        /// SET_DELETED_DataMapping instead passes an isDeleted bool for one mapping id.
        /// </summary>
        void RESET_DataMappings_ByProcessId(int processId);

        #endregion

        #region IntDatas

        /// <summary>
        /// Unlike the mapping queries, IntData queries put orderBy second (WhereClause, orderBy,
        /// MaxCount, StartIndex), so positional arguments do not carry over between them; named
        /// arguments avoid the mismatch.
        /// </summary>
        List<VeltevikIntData> GET_IntData_List(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null);

        VeltevikGetIntDataListResult GET_IntDataListResult(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null);

        /// <summary>
        /// minCreatedDate is nullable but has no default, so callers must pass it, even when it is
        /// null.
        /// </summary>
        List<VeltevikIntData> GET_IntData_List_ByMappingId(int mappingId, DateTime? minCreatedDate);

        List<VeltevikIntData> GET_IntData_List_BySourceId(int processId, string sourceId, DateTime? minCreatedDate);

        List<VeltevikIntData> GET_IntData_List_ByTargetId(int processId, string targetId, DateTime? minCreatedDate);

        List<VeltevikChangeLog> GET_ChangeLog_List(int targetConnectionId, string targetObject, string targetId);

        void DELETE_IntData_by_ProcessId(int processId);

        void DELETE_IntData_by_MappingId(int dataMappingId);

        /// <summary>
        /// The id here is a nullable int, unlike the plain int ids of the other IntData deletes.
        /// </summary>
        void DELETE_IntData(int? intDataId);

        #endregion

        #region ChangedDatas

        /// <summary>
        /// ChangedData queries use the same parameter order as IntData: WhereClause, orderBy,
        /// MaxCount, StartIndex.
        /// </summary>
        List<VeltevikChangedData> GET_ChangedData_List(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null);

        VeltevikGetChangedDataListResult GET_ChangedDataListResult(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null);

        void DELETE_ChangedData_by_ProcessId(int processId);

        void DELETE_ChangedData(int ChangedDataId);

        #endregion

        #region Logs

        /// <summary>
        /// orderBy defaults to descending on log_createddate unless another order is passed;
        /// GET_LogsResult takes identical parameters.
        /// </summary>
        List<VeltevikLog> GET_Logs(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? actionId = null, int? serviceId = null, int? serviceActionId = null, string recordType = null,
            string recordId = null, string WhereClause = "", string orderBy = "log_createddate desc", int? MaxCount = null, int? StartIndex = null);

        VeltevikGetLogsResult GET_LogsResult(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? actionId = null, int? serviceId = null, int? serviceActionId = null, string recordType = null,
            string recordId = null, string WhereClause = "", string orderBy = "log_createddate desc", int? MaxCount = null, int? StartIndex = null);

        /// <summary>
        /// The export drops actionId and serviceActionId from the GET_Logs filters and returns
        /// bytes; DELETE_Logs below lacks them too, along with ordering and paging, and returns an
        /// int.
        /// </summary>
        byte[] EXPORT_Logs(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? serviceId = null, string recordType = null,
            string recordId = null, string WhereClause = "", string orderBy = "log_createddate desc", int? MaxCount = null, int? StartIndex = null);

        VeltevikLog SAVE_Log(VeltevikLog log);

        int DELETE_Logs(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? serviceId = null, string recordType = null, string recordId = null, string WhereClause = "");
        #endregion

        #region Events

        /// <summary>
        /// This is a server method called with process events, separate from the IVeltevikClient
        /// callbacks.
        /// </summary>
        void OnProcessError(ProcessBase Process, Exception Exp, VeltevikObject errorObject = null);

        /// <summary>
        /// The status and data service event methods take the whole ProcessBase or DataServiceBase
        /// object rather than an id.
        /// </summary>
        void OnProcessMessage(ProcessBase Process, VeltevikMessage Message);

        void OnProcessStatus(ProcessBase Process);

        void OnDataServiceError(DataServiceBase DataService, Exception Exp);

        void OnDataServiceMessage(DataServiceBase DataService, VeltevikMessage Message);

        void OnDataServiceStatus(DataServiceBase DataService);

        #endregion

        #region eMails

        /// <summary>
        /// The error mails take the object concerned, and the report mails take a required
        /// minCreatedDate; SEND_WarningMail and SEND_StatusMail take no arguments.
        /// </summary>
        void SEND_ErrorMail(ProcessBase process);

        void SEND_ServiceErrorMail(DataServiceBase dataService);

        void SEND_ErrorReportMail(DateTime minCreatedDate);

        void SEND_WarningMail();

        void SEND_WarningReportMail(DateTime minCreatedDate);

        void SEND_StatusMail();

        void SEND_StatusReportMail(DateTime minCreatedDate);

        #endregion

        #region VELTEVIK Files

        List<VeltevikResourceFile> GET_ResourceFiles_List();

        List<VeltevikResourceFile> GET_LogFiles_List();

        #endregion

        #region Users

        List<VeltevikUser> GET_User_List(string WhereClause = null);

        VeltevikUser GET_User(int UserId);

        VeltevikUser SAVE_User(VeltevikUser User);

        void DELETE_User(int UserId);

        /// <summary>
        /// Passes IsActive for a user id, in a call separate from DELETE_User.
        /// </summary>
        void SET_ACTIVE_User(int UserId, Boolean IsActive);

        /// <summary>
        /// LOGON_User takes credentials plus a UserAddress, and LOGON_UserSession takes a SessionId
        /// with a UserAddress; both return a VeltevikUser.
        /// </summary>
        VeltevikUser LOGON_User(String User, String Password, String UserAddress);

        VeltevikUser LOGON_UserSession(String SessionId, String UserAddress);
        #endregion
    }
}
