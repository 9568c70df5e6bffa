/*
 * Runs SELECT, UPDATE, INSERT, DELETE and script statements against a SQL Server or Oracle source
 * over one ODBC connection. Every data method first calls Connect. Connect reuses the connection
 * while it reports Open, and otherwise builds a new connection string and opens it. After the
 * work, each method calls Disconnect, which closes the connection only when KeepAlive is false;
 * Close forces a real close. An exception from the work is held until Disconnect has run and is
 * then rethrown, while Connect returning false raises ConnectionFailed. When WriteLog and LogPath
 * are set, each statement is appended to a daily log file.
 */
using System;
using VELTEVIK.Types;
using VELTEVIK.Types.Exceptions;
using System.IO;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data;
using System.Text;

namespace VELTEVIK.Common
{
    /// <summary>
    /// The three constructors decide how Open builds the connection string: user and password,
    /// integrated security, or a caller-supplied connection string. A non-empty ConnectionString
    /// takes precedence over the server fields.
    /// </summary>
    public class VeltevikOdbcWrapper
    {
        /// <summary>
        /// Set only by the four-argument constructor. When true, Open strips Uid and Pwd and adds
        /// Trusted_Connection=Yes to whichever string it has built.
        /// </summary>
        bool IntegratedSecurity;

        /// <summary>
        /// Connection is null until the first Connect. Each Open replaces it with a new
        /// OdbcConnection object.
        /// </summary>
        System.Data.Odbc.OdbcConnection Connection;

        /// <summary>
        /// A non-empty DSN overrides the Dsn key inside a supplied ConnectionString. Without a
        /// supplied string, it selects the "Dsn=" form instead of the "Driver=" form.
        /// </summary>
        public string DSN { get; set; }
        /// <summary>
        /// When non-empty, Server, User, Password, Database and Driver are ignored for building the
        /// connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        string Server = "";
        string User = "";
        string Password = "";
        /// <summary>
        /// Only SQL and ORACLE produce a connection string in Open; any other value leaves it
        /// empty. Driver also picks the parameter prefix in ExecuteNonReader.
        /// </summary>
        OdbcTypes Driver;

        /// <summary>
        /// Becomes true after a successful Open. It is cleared when Connect finds the connection no
        /// longer open or Disconnect really closes it.
        /// </summary>
        bool _connected;
        /// <summary>
        /// Because the default is true, a fresh wrapper keeps its connection open between calls
        /// until KeepAlive is set false or Close is called.
        /// </summary>
        bool _keepAlive = true;

        /// <summary>
        /// Used only for the SQL driver strings; the Oracle forms leave Database out.
        /// </summary>
        public string Database = "";

        /// <summary>
        /// Log appends a trailing backslash to this field the first time it writes, so the stored
        /// value can change.
        /// </summary>
        public string LogPath = "";
        public bool WriteLog;

        public VeltevikOdbcWrapper(string _DSN, OdbcTypes _Driver, string _Server, string _Database, string _User, string _Password)
        {
            DSN = _DSN;
            Server = _Server;
            User = _User;
            Password = _Password;
            Database = _Database;
            Driver = _Driver;
        }

        /// <summary>
        /// This overload sets no user or password, and Open requests a trusted connection in the
        /// connection string instead.
        /// </summary>
        public VeltevikOdbcWrapper(string _DSN, OdbcTypes _Driver, string _Server, string _Database)
        {
            DSN = _DSN;
            Server = _Server;
            Database = _Database;
            Driver = _Driver;

            // SQL-Integrated security
            IntegratedSecurity = true;
        }

        /// <summary>
        /// Driver keeps its default enum value here. That value still decides the "@" or ":" prefix
        /// in ExecuteNonReader.
        /// </summary>
        public VeltevikOdbcWrapper(string _DSN, string _ConnectionString)
        {
            DSN = _DSN;
            ConnectionString = _ConnectionString;
        }

