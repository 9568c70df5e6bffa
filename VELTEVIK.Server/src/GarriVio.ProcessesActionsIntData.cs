/*
 * Exposes server-side operations on processes, their queued actions and stored integration data,
 * mostly by forwarding to the VeltevikDatabaseWrapper singleton and reporting progress through
 * OnServerMessage before and after each write. Running work is looked up in the in-memory
 * RunningActions and RunningProcesses collections, copied into a list inside a lock before being
 * searched, so process deletion, cancellation and status queries act on a snapshot. Action listing
 * builds a SQL where fragment from optional filters, applies some filters in memory and pages
 * afterwards when it has to. The change log compares consecutive stored snapshots of one record,
 * and compares the newest one against a live read, using the recursive column diff in
 * GetChangedColumns. Starting the data service timer first passes licence checks and then creates
 * a one-shot timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Hik.Communication.ScsServices.Service;
using Hik.Communication.ScsServices.Communication;
using System.Reflection;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Timers;
using VELTEVIK.Types;
namespace VELTEVIK.Server
{
    public partial class GarriVio : ScsService, IGarriVio
    {
        /// <summary>
        /// Pass-through to the database wrapper; no lookup of running work is done here.
        /// </summary>
        public bool GET_ProcessHasScheduledActions(int processId)
        {
            return VeltevikDatabaseWrapper.Instance.GetProcessHasScheduledActions(processId);
        }

        /// <summary>
        /// The feedback message goes out before the save, and the confirmation goes out only if
        /// SaveProcess returns; an exception from the save reaches the caller. The returned ID is
        /// read from the passed object after the save.
        /// </summary>
        public int SAVE_Process(ProcessBase process)
        {
            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_SaveProcessDetail"), process.ToString(), process.ID)));

            VeltevikDatabaseWrapper.Instance.SaveProcess(process);

            OnServerMessage(new VeltevikMessageFeedback(
               string.Format(GlobalLocalizedStrings.Localize("MSG_SavedProcessDetail"), process.ToString(), process.ID)));

            return process.ID;
        }

        /// <summary>
        /// Read-modify-write: the stored process is reloaded by ID, and only Params is taken from
        /// the incoming object. Every other field the caller changed is discarded.
        /// </summary>
        public void SAVE_ProcessParams(ProcessBase process)
        {
            var content = VeltevikDatabaseWrapper.Instance.GetProcessById(process.ID, false);

            content.Params = process.Params;
            // Each parameter save clears ForceNextRunInitial on the stored process.
            content.ForceNextRunInitial = false;

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_SaveProcessParam"), content.ToString(), process.ID)));

            VeltevikDatabaseWrapper.Instance.SaveProcess(content);

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_SavedProcessParam"), content.ToString(), process.ID)));
        }

        /// <summary>
        /// Same reload-and-save pattern as SAVE_ProcessParams, but it changes only IsScheduled and
        /// sends no feedback messages.
        /// </summary>
        public void SAVE_ProcessScheduled(int processId, bool scheduled)
        {
            var content = VeltevikDatabaseWrapper.Instance.GetProcessById(processId, false);

            content.IsScheduled = scheduled;

            VeltevikDatabaseWrapper.Instance.SaveProcess(content);
        }

        /// <summary>
        /// Deletes a process and, depending on the flags, its logs, actions, integration data and
        /// data mappings, with the process row itself removed last. If any step throws, the later
        /// steps are skipped, so the process row remains.
        /// </summary>
        public void DELETE_Process(
            int processId,
            bool deleteActions = true,
            bool deleteLogs = true,
            bool deleteIntData = true,
            bool deleteMappings = true,
            bool deleteDataService = true)
        {
            List<VeltevikAction> actions;
            // Copying the values inside the lock means the search runs on a snapshot rather than
            // on the live collection other threads may change.
            lock (RunningActions) actions = RunningActions.Values.ToList()
                .FindAll(act => act.ProcessId == processId);

            // One running action for this process is enough to abort, and this happens before
            // anything has been deleted.
            if(actions.Count > 0)
            {                
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_ProcessIsRunning"));
            }

            // Dependent data is removed in a fixed order (logs, actions, integration data,
            // mappings), and all of it goes before DeleteProcess.
            if(deleteLogs)
            {
                DELETE_Logs(
                    processId: processId);
            }

            if(deleteActions)
            {
                DELETE_Actions(
                    processId: processId);
            }
            
            if(deleteIntData)
            {
                DELETE_IntData_by_ProcessId(
                    processId);
            }

            if(deleteMappings)
            {
                DELETE_DataMappings_ByProcessId(
                    processId);
            }            

            OnServerMessage(new VeltevikMessageFeedback(
               string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteProcess"), processId)));

            VeltevikDatabaseWrapper.Instance.DeleteProcess(
              processId
            );

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedProcess"), processId)));
        }

        /// <summary>
        /// Queues actions for a process instead of running it directly: each id value becomes one
        /// pending action whose ExecuteDate is now. For example, three id values queue three
        /// actions, each holding one param.
        /// </summary>
        public void START_Process(
            int processId,
            ActionStartTypes startType,
            List<VeltevikParam> idValues = null,  
            string ServerGuid = null)
        {
            // A Single start needs ids. The error is reported through OnServerError and the method
            // returns without throwing, so the caller gets no exception.
            if (startType == ActionStartTypes.Single && idValues == null)
            {
                OnServerError(new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_MissingIdParam"), startType)));
                return;
            }

            // When idValues is null, the loop runs over a one-element list holding null, so
            // exactly one action without params is queued. A non-null empty list queues nothing,
            // even for Single.
            foreach (var idValue in idValues ?? new List<VeltevikParam>() { null })
            {
                var action = new VeltevikAction();

                action.CreatedDate = DateTime.Now;
                action.ExecuteDate = DateTime.Now;
                action.Params = new List<VeltevikParam>();
                action.ProcessId = processId;
                action.Status = ActionStatus.Pending;
                action.StartType = startType;

                // The check is on idValues and not on idValue, so the null placeholder never
                // reaches Params.
                if (idValues != null)
                {
                    action.Params.Add(idValue);
                }
                // ServerGuid is set on the action only when one is given.
                if(ServerGuid != null)
                {
                    action.ServerGuid = ServerGuid;
                }

                action = VeltevikDatabaseWrapper.Instance.SaveAction(action);

                // One feedback message is sent per queued action.
                OnServerMessage(new VeltevikMessageFeedback(
                    string.Format(GlobalLocalizedStrings.Localize("MSG_ProcessScheduled"), processId)));
            }
        }

        /// <summary>
        /// Calls Cancel on every running process with this ID in a snapshot taken under the
        /// RunningActions lock. If no process matches, nothing happens.
        /// </summary>
        public void CANCEL_Process(int processid)
        {
            List<ProcessBase> processes;
            lock (RunningActions) processes = RunningProcesses.Values.ToList()
                .FindAll(p => p.ID == processid);
            if (processes != null && processes.Count > 0)
            {
                foreach (var item in processes)
                {
                    item.Cancel();
                }
            }
        }

        /// <summary>
        /// A process that is not running returns a freshly constructed default status instead of
        /// null. If several running entries share the ID, Find returns the first.
        /// </summary>
        public VeltevikProcessStatus GET_ProcessStatus(int processId)
        {
            var result = new VeltevikProcessStatus();

            ProcessBase item;
            lock (RunningActions) item = RunningProcesses.Values.ToList()
                .Find(p => p.ID == processId);
            if (item != null)
            {
                result = item.ProcessStatus;
            }

            return result;
        }

        /// <summary>
        /// Same lookup as GET_ProcessStatus, returning the running instance's execution info or a
        /// new default object.
        /// </summary>
        public VeltevikProcessExecutionInfo GET_ProcessExecutionInfo(int processId)
        {
            var result = new VeltevikProcessExecutionInfo();

            ProcessBase item;
            lock (RunningActions) item = RunningProcesses.Values.ToList()
                .Find(p => p.ID == processId);
            if (item != null)
            {
                result = item.ProcessExecutionInfo;
            }

            return result;
        }  

        /// <summary>
        /// Pass-through lookup of a single action by its ID.
        /// </summary>
        public VeltevikAction GET_Action(int actionId)
        {
            return VeltevikDatabaseWrapper.Instance.GetActionsById(
                actionId);
        }

        /// <summary>
        /// Filters on process, status, date range and current server go into a SQL where fragment
        /// joined by AddAndWhereClause. Filters on start type and connection run in memory on the
        /// rows returned.
        /// </summary>
        public List<VeltevikAction> GET_Action_List(
            int? processId = null,
            int? connId = null,
            ActionStatus? status = null,
            ActionStartTypes? startType = null,
            DateTime? minDateTime = null,
            DateTime? maxDateTime = null,
            bool? OnlyCurrentServer = null,
            int? MaxCount = null,
            int? StartIndex = null,
            string orderBy = null
        )
        {
            string where = "";
            if (processId != null)
            {
                where = where.AddAndWhereClause(
                    "act_procId = " + processId);
            }
            // The enum value is embedded as its name in quotes.
            if (status != null)
            {
                where = where.AddAndWhereClause(
                    "act_status = '" + status + "'");
            }
            // Both date bounds are inclusive and formatted with VeltevikUtils.SqlDateTimeFormat.
            if (minDateTime != null)
            {
                where = where.AddAndWhereClause(
                    "act_datetime >= '" + ((DateTime)minDateTime).ToString(
                    VeltevikUtils.SqlDateTimeFormat) + "'");
            }
            if (maxDateTime != null)
            {
                where = where.AddAndWhereClause(
                    "act_datetime <= '" + ((DateTime)maxDateTime).ToString(
                    VeltevikUtils.SqlDateTimeFormat) + "'");
            }
            // This uses the server's own ServerGuid member, because the method has no parameter of
            // that name.
            if (OnlyCurrentServer != null && OnlyCurrentServer == true)
            {
                where = where.AddAndWhereClause(
                    "act_server = '" + ServerGuid + "'");
            }

            // Start type and connection are filtered here, after the database, so the page is then taken here too.
            bool pageAfterFilter = startType != null || connId != null;
            // When in-memory filtering follows, null paging values are passed so the database
            // returns every match. Example: MaxCount 10, StartIndex 20 and a startType: all rows
            // are fetched, filtered, then rows 21 to 30 of the filtered list are kept.
            var res = VeltevikDatabaseWrapper.Instance.GetActions(
                where, pageAfterFilter ? null : MaxCount, pageAfterFilter ? null : StartIndex, orderBy);
            if (startType != null)
            {
                res = res.FindAll(a => a.StartType == startType);
            }
            if (connId != null)
            {
                // Two process lists are fetched, with connId passed in the first and then the
                // second argument position and 0 in the other. An action stays when its ProcessId
                // is in either list.
                var fromProcess = GET_Process_List_ByConnection((int)connId, 0);
                var toProcess = GET_Process_List_ByConnection(0, (int)connId);

                // The loop walks backwards so RemoveAt does not shift the indices still to be
                // visited.
                for (int i = res.Count - 1; i >= 0; i--)
                {
                    var item = fromProcess.Find(p => p.ID == res[i].ProcessId);
                    if (item == null)
                    {
                        item = toProcess.Find(p => p.ID == res[i].ProcessId);
                    }

                    if (item == null)
                    {
                        res.RemoveAt(i);
                    }
                }
            }
            // Without MaxCount no page is taken, so StartIndex is ignored and every filtered row
            // is returned.
            if (pageAfterFilter && MaxCount != null)
            {
                res = res.Skip(StartIndex ?? 0).Take(MaxCount.Value).ToList();
            }

            return res;
        }

        /// <summary>
        /// Returns one page of actions together with the total number of rows matching the same
        /// where fragment. The count ignores MaxCount and StartIndex.
        /// </summary>
        public VeltevikGetActionsResult GET_ActionListResult(
            int? processId = null,
            int? MaxCount = null,
            int? StartIndex = null,
            string orderBy = null)
        {
            string where = "";
            if (processId != null)
            {
                where = where.AddAndWhereClause(
                    "act_procId = " + processId);
            }

            return new VeltevikGetActionsResult()
            {
                ActionList = VeltevikDatabaseWrapper.Instance.GetActions(
                where, MaxCount, StartIndex, orderBy),
                TotalCount = VeltevikDatabaseWrapper.Instance.GetActionsCount(
                where),
            };
        }

        /// <summary>
        /// Unlike START_Process, the caller chooses ExecuteDate and may attach any number of
        /// params. The returned ID is taken from the object SaveAction returns.
        /// </summary>
        public int ADD_Action(
            int processId,
            ActionStartTypes startType,
            DateTime startDate,
            List<VeltevikParam> actionParams = null,
            string ServerGuid = null)
        {
            var action = new VeltevikAction();

            action.CreatedDate = DateTime.Now;
            action.ProcessId = processId;
            action.StartType = startType;
            action.Status = ActionStatus.Pending;
            action.ExecuteDate = startDate;
            if (actionParams != null)
            {
                action.Params.AddRange(actionParams);
            }

            if (ServerGuid != null)
            {
                action.ServerGuid = ServerGuid;
            }

            action = VeltevikDatabaseWrapper.Instance.SaveAction(action);

            return action.ID;
        }

        /// <summary>
        /// The first message shows the incoming ID and the second shows the ID of the object
        /// SaveAction returned, which is also what the caller gets back.
        /// </summary>
        public VeltevikAction SAVE_Action(VeltevikAction Action)
        {
            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_SaveAction"), Action.ID)));

            Action = VeltevikDatabaseWrapper.Instance.SaveAction(Action);

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_SavedAction"), Action.ID)));

            return Action;
        }

        /// <summary>
        /// Every filter is forwarded unchanged to DeleteAction, and the count it returns is
        /// reported and returned. DELETE_Process calls this with only processId.
        /// </summary>
        public int DELETE_Actions(
            int? processId = null,
            int? actionId = null,
            ActionStatus? status = null,
            ActionStartTypes? startType = null,
            DateTime? fromDate = null,
            DateTime? toDate = null,
            string whereClause = "")
        {
            OnServerMessage(new VeltevikMessageDebugInfo(
                GlobalLocalizedStrings.Localize("MSG_DeleteActions")));

            int res = VeltevikDatabaseWrapper.Instance.DeleteAction(
                processId: processId,
                actionId: actionId,
                status: status,
                startType: startType,
                fromDate: fromDate,
                toDate: toDate,
                whereClause: whereClause);

            OnServerMessage(new VeltevikMessageFeedback(
               string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedActions"), res)));

            return res;
        }

        /// <summary>
        /// WhereClause is a raw SQL fragment passed straight through. GET_ChangeLog_List builds one
        /// and calls this method.
        /// </summary>
        public List<VeltevikIntData> GET_IntData_List(
            string WhereClause,
            string orderBy = null,
            int? MaxCount = null,
            int? StartIndex = null
        )
        {
            return VeltevikDatabaseWrapper.Instance.GetIntData(
                WhereClause: WhereClause,
                orderBy: orderBy,
                MaxCount: MaxCount,
                StartIndex: StartIndex);
        }

        /// <summary>
        /// Same query as GET_IntData_List, plus a separate count over the same WhereClause that
        /// ignores paging.
        /// </summary>
        public VeltevikGetIntDataListResult GET_IntDataListResult(
            string WhereClause,
            string orderBy = null,
            int? MaxCount = null,
            int? StartIndex = null
        )
        {
            return new VeltevikGetIntDataListResult()
            {
                IntDataList = VeltevikDatabaseWrapper.Instance.GetIntData(
                WhereClause: WhereClause,
                orderBy: orderBy,
                MaxCount: MaxCount,
                StartIndex: StartIndex),
                TotalCount = VeltevikDatabaseWrapper.Instance.GetIntDataCount(
                WhereClause: WhereClause)
            };
        }

        /// <summary>
        /// Pass-through; a null minCreatedDate is forwarded as is.
        /// </summary>
        public List<VeltevikIntData> GET_IntData_List_ByMappingId(
            int mappingId,
            DateTime? minCreatedDate)
        {
            return VeltevikDatabaseWrapper.Instance.GetIntDataByMappingId(
                mappingId, minCreatedDate);
        }

        /// <summary>
        /// Pass-through lookup of integration data for a process by source record id.
        /// </summary>
        public List<VeltevikIntData> GET_IntData_List_BySourceId(
            int processId,
            string sourceId,
            DateTime? minCreatedDate)
        {
            return VeltevikDatabaseWrapper.Instance.GetIntDataBySourceId(
                processId, sourceId, minCreatedDate);
        }

        /// <summary>
        /// Pass-through lookup of integration data for a process by target record id.
        /// </summary>
        public List<VeltevikIntData> GET_IntData_List_ByTargetId(
            int processId,
            string targetId,
            DateTime? minCreatedDate)
        {
            return VeltevikDatabaseWrapper.Instance.GetIntDataByTargetId(
                processId, targetId, minCreatedDate);
        }

        /// <summary>
        /// Builds a change history for one record in two passes: first where the record is a
        /// mapping target, then where it is a mapping source. Each pass loads stored snapshots
        /// newest first and compares each one with the next newer state. The newest snapshot is
        /// compared with a live read, and snapshots that differ in no column are left out.
        /// </summary>
        public List<VeltevikChangeLog> GET_ChangeLog_List(
            int targetConnectionId,
            string targetObject,
            string targetId
        )
        {
            var Where = new StringBuilder();
            var Log = new List<VeltevikChangeLog>();
            var IntDataList = new List<VeltevikIntData>();
            // Caches process info across both passes, so each process is loaded from the database
            // at most once.
            var Processes = new List<VeltevikProcessInfo>();

            // A mapping matches when its target id equals targetId or contains it framed by |:|
            // and |;|. Example: targetId 42 matches a stored value of 42 and also one containing
            // |:|42|;|. String values are escaped, while the connection id is an int and is
            // appended directly.
            Where.Append("data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid IN (SELECT proc_id FROM Processes WHERE proc_targetobject = '");
            Where.Append(targetObject.ToEscapedSql());
            Where.Append("' AND proc_targetid = ");
            Where.Append(targetConnectionId);
            Where.Append(") AND (map_targetid = '");
            Where.Append(targetId.ToEscapedSql());
            Where.Append("' OR map_targetid LIKE '%|:|");
            Where.Append(targetId.ToEscapedSql());
            Where.Append("|;|'))");
            
            IntDataList = GET_IntData_List(Where.ToString(), "data_datetime DESC");
            for (int i = 0; i < IntDataList.Count; i++)
            {
                VeltevikObject OldObject = null;
                var BaseData = IntDataList[i];
                var Change = new VeltevikChangeLog();

                Change.ChangeDate = BaseData.CreatedDate;
                var Process = Processes.Find(p => p.ID == BaseData.DataMapping.ProcessId);
                if(Process == null)
                {
                    Process = VeltevikDatabaseWrapper.Instance.GetProcessInfo(BaseData.DataMapping.ProcessId);
                    if(Process != null)
                    {
                        Processes.Add(Process);
                    }
                }
                if(Process != null)
                {
                    Change.ProcessName = Process.DisplayName;
                }

                // Index 0 is the newest snapshot. It has no newer stored state, so it is compared
                // with the record as read live from the target connection.
                if (i == 0)
                {
                    // Only the object types company, person and sisaccount get a live read. For
                    // any other type, OldObject stays null and the newest snapshot is skipped.
                    if (targetObject.ToLower() == "company")
                    {
                        var ChangedObjects = RUN_GetData(targetConnectionId, targetObject, new List<VeltevikParam>()
                        {
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "comp_companyid = '" + targetId.ToEscapedSql() + "'")
                        });
                        // A live read that returns zero or several objects is treated as no match.
                        if (ChangedObjects.Count == 1)
                        {
                            OldObject = ChangedObjects[0];
                        }
                    }
                    if (targetObject.ToLower() == "person")
                    {
                        var ChangedObjects = RUN_GetData(targetConnectionId, targetObject, new List<VeltevikParam>()
                        {
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "pers_personid = '" + targetId.ToEscapedSql() + "'")
                        });
                        if (ChangedObjects.Count == 1)
                        {
                            OldObject = ChangedObjects[0];
                        }
                    }
                    if (targetObject.ToLower() == "sisaccount")
                    {
                        var ChangedObjects = RUN_GetData(targetConnectionId, targetObject, new List<VeltevikParam>()
                        {
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "siac_sisaccountid = '" + targetId.ToEscapedSql() + "'")
                        });
                        if (ChangedObjects.Count == 1)
                        {
                            OldObject = ChangedObjects[0];
                        }
                    }
                    if (OldObject == null)
                    {
                        continue;
                    }
                }
                else
                {
                    // Because the list is newest first, i - 1 holds the next newer snapshot.
                    OldObject = IntDataList[i - 1].Object;
                }

                // The snapshot at i goes in as BaseObject, so its values appear as the old side
                // and the newer state as the new side of each changed column.
                Change.ChangedColumnList = GetChangedColumns(
                    BaseData.Object, OldObject);
                
                if(Change.ChangedColumnList.Count > 0)
                {
                    Log.Add(Change);
                }
            }            

            // Second pass: same query shape, but matching on the source object, source connection
            // and map_sourceid.
            Where = new StringBuilder();

            Where.Append("data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid IN (SELECT proc_id FROM Processes WHERE proc_sourceobject = '");
            Where.Append(targetObject.ToEscapedSql());
            Where.Append("' AND proc_sourceid = ");
            Where.Append(targetConnectionId);
            Where.Append(") AND (map_sourceid = '");
            Where.Append(targetId.ToEscapedSql());
            Where.Append("' OR map_sourceid LIKE '%|:|");
            Where.Append(targetId.ToEscapedSql());
            Where.Append("|;|'))");

            IntDataList = GET_IntData_List(Where.ToString(), "data_datetime DESC");
            for (int i = 0; i < IntDataList.Count; i++)
            {
                VeltevikObject OldObject = null;
                var BaseData = IntDataList[i];
                var Change = new VeltevikChangeLog();

                Change.ChangeDate = BaseData.CreatedDate;
                var Process = Processes.Find(p => p.ID == BaseData.DataMapping.ProcessId);
                if (Process == null)
                {
                    Process = VeltevikDatabaseWrapper.Instance.GetProcessInfo(BaseData.DataMapping.ProcessId);
                    if (Process != null)
                    {
                        Processes.Add(Process);
                    }
                }
                if (Process != null)
                {
                    Change.ProcessName = Process.DisplayName;
                }

                // Here the live read depends on the process's target connection and object, so
                // without process info the newest snapshot cannot be compared and is skipped.
                if (i == 0 && Process == null)
                {
                    continue;
                }
                if (i == 0 && Process != null)
                {
                    // The live read uses the mapping's TargetRecordId with an eq filter instead of
                    // SQL. Only the kontokorrent value is quoted; the adressen and ansprechpartner
                    // values are inserted bare.
                    if (Process.TargetObject.ToLower() == "adressen")
                    {
                        var ChangedObjects = RUN_GetData(Process.TargetConnectionId.Value, Process.TargetObject, new List<VeltevikParam>()
                        {
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Adresse eq " + BaseData.DataMapping.TargetRecordId)
                        });
                        if (ChangedObjects.Count == 1)
                        {
                            OldObject = ChangedObjects[0];
                        }
                    }
                    if (Process.TargetObject.ToLower() == "ansprechpartner")
                    {
                        var ChangedObjects = RUN_GetData(Process.TargetConnectionId.Value, Process.TargetObject, new List<VeltevikParam>()
                        {
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Nummer eq " + BaseData.DataMapping.TargetRecordId)
                        });
                        if (ChangedObjects.Count == 1)
                        {
                            OldObject = ChangedObjects[0];
                        }
                    }
                    if (Process.TargetObject.ToLower() == "kontokorrent")
                    {
                        var ChangedObjects = RUN_GetData(Process.TargetConnectionId.Value, Process.TargetObject, new List<VeltevikParam>()
                        {
                            new VeltevikParam(DefaultParamNames.GETDATA_WHERE, "Kto eq '" + BaseData.DataMapping.TargetRecordId + "'")
                        });
                        if (ChangedObjects.Count == 1)
                        {
                            OldObject = ChangedObjects[0];
                        }
                    }
                    if (OldObject == null)
                    {
                        continue;
                    }
                }
                else
                {
                    // As in the first pass, the next newer stored snapshot serves as the
                    // comparison state.
                    OldObject = IntDataList[i - 1].Object;
                }

                Change.ChangedColumnList = GetChangedColumns(
                    BaseData.Object, OldObject);

                if (Change.ChangedColumnList.Count > 0)
                {
                    Log.Add(Change);
                }
            }

            // Both passes are merged and sorted oldest first, although each query returned rows
            // newest first.
            Log.Sort((C1, C2) => C1.ChangeDate.CompareTo(C2.ChangeDate));
            return Log;
        }

        /// <summary>
        /// Lists the columns of ChangedObject whose trimmed string value differs from the column
        /// with the same case-insensitive name in BaseObject. It then recurses into object groups.
        /// A null BaseObject, or a column missing from it, reports that column with no old side.
        /// Columns that exist only in BaseObject are not reported.
        /// </summary>
        public List<VeltevikChangedColumn> GetChangedColumns(
            VeltevikObject BaseObject, VeltevikObject ChangedObject)
        {
            var Changes = new List<VeltevikChangedColumn>();

            // Bookkeeping columns are skipped by name, case-insensitively: timestamp,
            // sys_change_version, and any name whose part after the first underscore is timestamp,
            // updateddate or updatedby. Example: comp_UpdatedDate is skipped, but a_b_timestamp is
            // not, because the part after its first underscore is b_timestamp.
            foreach (var Column in ChangedObject.Columns)
            {
                if (Column.Name.ToLower() == "timestamp")
                {
                    continue;
                }
                if (Column.Name.ToLower() == "sys_change_version")
                {
                    continue;
                }
                if (Column.Name.Contains('_') &&
                    Column.Name.Substring(Column.Name.IndexOf('_') + 1).ToLower() == "timestamp")
                {
                    continue;
                }
                if (Column.Name.Contains('_') &&
                    Column.Name.Substring(Column.Name.IndexOf('_') + 1).ToLower() == "updateddate")
                {
                    continue;
                }
                if (Column.Name.Contains('_') &&
                    Column.Name.Substring(Column.Name.IndexOf('_') + 1).ToLower() == "updatedby")
                {
                    continue;
                }

                if (BaseObject != null)
                {
                    var OldColumn = BaseObject.Columns.Find(c => c.Name.ToVeltevikString().ToLower() == Column.Name.ToVeltevikString().ToLower());
                    if (OldColumn != null)
                    {
                        // Trimming both sides means values that differ only in leading or trailing
                        // whitespace do not count as a change.
                        if(OldColumn.Value.ToVeltevikString().Trim() != Column.Value.ToVeltevikString().Trim())
                        {
                            Changes.Add(new VeltevikChangedColumn(OldColumn, Column));
                        }
                    }
                    else
                    {
                        Changes.Add(new VeltevikChangedColumn(null, Column));
                    }
                }
                else
                {
                    Changes.Add(new VeltevikChangedColumn(null, Column));
                }
            }

            // Groups are matched by case-insensitive name, and objects within a group by LinkType,
            // taking the first match. An unmatched object recurses with a null base, so all of its
            // columns are reported as new.
            foreach (var Group in ChangedObject.ObjectGroups)
            {
                var OldGroup = (VeltevikObjectGroup)null;

                if(BaseObject != null)
                {
                    OldGroup = BaseObject.ObjectGroups.Find(g => g.Name.ToLower() == Group.Name.ToLower());
                }

                foreach (var GroupObject in Group.Objects)
                {
                    var OldGroupObject = (VeltevikObject)null;

                    if (OldGroup != null)
                    {
                        OldGroupObject = OldGroup.Objects.Find(o => o.LinkType == GroupObject.LinkType);
                    }

                    Changes.AddRange(GetChangedColumns(
                        OldGroupObject, GroupObject));
                }
            }

            // The whole list, including results merged from nested groups, is sorted by Name
            // before it is returned.
            Changes.Sort((C1, C2) => C1.Name.CompareTo(C2.Name));
            return Changes;
        }

        /// <summary>
        /// Deletes all integration data of one process, with feedback before and after.
        /// DELETE_Process calls it when deleteIntData is set.
        /// </summary>
        public void DELETE_IntData_by_ProcessId(int processId)
        {
            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteIntDataProcess"), processId)));

            VeltevikDatabaseWrapper.Instance.DeleteIntDataByProcessId(processId);

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedIntDataProcess"), processId)));
        }

        /// <summary>
        /// Deletes all integration data linked to one data mapping, with feedback before and after.
        /// </summary>
        public void DELETE_IntData_by_MappingId(int dataMappingId)
        {
            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteIntDataMapping"), dataMappingId)));

            VeltevikDatabaseWrapper.Instance.DeleteIntDataByMappingId(dataMappingId);

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedIntDataMapping"), dataMappingId)));
        }

        /// <summary>
        /// The nullable id is forwarded unchanged to DeleteIntData, and its string form appears in
        /// both messages.
        /// </summary>
        public void DELETE_IntData(int? intDataId = null)
        {
            OnServerMessage(new VeltevikMessageFeedback(
               string.Format(GlobalLocalizedStrings.Localize("MSG_DeleteIntDataDetail"), intDataId.ToVeltevikString())));

            VeltevikDatabaseWrapper.Instance.DeleteIntData(intDataId);

            OnServerMessage(new VeltevikMessageFeedback(
                string.Format(GlobalLocalizedStrings.Localize("MSG_DeletedIntDataDetail"), intDataId.ToVeltevikString())));
        }

        /// <summary>
        /// The interval is stored in the member before starting, so the parameterless overload uses
        /// it and any later restart reuses it.
        /// </summary>
        private void StartDataServiceTimer(int interval)
        {
            DataServiceControlTimerInterval = interval;
            StartDataServiceTimer();
        }

        /// <summary>
        /// Starts the one-shot data service timer only after the licence state has been refreshed
        /// and three checks pass: licensed, version allowed, not the basic version. A failed check
        /// sends an error mail and throws, and the catch below turns that into an OnServerError
        /// report.
        /// </summary>
        private void StartDataServiceTimer()
        {
            try
            {
                // Refreshes the licence state before Licenced, Message and the other licence
                // properties are read.
                VeltevikLicenceInfo.Instance.QueryLicenceState(false);
                if (!VeltevikLicenceInfo.Instance.Licenced)
                {
                    var ErrorMessage = new StringBuilder();
                    ErrorMessage.AppendLine(VeltevikLicenceInfo.Instance.Message);
                    ErrorMessage.AppendLine(GlobalLocalizedStrings.Localize("LIC_MaxCountConnections") + VeltevikLicenceInfo.Instance.LicencedConnections.ToVeltevikString());
                    ErrorMessage.AppendLine(GlobalLocalizedStrings.Localize("LIC_Serial") + VeltevikLicenceInfo.Instance.Serial.ToVeltevikString());
                    ErrorMessage.AppendLine(GlobalLocalizedStrings.Localize("LIC_Licence") + VeltevikLicenceInfo.Instance.Licence.ToVeltevikString());
                    SEND_ServerErrorMail(ErrorMessage.ToString());
                    throw new Exception(ErrorMessage.ToString());
                }

                if(!VeltevikLicenceInfo.Instance.CheckVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    var ErrorMessage = GlobalLocalizedStrings.Localize("LIC_InvalidVersion") + VeltevikLicenceInfo.Instance.MaxVersion;
                    SEND_ServerErrorMail(ErrorMessage);
                    throw new Exception(ErrorMessage);
                }

                if (VeltevikLicenceInfo.Instance.IsBasicVersion)
                {
                    var ErrorMessage = GlobalLocalizedStrings.Localize("LIC_ExtendedRequired");
                    SEND_ServerErrorMail(ErrorMessage);
                    throw new Exception(ErrorMessage);
                }

                // An update notice is sent if the check asks for one, but it does not stop the
                // timer from starting.
                if (VeltevikLicenceInfo.Instance.CheckUpdateNotify(Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    VeltevikGlobalConfig.Instance.NewestVersionNotified))
                {
                    SEND_UpdateNotify();
                }

                // The licence checks run before this, so a failed check leaves any existing timer
                // in place; only a passing start replaces it.
                if (DataServiceControlTimer != null)
                {
                    StopDataServiceTimer();
                }

                // Intervals below one second are raised to 1000 ms and written back to the member.
                // Example: 250 becomes 1000.
                if (DataServiceControlTimerInterval < 1000)
                {
                    DataServiceControlTimerInterval = 1000;
                }

                DataServiceControlTimer = new Timer(
                    DataServiceControlTimerInterval);

                // With AutoReset false, Elapsed fires once per Start, so the timer has to be
                // started again for further runs.
                DataServiceControlTimer.AutoReset = false;
                DataServiceControlTimer.Elapsed += new ElapsedEventHandler(
                    DataServiceControlTimer_Elapsed);

                DataServiceControlTimer.Start();
            }
            catch (Exception ex)
            {
                // Failures are wrapped under the method name and reported instead of rethrown, so
                // callers of either overload receive no exception.
                OnServerError(new Exception("StartDataServiceTimer", ex));
            }
        }
    }
}
