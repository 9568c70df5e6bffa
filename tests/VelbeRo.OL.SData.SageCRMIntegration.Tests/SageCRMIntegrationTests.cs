/*
 * Runs four SData contracts of the integration part through the example host. These are generic
 * resources (addresses, accounts, contacts, articles and lookup data), their tracking feed, a
 * services contract and a contract for user licences. HostFixture starts a local licence server on
 * a free port before the database and host are set up, and disposes it when the test class is
 * done. Send builds the URL from contract and path, checks the status and returns the written
 * response as text. Feed returns the content of a GET as a DataContainerSet. All tests share one
 * database, so rows added by one test stay for the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LicenceServerStandIn;
using Sagede.Core.Data;
using Sagede.Shared.SData;
using VelbeRo.OL.SData.Example;
using Xunit;

namespace VelbeRo.OL.SData.SageCRMIntegration.Tests
{
    /// <summary>
    /// Starts the licence-server stand-in on a free loopback port, points the SolutionServer row of its own example database (P003Integration, apart from 001's tests) at
    /// it (ERP_LICENCE_SERVER), sets the database up and starts the example host, which finds 003's four providers by MEF.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        public HostFixture()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped again at
            // once, so the licence server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Listens on loopback. Address is what goes into the environment and what later
            // restores the SolutionServer row.
            LicenceServer = new LicenceServer("127.0.0.1", port);
            // Process-wide variables, set before Setup runs and before the host is built.
            Environment.SetEnvironmentVariable("ERP_LICENCE_SERVER", LicenceServer.Address);
            Environment.SetEnvironmentVariable("ERP_DATABASE", "P003Integration");
            ExampleHost.Setup();
            Host = new ExampleHost(Path.GetDirectoryName(new Uri(typeof(ExampleHost).Assembly.CodeBase).LocalPath), ExampleHost.ConnectionString(ExampleHost.Dataset));
        }

        public LicenceServer LicenceServer { get; }
        public ExampleHost Host { get; }

        /// <summary>
        /// Joins the base, contract, dataset and path; for example, Url(Generic, "$schema") ends in
        /// SISOLSageCRMIntegration/{dataset}/$schema.
        /// </summary>
        public static string Url(string contract, string path) => "http://localhost/sdata/ol/" + contract + "/" + ExampleHost.Dataset + "/" + path;

        /// <summary>
        /// Only the licence server is disposed; the host and the database are left as they are.
        /// </summary>
        public void Dispose() => LicenceServer.Dispose();
    }

    public class SageCRMIntegrationTests : IClassFixture<HostFixture>
    {
        /// <summary>
        /// Contract names, used as the URL segment after the base.
        /// </summary>
        private const string Generic = "SISOLSageCRMIntegration";
        private const string Tracking = "SISOLSageCRMIntegrationTracking";
        private const string Services = "VelbeRoOLSageCRMIntegrationServices";
        private const string Specific = "VelbeRoOLSageCRMIntegrationSpecific";
        private readonly HostFixture _f;

        public SageCRMIntegrationTests(HostFixture fixture) => _f = fixture;

        /// <summary>
        /// Unlike Feed, returns the response as text, which is what the schema and error tests
        /// search.
        /// </summary>
        private string Send(string method, string contract, string path, string payload = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var response = _f.Host.Send(method, HostFixture.Url(contract, path), payload);
            var text = new StringWriter();
            response.WriteTo(text);
            Assert.True(status == response.ResponseContext.StatusCode, text.ToString());
            return text.ToString();
        }

        /// <summary>
        /// Goes to the host directly and asserts no status.
        /// </summary>
        private DataContainerSet Feed(string contract, string path) => (DataContainerSet)((SDataResourceContainerSetResponse)_f.Host.Send("GET", HostFixture.Url(contract, path))).Content;

        [Fact]
        public void Schema_of_each_contract_lists_its_resources_and_services()
        {
            var generic = Send("GET", Generic, "$schema");
            // Each listed resource must appear as a name attribute in the schema document.
            foreach (var name in new[] { "Adressen", "Kontokorrent", "Ansprechpartner", "Artikel", "ArtikelVarianten", "BankverbindungenA", "GrundlagenStaticApAdrBelegartenZuordnungTyp" })
            {
                Assert.Contains("name=\"" + name + "\"", generic);
            }

            Assert.Contains("name=\"Adressen_Tracking\"", Send("GET", Tracking, "$schema"));
            Assert.Contains("name=\"AdresseService\"", Send("GET", Services, "$schema"));
            Assert.Contains("name=\"UserLicense\"", Send("GET", Specific, "$schema"));
        }

        [Fact]
        public void Adressen_list_filters_sorts_and_pages_and_an_item_brings_its_children()
        {
            // Two addresses below 20 lie in Land D. Sorted by Name1 descending, startIndex 2 with
            // count 1 yields the second of them, address 11.
            var page = Feed(Generic, "Adressen?where=Adresse lt 20 and Land eq 'D'&orderBy=Name1 desc&startIndex=2&count=1");
            Assert.Equal(11, Assert.Single(page)["Adresse"]);
            Assert.Equal(2, page.TotalResults);
            // Without paging, the same order puts address 11 at index 1, matching the page above.
            Assert.Equal(11, Feed(Generic, "Adressen?where=Adresse lt 20 and Land eq 'D'&orderBy=Name1 DESC")[1]["Adresse"]);

            // The key gives both Mandant and Adresse. include=$children attaches contacts,
            // accounts and bank data as named child sets.
            var address = Assert.Single(Feed(Generic, "Adressen('Mandant:=1;Adresse:=10')?include=$children"));
            Assert.Equal(2, address.GetChild<DataContainerSet>("Ansprechpartner").Count);
            Assert.Equal("D10000", Assert.Single(address.GetChild<DataContainerSet>("Kontokorrent"))["Kto"]);
            Assert.Equal("Stadtsparkasse", Assert.Single(address.GetChild<DataContainerSet>("BankverbindungenD"))["Bankname"]);
        }

        [Fact]
        public void Adressen_post_and_put_write_the_table_and_delete_is_not_offered()
        {
            Send("POST", Generic, "Adressen", "{\"Adresse\":21,\"Name1\":\"Neukunde KG\",\"Land\":\"D\",\"Ort\":\"Berlin\"}", HttpStatusCode.Created);
            Send("PUT", Generic, "Adressen('Mandant:=1;Adresse:=21')", "{\"Ort\":\"Potsdam\"}");
            Assert.Equal("Potsdam", Feed(Generic, "Adressen('Mandant:=1;Adresse:=21')")[0]["Ort"]);
            // DELETE on Adressen answers 501 Not Implemented, and address 21 stays in the table.
            Send("DELETE", Generic, "Adressen('Mandant:=1;Adresse:=21')", status: HttpStatusCode.NotImplemented);
        }

        [Fact]
        public void A_new_account_gets_the_next_free_number_of_its_kind()
        {
            // Finds the highest D account as a number: longer strings rank first, then ordinal
            // order among equal lengths, so D10000 ranks above D9999.
            var highest = Feed(Generic, "Kontokorrent?where=KtoArt eq 'D'").Select(k => (string)k["Kto"])
                .OrderByDescending(k => k.Length).ThenByDescending(k => k, StringComparer.Ordinal).First();
            // Kto carries only the kind letter D, and the service assigns the number. The status
            // of this POST is not checked.
            var created = (DataContainerSet)((SDataResourceContainerSetResponse)_f.Host.Send("POST", HostFixture.Url(Generic, "Kontokorrent"),
                "{\"Kto\":\"D\",\"KtoArt\":\"D\",\"Adresse\":22,\"Matchcode\":\"NEU\"}")).Content;
            // For example, a highest account of D10000 makes the new account D10001.
            Assert.Equal("D" + (long.Parse(highest.Substring(1)) + 1), created[0]["Kto"]);
            Assert.Equal(22, created[0]["Adresse"]);
        }

        [Fact]
        public void Ansprechpartner_list_and_post()
        {
            // Contacts of address 10 come back as numbers 1 and 2, ordered by Nummer.
            Assert.Equal(new[] { 1, 2 }, Feed(Generic, "Ansprechpartner?where=Adresse eq 10&orderBy=Nummer").Select(a => (int)a["Nummer"]));
            Send("POST", Generic, "Ansprechpartner", "{\"Nummer\":9,\"Adresse\":11,\"Vorname\":\"Ute\",\"Nachname\":\"Graf\"}", HttpStatusCode.Created);
            // A contact is found by Mandant and Nummer alone, without its address.
            Assert.Equal("Ute", Assert.Single(Feed(Generic, "Ansprechpartner('Mandant:=1;Nummer:=9')"))["Vorname"]);
        }

        [Fact]
        public void Artikel_item_brings_variants_and_texts_and_the_resource_refuses_posts()
        {
            var article = Assert.Single(Feed(Generic, "Artikel('Mandant:=1;Artikelnummer:=A-100')?include=$children"));
            Assert.Equal("Schrauben und Muttern", article["Artikelgruppenbezeichnung"]);
            Assert.Equal("verzinkt", Assert.Single(article.GetChild<DataContainerSet>("ArtikelVarianten"))["Bezeichnung"]);
            Assert.Equal("Screw M4", Assert.Single(article.GetChild<DataContainerSet>("ArtikelBezeichnung"))["Bezeichnung1"]);
            // POST on Artikel answers 500 with a "not createable" text.
            Assert.Contains("not createable", Send("POST", Generic, "Artikel", "{\"Artikelnummer\":\"C-300\"}", status: HttpStatusCode.InternalServerError));
        }

        [Fact]
        public void Bad_where_clauses_are_refused()
        {
            // An incomplete clause and a trailing second statement both end in 400.
            Send("GET", Generic, "Kontokorrent?where=KtoArt eq", status: HttpStatusCode.BadRequest);
            Send("GET", Generic, "Kontokorrent?where=KtoArt eq 'D'; DROP TABLE KHKKontokorrent", status: HttpStatusCode.BadRequest);
        }

        [Fact]
        public void Where_on_a_resource_without_Mandant_filters_and_a_bad_one_is_refused()
        {
            // This lookup resource has no Mandant column, so only the where clause filters it;
            // TypBelegart 3 matches one row.
            Assert.Equal("SEPA Mandate", Assert.Single(Feed(Generic, "GrundlagenStaticApAdrBelegartenZuordnungTyp?where=TypBelegart eq 3"))["Belegart"]);
            Send("GET", Generic, "GrundlagenStaticApAdrBelegartenZuordnungTyp?where=TypBelegart eq", status: HttpStatusCode.BadRequest);
        }

        [Fact]
        public void Tracking_feed_returns_the_changes_since_a_version()
        {
            var version = Convert.ToInt64(Feed(Tracking, "Tracking_Current_Version")[0]["Tracking_Current_Version"]);
            // Changes the phone of contact 3 after the version is read. The tracking feed must
            // then list exactly that change, as an update (U).
            Send("PUT", Generic, "Ansprechpartner('Mandant:=1;Nummer:=3')", "{\"Telefon\":\"040 999\"}");
            var change = Assert.Single(Feed(Tracking, "Ansprechpartner_Tracking?where=LAST_SYNCHRONIZATION_VERSION ge " + version));
            Assert.Equal(3, change["SYS_CHANGE_Nummer"]);
            Assert.Equal("U", change["SYS_CHANGE_OPERATION"]);
            Assert.Single(Feed(Tracking, "Ansprechpartner_Tracking?where=LAST_SYNCHRONIZATION_VERSION ge " + version + "&orderBy=SYS_CHANGE_Nummer DESC"));
            // Without the version filter the tracking feed refuses the request with 400.
            Send("GET", Tracking, "Ansprechpartner_Tracking", status: HttpStatusCode.BadRequest);
        }

        [Fact]
        public void Service_template_answers()
        {
            // The AdresseService template only has to answer OK; its content is not checked.
            Send("GET", Services, "$service/AdresseService/$template");
        }

        [Fact]
        public void UserLicense_reports_every_option_as_not_licensed_when_the_licence_server_refuses()
        {
            // The licence server refuses, so all ten options come back as not licensed; the user
            // name is that of the process.
            var user = Assert.Single(Feed(Specific, "UserLicense"));
            Assert.Equal(Environment.UserName, user["UserName"]);
            var options = user.GetChild<DataContainerSet>("LicenseOptions");
            Assert.Equal(10, options.Count);
            Assert.All(options, o => Assert.Equal(false, o["IsLicenseOptionValid"]));
        }

        [Fact]
        public void UserLicense_fails_without_a_licence_server_address()
        {
            // Removing the SolutionServer row leaves the licence check without a server address.
            ExampleHost.Execute(ExampleHost.ConnectionString(ExampleHost.Dataset), "DELETE FROM GarviTraSysProperties WHERE PropertyName = @p0", "SolutionServer");
            try
            {
                Assert.Contains("Error LicenseValidation", Send("GET", Specific, "UserLicense", status: HttpStatusCode.InternalServerError));
            }
            finally
            {
                // Restored in finally, with the same server address, so later tests find the row
                // again even if the assertion fails.
                ExampleHost.Execute(ExampleHost.ConnectionString(ExampleHost.Dataset), "INSERT INTO GarviTraSysProperties (PropertyName, Value) VALUES (@p0, @p1)", "SolutionServer", _f.LicenceServer.Address);
            }
        }
    }
}
