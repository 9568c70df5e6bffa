using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.ScsServices.Communication.Messages;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;

namespace VELTEVIK.Server.Tests
{
    /// <summary>
    /// Starts the service in this process as OnStart does, with its folders in a temp folder (ending in '\' as in production), an SMTP sink
    /// (Python's smtpd) on loopback, and an SCS client on 127.0.0.2 that logs in and does the first-time
    /// setup against the SQL Server stand-in (VELTEVIK_SQL_SERVER, default 127.0.0.1,1433) as the
    /// Administrator does.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly TestService Service = new TestService();
        public readonly TestClient Client = new TestClient();
        public readonly IScsServiceClient<IGarriVio> Connection;
        public readonly int WebPort = FreePort();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "veltevik-" + Guid.NewGuid().ToString("N"));
        readonly Process smtp;
        readonly StringBuilder mails = new StringBuilder();

        public IGarriVio Server { get { return Connection.ServiceProxy; } }

        public GarriVio ServerClass
        {
            get { return (GarriVio)typeof(GarriVioService).GetField("ServerClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service); }
        }

        public string Mails { get { lock (mails) return mails.ToString(); } }

        public ServerFixture()
        {
            int smtpPort = FreePort(), port = FreePort();
            smtp = Process.Start(new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + smtpPort) { UseShellExecute = false, RedirectStandardOutput = true });
            smtp.OutputDataReceived += (s, e) => { lock (mails) mails.AppendLine(e.Data); };
            smtp.BeginOutputReadLine();

            VeltevikGlobalConfig config = VeltevikGlobalConfig.Instance;
            config.FilePath = Dir + "/config\\";
            config.ProcessPath = Dir + "/processes\\";
            config.ConnectionPath = Dir + "/connections\\";
            config.WebServicePath = Dir + "/webservices\\";
            config.LogPath = Dir + "/logs\\";
            config.LoadConfig();
            config.GarriVioPort = port;
            config.VeltevikServiceEnable = true;
            config.VeltevikServicePort = WebPort;
            config.Save();
            Service.Start();

            Connection = ScsServiceClientBuilder.CreateClient<IGarriVio>(new ScsTcpEndPoint("127.0.0.2", port), Client);
            Connection.Connect();
            if (!Server.Login("admin", "")) throw new Exception("login refused");

            VeltevikGlobalConfig setup = new VeltevikGlobalConfig() { Params = Server.GET_GlobalConfig() };
            setup.Version = setup.CurrentVersion;
            setup.DatabaseServer = Environment.GetEnvironmentVariable("VELTEVIK_SQL_SERVER") ?? "127.0.0.1,1433";
            setup.Database = "VeltevikTest" + DateTime.Now.Ticks;
            setup.SmtpServer = "127.0.0.1";
            setup.SmtpPort = smtpPort;
            setup.SmtpSender = "server@test.local";
            setup.MailAddressErrors = "errors@test.local";
            setup.MailAddressStatusReports = "reports@test.local";
            Server.SET_GlobalConfig(setup.Params, true);
            Server.SET_ReadyForReceive();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            if (!smtp.HasExited) smtp.Kill();
            Connection.Disconnect();
            Service.Stop();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public class TestService : GarriVioService
    {
        public void Start() { OnStart(null); }
        public void Stop() { OnStop(); }
    }

    /// <summary>The Administrator's side of the callbacks: keeps what the server sends.</summary>
    public class TestClient : IVeltevikClient
    {
        public readonly List<string> Errors = new List<string>();
        public void OnError(ScsRemoteException Error) { lock (Errors) Errors.Add(Error.ToString()); }
        public void OnMessage(VeltevikMessage Message) { }
        public readonly List<VeltevikMessage> Messages = new List<VeltevikMessage>();
        public void OnProcessMessages(List<VeltevikMessage> Messages) { lock (this.Messages) this.Messages.AddRange(Messages); }
        public void OnServiceMessages(List<VeltevikMessage> Messages) { lock (this.Messages) this.Messages.AddRange(Messages); }
        public void OnProcessStates(List<VeltevikProcessStatus> States) { }
        public void OnServiceStates(List<VeltevikDataServiceStatus> States) { }
    }

    /// <summary>A connection plug-in (this assembly is copied into the connections folder): its queries run on the server's database.</summary>
    [Serializable]
    public class TestConnection : ConnectionBase
    {
        public override VeltevikQueryResult GetQueryData(VeltevikQuery Query, VeltevikDataMapping DataMapping)
        {
            VeltevikGlobalConfig c = VeltevikGlobalConfig.Instance;
            VeltevikQueryResult result = new VeltevikQueryResult();
            foreach (DataRow r in new VeltevikSqlWrapper(c.DatabaseServer, c.DatabaseUser, c.DatabasePassword, c.Database).GetDataBySelect(Query.Statement).Rows)
            {
                VeltevikRow row = new VeltevikRow();
                foreach (DataColumn column in r.Table.Columns)
                    row.Columns.Add(new VeltevikColumn(column.ColumnName, ColumnTypes.String, r[column].ToString()));
                result.Rows.Add(row);
            }
            return result;
        }

        public override List<VeltevikObject> GetData(VeltevikSchemaObject SchemaObject, List<VeltevikParam> GetParams) { return new List<VeltevikObject>(); }
    }

    /// <summary>A data service plug-in on the first commit's SQL data service (this assembly is copied into the processes folder).</summary>
    [Serializable]
    public class TestSqlService : DataServiceSql
    {
    }
}
