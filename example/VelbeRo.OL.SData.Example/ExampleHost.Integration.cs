/*
 * Adds part 003's integration tables to the example dataset and seeds them. Tables shared with
 * parts 002 and 004 are created only when missing. 003's columns are then added one by one, each
 * only if INFORMATION_SCHEMA lacks it, so the shared tables end with the same columns whether or
 * not part 002 ran first. The tables owned by this part go through RecreateTable. The seed rows
 * then run through Execute with their values bound as @p0, @p1 and so on, after the ids this part
 * uses in the shared tables have been deleted.
 */
using System;

namespace VelbeRo.OL.SData.Example
{
    public partial class ExampleHost
    {
        /// <summary>The address of the licence-server stand-in that the GarviTraSysProperties row SolutionServer names (ERP_LICENCE_SERVER, default http://127.0.0.1:8087/).</summary>
        public static string LicenceServerAddress => Environment.GetEnvironmentVariable("ERP_LICENCE_SERVER") ?? "http://127.0.0.1:8087/";

        /// <summary>
        /// The tables of part 003 (integration resources), change tracking on: addresses and accounts (shared with
        /// 002/004: created only when missing, 003's columns added when missing), contacts, bank details, delivery
        /// addresses, price lists, article texts, groups, variants and bills of materials, e-mail and communication
        /// assignments, sales statistics and fiscal years and the row SolutionServer of
        /// GarviTraSysProperties that points at the licence-server stand-in; KHKArtikel gets its group columns. The ERP's users
        /// (USysSecurityUser, with the host's user for UserLicense) are SetupProjekte's.
        /// </summary>
        static partial void SetupIntegration()
        {
            // Every statement of this part goes to the example dataset's connection string, unlike
            // SetupBasisBeleg, which also has an overload for any database.
            var db = ConnectionString(Dataset);
            // Each entry lists the table name first. Next come the key columns with their
            // constraint, used only when the table is created. Every further column follows as its
            // own definition so it can be added on its own. KHKArtikel is listed so that its three
            // group columns are added; its key-only CREATE applies only where the table does not
            // exist.
            var shared = new[]
            {
                new[] { "KHKAdressen", "Mandant smallint NOT NULL, Adresse int NOT NULL, CONSTRAINT PK_KHKAdressen PRIMARY KEY (Mandant, Adresse)",
                    "Anrede varchar(50) NULL", "Name1 varchar(50) NULL", "Name2 varchar(50) NULL", "Zusatz varchar(50) NULL", "Strasse varchar(50) NULL", "Land varchar(6) NULL",
                    "PLZ varchar(10) NULL", "Ort varchar(50) NULL", "Telefon varchar(30) NULL", "EMail varchar(100) NULL" },
                new[] { "KHKKontokorrent", "Mandant smallint NOT NULL, Kto varchar(20) NOT NULL, KtoArt varchar(1) NOT NULL, CONSTRAINT PK_KHKKontokorrent PRIMARY KEY (Mandant, Kto)",
                    "Adresse int NULL", "Zahlungskond varchar(10) NULL", "Matchcode varchar(50) NULL" },
                new[] { "KHKArtikel", "Mandant smallint NOT NULL, Artikelnummer varchar(20) NOT NULL, CONSTRAINT PK_KHKArtikel PRIMARY KEY (Mandant, Artikelnummer)",
                    "Artikelgruppe varchar(20) NULL", "Hauptartikelgruppe varchar(20) NULL", "Vaterartikelgruppe varchar(20) NULL" }
            };
            foreach (var table in shared)
            {
                // Creates the table with only its key columns and constraint when it is missing.
                // An existing table, such as one from part 002's setup with its own column set, is
                // left as it is and only extended by the loop below.
                Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE " + table[0] + " (" + table[1] + ")", table[0]);
                for (var i = 2; i < table.Length; i++)
                {
                    // The column name is the text before the first space, e.g. Telefon from
                    // "Telefon varchar(30) NULL". It is bound as @p1 for the check, while the
                    // whole definition is concatenated into ALTER TABLE ... ADD.
                    var column = table[i].Substring(0, table[i].IndexOf(' '));
                    Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p0 AND COLUMN_NAME = @p1) ALTER TABLE " + table[0] + " ADD " + table[i], table[0], column);
                }
            }

