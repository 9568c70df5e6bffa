/*
 * Runs from the command line: "setup" builds the example database without loading plug-ins, and
 * "contracts" lists the loaded providers. Any other call sends the first two arguments, an HTTP
 * method and a URL, through the host, with an optional third argument naming a JSON payload file.
 */
using System;
using System.IO;

namespace VelbeRo.OL.SData.Example
{
    /// <summary>
    /// SDataExample.exe setup | contracts | GET|POST|PUT|DELETE url [payload.json]
    /// (the SQL Server to use: ERP_SQL_SERVER, default 127.0.0.1,1433).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "setup")
            {
                ExampleHost.Setup();
                Console.WriteLine("Database " + ExampleHost.Dataset + " is set up.");
                return 0;
            }

            var host = new ExampleHost(AppDomain.CurrentDomain.BaseDirectory, ExampleHost.ConnectionString(ExampleHost.Dataset));
            if (args.Length == 1 && args[0] == "contracts")
            {
                host.Contracts.ForEach(Console.WriteLine);
                return 0;
            }

            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SDataExample.exe setup | contracts | GET|POST|PUT|DELETE url [payload.json]");
                return 2;
            }

            var response = host.Send(args[0], args[1], args.Length > 2 ? File.ReadAllText(args[2]) : null);
            response.WriteTo(Console.Out);
            // The exit code is 0 for a status below 400, 1 for an error status, and 2 for bad
            // usage.
            return (int)response.ResponseContext.StatusCode < 400 ? 0 : 1;
        }
    }
}
