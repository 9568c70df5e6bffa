// Stand-in for the ERP SDK's data access (Sagede.OfficeLine.Data.*): a connection with commands,
// readers, transactions and lookups over System.Data.SqlClient, row sets with their column
// information (base table, key, identity, row version), and the schema information of tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.Data.Provider;

namespace Sagede.OfficeLine.Data
{
    /// <summary>
    /// A GenericDevice builds one GenericConnection and hands it to a Lookup and a
    /// SchemaInfoProvider, so they all share one SqlConnection, which is created on first use and
    /// opened whenever it is not open. A command collects SqlParameters, putting @ in front of each
    /// name and converting any value whose type differs from the declared one. It becomes a
    /// SqlCommand only in Create, which attaches whatever transaction the connection holds at that
    /// moment. A GenericReader runs its command as soon as it is built, and disposes the command
    /// together with the reader. Row sets are filled with key information from the reader's schema
    /// table, skipping hidden columns and the row-number column. SchemaInfoProvider gets a table's
    /// columns by filling a row set from a query for zero rows.
    /// </summary>
    public enum GenericCommandBehaviour { Default, SequentialAccess, VersionLess, ThreadBinding, AllowNullParameters }

    public enum GenericReaderBehaviour { Default, DisposeCommand, CheckEmpty, Buffered, SequentialAccess, SingleResult }

    public interface IGenericReader : IDisposable
    {
        bool Read();
        bool HasRows { get; }
        object GetValue(string name);
        string GetString(string name);
    }

    public interface IGenericCommand
    {
        GenericCommandBehaviour Behaviour { get; set; }
        bool UseEnhancedTimeout { get; set; }
        string CommandText { get; set; }
        string DynamicSql { get; }
        void AppendInParameter(string name, Type type, object value);
        void AppendOutParameter(string name, Type type);
        object GetParameterValue(string name);
        int ExecuteNonQuery();
        IGenericReader ExecuteReader();
        IGenericReader ExecuteReader(GenericReaderBehaviour behaviour);
    }

    public interface IGenericDevice
    {
        GenericConnection GenericConnection { get; }
    }

    /// <summary>The database of a Mandant: its connection, lookups, table schema and TAN numbers.</summary>
    public class GenericDevice : IGenericDevice
    {
        private readonly Dictionary<string, int> _tans = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public GenericDevice(string connectionString)
        {
            GenericConnection = new GenericConnection(connectionString);
            Lookup = new Lookup(GenericConnection);
            SchemaInfoProvider = new SchemaInfoProvider(GenericConnection);
        }

        public GenericConnection GenericConnection { get; }
        public Lookup Lookup { get; }
        public SchemaInfoProvider SchemaInfoProvider { get; }

        /// <summary>The next transaction number for a table, counted per device from 1.</summary>
        public int GetTan(string table)
        {
            lock (_tans)
            {
                _tans.TryGetValue(table, out var tan);
                return _tans[table] = tan + 1;
            }
        }
    }

    /// <summary>One open SqlConnection with at most one running transaction that every command joins.</summary>
    public class GenericConnection
    {
        private readonly string _connectionString;
        private SqlConnection _connection;

        public GenericConnection(string connectionString)
        {
            _connectionString = connectionString;
            Lookup = new Lookup(this);
        }

        public Lookup Lookup { get; }

        internal SqlTransaction Transaction { get; private set; }

        internal SqlConnection Open()
        {
            if (_connection == null)
            {
                _connection = new SqlConnection(_connectionString);
            }

            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            return _connection;
        }

        public IGenericCommand CreateSqlStringCommand() => new GenericCommand(this);

        public IGenericCommand CreateSqlStringCommand(string sql) => new GenericCommand(this) { CommandText = sql };

        public IGenericReader ExecuteReader(string sql) => CreateSqlStringCommand(sql).ExecuteReader();

        public IGenericReader ExecuteReader(string sql, bool readOnly) => ExecuteReader(sql);

        public void BeginTransaction() => Transaction = Open().BeginTransaction();

        public void CommitTransaction()
        {
            Transaction?.Commit();
            Transaction = null;
        }

        public void RollbackTransaction()
        {
            if (Transaction?.Connection != null) Transaction.Rollback();
            Transaction = null;
        }
    }

    internal class GenericCommand : IGenericCommand
    {
        private static readonly Dictionary<Type, SqlDbType> Types = new Dictionary<Type, SqlDbType>
        {
            { typeof(string), SqlDbType.NVarChar }, { typeof(int), SqlDbType.Int }, { typeof(short), SqlDbType.SmallInt },
            { typeof(long), SqlDbType.BigInt }, { typeof(byte), SqlDbType.TinyInt }, { typeof(bool), SqlDbType.Bit },
            { typeof(decimal), SqlDbType.Decimal }, { typeof(double), SqlDbType.Float }, { typeof(float), SqlDbType.Real },
            { typeof(DateTime), SqlDbType.DateTime }, { typeof(Guid), SqlDbType.UniqueIdentifier }, { typeof(byte[]), SqlDbType.VarBinary }
        };

