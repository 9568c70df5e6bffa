// Stand-in for Microsoft SQL Server: listens on a loopback address, speaks TDS to System.Data.SqlClient and keeps
// one SQLite file per database in a data folder.
// Usage: SqlServerStandIn [--host 127.0.0.1] [--port 1433] [--data ./sqldata]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Log
    {
        public static bool Verbose = Environment.GetEnvironmentVariable("SQLSTANDIN_VERBOSE") == "1";
        static readonly object gate = new object();
        public static void Info(string m) { if (Verbose) Write("info", m); }
        public static void Warn(string m) => Write("warn", m);
        public static void Error(string m) => Write("FAIL", m);
        static void Write(string level, string m) { lock (gate) Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + m); }
    }

    static class Program
    {
        public static string DataFolder;

        static int Main(string[] args)
        {
            string host = "127.0.0.1", data = "sqldata"; int port = 1433;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--host": host = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    default: Console.Error.WriteLine("usage: SqlServerStandIn [--host 127.0.0.1] [--port 1433] [--data folder]"); return 2;
                }
            }
            DataFolder = Path.GetFullPath(data);
            Directory.CreateDirectory(DataFolder);
            var listener = new TcpListener(IPAddress.Parse(host), port);
            listener.Start();
            Console.Error.WriteLine("SqlServerStandIn listening on " + host + ":" + port + ", data in " + DataFolder);
            // Runs until the process is killed, starting one background thread per client with no
            // cap on connections, whereas SQL Server limits user connections to 32,767.
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
