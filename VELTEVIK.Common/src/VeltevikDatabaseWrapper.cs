/*
 * Maps stored entities between objects and SQL rows. Public methods build statements, pass values
 * through P as parameters, run them via Select, Execute or Insert on a fresh wrapper from Db, and
 * read rows back with Int, Str, Date and FromXml. Plug-in objects are stored as XML written with
 * the types from KnownTypes, while id, status and link columns sit beside the XML and override it
 * on reading. Save methods insert when ID is zero or less and update otherwise, writing the new id
 * back. Queued actions are claimed per server by a conditional update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.PropertyGridEditors;

namespace VELTEVIK.Common
{
    /// <summary>
    /// The server's persistence: connections, processes, actions, data services, service actions,
    /// service data, mappings, IntData, changed data, logs, users and server infos in the database
    /// that VeltevikGlobalConfig names (schema: the server's CreateDatabase script). Every call opens
    /// its own VeltevikSqlWrapper, so timers, workers and remote calls may use it at once; values go
    /// into the SQL as parameters, the where clauses and orders of the callers are used as given.
    /// </summary>
    public class VeltevikDatabaseWrapper
    {
        /// <summary>
        /// Shared instance returned by Instance; it holds no connection, since every call builds
        /// its own wrapper.
        /// </summary>
        private static readonly VeltevikDatabaseWrapper instance = new VeltevikDatabaseWrapper();
        /// <summary>
        /// Serializes GetActionsForServer and GetServiceActionsForServer within this process only.
        /// Other servers are kept apart by the conditional UPDATE those methods run.
        /// </summary>
        private readonly object takeLock = new object();

        public static VeltevikDatabaseWrapper Instance { get { return instance; } }

        /// <summary>
        /// Copied into each VeltevikSqlWrapper that Db creates, so a change applies to calls made
        /// afterwards, not to calls already running.
        /// </summary>
        public bool WriteLog = false;
        public string LogPath = "";

        #region helpers
        /// <summary>The enum types that the params of actions and mappings hold (SetParam&lt;ActionStartTypes&gt; ...)</summary>
        private static readonly Type[] ParamTypes = { typeof(ActionStartTypes), typeof(ActionStatus), typeof(ServiceActionStartTypes), typeof(ServiceActionStatus) };

        /// <summary>
        /// Reads the current VeltevikGlobalConfig values on each call, so changed database settings
        /// take effect on the next call; KeepAlive is switched off on every wrapper.
        /// </summary>
        private VeltevikSqlWrapper Db()
        {
            var config = VeltevikGlobalConfig.Instance;
            var db = new VeltevikSqlWrapper(config.DatabaseServer, config.DatabaseUser, config.DatabasePassword, config.Database);
            db.KeepAlive = false;
            db.WriteLog = WriteLog;
            db.LogPath = LogPath;
            return db;
        }

        /// <summary>
        /// Turns a value into a typed parameter. Int, long and bool become Integer through
        /// Convert.ToInt32, so true is 1 and a long beyond int range throws. Doubles and decimals
        /// become Numeric. Everything else, enums included, becomes the string of ToString, so
        /// ActionStatus.Pending is stored as "Pending"; a null int? arrives as null and becomes a
        /// null String.
        /// </summary>
        private static VeltevikColumn P(string Name, object Value)
        {
            if (Value is int || Value is long || Value is bool)
                return new VeltevikColumn(Name, ColumnTypes.Integer, Convert.ToInt32(Value));
            // Dates before year 1753 are stored as NULL. DateTime.MinValue therefore goes in as
            // NULL, and Date reads it back as MinValue.
            if (Value is DateTime)
                return new VeltevikColumn(Name, ColumnTypes.Datetime, ((DateTime)Value).Year < 1753 ? null : Value);
            if (Value is double || Value is decimal)
                return new VeltevikColumn(Name, ColumnTypes.Numeric, Value);
            return new VeltevikColumn(Name, ColumnTypes.String, Value == null ? null : Value.ToString());
        }

        private DataTable Select(string Statement, params VeltevikColumn[] Params)
        {
            // Each statement gets its own wrapper; every @name in Statement must match the Name of
            // one VeltevikColumn in Params.
            return Db().GetDataBySelect(Statement, Params.ToList());
        }

        private int Execute(string Statement, params VeltevikColumn[] Params)
        {
            return Db().ExecuteNonQuery(Statement, Params.ToList());
        }

        private int Insert(string Table, params VeltevikColumn[] Columns)
        {
            int id;
            // Column names serve as both the column list and the parameter names, so ("Logs",
            // P("log_level", 2)) gives INSERT INTO Logs (log_level) VALUES (@log_level). The id
            // that ExecuteNonReader reports through its out parameter is returned as the new row's
            // id.
            Db().ExecuteNonReader("INSERT INTO " + Table + " (" + string.Join(", ", Columns.Select(c => c.Name)) + ") VALUES ("
                + string.Join(", ", Columns.Select(c => "@" + c.Name)) + ")", Columns.ToList(), out id, true);
            return id;
        }

        private void Update(string Table, VeltevikColumn Id, params VeltevikColumn[] Columns)
        {
            // The id column is appended as the last parameter and must not also be among Columns,
            // or its parameter name would appear twice.
            Execute("UPDATE " + Table + " SET " + string.Join(", ", Columns.Select(c => c.Name + " = @" + c.Name)) + " WHERE " + Id.Name + " = @" + Id.Name,
                Columns.Concat(new[] { Id }).ToArray());
        }

        private static string Where(string WhereClause)
        {
            // Empty or null gives no WHERE at all, so Count, Page and the Delete methods then
            // cover the whole table.
            return string.IsNullOrEmpty(WhereClause) ? "" : " WHERE " + WhereClause;
        }

        private static string And(string WhereClause, string Clause)
        {
            // Parenthesizes the earlier clause so an OR inside it cannot bind to the new
            // condition: "a = 1 OR b = 2" and "c = 3" give "(a = 1 OR b = 2) AND c = 3".
            return string.IsNullOrEmpty(WhereClause) ? Clause : "(" + WhereClause + ") AND " + Clause;
        }

        /// <summary>Rows of a table by the callers' where clause, ordered, optionally one page (StartIndex rows skipped)</summary>
        private DataTable Page(string Table, string WhereClause, string OrderBy, int? MaxCount, int? StartIndex, params VeltevikColumn[] Params)
        {
            // Without MaxCount every matching row is returned and StartIndex is ignored. OrderBy
            // must not be empty, since ORDER BY is always appended.
            if (MaxCount == null)
                return Select("SELECT * FROM " + Table + Where(WhereClause) + " ORDER BY " + OrderBy, Params);
            var ps = Params.ToList();
            // ROW_NUMBER starts at 1, so StartIndex 20 with MaxCount 10 gives rowstart 20 and
            // rowend 30, that is rows ranked 21 to 30. A null StartIndex counts as 0. The caller's
            // own parameters must not use the names rowstart or rowend.
            ps.Add(P("rowstart", StartIndex ?? 0));
            ps.Add(P("rowend", (StartIndex ?? 0) + MaxCount.Value));
            // The inner query adds the rowranking column, so a paged table has one column more
            // than an unpaged one.
            return Select("SELECT * FROM (SELECT *, ROW_NUMBER() OVER (ORDER BY " + OrderBy + ") AS rowranking FROM " + Table + Where(WhereClause)
                + ") A WHERE rowranking > @rowstart AND rowranking <= @rowend ORDER BY rowranking", ps.ToArray());
        }

        private int Count(string Table, string WhereClause, params VeltevikColumn[] Params)
        {
            // COUNT(*) always yields one row, so Rows[0][0] exists even for an empty table.
            return Convert.ToInt32(Select("SELECT COUNT(*) AS c FROM " + Table + Where(WhereClause), Params).Rows[0][0]);
        }

        /// <summary>"col IN (@col0, @col1, ...)" with the values as parameters; "1 = 2" for none</summary>
        private static string In(string Column, IEnumerable<int> Values, List<VeltevikColumn> Params)
        {
            var names = new List<string>();
            foreach (int value in Values)
            {
                // Each parameter is named after the column and its position, so values 3 and 7 for
                // act_procid give @act_procid0 and @act_procid1. The parameter is added before the
                // name, so both read the same count. Two In calls on the same column in one
                // statement would repeat these names.
                Params.Add(P(Column + names.Count, value));
                names.Add("@" + Column + names.Count);
            }
            // With no values the condition is always false, so an empty list matches no rows
            // instead of producing the invalid "IN ()".
            return names.Count == 0 ? "1 = 2" : Column + " IN (" + string.Join(", ", names) + ")";
        }

        /// <summary>
        /// Cell readers: DBNull and null map to 0 here, to null in IntOrNull and Str, and to
        /// DateTime.MinValue in Date, which mirrors what P writes for missing values.
        /// </summary>
        private static int Int(object Value) { return Value == DBNull.Value || Value == null ? 0 : Convert.ToInt32(Value); }
        private static int? IntOrNull(object Value) { return Value == DBNull.Value || Value == null ? (int?)null : Convert.ToInt32(Value); }
        private static DateTime Date(object Value) { return Value == DBNull.Value || Value == null ? DateTime.MinValue : Convert.ToDateTime(Value); }
        private static string Str(object Value) { return Value == DBNull.Value || Value == null ? null : Value.ToString(); }
        /// <summary>
        /// Flags are written as "Y" or NULL, never "N"; readers compare with "Y", so any other
        /// value counts as false.
        /// </summary>
        private static string YesOrNull(bool Value) { return Value ? "Y" : null; }

        private static T FromXml<T>(object Xml, Type[] Types = null) where T : class
        {
            // Empty or missing XML gives null rather than an exception. Types, when given, are the
            // extra types the serializer must know for derived classes.
            string xml = Str(Xml);
            if (string.IsNullOrEmpty(xml))
                return null;
            return Types == null ? VeltevikUtils.DeserializeFromXml<T>(xml) : VeltevikUtils.DeserializeFromXml<T>(xml, Types);
        }

        private static T EnumValue<T>(object Value, T Default) where T : struct
        {
            T result;
            // Parses the enum name that P stored, for example "InProgress". An empty or unknown
            // text keeps Default, which the readers pass as the value already taken from the XML.
            return Enum.TryParse(Str(Value), out result) ? result : Default;
        }

        /// <summary>The plug-in types that stored objects may have, as the server's own loaders list them</summary>
        private static Type[] KnownTypes(params object[] Objects)
        {
            var config = VeltevikGlobalConfig.Instance;
            var types = new List<Type>();
            // Collects the runtime types of every loaded operation, process, data service and
            // connection plug-in, so stored XML of any of them can be read. OperationTypes is used
            // without a null check; the other three lists fall back to empty.
            types.AddRange(config.OperationTypes.Select(o => o.GetType()));
            types.AddRange((config.ProcessTypes ?? new List<ProcessBase>()).Select(o => o.GetType()));
            types.AddRange((config.DataServiceTypes ?? new List<DataServiceBase>()).Select(o => o.GetType()));
            types.AddRange((config.ConnectionTypes ?? new List<ConnectionBase>()).Select(o => o.GetType()));
            // Objects are the ones being saved. Their own type, and a process's AdditionalTypes,
            // are added so their XML can be written even if no loader lists that type.
            foreach (var obj in Objects)
            {
                types.Add(obj.GetType());
                var process = obj as ProcessBase;
                if (process != null && process.AdditionalTypes != null)
                    types.AddRange(process.AdditionalTypes);
            }
            types.Add(typeof(ProcessChoice));
            types.Add(typeof(ServerChoice));
            types.AddRange(ParamTypes);
            // Distinct drops the duplicates that arise when a saved object's type is also a loaded
            // plug-in type.
            return types.Distinct().ToArray();
        }

        private Dictionary<int, string> Names(string Table, string IdColumn, string NameColumn)
        {
            var result = new Dictionary<int, string>();
            // Reads the whole table's id and name once, so list readers attach names without a
            // query per row; a repeated id keeps the last name.
            foreach (DataRow row in Select("SELECT " + IdColumn + ", " + NameColumn + " FROM " + Table).Rows)
                result[Int(row[0])] = Str(row[1]);
            return result;
        }

        private static string Name(Dictionary<int, string> Names, int? Id)
        {
            string name;
            // A null id, or one missing from the dictionary such as a deleted process, gives a
            // null name.
            return Id.HasValue && Names.TryGetValue(Id.Value, out name) ? name : null;
        }
        #endregion

        #region Connections
        private ConnectionBase ToConnection(DataRow Row, Type[] Types)
        {
            // conn_id overrides whatever ID the XML carried. A row with empty XML makes connection
            // null here, and the next line then throws; GetConnections records that in Errors.
            var connection = FromXml<ConnectionBase>(Row["conn_xml"], Types);
            connection.ID = Int(Row["conn_id"]);
            return connection;
        }

        public List<ConnectionBase> GetConnections(out List<string> Errors)
        {
            Errors = new List<string>();
            var result = new List<ConnectionBase>();
            var types = KnownTypes();
            foreach (DataRow row in Select("SELECT * FROM Connections ORDER BY conn_id").Rows)
            {
                // A row that fails to load is skipped and reported in Errors with its id and
                // stored type name, so one broken plug-in does not hide the others.
                try { result.Add(ToConnection(row, types)); }
                catch (Exception ex) { Errors.Add(string.Format("Connection {0} ({1}): {2}", row["conn_id"], row["conn_type"], VeltevikUtils.FormatException(ex))); }
            }
            return result;
        }

        public ConnectionBase GetConnectionById(int ConnectionId)
        {
            var rows = Select("SELECT * FROM Connections WHERE conn_id = @conn_id", P("conn_id", ConnectionId)).Rows;
            // Known types are gathered anew on each call; an unknown id returns null.
            return rows.Count == 0 ? null : ToConnection(rows[0], KnownTypes());
        }

        public int GetConnectionsCount()
        {
            return Count("Connections", null);
        }

        public ConnectionBase SaveConnection(ConnectionBase Connection)
        {
            // conn_type holds the full type name beside the XML and appears in GetConnections'
            // error texts; conn_updateddate is refreshed on every save.
            var columns = new[] { P("conn_name", Connection.Name), P("conn_type", Connection.GetType().FullName),
                P("conn_xml", VeltevikUtils.SerializeIntoXml<ConnectionBase>(Connection, KnownTypes(Connection))), P("conn_updateddate", DateTime.Now) };
            // An ID of zero or less means the object is not yet stored. The insert's new id is
            // written back, so saving the same object again updates its row.
            if (Connection.ID <= 0)
                Connection.ID = Insert("Connections", columns);
            else
                Update("Connections", P("conn_id", Connection.ID), columns);
            return Connection;
        }

        public void DeleteConnection(int ConnectionId)
        {
            Execute("DELETE FROM Connections WHERE conn_id = @conn_id", P("conn_id", ConnectionId));
        }

        /// <summary>
        /// Reads the schema of the end system anew (GetConnectionSchema: object name and the XML of its
        /// VeltevikSchemaObject) and stores it with the connection.
        /// </summary>
        public void RefreshConnectionSchema(ConnectionBase Connection)
        {
            // Each value is the XML of one VeltevikSchemaObject. The old list is replaced entirely
            // and kept only inside conn_xml through SaveConnection.
            Connection.SchemaObjects = Connection.GetConnectionSchema().Values.Select(xml => VeltevikUtils.DeserializeFromXml<VeltevikSchemaObject>(xml)).ToList();
            SaveConnection(Connection);
        }

        public VeltevikSchemaObject GetSchemaObject(int ConnectionId, string ObjectName)
        {
            // Loads the connection from the database on each call, compares names ignoring case
            // and returns the first match.
            var connection = GetConnectionById(ConnectionId);
            if (connection == null || connection.SchemaObjects == null)
                return null;
            return connection.SchemaObjects.Find(s => s.Name.ToVeltevikString().ToLower() == ObjectName.ToVeltevikString().ToLower());
        }

        /// <summary>The source connection of the first process that writes to this connection for the client number</summary>
        public ConnectionBase GetSourceConnectionByProcessTarget(int TargetConnectionId, string ClientNumber)
        {
            // Only processes with a source connection count, and the lowest proc_id wins when
            // several match; the client number text is passed as an integer.
            var rows = Select("SELECT proc_sourceid FROM Processes WHERE proc_targetid = @proc_targetid AND proc_clientnumber = @proc_clientnumber AND proc_sourceid IS NOT NULL ORDER BY proc_id",
                P("proc_targetid", TargetConnectionId), P("proc_clientnumber", ClientNumber.ToInt())).Rows;
            return rows.Count == 0 ? null : GetConnectionById(Int(rows[0][0]));
        }
        #endregion

        #region Processes
        private ProcessBase ToProcess(DataRow Row, Type[] Types, bool LoadAssociates, List<ConnectionBase> Connections, bool LoadScheduledActions)
        {
            // proc_id overrides the XML's ID. The connection ids used below come from the XML
            // itself, not from the proc_sourceid and proc_targetid columns.
            var process = FromXml<ProcessBase>(Row["proc_xml"], Types);
            process.ID = Int(Row["proc_id"]);
            if (LoadAssociates)
            {
                // With a preloaded Connections list the lookup happens in memory, and a connection
                // missing from it, for example one that failed to load, leaves Source or Target
                // null. Without the list each connection costs one query.
                if (process.SourceConnectionId.HasValue)
                    process.Source = Connections != null ? Connections.Find(c => c.ID == process.SourceConnectionId) : GetConnectionById(process.SourceConnectionId.Value);
                if (process.TargetConnectionId.HasValue)
                    process.Target = Connections != null ? Connections.Find(c => c.ID == process.TargetConnectionId) : GetConnectionById(process.TargetConnectionId.Value);
            }
            // Costs one COUNT query per process when the flag is set.
            if (LoadScheduledActions)
                process.HasScheduledActions = GetProcessHasScheduledActions(process.ID);
            return process;
        }

        public List<ProcessBase> GetProcesses(out List<string> Warnings, bool loadAssociates = true, bool loadScheduledActions = false)
        {
            Warnings = new List<string>();
            var result = new List<ProcessBase>();
            var types = KnownTypes();
            List<string> errors = null;
            // Connections are read once and shared by all processes; their load errors come first
            // in Warnings.
            var connections = loadAssociates ? GetConnections(out errors) : null;
            if (errors != null)
                Warnings.AddRange(errors);
            foreach (DataRow row in Select("SELECT * FROM Processes ORDER BY proc_id").Rows)
            {
                try { result.Add(ToProcess(row, types, loadAssociates, connections, loadScheduledActions)); }
                catch (Exception ex) { Warnings.Add(string.Format("Process {0} ({1}): {2}", row["proc_id"], row["proc_type"], VeltevikUtils.FormatException(ex))); }
            }
            return result;
        }

        public ProcessBase GetProcessById(int ProcessId, bool loadAssociates = true, List<ConnectionBase> connections = null, bool loadScheduledActions = false)
        {
            var rows = Select("SELECT * FROM Processes WHERE proc_id = @proc_id", P("proc_id", ProcessId)).Rows;
            return rows.Count == 0 ? null : ToProcess(rows[0], KnownTypes(), loadAssociates, connections, loadScheduledActions);
        }

        public ProcessBase SaveProcess(ProcessBase Process)
        {
            // proc_isscheduled and proc_server are copied out of the object so queries can filter
            // without reading XML. proc_server is what GetActionsForServer compares with the
            // server GUID.
            var columns = new[] { P("proc_name", Process.Name), P("proc_type", Process.GetType().FullName),
                P("proc_sourceid", Process.SourceConnectionId), P("proc_targetid", Process.TargetConnectionId),
                P("proc_sourceobject", Process.SourceObject), P("proc_targetobject", Process.TargetObject),
                P("proc_clientnumber", Process.ClientNumber), P("proc_isscheduled", YesOrNull(Process.IsScheduled)),
                P("proc_server", Process.ServerConstraint == null ? null : Process.ServerConstraint.ServerGuid),
                P("proc_xml", VeltevikUtils.SerializeIntoXml<ProcessBase>(Process, KnownTypes(Process))), P("proc_updateddate", DateTime.Now) };
            if (Process.ID <= 0)
                Process.ID = Insert("Processes", columns);
            else
                Update("Processes", P("proc_id", Process.ID), columns);
            return Process;
        }

        public void DeleteProcess(int ProcessId)
        {
            // Only the Processes row is deleted. Its actions, mappings, IntData and ChangedData
            // rows are left to their own delete methods.
            Execute("DELETE FROM Processes WHERE proc_id = @proc_id", P("proc_id", ProcessId));
        }

        public bool GetProcessHasScheduledActions(int ProcessId)
        {
            // True when a pending action with start type Scheduled exists. The enum parameters
            // compare as the names P writes, for example "Pending".
            return Count("Actions", "act_procid = @act_procid AND act_status = @act_status AND act_starttype = @act_starttype",
                P("act_procid", ProcessId), P("act_status", ActionStatus.Pending), P("act_starttype", ActionStartTypes.Scheduled)) > 0;
        }

        private static VeltevikProcessInfo ToProcessInfo(DataRow Row)
        {
            // Builds a light view from plain columns without deserializing proc_xml, so it works
            // even when a process's plug-in type cannot be loaded; a NULL client number reads as
            // 0.
            return new VeltevikProcessInfo()
            {
                ID = Int(Row["proc_id"]),
                Name = Str(Row["proc_name"]),
                ClientNumber = Int(Row["proc_clientnumber"]),
                SourceConnectionId = IntOrNull(Row["proc_sourceid"]),
                TargetConnectionId = IntOrNull(Row["proc_targetid"]),
                SourceObject = Str(Row["proc_sourceobject"]),
                TargetObject = Str(Row["proc_targetobject"])
            };
        }

        private List<VeltevikProcessInfo> ProcessInfos(string WhereClause, params VeltevikColumn[] Params)
        {
            var result = new List<VeltevikProcessInfo>();
            foreach (DataRow row in Select("SELECT proc_id, proc_name, proc_clientnumber, proc_sourceid, proc_targetid, proc_sourceobject, proc_targetobject FROM Processes"
                + Where(WhereClause) + " ORDER BY proc_id", Params).Rows)
                result.Add(ToProcessInfo(row));
            return result;
        }

        public VeltevikProcessInfo GetProcessInfo(int ProcessId)
        {
            // FirstOrDefault gives null for an unknown id.
            return ProcessInfos("proc_id = @proc_id", P("proc_id", ProcessId)).FirstOrDefault();
        }

        /// <summary>The processes of the same client that run the other way between the same two connections</summary>
        public List<VeltevikProcessInfo> GetProcessInfoComplementary(int ProcessId)
        {
            var process = GetProcessInfo(ProcessId);
            if (process == null)
                return new List<VeltevikProcessInfo>();
            // Swaps source and target. If process 5 runs from connection 1 to 2 for client 7, a
            // process running from 2 to 1 for client 7 is complementary; process 5 itself is
            // excluded by id.
            return ProcessInfos("proc_sourceid = @proc_sourceid AND proc_targetid = @proc_targetid AND proc_clientnumber = @proc_clientnumber AND proc_id <> @proc_id",
                P("proc_sourceid", process.TargetConnectionId), P("proc_targetid", process.SourceConnectionId), P("proc_clientnumber", process.ClientNumber), P("proc_id", ProcessId));
        }

        /// <summary>The other processes of the same client that run the same way between the same two connections</summary>
        public List<VeltevikProcessInfo> GetProcessInfoParallel(int ProcessId)
        {
            var process = GetProcessInfo(ProcessId);
            if (process == null)
                return new List<VeltevikProcessInfo>();
            // Same direction and client: a second process from connection 1 to 2 for client 7 is
            // parallel to process 5, and process 5 itself is excluded.
            return ProcessInfos("proc_sourceid = @proc_sourceid AND proc_targetid = @proc_targetid AND proc_clientnumber = @proc_clientnumber AND proc_id <> @proc_id",
                P("proc_sourceid", process.SourceConnectionId), P("proc_targetid", process.TargetConnectionId), P("proc_clientnumber", process.ClientNumber), P("proc_id", ProcessId));
        }

        /// <summary>Whether the process or one that shares its mappings (complementary, parallel) has an action in progress</summary>
        public bool ProcessOrRelatedIsRunning(int ProcessId)
        {
            // The process itself plus its complementary and parallel processes. A repeated id in
            // the IN list does no harm.
            var ids = new List<int>() { ProcessId };
            ids.AddRange(GetProcessInfoComplementary(ProcessId).Select(p => p.ID));
            ids.AddRange(GetProcessInfoParallel(ProcessId).Select(p => p.ID));
            var ps = new List<VeltevikColumn>() { P("act_status", ActionStatus.InProgress) };
            // ps already holds act_status, and In appends @act_procid0, @act_procid1 and so on
            // after it.
            string where = "act_status = @act_status AND " + In("act_procid", ids, ps);
            return Count("Actions", where, ps.ToArray()) > 0;
        }

        /// <summary>Queues the next scheduled action for every scheduled process that has none waiting</summary>
        public void ReactivateSchedulingEnabledProcesses()
        {
            List<string> warnings;
            // Loads processes without connections, since only the schedule is needed. A pending
            // action of any start type blocks a new scheduled one.
            foreach (var process in GetProcesses(out warnings, false).FindAll(p => p.IsScheduled && p.ProcessSchedule != null))
            {
                if (Count("Actions", "act_procid = @act_procid AND act_status = @act_status", P("act_procid", process.ID), P("act_status", ActionStatus.Pending)) > 0)
                    continue;
                // A null next date queues nothing for that process.
                DateTime? next = process.GetNextScheduleDate();
                if (next.HasValue)
                    SaveAction(new VeltevikAction() { ProcessId = process.ID, StartType = ActionStartTypes.Scheduled, Status = ActionStatus.Pending, ExecuteDate = next.Value });
            }
        }
        #endregion

        #region Actions
        private List<VeltevikAction> ToActions(DataTable Data)
        {
            var result = new List<VeltevikAction>();
            // Empty input returns at once, sparing the two name lookups.
            if (Data.Rows.Count == 0)
                return result;
            // Process and server names are read once per call and looked up per row.
            var processes = Names("Processes", "proc_id", "proc_name");
            var servers = ServerNames();
            foreach (DataRow row in Data.Rows)
            {
                // The XML supplies the action's params, and a row without XML still gives an
                // action. The columns then overwrite id, process, status, start type and server,
                // so values changed directly in those columns win over the XML.
                var action = FromXml<VeltevikAction>(row["act_xml"], ParamTypes) ?? new VeltevikAction();
                action.ID = Int(row["act_id"]);
                action.ProcessId = Int(row["act_procid"]);
                action.Status = EnumValue(row["act_status"], action.Status);
                action.StartType = EnumValue(row["act_starttype"], action.StartType);
                action.ServerGuid = Str(row["act_server"]);
                action.ProcessName = Name(processes, action.ProcessId);
                // ServerName stays null when the action has no server or its GUID has no
                // ServerInfo row.
                action.ServerName = action.ServerGuid == null || !servers.ContainsKey(action.ServerGuid) ? null : servers[action.ServerGuid];
                result.Add(action);
            }
            return result;
        }

        public VeltevikAction SaveAction(VeltevikAction Action)
        {
            // Status and start type go in as enum names. An empty ServerGuid is stored as NULL,
            // which the claim queries treat as free, and dates before 1753, DateTime.MinValue
            // included, become NULL.
            var columns = new[] { P("act_procid", Action.ProcessId), P("act_status", Action.Status), P("act_starttype", Action.StartType),
                P("act_datetime", Action.ExecuteDate), P("act_createddate", Action.CreatedDate), P("act_finishdate", Action.FinishDate),
                P("act_server", string.IsNullOrEmpty(Action.ServerGuid) ? null : Action.ServerGuid), P("act_xml", VeltevikUtils.SerializeIntoXml<VeltevikAction>(Action, ParamTypes)) };
            if (Action.ID <= 0)
                Action.ID = Insert("Actions", columns);
            else
                Update("Actions", P("act_id", Action.ID), columns);
            return Action;
        }

        public VeltevikAction GetActionsById(int ActionId)
        {
            // Returns null when no row has that id.
            return ToActions(Select("SELECT * FROM Actions WHERE act_id = @act_id", P("act_id", ActionId))).FirstOrDefault();
        }

        public List<VeltevikAction> GetActions(string WhereClause, int? MaxCount = null, int? StartIndex = null, string orderBy = null)
        {
            // WhereClause and orderBy become part of the SQL text as given; without orderBy the
            // actions come by act_id.
            return ToActions(Page("Actions", WhereClause, string.IsNullOrEmpty(orderBy) ? "act_id" : orderBy, MaxCount, StartIndex));
        }

        public int GetActionsCount(string WhereClause)
        {
            return Count("Actions", WhereClause);
        }

        /// <summary>
        /// Takes up to MaxCount waiting actions that are due and free for this server (no server, this
        /// server; the process's server constraint allows it): each is marked with the server GUID.
        /// </summary>
        public List<VeltevikAction> GetActionsForServer(string ServerGuid, int MaxCount)
        {
            lock (takeLock)
            {
                var result = new List<VeltevikAction>();
                // An action is free when it has no server yet or already belongs to this one. The
                // same text guards the UPDATE below, so a claim succeeds only while that still
                // holds.
                string free = "(act_server IS NULL OR act_server = '' OR act_server = @act_server)";
                // Selects due pending actions, oldest execute date first with ties by id, up to
                // MaxCount, whose process has no server constraint or names this server.
                foreach (var action in ToActions(Page("Actions", "act_status = @act_status AND act_datetime <= @now AND " + free
                    + " AND act_procid IN (SELECT proc_id FROM Processes WHERE proc_server IS NULL OR proc_server = '' OR proc_server = @act_server)",
                    "act_datetime, act_id", MaxCount, 0, P("act_status", ActionStatus.Pending), P("now", DateTime.Now), P("act_server", ServerGuid))))
                {
                    // Exactly one updated row means this server now owns the action. Zero means
                    // another server claimed it between the read and the update, so the action is
                    // skipped. A pending action this server already owns passes again and is
                    // returned again, since its status is not changed here.
                    if (Execute("UPDATE Actions SET act_server = @act_server WHERE act_id = @act_id AND " + free, P("act_server", ServerGuid), P("act_id", action.ID)) == 1)
                    {
                        action.ServerGuid = ServerGuid;
                        result.Add(action);
                    }
                }
                return result;
            }
        }

        /// <summary>fromDate/toDate: created date; minDateTime/maxDateTime: execute date (act_datetime)</summary>
        public int DeleteAction(int? processId = null, int? actionId = null, ActionStatus? status = null, ActionStartTypes? startType = null,
            DateTime? fromDate = null, DateTime? toDate = null, DateTime? minDateTime = null, DateTime? maxDateTime = null, string whereClause = "")
        {
            var ps = new List<VeltevikColumn>();
            // Each non-null argument adds one condition. processId 4 with status Pending gives
            // "(act_procid = @f0) AND act_status = @f1" with @f1 = "Pending". Each date pair
            // bounds both ends inclusively.
            string where = Filters(ps, "act_procid", processId, "act_id", actionId, "act_status", status, "act_starttype", startType,
                "act_createddate >=", fromDate, "act_createddate <=", toDate, "act_datetime >=", minDateTime, "act_datetime <=", maxDateTime);
            // The caller's clause is parenthesized before joining. With no filter and no clause
            // the DELETE has no WHERE and removes every action.
            if (!string.IsNullOrEmpty(whereClause))
                where = And(where, "(" + whereClause + ")");
            return Execute("DELETE FROM Actions" + Where(where), ps.ToArray());
        }

        /// <summary>Pairs of "column [operator]" and value: each value that is not null becomes "column operator @pN"</summary>
        private static string Filters(List<VeltevikColumn> Params, params object[] Pairs)
        {
            string where = "";
            // Pairs must alternate name and value, so an odd count throws at the last index. A
            // null value is skipped without using up a parameter number.
            for (int i = 0; i < Pairs.Length; i += 2)
            {
                if (Pairs[i + 1] == null)
                    continue;
                // Text after the space is the operator, so "act_createddate >=" gives column
                // act_createddate with >=; a bare column name uses =.
                string[] parts = ((string)Pairs[i]).Split(' ');
                // Numbering continues from the list's current size, so the names stay distinct
                // from one another even across several Filters calls on the same list.
                string name = "f" + Params.Count;
                Params.Add(P(name, Pairs[i + 1]));
                where = And(where, parts[0] + " " + (parts.Length > 1 ? parts[1] : "=") + " @" + name);
            }
            return where;
        }
        #endregion

        #region Data services
        private DataServiceBase ToDataService(DataRow Row, Type[] Types, bool LoadAssociates, List<ConnectionBase> Connections, bool LoadScheduledActions)
        {
            // Unlike processes, the connection ids come from the dase_sourceid and dase_targetid
            // columns and override the XML; a NULL there reads as 0.
            var service = FromXml<DataServiceBase>(Row["dase_xml"], Types);
            service.ID = Int(Row["dase_id"]);
            service.SourceConnectionId = Int(Row["dase_sourceid"]);
            service.TargetConnectionId = Int(Row["dase_targetid"]);
            if (LoadAssociates)
            {
                // A connection absent from the list or from the database leaves Source or Target
                // null.
                service.Source = Connections != null ? Connections.Find(c => c.ID == service.SourceConnectionId) : GetConnectionById(service.SourceConnectionId);
                service.Target = Connections != null ? Connections.Find(c => c.ID == service.TargetConnectionId) : GetConnectionById(service.TargetConnectionId);
            }
            if (LoadScheduledActions)
                service.HasScheduledActions = GetDataServiceHasScheduledActions(service.ID);
            return service;
        }

        private List<DataServiceBase> DataServices(out List<string> Warnings, bool LoadAssociates, bool LoadScheduledActions, string WhereClause, params VeltevikColumn[] Params)
        {
            Warnings = new List<string>();
            var result = new List<DataServiceBase>();
            var types = KnownTypes();
            List<string> errors = null;
            // Connections are read once per call, and only when associates are wanted.
            var connections = LoadAssociates ? GetConnections(out errors) : null;
            if (errors != null)
                Warnings.AddRange(errors);
            // WhereClause is filled from Params. A failing row lands in Warnings, as for
            // processes.
            foreach (DataRow row in Select("SELECT * FROM DataService" + Where(WhereClause) + " ORDER BY dase_id", Params).Rows)
            {
                try { result.Add(ToDataService(row, types, LoadAssociates, connections, LoadScheduledActions)); }
                catch (Exception ex) { Warnings.Add(string.Format("Data service {0} ({1}): {2}", row["dase_id"], row["dase_type"], VeltevikUtils.FormatException(ex))); }
            }
            return result;
        }

        public List<DataServiceBase> GetDataServices(out List<string> Warnings, bool loadAssociates = true, bool loadScheduledActions = false)
        {
            return DataServices(out Warnings, loadAssociates, loadScheduledActions, null);
        }

        /// <summary>The visible data services on a target object of a connection that the permission groups (",a,b,") allow</summary>
        public List<DataServiceBase> GetDataServices(out List<string> Warnings, int targetConnectionId, string targetId, string targetObject, string PermissionGroups)
        {
            // Loads the target connection's services without associates, then filters in memory. A
            // service must be visible, have the same target object ignoring case, and either no
            // permission group or one found in PermissionGroups. With ",sales,admin," a service in
            // group "Admin" passes, because both sides are lowered and the name is searched with
            // its surrounding commas, so "min" does not match.
            return DataServices(out Warnings, false, false, "dase_targetid = @dase_targetid", P("dase_targetid", targetConnectionId))
                .FindAll(s => s.Visible && s.TargetObject.ToVeltevikString().ToLower() == targetObject.ToVeltevikString().ToLower()
                    && (string.IsNullOrEmpty(s.PermissionGroup) || PermissionGroups.ToVeltevikString().ToLower().Contains("," + s.PermissionGroup.ToLower() + ",")));
        }

        public List<VeltevikDataServiceInfo> GetDataServiceInfos(out List<string> Warnings, int targetConnectionId, string targetId, string targetObject, string PermissionGroups)
        {
            // Each service that passed the filter becomes its info object through GetServiceInfo;
            // warnings come from the same load.
            return GetDataServices(out Warnings, targetConnectionId, targetId, targetObject, PermissionGroups).Select(s => s.GetServiceInfo()).ToList();
        }

        public DataServiceBase GetDataServiceById(int ServiceId, bool loadAssociates = true, List<ConnectionBase> connections = null, bool loadScheduledActions = false)
        {
            var rows = Select("SELECT * FROM DataService WHERE dase_id = @dase_id", P("dase_id", ServiceId)).Rows;
            return rows.Count == 0 ? null : ToDataService(rows[0], KnownTypes(), loadAssociates, connections, loadScheduledActions);
        }

        public VeltevikDataServiceInfo GetDataServiceInfo(int ServiceId)
        {
            // Loads without connections; an unknown id gives null.
            var service = GetDataServiceById(ServiceId, false);
            return service == null ? null : service.GetServiceInfo();
        }

        public bool GetDataServiceHasScheduledActions(int ServiceId)
        {
            // Same rule as for processes, applied to the DataServiceQueue table.
            return Count("DataServiceQueue", "dasq_daseid = @dasq_daseid AND dasq_status = @dasq_status AND dasq_starttype = @dasq_starttype",
                P("dasq_daseid", ServiceId), P("dasq_status", ServiceActionStatus.Pending), P("dasq_starttype", ServiceActionStartTypes.Scheduled)) > 0;
        }

        public DataServiceBase SaveDataService(DataServiceBase DataService)
        {
            // dase_procid is taken from the attached Process object and is NULL when none is
            // attached. dase_server feeds the claim query of GetServiceActionsForServer.
            var columns = new[] { P("dase_name", DataService.Name), P("dase_type", DataService.GetType().FullName),
                P("dase_procid", DataService.Process == null ? (int?)null : DataService.Process.ID),
                P("dase_sourceid", DataService.SourceConnectionId), P("dase_targetid", DataService.TargetConnectionId),
                P("dase_targetobject", DataService.TargetObject), P("dase_isscheduled", YesOrNull(DataService.IsScheduled)),
                P("dase_server", DataService.ServerConstraint == null ? null : DataService.ServerConstraint.ServerGuid),
                P("dase_xml", VeltevikUtils.SerializeIntoXml<DataServiceBase>(DataService, KnownTypes(DataService))), P("dase_updateddate", DateTime.Now) };
            if (DataService.ID <= 0)
                DataService.ID = Insert("DataService", columns);
            else
                Update("DataService", P("dase_id", DataService.ID), columns);
            return DataService;
        }

        public void DeleteDataService(int ServiceId)
        {
            // Stored rows are removed before the service row, so no ServiceData row is left for a
            // missing service.
            ClearDataService(ServiceId);
            Execute("DELETE FROM DataService WHERE dase_id = @dase_id", P("dase_id", ServiceId));
        }

        /// <summary>Removes all stored data of the data service</summary>
        public void ClearDataService(int ServiceId)
        {
            Execute("DELETE FROM ServiceData WHERE seda_daseid = @seda_daseid", P("seda_daseid", ServiceId));
        }

        public bool DataServiceIsRunning(int ServiceId)
        {
            // Any queue entry in progress counts, whichever server runs it.
            return Count("DataServiceQueue", "dasq_daseid = @dasq_daseid AND dasq_status = @dasq_status",
                P("dasq_daseid", ServiceId), P("dasq_status", ServiceActionStatus.InProgress)) > 0;
        }

        /// <summary>Queues the next scheduled run for every scheduled data service that has none waiting</summary>
        public void ReactivateSchedulingEnabledServices()
        {
            List<string> warnings;
            // Mirrors ReactivateSchedulingEnabledProcesses: any pending queue entry blocks a new
            // scheduled run, and a null next date queues nothing.
            foreach (var service in GetDataServices(out warnings, false).FindAll(s => s.IsScheduled && s.ServiceSchedule != null))
            {
                if (Count("DataServiceQueue", "dasq_daseid = @dasq_daseid AND dasq_status = @dasq_status", P("dasq_daseid", service.ID), P("dasq_status", ServiceActionStatus.Pending)) > 0)
                    continue;
                DateTime? next = service.GetNextScheduleDate();
                if (next.HasValue)
                    SaveServiceAction(new VeltevikServiceAction() { DataServiceId = service.ID, StartType = ServiceActionStartTypes.Scheduled, Status = ServiceActionStatus.Pending, ExecuteDate = next.Value });
            }
        }
        #endregion

        #region Service actions
        private List<VeltevikServiceAction> ToServiceActions(DataTable Data)
        {
            var result = new List<VeltevikServiceAction>();
            if (Data.Rows.Count == 0)
                return result;
            // Service and server names are read once per call. As with actions, the columns
            // override the XML's id, service, status, start type and server.
            var services = Names("DataService", "dase_id", "dase_name");
            var servers = ServerNames();
            foreach (DataRow row in Data.Rows)
            {
                var action = FromXml<VeltevikServiceAction>(row["dasq_xml"], ParamTypes) ?? new VeltevikServiceAction();
                action.ID = Int(row["dasq_id"]);
                action.DataServiceId = Int(row["dasq_daseid"]);
                action.Status = EnumValue(row["dasq_status"], action.Status);
                action.StartType = EnumValue(row["dasq_starttype"], action.StartType);
                action.ServerGuid = Str(row["dasq_server"]);
                action.ServiceName = Name(services, action.DataServiceId);
                action.ServerName = action.ServerGuid == null || !servers.ContainsKey(action.ServerGuid) ? null : servers[action.ServerGuid];
                result.Add(action);
            }
            return result;
        }

        public VeltevikServiceAction SaveServiceAction(VeltevikServiceAction Action)
        {
            // Stored like actions: enum names, NULL for an empty server GUID and NULL for dates
            // before 1753.
            var columns = new[] { P("dasq_daseid", Action.DataServiceId), P("dasq_status", Action.Status), P("dasq_starttype", Action.StartType),
                P("dasq_datetime", Action.ExecuteDate), P("dasq_createddate", Action.CreatedDate), P("dasq_finishdate", Action.FinishDate),
                P("dasq_server", string.IsNullOrEmpty(Action.ServerGuid) ? null : Action.ServerGuid), P("dasq_xml", VeltevikUtils.SerializeIntoXml<VeltevikServiceAction>(Action, ParamTypes)) };
            if (Action.ID <= 0)
                Action.ID = Insert("DataServiceQueue", columns);
            else
                Update("DataServiceQueue", P("dasq_id", Action.ID), columns);
            return Action;
        }

        public VeltevikServiceAction GetServiceActionsById(int ServiceActionId)
        {
            return ToServiceActions(Select("SELECT * FROM DataServiceQueue WHERE dasq_id = @dasq_id", P("dasq_id", ServiceActionId))).FirstOrDefault();
        }

        public List<VeltevikServiceAction> GetServiceActions(string WhereClause, int? MaxCount = null, int? StartIndex = null, string orderBy = null)
        {
            return ToServiceActions(Page("DataServiceQueue", WhereClause, string.IsNullOrEmpty(orderBy) ? "dasq_id" : orderBy, MaxCount, StartIndex));
        }

        public int GetServiceActionsCount(string WhereClause)
        {
            return Count("DataServiceQueue", WhereClause);
        }

        /// <summary>Takes up to MaxCount waiting, due service actions that are free for this server, as GetActionsForServer</summary>
        public List<VeltevikServiceAction> GetServiceActionsForServer(string ServerGuid, int MaxCount)
        {
            lock (takeLock)
            {
                var result = new List<VeltevikServiceAction>();
                // Free means no server yet or this server; the same condition guards the UPDATE
                // below.
                string free = "(dasq_server IS NULL OR dasq_server = '' OR dasq_server = @dasq_server)";
                foreach (var action in ToServiceActions(Page("DataServiceQueue", "dasq_status = @dasq_status AND dasq_datetime <= @now AND " + free
                    + " AND dasq_daseid IN (SELECT dase_id FROM DataService WHERE dase_server IS NULL OR dase_server = '' OR dase_server = @dasq_server)",
                    "dasq_datetime, dasq_id", MaxCount, 0, P("dasq_status", ServiceActionStatus.Pending), P("now", DateTime.Now), P("dasq_server", ServerGuid))))
                {
                    // Only an update of exactly one row counts as a claim, so an entry another
                    // server took in the meantime is skipped. Pending entries this server already
                    // owns are returned again.
                    if (Execute("UPDATE DataServiceQueue SET dasq_server = @dasq_server WHERE dasq_id = @dasq_id AND " + free, P("dasq_server", ServerGuid), P("dasq_id", action.ID)) == 1)
                    {
                        action.ServerGuid = ServerGuid;
                        result.Add(action);
                    }
                }
                return result;
            }
        }

        /// <summary>fromDate/toDate: created date; minDateTime/maxDateTime: execute date (dasq_datetime)</summary>
        public int DeleteServiceAction(int? serviceId = null, int? serviceActionId = null, ServiceActionStatus? status = null, ServiceActionStartTypes? startType = null,
            DateTime? fromDate = null, DateTime? toDate = null, DateTime? minDateTime = null, DateTime? maxDateTime = null, string whereClause = "")
        {
            var ps = new List<VeltevikColumn>();
            // Built like DeleteAction's filter; without any filter or clause every queue entry is
            // deleted.
            string where = Filters(ps, "dasq_daseid", serviceId, "dasq_id", serviceActionId, "dasq_status", status, "dasq_starttype", startType,
                "dasq_createddate >=", fromDate, "dasq_createddate <=", toDate, "dasq_datetime >=", minDateTime, "dasq_datetime <=", maxDateTime);
            if (!string.IsNullOrEmpty(whereClause))
                where = And(where, "(" + whereClause + ")");
            return Execute("DELETE FROM DataServiceQueue" + Where(where), ps.ToArray());
        }
        #endregion

        #region Service data
        /// <summary>Stores the rows (and heading row) that the data service read for one mapping, replacing the mapping's former rows</summary>
        public void SaveServiceData(int ServiceId, int MappingId, VeltevikQueryResult Data)
        {
            // Replacement is per mapping: the service's other mappings keep their rows.
            Execute("DELETE FROM ServiceData WHERE seda_daseid = @seda_daseid AND seda_mappingid = @seda_mappingid", P("seda_daseid", ServiceId), P("seda_mappingid", MappingId));
            var rows = new List<KeyValuePair<VeltevikRow, string>>();
            // The heading row is stored first and flagged "Y". A result with HasHeadingRow set but
            // no HeadingRow stores data rows only.
            if (Data.HasHeadingRow && Data.HeadingRow != null)
                rows.Add(new KeyValuePair<VeltevikRow, string>(Data.HeadingRow, "Y"));
            rows.AddRange(Data.Rows.Select(r => new KeyValuePair<VeltevikRow, string>(r, null)));
            foreach (var row in rows)
            {
                // The checksum is the MD5 of exactly the stored XML, so equal rows give equal
                // checksums. Each row is a separate insert, so a failure midway leaves the earlier
                // rows stored after the delete above.
                string xml = VeltevikUtils.SerializeIntoXml<VeltevikRow>(row.Key);
                Insert("ServiceData", P("seda_daseid", ServiceId), P("seda_mappingid", MappingId), P("seda_datetime", DateTime.Now),
                    P("seda_isheading", row.Value), P("seda_checksum", VeltevikUtils.GetMD5Hash(xml)), P("seda_xml", xml));
            }
        }

        /// <summary>Marks all stored rows of the data service as old; a run stores its rows anew and then deletes the old ones</summary>
        public void DeactiveServiceData(int ServiceId)
        {
            Execute("UPDATE ServiceData SET seda_deleted = 1 WHERE seda_daseid = @seda_daseid", P("seda_daseid", ServiceId));
        }

        public void DeleteInactiveServiceData(int ServiceId)
        {
            // Removes only rows whose seda_deleted is 1.
            Execute("DELETE FROM ServiceData WHERE seda_daseid = @seda_daseid AND seda_deleted = 1", P("seda_daseid", ServiceId));
        }

        /// <summary>Runs the statements of VeltevikUtils.GetServiceXml*Statement: the column Row holds one VeltevikRow</summary>
        public VeltevikQueryResult GetServiceDataByQuery(string Statement, string CountStatement)
        {
            var result = new VeltevikQueryResult() { QueryDate = DateTime.Now };
            // Each result row is read from the column named Row.
            foreach (DataRow row in Select(Statement).Rows)
                result.Rows.Add(FromXml<VeltevikRow>(row["Row"]));
            // TotalRowCount is the first cell of CountStatement's result or, without a count
            // statement, the number of rows returned.
            result.TotalRowCount = string.IsNullOrEmpty(CountStatement) ? result.Rows.Count : Int(Select(CountStatement).Rows[0][0]);
            return result;
        }

        public VeltevikRow GetServiceDataHeading(string Statement)
        {
            var rows = Select(Statement).Rows;
            // Only the first row counts; the result is null when the statement returns none.
            return rows.Count == 0 ? null : FromXml<VeltevikRow>(rows[0]["Row"]);
        }
        #endregion

        #region Data mappings
        private List<VeltevikDataMapping> ToMappings(DataTable Data)
        {
            var result = new List<VeltevikDataMapping>();
            if (Data.Rows.Count == 0)
                return result;
            var processes = Names("Processes", "proc_id", "proc_name");
            foreach (DataRow row in Data.Rows)
            {
                // The columns override the XML for id, process, record ids, description, last sync
                // date and deleted flag.
                var mapping = FromXml<VeltevikDataMapping>(row["map_xml"], ParamTypes) ?? new VeltevikDataMapping();
                mapping.ID = Int(row["map_id"]);
                mapping.ProcessId = Int(row["map_procid"]);
                mapping.SourceRecordId = Str(row["map_sourceid"]);
                mapping.TargetRecordId = Str(row["map_targetid"]);
                mapping.Description = Str(row["map_description"]);
                // NULL reads as DateTime.MinValue, the value SaveDataMapping writes as NULL.
                mapping.LastSyncDate = Date(row["map_lastsyncdate"]);
                mapping.TargetIsDeleted = Str(row["map_isdeleted"]) == "Y";
                mapping.ProcessName = Name(processes, mapping.ProcessId);
                result.Add(mapping);
            }
            return result;
        }

        public VeltevikDataMapping SaveDataMapping(VeltevikDataMapping Mapping)
        {
            // map_isdeleted is "Y" or NULL, and a LastSyncDate of DateTime.MinValue goes in as
            // NULL.
            var columns = new[] { P("map_procid", Mapping.ProcessId), P("map_sourceid", Mapping.SourceRecordId), P("map_targetid", Mapping.TargetRecordId),
                P("map_description", Mapping.Description), P("map_lastsyncdate", Mapping.LastSyncDate), P("map_isdeleted", YesOrNull(Mapping.TargetIsDeleted)),
                P("map_xml", VeltevikUtils.SerializeIntoXml<VeltevikDataMapping>(Mapping, ParamTypes)), P("map_updateddate", DateTime.Now) };
            if (Mapping.ID <= 0)
                Mapping.ID = Insert("DataMapping", columns);
            else
                Update("DataMapping", P("map_id", Mapping.ID), columns);
            return Mapping;
        }

        public List<VeltevikDataMapping> GetDataMapping(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null)
        {
            // orderBy comes before MaxCount here, unlike in GetActions; the default order is
            // map_id.
            return ToMappings(Page("DataMapping", WhereClause, string.IsNullOrEmpty(orderBy) ? "map_id" : orderBy, MaxCount, StartIndex));
        }

        public int GetDataMappingCount(string WhereClause)
        {
            return Count("DataMapping", WhereClause);
        }

        private List<VeltevikDataMapping> Mappings(string WhereClause, params VeltevikColumn[] Params)
        {
            // Parameterized counterpart of GetDataMapping, always ordered by map_id, so each
            // lookup below returns the lowest map_id when several rows match.
            return ToMappings(Select("SELECT * FROM DataMapping" + Where(WhereClause) + " ORDER BY map_id", Params));
        }

        public VeltevikDataMapping GetDataMappingById(int MappingId)
        {
            return Mappings("map_id = @map_id", P("map_id", MappingId)).FirstOrDefault();
        }

        public VeltevikDataMapping GetDataMappingBySourceId(int ProcessId, string SourceRecordId)
        {
            return Mappings("map_procid = @map_procid AND map_sourceid = @map_sourceid", P("map_procid", ProcessId), P("map_sourceid", SourceRecordId)).FirstOrDefault();
        }

        public VeltevikDataMapping GetDataMappingByTargetId(int ProcessId, string TargetRecordId)
        {
            return Mappings("map_procid = @map_procid AND map_targetid = @map_targetid", P("map_procid", ProcessId), P("map_targetid", TargetRecordId)).FirstOrDefault();
        }

        /// <summary>
        /// The mappings of the complementary processes (optionally only those reading SourceObject) whose
        /// target is this process's source record.
        /// </summary>
        public List<VeltevikDataMapping> GetDataMappingComplementaryBySourceId(int ProcessId, string SourceRecordId, string SourceObject = null)
        {
            // When SourceObject is given, a complementary process counts only if its source object
            // equals it ignoring case.
            var processes = GetProcessInfoComplementary(ProcessId).FindAll(p => SourceObject == null || p.SourceObject.ToVeltevikString().ToLower() == SourceObject.ToLower());
            var ps = new List<VeltevikColumn>() { P("map_targetid", SourceRecordId) };
            // A complementary process targets this process's source, so its map_targetid holds the
            // same record id. With no complementary process, In gives "1 = 2" and the list is
            // empty.
            return Mappings(In("map_procid", processes.Select(p => p.ID), ps) + " AND map_targetid = @map_targetid", ps.ToArray());
        }

        public List<VeltevikDataMapping> GetDataMappingParallelBySourceId(int ProcessId, string SourceRecordId)
        {
            var ps = new List<VeltevikColumn>() { P("map_sourceid", SourceRecordId) };
            // Parallel processes read the same source records, so their mappings are matched on
            // map_sourceid.
            return Mappings(In("map_procid", GetProcessInfoParallel(ProcessId).Select(p => p.ID), ps) + " AND map_sourceid = @map_sourceid", ps.ToArray());
        }

        public List<VeltevikDataMapping> GetDataMappingParallelByTargetId(int ProcessId, string TargetRecordId)
        {
            var ps = new List<VeltevikColumn>() { P("map_targetid", TargetRecordId) };
            return Mappings(In("map_procid", GetProcessInfoParallel(ProcessId).Select(p => p.ID), ps) + " AND map_targetid = @map_targetid", ps.ToArray());
        }

        public void DeleteDataMapping(int MappingId)
        {
            Execute("DELETE FROM DataMapping WHERE map_id = @map_id", P("map_id", MappingId));
        }

        public void DeleteDataMappingsByProcessId(int ProcessId)
        {
            Execute("DELETE FROM DataMapping WHERE map_procid = @map_procid", P("map_procid", ProcessId));
        }

        public void SetDeletedDataMapping(int MappingId, bool IsDeleted)
        {
            // Only the column changes; ToMappings reads the deleted flag from the column, so the
            // stale XML value does not matter.
            Execute("UPDATE DataMapping SET map_isdeleted = @map_isdeleted WHERE map_id = @map_id", P("map_isdeleted", YesOrNull(IsDeleted)), P("map_id", MappingId));
        }

        /// <summary>Forgets the sync state of the process's mappings, so the next run takes every record again</summary>
        public void ResetDataMappingsByProcessId(int ProcessId)
        {
            // Each mapping is saved on its own. LastSyncDate MinValue is stored as NULL and reads
            // back as MinValue.
            foreach (var mapping in Mappings("map_procid = @map_procid", P("map_procid", ProcessId)))
            {
                mapping.LastSyncDate = DateTime.MinValue;
                mapping.LastSynchInfo = new List<VeltevikParam>();
                SaveDataMapping(mapping);
            }
        }
        #endregion

        #region IntData
        private List<VeltevikIntData> ToIntData(DataTable Data)
        {
            var result = new List<VeltevikIntData>();
            // Caches mappings per id within one call, so rows of the same mapping cost one lookup.
            // A missing mapping is cached as null and leaves DataMapping and ProcessName null.
            var mappings = new Dictionary<int, VeltevikDataMapping>();
            foreach (DataRow row in Data.Rows)
            {
                int mappingId = Int(row["data_mappingid"]);
                if (!mappings.ContainsKey(mappingId))
                    mappings[mappingId] = GetDataMappingById(mappingId);
                result.Add(new VeltevikIntData()
                {
                    ID = Int(row["data_id"]),
                    CreatedDate = Date(row["data_datetime"]),
                    IsProtected = Str(row["data_protect"]) == "Y",
                    Object = FromXml<VeltevikObject>(row["data_xml"]),
                    DataMapping = mappings[mappingId],
                    ProcessName = mappings[mappingId] == null ? null : mappings[mappingId].ProcessName
                });
            }
            return result;
        }

        /// <summary>Keeps a copy of the target record before it is written (for the change log and the rollback)</summary>
        public VeltevikIntData SaveIntData(VeltevikObject DataObject, VeltevikDataMapping Mapping)
        {
            var data = new VeltevikIntData() { CreatedDate = DateTime.Now, Object = DataObject, DataMapping = Mapping };
            // A null Mapping stores NULL as data_mappingid; the object is serialized without extra
            // types.
            data.ID = Insert("IntData", P("data_mappingid", Mapping == null ? (int?)null : Mapping.ID), P("data_datetime", data.CreatedDate),
                P("data_xml", VeltevikUtils.SerializeIntoXml<VeltevikObject>(DataObject)));
            return data;
        }

        public List<VeltevikIntData> GetIntData(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null)
        {
            return ToIntData(Page("IntData", WhereClause, string.IsNullOrEmpty(orderBy) ? "data_id" : orderBy, MaxCount, StartIndex));
        }

        public int GetIntDataCount(string WhereClause)
        {
            return Count("IntData", WhereClause);
        }

        private List<VeltevikIntData> IntData(string WhereClause, DateTime? MinCreatedDate, params VeltevikColumn[] Params)
        {
            var ps = Params.ToList();
            // The date filter is joined with And, so it only narrows the caller's condition.
            // Results come newest first, and ties go to the higher id first.
            if (MinCreatedDate.HasValue)
            {
                WhereClause = And(WhereClause, "data_datetime >= @data_datetime");
                ps.Add(P("data_datetime", MinCreatedDate.Value));
            }
            return ToIntData(Select("SELECT * FROM IntData" + Where(WhereClause) + " ORDER BY data_datetime DESC, data_id DESC", ps.ToArray()));
        }

        public List<VeltevikIntData> GetIntDataByMappingId(int MappingId, DateTime? MinCreatedDate = null)
        {
            return IntData("data_mappingid = @data_mappingid", MinCreatedDate, P("data_mappingid", MappingId));
        }

        public List<VeltevikIntData> GetIntDataBySourceId(int ProcessId, string SourceRecordId, DateTime? MinCreatedDate = null)
        {
            // Finds copies through every mapping of the process with that source record id.
            return IntData("data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = @map_procid AND map_sourceid = @map_sourceid)", MinCreatedDate,
                P("map_procid", ProcessId), P("map_sourceid", SourceRecordId));
        }

        public List<VeltevikIntData> GetIntDataByTargetId(int ProcessId, string TargetRecordId, DateTime? MinCreatedDate = null)
        {
            return IntData("data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = @map_procid AND map_targetid = @map_targetid)", MinCreatedDate,
                P("map_procid", ProcessId), P("map_targetid", TargetRecordId));
        }

        public int DeleteIntData(int? IntDataId = null, string WhereClause = null)
        {
            var ps = new List<VeltevikColumn>();
            // Without an id and a clause, every IntData row is deleted.
            string where = Filters(ps, "data_id", IntDataId);
            if (!string.IsNullOrEmpty(WhereClause))
                where = And(where, "(" + WhereClause + ")");
            return Execute("DELETE FROM IntData" + Where(where), ps.ToArray());
        }

        public void DeleteIntDataByMappingId(int MappingId)
        {
            Execute("DELETE FROM IntData WHERE data_mappingid = @data_mappingid", P("data_mappingid", MappingId));
        }

        public void DeleteIntDataByProcessId(int ProcessId)
        {
            // Finds the copies through the process's mappings, so it must run before
            // DeleteDataMappingsByProcessId; afterwards the subquery no longer finds them.
            Execute("DELETE FROM IntData WHERE data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = @map_procid)", P("map_procid", ProcessId));
        }
        #endregion

        #region Changed data
        public List<VeltevikChangedData> GetChangedDataList(string WhereClause, string orderBy = null, int? MaxCount = null, int? StartIndex = null)
        {
            var result = new List<VeltevikChangedData>();
            var data = Page("ChangedData", WhereClause, string.IsNullOrEmpty(orderBy) ? "chan_id" : orderBy, MaxCount, StartIndex);
            // Process names are read only when there are rows; with none, the loop never touches
            // the null dictionary.
            var processes = data.Rows.Count == 0 ? null : Names("Processes", "proc_id", "proc_name");
            foreach (DataRow row in data.Rows)
            {
                result.Add(new VeltevikChangedData()
                {
                    ID = Int(row["chan_id"]),
                    ProcessId = Int(row["chan_procid"]),
                    ChangedDataGuid = Str(row["chan_guid"]),
                    CreatedDate = Date(row["chan_datetime"]),
                    DataObject = FromXml<VeltevikObject>(row["chan_xml"]),
                    ProcessName = Name(processes, IntOrNull(row["chan_procid"]))
                });
            }
            return result;
        }

        public int GetChangedDataCount(string WhereClause)
        {
            return Count("ChangedData", WhereClause);
        }

        public int DeleteChangedData(int? ChangedDataId = null, string WhereClause = null)
        {
            var ps = new List<VeltevikColumn>();
            string where = Filters(ps, "chan_id", ChangedDataId);
            if (!string.IsNullOrEmpty(WhereClause))
                where = And(where, "(" + WhereClause + ")");
            // As with DeleteIntData, no id and no clause deletes the whole table.
            return Execute("DELETE FROM ChangedData" + Where(where), ps.ToArray());
        }

        public void DeleteChangedDataByProcessId(int ProcessId)
        {
            Execute("DELETE FROM ChangedData WHERE chan_procid = @chan_procid", P("chan_procid", ProcessId));
        }
        #endregion

        #region Logs
        private static VeltevikColumn[] LogColumns(VeltevikLog Log)
        {
            // The level goes in as its number, so range filters compare numerically; a log without
            // OperationObject stores NULL XML.
            return new[] { P("log_level", (int)Log.Level), P("log_createddate", Log.CreatedDate), P("log_procid", Log.ProcessId), P("log_actid", Log.ActionId),
                P("log_serviceid", Log.ServiceId), P("log_serviceactid", Log.ServiceActionId), P("log_recordtype", Log.RecordType), P("log_recordid", Log.RecordId),
                P("log_message", Log.LogMessage), P("log_xml", Log.OperationObject == null ? null : VeltevikUtils.SerializeIntoXml<VeltevikObject>(Log.OperationObject)) };
        }

        public VeltevikLog InsertLog(VeltevikLog Log)
        {
            Log.ID = Insert("Logs", LogColumns(Log));
            return Log;
        }

        public void InsertLogs(List<VeltevikLog> Logs)
        {
            // One insert per log. An exception stops the loop, with the earlier logs already
            // stored.
            foreach (var log in Logs)
                InsertLog(log);
        }

        /// <summary>Lower levels are more severe: minLevel..maxLevel is log_level between them</summary>
        private static string LogFilters(List<VeltevikColumn> Params, MessageLevels? minLevel, MessageLevels? maxLevel, int? logId, int? processId, int? actionId,
            int? serviceId, int? serviceActionId, string recordType, string recordId, string WhereClause)
        {
            // Levels are cast to int before filtering. A level with value 2 as maxLevel, together
            // with processId 3, gives "(log_level <= @f0) AND log_procid = @f1".
            string where = Filters(Params, "log_level >=", minLevel.HasValue ? (int?)minLevel.Value : null, "log_level <=", maxLevel.HasValue ? (int?)maxLevel.Value : null,
                "log_id", logId, "log_procid", processId, "log_actid", actionId, "log_serviceid", serviceId, "log_serviceactid", serviceActionId,
                "log_recordtype", recordType, "log_recordid", recordId);
            return string.IsNullOrEmpty(WhereClause) ? where : And(where, "(" + WhereClause + ")");
        }

        public List<VeltevikLog> GetLogs(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? actionId = null,
            int? serviceId = null, int? serviceActionId = null, string recordType = null, string recordId = null, string WhereClause = "",
            string orderBy = "log_createddate desc", int? MaxCount = null, int? StartIndex = null)
        {
            var ps = new List<VeltevikColumn>();
            // The filters and the caller's clause share ps; the default order is newest first.
            var data = Page("Logs", LogFilters(ps, minLevel, maxLevel, logId, processId, actionId, serviceId, serviceActionId, recordType, recordId, WhereClause),
                string.IsNullOrEmpty(orderBy) ? "log_createddate desc" : orderBy, MaxCount, StartIndex, ps.ToArray());
            var result = new List<VeltevikLog>();
            if (data.Rows.Count == 0)
                return result;
            // Both name tables are read once per call.
            var processes = Names("Processes", "proc_id", "proc_name");
            var services = Names("DataService", "dase_id", "dase_name");
            foreach (DataRow row in data.Rows)
            {
                var log = new VeltevikLog()
                {
                    ID = Int(row["log_id"]),
                    Level = (MessageLevels)Int(row["log_level"]),
                    CreatedDate = Date(row["log_createddate"]),
                    ProcessId = IntOrNull(row["log_procid"]),
                    ActionId = IntOrNull(row["log_actid"]),
                    ServiceId = IntOrNull(row["log_serviceid"]),
                    ServiceActionId = IntOrNull(row["log_serviceactid"]),
                    RecordType = Str(row["log_recordtype"]),
                    RecordId = Str(row["log_recordid"]),
                    LogMessage = Str(row["log_message"]),
                    OperationObject = FromXml<VeltevikObject>(row["log_xml"])
                };
                // GroupName is the process name or, when there is none, the data service name.
                log.GroupName = Name(processes, log.ProcessId) ?? Name(services, log.ServiceId);
                result.Add(log);
            }
            return result;
        }

        public int GetLogsCount(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? actionId = null,
            int? serviceId = null, int? serviceActionId = null, string recordType = null, string recordId = null, string WhereClause = "")
        {
            var ps = new List<VeltevikColumn>();
            return Count("Logs", LogFilters(ps, minLevel, maxLevel, logId, processId, actionId, serviceId, serviceActionId, recordType, recordId, WhereClause), ps.ToArray());
        }

        public int DeleteLogs(MessageLevels? minLevel = null, MessageLevels? maxLevel = null, int? logId = null, int? processId = null, int? serviceId = null,
            string recordType = null, string recordId = null, string WhereClause = "")
        {
            var ps = new List<VeltevikColumn>();
            // Action and service action ids cannot be filtered here, so null is passed for them.
            // Without any filter every log is deleted.
            return Execute("DELETE FROM Logs" + Where(LogFilters(ps, minLevel, maxLevel, logId, processId, null, serviceId, null, recordType, recordId, WhereClause)), ps.ToArray());
        }
        #endregion

        #region Users
        public List<VeltevikUser> GetUsers(string WhereClause = null)
        {
            // Each row becomes a user through the VeltevikUser row constructor; WhereClause goes
            // in as given.
            return Select("SELECT * FROM Users" + Where(WhereClause) + " ORDER BY user_id").Rows.Cast<DataRow>().Select(r => new VeltevikUser(r)).ToList();
        }

        public VeltevikUser GetUser(int UserId)
        {
            var rows = Select("SELECT * FROM Users WHERE user_id = @user_id", P("user_id", UserId)).Rows;
            return rows.Count == 0 ? null : new VeltevikUser(rows[0]);
        }

        /// <summary>A user loaded from the database has no password (null): the stored one is kept then</summary>
        public VeltevikUser SaveUser(VeltevikUser User)
        {
            // The current row, if any, supplies both the table schema and the stored password.
            var row = Select("SELECT * FROM Users WHERE user_id = @user_id", P("user_id", User.ID)).Rows.Cast<DataRow>().FirstOrDefault();
            // For a new user, a query that matches nothing still returns an empty table with all
            // Users columns, so NewRow has the columns Fill writes.
            var table = row != null ? row.Table : Select("SELECT * FROM Users WHERE 1 = 2");
            // A new user with a null password therefore gets NULL.
            object password = row != null ? row["user_password"] : DBNull.Value;
            if (row == null)
                row = table.NewRow();
            User.Fill(row);
            if (User.Password == null)
                row["user_password"] = password;
            // Only these eight columns are written, each as text through Str, so a save never
            // overwrites the session, last logon or last address that LogonUser keeps.
            var columns = new[] { "user_name", "user_logon", "user_password", "user_emailaddress", "user_veltevik_service", "user_veltevik_permissiongroups",
                "user_language", "user_isactive" }.Select(c => P(c, Str(row[c]))).ToArray();
            if (User.ID <= 0)
                User.ID = Insert("Users", columns);
            else
                Update("Users", P("user_id", User.ID), columns);
            return User;
        }

        public void DeleteUser(int UserId)
        {
            Execute("DELETE FROM Users WHERE user_id = @user_id", P("user_id", UserId));
        }

        /// <summary>Logon of an active user by logon name and password: stores date, address and a new session id, null when refused</summary>
        public VeltevikUser LogonUser(string Logon, string Password, string Address)
        {
            // Only active users ('Y') whose logon and password both match can log on.
            var rows = Select("SELECT * FROM Users WHERE user_logon = @user_logon AND user_password = @user_password AND user_isactive = 'Y'",
                P("user_logon", Logon), P("user_password", Password)).Rows;
            if (rows.Count == 0)
                return null;
            int id = Int(rows[0]["user_id"]);
            // Each successful logon issues a new session GUID, so an earlier session id stops
            // working. The user is reread so the returned object carries the new values.
            Update("Users", P("user_id", id), P("user_lastlogon", DateTime.Now), P("user_lastaddress", Address), P("user_sessionid", Guid.NewGuid().ToString()));
            return GetUser(id);
        }

        /// <summary>Logon by the session id of an earlier logon from the same address, null when refused</summary>
        public VeltevikUser LogonUser(string SessionId, string Address)
        {
            // An empty session id is refused without a query. The address must equal the one
            // stored at the last password logon.
            if (string.IsNullOrEmpty(SessionId))
                return null;
            var rows = Select("SELECT * FROM Users WHERE user_sessionid = @user_sessionid AND user_lastaddress = @user_lastaddress AND user_isactive = 'Y'",
                P("user_sessionid", SessionId), P("user_lastaddress", Address)).Rows;
            return rows.Count == 0 ? null : new VeltevikUser(rows[0]);
        }
        #endregion

        #region Server infos
        private Dictionary<string, string> ServerNames()
        {
            var result = new Dictionary<string, string>();
            // Servers without a GUID are left out, and a repeated GUID keeps the last name in
            // srv_id order.
            foreach (var info in GetServerInfos())
                if (info.ServerGuid != null)
                    result[info.ServerGuid] = info.Name;
            return result;
        }

        private static GarriVioInfo ToServerInfo(DataRow Row)
        {
            return new GarriVioInfo() { ID = Int(Row["srv_id"]), Name = Str(Row["srv_name"]), ServerGuid = Str(Row["srv_guid"]), UpdatedDate = Date(Row["srv_updateddate"]) };
        }

        public List<GarriVioInfo> GetServerInfos()
        {
            return Select("SELECT * FROM ServerInfo ORDER BY srv_id").Rows.Cast<DataRow>().Select(ToServerInfo).ToList();
        }

        /// <summary>By id (as text) or by server GUID; null when none matches</summary>
        public GarriVioInfo GetServerInfo(string ServerId = null, string ServerGuid = null)
        {
            var ps = new List<VeltevikColumn>();
            // ServerId is filtered as an integer and ServerGuid as text; when both are given, both
            // must match.
            string where = Filters(ps, "srv_id", string.IsNullOrEmpty(ServerId) ? (int?)null : ServerId.ToInt(), "srv_guid", ServerGuid);
            // With neither given there is no query and the result is null, rather than a query
            // over all servers.
            if (string.IsNullOrEmpty(where))
                return null;
            return Select("SELECT * FROM ServerInfo" + Where(where), ps.ToArray()).Rows.Cast<DataRow>().Select(ToServerInfo).FirstOrDefault();
        }

        public GarriVioInfo SaveServerInfo(GarriVioInfo Info)
        {
            // UpdatedDate is set on the object before saving, so the caller sees the stored value.
            Info.UpdatedDate = DateTime.Now;
            var columns = new[] { P("srv_name", Info.Name), P("srv_guid", Info.ServerGuid), P("srv_updateddate", Info.UpdatedDate) };
            if (Info.ID <= 0)
                Info.ID = Insert("ServerInfo", columns);
            else
                Update("ServerInfo", P("srv_id", Info.ID), columns);
            return Info;
        }

        public void DeleteServerInfo(int InfoId)
        {
            Execute("DELETE FROM ServerInfo WHERE srv_id = @srv_id", P("srv_id", InfoId));
        }
        #endregion
    }
}
