using System;
using System.IO;
using VELTEVIK.Common;

namespace VELTEVIK.Common.Tests
{
    /// <summary>
    /// A new database on the SQL Server stand-in (VELTEVIK_SQL_SERVER, default 127.0.0.1,1433), created as
    /// the server's first initialization does: CREATE DATABASE, then the CreateDatabase script. The
    /// global config names it, so VeltevikDatabaseWrapper works on it; the plug-in folders are empty.
    /// </summary>
    public class DatabaseFixture
    {
        public readonly string Server = Environment.GetEnvironmentVariable("VELTEVIK_SQL_SERVER") ?? "127.0.0.1,1433";
        public readonly string Database = "VeltevikCommonTest" + DateTime.Now.Ticks;

        public DatabaseFixture()
        {
            string dir = Path.Combine(Path.GetTempPath(), "veltevik-common-" + Guid.NewGuid().ToString("N"));
            var config = VeltevikGlobalConfig.Instance;
            config.RunOnServer = false;
            config.FilePath = dir + "/config/";
            config.ProcessPath = dir + "/processes/";
            config.ConnectionPath = dir + "/connections/";
            config.LogPath = dir + "/logs/";
            config.DatabaseServer = Server;
            config.DatabaseUser = "sa";
            config.DatabasePassword = "x";
            config.Database = Database;

            var master = new VeltevikSqlWrapper(Server, "sa", "x");
            master.ExecuteNonReader("IF NOT EXISTS(SELECT * FROM sys.databases WHERE name = '" + Database + "') CREATE DATABASE [" + Database + "]");
            master.Close();
            Sql().ExecuteScript(Script("CreateDatabase"));
        }

        public VeltevikSqlWrapper Sql()
        {
            return new VeltevikSqlWrapper(Server, "sa", "x", Database) { KeepAlive = false };
        }

        public static string Script(string Name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name + ".sql"));
        }
    }
}
