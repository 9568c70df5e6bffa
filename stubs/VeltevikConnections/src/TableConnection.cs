// Stand-in for what the ERP and the CRM connection plug-ins share: their settings (server, database) as connection
// parameters, the schema objects of the end system's records, and reading and writing those records in tables of
// a database on the SQL Server stand-in (System.Data.SqlClient, values always as command parameters). Validate
// creates the database and its missing tables, so a new database stands for an empty end system.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using VELTEVIK.Types;

namespace VeltevikConnections
{
    /// <summary>One kind of record of the end system: its table, key, change date, columns and child groups.</summary>
    public class TableDef
    {
        public string Name;
        public string Table;
        public string[] Keys;
        public string Updated;
        public bool Tracked;
        public List<string[]> Columns = new List<string[]>();
        public List<Tuple<string, TableDef, string>> Groups = new List<Tuple<string, TableDef, string>>();

        public TableDef(string name, string table, string updated, bool tracked, params string[] keys)
        {
            Name = name; Table = table; Updated = updated; Tracked = tracked; Keys = keys;
        }

        /// <summary>Column definition "Name sqltype" (the first word is the name).</summary>
        public TableDef Col(params string[] columns)
        {
            foreach (string c in columns) Columns.Add(new[] { c.Substring(0, c.IndexOf(' ')), c.Substring(c.IndexOf(' ') + 1) });
            return this;
        }

        /// <summary>Child records in the group Name, joined by the parent's first key column.</summary>
        public TableDef Group(string name, TableDef child, string foreignKey)
        {
            Groups.Add(Tuple.Create(name, child, foreignKey));
            return this;
        }

        public string Column(string name)
        {
            string[] c = Columns.Find(x => string.Equals(x[0], name, StringComparison.OrdinalIgnoreCase));
            return c == null ? null : c[0];
        }

        public static ColumnTypes TypeOf(string sqlType)
        {
            string t = sqlType.ToLowerInvariant();
            if (t.StartsWith("int") || t.StartsWith("smallint") || t.StartsWith("bigint")) return ColumnTypes.Integer;
            if (t.StartsWith("decimal") || t.StartsWith("float") || t.StartsWith("money")) return ColumnTypes.Numeric;
            if (t.StartsWith("datetime")) return ColumnTypes.Datetime;
            if (t.StartsWith("bit")) return ColumnTypes.Boolean;
            return ColumnTypes.String;
        }

        public VeltevikSchemaObject ToSchemaObject()
        {
            VeltevikSchemaObject schema = new VeltevikSchemaObject(Name);
            int order = 0;
            foreach (string[] c in Columns)
            {
                bool key = Keys.Contains(c[0]);
                VeltevikSchemaColumn column = new VeltevikSchemaColumn() { Name = c[0], Caption = c[0], ColumnType = TypeOf(c[1]), Order = order++, Nillable = !key, IsUniqueKey = key, ReadOnly = key || c[0] == Updated, CanGet = true, CanFilter = true, CanPost = !key, CanPut = !key };
                schema.Columns.Add(column);
                if (key) schema.IdColumns.Add(column);
                if (c[0] == Updated) schema.UpdatedDateColumn = column;
            }
            schema.InsertSupported = schema.UpdateSupported = true;
            foreach (var g in Groups)
                schema.ObjectGroups.Add(new VeltevikSchemaObjectGroup(g.Item1, g.Item2.ToSchemaObject()));
            return schema;
        }
    }

    [Serializable]
    public abstract class TableConnection : ConnectionBase
    {
        [NonSerialized]
        List<VeltevikObject> _queued;

        List<VeltevikObject> queued { get { return _queued ?? (_queued = new List<VeltevikObject>()); } }

        /// <summary>SQL Server (host,port) of the end system's database.</summary>
        [Category("Verbindung"), DisplayName("Server")]
        [XmlIgnore]
        public string Server { get { return GetParam("Server"); } set { SetParam("Server", value); } }

        /// <summary>Database that holds the end system's records.</summary>
        [Category("Verbindung"), DisplayName("Datenbank")]
        [XmlIgnore]
        public string Database { get { return GetParam("Database"); } set { SetParam("Database", value); } }

        protected abstract List<TableDef> Tables { get; }

