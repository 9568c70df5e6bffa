/*
 * Wraps one SQL Server connection for ADO.NET reads, writes, deletes, script runs and a stored
 * procedure call, building its connection string from the Server, User, Password, Database and
 * IntegratedSecurity values the constructors set. Most data methods share one shape: Connect
 * reuses an open connection or opens a new one through Open, the work runs in a try that stores
 * any exception, Disconnect runs, and then the stored exception is rethrown. Disconnect closes
 * only when KeepAlive is false, so with KeepAlive set one connection serves a run of calls until
 * Close shuts it. When Connect returns false, the methods throw ConnectionFailed instead of doing
 * any work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IO = System.IO;

using VELTEVIK.Types;
using VELTEVIK.Types.Exceptions;

namespace VELTEVIK.Common
{
	/// <summary>
	/// Provides a Wrapper for SQL Server CLR Server Data Connections
	/// </summary>
	public class VeltevikSqlWrapper : VeltevikDbWrapper
	{
		/// <summary>
		/// Replaced by a new SqlConnection on every Open and used by all data methods between
		/// Connect and Disconnect.
		/// </summary>
		private SqlConnection Connection;
		/// <summary>
		/// Set true only when Open sees the Open state; Connect still rechecks Connection.State
		/// before trusting it.
		/// </summary>
		private bool _connected;

		/// <summary>
		/// SQL login with an explicit default database.
		/// </summary>
		public VeltevikSqlWrapper(string _Server, string _User, string _Password, string _Database)
		{
			Server = _Server;
			User = _User;
			Password = _Password;
			Database = _Database;
		}

		/// <summary>
		/// No Database is set, so Open leaves InitialCatalog out and the login's default database
		/// applies.
		/// </summary>
		public VeltevikSqlWrapper(string _Server, string _User, string _Password)
		{
			Server = _Server;
			User = _User;
			Password = _Password;
		}

		/// <summary>
		/// Windows integrated security; User and Password stay unset and Open does not read them.
		/// </summary>
		public VeltevikSqlWrapper(string _Server, string _Database)
		{
			Server = _Server;
			Database = _Database;
			IntegratedSecurity = true;
		}

		/// <summary>
		/// Connect to the Database if it is not connected yet.
		/// </summary>
		public override bool Connect()
		{
			// Any exception while reading the state also leads to opening a fresh connection.
			if (_connected)
			{
				try
				{
					if (Connection.State == ConnectionState.Open)
						return true;
					else
						_connected = false;
				}
				catch
				{
					_connected = false;
				}
			}

			// Reached when there was never a connection or the previous one is no longer open.
			return Open();
		}

		/// <summary>
		/// Close the connection but only if KeepAlive is false, otherwise just clear the connection for the next instance
		/// </summary>
		public void Disconnect()
		{
			try
			{
				// With KeepAlive true nothing happens, so Connection and _connected stay as they
				// are for the next call.
				if (KeepAlive == false)
				{
					if (Connection.State == ConnectionState.Open)
						Connection.Close();

					_connected = false;
				}
			}
			catch 
			{
				// ignored
			}
		}

		/// <summary>
		/// Creates a new connection and opens it
		/// </summary>
		private bool Open()
		{
			Connection = new SqlConnection();
			SqlConnectionStringBuilder ConnectionBuilder = new SqlConnectionStringBuilder();
			ConnectionBuilder.DataSource = Server;
            // An empty Database leaves InitialCatalog out of the connection string.
            if (!string.IsNullOrEmpty(Database))
                ConnectionBuilder.InitialCatalog = Database;

			if (IntegratedSecurity == false)
			{
				ConnectionBuilder.UserID = User;
				// A null password leaves the Password key out of the string.
				if (Password != null)
					ConnectionBuilder.Password = Password;
			}
			else
			{
				ConnectionBuilder.IntegratedSecurity = true;
			}

			Connection.ConnectionString = ConnectionBuilder.ConnectionString;
			// Connection.Open throws when it cannot connect, so that exception reaches the caller
			// of Connect rather than a false return.
			Connection.Open();
			if (Connection.State == ConnectionState.Open)
			{
				_connected = true;
				return true;
			}
			
			return false;
		}

		public override void Close()
		{
			// KeepAlive is forced false only for this Disconnect so the connection really closes,
			// then restored so later calls keep the caller's setting.
			var keepalive = KeepAlive;
			KeepAlive = false;
			Disconnect();
			KeepAlive = keepalive;
		}

		public override DataTable GetData(string SourceObject, string WhereClause, string OrderBy)
		{
			DataTable dt = new DataTable();
			if (Connect())
			{
				Exception exc = null;
				try
				{
					StringBuilder Statement = new StringBuilder();
					// For example ("Orders", "Id > 5", null) gives "SELECT * FROM Orders WHERE Id
					// > 5"; the clauses are inserted as given.
					Statement.Append("SELECT * FROM " + SourceObject);

					if (string.IsNullOrEmpty(WhereClause) == false)
						Statement.Append(" WHERE " + WhereClause);

					if (string.IsNullOrEmpty(OrderBy) == false)
						Statement.Append(" ORDER BY " + OrderBy);

					Log(Statement.ToString());
					SqlDataAdapter da = new SqlDataAdapter(Statement.ToString(), Connection);
					// Timeout in seconds.
					da.SelectCommand.CommandTimeout = 300;
					// FillSchema before Fill gives dt the source column types and primary key, so
					// the returned table can be used with key lookups.
					da.FillSchema(dt, SchemaType.Source);
					da.Fill(dt);
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				// Disconnect runs before the rethrow so a failed query still releases the
				// connection when KeepAlive is false.
				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}

			return dt;
		}

		public override DataTable GetData(string SourceObject, string WhereClause)
		{
			return GetData(SourceObject, WhereClause, null);
		}

		public override DataTable GetData(string SourceObject)
		{
			return GetData(SourceObject, null, null);
		}

        public override DataTable GetDataBySelect(string Statement, bool DatabaseConstraints = false)
		{
			DataTable dt = new DataTable();
			
			if (Connect())
			{
				Exception exc = null;
				try
				{
					Log(Statement);
					SqlDataAdapter da = new SqlDataAdapter(Statement, Connection);
					da.SelectCommand.CommandTimeout = 300;
					da.FillSchema(dt, SchemaType.Source);
					da.Fill(dt);

					// Constraints are removed only after Fill, so key violations in the loaded
					// rows still fail during Fill; clearing afterwards lets callers edit the table
					// without them.
					if (DatabaseConstraints == false)
						dt.Constraints.Clear();
				}
				catch (Exception ex) 
				{ 
					exc = ex;

					try
					{
						// When Fill fails on constraints, ADO.NET marks the offending rows with
						// RowError; the last such row's message becomes the thrown exception, with
						// the original kept as its inner exception.
						foreach (DataRow row in dt.Rows)
						{
							if (string.IsNullOrEmpty(row.RowError) == false)
								exc = new Exception(row.RowError, ex);
						}
					}
					catch 
					{
						// ignored
					}
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}

			return dt;
		}

		public DataTable UpsertDataBatch(DataTable Data)
		{
			if (Connect())
			{
				// SqlCommandBuilder derives UPDATE, DELETE and INSERT from this SELECT, which
				// needs a primary key on the table.
				SqlDataAdapter Adapter = new SqlDataAdapter("SELECT * FROM " + Data.TableName, Connection);
				SqlCommandBuilder Builder = new SqlCommandBuilder(Adapter);
				Builder.QuotePrefix = "[";
				Builder.QuoteSuffix = "]";
				Adapter.TableMappings.Add("Table", Data.TableName); // This step is required for the Merge to work!

				// Clones are taken before the builder is disposed, so the adapter keeps its own
				// copies of the generated commands.
				Adapter.UpdateCommand = Builder.GetUpdateCommand().Clone();
				Adapter.DeleteCommand = Builder.GetDeleteCommand().Clone();
				Adapter.InsertCommand = Builder.GetInsertCommand().Clone();
				Builder.Dispose();

                // Each insert also selects the new row by SCOPE_IDENTITY() on the first primary
                // key column, so Data must have a primary key.
                Adapter.InsertCommand.CommandText += "; SELECT * FROM " + Data.TableName + " WHERE " + Data.PrimaryKey[0].ColumnName + " = SCOPE_IDENTITY();";
                // None means the selected row is not copied back, so the rows in Updates keep the
                // values they were sent with.
                Adapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;

				// Load the current table and all columns for our returned DataTable
				DataTable Existing = new DataTable(Data.TableName);
				// AddWithKey gives Existing the primary key, which Merge needs to match rows from
				// Data to stored rows instead of appending them as new.
				Adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
				Adapter.Fill(Existing);

				// Only merges datatable updates
				Existing.Merge(Data, false);

				// GetChanges and set states for new objects or modified ones
				DataTable Updates = Existing.GetChanges();

				// GetChanges gives null when the merge changed nothing; the method then returns
				// null without writing.
				if (Updates != null)
					Adapter.Update(Updates);

				Disconnect();

				return Updates;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}

		#region write methods
		public override void UpdateData(DataTable Data, string WhereClause)
		{
			if (Connect())
			{
				Exception exc = null;
				try
				{
					StringBuilder Statement = new StringBuilder();
					// This SELECT only gives the builder its schema; the rows written are those in
					// Data, matched by the table's key.
					Statement.Append("SELECT * FROM " + Data.TableName);

					if (!string.IsNullOrEmpty(WhereClause))
						Statement.Append(" WHERE " + WhereClause);

					SqlDataAdapter da = new SqlDataAdapter(Statement.ToString(), Connection);
					var builder = new SqlCommandBuilder(da);
					da.UpdateCommand = builder.GetUpdateCommand();
					Log(da.UpdateCommand.CommandText);
					da.UpdateCommand.CommandTimeout = 300;
					da.Update(Data);
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}

		/// <summary>
		/// Inserts the row into the database that is set to RowState.Added
		/// </summary>
		public override DataTable InsertData(DataTable Data)
		{
			if (Connect())
			{
				Exception exc = null;
				try
				{
					// WHERE 1=2 returns no rows, so only the schema is read for the builder.
					SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM " + Data.TableName + " WHERE 1=2", Connection);
                    var builder = new SqlCommandBuilder(da);
                    var tmpcmd = builder.GetInsertCommand();
                    // The builder's INSERT text is extended with a SELECT of the new row, with
                    // Data.Columns[0] taken as the identity column.
                    da.InsertCommand = new SqlCommand(tmpcmd.CommandText + ";SELECT * from " + Data.TableName + " where " + Data.Columns[0].ColumnName + " = SCOPE_IDENTITY();", Connection);
                    foreach (SqlParameter param in tmpcmd.Parameters)
                    {
                        // Parameters are copied by name, type, size and source column so Update
                        // fills each one from the matching column of every Added row.
                        var iparam = new SqlParameter(param.ParameterName, param.SqlDbType, param.Size, param.SourceColumn);
                        da.InsertCommand.Parameters.Add(iparam);
                    }

                    // Both copies output parameters and the first returned row into the DataRow,
                    // so server-generated ids and defaults land in Data.
                    da.InsertCommand.UpdatedRowSource = UpdateRowSource.Both;
					da.MissingSchemaAction = MissingSchemaAction.AddWithKey;

					Log(da.InsertCommand.CommandText);
					da.InsertCommand.CommandTimeout = 300;
					da.Update(Data);
					// Leaves every row Unchanged in the table returned to the caller.
					Data.AcceptChanges();
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;

				return Data;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}

		/// <summary>
		/// Inserts the row into the database that is set to RowState.Added
		/// </summary>
		public void InsertDataBatch(DataTable Data)
		{
			if (Connect())
			{
				Exception exc = null;
				try
				{
					SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM " + Data.TableName + " WHERE 1=2", Connection);
					var builder = new SqlCommandBuilder(da);
					da.InsertCommand = builder.GetInsertCommand();
					// None copies nothing back from the server, so identity columns in Data keep
					// whatever values they had on the client.
					da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
					da.MissingSchemaAction = MissingSchemaAction.AddWithKey;

					Log(da.InsertCommand.CommandText);
					da.InsertCommand.CommandTimeout = 300; 
					
					da.Update(Data);
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}

		public override int DeleteData(string TableName, string WhereClause)
		{
			if (Connect())
			{
				int Count = 0;
				Exception exc = null;
				try
				{
					// The table name is wrapped in brackets; an empty WhereClause deletes every
					// row of the table.
					string Statement = "DELETE FROM [" + TableName + "]";
					if (!string.IsNullOrEmpty(WhereClause))
						Statement += " WHERE " + WhereClause;

					SqlCommand dbcmd = new SqlCommand(Statement, Connection);
					// One hour, longer than the 300 seconds used by the other commands.
					dbcmd.CommandTimeout = 3600;
					Log(Statement);
					Count = dbcmd.ExecuteNonQuery();
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;
				else
					return Count;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}
		#endregion

		/// <summary>
		/// Helper function to parse all columns of a database table into DataColumns
		/// </summary>
		public override List<DataColumn> GetColumns(string ViewName, string IdColumn)
		{
			var Columns = new List<DataColumn>();

			if(Connect())
			{
				Exception exc = null;
				try
				{
					SqlCommand dbcmd = new SqlCommand("SELECT * FROM information_schema.columns WHERE table_name = @table_name", Connection);
					// A null ViewName is passed as an empty string rather than a null value.
					dbcmd.Parameters.AddWithValue("@table_name", (object)ViewName ?? string.Empty);
					Log(dbcmd.CommandText);
					var dataReader = dbcmd.ExecuteReader();
					while (dataReader.Read() == true)
					{
						DataColumn Column = new DataColumn();
						Column.ColumnName = dataReader["COLUMN_NAME"].ToString();
						// GetTypeFomDB maps only int and datetime; every other SQL type becomes
						// string.
						Column.DataType = GetTypeFomDB(dataReader["DATA_TYPE"].ToString());
			
						// avoid duplicates
						if (Columns.FindIndex(item => (item.Equals(Column))) == -1 
							// Check the Id Column Name
							&& Column.ColumnName != IdColumn)
							Columns.Add(Column);
					}
					dataReader.Close();
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				// This path throws ConnectionFailed without the localized inner message the other
				// methods attach.
				throw new ConnectionFailed();
			}

			return Columns;
		}

		public override void ExecuteNonReader(string Statement, VeltevikObject SetObject = null)
		{
			if (Connect())
			{
				Exception exc = null;
				try
				{
					Log(Statement);
					SqlCommand cmd = new SqlCommand(Statement, Connection);

					if (SetObject != null)
					{
						foreach (VeltevikColumn column in SetObject.Columns)
						{
							// Only columns reporting IsUpdated become parameters, so the statement
							// may reference only those names.
							if (column.IsUpdated() == true)
							{
								// The parameter is named "@" plus the column name; a column
								// without HasValue sends SQL NULL.
								var dbparam = new SqlParameter("@" + column.Name, DBNull.Value);
								if (column.HasValue == true)
									dbparam.Value = column.Value;
								
								dbparam.Direction = ParameterDirection.Input;
								dbparam.IsNullable = true;
								// Integer maps to Int, Numeric to Float, Datetime to DateTime, and
								// every other type to NVarChar.
								switch (column.ColumnType)
								{
									case ColumnTypes.Integer:
										dbparam.SqlDbType = SqlDbType.Int;
										break;
									case ColumnTypes.Numeric:
										dbparam.SqlDbType = SqlDbType.Float;
										break;
									case ColumnTypes.Datetime:
										dbparam.SqlDbType = SqlDbType.DateTime;
										break;
									default:
										dbparam.SqlDbType = SqlDbType.NVarChar;
										break;
								}
								cmd.Parameters.Add(dbparam);
							}
						}
					}

					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					exc = ex;
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}

		public override void ExecuteScript(string Script)
		{
			if (Connect())
			{
				Exception exc = null;
				try
				{
					// Splits only on GO alone on a line with CRLF on both sides: "A\r\nGO\r\nB"
					// gives "A" and "B", while a leading or trailing GO, or LF-only endings, stay
					// in the text sent.
					var texts = Script.Split(new string[] { "\r\nGO\r\n" }, StringSplitOptions.RemoveEmptyEntries);
					// Batches run in order on one connection with no transaction opened here; the
					// first failure stops the rest and earlier batches stay applied.
					foreach (var text in texts)
					{
						if (!string.IsNullOrEmpty(text))
						{
							Log(text);
							SqlCommand cmd = new SqlCommand(text, Connection);
							cmd.ExecuteNonQuery();
						}
					}
				}
				catch (Exception ex)
				{
					exc = ex;
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}


		public void ExecuteNonReader(string Statement, List<VeltevikColumn> Columns, out int ScopeId, bool HasAutoId)
		{
			if (Connect())
			{
				// Assigned before the try because out parameters must be set on every path that
				// returns.
				ScopeId = 0;
				Exception exc = null;
				try
				{
					// The test is case-insensitive but needs "insert" at the very start: " INSERT"
					// with a leading space gets no identity query.
					if (Statement.ToLower().StartsWith("insert") & HasAutoId)
						Statement += ";SELECT SCOPE_IDENTITY();";

					Log(Statement);
					SqlCommand cmd = new SqlCommand(Statement, Connection);

					// Unlike the other ExecuteNonReader overload, every column becomes a
					// parameter, updated or not.
					foreach (VeltevikColumn column in Columns)
					{
						var dbparam = new SqlParameter("@" + column.Name, DBNull.Value);
						if (column.HasValue == true)
							dbparam.Value = column.Value;
						
						dbparam.Direction = ParameterDirection.Input;
						dbparam.IsNullable = true;
						switch (column.ColumnType)
						{
							case ColumnTypes.Integer:
								dbparam.SqlDbType = SqlDbType.Int;
								break;
							case ColumnTypes.Numeric:
								dbparam.SqlDbType = SqlDbType.Float;
								break;
							case ColumnTypes.Datetime:
								dbparam.SqlDbType = SqlDbType.DateTime;
								break;
							default:
								dbparam.SqlDbType = SqlDbType.NVarChar;
								break;
						}
						cmd.Parameters.Add(dbparam);
					}

					if (Statement.ToLower().StartsWith("insert") & HasAutoId)
					{
						// The INSERT returns no result set, so the scalar is the value of
						// SCOPE_IDENTITY() and becomes ScopeId.
						object id = cmd.ExecuteScalar();
						ScopeId = id.ToVeltevikString().ToInt();
					}
					else
					{
						cmd.ExecuteNonQuery();
						ScopeId = 0;
					}
				}
				catch (Exception ex) 
				{ 
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}

		/// <summary>
		/// Runs a SELECT whose values are given as @parameters (named as the columns, typed as in ExecuteNonReader)
		/// </summary>
		public DataTable GetDataBySelect(string Statement, List<VeltevikColumn> Columns)
		{
			DataTable dt = new DataTable();
			// Command connects and may throw ConnectionFailed before the try, so Disconnect is not
			// run when connecting fails.
			SqlCommand cmd = Command(Statement, Columns);
			try
			{
				// No FillSchema here, so dt gets column types from the result but no keys or
				// constraints.
				new SqlDataAdapter(cmd).Fill(dt);
			}
			finally
			{
				Disconnect();
			}
			return dt;
		}

		/// <summary>
		/// Runs a statement whose values are given as @parameters and returns the count of rows it affected
		/// </summary>
		public int ExecuteNonQuery(string Statement, List<VeltevikColumn> Columns)
		{
			SqlCommand cmd = Command(Statement, Columns);
			try
			{
				// The count is returned from inside the try; finally still disconnects before the
				// caller gets it.
				return cmd.ExecuteNonQuery();
			}
			finally
			{
				Disconnect();
			}
		}

		private SqlCommand Command(string Statement, List<VeltevikColumn> Columns)
		{
			// Connects but never disconnects; both callers close through Disconnect in a finally
			// block.
			if (!Connect())
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			Log(Statement);
			SqlCommand cmd = new SqlCommand(Statement, Connection);
			cmd.CommandTimeout = 300;
			foreach (VeltevikColumn column in Columns)
			{
				SqlDbType type = column.ColumnType == ColumnTypes.Integer ? SqlDbType.Int : column.ColumnType == ColumnTypes.Numeric ? SqlDbType.Float
					: column.ColumnType == ColumnTypes.Datetime ? SqlDbType.DateTime : SqlDbType.NVarChar;
				// Unlike ExecuteNonReader, HasValue is not checked: a null Value is sent as
				// DBNull, anything else as is.
				cmd.Parameters.Add(new SqlParameter("@" + column.Name, type) { Value = column.Value ?? DBNull.Value });
			}
			return cmd;
		}

		public int ExecuteCrmIdProcedure(string TableName)
		{
			if (Connect())
			{
				Exception exc = null;
				try
				{
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = Connection;
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "eware_get_identity_id";

					var param = cmd.Parameters.Add("@table_name", SqlDbType.NVarChar);
					var retVal = cmd.Parameters.Add("@return_value", SqlDbType.Int);
					// ReturnValue receives the procedure's RETURN value, not a result set row.
					retVal.Direction = ParameterDirection.ReturnValue;
					param.Value = TableName;

					var dataReader = cmd.ExecuteReader();
					Disconnect();
					dataReader.Close();
					// ADO.NET fills a ReturnValue parameter only after the reader is closed, so it
					// is read after dataReader.Close.
					if (retVal.Value != null)
						return (int)retVal.Value;
					else
						return 0;
				}
				catch (Exception ex) 
				{
					exc = ex; 
				}

				Disconnect();

				if (exc != null)
					throw exc;
				return 0;
			}
			else
			{
				throw new ConnectionFailed(new Exception(GlobalLocalizedStrings.Localize("ERR_ConnectionClosed")));
			}
		}



		private Type GetTypeFomDB(String dbtype)
		{
			// Lowercased first, so "INT" gives typeof(int) while "bigint" or "decimal" fall to
			// typeof(string).
			switch (dbtype.ToLower())
			{
				case "int": return typeof(int);
				case "datetime": return typeof(DateTime);
				default: return typeof(string);
			}
		}
	}
}
