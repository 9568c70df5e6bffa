using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Hik.Communication.ScsServices.Communication.Messages;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.PropertyGridEditors;
using VeltevikMaintenanceProcess;
using Xunit;

namespace VELTEVIK.Server.Tests
{
    /// <summary>Each group of jobs through the remote interface of the started server, as the Administrator calls it.</summary>
    public class GarriVioTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture F;
        IGarriVio S { get { return F.Server; } }

        public GarriVioTests(ServerFixture fixture) { F = fixture; }

        int SaveMaintenance(string name)
        {
            return S.SAVE_Process(new VeltevikMaintenance() { Name = name });
        }

        [Fact]
        public void GlobalConfig_and_server_info()
        {
            Assert.Equal("True", S.GET_GlobalConfig().Find(p => p.Name == "FirstInitDone").Value.ToString(), true);
            S.SET_GlobalConfig(S.GET_GlobalConfig(), false, true);
            Assert.Contains(S.GET_ServerInfo_List(), i => i.ServerGuid == VeltevikGlobalConfig.Instance.ServerGuid);
            Assert.NotEmpty(S.GET_ServerHostInfo().DisplayString);
        }

        [Fact]
        public void Connections_from_the_plugin_folder()
        {
            Assert.Contains(S.GET_Connection_Assembly_List(), f => f.EndsWith("VELTEVIK.Server.Tests.dll"));
            int id = S.SAVE_Connection(new TestConnection() { Name = "Test connection" });
            Assert.IsType<TestConnection>(S.GET_Connection(id));
            Assert.Contains(S.GET_Connection_List(), c => c.ID == id && c.Name == "Test connection");
            S.DELETE_Connection(id);
            Assert.DoesNotContain(S.GET_Connection_List(), c => c.ID == id);
        }

        [Fact]
        public void Processes_save_start_cancel_delete()
        {
            int id = SaveMaintenance("Maintenance A");
            VeltevikMaintenance process = Assert.IsType<VeltevikMaintenance>(S.GET_Process(id));
            process.Params = new List<VeltevikParam>() { new VeltevikParam("Param", "5") };
            S.SAVE_ProcessParams(process);
            S.SAVE_ProcessScheduled(id, true);
            Assert.True(S.GET_Process(id).IsScheduled);
            Assert.Contains(S.GET_Process(id).Params, p => p.Name == "Param");
            Assert.Contains(S.GET_Process_List(), p => p.ID == id);

            S.START_Process(id, ActionStartTypes.Single, new List<VeltevikParam>() { new VeltevikParam("ID", "1") });
            VeltevikAction queued = Assert.Single(S.GET_Action_List(id));
            Assert.Equal(ActionStatus.Pending, queued.Status);
            S.CANCEL_Process(id);
            Assert.Equal(0, S.GET_ProcessStatus(id).ProcessId);

            S.DELETE_Process(id);
            Assert.Null(S.GET_Action(queued.ID));
            Assert.DoesNotContain(S.GET_Process_List(), p => p.ID == id);
        }

        [Fact]
        public void Action_and_service_action_queues()
        {
            int processId = SaveMaintenance("Maintenance B");
            int actionId = S.ADD_Action(processId, ActionStartTypes.Scheduled, DateTime.Now.AddHours(1));
            Assert.Equal(actionId, S.GET_ActionListResult(processId).ActionList.Single().ID);
            Assert.Equal(1, S.DELETE_Actions(processId: processId));
            S.START_Process(processId, ActionStartTypes.AdHoc);
            Assert.Equal(1, S.DELETE_Actions(processId: processId));

            int serviceId = S.SAVE_DataService(new TestSqlService() { Name = "Queue service" });
            int serviceActionId = S.ADD_ServiceAction(serviceId, ServiceActionStartTypes.Scheduled, DateTime.Now);
            Assert.Equal(serviceActionId, S.GET_ServiceActionListResult(serviceId).ServiceActionList.Single().ID);
            Assert.Equal(1, S.DELETE_ServiceActions(serviceId));
        }