        /// <summary>Values every row of the end system carries (the ERP's client) as column name and value.</summary>
        protected virtual Dictionary<string, object> Scope { get { return new Dictionary<string, object>(); } }

        /// <summary>The value a new record gets as its key.</summary>
        protected abstract object NewKey(SqlConnection Connection, TableDef Def);

        [NonSerialized]
        VELTEVIK.Common.Controls.DefaultConnectionControl _configControl;

        /// <summary>The settings page of the Administrator's property dialog: the connection's properties in a grid.</summary>
        public override VELTEVIK.Types.Interfaces.IVeltevikConfigControl<ConnectionBase> GetConfigControl()
        {
            return _configControl ?? (_configControl = new VELTEVIK.Common.Controls.DefaultConnectionControl(this));
        }

        /// <summary>The plug-in's name in the Administrator's tree.</summary>
        public override string AdapterName { get { return GetType().Name; } }

        protected SqlConnection Open(string database = null)
        {
            SqlConnection connection = new SqlConnection(new SqlConnectionStringBuilder()
            {
                DataSource = string.IsNullOrEmpty(Server) ? "127.0.0.1,1433" : Server,
                InitialCatalog = database ?? Database,
                UserID = "veltevik",
                Password = "veltevik"
            }.ConnectionString);
            connection.Open();
            return connection;
        }

        protected static int Execute(SqlConnection Connection, string Sql, params object[] Values)
        {
            using (SqlCommand command = new SqlCommand(Sql, Connection))
            {
                for (int i = 0; i < Values.Length; i++) command.Parameters.AddWithValue("@p" + i, Values[i] ?? DBNull.Value);
                return command.ExecuteNonQuery();
            }
        }

        protected static object Scalar(SqlConnection Connection, string Sql, params object[] Values)
        {
            using (SqlCommand command = new SqlCommand(Sql, Connection))
            {
                for (int i = 0; i < Values.Length; i++) command.Parameters.AddWithValue("@p" + i, Values[i] ?? DBNull.Value);
                return command.ExecuteScalar();
            }
        }

        /// <summary>Creates the database and the tables that are missing (and columns missing in tables that exist).</summary>
        protected virtual void CreateStorage()
        {
            using (SqlConnection master = Open("master"))
                Execute(master, "IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = @p0) CREATE DATABASE [" + Database.Replace("]", "]]") + "]", Database);
            using (SqlConnection connection = Open())
            {
                foreach (TableDef def in AllTables())
                {
                    string keys = string.Join(", ", Scope.Keys.Where(k => def.Column(k) != null).Concat(def.Keys));
                    Execute(connection, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE " + def.Table + " ("
                        + string.Join(", ", def.Columns.Select(c => c[0] + " " + c[1] + (keys.Split(',').Select(k => k.Trim()).Contains(c[0]) ? " NOT NULL" : " NULL")))
                        + ", CONSTRAINT PK_" + def.Table + " PRIMARY KEY (" + keys + "))", def.Table);
                    foreach (string[] c in def.Columns)
                        Execute(connection, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p0 AND COLUMN_NAME = @p1) ALTER TABLE " + def.Table + " ADD " + c[0] + " " + c[1] + " NULL", def.Table, c[0]);
                    if (def.Tracked)
                    {
                        try { Execute(connection, "ALTER TABLE " + def.Table + " ENABLE CHANGE_TRACKING"); }
                        catch (SqlException) { } // already tracked
                    }
                }
            }
        }

        protected IEnumerable<TableDef> AllTables()
        {
            foreach (TableDef def in Tables)
            {
                yield return def;
                foreach (var g in def.Groups) yield return g.Item2;
            }
        }

        protected TableDef Find(string name)
        {
            TableDef def = AllTables().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (def == null) throw new Exception("Unknown object '" + name + "'");
            return def;
        }

        public override Dictionary<string, string> GetConnectionSchema()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (TableDef def in Tables)
                result[def.Name] = VeltevikUtils.SerializeIntoXml<VeltevikSchemaObject>(def.ToSchemaObject());
            return result;
        }

        public override Exception Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(Database)) throw new Exception("The connection parameter 'Database' is missing.");
                CreateStorage();
                OnValidated();
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        protected virtual void OnValidated() { }

