/*
 * Exercises the persistence jobs of VeltevikDatabaseWrapper on the database that DatabaseFixture
 * creates. xUnit builds that fixture once for the class and shares it across these tests. Each
 * test reaches the wrapper through its singleton Instance and creates its own rows, using
 * connection IDs and names no other test here uses, and most tests delete those rows at the end.
 * Some tests run DataServiceSql directly on local ConnectionBase subclasses instead. One subclass
 * records statements and returns fixed names; the other fails its first write. These tests need no
 * database rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.PropertyGridEditors;
using Xunit;

namespace VELTEVIK.Common.Tests
{
    /// <summary>The server's persistence jobs, each as the server's callers use it, on the database of the fixture.</summary>
    public class DatabaseWrapperTests : IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// The shared fixture, kept for direct SQL through Db.Sql().
        /// </summary>
        private readonly DatabaseFixture Db;
        private static VeltevikDatabaseWrapper W { get { return VeltevikDatabaseWrapper.Instance; } }

        public DatabaseWrapperTests(DatabaseFixture fixture) { Db = fixture; }

        /// <summary>
        /// SaveProcess returns the stored process, and its ID is used for every later lookup. Each
        /// test passes its own pair of connection IDs.
        /// </summary>
        private static ProcessBase NewProcess(int source, int target, string name)
        {
            return W.SaveProcess(new ProcessBase() { Name = name, SourceConnectionId = source, TargetConnectionId = target, SourceObject = "adressen", TargetObject = "account" });
        }

        [Fact]
        public void SqlWrapperCreatesInsertsUpdatesReadsAndDeletes()
        {
            var sql = Db.Sql();
            // ExecuteScript splits on GO lines, as the CreateDatabase script needs. The table
            // starts with one row, whose identity is 1.
            sql.ExecuteScript("CREATE TABLE T1 (t_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY, t_name NVARCHAR(50) NULL, t_count INT NULL)\r\nGO\r\nINSERT INTO T1 (t_name, t_count) VALUES ('a', 1)\r\nGO\r\n");
            // WHERE 1=2 returns no rows but does return the columns, which gives a schema to build
            // a new row from.
            DataTable table = sql.GetDataBySelect("SELECT * FROM T1 WHERE 1=2");
            // The table name is set by hand before inserting, because a table read through a
            // select does not carry it. The inserted row gets identity 2, which is read back from
            // the returned table.
            table.TableName = "T1";
            DataRow row = table.NewRow();
            row["t_name"] = "b";
            row["t_count"] = 2;
            table.Rows.Add(row);
            Assert.Equal(2, (int)sql.InsertData(table).Rows[0]["t_id"]);

            DataTable data = sql.GetData("T1", "t_id = 2");
            data.TableName = "T1";
            data.Rows[0]["t_name"] = "c";
            sql.UpdateData(data, "t_id = 2");
            // Parameters are passed as a VeltevikObject. The column count binds to @count with the
            // value 7.
            var set = new VeltevikObject("T1");
            set.Columns.Add(new VeltevikColumn("count", ColumnTypes.Integer, 7, true));
            sql.ExecuteNonReader("UPDATE T1 SET t_count = @count WHERE t_name = 'c'", set);
            Assert.Equal(7, (int)sql.GetDataBySelect("SELECT t_count FROM T1 WHERE t_name = 'c'").Rows[0][0]);
            // DeleteData returns the number of rows removed. After row 1 is deleted, only the
            // updated row 2 remains.
            Assert.Equal(1, sql.DeleteData("T1", "t_id = 1"));
            Assert.Single(sql.GetData("T1").Rows);
        }

        [Fact]
        public void DatabaseIsCreatedFromTheScriptAndUpdateRunsOnIt()
        {
            // The fixture has already run the script once, so this run goes over an existing
            // schema.
            Db.Sql().ExecuteScript(DatabaseFixture.Script("CreateDatabase"));
            var tables = Db.Sql().GetDataBySelect("SELECT DISTINCT TABLE_NAME FROM INFORMATION_SCHEMA.COLUMNS").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            foreach (var name in new[] { "Connections", "Processes", "Actions", "DataService", "DataServiceQueue", "ServiceData", "DataMapping", "IntData", "ChangedData", "Logs", "Users", "ServerInfo" })
                Assert.Contains(name, tables);
        }

        [Fact]
        public void ProcessesAndActions()
        {
            var process = NewProcess(1, 2, "P1");
            List<string> warnings;
            Assert.Equal("P1", W.GetProcessById(process.ID, false).Name);
            Assert.Contains(W.GetProcesses(out warnings, false), p => p.ID == process.ID);

            // Three actions are saved: one past due and tagged with a Scheduled previous start
            // type, one due in an hour, and one past due but already Complete.
            var due = new VeltevikAction() { ProcessId = process.ID, ExecuteDate = DateTime.Now.AddMinutes(-1) };
            due.SetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE.ToString(), ActionStartTypes.Scheduled);
            W.SaveAction(due);
            W.SaveAction(new VeltevikAction() { ProcessId = process.ID, ExecuteDate = DateTime.Now.AddHours(1) });
            W.SaveAction(new VeltevikAction() { ProcessId = process.ID, ExecuteDate = DateTime.Now.AddMinutes(-1), Status = ActionStatus.Complete });
            // New actions are saved as Pending, so only the two not marked Complete match.
            Assert.Equal(2, W.GetActions("act_procId = " + process.ID + " AND act_status = '" + ActionStatus.Pending + "'").Count);

            // Only the due, pending action is handed to server-a. The future action and the
            // completed one are left out, and the claim records server-a's GUID on the action.
            var taken = W.GetActionsForServer("server-a", 5).FindAll(a => a.ProcessId == process.ID);
            Assert.Equal(new[] { due.ID }, taken.Select(a => a.ID));
            Assert.Equal("server-a", W.GetActionsById(due.ID).ServerGuid);
            Assert.Equal(ActionStartTypes.Scheduled, W.GetActionsById(due.ID).GetParam<ActionStartTypes>(DefaultParamNames.PREVIOUS_STARTTYPE));
            // Once server-a has claimed the action, server-b is not given it.
            Assert.DoesNotContain(W.GetActionsForServer("server-b", 5), a => a.ID == due.ID);

            // Deleting by process removes all three actions, whatever their status.
            Assert.Equal(3, W.DeleteAction(processId: process.ID));
            W.DeleteProcess(process.ID);
            Assert.Null(W.GetProcessById(process.ID));
        }

        [Fact]
        public void DataServicesServiceActionsAndServiceData()
        {
            var process = NewProcess(3, 4, "P2");
            // The service targets connection 4 and object account. The lookup with ACCOUNT in
            // upper case still finds it, while contact on the same connection finds nothing.
            var service = W.SaveDataService(new DataServiceBase() { Name = "S1", Process = new ProcessChoice(process.ID, "P2"), TargetConnectionId = 4, TargetObject = "account", Visible = true,
                Query = new VeltevikQuery() { Columns = new List<VeltevikQuerySchemaColumn>() { new VeltevikQuerySchemaColumn() { Name = "Name", ColumnType = ColumnTypes.String } } } });
            List<string> warnings;
            Assert.Single(W.GetDataServiceInfos(out warnings, 4, "1", "ACCOUNT", null));
            Assert.Empty(W.GetDataServices(out warnings, 4, "1", "contact", null));

            // SaveServiceAction returns the stored action with its ID. A new action counts as
            // Pending.
            var action = W.SaveServiceAction(new VeltevikServiceAction() { DataServiceId = service.ID, ExecuteDate = DateTime.Now.AddMinutes(-1) });
            Assert.Single(W.GetServiceActions("dasq_daseid = " + service.ID + " AND dasq_status = '" + ServiceActionStatus.Pending + "'"));
            Assert.Contains(W.GetServiceActionsForServer("server-a", 5), a => a.ID == action.ID);
            // Saving the action as InProgress is what makes DataServiceIsRunning report true.
            action.Status = ServiceActionStatus.InProgress;
            W.SaveServiceAction(action);
            Assert.True(W.DataServiceIsRunning(service.ID));

            // Service data is stored against a data mapping, so a mapping whose target record is
            // T1 is saved first.
            var mapping = W.SaveDataMapping(new VeltevikDataMapping() { ProcessId = process.ID, SourceRecordId = "A1", TargetRecordId = "T1" });
            var row = new VeltevikRow();
            row.Columns.Add(new VeltevikColumn("Name", ColumnTypes.String, "Anna"));
            var data = new VeltevikQueryResult();
            data.Rows.Add(row);
            W.SaveServiceData(service.ID, mapping.ID, data);
            // The columns are reloaded from the database so that both XML statements use the
            // stored query definition.
            var columns = W.GetDataServiceById(service.ID, false).Query.Columns;
            var result = W.GetServiceDataByQuery(VeltevikUtils.GetServiceXmlStatement(service.ID, "T1", null, null, null, null, columns),
                VeltevikUtils.GetServiceXmlCountStatement(service.ID, "T1", null, null, null, null, columns));
            Assert.Equal(1, result.TotalRowCount);
            Assert.Equal("Anna", result.Rows[0]["Name"].Value.ToVeltevikString());

            // The data is first marked inactive, and only then is the inactive data deleted. After
            // that, the query for T1 finds no rows.
            W.DeactiveServiceData(service.ID);
            W.DeleteInactiveServiceData(service.ID);
            Assert.Empty(W.GetServiceDataByQuery(VeltevikUtils.GetServiceXmlStatement(service.ID, "T1", null, null, null, null, columns), null).Rows);
            Assert.Equal(1, W.DeleteServiceAction(serviceId: service.ID));
            W.DeleteDataService(service.ID);
            Assert.Null(W.GetDataServiceById(service.ID));
        }

        class SqlService : DataServiceSql { }

        /// <summary>A source connection that records each statement and returns names, one of them empty.</summary>
        class RowsConnection : ConnectionBase
        {
            /// <summary>
            /// Holds every query statement the service sends, in call order, so each run's user
            /// substitution can be checked.
            /// </summary>
            public List<string> Statements = new List<string>();
            /// <summary>
            /// The default rows are two names and one empty string. In the COUNT test only the two
            /// non-empty values count.
            /// </summary>
            public object[] Values = { "Anna", "", "Ben" };

            /// <summary>
            /// Ignores the mapping and returns one row for each entry in Values, each with a single
            /// Name column. A null entry gives a column with a null value.
            /// </summary>
            public override VeltevikQueryResult GetQueryData(VeltevikQuery Query, VeltevikDataMapping DataMapping)
            {
                Statements.Add(Query.Statement);
                var result = new VeltevikQueryResult();
                foreach (object name in Values)
                {
                    var row = new VeltevikRow();
                    row.Columns.Add(new VeltevikColumn("Name", ColumnTypes.String, name));
                    result.Rows.Add(row);
                }
                return result;
            }
        }

        /// <summary>
        /// The statement contains the #UserService# placeholder, which each direct run fills in.
        /// The single Name column carries the summary type under test.
        /// </summary>
        private static SqlService NewSqlService(RowsConnection source, QuerySummaryTypes summary)
        {
            return new SqlService() { Source = source, Target = new ConnectionBase(), Query = new VeltevikQuery(QueryTypes.SQL, "SELECT Name FROM Users WHERE Owner = '#UserService#'",
                new List<VeltevikQuerySchemaColumn>() { new VeltevikQuerySchemaColumn() { Name = "Name", ColumnType = ColumnTypes.String, SummaryType = summary } }) };
        }

        [Fact]
        public void SqlServiceDirectRunCountsOnlyRowsWithAValue()
        {
            // With the values Anna, empty and Ben, COUNT gives 2. A null Message means the run
            // reported no error.
            var result = NewSqlService(new RowsConnection(), QuerySummaryTypes.COUNT).RunServiceDirect(new VeltevikDataMapping());
            Assert.Null(result.Message);
            Assert.Equal(2, result.SummaryRow["Name"].Value);
        }

        [Fact]
        public void SqlServiceDirectRunSummarisesNumbersAndWholeNumbers()
        {
            // AVG over a Numeric column of 2.5 and 3.5 gives 3.0.
            var source = new RowsConnection() { Values = new object[] { 2.5, 3.5 } };
            var service = NewSqlService(source, QuerySummaryTypes.AVG);
            service.Query.Columns[0].ColumnType = ColumnTypes.Numeric;
            Assert.Equal(3.0, service.RunServiceDirect(new VeltevikDataMapping()).SummaryRow["Name"].Value);
            // An empty value does not fail the run.
            source.Values = new object[] { 2.5, null, 3.5 };
            // With a null between 2.5 and 3.5, MAX still gives 3.5.
            service.Query.Columns[0].SummaryType = QuerySummaryTypes.MAX;
            Assert.Equal(3.5, service.RunServiceDirect(new VeltevikDataMapping()).SummaryRow["Name"].Value);
            // Switching to an Integer column with SUM, 2 plus 3 gives 5.
            source.Values = new object[] { 2, 3 };
            service.Query.Columns[0].ColumnType = ColumnTypes.Integer;
            service.Query.Columns[0].SummaryType = QuerySummaryTypes.SUM;
            Assert.Equal(5, service.RunServiceDirect(new VeltevikDataMapping()).SummaryRow["Name"].Value);
        }

        /// <summary>A target whose first write fails and whose later writes succeed.</summary>
        class FirstWriteFailsConnection : ConnectionBase
        {
            /// <summary>
            /// Counts SetData calls, including the failed one.
            /// </summary>
            public int Writes;

            /// <summary>
            /// Returns no existing objects for any lookup.
            /// </summary>
            public override List<VeltevikObject> GetData(VeltevikSchemaObject SchemaObject, List<VeltevikParam> GetParams) { return new List<VeltevikObject>(); }

            public override VeltevikObject SetData(VeltevikObject SetObject, VeltevikSchemaObject SchemaObject, out Exception InnerException)
            {
                // The count is compared before it is incremented, so only the first call sets an
                // exception. Later calls report none and return the object unchanged.
                InnerException = Writes++ == 0 ? new Exception("write failed") : null;
                return SetObject;
            }
        }

        [Fact]
        public void SqlServiceRunFailsTheMappingWhenAnEarlierWriteFailed()
        {
            var service = NewSqlService(new RowsConnection(), QuerySummaryTypes.NONE);
            var target = new FirstWriteFailsConnection();
            service.Target = target;
            // SaveToCRM together with a service data schema object makes the run write each row to
            // the target.
            service.SaveToCRM = true;
            service.SchemaVeltevikServiceDataObject = new VeltevikSchemaObject("sisservicedata");
            // The three rows from RowsConnection cause three writes. The first write's failure
            // still makes the result Failed, even though the two later writes succeed.
            var result = service.QueryAndCalcData(new VeltevikDataMapping() { TargetRecordId = "T1" });
            Assert.Equal(3, target.Writes);
            Assert.Equal(VeltevikDataServiceResultTypes.Failed, result.Result);
        }

        [Fact]
        public void SqlServiceDirectRunPutsEachCallersUserIntoTheQuery()
        {
            var source = new RowsConnection();
            var service = NewSqlService(source, QuerySummaryTypes.NONE);
            // Two direct runs with different users. Each sent statement carries its own user,
            // while the service's query keeps its placeholder for the next run.
            service.RunServiceDirect(new VeltevikDataMapping(), userService: "anna");
            service.RunServiceDirect(new VeltevikDataMapping(), userService: "ben");
            Assert.Contains("Owner = 'anna'", source.Statements[0]);
            Assert.Contains("Owner = 'ben'", source.Statements[1]);
            Assert.Contains("#UserService#", service.Query.Statement);
        }

        [Fact]
        public void MappingsIntDataAndChangedData()
        {
            // P3 and P3 back use connections 5 and 6 in opposite directions. The second mapping
            // below therefore runs from T1 back to A1.
            var process = NewProcess(5, 6, "P3");
            var reverse = W.SaveProcess(new ProcessBase() { Name = "P3 back", SourceConnectionId = 6, TargetConnectionId = 5, SourceObject = "account", TargetObject = "adressen" });
            var mapping = W.SaveDataMapping(new VeltevikDataMapping() { ProcessId = process.ID, SourceRecordId = "A1", TargetRecordId = "T1", LastSyncDate = DateTime.Now });
            W.SaveDataMapping(new VeltevikDataMapping() { ProcessId = reverse.ID, SourceRecordId = "T1", TargetRecordId = "A1" });
            W.SaveDataMapping(new VeltevikDataMapping() { ProcessId = process.ID, SourceRecordId = "A2", TargetRecordId = "T2" });

            Assert.Equal("T1", W.GetDataMappingBySourceId(process.ID, "A1").TargetRecordId);
            // The complementary lookup for A1 on account is expected to return the reverse
            // process's mapping, whose source record is T1.
            Assert.Equal("T1", W.GetDataMappingComplementaryBySourceId(process.ID, "A1", "account").Single().SourceRecordId);
            // After the first mapping is marked deleted, only A2 keeps a NULL map_isdeleted for
            // this process.
            W.SetDeletedDataMapping(mapping.ID, true);
            Assert.Equal(new[] { "A2" }, W.GetDataMapping("map_isdeleted IS NULL AND map_procid = " + process.ID).Select(m => m.SourceRecordId));

            var backup = new VeltevikObject("account");
            backup.Columns.Add(new VeltevikColumn("Name", ColumnTypes.String, "Anna"));
            // The backup object is stored against the mapping. Reading it back by ID returns both
            // the object's values and its mapping.
            var intData = W.SaveIntData(backup, mapping);
            var read = W.GetIntData("data_id = " + intData.ID).Single();
            Assert.Equal("Anna", read.Object["Name"].Value.ToVeltevikString());
            Assert.Equal("A1", read.DataMapping.SourceRecordId);
            Assert.Single(W.GetIntDataBySourceId(process.ID, "A1", null));
            W.DeleteIntDataByProcessId(process.ID);
            Assert.Equal(0, W.GetIntDataCount("data_id = " + intData.ID));

            var change = new VeltevikObject("ChangedData");
            change.Columns.Add(new VeltevikColumn("procid", ColumnTypes.Integer, process.ID, true));
            change.Columns.Add(new VeltevikColumn("date", ColumnTypes.Datetime, DateTime.Now.AddDays(-10), true));
            // The row is inserted directly, dated ten days back, so the five-day cutoff below
            // includes it.
            Db.Sql().ExecuteNonReader("INSERT INTO ChangedData (chan_procid, chan_guid, chan_datetime) VALUES (@procid, 'g1', @date)", change);
            // The date is formatted with SqlDateTimeFormat so that SQL compares it with
            // chan_datetime as a date.
            string old = "chan_procid = " + process.ID + " AND chan_datetime <= '" + DateTime.Now.AddDays(-5).ToString(VeltevikUtils.SqlDateTimeFormat) + "'";
            Assert.Equal("P3", W.GetChangedDataList(old).Single().ProcessName);
            Assert.Equal(1, W.GetChangedDataCount(old));
            Assert.Equal(1, W.DeleteChangedData(null, old));

            // Deleting the mappings by process also removes the first mapping, which was already
            // marked deleted.
            W.DeleteDataMappingsByProcessId(process.ID);
            Assert.Null(W.GetDataMappingById(mapping.ID));
        }

        [Fact]
        public void Logs()
        {
            int processId = NewProcess(7, 8, "P4").ID;
            // An Error entry and a Debug entry one minute later. Filtering with maxLevel Error
            // returns only the error.
            W.InsertLogs(new List<VeltevikLog>() { new VeltevikLog() { ProcessId = processId, Level = MessageLevels.Error, LogMessage = "bad" },
                new VeltevikLog() { ProcessId = processId, Level = MessageLevels.Debug, LogMessage = "fine", CreatedDate = DateTime.Now.AddMinutes(1) } });
            var errors = W.GetLogs(maxLevel: MessageLevels.Error, processId: processId);
            Assert.Equal("bad", errors.Single().LogMessage);
            // GroupName is expected to hold the name of the log's process.
            Assert.Equal("P4", errors[0].GroupName);
            Assert.Equal(2, W.GetLogsCount(processId: processId));
            // Ordered newest first, StartIndex 1 with MaxCount 1 skips the later Debug entry and
            // returns the error.
            Assert.Equal("bad", W.GetLogs(processId: processId, orderBy: "log_createddate desc", MaxCount: 1, StartIndex: 1).Single().LogMessage);
            // A cutoff one day ahead covers both entries, so two rows are deleted.
            Assert.Equal(2, W.DeleteLogs(processId: processId, WhereClause: "log_createddate <= '" + DateTime.Now.AddDays(1).ToString(VeltevikUtils.SqlDateTimeFormat) + "'"));
        }

        [Fact]
        public void UsersWithLogon()
        {
            // The user is saved as active. A wrong password gives no logon.
            var user = W.SaveUser(new VeltevikUser() { Name = "Anna", Logon = "anna", Password = "secret", IsActive = true, Language = UserLanguages.EN });
            Assert.Null(W.LogonUser("anna", "wrong", "10.0.0.1"));
            // A successful password logon returns a session ID. Logging on with that session works
            // only from the same client address.
            var logon = W.LogonUser("anna", "secret", "10.0.0.1");
            Assert.False(string.IsNullOrEmpty(logon.SessionId));
            Assert.Equal(user.ID, W.LogonUser(logon.SessionId, "10.0.0.1").ID);
            Assert.Null(W.LogonUser(logon.SessionId, "10.0.0.2"));

            var loaded = W.GetUser(user.ID);
            // Saving the user as inactive blocks password logon, and saving it as active again
            // restores it.
            loaded.IsActive = false;
            W.SaveUser(loaded);
            Assert.Null(W.LogonUser("anna", "secret", "10.0.0.1"));
            loaded.IsActive = true;
            W.SaveUser(loaded);
            Assert.NotNull(W.LogonUser("anna", "secret", "10.0.0.1"));
            Assert.Single(W.GetUsers("user_logon = 'anna'"));
            W.DeleteUser(user.ID);
            Assert.Null(W.GetUser(user.ID));
        }

        [Fact]
        public void ConnectionsAndServerInfo()
        {
            // The count is read first so that the check after saving is relative to it.
            int count = W.GetConnectionsCount();
            var connection = new ConnectionBase() { Name = "CRM" };
            // The schema object is saved with the connection. GetSchemaObject then finds it by
            // name even when the case differs.
            connection.SchemaObjects.Add(new VeltevikSchemaObject("account"));
            W.SaveConnection(connection);
            Assert.Equal(count + 1, W.GetConnectionsCount());
            Assert.Equal("CRM", W.GetConnectionById(connection.ID).Name);
            Assert.Equal("account", W.GetSchemaObject(connection.ID, "ACCOUNT").Name);
            W.DeleteConnection(connection.ID);
            Assert.Null(W.GetConnectionById(connection.ID));

            // Server info can be looked up by GUID, or by its ID given as a string, with the other
            // argument left null.
            var info = W.SaveServerInfo(new GarriVioInfo() { Name = "Server 1", ServerGuid = "guid-1" });
            Assert.Equal(info.ID, W.GetServerInfo(null, "guid-1").ID);
            Assert.Equal("guid-1", W.GetServerInfo(info.ID.ToString(), null).ServerGuid);
            W.DeleteServerInfo(info.ID);
            Assert.DoesNotContain(W.GetServerInfos(), i => i.ID == info.ID);
        }
    }
}