            // SQL Server accepts ENABLE CHANGE_TRACKING on a table only when the database has
            // change tracking on and the table is not tracked yet.
            foreach (var name in new[] { "KHKAdressen", "KHKKontokorrent" })
            {
                Execute(db, "ALTER TABLE " + name + " ENABLE CHANGE_TRACKING");
            }

            // Each entry is a table name followed directly by its parenthesised column list, the
            // form RecreateTable receives. The four KHKBankverbindungen tables differ only in
            // their suffix and constraint name.
            var tables = new[]
            {
                "KHKAnsprechpartner (Mandant smallint NOT NULL, Nummer int NOT NULL, Adresse int NOT NULL, Anrede varchar(50) NULL, Vorname varchar(50) NULL, Nachname varchar(50) NULL, "
                    + "Telefon varchar(30) NULL, EMail varchar(100) NULL, CONSTRAINT PK_KHKAnsprechpartner PRIMARY KEY (Mandant, Nummer))",
                "KHKArtikelgruppen (Mandant smallint NOT NULL, Artikelgruppe varchar(20) NOT NULL, Hauptartikelgruppe varchar(20) NOT NULL, VaterArtikelgruppe varchar(20) NOT NULL, "
                    + "Bezeichnung varchar(50) NULL, CONSTRAINT PK_KHKArtikelgruppen PRIMARY KEY (Mandant, Artikelgruppe, Hauptartikelgruppe, VaterArtikelgruppe))",
                "KHKArtikelVarianten (Mandant smallint NOT NULL, Artikelnummer varchar(20) NOT NULL, AuspraegungID int NOT NULL, Bezeichnung varchar(50) NULL, "
                    + "CONSTRAINT PK_KHKArtikelVarianten PRIMARY KEY (Mandant, Artikelnummer, AuspraegungID))",
                "KHKArtikelBezeichnung (Mandant smallint NOT NULL, Artikelnummer varchar(20) NOT NULL, Sprache smallint NOT NULL, Bezeichnung1 varchar(50) NULL, "
                    + "CONSTRAINT PK_KHKArtikelBezeichnung PRIMARY KEY (Mandant, Artikelnummer, Sprache))",
                "KHKArtikelStueckliste (Mandant smallint NOT NULL, Stueckliste varchar(20) NOT NULL, Element varchar(20) NOT NULL, AuspraegungID int NOT NULL, Menge decimal(18, 3) NULL, "
                    + "CONSTRAINT PK_KHKArtikelStueckliste PRIMARY KEY (Mandant, Stueckliste, Element, AuspraegungID))",
                "KHKBankverbindungenA (Mandant smallint NOT NULL, ID int NOT NULL, Adresse int NOT NULL, Bankname varchar(50) NULL, IBAN varchar(34) NULL, BIC varchar(11) NULL, CONSTRAINT PK_KHKBankverbindungenA PRIMARY KEY (Mandant, ID))",
                "KHKBankverbindungenCH (Mandant smallint NOT NULL, ID int NOT NULL, Adresse int NOT NULL, Bankname varchar(50) NULL, IBAN varchar(34) NULL, BIC varchar(11) NULL, CONSTRAINT PK_KHKBankverbindungenCH PRIMARY KEY (Mandant, ID))",
                "KHKBankverbindungenD (Mandant smallint NOT NULL, ID int NOT NULL, Adresse int NOT NULL, Bankname varchar(50) NULL, IBAN varchar(34) NULL, BIC varchar(11) NULL, CONSTRAINT PK_KHKBankverbindungenD PRIMARY KEY (Mandant, ID))",
                "KHKBankverbindungenL (Mandant smallint NOT NULL, ID int NOT NULL, Adresse int NOT NULL, Bankname varchar(50) NULL, IBAN varchar(34) NULL, BIC varchar(11) NULL, CONSTRAINT PK_KHKBankverbindungenL PRIMARY KEY (Mandant, ID))",
                "KHKAdressenVerweise (Mandant smallint NOT NULL, Adresse int NOT NULL, Verweis varchar(30) NOT NULL, Kategorie smallint NOT NULL, Funktion smallint NOT NULL, "
                    + "Name1 varchar(50) NULL, Strasse varchar(50) NULL, Ort varchar(50) NULL, CONSTRAINT PK_KHKAdressenVerweise PRIMARY KEY (Mandant, Adresse, Verweis, Kategorie, Funktion))",
                "KHKPreislisten (Mandant smallint NOT NULL, ID int NOT NULL, Bezeichnung varchar(50) NULL, Waehrung varchar(3) NULL, CONSTRAINT PK_KHKPreislisten PRIMARY KEY (Mandant, ID))",
                "KHKPreislistenArtikel (ID int NOT NULL PRIMARY KEY, Mandant smallint NOT NULL, ListeID int NOT NULL, Artikelnummer varchar(20) NOT NULL, Einzelpreis decimal(18, 2) NULL)",
                "KHKAdressenBelegartenEMailZuordnung (Mandant smallint NOT NULL, TypBelegart int NOT NULL, Adresse int NOT NULL, Ansprechpartner int NOT NULL, EMail varchar(100) NULL, "
                    + "CONSTRAINT PK_KHKAdressenBelegartenEMailZuordnung PRIMARY KEY (Mandant, TypBelegart, Adresse, Ansprechpartner))",
                "KHKAdressenBelegartenKommunikation (Mandant smallint NOT NULL, TypBelegart int NOT NULL, Adresse int NOT NULL, Kommunikation varchar(20) NULL, "
                    + "CONSTRAINT PK_KHKAdressenBelegartenKommunikation PRIMARY KEY (Mandant, TypBelegart, Adresse))",
                "KHKAnsprechpartnerZuordnung (Mandant smallint NOT NULL, Typ int NOT NULL, Adresse int NOT NULL, Ansprechpartner int NULL, "
                    + "CONSTRAINT PK_KHKAnsprechpartnerZuordnung PRIMARY KEY (Mandant, Typ, Adresse))",
                "KHKStatVKKunden (Mandant smallint NOT NULL, Kunde varchar(20) NOT NULL, Periode int NOT NULL, Umsatz decimal(18, 2) NULL, CONSTRAINT PK_KHKStatVKKunden PRIMARY KEY (Mandant, Kunde, Periode))",
                "KHKStatEKLieferanten (Mandant smallint NOT NULL, Lieferant varchar(20) NOT NULL, Periode int NOT NULL, Umsatz decimal(18, 2) NULL, CONSTRAINT PK_KHKStatEKLieferanten PRIMARY KEY (Mandant, Lieferant, Periode))",
                "GarviTraSysProperties (PropertyName varchar(50) NOT NULL PRIMARY KEY, Value varchar(255) NULL)"
            };
            foreach (var table in tables)
            {
                // The flag is true for the KHK tables except the two statistics tables and false
                // for GarviTraSysProperties. The ordinal prefix tests decide this: KHKStatVKKunden
                // starts with both KHK and KHKStat, so it gets false.
                RecreateTable(db, table, table.StartsWith("KHK", StringComparison.Ordinal) && !table.StartsWith("KHKStat", StringComparison.Ordinal));
            }