        /// <summary>The SQL of a field name in a condition; null when the record has no such field.</summary>
        protected virtual string FieldSql(TableDef Def, string Name)
        {
            string column = Def.Column(Name);
            return column == null ? null : "[" + column + "]";
        }

        public override void Close()
        {
            queued.Clear();
        }

        /// <summary>Optional: a change version filter (ERP) as "only records changed after version X".</summary>
        protected virtual string ChangedSince(TableDef Def, object Version, SqlCommand Command) { return null; }

        /// <summary>Reads the change version of one record (ERP); null without change tracking.</summary>
        protected virtual long? RecordVersion(SqlConnection Connection, TableDef Def, DataRow Row) { return null; }

        public override List<VeltevikObject> GetData(VeltevikSchemaObject SchemaObject, List<VeltevikParam> GetParams)
        {
            TableDef def = Find(SchemaObject.Name);
            VeltevikParam where = GetParams == null ? null : GetParams.Find(p => p.Name == DefaultParamNames.GETDATA_WHERE.ToString());
            VeltevikParam order = GetParams == null ? null : GetParams.Find(p => p.Name == DefaultParamNames.GETDATA_ORDER.ToString());
            VeltevikParam version = GetParams == null ? null : GetParams.Find(p => p.Name == DefaultParamNames.LAST_SYNCHRONIZATION_VERSION.ToString());
            // the end system keeps no templates for new records
            if (GetParams != null && GetParams.Exists(p => p.Name == DefaultParamNames.GET_OL_TEMPLATE.ToString()))
                return new List<VeltevikObject>();

            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand() { Connection = connection })
            {
                List<string> conditions = ScopeConditions(def, command);
                if (where != null && !string.IsNullOrWhiteSpace(where.Value.ToVeltevikString()))
                    conditions.Add("(" + WhereClause.ToSql(where.Value.ToVeltevikString(), name => FieldSql(def, name), command) + ")");
                if (version != null && version.Value != null)
                {
                    string changed = ChangedSince(def, version.Value, command);
                    if (changed != null) conditions.Add(changed);
                }
                string sql = "SELECT * FROM " + def.Table + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
                string orderColumn = order == null ? null : def.Column(order.Value.ToVeltevikString());
                sql += " ORDER BY " + (orderColumn != null ? "[" + orderColumn + "]" : string.Join(", ", def.Keys.Select(k => "[" + k + "]")));
                command.CommandText = sql;
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(command)) adapter.Fill(table);

