/*
 * Integration tests that move records between an ERP and a CRM connection, each on its own freshly
 * named SQL Server database, through the server interface of ServerFixture. The constructor saves
 * both connections and refreshes their schemas. Each test seeds or changes rows with plain SQL and
 * configures and saves a process with its column mappings. Run then queues an action, invokes the
 * server's private job method by reflection, and polls until the action and the process status
 * settle. Checks read the target database, the action's record id lists, data mappings, stored
 * integration data and logs. Later tests drive data services and the Administrator's WinForms tree
 * and viewer, also reached through private members by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElreRix;
using ElreRix.Kendo;
using VELTEVIK.Administrator.Controls;
using VELTEVIK.Administrator.Forms;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.DataConversion.Tests;
using VELTEVIK.Server;
using VELTEVIK.Server.Tests;
using VELTEVIK.Types;
using VeltevikConnections;
using Xunit;

namespace SF_OL_Processes.Tests
{
    /// <summary>
    /// The processes of this plug-in run in the started server (as the job timer runs them behind its licence check)
    /// between the ERP and the CRM connection stand-ins, each on its own database of the SQL Server stand-in.
    /// </summary>
    public class ProcessTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Defaults to port 1433 on loopback unless the environment variable is set. Both the saved
        /// connections and the direct SQL in Sql use this value.
        /// </summary>
        static readonly string SqlServer = Environment.GetEnvironmentVariable("VELTEVIK_SQL_SERVER") ?? "127.0.0.1,1433";
        readonly ServerFixture F;
        /// <summary>
        /// The tick suffix gives every test its own pair of databases, because xUnit creates a new
        /// instance of the class for each test. Rows seeded by one test therefore never appear in
        /// another.
        /// </summary>
        readonly string ErpDb = "013Erp" + DateTime.Now.Ticks, CrmDb = "013Crm" + DateTime.Now.Ticks;
        readonly int Erp, Crm;
        /// <summary>
        /// Every server call goes through the fixture's shared server.
        /// </summary>
        IGarriVio S { get { return F.Server; } }

        /// <summary>
        /// Both connections are saved before any test body runs, so Erp and Crm are valid ids in
        /// every test.
        /// </summary>
        public ProcessTests(ServerFixture fixture)
        {
            F = fixture;
            Erp = SaveConnection(new OLConnection(), ErpDb);
            Crm = SaveConnection(new SFConnection(), CrmDb);
        }

        /// <summary>
        /// The connection record is named after its database. After saving, the schema is refreshed
        /// on the connection as read back by id, so processes and queries see the tables. Returns
        /// the saved id.
        /// </summary>
        int SaveConnection(TableConnection connection, string database)
        {
            connection.Name = database;
            connection.Server = SqlServer;
            connection.Database = database;
            int id = S.SAVE_Connection(connection);
            S.REFRESH_Schema(S.GET_Connection(id));
            return id;
        }

        static DataTable Sql(string database, string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection("Data Source=" + SqlServer + ";Initial Catalog=" + database + ";User ID=test;Password=test"))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // For example, values (1, 1, "ALPHA") bind @p0=1, @p1=1 and @p2="ALPHA".
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                DataTable table = new DataTable();
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        /// <summary>
        /// The column name is the text after the last dot, so "adressen.Name1" gives Name1. A path
        /// with no dot keeps the whole text, because LastIndexOf returns -1 and Substring(0)
        /// returns everything.
        /// </summary>
        static VeltevikMapping Map(string source, string target)
        {
            return new VeltevikMapping()
            {
                SourcePath = source, SourceColumn = new VeltevikSchemaColumn() { Name = source.Substring(source.LastIndexOf('.') + 1) },
                TargetPath = target, TargetColumn = new VeltevikSchemaColumn() { Name = target.Substring(target.LastIndexOf('.') + 1) }
            };
        }

        /// <summary>
        /// The name gets a tick suffix so that several processes of one type can be saved in a
        /// single test. With no mappings passed, the list is empty. The process is returned so that
        /// a call can be chained with an assignment or a SAVE_Process.
        /// </summary>
        T Configure<T>(T process, int source, int target, params VeltevikMapping[] mappings) where T : ProcessBase
        {
            process.Name = typeof(T).Name + DateTime.Now.Ticks;
            process.ClientNumber = 1;
            process.SourceConnectionId = source;
            process.TargetConnectionId = target;
            process.Mappings = mappings.ToList();
            return process;
        }

        /// <summary>Queues an action and runs it as the job timer does (ExcecuteJob → RunProcess).</summary>
        VeltevikAction Run(int processId, ActionStartTypes startType, params VeltevikParam[] values)
        {
            // The action is added and then run at once, instead of waiting for the job timer to
            // pick it up.
            VeltevikAction action = S.GET_Action(S.ADD_Action(processId, startType, DateTime.Now, values.ToList()));
            typeof(GarriVio).GetMethod("ExcecuteJob", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(F.ServerClass, new object[] { action, F.ServerClass.GET_Process(processId) });
            // The first wait ends when the action has a final status. The second waits until the
            // process status reports id 0. Only then is the action read back, so its status and
            // record id lists are final.
            ServerFixture.WaitFor(() => S.GET_Action(action.ID).Status != ActionStatus.InProgress && S.GET_Action(action.ID).Status != ActionStatus.Pending);
            ServerFixture.WaitFor(() => S.GET_ProcessStatus(processId).ProcessId == 0);
            return S.GET_Action(action.ID);
        }

        string Log(int processId)
        {
            // Up to 1000 log entries are joined by newlines, so a Contains check matches a text in
            // any entry.
            return string.Join("\n", S.GET_LogsResult(processId: processId, MaxCount: 1000, StartIndex: 0).LogList.Select(l => l.LogMessage));
        }

        [Fact]
        public void Addresses_to_accounts_and_back()
        {
            // Addresses 1 and 2 of Mandant 1. Their numbers become the source record ids "1" and
            // "2" checked below.
            Sql(ErpDb, "INSERT INTO KHKAdressen (Mandant, Adresse, Matchcode, Name1, Ort) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, 1, "ALPHA", "Alpha GmbH", "Berlin");
            Sql(ErpDb, "INSERT INTO KHKAdressen (Mandant, Adresse, Matchcode, Name1, Ort) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, 2, "BETA", "Beta AG", "Bonn");
            OL_Adresse_SF_Account toCrm = Configure(new OL_Adresse_SF_Account(), Erp, Crm,
                Map("adressen.Name1", "account.Name"), Map("adressen.Ort", "account.BillingCity"));
            int p = S.SAVE_Process(toCrm);

            Assert.Equal(ActionStatus.Complete, Run(p, ActionStartTypes.Scheduled).Status);
            // Ordering by the reference id puts address 1's account (Alpha) in row 0 and Beta's in
            // row 1.
            DataTable accounts = Sql(CrmDb, "SELECT * FROM crm_account ORDER BY veltevik_refid1__c");
            Assert.Equal(new[] { "Alpha GmbH", "Beta AG" }, accounts.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            Assert.All(accounts.Rows.Cast<DataRow>(), r => Assert.Equal("Linked", r["veltevik_status1__c"]));
            string alpha = (string)accounts.Rows[0]["Id"], beta = (string)accounts.Rows[1]["Id"];
            // The data mapping for source "1" links address 1 to Alpha's CRM Id.
            VeltevikDataMapping mapping = S.GET_DataMapping_BySourceId(p, "1");
            Assert.Equal(alpha, mapping.TargetRecordId);

            // a second scheduled run writes only the address changed since the first
            Sql(ErpDb, "UPDATE KHKAdressen SET Name1 = @p0 WHERE Adresse = @p1", "Alpha Neu GmbH", 1);
            // Beta's modification time is kept to prove that the second run leaves Beta's account
            // untouched.
            object betaModified = accounts.Rows[1]["LastModifiedDate"];
            // The pause puts more than a second between the first run and the second.
            Thread.Sleep(1100);
            VeltevikAction second = Run(p, ActionStartTypes.Scheduled);
            Assert.Equal(ActionStatus.Complete, second.Status);
            // Only address 1 changed, so it is the single successful record.
            Assert.Equal("1", second.SuccessfullRecordIds.Single().Value.ToString());
            accounts = Sql(CrmDb, "SELECT * FROM crm_account ORDER BY veltevik_refid1__c");
            Assert.Equal("Alpha Neu GmbH", accounts.Rows[0]["Name"]);
            Assert.Equal(betaModified, accounts.Rows[1]["LastModifiedDate"]);
            // After the update, integration data is stored for Alpha's mapping.
            Assert.NotEmpty(S.GET_IntData_List_ByMappingId(mapping.ID, null));

            // ad hoc by id
            VeltevikAction adhoc = Run(p, ActionStartTypes.AdHoc, new VeltevikParam("Adressen", "2"));
            Assert.Equal("2", adhoc.SuccessfullRecordIds.Single().Value.ToString());

            // the account was changed in the CRM after the last synchronisation: a conflict, skipped (the default conflict action)
            Thread.Sleep(1100);
            // The CRM account gets a LastModifiedDate later than the last synchronisation, and the
            // ERP address then changes its Ort. The run skips address 1 instead of writing
            // Potsdam.
            Sql(CrmDb, "UPDATE crm_account SET Phone = @p0, LastModifiedDate = @p1 WHERE Id = @p2", "030 1", DateTime.Now, alpha);
            Sql(ErpDb, "UPDATE KHKAdressen SET Ort = @p0 WHERE Adresse = @p1", "Potsdam", 1);
            VeltevikAction conflict = Run(p, ActionStartTypes.Scheduled);
            Assert.Equal("1", conflict.SkippedRecordIds.Single().Value.ToString());
            Assert.Equal("Berlin", Sql(CrmDb, "SELECT BillingCity FROM crm_account WHERE Id = @p0", alpha).Rows[0][0]);
            // The test waits for the log entry before asserting it.
            ServerFixture.WaitFor(() => Log(p).Contains("höheres Änderungsdatum im Ziel"));
            Assert.Contains("höheres Änderungsdatum im Ziel", Log(p));

            // back: the changed account goes to its address
            SF_Account_OL_Adresse toErp = Configure(new SF_Account_OL_Adresse(), Crm, Erp, Map("account.Name", "adressen.Name1"));
            int back = S.SAVE_Process(toErp);
            // Beta's account gets a new name and a current LastModifiedDate, so the CRM-to-ERP run
            // picks it up.
            Sql(CrmDb, "UPDATE crm_account SET Name = @p0, LastModifiedDate = @p1 WHERE Id = @p2", "Beta Neu AG", DateTime.Now, beta);
            VeltevikAction backRun = Run(back, ActionStartTypes.Scheduled);
            Assert.Equal(ActionStatus.Complete, backRun.Status);
            Assert.Equal("Beta Neu AG", Sql(ErpDb, "SELECT Name1 FROM KHKAdressen WHERE Adresse = @p0", 2).Rows[0][0]);
            // a refresh of that run loads its accounts again by the CRM ids (unchanged since, so skipped)
            VeltevikAction refresh = Run(back, ActionStartTypes.Successor, new VeltevikParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), backRun.ID));
            // Contains is used because the refreshed run's skipped list is only checked for Beta's
            // CRM id.
            Assert.Contains(refresh.SkippedRecordIds, r => r.Value.ToString() == beta);
        }

        /// <summary>ERP address 1 and its CRM account, linked by a first run of the address process.</summary>
        string LinkedAccount()
        {
            // Unlike the first test, no Ort is inserted; only Name1 is mapped.
            Sql(ErpDb, "INSERT INTO KHKAdressen (Mandant, Adresse, Matchcode, Name1) VALUES (@p0, @p1, @p2, @p3)", 1, 1, "ALPHA", "Alpha GmbH");
            int p = S.SAVE_Process(Configure(new OL_Adresse_SF_Account(), Erp, Crm, Map("adressen.Name1", "account.Name")));
            Assert.Equal(ActionStatus.Complete, Run(p, ActionStartTypes.Scheduled).Status);
            // Returns the CRM Id of the account linked to address 1.
            return S.GET_DataMapping_BySourceId(p, "1").TargetRecordId;
        }

        [Fact]
        public void Contacts_to_the_crm_and_back()
        {
            string account = LinkedAccount();
            // Contact number 7 belongs to address 1, the address linked by LinkedAccount.
            Sql(ErpDb, "INSERT INTO KHKAnsprechpartner (Mandant, Nummer, Adresse, Ansprechpartner, Vorname, Nachname) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, 7, 1, "Anna Muster", "Anna", "Muster");
            int p = S.SAVE_Process(Configure(new OL_Ansprechpartner_SF_Contact(), Erp, Crm, Map("ansprechpartner.Vorname", "contact.FirstName"), Map("ansprechpartner.Nachname", "contact.LastName")));

            VeltevikAction first = Run(p, ActionStartTypes.Scheduled);
            Assert.Equal(ActionStatus.Complete, first.Status);
            DataTable contact = Sql(CrmDb, "SELECT * FROM crm_contact");
            Assert.Equal("Muster", contact.Rows[0]["LastName"]);
            // The contact's AccountId is the CRM account linked to its ERP address.
            Assert.Equal(account, contact.Rows[0]["AccountId"]);
            string id = (string)contact.Rows[0]["Id"];
            // The contact's data mapping is keyed by its number, "7".
            Assert.Equal(id, S.GET_DataMapping_BySourceId(p, "7").TargetRecordId);

            Sql(ErpDb, "UPDATE KHKAnsprechpartner SET Nachname = @p0 WHERE Nummer = @p1", "Beispiel", 7);
            Thread.Sleep(1100);
            // After only the surname changed, contact 7 is the single successful record.
            Assert.Equal("7", Run(p, ActionStartTypes.Scheduled).SuccessfullRecordIds.Single().Value.ToString());
            Assert.Equal("Beispiel", Sql(CrmDb, "SELECT LastName FROM crm_contact WHERE Id = @p0", id).Rows[0][0]);

            // back: the contact changed in the CRM goes to its ERP contact
            int back = S.SAVE_Process(Configure(new SF_Contact_OL_Ansprechpartner(), Crm, Erp, Map("contact.FirstName", "ansprechpartner.Vorname")));
            // The changed FirstName comes with a current LastModifiedDate, so the back run selects
            // this contact.
            Sql(CrmDb, "UPDATE crm_contact SET FirstName = @p0, LastModifiedDate = @p1 WHERE Id = @p2", "Anne", DateTime.Now, id);
            VeltevikAction backRun = Run(back, ActionStartTypes.Scheduled);
            Assert.Equal(ActionStatus.Complete, backRun.Status);
            Assert.Equal("Anne", Sql(ErpDb, "SELECT Vorname FROM KHKAnsprechpartner WHERE Nummer = @p0", 7).Rows[0][0]);
            // a refresh of that run loads its contact again by the CRM id (unchanged since, so skipped)
            VeltevikAction refresh = Run(back, ActionStartTypes.Successor, new VeltevikParam(DefaultParamNames.PREVIOUS_ACTION_ID.ToString(), backRun.ID));
            // Here exactly one contact is skipped, its CRM id.
            Assert.Equal(id, refresh.SkippedRecordIds.Single().Value.ToString());
        }

        [Fact]
        public void Contact_rollback_writes_the_stored_crm_state_back()
        {
            LinkedAccount();
            Sql(ErpDb, "INSERT INTO KHKAnsprechpartner (Mandant, Nummer, Adresse, Ansprechpartner, Vorname, Nachname) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, 7, 1, "Anna Muster", "Anna", "Muster");
            // Only the surname is mapped, so the rollback is seen in LastName alone.
            int p = S.SAVE_Process(Configure(new OL_Ansprechpartner_SF_Contact(), Erp, Crm, Map("ansprechpartner.Nachname", "contact.LastName")));
            Assert.Equal(ActionStatus.Complete, Run(p, ActionStartTypes.Scheduled).Status);
            Sql(ErpDb, "UPDATE KHKAnsprechpartner SET Nachname = @p0 WHERE Nummer = @p1", "Beispiel", 7);
            Thread.Sleep(1100);
            Assert.Equal(ActionStatus.Complete, Run(p, ActionStartTypes.Scheduled).Status);
            VeltevikDataMapping mapping = S.GET_DataMapping_BySourceId(p, "7");
            Assert.Equal("Beispiel", Sql(CrmDb, "SELECT LastName FROM crm_contact WHERE Id = @p0", mapping.TargetRecordId).Rows[0][0]);

            // the CRM state stored before the second run goes back to the CRM
            VeltevikIntData stored = S.GET_IntData_List_ByMappingId(mapping.ID, null).OrderBy(d => d.ID).Last();
            // The rollback action takes the stored entry's id as its parameter.
            VeltevikAction rollback = Run(p, ActionStartTypes.Rollback, new VeltevikParam(DefaultParamNames.ROLLBACK_INTDATA_ID.ToString(), stored.ID));
            Assert.Equal(ActionStatus.Complete, rollback.Status);
            Assert.Equal("Muster", Sql(CrmDb, "SELECT LastName FROM crm_contact WHERE Id = @p0", mapping.TargetRecordId).Rows[0][0]);
        }

        /// <summary>Ends a scheduled run of the process as its FinishProcess does after the user's cancel.</summary>
        void FinishCancelled(ProcessBase process)
        {
            // Saving first gives the process the ID that the action needs. The action is marked
            // Canceled only in memory before FinishProcess runs with an empty result list.
            process.ID = S.SAVE_Process(process);
            process.Action = S.GET_Action(S.ADD_Action(process.ID, ActionStartTypes.Scheduled, DateTime.Now, new List<VeltevikParam>()));
            process.Action.Status = ActionStatus.Canceled;
            // FinishProcess is given the local server.
            process.RegisterLocalServer(F.ServerClass);
            process.GetType().GetMethod("FinishProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(process, new object[] { new List<VeltevikJobResult>() });
        }

        [Fact]
        public void A_cancelled_run_keeps_the_start_point_of_the_next_run()
        {
            // the error method that adds failed records to the next run; the run read version 5 and was cancelled part-way
            foreach (OL_SF process in new OL_SF[] { new OL_Artikel_SF_Product2(), new OL_Adresse_SF_Account(), new OL_Ansprechpartner_SF_Contact(), new OL_Preislitenartikel_SF_PricebookEntry(), new OL_Adresse_SF_VeltevikTurnover() })
            {
                // Every process here uses the error action that carries failed records into the
                // next run, and has read version 5.
                Configure(process, Erp, Crm).ErrorAction = ErrorActions.QUERY_NEXT;
                process.CURRENT_OL_VERSION = 5;
                FinishCancelled(process);
                // After the cancelled finish, the saved process has no last synchronisation
                // version, so version 5 is not kept as the next start point.
                Assert.Null(((OL_SF)S.GET_Process(process.ID)).LAST_SYNCH_VERSION_PROCESS);
            }
            foreach (SF_OL process in new SF_OL[] { new SF_Account_OL_Adresse(), new SF_Contact_OL_Ansprechpartner() })
            {
                Configure(process, Crm, Erp).ErrorAction = ErrorActions.QUERY_NEXT;
                // For the CRM-to-ERP direction the start point is a date, not a version.
                process.CURRENT_SYNCH_DATE = DateTime.Now;
                FinishCancelled(process);
                Assert.Null(((SF_OL)S.GET_Process(process.ID)).LAST_SYNCH_DATE_PROCESS);
            }
            OL_SF_Event events = Configure(new OL_SF_Event(), Erp, Crm);
            // The event process has its own error setting, set here to IGNORE.
            events.EventErrorAction = EventErrorActions.IGNORE;
            // CURRENT_OL_VERSION is not public on OL_SF_Event, so it is set by reflection.
            typeof(OL_SF_Event).GetProperty("CURRENT_OL_VERSION", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(events, 5);
            FinishCancelled(events);
            Assert.Null(((OL_SF_Event)S.GET_Process(events.ID)).LAST_SYNCH_VERSION_PROCESS);
        }

        [Fact]
        public void Turnover_of_linked_addresses()
        {
            string account = LinkedAccount();
            // Customer account D10001 of type D belongs to address 1.
            Sql(ErpDb, "INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Adresse, Matchcode) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "D10001", "D", 1, "ALPHA");
            int p = S.SAVE_Process(Configure(new OL_Adresse_SF_VeltevikTurnover(), Erp, Crm, Map("adressen.Matchcode", "sisturnover__c.Name")));

            VeltevikAction run = Run(p, ActionStartTypes.Scheduled);
            Assert.Equal(ActionStatus.Complete, run.Status);
            DataTable turnover = Sql(CrmDb, "SELECT * FROM crm_sisturnover__c");
            // The single turnover row points to the account linked to address 1.
            Assert.Equal(account, turnover.Rows.Cast<DataRow>().Single()["Account__c"]);
            Assert.Equal("ALPHA", turnover.Rows[0]["Name"]);
            // The reference id holds the address number.
            Assert.Equal("1", turnover.Rows[0]["veltevik_refid1__c"]);

            // a follow-up process bound to a server is queued for that server, while this process has none
            ProcessBase next = Configure(new OL_Adresse_SF_Account(), Erp, Crm);
            next.ServerConstraint = new VELTEVIK.Types.PropertyGridEditors.ServerChoice("next-server", "Next");
            // The process is read back from the server before its follow-up is set, then saved
            // again.
            ProcessBase process = S.GET_Process(p);
            process.PostProcess = new VELTEVIK.Types.PropertyGridEditors.ProcessChoice(S.SAVE_Process(next), "Next");
            S.SAVE_Process(process);
            Assert.Equal(ActionStatus.Complete, Run(p, ActionStartTypes.Scheduled).Status);
            // The follow-up process's only action carries the server guid of its constraint.
            Assert.Equal("next-server", S.GET_Action_List(processId: process.PostProcess.ID).Single().ServerGuid);
        }

        [Fact]
        public void Articles_price_list_entries_and_events_stop_at_the_licence_check()
        {
            // Each of these three process types fails its run, and its log mentions "Lizenz".
            foreach (ProcessBase process in new ProcessBase[] { new OL_Artikel_SF_Product2(), new OL_Preislitenartikel_SF_PricebookEntry(), new OL_SF_Event() })
            {
                int p = S.SAVE_Process(Configure(process, Erp, Crm));
                Assert.Equal(ActionStatus.Failed, Run(p, ActionStartTypes.Scheduled).Status);
                ServerFixture.WaitFor(() => Log(p).Contains("Lizenz"));
                Assert.Contains("Lizenz", Log(p));
            }
            // No product rows reach the CRM.
            Assert.Empty(Sql(CrmDb, "SELECT * FROM crm_product2").Rows);
        }

        [Fact]
        public void Plugins_and_a_data_service_through_the_crm_connection()
        {
            // The plug-in assemblies are listed, and their connection and data-service types are
            // registered.
            Assert.Contains(S.GET_Process_Assembly_List(), f => f.EndsWith("SF_OL_Processes.dll"));
            Assert.Contains(S.GET_Connection_Assembly_List(), f => f.EndsWith("VeltevikConnections.dll"));
            Assert.Contains(VeltevikGlobalConfig.Instance.GetConnectionTypes(), c => c is OLConnection && c.ConnectionType == ConnectionTypes.OL);
            Assert.Contains(VeltevikGlobalConfig.Instance.GetConnectionTypes(), c => c is SFConnection && c.ConnectionType == ConnectionTypes.SF);
            Assert.Contains(VeltevikGlobalConfig.Instance.GetDataServiceTypes(), d => d is SF_DataService);
            // Every process type from the assembly of OLSF has SF as its source or target type.
            Assert.All(VeltevikGlobalConfig.Instance.GetProcessTypes().Where(t => t.GetType().Assembly == typeof(OLSF).Assembly),
                t => Assert.Contains(ConnectionTypes.SF, new[] { t.SourceType, t.TargetType }));

            string account = LinkedAccount();
            // Only the process created by LinkedAccount has this type with Erp as its source.
            int processId = S.GET_Process_List().Single(x => x is OL_Adresse_SF_Account && x.SourceConnectionId == Erp).ID;
            SF_DataService service = new SF_DataService() { Name = "Accounts", Process = new VELTEVIK.Types.PropertyGridEditors.ProcessChoice(processId, "Adressen"), SourceConnectionId = Crm, TargetConnectionId = Crm };
            // @TargetRecordId takes the target id passed to GET_ServiceData, here the account's
            // CRM Id.
            service.Query = new VeltevikQuery(QueryTypes.SQL, "SELECT Name FROM crm_account WHERE Id = @TargetRecordId", new List<VeltevikQuerySchemaColumn>() { new VeltevikQuerySchemaColumn("Name") { Caption = "Name", Display = true } });
            int id = RunService(service);
            Assert.Equal("Alpha GmbH", S.GET_ServiceData(id, account).Rows.Single()["Name"].Value);
        }

        [Fact]
        public void Query_tab_columns_of_the_erp_connection()
        {
            // Column types are read from the query's result. Adresse, Name1 and GeaendertAm come
            // back as Integer, String and Datetime.
            VeltevikQueryResult schema = S.GET_DataServiceSchema(Erp, new VeltevikQuery(QueryTypes.SQL, "SELECT Adresse, Name1, GeaendertAm FROM KHKAdressen WHERE Adresse = @SourceRecordId", null));
            Assert.Equal(new[] { "Adresse Integer", "Name1 String", "GeaendertAm Datetime" }, schema.SchemaColumns.Select(c => c.Name + " " + c.ColumnType));
        }

        /// <summary>Saves the data service and runs it once as the data-service timer does (ExcecuteDataService).</summary>
        int RunService(SF_DataService service)
        {
            // START_DataService queues exactly one action, which is then run directly the way the
            // timer would run it. The method waits until that action is Complete and returns the
            // service id.
            int id = S.SAVE_DataService(service);
            S.START_DataService(id, ServiceActionStartTypes.Single);
            VeltevikServiceAction action = S.GET_ServiceAction_List(id).Single();
            typeof(GarriVio).GetMethod("ExcecuteDataService", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(F.ServerClass, new object[] { action, VeltevikDatabaseWrapper.Instance.GetDataServiceById(id, loadAssociates: true) });
            ServerFixture.WaitFor(() => S.GET_ServiceAction_List(id).Single().Status == ServiceActionStatus.Complete);
            return id;
        }

        /// <summary>
        /// Reads every Mandant 1 address. The column list passed to AddressService chooses which
        /// columns the service shows.
        /// </summary>
        const string AddressQuery = "SELECT Name1, GeaendertAm FROM KHKAdressen WHERE Mandant = 1";

        /// <summary>A data service over three ERP addresses with these columns of AddressQuery, run once; its rows are kept for the target T1.</summary>
        int AddressService(params VeltevikQuerySchemaColumn[] columns)
        {
            // Names are inserted out of alphabetical order (Beta, Alpha, Gamma), so any sorting
            // shows in the results. The first two dates fall in one week and the third falls in a
            // later month.
            foreach (object[] a in new[] { new object[] { 1, "Beta AG", new DateTime(2024, 1, 15) }, new object[] { 2, "Alpha GmbH", new DateTime(2024, 1, 17) }, new object[] { 3, "Gamma KG", new DateTime(2024, 3, 12) } })
                Sql(ErpDb, "INSERT INTO KHKAdressen (Mandant, Adresse, Name1, GeaendertAm) VALUES (1, @p0, @p1, @p2)", a);
            int processId = S.SAVE_Process(Configure(new OL_Adresse_SF_Account(), Erp, Crm));
            // The mapping ties address 1 to target "T1", so the service's rows are read for T1.
            S.ADD_DataMapping(new VeltevikDataMapping() { ProcessId = processId, SourceRecordId = "1", TargetRecordId = "T1" });
            return RunService(new SF_DataService() { Name = "Addresses" + DateTime.Now.Ticks, DisplayMode = DisplayModes.DETAIL, Process = new VELTEVIK.Types.PropertyGridEditors.ProcessChoice(processId, "Adressen"),
                SourceConnectionId = Erp, TargetConnectionId = Crm, Query = new VeltevikQuery(QueryTypes.SQL, AddressQuery, columns.ToList()) });
        }

        [Fact]
        public void Service_data_read_without_sort_follows_an_ascending_default_sort_column()
        {
            // No sort is requested; 500 rows from offset 0 come back ordered ascending by Name1
            // because it is marked DefaultSortBy.
            int id = AddressService(new VeltevikQuerySchemaColumn("Name1") { DefaultSortBy = true }, new VeltevikQuerySchemaColumn("GeaendertAm", ColumnTypes.Datetime));
            // as the Administrator's result view asks
            Assert.Equal(new object[] { "Alpha GmbH", "Beta AG", "Gamma KG" }, S.GET_ServiceData(id, "T1", 500, 0).Rows.Select(r => r["Name1"].Value));
        }

        [Fact]
        public void Site_groups_service_data_by_a_date_column()
        {
            // No column is marked DefaultSortBy here.
            int id = AddressService(new VeltevikQuerySchemaColumn("Name1"), new VeltevikQuerySchemaColumn("GeaendertAm", ColumnTypes.Datetime));
            // ReadFocusService's rows: a date column keeps the value that the server answers
            List<Dictionary<string, object>> rows = S.GET_ServiceData(id, "T1").Rows.Select(r => new Dictionary<string, object>() { { "GeaendertAm", r["GeaendertAm"].Value } }).ToList();
            // days at New Year whose week belongs to the other year
            rows.AddRange(new[] { new DateTime(2021, 1, 1), new DateTime(2024, 12, 30), new DateTime(2025, 1, 1) }.Select(d => new Dictionary<string, object>() { { "GeaendertAm", d } }));
            ReadFocusService page = new ReadFocusService();
            // Columns is private, so it is set by reflection with the date column's type.
            typeof(ReadFocusService).GetField("Columns", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, new List<SchemaColumn>() { new SchemaColumn() { Name = "GeaendertAm", ColumnType = ColumnTypes.Datetime } });

            // Each group is a dictionary with "value", the Monday that starts its week, and
            // "items", its rows.
            List<Dictionary<string, object>> weeks = page.GetGrouping(new List<GroupingInfo>() { new GroupingInfo() { GroupOn = "GeaendertAm", GroupOrder = "asc" } }, rows);
            // weeks in date order, not as the texts "2024-11" < "2024-3"; 2021-01-01 in week 53 of 2020, 2024-12-30 and 2025-01-01 in one week
            Assert.Equal(new object[] { new DateTime(2020, 12, 28), new DateTime(2024, 1, 15), new DateTime(2024, 3, 11), new DateTime(2024, 12, 30) }, weeks.ConvertAll(w => w["value"]));
            // The two January addresses share a week, and so do the last two added days, which
            // gives counts 1, 2, 1 and 2.
            Assert.Equal(new[] { 1, 2, 1, 2 }, weeks.ConvertAll(w => ((List<Dictionary<string, object>>)w["items"]).Count));
            // Descending order reverses the groups by date.
            weeks = page.GetGrouping(new List<GroupingInfo>() { new GroupingInfo() { GroupOn = "GeaendertAm", GroupOrder = "desc" } }, rows);
            Assert.Equal(new object[] { new DateTime(2024, 12, 30), new DateTime(2024, 3, 11), new DateTime(2024, 1, 15), new DateTime(2020, 12, 28) }, weeks.ConvertAll(w => w["value"]));
        }

        /// <summary>Saves the service again with this change, as the Administrator's property dialog does.</summary>
        void Change(int id, Action<DataServiceBase> change)
        {
            // The service is read from the server, changed, and saved back whole.
            DataServiceBase service = S.GET_DataService(id);
            change(service);
            S.SAVE_DataService(service);
        }

        [Fact]
        public void Ad_hoc_service_data_counts_all_rows_of_the_query()
        {
            int id = AddressService(new VeltevikQuerySchemaColumn("Name1") { DefaultSortBy = true });
            // AlwaysAdHoc makes every read run the query.
            Change(id, s => s.AlwaysAdHoc = true);
            // A page of 2 rows from offset 0 holds the first two names by DefaultSortBy, while
            // TotalRowCount counts all 3 rows.
            VeltevikQueryResult page = S.GET_ServiceData(id, "T1", 2, 0);
            Assert.Equal(new object[] { "Alpha GmbH", "Beta AG" }, page.Rows.Select(r => r["Name1"].Value));
            Assert.Equal(3, page.TotalRowCount);
        }

        [Fact]
        public void Administrator_shows_the_results_of_a_service_with_a_rights_group()
        {
            Display.Ensure();
            int id = AddressService(new VeltevikQuerySchemaColumn("Name1") { DefaultSortBy = true });
            // The service gets a rights group, "web".
            Change(id, s => s.PermissionGroup = "web");
            using (ServerForm form = new ServerForm())
            {
                // as the Administrator builds its tree after loading the server's services
                ServerForm.DataServiceInstances = S.GET_DataService_List();
                Func<string, FieldInfo> field = name => typeof(ServerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                // The private fields are set by reflection; Server gets the fixture's connection.
                field("Server").SetValue(form, F.Connection);
                // the tree's and the viewer's handles, so that their Invoke calls run
                IntPtr handle = ((Control)field("treeView1").GetValue(form)).Handle;
                // InitTreeView runs after ServerInfo is set.
                field("ServerInfo").SetValue(form, new VELTEVIK.ClientServer.Classes.HostInfo());
                typeof(ServerForm).GetMethod("InitTreeView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                typeof(ServerForm).GetMethod("Refresh_TreeNode_DataServices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                TreeNode store = (TreeNode)field("NodeDataServiceStore").GetValue(form);
                // a service node, or one under its adapter's node when more than two services share the adapter
                ServiceMappingViewerControl viewer = store.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>().Prepend(n))
                    .Select(n => n.Tag).OfType<ServiceMappingViewerControl>().Single(v => v.ServiceId == id);
                IntPtr viewerHandle = viewer.Handle;
                // "Load results" of the mapping's target T1
                typeof(ServiceMappingViewerControl).GetMethod("ShowContent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewer, new object[] { "T1" });
                ListView content = (ListView)typeof(ServiceMappingViewerControl).GetField("ContentList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
                // Polls up to 200 times with a 50 ms pause, about 10 seconds in total, and pumps
                // messages so the list can fill.
                for (int i = 0; i < 200 && content.Items.Count == 0; i++) { Application.DoEvents(); Thread.Sleep(50); }
                // The rows appear sorted by Name1, the DefaultSortBy column.
                Assert.Equal(new[] { "Alpha GmbH", "Beta AG", "Gamma KG" }, content.Items.Cast<ListViewItem>().Select(item => item.Text));
            }
        }

        [Fact]
        public void Administrator_deactivates_a_service_and_drops_its_queued_runs()
        {
            Display.Ensure();
            int id = AddressService(new VeltevikQuerySchemaColumn("Name1"));
            // A second run is queued and stays Pending, beside the one run AddressService
            // completed.
            S.START_DataService(id, ServiceActionStartTypes.Single);
            using (ServerForm form = new ServerForm())
            {
                // as the Administrator's tree holds the server's services
                ServerForm.DataServiceInstances = S.GET_DataService_List();
                Func<string, FieldInfo> field = name => typeof(ServerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                field("Server").SetValue(form, F.Connection);
                field("ServerInfo").SetValue(form, new VELTEVIK.ClientServer.Classes.HostInfo());
                // Reading Handle creates the form's window before the tree is built and the
                // service is deactivated.
                IntPtr handle = form.Handle;
                typeof(ServerForm).GetMethod("InitTreeView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                // The service is taken from the same list the form holds, so the check sees the
                // form's change.
                DataServiceBase service = ServerForm.DataServiceInstances.Single(d => d.ID == id);
                // Deactivate_Click takes a list of services.
                typeof(ServerForm).GetMethod("Deactivate_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new List<DataServiceBase>() { service } });
                Assert.False(service.IsScheduled);
            }
            // Deactivating drops the queued run and keeps the completed one.
            Assert.Empty(S.GET_ServiceAction_List(id, ServiceActionStatus.Pending));
            Assert.Single(S.GET_ServiceAction_List(id, ServiceActionStatus.Complete));
        }
    }
}