            // Fiscal periods are created only when missing, like the shared tables, so rows from
            // an earlier run or another part stay in place. For that reason the insert below is
            // guarded per Mandant and Jahr.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE KHKMandantenPerioden (Mandant smallint NOT NULL, Jahr int NOT NULL, "
                + "Periode int NOT NULL, Beginn datetime NOT NULL, Ende datetime NOT NULL, CONSTRAINT PK_KHKMandantenPerioden PRIMARY KEY (Mandant, Jahr, Periode))", "KHKMandantenPerioden");

            // Periods are computed from the current year, so the statistics rows move with the
            // clock. The first row's Periode is the year times 100 plus 1, and the second's is the
            // previous year times 100 plus 6.
            var year = DateTime.Today.Year;
            // The two deletes run first because KHKAdressen and KHKKontokorrent are not recreated.
            // They remove addresses 10 to 29 and the accounts whose Kto matches _1000% (one
            // character, then 1000, as in D10000) or that point to those addresses, so the inserts
            // after them do not clash on keys. Accounts D10000 and D10001 point to addresses 10
            // and 12, and K10000 to 11. The UPDATE gives articles numbered A-… the key
            // SCHR/MET/MET of the group row that follows. The fiscal-year row covers the whole
            // current year as period 0.
            var rows = new[]
            {
                new object[] { "DELETE FROM KHKAdressen WHERE Mandant = @p0 AND Adresse BETWEEN @p1 AND @p2", 1, 10, 29 },
                new object[] { "DELETE FROM KHKKontokorrent WHERE Mandant = @p0 AND (Kto LIKE @p1 OR Adresse BETWEEN @p2 AND @p3)", 1, "_1000%", 10, 29 },
                new object[] { "INSERT INTO KHKAdressen (Mandant, Adresse, Anrede, Name1, Strasse, Land, PLZ, Ort, Telefon, EMail) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    1, 10, "Firma", "Schrauben Huber GmbH", "Werkstr. 3", "D", "80331", "München", "089 123", "info@huber.example" },
                new object[] { "INSERT INTO KHKAdressen (Mandant, Adresse, Anrede, Name1, Strasse, Land, PLZ, Ort, Telefon, EMail) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    1, 11, "Firma", "Metallbau Graf AG", "Hafenweg 8", "D", "20095", "Hamburg", "040 456", "kontakt@graf.example" },
                new object[] { "INSERT INTO KHKAdressen (Mandant, Adresse, Anrede, Name1, Strasse, Land, PLZ, Ort) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    1, 12, "Firma", "Bauhof Lenz", "Am Markt 1", "A", "1010", "Wien" },
                new object[] { "INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Adresse, Zahlungskond, Matchcode) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, "D10000", "D", 10, "30N", "HUBER" },
                new object[] { "INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Adresse, Zahlungskond, Matchcode) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, "D10001", "D", 12, "30N", "LENZ" },
                new object[] { "INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Adresse, Zahlungskond, Matchcode) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, "K10000", "K", 11, "14N", "GRAF" },
                new object[] { "INSERT INTO KHKAnsprechpartner (Mandant, Nummer, Adresse, Anrede, Vorname, Nachname, Telefon, EMail) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    1, 1, 10, "Herr", "Max", "Huber", "089 1231", "max@huber.example" },
                new object[] { "INSERT INTO KHKAnsprechpartner (Mandant, Nummer, Adresse, Anrede, Vorname, Nachname, Telefon, EMail) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    1, 2, 10, "Frau", "Eva", "Berg", "089 1232", "eva@huber.example" },
                new object[] { "INSERT INTO KHKAnsprechpartner (Mandant, Nummer, Adresse, Anrede, Vorname, Nachname) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, 3, 11, "Herr", "Jan", "Graf" },
                new object[] { "UPDATE KHKArtikel SET Artikelgruppe = @p0, Hauptartikelgruppe = @p1, Vaterartikelgruppe = @p2 WHERE Mandant = @p3 AND Artikelnummer LIKE @p4", "SCHR", "MET", "MET", 1, "A-%" },
                new object[] { "INSERT INTO KHKArtikelgruppen (Mandant, Artikelgruppe, Hauptartikelgruppe, VaterArtikelgruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "SCHR", "MET", "MET", "Schrauben und Muttern" },
                new object[] { "INSERT INTO KHKArtikelBezeichnung (Mandant, Artikelnummer, Sprache, Bezeichnung1) VALUES (@p0, @p1, @p2, @p3)", 1, "A-100", 1, "Screw M4" },
                new object[] { "INSERT INTO KHKArtikelVarianten (Mandant, Artikelnummer, AuspraegungID, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, "A-100", 1, "verzinkt" },
                new object[] { "INSERT INTO KHKArtikelStueckliste (Mandant, Stueckliste, Element, AuspraegungID, Menge) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "B-100", "A-100", 0, 4m },
                new object[] { "INSERT INTO KHKBankverbindungenD (Mandant, ID, Adresse, Bankname, IBAN, BIC) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, 1, 10, "Stadtsparkasse", "DE02700100800030000000", "SSKMDEMMXXX" },
                new object[] { "INSERT INTO KHKBankverbindungenA (Mandant, ID, Adresse, Bankname, IBAN, BIC) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, 1, 12, "Erste Bank", "AT026000000001349870", "GIBAATWWXXX" },
                new object[] { "INSERT INTO KHKAdressenVerweise (Mandant, Adresse, Verweis, Kategorie, Funktion, Name1, Strasse, Ort) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    1, 10, "D10000.1", 41, 0, "Huber Lager", "Lagerweg 2", "Freising" },
                new object[] { "INSERT INTO KHKPreislisten (Mandant, ID, Bezeichnung, Waehrung) VALUES (@p0, @p1, @p2, @p3)", 1, 1, "Standard", "EUR" },
                new object[] { "INSERT INTO KHKPreislistenArtikel (ID, Mandant, ListeID, Artikelnummer, Einzelpreis) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, 1, 1, "A-100", 0.09m },
                new object[] { "INSERT INTO KHKAnsprechpartnerZuordnung (Mandant, Typ, Adresse, Ansprechpartner) VALUES (@p0, @p1, @p2, @p3)", 1, 1, 10, 1 },
                new object[] { "INSERT INTO KHKAdressenBelegartenEMailZuordnung (Mandant, TypBelegart, Adresse, Ansprechpartner, EMail) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, 4004, 10, 1, "max@huber.example" },
                new object[] { "INSERT INTO KHKAdressenBelegartenKommunikation (Mandant, TypBelegart, Adresse, Kommunikation) VALUES (@p0, @p1, @p2, @p3)", 1, 4004, 10, "EMail" },
                new object[] { "INSERT INTO KHKStatVKKunden (Mandant, Kunde, Periode, Umsatz) VALUES (@p0, @p1, @p2, @p3)", 1, "D10000", year * 100 + 1, 1200m },
                new object[] { "INSERT INTO KHKStatVKKunden (Mandant, Kunde, Periode, Umsatz) VALUES (@p0, @p1, @p2, @p3)", 1, "D10000", (year - 1) * 100 + 6, 800m },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKMandantenPerioden WHERE Mandant = @p0 AND Jahr = @p1) INSERT INTO KHKMandantenPerioden (Mandant, Jahr, Periode, Beginn, Ende) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    1, year, 0, new DateTime(year, 1, 1), new DateTime(year, 12, 31) },
                new object[] { "INSERT INTO GarviTraSysProperties (PropertyName, Value) VALUES (@p0, @p1)", "SolutionServer", LicenceServerAddress }
            };
            foreach (var row in rows)
            {
                // Splits each row as SetupBasisBeleg does: the SQL sits at index 0 and the rest is
                // copied to values. The account DELETE, for example, has five entries, so it binds
                // 1, "_1000%", 10 and 29 as @p0 to @p3.
                var values = new object[row.Length - 1];
                Array.Copy(row, 1, values, 0, values.Length);
                Execute(db, (string)row[0], values);
            }
        }
    }
}