        private readonly GenericConnection _connection;
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        public GenericCommand(GenericConnection connection) => _connection = connection;

        public GenericCommandBehaviour Behaviour { get; set; }
        public bool UseEnhancedTimeout { get; set; }
        public string CommandText { get; set; }

        public string DynamicSql => CommandText + (_parameters.Count == 0 ? string.Empty : " -- " + string.Join(", ", _parameters.Select(p => p.ParameterName + "=" + p.Value)));

        /// <summary>Binds a value as the given type; text such as "5" from a URL key is converted to it.</summary>
        public void AppendInParameter(string name, Type type, object value)
        {
            var parameter = new SqlParameter("@" + name, Types.TryGetValue(type ?? typeof(string), out var dbType) ? dbType : SqlDbType.Variant);
            if (value != null && type != null && !(value is DBNull) && value.GetType() != type)
            {
                value = type == typeof(Guid) ? Guid.Parse(value.ToString()) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            parameter.Value = value ?? DBNull.Value;
            _parameters.Add(parameter);
        }

        public void AppendOutParameter(string name, Type type)
        {
            _parameters.Add(new SqlParameter("@" + name, Types[type]) { Direction = ParameterDirection.Output });
        }

        public object GetParameterValue(string name) => _parameters.First(p => p.ParameterName == "@" + name).Value;

        internal SqlCommand Create()
        {
            var command = new SqlCommand(CommandText, _connection.Open(), _connection.Transaction);
            if (UseEnhancedTimeout) command.CommandTimeout = 300;
            command.Parameters.AddRange(_parameters.ToArray());
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (var command = Create())
            {
                var result = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return result;
            }
        }

        public IGenericReader ExecuteReader() => new GenericReader(Create());

        public IGenericReader ExecuteReader(GenericReaderBehaviour behaviour) => ExecuteReader();
    }

    internal class GenericReader : IGenericReader
    {
        private readonly SqlCommand _command;
        private readonly SqlDataReader _reader;

        public GenericReader(SqlCommand command)
        {
            _command = command;
            _reader = command.ExecuteReader();
        }

        public bool Read() => _reader.Read();
        public bool HasRows => _reader.HasRows;
        public object GetValue(string name) => _reader.GetValue(_reader.GetOrdinal(name));
        public string GetString(string name) => Convert.ToString(GetValue(name), CultureInfo.InvariantCulture);

        public void Dispose()
        {
            _reader.Dispose();
            _command.Parameters.Clear();
            _command.Dispose();
        }
    }

    public class Lookup
    {
        private readonly GenericConnection _connection;

        public Lookup(GenericConnection connection) => _connection = connection;

        public string GetString(string field, string table, string where, string defaultValue)
        {
            using (var reader = _connection.ExecuteReader($"SELECT TOP 1 {field} FROM {table} WHERE {where}"))
            {
                return reader.Read() && !(reader.GetValue(field) is DBNull) ? reader.GetString(field) : defaultValue;
            }
        }

        public bool RowExists(string field, string table, string where)
        {
            using (var reader = _connection.ExecuteReader($"SELECT TOP 1 {field} FROM {table} WHERE {where}"))
            {
                return reader.Read();
            }
        }
    }

    public class GenericRow
    {
        private readonly object[] _values;
        private readonly GenericRowSet _set;

        internal GenericRow(GenericRowSet set, object[] values)
        {
            _set = set;
            _values = values;
        }

        /// <summary>A database NULL reads as null.</summary>
        public object this[string name]
        {
            get
            {
                var value = _values[_set.Columns.FindIndex(c => c.Name == name)];
                return value is DBNull ? null : value;
            }
        }

        public byte[] GetBytes(string name) => this[name] as byte[];

        public string GetString(int ordinal) => Convert.ToString(_values[ordinal], CultureInfo.InvariantCulture);
    }

    public class GenericRowSet
    {
        public List<ColumnInfo> Columns { get; } = new List<ColumnInfo>();
        public List<GenericRow> Rows { get; } = new List<GenericRow>();