                List<VeltevikObject> result = new List<VeltevikObject>();
                foreach (DataRow row in table.Rows)
                {
                    if (CancellationPending) break;
                    result.Add(ToObject(connection, def, row));
                }
                OnMessage(VELTEVIK.Types.Const.MessageLevels.DebugInfo, string.Format(GetLocalizedString("ReadProgress"), result.Count, table.Rows.Count));
                return result;
            }
        }

        List<string> ScopeConditions(TableDef Def, SqlCommand Command)
        {
            List<string> conditions = new List<string>();
            foreach (var s in Scope)
            {
                if (Def.Column(s.Key) == null) continue;
                string name = "@s" + Command.Parameters.Count;
                Command.Parameters.AddWithValue(name, s.Value);
                conditions.Add("[" + s.Key + "] = " + name);
            }
            return conditions;
        }

        VeltevikObject ToObject(SqlConnection Connection, TableDef Def, DataRow Row)
        {
            VeltevikObject obj = new VeltevikObject(Def.Name);
            foreach (string[] c in Def.Columns)
            {
                object value = Row.Table.Columns.Contains(c[0]) && Row[c[0]] != DBNull.Value ? Row[c[0]] : null;
                if (value is short) value = (int)(short)value;
                VeltevikColumn column = new VeltevikColumn(c[0], TableDef.TypeOf(c[1]), value);
                obj.Columns.Add(column);
                if (Def.Keys.Contains(c[0])) obj.IdColumns.Add(column);
                if (c[0] == Def.Updated) obj.UpdatedDateColumn = column;
            }
            long? version = RecordVersion(Connection, Def, Row);
            if (version.HasValue) obj.SetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION, (int)version.Value);
            foreach (var g in Def.Groups)
            {
                VeltevikObjectGroup group = new VeltevikObjectGroup(g.Item1);
                using (SqlCommand command = new SqlCommand() { Connection = Connection })
                {
                    List<string> conditions = ScopeConditions(g.Item2, command);
                    command.Parameters.AddWithValue("@parent", Row[Def.Keys[0]]);
                    conditions.Add("[" + g.Item3 + "] = @parent");
                    command.CommandText = "SELECT * FROM " + g.Item2.Table + " WHERE " + string.Join(" AND ", conditions) + " ORDER BY " + string.Join(", ", g.Item2.Keys.Select(k => "[" + k + "]"));
                    DataTable children = new DataTable();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command)) adapter.Fill(children);
                    foreach (DataRow child in children.Rows) group.Objects.Add(ToObject(Connection, g.Item2, child));
                }
                obj.ObjectGroups.Add(group);
            }
            return obj;
        }

        public override VeltevikObject SetData(VeltevikObject SetObject, VeltevikSchemaObject SchemaObject, out Exception InnerException)
        {
            InnerException = null;
            try
            {
                TableDef def = Find(SchemaObject.Name);
                using (SqlConnection connection = Open())
                {
                    object key = Write(connection, def, SetObject, null, null);
                    using (SqlCommand command = new SqlCommand() { Connection = connection })
                    {
                        List<string> conditions = ScopeConditions(def, command);
                        command.Parameters.AddWithValue("@key", key);
                        conditions.Add("[" + def.Keys[0] + "] = @key");
                        command.CommandText = "SELECT * FROM " + def.Table + " WHERE " + string.Join(" AND ", conditions);
                        DataTable table = new DataTable();
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command)) adapter.Fill(table);
                        return ToObject(connection, def, table.Rows[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                InnerException = ex;
                return SetObject;
            }
        }

        /// <summary>Inserts (no key value yet) or updates the record and its group records; returns its key.</summary>
        object Write(SqlConnection Connection, TableDef Def, VeltevikObject Obj, string ForeignKey, object Parent)
        {
            VeltevikColumn keyColumn = Obj.IdColumns.Find(c => c.Name == Def.Keys[0]) ?? Obj[Def.Keys[0]];
            object key = keyColumn != null && keyColumn.HasValue && keyColumn.Value.ToVeltevikString() != "" ? keyColumn.Value : null;
            bool insert = key == null || Convert.ToInt32(Scalar(Connection, "SELECT COUNT(*) FROM " + Def.Table + " WHERE [" + Def.Keys[0] + "] = @p0", key)) == 0;
            if (insert && key == null) key = NewKey(Connection, Def);

            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (VeltevikColumn column in Obj.Columns)
            {
                string name = Def.Column(column.Name);
                if (name == null || Def.Keys.Contains(name) || name == Def.Updated || Scope.ContainsKey(name)) continue;
                if (!insert && !column.IsUpdated()) continue;
                values[name] = column.Value == null || column.Value.ToVeltevikString() == "" && TableDef.TypeOf(Def.Columns.Find(c => c[0] == name)[1]) != ColumnTypes.String ? null : column.Value;
            }
            if (ForeignKey != null) values[ForeignKey] = Parent;
            if (Def.Updated != null) values[Def.Updated] = DateTime.Now;

            List<object> parameters = new List<object>();
            if (insert)
            {
                Dictionary<string, object> all = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
                foreach (var s in Scope) if (Def.Column(s.Key) != null) all[s.Key] = s.Value;
                all[Def.Keys[0]] = key;
                parameters.AddRange(all.Values);
                Execute(Connection, "INSERT INTO " + Def.Table + " (" + string.Join(", ", all.Keys.Select(k => "[" + k + "]")) + ") VALUES ("
                    + string.Join(", ", all.Keys.Select((k, i) => "@p" + i)) + ")", parameters.ToArray());
            }
            else if (values.Count > 0)
            {
                parameters.AddRange(values.Values);
                parameters.Add(key);
                Execute(Connection, "UPDATE " + Def.Table + " SET " + string.Join(", ", values.Keys.Select((k, i) => "[" + k + "] = @p" + i))
                    + " WHERE [" + Def.Keys[0] + "] = @p" + values.Count, parameters.ToArray());
            }

            foreach (VeltevikObjectGroup group in Obj.ObjectGroups)
            {
                var g = Def.Groups.Find(x => string.Equals(x.Item1, group.Name, StringComparison.OrdinalIgnoreCase));
                if (g == null) continue;
                foreach (VeltevikObject child in group.Objects)
                    if (child.IsNewObject || child.IsObjectUpdated) Write(Connection, g.Item2, child, g.Item3, key);
            }
            return key;
        }

        /// <summary>Bulk form: COMMAND=ADD queues the record, COMMAND=SAVE writes all queued records and returns them.</summary>
        public override List<VeltevikObject> SetData(VeltevikObject SetObject, VeltevikSchemaObject SchemaObject, List<VeltevikParam> SetParams)
        {
            VeltevikParam command = SetParams.Find(p => p.Name.ToUpperInvariant() == "COMMAND");
            string name = command == null ? "SAVE" : command.Value.ToVeltevikString().ToUpperInvariant();
            if (name == "ADD")
            {
                if (SetObject != null)
                {
                    if (SetObject.Name == null) SetObject.Name = SchemaObject.Name;
                    queued.Add(SetObject);
                }
                return new List<VeltevikObject>() { SetObject };
            }
            List<VeltevikObject> saved = new List<VeltevikObject>();
            foreach (VeltevikObject obj in queued.ToList())
            {
                Exception error;
                VeltevikObject result = SetData(obj, SchemaObject.Name == obj.Name ? SchemaObject : new VeltevikSchemaObject(obj.Name), out error);
                if (error != null) OnMessage(VELTEVIK.Types.Const.MessageLevels.Error, error.Message);
                else saved.Add(result);
            }
            queued.Clear();
            return saved;
        }

        /// <summary>Runs a query's SQL on the end system's database; the mapping's ids are the parameters @SourceRecordId and @TargetRecordId.</summary>
        DataTable RunQuery(string Statement, VeltevikDataMapping DataMapping)
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand(Statement, connection))
            {
                if (Statement.IndexOf("@SourceRecordId", StringComparison.OrdinalIgnoreCase) >= 0)
                    command.Parameters.AddWithValue("@SourceRecordId", DataMapping == null ? (object)DBNull.Value : DataMapping.SourceRecordId);
                if (Statement.IndexOf("@TargetRecordId", StringComparison.OrdinalIgnoreCase) >= 0)
                    command.Parameters.AddWithValue("@TargetRecordId", DataMapping == null ? (object)DBNull.Value : DataMapping.TargetRecordId);
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(command)) adapter.Fill(table);
                return table;
            }
        }

        static ColumnTypes TypeOf(DataColumn Column)
        {
            return VeltevikUtils.GetColumnType(Type.GetTypeCode(Column.DataType));
        }

        /// <summary>The result columns of the query (run without a mapping) with their names and types.</summary>
        public override VeltevikQueryResult GetQuerySchema(VeltevikQuery Query)
        {
            VeltevikQueryResult result = new VeltevikQueryResult() { QueryDate = DateTime.Now };
            foreach (DataColumn column in RunQuery(Query.Statement, null).Columns)
                result.SchemaColumns.Add(new VeltevikQuerySchemaColumn(column.ColumnName, TypeOf(column)));
            return result;
        }

        /// <summary>The query's rows, each value of its own type with the matching column type; the total is the first value of the count statement, if one is set.</summary>
        public override VeltevikQueryResult GetQueryData(VeltevikQuery Query, VeltevikDataMapping DataMapping)
        {
            VeltevikQueryResult result = new VeltevikQueryResult() { QueryDate = DateTime.Now };
            DataTable table = RunQuery(Query.Statement, DataMapping);
            foreach (DataRow r in table.Rows)
            {
                VeltevikRow row = new VeltevikRow();
                foreach (DataColumn column in table.Columns)
                    row.Columns.Add(new VeltevikColumn(column.ColumnName, TypeOf(column), r[column] == DBNull.Value ? null : r[column]));
                result.Rows.Add(row);
            }
            result.TotalRowCount = string.IsNullOrEmpty(Query.CountStatement) ? result.Rows.Count
                : Convert.ToInt32(RunQuery(Query.CountStatement, DataMapping).Rows[0][0]);
            return result;
        }
    }
}
