/*
 * Drives the CreateBasisBelegService controller directly, without an HTTP host, against a database
 * of its own. DatabaseFixture creates the database, recreates KHKArtikel with two mandant-1
 * articles (A-100 at 0.10, B-100 at 2.50) and then lets SetupBasisBeleg add the document tables.
 * Scalar reads single values back. Execute reads a JSON string into a DataContainer as the service
 * handler would, runs a fresh controller for mandant 1 and returns the response DTO. Each test
 * compares the DTO's result fields with rows read from the KHKVK… or KHKEK… document tables.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;
using Sagede.Shared.SData.Serialization;
using VelbeRo.OL.SData.Example;
using VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO;
using VelbeRo.OL.SData.SageCRMBasisBelegService.ServiceController;
using Xunit;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Tests
{
    /// <summary>Creates the database P002BasisBeleg with KHKArtikel (as 001's example) and part 002's tables of the example host.</summary>
    public class DatabaseFixture
    {
        /// <summary>
        /// Name of the database; Db builds its connection string from it.
        /// </summary>
        public const string Database = "P002BasisBeleg";

        public DatabaseFixture()
        {
            ExampleHost.CreateDatabase(Database);
            // The table is dropped if it is already there and then created again, so the fixture
            // can run on an existing database.
            ExampleHost.Execute(Db, "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) DROP TABLE KHKArtikel", "KHKArtikel");
            ExampleHost.Execute(Db, "CREATE TABLE KHKArtikel (Mandant smallint NOT NULL, Artikelnummer varchar(20) NOT NULL, Bezeichnung1 varchar(50) NULL, Preis decimal(18, 2) NULL, "
                + "CONSTRAINT PK_KHKArtikel PRIMARY KEY (Mandant, Artikelnummer))");
            // Both rows share @p0 for Mandant 1. The prices 0.10 and 2.50 are what the total and
            // price assertions below are computed from.
            ExampleHost.Execute(Db, "INSERT INTO KHKArtikel (Mandant, Artikelnummer, Bezeichnung1, Preis) VALUES (@p0, @p1, @p2, @p3), (@p0, @p4, @p5, @p6)", 1, "A-100", "Schraube M4", 0.10m, "B-100", "Winkel", 2.50m);
            ExampleHost.SetupBasisBeleg(Db);
        }

        /// <summary>
        /// Computed on each access by calling ConnectionString again.
        /// </summary>
        public string Db => ExampleHost.ConnectionString(Database);

        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(Db))
            using (var command = new SqlCommand(sql, connection))
            {
                // Value i is bound to @p{i}, so the SQL must name its parameters from @p0 upward,
                // in the order of the values.
                for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                // Returns the first column of the first row, or null when the query yields no
                // rows.
                return command.ExecuteScalar();
            }
        }
    }

    public class BasisBelegTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture _f;

        public BasisBelegTests(DatabaseFixture fixture) => _f = fixture;

        /// <summary>Posts a request (JSON as the service handler reads it) to the controller of the service.</summary>
        private CreateBasisBelegServiceResponseDTO Execute(string json)
        {
            // The JSON is encoded as UTF-8, so umlauts in texts reach the request unchanged.
            var request = (DataContainer)new JsonContainerSerializer(false).ReadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(json)), null);
            // A new controller is created for each call, for mandant 1 on the fixture database; it
            // gets only the service name and an empty resource collection.
            var controller = new CreateBasisBelegServiceController(new Mandant(1, _f.Db, "8.1.2.0"), new ServiceDefinition { Name = "CreateBasisBelegService" }, new ResourceDefinitionCollection());
            return (CreateBasisBelegServiceResponseDTO)controller.Execute(request);
        }

        [Fact]
        public void Sales_document_is_saved_with_its_positions()
        {
            // A-100: 100 × 0.10 = 10. B-100: 4 × the manual 2.25 = 9. Together these make the net
            // amount of 19 checked below.
            var response = Execute("{\"Kennzeichen\":\"VVA\",\"Belegdatum\":\"2026-12-14\",\"A0Konto\":\"D900002\",\"CreateBelegPositionen\":["
                + "{\"Positionstyp\":1,\"Artikelnummer\":\"A-100\",\"Menge\":100},{\"Positionstyp\":1,\"Artikelnummer\":\"B-100\",\"Menge\":4,\"IstEinzelpreisManuell\":true,\"Einzelpreis\":2.25}]}");

            Assert.True(response.ResultNumber == 0, response.ErrorText);
            Assert.Equal("Saved", response.ResultText);
            // BelegnummerFormatiert is a three-character prefix followed by the number; without
            // the prefix it must equal the stored Belegnummer.
            Assert.Equal(_f.Scalar("SELECT Belegnummer FROM KHKVKBelege WHERE BelID = @p0", response.Handle), int.Parse(response.BelegnummerFormatiert.Substring(3)));
            Assert.StartsWith("26-", response.BelegnummerFormatiert);
            // The customer name is not in the request; it is taken from account D900002 in the
            // prepared data.
            Assert.Equal("Kunde Beleg GmbH", _f.Scalar("SELECT A1Name1 FROM KHKVKBelege WHERE BelID = @p0", response.Handle));
            Assert.Equal(19m, Convert.ToDecimal(_f.Scalar("SELECT Nettobetrag FROM KHKVKBelege WHERE BelID = @p0", response.Handle)));
            Assert.Equal(2, Convert.ToInt32(_f.Scalar("SELECT COUNT(*) FROM KHKVKBelegePositionen WHERE BelID = @p0", response.Handle)));
            // Position 2 is the B-100 line: the manual 2.25 is used instead of the article's 2.50,
            // giving 4 × 2.25 = 9.
            Assert.Equal(9m, Convert.ToDecimal(_f.Scalar("SELECT Gesamtpreis FROM KHKVKBelegePositionen WHERE BelID = @p0 AND Position = 2", response.Handle)));
        }

        [Fact]
        public void Purchase_document_is_saved_with_purchase_prices_and_a_text_position()
        {
            // B-100 at quantity 10 is expected to total 12.5, that is 1.25 each, not the article's
            // 2.50. Positionstyp 3 is a text position that carries only Bezeichnung1.
            var response = Execute("{\"Kennzeichen\":\"EBE\",\"Belegdatum\":\"2026-12-14\",\"A0Konto\":\"K900003\",\"CreateBelegPositionen\":["
                + "{\"Positionstyp\":1,\"Artikelnummer\":\"B-100\",\"Menge\":10},{\"Positionstyp\":3,\"Bezeichnung1\":\"Bitte mit Lieferschein\"}]}");

            Assert.True(response.ResultNumber == 0, response.ErrorText);
            Assert.Equal("EBE", _f.Scalar("SELECT Belegkennzeichen FROM KHKEKBelege WHERE BelID = @p0", response.Handle));
            Assert.Equal(12.5m, Convert.ToDecimal(_f.Scalar("SELECT Gesamtpreis FROM KHKEKBelegePositionen WHERE BelID = @p0 AND Position = 1", response.Handle)));
            Assert.Equal("Bitte mit Lieferschein", _f.Scalar("SELECT Bezeichnung1 FROM KHKEKBelegePositionen WHERE BelID = @p0 AND Position = 2", response.Handle));
        }

        [Fact]
        public void Unknown_account_answers_500_with_the_error_text()
        {
            // D999999 is not an existing account. The failure comes back in the DTO with
            // ResultNumber 500 and no exception, and Handle stays 0.
            var response = Execute("{\"Kennzeichen\":\"VVA\",\"Belegdatum\":\"2026-12-14\",\"A0Konto\":\"D999999\",\"CreateBelegPositionen\":[{\"Positionstyp\":1,\"Artikelnummer\":\"A-100\",\"Menge\":1}]}");

            Assert.Equal(500, response.ResultNumber);
            Assert.Equal("Failure", response.ResultText);
            Assert.Contains("Der angegebene Kontokorrent(A0Konto) existiert nicht!", response.ErrorText);
            Assert.Equal(0, response.Handle);
        }

        [Fact]
        public void Engine_errors_of_a_position_name_the_article()
        {
            // The first position is valid and the second names an unknown article; the engine's
            // error text is prefixed with that article number.
            var response = Execute("{\"Kennzeichen\":\"VVA\",\"Belegdatum\":\"2026-12-14\",\"A0Konto\":\"D900002\",\"CreateBelegPositionen\":["
                + "{\"Positionstyp\":1,\"Artikelnummer\":\"A-100\",\"Menge\":1},{\"Positionstyp\":1,\"Artikelnummer\":\"X-1\",\"Menge\":1}]}");

            Assert.Equal(500, response.ResultNumber);
            Assert.Contains("Artikel X-1: Der Artikel 'X-1' existiert nicht.", response.ErrorText);
        }

        /// <summary>
        /// XYZ is refused for its kind of entry and VSD for its delivery effect; each case only
        /// checks that the named word appears in the error text.
        /// </summary>
        [Theory]
        [InlineData("XYZ", "Erfassungsart")]
        [InlineData("VSD", "Lieferwirkung")]
        public void Document_types_other_than_initial_ones_without_delivery_are_refused(string kennzeichen, string text)
        {
            // The positions are left empty, so only the header can cause the refusal.
            var response = Execute("{\"Kennzeichen\":\"" + kennzeichen + "\",\"Belegdatum\":\"2026-12-14\",\"A0Konto\":\"D900002\",\"CreateBelegPositionen\":[]}");

            Assert.Equal(500, response.ResultNumber);
            Assert.Contains(text, response.ErrorText);
        }

        [Fact]
        public void Manual_discount_amount_becomes_a_percentage_and_a_week_moves_the_date_to_its_monday()
        {
            // 4 × 2.50 = 10 before discount. A manual discount amount of 1 is 10 % of that, and
            // the total becomes 9. The header takes its delivery date from Lieferwoche, set to the
            // Monday of that week.
            var response = Execute("{\"Kennzeichen\":\"VPA\",\"Belegdatum\":\"2026-12-14\",\"A0Konto\":\"D900002\",\"Lieferwoche\":202702,\"CreateBelegPositionen\":["
                + "{\"Positionstyp\":1,\"Artikelnummer\":\"B-100\",\"Menge\":4,\"IstRabattManuell\":true,\"RabattBetrag\":1}]}");

            Assert.True(response.ResultNumber == 0, response.ErrorText);
            Assert.Equal(10m, Convert.ToDecimal(_f.Scalar("SELECT Rabatt FROM KHKVKBelegePositionen WHERE BelID = @p0", response.Handle)));
            Assert.Equal(9m, Convert.ToDecimal(_f.Scalar("SELECT Gesamtpreis FROM KHKVKBelegePositionen WHERE BelID = @p0", response.Handle)));
            Assert.Equal(new DateTime(2027, 1, 11), Convert.ToDateTime(_f.Scalar("SELECT Liefertermin FROM KHKVKBelege WHERE BelID = @p0", response.Handle)));
        }

        [Fact]
        public void Position_without_a_delivery_date_takes_the_header_date()
        {
            // The position's Liefertermin is DateTime.MinValue, which counts as empty, so the
            // position takes the header's Liefertermin.
            var response = Execute("{\"Kennzeichen\":\"VVA\",\"Belegdatum\":\"2026-12-14\",\"Liefertermin\":\"2026-12-21\",\"A0Konto\":\"D900002\",\"CreateBelegPositionen\":["
                + "{\"Positionstyp\":1,\"Artikelnummer\":\"A-100\",\"Menge\":1,\"Liefertermin\":\"0001-01-01T00:00:00\"}]}");

            Assert.True(response.ResultNumber == 0, response.ErrorText);
            Assert.Equal(new DateTime(2026, 12, 21), Convert.ToDateTime(_f.Scalar("SELECT Liefertermin FROM KHKVKBelegePositionen WHERE BelID = @p0", response.Handle)));
        }
    }
}