        /// <summary>Reads the columns (with key information) and the rows of a reader.</summary>
        internal void Load(SqlDataReader reader)
        {
            Columns.Clear();
            Rows.Clear();
            var schema = reader.GetSchemaTable();
            var ordinals = new List<int>();
            foreach (DataRow row in schema.Rows)
            {
                var name = (string)row["ColumnName"];
                if (row["IsHidden"] is true || name == SqlDialect.RowNumberColumn) continue;
                ordinals.Add((int)row["ColumnOrdinal"]);
                Columns.Add(new ColumnInfo
                {
                    Name = name,
                    DataType = (Type)row["DataType"],
                    BaseTableName = row["BaseTableName"] as string,
                    IsPrimaryKey = row["IsKey"] is true,
                    IsAutoIncrement = row["IsAutoIncrement"] is true,
                    IsReadOnly = row["IsReadOnly"] is true || row["IsAutoIncrement"] is true || row["IsRowVersion"] is true,
                    IsRowVersion = row["IsRowVersion"] is true,
                    AllowDBNull = !(row["AllowDBNull"] is false),
                    MaxLength = row["ColumnSize"] is int size ? size : -1
                });
            }

            while (reader.Read())
            {
                Rows.Add(new GenericRow(this, ordinals.Select(reader.GetValue).ToArray()));
            }
        }
    }

    public class GenericRowSetAdapter
    {
        private readonly GenericConnection _connection;

        public GenericRowSetAdapter(IGenericDevice device) => _connection = device.GenericConnection;

        public void Fill(GenericRowSet rowSet, string sql) => Fill(rowSet, _connection.CreateSqlStringCommand(sql));

        public void Fill(GenericRowSet rowSet, IGenericCommand command)
        {
            using (var sqlCommand = ((GenericCommand)command).Create())
            using (var reader = sqlCommand.ExecuteReader(CommandBehavior.KeyInfo))
            {
                rowSet.Load(reader);
            }
        }
    }
}

namespace Sagede.OfficeLine.Data.Schema
{
    using Sagede.OfficeLine.Data;

    public class ColumnInfo
    {
        public string Name { get; set; }
        public Type DataType { get; set; }
        public string BaseTableName { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsAutoIncrement { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsRowVersion { get; set; }
        public bool AllowDBNull { get; set; }
        public int MaxLength { get; set; }
    }

    public interface ITableInfo
    {
        string Name { get; }
        IEnumerable<ColumnInfo> Columns { get; }
        IEnumerable<ColumnInfo> PrimaryKeyColumns { get; }
        bool SupportsMandantColumn { get; }
        bool SupportsTanColumn { get; }
        ColumnInfo TanColumn { get; }
    }

    /// <summary>A table as the database describes it; the TAN column is not known here.</summary>
    public class TableInfo : ITableInfo
    {
        public string Name { get; set; }
        public IEnumerable<ColumnInfo> Columns { get; set; }
        public IEnumerable<ColumnInfo> PrimaryKeyColumns => Columns.Where(c => c.IsPrimaryKey);
        public bool SupportsMandantColumn => Columns.Any(c => c.Name.Equals("Mandant", StringComparison.OrdinalIgnoreCase));
        public bool SupportsTanColumn => TanColumn != null;
        public ColumnInfo TanColumn { get; set; }
    }

    public class SchemaInfoProvider
    {
        private readonly GenericConnection _connection;

        public SchemaInfoProvider(GenericConnection connection) => _connection = connection;

        public ITableInfo GetTableInfo(string table)
        {
            var rowSet = new GenericRowSet();
            new GenericRowSetAdapter(new Device(_connection)).Fill(rowSet, "SELECT TOP(0) * FROM " + table);
            return new TableInfo { Name = table, Columns = rowSet.Columns };
        }

        private class Device : IGenericDevice
        {
            public Device(GenericConnection connection) => GenericConnection = connection;
            public GenericConnection GenericConnection { get; }
        }
    }
}

namespace Sagede.OfficeLine.Data.Entities.Main
{
    using System.Collections.Generic;
    using Sagede.OfficeLine.Data.Schema;

    /// <summary>
    /// The ERP's own catalogue of its main entity tables: the stand-in knows the four that the plug-ins'
    /// resource controllers write (accounts, cost centres, projects, staff), their columns read from the
    /// current Mandant's database; no TAN column.
    /// </summary>
    public class MainEntityTableInfo
    {
        private static readonly string[] Known = { "KHKKontokorrent", "KHKKostenstellen", "KHKProjekte", "KHKMitarbeiter" };

        public static MainEntityTableInfo Instance { get; } = new MainEntityTableInfo();

        public ITableInfo GetTableInfo(string table) => System.Array.IndexOf(Known, table) >= 0
            ? Sagede.ApplicationServer.OfficeLine.ServiceContext.Current.Mandant.MainDevice.SchemaInfoProvider.GetTableInfo(table)
            : throw new KeyNotFoundException("No main entity table info for " + table);
    }
}
