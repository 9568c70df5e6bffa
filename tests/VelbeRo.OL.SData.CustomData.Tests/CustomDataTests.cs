/*
 * Exercises two SData contracts of the example host end to end: a custom-data contract that serves
 * rows of KHKArtikel and ArtikelNotizen, and a tracking contract that reports changes since a
 * version. HostFixture prepares the database, builds one host per test class and derives the base
 * URL of each contract from the dataset name. Every test appends a resource path and query to one
 * of these URLs. Send checks the status code and Feed casts the content of a GET to a
 * DataContainerSet. All tests share one database, so rows written by one test (T-1, a new note,
 * the new price of A-200) stay visible to the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Sagede.Core.Data;
using Sagede.Shared.SData;
using VelbeRo.OL.SData.Example;
using Xunit;

namespace VelbeRo.OL.SData.CustomData.Tests
{
    /// <summary>Sets up the example database and the example host once (the host finds 001's providers by MEF).</summary>
    public class HostFixture
    {
        public HostFixture()
        {
            // Prepares the example database once per test class; the host created next receives
            // its connection string.
            ExampleHost.Setup();
            // The host is rooted at the directory of the assembly that holds ExampleHost; CodeBase
            // is a URI, so it is turned into a local path before its directory is taken.
            Host = new ExampleHost(Path.GetDirectoryName(new Uri(typeof(ExampleHost).Assembly.CodeBase).LocalPath), ExampleHost.ConnectionString(ExampleHost.Dataset));
            // Base URL of the custom-data contract for the example dataset, ending in a slash so
            // tests append only the resource and query.
            Custom = "http://localhost/sdata/ol/" + "SISOLSageCRMCustomDataResources" + "/" + ExampleHost.Dataset + "/";
            // Same form for the tracking contract; the two URLs differ only in the contract
            // segment.
            Tracking = "http://localhost/sdata/ol/" + "SISOLSageCRMCustomDataTrackingResources" + "/" + ExampleHost.Dataset + "/";
        }

        public ExampleHost Host { get; }
        public string Custom { get; }
        public string Tracking { get; }
    }

    public class CustomDataTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _f;

        public CustomDataTests(HostFixture fixture) => _f = fixture;

        /// <summary>
        /// Asserts the expected status (OK unless one is given). The whole response is written out
        /// first, so when the status differs the assertion message carries the body. The response
        /// is returned for further checks.
        /// </summary>
        private SDataResponse Send(string method, string url, string payload = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var response = _f.Host.Send(method, url, payload);
            var text = new StringWriter();
            response.WriteTo(text);
            Assert.True(status == response.ResponseContext.StatusCode, text.ToString());
            return response;
        }

        /// <summary>
        /// Send has already asserted OK, so the casts only ever see successful GET responses.
        /// </summary>
        private DataContainerSet Feed(string url) => (DataContainerSet)((SDataResourceContainerSetResponse)Send("GET", url)).Content;

        [Fact]
        public void Schema_of_both_contracts_lists_their_resources()
        {
            var custom = new StringWriter();
            Send("GET", _f.Custom + "$schema").WriteTo(custom);
            Assert.Contains("name=\"Artikel\"", custom.ToString());
            Assert.Contains("name=\"Bezeichnung1\"", custom.ToString());
            var tracking = new StringWriter();
            Send("GET", _f.Tracking + "$schema").WriteTo(tracking);
            Assert.Contains("name=\"Tracking_Current_Version\"", tracking.ToString());
            Assert.Contains("name=\"Artikel_Tracking\"", tracking.ToString());
        }

        [Fact]
        public void List_filters_by_mandant_and_where_sorts_and_pages()
        {
            // %25 is the URL-encoded percent sign, so the filter is Artikelnummer like 'A%'. Two
            // rows pass (TotalResults 2). Sorted descending they are A-200 and A-100, and
            // startIndex 2 with count 1 yields A-100, so startIndex counts from 1.
            var page = Feed(_f.Custom + "Artikel?where=Preis lt 1 and Artikelnummer like 'A%25'&orderBy=Artikelnummer desc&startIndex=2&count=1");
            Assert.Equal("A-100", Assert.Single(page)["Artikelnummer"]);
            Assert.Equal(0.10m, page[0]["Preis"]);
            Assert.Equal(2, page.TotalResults);
            // The same filter with DESC in capitals puts A-200 first, so the sort direction is
            // read regardless of case.
            Assert.Equal("A-200", Feed(_f.Custom + "Artikel?where=Artikelnummer like 'A%25'&orderBy=Artikelnummer DESC")[0]["Artikelnummer"]);
        }

        [Fact]
        public void Item_is_found_by_its_key()
        {
            // The key names only Artikelnummer, yet the returned KeyValue also carries Mandant 1,
            // so the service completes the key with the mandant.
            var item = Assert.Single(Feed(_f.Custom + "Artikel('Artikelnummer:=B-100')"));
            Assert.Equal("Winkel", item["Bezeichnung1"]);
            Assert.Equal("Mandant:=1;Artikelnummer:=B-100;", item.KeyValue);
        }

        [Fact]
        public void Post_put_and_delete_write_the_table()
        {
            // The payload gives neither Mandant nor Aktiv; the created row comes back with Mandant
            // 1 and Aktiv -1, so both are filled in on insert.
            var created = (DataContainerSet)((SDataResourceContainerSetResponse)Send("POST", _f.Custom + "Artikel", "{\"Artikelnummer\":\"T-1\",\"Bezeichnung1\":\"Neu\",\"Preis\":3.5}", HttpStatusCode.Created)).Content;
            Assert.Equal((short)1, created[0]["Mandant"]);
            Assert.Equal((short)-1, created[0]["Aktiv"]);
            Send("PUT", _f.Custom + "Artikel('Artikelnummer:=T-1')", "{\"Bezeichnung1\":\"Geändert\"}");
            // This PUT sends only the key field, and the GET below still shows Geändert, so a PUT
            // changes only the fields it carries.
            Send("PUT", _f.Custom + "Artikel('Artikelnummer:=T-1')", "{\"Artikelnummer\":\"T-1\"}");
            Assert.Equal("Geändert", Feed(_f.Custom + "Artikel('Artikelnummer:=T-1')")[0]["Bezeichnung1"]);
            // After the DELETE the keyed GET still answers OK, but with an empty feed.
            Send("DELETE", _f.Custom + "Artikel('Artikelnummer:=T-1')");
            Assert.Empty(Feed(_f.Custom + "Artikel('Artikelnummer:=T-1')"));
        }

        [Fact]
        public void Post_with_identity_key_returns_the_new_row_and_the_parent_includes_it()
        {
            // ID 0 marks the identity key. The created response holds the row as stored, with the
            // ID the database generated.
            var note = ((DataContainerSet)((SDataResourceContainerSetResponse)Send("POST", _f.Custom + "ArtikelNotizen", "{\"ID\":0,\"Mandant\":1,\"Artikelnummer\":\"B-100\",\"Notiz\":\"x\"}", HttpStatusCode.Created)).Content)[0];
            Assert.True((int)note["ID"] > 0);
            // include=$children adds the ArtikelNotizen child set to the article; it must contain
            // the new note with the same ID.
            var notes = Feed(_f.Custom + "Artikel('Artikelnummer:=B-100')?include=$children")[0].GetChild<DataContainerSet>("ArtikelNotizen");
            Assert.Contains(notes, n => n["ID"].Equals(note["ID"]) && (string)n["Notiz"] == "x");
        }

        [Fact]
        public void Bad_where_clause_is_refused()
        {
            // One clause is incomplete and the other appends a second statement; both must end in
            // 400.
            Send("GET", _f.Custom + "Artikel?where=Preis lt", status: HttpStatusCode.BadRequest);
            Send("GET", _f.Custom + "Artikel?where=Preis lt 1; DROP TABLE KHKArtikel", status: HttpStatusCode.BadRequest);
        }

        [Fact]
        public void Tracking_feed_returns_the_changes_since_a_version()
        {
            // The version is read before the update, so the filter "ge version" below sees the
            // update.
            var version = Convert.ToInt64(Feed(_f.Tracking + "Tracking_Current_Version")[0]["Tracking_Current_Version"]);
            // A price of 0.07 keeps A-200 below the "Preis lt 1" filter that the list test relies
            // on.
            Send("PUT", _f.Custom + "Artikel('Artikelnummer:=A-200')", "{\"Preis\":0.07}");
            var changes = Feed(_f.Tracking + "Artikel_Tracking?where=LAST_SYNCHRONIZATION_VERSION ge " + version);
            Assert.Equal("A-200", Assert.Single(changes)["SYS_CHANGE_Artikelnummer"]);
            Assert.Equal("U", changes[0]["SYS_CHANGE_OPERATION"]);
            Assert.Single(Feed(_f.Tracking + "Artikel_Tracking?where=LAST_SYNCHRONIZATION_VERSION ge " + version + "&orderBy=SYS_CHANGE_Artikelnummer DESC"));
            // A tracking query without a where on LAST_SYNCHRONIZATION_VERSION is refused with
            // 400.
            Send("GET", _f.Tracking + "Artikel_Tracking", status: HttpStatusCode.BadRequest);
        }

        [Fact]
        public void InvalidateSchema_answers_with_the_notification()
        {
            // A POST with an empty JSON body answers OK; the test fixes only the end of the
            // notification.
            Assert.EndsWith("SchemaInvalidate", Send("POST", _f.Custom + "InvalidateSchema", "{}").ResponseContext.Notification);
        }
    }
}
