using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;

namespace VelbeRo.OL.SData.Example
{
    /// <summary>
    /// Does the ERP application server's part for the plug-ins: finds the exported contract providers
    /// (MEF) in the plug-in folder, takes their endpoints and builds their schemas for the Mandant,
    /// and hands a request to the handler of the first endpoint whose filter matches its URL.
    /// </summary>
    public partial class ExampleHost
    {
        /// <summary>The example database (ERP_DATABASE, default OLExample); it is also the dataset of the URLs.</summary>
        public static string Dataset => Environment.GetEnvironmentVariable("ERP_DATABASE") ?? "OLExample";

        private readonly SDataScope _scope = new SDataScope();
        private readonly Dictionary<string, List<ISDataEndpoint>> _endpoints = new Dictionary<string, List<ISDataEndpoint>>(StringComparer.OrdinalIgnoreCase);

        public ExampleHost(string pluginFolder, string connectionString)
        {
            ServiceContext.Current = new ServiceContext(new Mandant(1, connectionString, "8.1.2.0"));
            var container = new CompositionContainer(new DirectoryCatalog(pluginFolder, "VelbeRo.OL.SData.*.dll"));
            foreach (var provider in container.GetExportedValues<ISDataContractProvider>().OrderBy(p => p.Name))
            {
                _endpoints[provider.Name] = provider.GetEndpoints(out _).ToList();
                _scope.Schema.Add(provider.GetSchema(Dataset).Schema);
                Contracts.Add(provider.Name);
            }
        }

        public List<string> Contracts { get; } = new List<string>();

        public static string ConnectionString(string database)
        {
            var server = Environment.GetEnvironmentVariable("ERP_SQL_SERVER") ?? "127.0.0.1,1433";
            return $"Data Source={server};Initial Catalog={database};User ID=sa;Password=example;Pooling=false";
        }

        public SDataResponse Send(string method, string url, string payload = null)
        {
            var uri = new SDataUri(url);
            if (!_endpoints.TryGetValue(uri.Contract, out var endpoints)) return SDataErrorResponse.NoResultFound();
            var endpoint = endpoints.FirstOrDefault(e => e.Filter.IsMatch(uri));
            if (endpoint == null) return SDataErrorResponse.NoImplementationAssigned(method + " " + url);
            var content = payload == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(payload));
            var request = new SDataRequest(uri, (HttpMethod)Enum.Parse(typeof(HttpMethod), method, true), "application/json", content);
            return endpoint.HandlerFactory.CreateHandler().Execute(request, _scope);
        }

        /// <summary>Creates the example database with its ERP-like tables and a few articles (change tracking on).</summary>
        public static void Setup()
        {
            CreateDatabase(Dataset);
            RecreateTable(ConnectionString(Dataset), "KHKArtikel (Mandant smallint NOT NULL, Artikelnummer varchar(20) NOT NULL, Bezeichnung1 varchar(50) NULL, "
                + "Preis decimal(18, 2) NULL, Aktiv smallint NOT NULL DEFAULT (-1), Geaendert datetime NULL, CONSTRAINT PK_KHKArtikel PRIMARY KEY (Mandant, Artikelnummer))", true);
            RecreateTable(ConnectionString(Dataset), "KHKArtikelNotizen (ID int IDENTITY(1, 1) NOT NULL PRIMARY KEY, Mandant smallint NOT NULL, Artikelnummer varchar(20) NOT NULL, Notiz nvarchar(200) NULL)", false);
            var rows = new[] { new object[] { 1, "A-100", "Schraube M4", 0.10m }, new object[] { 1, "A-200", "Mutter M4", 0.05m }, new object[] { 1, "B-100", "Winkel", 2.50m }, new object[] { 2, "A-100", "Other company's screw", 0.20m } };
            foreach (var row in rows)
            {
                Execute(ConnectionString(Dataset), "INSERT INTO KHKArtikel (Mandant, Artikelnummer, Bezeichnung1, Preis) VALUES (@p0, @p1, @p2, @p3)", row);
            }

            SetupIntegration();
            SetupProjekte();
            SetupBasisBeleg();
        }

        /// <summary>The tables of the other ERP plug-ins (parts 003, 004, 002), each in its own file of this class.</summary>
        static partial void SetupIntegration();
        static partial void SetupProjekte();
        static partial void SetupBasisBeleg();

        /// <summary>Creates the database when it is missing, with change tracking on.</summary>
        public static void CreateDatabase(string database)
        {
            Execute(ConnectionString("master"), "IF NOT EXISTS (SELECT name FROM sys.databases WHERE name = @p0) CREATE DATABASE " + database, database);
            Execute(ConnectionString(database), "ALTER DATABASE " + database + " SET CHANGE_TRACKING = ON");
        }

        /// <summary>Drops the table when it exists and creates it from its definition ("Name (columns…)"), change tracking on when asked.</summary>
        private static void RecreateTable(string connectionString, string definition, bool changeTracking)
        {
            var name = definition.Substring(0, definition.IndexOf(' '));
            Execute(connectionString, "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) DROP TABLE " + name, name);
            Execute(connectionString, "CREATE TABLE " + definition);
            if (changeTracking)
            {
                Execute(connectionString, "ALTER TABLE " + name + " ENABLE CHANGE_TRACKING");
            }
        }

        public static void Execute(string connectionString, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