        [Fact]
        public void Summary_count_leaves_out_empty_values()
        {
            int processId = SaveMaintenance("Maintenance K");
            int connectionId = S.SAVE_Connection(new TestConnection() { Name = "Counted" });
            TestSqlService service = new TestSqlService() { Name = "Count service", Process = new ProcessChoice(processId, "Maintenance K"), SourceConnectionId = connectionId, TargetConnectionId = connectionId };
            service.Query = new VeltevikQuery(QueryTypes.SQL, "SELECT Name FROM Items", new List<VeltevikQuerySchemaColumn>() { new VeltevikQuerySchemaColumn("Name") { SummaryType = QuerySummaryTypes.COUNT } });
            int id = S.SAVE_DataService(service);
            VeltevikDataMapping mapping = VeltevikDatabaseWrapper.Instance.SaveDataMapping(new VeltevikDataMapping() { ProcessId = processId, SourceRecordId = "S9", TargetRecordId = "T9" });
            VeltevikQueryResult data = new VeltevikQueryResult();
            foreach (string name in new[] { "Anna", "" })
            {
                VeltevikRow row = new VeltevikRow();
                row.Columns.Add(new VeltevikColumn("Name", ColumnTypes.String, name));
                data.Rows.Add(row);
            }
            VeltevikDatabaseWrapper.Instance.SaveServiceData(id, mapping.ID, data);
            Assert.Equal(1, S.GET_ServiceData(id, "T9").SummaryRow["Name"].Value);
        }

