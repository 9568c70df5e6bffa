// Trial setup of the ElreRix site on a running integration server, through the server's own calls as the
// Administrator makes them: first-time setup (database on the SQL Server stand-in), the web user "webuser"
// (password "secret", permission group "web"), an ERP connection with three addresses, a CRM connection, a
// process and a data service of 013's type on the addresses. The site's session names no target connection, so
// the data service has none (the site lists it for every target). Its results are made by running it once directly
// (RunService, behind the data-service timer's licence check, as the server tests call the inner method), with
// the CRM connection as the run's target store; the rows go into the server's database.
// Run with Mono's C# shell from the repository root (README); ELRERIX_PORT is the server's port (3000):
//   D=VELTEVIK.Server/bin/Debug; csharp -r:System.Data -r:$D/Hik.Communication.Scs.dll -r:$D/VELTEVIK.Types.dll -r:$D/VELTEVIK.Common.dll -r:$D/VELTEVIK.Server.exe \
//     -r:$D/processes/SF_OL_Processes.dll -r:$D/processes/VeltevikMaintenanceProcess.dll -r:$D/connections/VeltevikConnections.dll ElreRix/setup/setup.csx
using System.Data.SqlClient;
using System.IO;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Client;
using SF_OL_Processes;
using VeltevikConnections;
using VeltevikMaintenanceProcess;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Types.PropertyGridEditors;

Func<string, string, string> Env = (name, value) => Environment.GetEnvironmentVariable(name) ?? value;
string SqlServer = Env("VELTEVIK_SQL_SERVER", "127.0.0.1,1433");
string Database = Env("ELRERIX_DATABASE", "ElreRixTrial");

var Client = ScsServiceClientBuilder.CreateClient<IGarriVio>(new ScsTcpEndPoint(Env("ELRERIX_SERVER", "127.0.0.2"), int.Parse(Env("ELRERIX_PORT", "3000"))), null);
Client.Connect();
IGarriVio S = Client.ServiceProxy;
if (!S.Login("admin", "")) throw new Exception("login refused");

VeltevikGlobalConfig Config = new VeltevikGlobalConfig() { Params = S.GET_GlobalConfig() };
if (!Config.FirstInitDone)
{
    Config.Version = Config.CurrentVersion;
    Config.DatabaseServer = SqlServer;
    Config.Database = Database;
    S.SET_GlobalConfig(Config.Params, true);
    S.SET_ReadyForReceive();
}

if (S.GET_User_List().Find(u => u.Logon == "webuser") == null)
{
    S.SAVE_User(new VeltevikUser() { Name = "Web user", Logon = "webuser", Password = "secret", IsActive = true, PermissionGroups = ",web," });
}

if (S.GET_DataService_List().Find(d => d.Name == "Addresses") == null)
{
    int olId = S.SAVE_Connection(new OLConnection() { Name = "ERP", Server = SqlServer, Database = Database + "Erp" });
    int sfId = S.SAVE_Connection(new SFConnection() { Name = "CRM", Server = SqlServer, Database = Database + "Crm" });
    S.REFRESH_Schema(S.GET_Connection(olId));
    S.REFRESH_Schema(S.GET_Connection(sfId));

    // the ERP's own rows
    using (SqlConnection Erp = new SqlConnection("Data Source=" + SqlServer + ";Initial Catalog=" + Database + "Erp;User ID=sa;Password=sa"))
    {
        Erp.Open();
        string[][] Rows = { new[] { "1", "Alpha GmbH", "Berlin", "2024-01-15" }, new[] { "2", "Beta AG", "Hamburg", "2024-02-20" }, new[] { "3", "Gamma KG", "Berlin", "2024-03-25" } };
        foreach (string[] Row in Rows)
        {
            SqlCommand Insert = new SqlCommand("INSERT INTO KHKAdressen (Mandant, Adresse, Name1, Ort, GeaendertAm) VALUES (1, @Adresse, @Name1, @Ort, @GeaendertAm)", Erp);
            Insert.Parameters.AddWithValue("@Adresse", int.Parse(Row[0]));
            Insert.Parameters.AddWithValue("@Name1", Row[1]);
            Insert.Parameters.AddWithValue("@Ort", Row[2]);
            Insert.Parameters.AddWithValue("@GeaendertAm", DateTime.Parse(Row[3]));
            Insert.ExecuteNonQuery();
        }
    }

    int processId = S.SAVE_Process(new VeltevikMaintenance() { Name = "Web maintenance" });
    S.ADD_DataMapping(new VeltevikDataMapping() { ProcessId = processId, SourceRecordId = "0", TargetRecordId = "0" });
    List<VeltevikQuerySchemaColumn> Columns = new List<VeltevikQuerySchemaColumn>()
    {
        new VeltevikQuerySchemaColumn("Adresse", ColumnTypes.Integer) { Caption = "Address", Display = true, Order = 1 },
        new VeltevikQuerySchemaColumn("Name1", ColumnTypes.String) { Caption = "Name", Display = true, Order = 2 },
        new VeltevikQuerySchemaColumn("Ort", ColumnTypes.String) { Caption = "City", Display = true, Order = 3 },
    };
    SF_DataService Service = new SF_DataService() { Name = "Addresses", Visible = true, DisplayMode = DisplayModes.DETAIL, PermissionGroup = "web", Process = new ProcessChoice(processId, "Web maintenance"),
        SourceConnectionId = olId, Query = new VeltevikQuery(QueryTypes.SQL, "SELECT Adresse, Name1, Ort FROM KHKAdressen WHERE Mandant = 1", Columns) };
    S.SAVE_DataService(Service);
}

// one run, behind the data-service timer's licence check; its target store is the CRM connection
int serviceId = S.GET_DataService_List().Find(d => d.Name == "Addresses").ID;
string Dir = Path.Combine(Path.GetTempPath(), "elrerix-setup");
VeltevikGlobalConfig.Instance.FilePath = Dir + "/config\\";
VeltevikGlobalConfig.Instance.LogPath = Dir + "/logs\\";
VeltevikGlobalConfig.Instance.ConnectionPath = Path.GetFullPath("VELTEVIK.Server/bin/Debug/connections") + "/";
VeltevikGlobalConfig.Instance.ProcessPath = Path.GetFullPath("VELTEVIK.Server/bin/Debug/processes") + "/";
VeltevikGlobalConfig.Instance.Params = S.GET_GlobalConfig();
S.START_DataService(serviceId, ServiceActionStartTypes.Single);
DataServiceBase Run = VeltevikDatabaseWrapper.Instance.GetDataServiceById(serviceId, true);
Run.TargetConnectionId = S.GET_Connection_List().Find(c => c.Name == "CRM").ID;
Run.Target = VeltevikDatabaseWrapper.Instance.GetConnectionById(Run.TargetConnectionId);
Run.ServiceAction = S.GET_ServiceAction_List(serviceId).OrderBy(a => a.ID).Last();
Run.RegisterLocalServer(new VELTEVIK.Server.GarriVio());
Run.RunService();
print("service " + serviceId + ": " + Run.ServiceAction.Status + ", rows: " + S.GET_ServiceData(serviceId, "", PermissionGroups: ",web,").Rows.Count);
print("users: " + S.GET_User_List().Count + ", data services: " + S.GET_DataService_List().Count);
S.Logout();
Client.Disconnect();