        /// <summary>
        /// Worked example: no DSN, SQL driver, Server "db1", Database "Sales", User "u" and a null
        /// Password. Password becomes "", and the built string is "Driver={SQL
        /// Server};Server=db1;Database=Sales;Uid=u;Pwd=". With a DSN, the same values give
        /// "Dsn=...;Database=Sales;Uid=u;Pwd=".
        /// </summary>
        private bool Open()
        {
            Connection = new System.Data.Odbc.OdbcConnection();

            OdbcConnectionStringBuilder Csb = null;
            if (!string.IsNullOrEmpty(ConnectionString))
            {
                Csb = new OdbcConnectionStringBuilder(ConnectionString);
                if (!string.IsNullOrEmpty(DSN))
                {
                    Csb.Dsn = DSN;
                }
            }
            else
            {
                if (Password == null)
                {
                    Password = "";
                }
                string ConnectString = "";
                if (string.IsNullOrEmpty(DSN))
                {
                    if (Driver == OdbcTypes.SQL)
                    {
                        ConnectString = "Driver={SQL Server};Server=" + Server + ";Database=" + Database + ";Uid=" + User + ";Pwd=" + Password;
                    }
                    else if (Driver == OdbcTypes.ORACLE)
                    {
                        ConnectString = "Driver={Microsoft ODBC for Oracle};Server=" + Server + ";Uid=" + User + ";Pwd=" + Password;
                    }
                }
                else
                {
                    if (Driver == OdbcTypes.SQL)
                    {
                        ConnectString = "Dsn=" + DSN + ";Database=" + Database + ";Uid=" + User + ";Pwd=" + Password;
                    }
                    else if (Driver == OdbcTypes.ORACLE)
                    {
                        ConnectString = "Dsn=" + DSN + ";Uid=" + User + ";Pwd=" + Password;
                    }
                }
                Csb = new OdbcConnectionStringBuilder(ConnectString);
            }

            // The key removal runs on the parsed builder, so it also removes Uid and Pwd from a
            // supplied ConnectionString if IntegratedSecurity is set.
            if (IntegratedSecurity)
            {
                Csb.Remove("Uid");
                Csb.Remove("Pwd");
                Csb["Trusted_Connection"] = "Yes";
            }

            Connection.ConnectionString = Csb.ConnectionString;
            // If Open throws, the exception leaves Open and Connect unchanged and reaches the
            // caller of the data method. It is not wrapped in ConnectionFailed, because every data
            // method calls Connect outside its try block.
            Connection.Open();
            // Returns false only when Open returned without throwing but the state is not Open.
            // Callers then raise ConnectionFailed.
            if (Connection.State == System.Data.ConnectionState.Open)
            {
                _connected = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reuses the existing connection only while it still reports Open. The try covers a
        /// failure while reading State on a broken connection. In every other case a completely new
        /// connection is opened.
        /// </summary>
        public bool Connect()
        {
            if (_connected)
            {
                try
                {
                    if (Connection.State == System.Data.ConnectionState.Open)
                    {
                        return true; ;
                    }
                    _connected = false;
                }
                catch
                {
                    _connected = false;
                }
            }
            return Open();
        }

        /// <summary>
        /// Clears _keepAlive just long enough for Disconnect to actually close, then restores it. A
        /// caller's KeepAlive setting therefore survives a Close.
        /// </summary>
        public void Close()
        {
            bool keepopen = _keepAlive;
            _keepAlive = false;

            Disconnect();

            _keepAlive = keepopen;
        }

        /// <summary>
        /// With KeepAlive on, this does nothing and the connection stays open for the next call.
        /// Errors are swallowed, so a Close before the first Connect returns quietly.
        /// </summary>
        protected void Disconnect()
        {
            try
            {
                if (!_keepAlive)
                {
                    if (Connection.State == System.Data.ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                    _connected = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds "SELECT Fields FROM SourceObject" plus optional WHERE and ORDER BY parts. For
        /// example, ("Orders", "Id, Name", "Id &gt; 5", "Name") gives "SELECT Id, Name FROM Orders
        /// WHERE Id &gt; 5 ORDER BY Name". FillSchema runs before Fill so the table gets the
        /// source's column types and keys before rows arrive. The command timeout is 240 seconds.
        /// </summary>
        public System.Data.DataTable GetData(string SourceObject, string Fields, string WhereClause, string OrderBy)
        {
            System.Data.DataTable DT = new System.Data.DataTable();
            if (Connect())
            {
                // The exception is held rather than thrown at once so Disconnect still runs; it is
                // rethrown afterwards.
                Exception E = null;
                try
                {
                    StringBuilder Statement = new StringBuilder();
                    Statement.Append("SELECT " + Fields + " FROM " + SourceObject);

                    if (!string.IsNullOrEmpty(WhereClause))
                    {
                        Statement.Append(" WHERE " + WhereClause);
                    }
                    if (!string.IsNullOrEmpty(OrderBy))
                    {
                        Statement.Append(" ORDER BY " + OrderBy);
                    }

                    Log(Statement.ToString());

                    OdbcDataAdapter Da = new OdbcDataAdapter(Statement.ToString(), Connection) { SelectCommand = { CommandTimeout = 240 } };
                    Da.FillSchema(DT, SchemaType.Source);

                    Da.Fill(DT);
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
            return DT;
        }
        /// <summary>
        /// The shorter overloads select every column ("*") and pass null for the clauses they lack,
        /// so those parts are left out of the statement.
        /// </summary>
        public System.Data.DataTable GetData(string SourceObject, string WhereClause, string OrderBy)
        {
            return this.GetData(SourceObject, "*", WhereClause, OrderBy);
        }
        public System.Data.DataTable GetData(string SourceObject, string WhereClause)
        {
            return this.GetData(SourceObject, "*", WhereClause, null);
        }
        public System.Data.DataTable GetData(string SourceObject)
        {
            return this.GetData(SourceObject, "*", null, null);
        }
        /// <summary>
        /// Runs a caller-written SELECT with the same 240-second timeout. Unless
        /// DatabaseConstraints is true, the keys and constraints FillSchema read from the source
        /// are cleared before Fill, so rows load without those rules.
        /// </summary>
        public System.Data.DataTable GetDataBySelect(string Statement, bool DatabaseConstraints = false)
        {
            System.Data.DataTable DT = new System.Data.DataTable();
            if (Connect())
            {
                Exception E = null;
                try
                {
                    Log(Statement);
                    OdbcDataAdapter Da = new OdbcDataAdapter(Statement, Connection) { SelectCommand = { CommandTimeout = 240 } };
                    Da.FillSchema(DT, SchemaType.Source);
                    if (!DatabaseConstraints)
                    {
                        DT.Constraints.Clear();
                    }
                    Da.Fill(DT);
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
            return DT;
        }

        /// <summary>
        /// Re-selects Data.TableName with the optional WHERE so OdbcCommandBuilder can derive
        /// update, insert and delete commands. DA.Update then writes every pending row change in
        /// Data. GetUpdateCommand throws when the select returns no key column, so the table needs
        /// a primary key or unique column.
        /// </summary>
        public void UpdateData(System.Data.DataTable Data, string WhereClause)
        {
            if (Connect())
            {
                Exception E = null;
                try
                {
                    StringBuilder statement = new StringBuilder();
                    statement.Append("SELECT * FROM " + Data.TableName);

                    if (!string.IsNullOrEmpty(WhereClause))
                    {
                        statement.Append(" WHERE " + WhereClause);
                    }

                    OdbcDataAdapter DA = new OdbcDataAdapter(statement.ToString(), Connection);
                    OdbcCommandBuilder CB = new OdbcCommandBuilder(DA);

                    // Calling GetUpdateCommand here generates the command text before Update runs,
                    // and that text is what gets logged.
                    Log(CB.GetUpdateCommand().CommandText);

                    DA.Update(Data);
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
        }

        /// <summary>
        /// "WHERE 1=2" returns no rows but gives the command builder the table's schema. The
        /// generated insert text and its parameters are copied onto a fresh command bound to this
        /// connection. UpdatedRowSource.Both writes values the insert returns back into each
        /// inserted row. AcceptChanges then marks the rows unchanged, and the same table instance
        /// is returned.
        /// </summary>
        public DataTable InsertData(DataTable Data)
        {
            if (Connect())
            {
                Exception E = null;
                try
                {
                    OdbcDataAdapter DA = new OdbcDataAdapter("SELECT * FROM " + Data.TableName + " WHERE 1=2", Connection);
                    OdbcCommandBuilder CB = new OdbcCommandBuilder(DA);
                    OdbcCommand CC = CB.GetInsertCommand();

                    DA.InsertCommand = new OdbcCommand(CC.CommandText, Connection);

                    // copy parameters to new Command
                    foreach (OdbcParameter p in CC.Parameters)
                    {
                        // Only name, type, size and source column are carried over from each
                        // generated parameter.
                        OdbcParameter tmpParam = new OdbcParameter(p.ParameterName, p.OdbcType, p.Size, p.SourceColumn);
                        DA.InsertCommand.Parameters.Add(tmpParam);
                    }


                    DA.InsertCommand.UpdatedRowSource = System.Data.UpdateRowSource.Both;
                    DA.MissingSchemaAction = System.Data.MissingSchemaAction.AddWithKey;

                    // GetInsertCommand is called again only to get the text for the log.
                    Log(CB.GetInsertCommand().CommandText);

                    DA.Update(Data);

                    Data.AcceptChanges();
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
                return Data;
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
        }

        /// <summary>
        /// The table name is wrapped in square brackets. An empty WhereClause deletes every row.
        /// The timeout is 3600 seconds, and the return value is the affected-row count from
        /// ExecuteNonQuery.
        /// </summary>
        public int DeleteData(string TableName, string WhereClause)
        {
            if (Connect())
            {
                int result = 0;
                Exception E = null;
                try
                {
                    string Statement = "DELETE FROM [" + TableName + "]";
                    if (!string.IsNullOrEmpty(WhereClause))
                    {
                        Statement += " WHERE " + WhereClause;
                    }

                    OdbcCommand insertCommand = new OdbcCommand(Statement, Connection);
                    insertCommand.CommandTimeout = 3600;

                    Log(Statement);
                    result = insertCommand.ExecuteNonQuery();
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
                return result;
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
        }

        /// <summary>
        /// Reads information_schema.columns for the given table with a "?" placeholder. ODBC binds
        /// this placeholder by position, so the parameter's name does not matter. A null ViewName
        /// is sent as "". Each DATA_TYPE is mapped through GetTypeFomDB. A connection failure here
        /// raises ConnectionFailed without an inner exception.
        /// </summary>
        public List<System.Data.DataColumn> GetColumns(string ViewName, string IdColumn)
        {
            List<System.Data.DataColumn> Columns = new List<System.Data.DataColumn>();

            if (Connect())
            {
                Exception E = null;
                try
                {
                    OdbcCommand cmd = new OdbcCommand("SELECT * FROM information_schema.columns WHERE table_name = ?", Connection);
                    cmd.Parameters.AddWithValue("table_name", ViewName ?? "");
                    Log(cmd.CommandText);
                    OdbcDataReader DR = cmd.ExecuteReader();

                    while (DR.Read())
                    {
                        System.Data.DataColumn Column = new System.Data.DataColumn
                        {
                            ColumnName = DR["COLUMN_NAME"].ToString(),
                            DataType = GetTypeFomDB(DR["DATA_TYPE"].ToString())
                        };
                        // The column named IdColumn is left out of the result. The comparison is
                        // exact and case-sensitive.
                        if (Columns.FindIndex(item => item.Equals(Column)) == -1 &&
                            Column.ColumnName != IdColumn)
                        {
                            Columns.Add(Column);
                        }
                    }

                    DR.Close();
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
            }
            else
            {
                throw new ConnectionFailed();
            }
            return Columns;
        }

        /// <summary>
        /// Runs Statement once. When SetObject is given, each updated column becomes an input
        /// parameter, named with "@" for SQL and ":" otherwise, and added in column order. A column
        /// without a value is sent as DBNull.
        /// </summary>
        public void ExecuteNonReader(string Statement, VeltevikObject SetObject = null)
        {
            if (Connect())
            {
                Exception E = null;
                try
                {
                    Log(Statement);
                    OdbcCommand Command = new OdbcCommand(Statement, Connection);

                    if (SetObject != null)
                    {
                        string parameterPrefix = Driver == OdbcTypes.SQL ? "@" : ":";
                        foreach (VeltevikColumn column in SetObject.Columns)
                        {
                            if (column.IsUpdated())
                            {
                                OdbcParameter param = new OdbcParameter(parameterPrefix + column.Name, System.DBNull.Value);

                                if (column.HasValue)
                                {
                                    // Normalizes every line break to CRLF without doubling
                                    // existing ones. For example, "a\r\nb\nc" first becomes
                                    // "a\nb\nc" and then "a\r\nb\r\nc".
                                    if (Driver == OdbcTypes.ORACLE && column.Value.ToVeltevikString().Contains("\n"))
                                    {
                                        // oracle CLOB fix
                                        param.Value = column.Value.ToVeltevikString().Replace("\r\n", "\n").Replace("\n", "\r\n");
                                    }
                                    else
                                    {
                                        param.Value = column.Value;
                                    }
                                }
                                param.Direction = ParameterDirection.Input;
                                param.IsNullable = true;

                                // Setting OdbcType after Value replaces any type inferred from the
                                // value. Integer maps to Int, Numeric to Double, Date to DateTime,
                                // and everything else to NVarChar.
                                switch (column.ColumnType)
                                {
                                    case ColumnTypes.Integer:
                                        param.OdbcType = OdbcType.Int;
                                        break;
                                    case ColumnTypes.Numeric:
                                        param.OdbcType = OdbcType.Double;
                                        break;
                                    case ColumnTypes.Date:
                                        param.OdbcType = OdbcType.DateTime;
                                        break;

                                    default:
                                        param.OdbcType = OdbcType.NVarChar;
                                        break;
                                }

                                Command.Parameters.Add(param);
                            }
                        }
                    }

                    Command.ExecuteNonQuery();
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
        }

        /// <summary>
        /// Splits only on a GO line surrounded by CRLF exactly. "A\r\nGO\r\nB" gives "A" and "B",
        /// but a GO with bare LF or in lower case stays inside the statement. Statements run in
        /// order with no transaction, so a failure stops the loop and leaves the earlier ones
        /// applied.
        /// </summary>
        public void ExecuteScript(string Script)
        {
            if (Connect())
            {
                Exception E = null;
                try
                {
                    string[] Statements = Script.Split(new string[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string statement in Statements)
                    {
                        if (!string.IsNullOrEmpty(statement))
                        {
                            Log(statement);
                            OdbcCommand Command = new OdbcCommand(statement, Connection);

                            Command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception X)
                {
                    E = X;
                }
                Disconnect();
                if (E != null)
                {
                    throw E;
                }
            }
            else
            {
                throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
            }
        }

        /// <summary>
        /// Setting this false makes every data method close the connection when it finishes. True
        /// keeps the connection open between calls.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return _keepAlive;
            }
            set
            {
                _keepAlive = value;
            }
        }

        /// <summary>
        /// Compares in lower case, so "INT" and "int" both give int and "DateTime" gives DateTime.
        /// Every other name, including "bigint" or "varchar", maps to string.
        /// </summary>
        private Type GetTypeFomDB(string dbtype)
        {
            switch (dbtype.ToLower())
            {
                case "int":
                    return typeof(int);

                case "datetime":
                    return typeof(DateTime);

                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Writes one file per day, named "yyyy.MM.dd_SQL.log" inside LogPath, with each line
        /// prefixed by the time of day including milliseconds. For example, LogPath "C:\logs"
        /// becomes "C:\logs\". Any I/O error is swallowed, so logging never makes a database call
        /// fail.
        /// </summary>
        private void Log(string Message)
        {
            try
            {
                if (WriteLog && !string.IsNullOrEmpty(LogPath))
                {
                    if (!LogPath.EndsWith("\\"))
                    {
                        LogPath += "\\";
                    }

                    File.AppendAllText(
                        LogPath + DateTime.Now.ToString("yyyy.MM.dd") + "_SQL.log",
                        DateTime.Now.ToString("hh:mm:ss.fff") + " : " + Message + "\r\n");
                }
            }
            catch
            {
                // Ignore log errors
            }
        }
    }
}