        [Fact]
        public void DataServices_run_and_export_of_service_data()
        {
            VeltevikGlobalConfig c = VeltevikGlobalConfig.Instance;
            new VeltevikSqlWrapper(c.DatabaseServer, c.DatabaseUser, c.DatabasePassword, c.Database).ExecuteNonReader("CREATE TABLE Items (Name nvarchar(50)); INSERT INTO Items VALUES ('Row one')");
            List<VeltevikSchemaObject> storage = new List<VeltevikSchemaObject>() { new VeltevikSchemaObject() { Name = "sisdataservice" }, new VeltevikSchemaObject() { Name = "sisservicedata" } };
            int connectionId = S.SAVE_Connection(new TestConnection() { Name = "Items", SchemaObjects = storage });
            int processId = SaveMaintenance("Maintenance C");
            S.ADD_DataMapping(new VeltevikDataMapping() { ProcessId = processId, SourceRecordId = "S1", TargetRecordId = "T1" });
            TestSqlService service = new TestSqlService() { Name = "Export service", SupportExport = true, Process = new ProcessChoice(processId, "Maintenance C"), SourceConnectionId = connectionId, TargetConnectionId = connectionId };
            service.Query = new VeltevikQuery(QueryTypes.SQL, "SELECT Name FROM Items", new List<VeltevikQuerySchemaColumn>() { new VeltevikQuerySchemaColumn("Name") { Caption = "Name", Display = true } });
            int id = S.SAVE_DataService(service);
            Assert.Contains(S.GET_DataService_List(), s => s.ID == id);
            Assert.Equal("Export service", S.GET_DataServiceInfo(id).Name);

            // as the data service timer does behind the licence check
            S.START_DataService(id, ServiceActionStartTypes.Single);
            VeltevikServiceAction action = S.GET_ServiceAction_List(id).Single();
            typeof(GarriVio).GetMethod("ExcecuteDataService", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(F.ServerClass, new object[] { action, VeltevikDatabaseWrapper.Instance.GetDataServiceById(id, loadAssociates: true) });
            // The service leaves the running list just after its action is saved as complete.
            ServerFixture.WaitFor(() => S.GET_ServiceAction_List(id).Single().Status == ServiceActionStatus.Complete && S.GET_DataServiceStatus(id).ServiceId == 0);
            Assert.Equal(0, S.GET_DataServiceStatus(id).ServiceId);

            Assert.Equal("Row one", S.GET_ServiceData(id, "T1").Rows.Single()["Name"].Value);
            using (var workbook = new ClosedXML.Excel.XLWorkbook(new MemoryStream(S.EXPORT_ServiceData(id, "T1"))))
                Assert.Equal("Row one", workbook.Worksheet(1).Cell(2, 1).GetString());

            S.CLEAR_DataService(id);
            Assert.Empty(S.GET_ServiceData(id, "T1").Rows);
            S.DELETE_DataService(id);
            Assert.Null(S.GET_DataService(id));
        }

        [Fact]
        public void Summary_row_over_no_rows_stays_empty()
        {
            int processId = SaveMaintenance("Maintenance H");
            int connectionId = S.SAVE_Connection(new TestConnection() { Name = "No rows" });
            foreach (bool adHoc in new[] { false, true })
            {
                TestSqlService service = new TestSqlService() { Name = "Summary service", Process = new ProcessChoice(processId, "Maintenance H"), AlwaysAdHoc = adHoc, SourceConnectionId = connectionId, TargetConnectionId = connectionId };
                service.Query = new VeltevikQuery(QueryTypes.SQL, "SELECT 1 AS Amount, 2 AS Count WHERE 1 = 0", new List<VeltevikQuerySchemaColumn>() {
                    new VeltevikQuerySchemaColumn("Amount", ColumnTypes.Numeric) { SummaryType = QuerySummaryTypes.AVG },
                    new VeltevikQuerySchemaColumn("Count", ColumnTypes.Numeric) { SummaryType = QuerySummaryTypes.MAX },
                    new VeltevikQuerySchemaColumn("Day", ColumnTypes.Date) { SummaryType = QuerySummaryTypes.AVG },
                    new VeltevikQuerySchemaColumn("Last", ColumnTypes.Date) { SummaryType = QuerySummaryTypes.MIN } });
                VeltevikQueryResult result = S.GET_ServiceData(S.SAVE_DataService(service), "no data");
                Assert.Null(result.Message);
                Assert.Empty(result.Rows);
                Assert.Equal(4, result.SummaryRow.Columns.Count);
                Assert.All(result.SummaryRow.Columns, c => Assert.Null(c.Value));
            }
        }

        [Fact]
        public void Process_and_service_states_from_many_threads_are_all_kept()
        {
            var processStates = (List<VeltevikProcessStatus>)typeof(GarriVio).GetField("ProcessStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F.ServerClass);
            var serviceStates = (List<VeltevikDataServiceStatus>)typeof(GarriVio).GetField("ServiceStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F.ServerClass);
            var processes = Enumerable.Range(100000, 4000).Select(i => new VeltevikMaintenance() { ID = i }).ToList();
            var services = Enumerable.Range(100000, 4000).Select(i => new TestSqlService() { ID = i }).ToList();
            // eight threads let go at once, each with its own 500 processes and services
            var start = new ManualResetEventSlim();
            var threads = Enumerable.Range(0, 8).Select(t => Task.Factory.StartNew(() =>
            {
                start.Wait();
                for (int i = t * 500; i < t * 500 + 500; i++)
                {
                    F.ServerClass.OnProcessStatus(processes[i]);
                    F.ServerClass.OnDataServiceStatus(services[i]);
                }
            }, TaskCreationOptions.LongRunning)).ToArray();
            start.Set();
            Task.WaitAll(threads);
            lock (processStates) Assert.Equal(4000, processStates.RemoveAll(s => s.ProcessId >= 100000));
            lock (serviceStates) Assert.Equal(4000, serviceStates.RemoveAll(s => s.ServiceId >= 100000));
        }

        [Fact]
        public void Process_and_service_messages_from_many_threads_all_reach_the_client()
        {
            var start = new ManualResetEventSlim();
            var threads = Enumerable.Range(0, 8).Select(t => Task.Factory.StartNew(() =>
            {
                start.Wait();
                for (int i = 0; i < 500; i++)
                {
                    F.ServerClass.OnProcessMessage(new VeltevikMaintenance(), new VeltevikMessageError("Message " + i) { Sender = "Many threads" });
                    F.ServerClass.OnDataServiceMessage(new TestSqlService(), new VeltevikMessageError("Message " + i) { Sender = "Many threads" });
                }
            }, TaskCreationOptions.LongRunning)).ToArray();
            start.Set();
            Task.WaitAll(threads);
            Func<int> received = () => { lock (F.Client.Messages) return F.Client.Messages.Count(m => m.Sender == "Many threads"); };
            ServerFixture.WaitFor(() => received() >= 8000);
            Assert.Equal(8000, received());
        }

        [Fact]
        public void Mappings_intdata_changelog_and_changed_data()
        {
            int processId = SaveMaintenance("Maintenance D");
            VeltevikDataMapping mapping = S.ADD_DataMapping(new VeltevikDataMapping() { ProcessId = processId, SourceRecordId = "S1", TargetRecordId = "T1" });
            Assert.Null(S.ADD_DataMapping(new VeltevikDataMapping() { ProcessId = processId, SourceRecordId = "S1", TargetRecordId = "T2" }));
            Assert.Equal(mapping.ID, S.GET_DataMapping_BySourceId(processId, "S1").ID);
            Assert.Equal(1, S.GET_DataMappingListResult("map_procid = " + processId).TotalCount);
            S.SET_DELETED_DataMapping(mapping.ID, true);
            Assert.True(S.GET_DataMapping_ById(mapping.ID).TargetIsDeleted);

            Assert.Empty(S.GET_IntData_List_ByMappingId(mapping.ID, null));
            Assert.Empty(S.GET_ChangeLog_List(0, "company", "T1"));
            Assert.Equal(0, S.GET_ChangedDataListResult("chan_procid = " + processId).TotalCount);

            S.DELETE_DataMappings_ByProcessId(processId);
            Assert.Null(S.GET_DataMapping_ById(mapping.ID));
        }

        [Fact]
        public void Logs_paged_exported_deleted()
        {
            int processId = SaveMaintenance("Maintenance E");
            for (int i = 0; i < 3; i++)
                S.SAVE_Log(new VeltevikLog() { Level = MessageLevels.Warning, ProcessId = processId, LogMessage = "Log " + i });

            VeltevikGetLogsResult page = S.GET_LogsResult(processId: processId, MaxCount: 2, StartIndex: 0);
            Assert.Equal(3, page.TotalCount);
            Assert.Equal(2, page.LogList.Count);

            using (var workbook = new ClosedXML.Excel.XLWorkbook(new MemoryStream(S.EXPORT_Logs(processId: processId))))
                Assert.Equal(4, workbook.Worksheet(1).LastRowUsed().RowNumber());

            Assert.Equal(3, S.DELETE_Logs(processId: processId));
        }

        [Fact]
        public void Users_save_and_logon()
        {
            S.SAVE_User(new VeltevikUser() { Name = "webuser", Logon = "webuser", Password = "secret", IsActive = true });
            Assert.Null(S.LOGON_User("webuser", "wrong", "127.0.0.1"));
            VeltevikUser user = S.LOGON_User("webuser", "secret", "127.0.0.1");
            Assert.Equal("webuser", S.LOGON_UserSession(user.SessionId, "127.0.0.1").Name);
        }

        [Fact]
        public void Files_save_get_delete_in_the_listed_folders_only()
        {
            string file = Path.Combine(VeltevikGlobalConfig.Instance.LogPath, "file.txt");
            S.SAVE_FILE(file, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, S.GET_FILE(S.GET_LogFiles_List().Single(f => f.FileName == "file.txt").FullName));
            S.DELETE_FILE(file);
            Assert.False(File.Exists(file));
            Assert.NotEmpty(S.GET_FILE(S.GET_Connection_Assembly_List().First()));
            Assert.NotEmpty(S.GET_FILE(S.GET_Process_Assembly_List().First()));

            string outside = Path.Combine(F.Dir, "outside.txt");
            File.WriteAllBytes(outside, new byte[] { 4 });
            Assert.Throws<ScsRemoteException>(() => S.GET_FILE(outside));
            Assert.Throws<ScsRemoteException>(() => S.SAVE_FILE(outside, new byte[] { 5 }));
            Assert.Throws<ScsRemoteException>(() => S.DELETE_FILE(outside));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(outside));
        }

        [Fact]
        public void Timers_are_refused_without_licence()
        {
            S.START_Jobtimer(1000);
            S.START_DataServicetimer(1000);
            Assert.Equal("gestoppt", S.GET_Jobtimer_Status());
            Assert.Equal("gestoppt", S.GET_DataServicetimer_Status());
            ServerFixture.WaitFor(() => F.Client.Errors.Count(e => e.Contains("StartJobTimer") || e.Contains("StartDataServiceTimer")) >= 2);
            string refusal = VeltevikLicenceInfo.Instance.Message.Trim();
            Assert.NotEmpty(refusal);
            Assert.Contains(F.Client.Errors, e => e.Contains(refusal));
            ServerFixture.WaitFor(() => F.Mails.Contains("To: errors@test.local"));
            Assert.Contains("To: errors@test.local", F.Mails);
        }

        [Fact]
        public void Mails_reach_the_smtp_sink()
        {
            int source = S.SAVE_Connection(new TestConnection() { Name = "Mail source" });
            S.SAVE_Process(new VeltevikMaintenance() { Name = "Maintenance F", SourceConnectionId = source });
            S.SAVE_Process(new VeltevikMaintenance() { Name = "Maintenance F/daily", SourceConnectionId = source });
            S.SEND_StatusReportMail(DateTime.Today);
            ServerFixture.WaitFor(() => F.Mails.Contains("VELTEVIK - Status"));
            Assert.Contains("Maintenance F", F.Mails);
            Assert.Contains("StatusReport.xlsx", F.Mails);
        }

        [Fact]
        public void Web_service_page()
        {
            using (WebClient web = new WebClient())
                Assert.Equal("Service is running", web.DownloadString("http://localhost:" + F.WebPort + "/VeltevikService/"));
        }

        [Fact]
        public void RunProcess_of_the_maintenance_process()
        {
            int processId = SaveMaintenance("Maintenance G");
            int oldId = S.ADD_Action(processId, ActionStartTypes.Single, DateTime.Now.AddDays(-30));
            VeltevikAction old = S.GET_Action(oldId);
            old.Status = ActionStatus.Canceled;
            S.SAVE_Action(old);
            VeltevikAction run = S.GET_Action(S.ADD_Action(processId, ActionStartTypes.Single, DateTime.Now));

            typeof(GarriVio).GetMethod("ExcecuteJob", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(F.ServerClass, new object[] { run, F.ServerClass.GET_Process(processId) });
            ServerFixture.WaitFor(() => S.GET_Action(run.ID).Status == ActionStatus.Complete);

            Assert.Equal(ActionStatus.Complete, S.GET_Action(run.ID).Status);
            Assert.Null(S.GET_Action(oldId));
        }
    }
}
