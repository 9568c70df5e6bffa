/*
 * Tests the project contracts without the full example host. ProjekteFixture prepares its own
 * database and sets ServiceContext.Current to mandant 1 on it. It then composes every
 * ISDataContractProvider exported by the assembly of SDataServiceContractProvider, keeping each
 * provider's endpoints by contract name and adding its schema to one shared scope.
 * ProjekteFixture.Send parses the URL, picks the first matching endpoint of that contract and runs
 * a new handler with that scope. The test class wraps this with a status check (Send), a cast to a
 * container set (Feed) and a text dump (Text).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Url;
using Sagede.Shared.Web;
using VelbeRo.OL.SData.Example;
using VelbeRo.OL.SData.SageCRMProjekte.ContractProvider;
using VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO;
using Xunit;

namespace VelbeRo.OL.SData.SageCRMProjekte.Tests
{
    /// <summary>
    /// 004's tables in the database P004Projekte, and the host's part for 004 alone: its exported providers
    /// (found by MEF in 004's assembly), their schemas and endpoints.
    /// </summary>
    public class ProjekteFixture
    {
        public const string Database = "P004Projekte";

        /// <summary>
        /// One scope for all contracts; it holds the schema of every provider and is passed to each
        /// handler.
        /// </summary>
        private readonly SDataScope _scope = new SDataScope();
        /// <summary>
        /// Endpoints by contract name; a second provider with the same name would replace the
        /// first.
        /// </summary>
        private readonly Dictionary<string, List<ISDataEndpoint>> _endpoints = new Dictionary<string, List<ISDataEndpoint>>();

        public ProjekteFixture()
        {
            ExampleHost.SetupProjekte(Database);
            // Set before the providers are composed and asked for their endpoints and schemas.
            ServiceContext.Current = new ServiceContext(new Mandant(1, ExampleHost.ConnectionString(Database), "8.1.2.0"));
            foreach (var provider in new CompositionContainer(new AssemblyCatalog(typeof(SDataServiceContractProvider).Assembly)).GetExportedValues<ISDataContractProvider>())
            {
                // The out value of GetEndpoints is discarded.
                _endpoints[provider.Name] = provider.GetEndpoints(out _).ToList();
                _scope.Schema.Add(provider.GetSchema(ExampleHost.Dataset).Schema);
            }
        }

        public IEnumerable<string> Contracts => _endpoints.Keys;

        public SDataResponse Send(string method, string url, string payload = null)
        {
            // Test URLs are relative, so the base is prepended before SDataUri reads the contract
            // from the URL.
            var uri = new SDataUri("http://localhost/sdata/ol/" + url);
            var content = payload == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(payload));
            // The method name is matched to HttpMethod ignoring case. The content type is always
            // JSON, and a request without payload gets no stream.
            var request = new SDataRequest(uri, (HttpMethod)Enum.Parse(typeof(HttpMethod), method, true), "application/json", content);
            // An unknown contract throws KeyNotFoundException and an unmatched URL throws
            // InvalidOperationException. A new handler is created for every request.
            return _endpoints[uri.Contract].First(e => e.Filter.IsMatch(uri)).HandlerFactory.CreateHandler().Execute(request, _scope);
        }
    }

    public class ProjekteTests : IClassFixture<ProjekteFixture>
    {
        /// <summary>
        /// Relative paths that already carry the contract and the dataset; the fixture adds the
        /// base.
        /// </summary>
        private const string Generic = "SISOLSageCRMProjektResources/OLExample/";
        private const string Tracking = "SISOLSageCRMProjektTrackingResources/OLExample/";
        private const string Services = "VelbeRoOLZeiterfassungServices/OLExample/";

        private readonly ProjekteFixture _f;

        public ProjekteTests(ProjekteFixture fixture) => _f = fixture;

        private SDataResponse Send(string method, string url, string payload = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var response = _f.Send(method, url, payload);
            var text = new StringWriter();
            response.WriteTo(text);
            Assert.True(status == response.ResponseContext.StatusCode, text.ToString());
            return response;
        }

        /// <summary>
        /// Also serves POSTs whose answer is a feed, with the expected status, for example Created.
        /// </summary>
        private DataContainerSet Feed(string url, string method = "GET", string payload = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            return (DataContainerSet)((SDataResourceContainerSetResponse)Send(method, url, payload, status)).Content;
        }

        private string Text(SDataResponse response)
        {
            var text = new StringWriter();
            response.WriteTo(text);
            return text.ToString();
        }

        [Fact]
        public void Schema_of_each_contract_lists_its_resources()
        {
            // The names are sorted before comparing, so the order in which MEF returns the
            // providers does not matter.
            Assert.Equal(new[] { "SISOLSageCRMProjektResources", "SISOLSageCRMProjektTrackingResources", "VelbeRoOLZeiterfassungResourcesSpecific", "VelbeRoOLZeiterfassungServices" }, _f.Contracts.OrderBy(c => c));
            var generic = Text(Send("GET", Generic + "$schema"));
            Assert.Contains("name=\"Projekte\"", generic);
            Assert.Contains("name=\"Kostenstellentraeger\"", generic);
            var tracking = Text(Send("GET", Tracking + "$schema"));
            Assert.Contains("name=\"Projekte_Tracking\"", tracking);
            Assert.Contains("name=\"Tracking_Current_Version\"", tracking);
            // The services schema is checked only for the request sample name.
            Assert.Contains("CreateBasisBelegServiceRequestSample", Text(Send("GET", Services + "$schema")));
        }

        [Fact]
        public void Projects_list_for_the_mandant_with_where_order_and_paging_and_one_is_found_by_key()
        {
            // Two projects have Kostenstelle 1000. Ordered by number descending, the second of
            // them is 10001.
            var page = Feed(Generic + "Projekte?where=Kostenstelle eq '1000'&orderBy=Projektnummer desc&startIndex=2&count=1");
            Assert.Equal("10001", Assert.Single(page)["Projektnummer"]);
            Assert.Equal(2, page.TotalResults);
            // Without a filter, every project returned belongs to mandant 1.
            Assert.DoesNotContain(Feed(Generic + "Projekte"), p => (short)p["Mandant"] != 1);
            Assert.Equal("Webshop", Assert.Single(Feed(Generic + "Projekte('Projektnummer:=10001')"))["Bezeichnung"]);
            var steps = Feed(Generic + "ProjekteSchritte?where=Projektnummer eq '10001'&orderBy=ID desc");
            // Ordering by ID descending yields SchrittID 2, then 1.
            Assert.Equal(new[] { 2, 1 }, steps.Select(s => (int)s["SchrittID"]));
            Assert.Equal(2, Feed(Generic + "ProjekteZeiterfassung?where=Mitarbeiternummer eq '1001'").Count);
        }

        [Fact]
        public void Staff_list_shows_active_staff_only()
        {
            var staff = Feed(Generic + "Mitarbeiter?orderBy=Nummer");
            Assert.Contains(staff, m => (string)m["Nummer"] == "1001");
            // Staff member 1003 exists in the data (new numbers start above it) but is not listed.
            Assert.DoesNotContain(staff, m => (string)m["Nummer"] == "1003");
        }

        [Fact]
        public void New_staff_gets_the_next_free_number_and_taken_numbers_or_users_are_refused()
        {
            // Nummer * asks the service to pick the number; the Geschlecht of 2 comes back as a
            // short.
            var created = Feed(Generic + "Mitarbeiter", "POST", "{\"Nummer\":\"*\",\"Matchcode\":\"NEU\",\"Geschlecht\":2,\"Aktiv\":-1}", HttpStatusCode.Created);
            var number = int.Parse((string)Assert.Single(created)["Nummer"]);
            Assert.True(number > 1003);
            Assert.Equal((short)2, created[0]["Geschlecht"]);
            // A number already taken ends in 500. A taken user name, Geschlecht 3 and a request
            // with only Nummer each end in 400.
            Send("POST", Generic + "Mitarbeiter", "{\"Nummer\":\"1001\",\"Matchcode\":\"DOPPELT\"}", HttpStatusCode.InternalServerError);
            Send("POST", Generic + "Mitarbeiter", "{\"Nummer\":\"*\",\"Matchcode\":\"DOPPELT\",\"UserName\":\"amueller\"}", HttpStatusCode.BadRequest);
            Send("POST", Generic + "Mitarbeiter", "{\"Nummer\":\"*\",\"Matchcode\":\"X\",\"Geschlecht\":3}", HttpStatusCode.BadRequest);
            Send("POST", Generic + "Mitarbeiter", "{\"Nummer\":\"*\"}", HttpStatusCode.BadRequest);
        }

        [Fact]
        public void New_cost_centre_is_numbered_within_its_preset_and_a_wrong_preset_is_refused()
        {
            // With preset T the next number is 2001. An existing explicit number ends in 500 and
            // an unknown preset in 400.
            var created = Feed(Generic + "Kostenstellen", "POST", "{\"KstStelle\":\"*\",\"KstPreset\":\"T\",\"Bezeichnung\":\"Support\"}", HttpStatusCode.Created);
            Assert.Equal("2001", Assert.Single(created)["KstStelle"]);
            Send("POST", Generic + "Kostenstellen", "{\"KstStelle\":\"1000\",\"KstPreset\":\"T\",\"Bezeichnung\":\"Doppelt\"}", HttpStatusCode.InternalServerError);
            Send("POST", Generic + "Kostenstellen", "{\"KstStelle\":\"*\",\"KstPreset\":\"X\",\"Bezeichnung\":\"Falsch\"}", HttpStatusCode.BadRequest);
        }

        [Fact]
        public void New_project_gets_the_next_number_and_the_tracking_feed_reports_it()
        {
            var version = Convert.ToInt64(Feed(Tracking + "Tracking_Current_Version")[0]["Tracking_Current_Version"]);
            // An empty Projektnummer also gets the next number, and Rechnungsempfaenger is filled
            // from Auftraggeber.
            var created = Assert.Single(Feed(Generic + "Projekte", "POST", "{\"Projektnummer\":\"\",\"Matchcode\":\"NEU\",\"Auftraggeber\":\"D10001\"}", HttpStatusCode.Created));
            Assert.Equal("D10001", created["Rechnungsempfaenger"]);
            var changes = Feed(Tracking + "Projekte_Tracking?where=LAST_SYNCHRONIZATION_VERSION ge " + version);
            // Other changes may lie after the version, so the change for the new number is picked
            // out; it must be an insert (I).
            var change = Assert.Single(changes, c => (string)c["SYS_CHANGE_Projektnummer"] == (string)created["Projektnummer"]);
            Assert.Equal("I", change["SYS_CHANGE_OPERATION"]);
            // An unknown Auftraggeber is refused with 400.
            Send("POST", Generic + "Projekte", "{\"Projektnummer\":\"*\",\"Matchcode\":\"X\",\"Auftraggeber\":\"D99999\"}", HttpStatusCode.BadRequest);
        }

        [Fact]
        public void Basic_data_lists_only_its_group_type()
        {
            var status = Feed(Generic + "GrundlagenProjektstatus");
            // The status resource returns a single row, of group AKTIV.
            Assert.Equal("AKTIV", Assert.Single(status)["Gruppe"]);
            // The static gender list holds the values 1 and 2, typed as short.
            Assert.Equal(new short[] { 1, 2 }, Feed(Generic + "GrundlagenStaticMitarbeiterGeschlecht?orderBy=Value").Select(g => (short)g["Value"]));
        }

        [Fact]
        public void CreateBasisBeleg_samples_answer_and_kinds_without_a_dto_are_refused()
        {
            // The request sample carries its position set as a child.
            var request = Assert.Single(Feed(Services + "CreateBasisBelegServiceRequestSample"));
            Assert.NotNull(request.GetChild<DataContainerSet>("CreateBelegPositionen"));
            Assert.Single(Feed(Services + "CreateBasisBelegServiceResponseSample"));
            // A new request DTO leaves HatBruttopreise null, so the value stays unset unless a
            // request gives it.
            Assert.Null(new CreateBasisBelegServiceRequestDTO().HatBruttopreise);
            // A sample kind with no DTO behind it answers 500.
            Send("GET", Services + "CreateZeiterfassungItemServiceRequestSample", status: HttpStatusCode.InternalServerError);
        }
    }
}
