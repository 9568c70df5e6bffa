/*
 * Builds part 002's document tables in a SQL Server database through Execute, with each
 * statement's values bound as @p0, @p1 and so on. SetupBasisBeleg() runs it on the example
 * dataset, and the string overload runs it on any database that already holds KHKArtikel with a
 * Preis column. Tables shared with the other parts (addresses, accounts, groups, user-field locks)
 * are created only when missing, and their rows are inserted only when their key is absent. The
 * nine document tables are dropped and created anew, so they hold only the seed rows below. The
 * steps run in this order: KHKArtikel's new columns, then the tables, then the rows.
 */
namespace VelbeRo.OL.SData.Example
{
    public partial class ExampleHost
    {
        /// <summary>
        /// The tables of part 002 (documents): document types, payment terms, groups (delivery terms,
        /// languages, shipping), EU countries, taxation kinds, accounts with their addresses and the
        /// user-field locks (shared with 003/004: created only when missing), KHKArtikel's second text
        /// and purchase price, and the empty document tables that the document engine writes.
        /// </summary>
        static partial void SetupBasisBeleg() => SetupBasisBeleg(ConnectionString(Dataset));

        /// <summary>Part 002's tables in the given database, which has KHKArtikel already (002's tests use their own database).</summary>
        public static void SetupBasisBeleg(string db)
        {
            // Expects KHKArtikel without Bezeichnung2 and EKPreis. Unlike the statements after it,
            // this ALTER has no existence check, so it fits a database that has not been through
            // this setup yet.
            Execute(db, "ALTER TABLE KHKArtikel ADD Bezeichnung2 varchar(50) NULL, EKPreis decimal(18, 2) NULL");
            // Sets the purchase price to half the sales price, using the value 2m bound to @p0: an
            // article priced 10.00 gets EKPreis 5.00. A row whose Preis is NULL keeps a NULL
            // EKPreis.
            Execute(db, "UPDATE KHKArtikel SET EKPreis = Preis / @p0", 2m);

            // KHKAdressen, KHKKontokorrent, KHKGruppen and USysClassFields are shared with parts
            // 003 and 004, so whichever setup runs first creates them. The name is bound as @p0
            // only for the INFORMATION_SCHEMA check, while the CREATE names the table literally.
            // This definition lacks Telefon and EMail, which SetupIntegration adds when they are
            // missing.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE KHKAdressen (Mandant smallint NOT NULL, Adresse int NOT NULL, "
                + "Anrede varchar(50) NULL, Name1 varchar(50) NULL, Name2 varchar(50) NULL, Zusatz varchar(50) NULL, Strasse varchar(50) NULL, Land varchar(6) NULL, "
                + "PLZ varchar(10) NULL, Ort varchar(50) NULL, CONSTRAINT PK_KHKAdressen PRIMARY KEY (Mandant, Adresse))", "KHKAdressen");
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE KHKKontokorrent (Mandant smallint NOT NULL, Kto varchar(20) NOT NULL, "
                + "KtoArt varchar(1) NOT NULL, Adresse int NULL, Zahlungskond varchar(10) NULL, CONSTRAINT PK_KHKKontokorrent PRIMARY KEY (Mandant, Kto))", "KHKKontokorrent");
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE KHKGruppen (Mandant smallint NOT NULL, Typ int NOT NULL, "
                + "Gruppe varchar(20) NOT NULL, Bezeichnung varchar(50) NULL, CONSTRAINT PK_KHKGruppen PRIMARY KEY (Mandant, Typ, Gruppe))", "KHKGruppen");
            // USysClassFields gets no rows here; only the table has to exist.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE USysClassFields (Class varchar(50) NOT NULL, Field varchar(50) NOT NULL, "
                + "Locked smallint NOT NULL, CONSTRAINT PK_USysClassFields PRIMARY KEY (Class, Field))", "USysClassFields");
            // Dropping the nine engine tables first lets the plain CREATE TABLE statements below
            // run again on a database that was set up before. Table names cannot be bound as
            // parameters, so each name is concatenated into the DROP, and only the existence check
            // uses @p0.
            foreach (var table in new[] { "KHKVKBelegarten", "KHKEKBelegarten", "KHKZahlungskonditionen", "KHKLieferschwellen", "KHKBesteuerungsarten", "KHKVKBelege", "KHKVKBelegePositionen", "KHKEKBelege", "KHKEKBelegePositionen" })
            {
                Execute(db, "IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) DROP TABLE " + table, table);
            }

            // Sales and purchase document types share one column layout. The table name also forms
            // the key constraint's name, e.g. PK_KHKVKBelegarten, which keeps constraint names
            // distinct within the database.
            foreach (var table in new[] { "KHKVKBelegarten", "KHKEKBelegarten" })
            {
                Execute(db, "CREATE TABLE " + table + " (Mandant smallint NOT NULL, Kennzeichen varchar(3) NOT NULL, Bezeichnung varchar(50) NULL, IstInitialBeleg smallint NOT NULL, "
                    + "Lagerbuchung smallint NOT NULL, StatistikGeliefert smallint NOT NULL, StatistikRetour smallint NOT NULL, CONSTRAINT PK_" + table + " PRIMARY KEY (Mandant, Kennzeichen))");
            }

            // KHKZahlungskonditionen is keyed by the code alone, without Mandant, so the codes 14N
            // and 30N that the accounts below refer to are shared by every Mandant.
            Execute(db, "CREATE TABLE KHKZahlungskonditionen (Zahlungskond varchar(10) NOT NULL PRIMARY KEY, Bezeichnung varchar(50) NULL, Nettotage smallint NOT NULL)");
            Execute(db, "CREATE TABLE KHKLieferschwellen (Mandant smallint NOT NULL, Land varchar(6) NOT NULL, Bezeichnung varchar(50) NULL, CONSTRAINT PK_KHKLieferschwellen PRIMARY KEY (Mandant, Land))");
            Execute(db, "CREATE TABLE KHKBesteuerungsarten (Nummer smallint NOT NULL PRIMARY KEY, Bezeichnung varchar(50) NULL)");
            // One template builds KHKVKBelege, KHKVKBelegePositionen, KHKEKBelege and
            // KHKEKBelegePositionen. Only the sales header gets the extra Vertreter column,
            // through the conditional in the middle of the string.
            foreach (var kind in new[] { "VK", "EK" })
            {
                Execute(db, "CREATE TABLE KHK" + kind + "Belege (Mandant smallint NOT NULL, BelID int NOT NULL, Belegkennzeichen varchar(3) NOT NULL, Belegjahr smallint NOT NULL, "
                    + "Belegnummer int NOT NULL, Belegdatum datetime NOT NULL, A0Empfaenger varchar(20) NOT NULL, A1AdressNummer int NULL, A1Anrede varchar(50) NULL, "
                    + "A1Name1 varchar(50) NULL, A1Name2 varchar(50) NULL, A1Zusatz varchar(50) NULL, A1Strasse varchar(50) NULL, A1Land varchar(6) NULL, A1PLZ varchar(10) NULL, "
                    + "A1Ort varchar(50) NULL, Liefertermin datetime NULL, Lieferwoche int NULL, Bearbeiter varchar(50) NULL, Zahlungskond varchar(10) NULL, Valutadatum datetime NULL, "
                    + "Referenznummer varchar(50) NULL, Referenzzeichen varchar(50) NULL, Matchcode varchar(50) NULL, Kopftext nvarchar(max) NULL, Fusstext nvarchar(max) NULL, "
                    + "Kostenstelle varchar(20) NULL, Kostentraeger varchar(20) NULL, Lieferbedingung varchar(20) NULL, Versand varchar(20) NULL, Sprache varchar(20) NULL, "
                    + "Besteuerung smallint NULL, EULand varchar(6) NULL, EUUStID varchar(15) NULL, Rabatt1 decimal(18, 4) NULL, Rabatt2 decimal(18, 4) NULL, Rabatt3 decimal(18, 4) NULL, "
                    + "Nettobetrag decimal(18, 2) NULL" + (kind == "VK" ? ", Vertreter varchar(20) NULL" : string.Empty) + ", CONSTRAINT PK_KHK" + kind + "Belege PRIMARY KEY (BelID))");
                // Positions carry their own key BelPosID and point to their header through BelID.
                // No foreign key is declared, so the tables accept headers and positions in any
                // insert order.
                Execute(db, "CREATE TABLE KHK" + kind + "BelegePositionen (Mandant smallint NOT NULL, BelPosID int NOT NULL, BelID int NOT NULL, Position int NOT NULL, "
                    + "Positionstyp smallint NOT NULL, Artikelnummer varchar(20) NULL, AuspraegungID int NULL, Bezeichnung1 varchar(50) NULL, Bezeichnung2 varchar(50) NULL, "
                    + "Langtext nvarchar(max) NULL, Dimensionstext nvarchar(max) NULL, Menge decimal(18, 4) NULL, Basismenge decimal(18, 4) NULL, Einzelpreis decimal(18, 4) NULL, "
                    + "Rabatt decimal(18, 4) NULL, Gesamtpreis decimal(18, 2) NULL, Liefertermin datetime NULL, Lieferwoche int NULL, Kostenstelle varchar(20) NULL, "
                    + "Kostentraeger varchar(20) NULL, Sachkonto varchar(20) NULL, Matchcode varchar(50) NULL, CONSTRAINT PK_KHK" + kind + "BelegePositionen PRIMARY KEY (BelPosID))");
            }

            // Each row is one statement followed by its values in @p order. The document-type
            // flags use -1 and 0. Group, address and account rows are guarded by IF NOT EXISTS on
            // their key because those tables survive a rerun, while the freshly created tables
            // take plain INSERTs. The accounts D900002 and K900003 point to addresses 9002 and
            // 9003 and to the payment terms 30N and 14N inserted just before them.
            var rows = new[]
            {
                new object[] { "INSERT INTO KHKVKBelegarten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "VPA", "Angebot", -1, 0, 0, 0 },
                new object[] { "INSERT INTO KHKVKBelegarten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "VVA", "Auftrag", -1, 0, 0, 0 },
                new object[] { "INSERT INTO KHKVKBelegarten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "VSD", "Lieferschein", 0, -1, -1, 0 },
                new object[] { "INSERT INTO KHKEKBelegarten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "EAN", "Anfrage", -1, 0, 0, 0 },
                new object[] { "INSERT INTO KHKEKBelegarten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "EBE", "Bestellung", -1, 0, 0, 0 },
                new object[] { "INSERT INTO KHKEKBelegarten VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "EWE", "Wareneingang", 0, -1, -1, 0 },
                new object[] { "INSERT INTO KHKZahlungskonditionen VALUES (@p0, @p1, @p2)", "14N", "14 Tage netto", 14 },
                new object[] { "INSERT INTO KHKZahlungskonditionen VALUES (@p0, @p1, @p2)", "30N", "30 Tage netto", 30 },
                new object[] { "INSERT INTO KHKLieferschwellen VALUES (@p0, @p1, @p2)", 1, "AT", "Österreich" },
                new object[] { "INSERT INTO KHKLieferschwellen VALUES (@p0, @p1, @p2)", 1, "FR", "Frankreich" },
                new object[] { "INSERT INTO KHKBesteuerungsarten VALUES (@p0, @p1)", 1, "Inland" },
                new object[] { "INSERT INTO KHKBesteuerungsarten VALUES (@p0, @p1)", 2, "EU-Ausland" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKGruppen WHERE Mandant = @p0 AND Typ = @p1 AND Gruppe = @p2) INSERT INTO KHKGruppen (Mandant, Typ, Gruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, 40011, "FH", "frei Haus" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKGruppen WHERE Mandant = @p0 AND Typ = @p1 AND Gruppe = @p2) INSERT INTO KHKGruppen (Mandant, Typ, Gruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, 40008, "POST", "Paketdienst" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKGruppen WHERE Mandant = @p0 AND Typ = @p1 AND Gruppe = @p2) INSERT INTO KHKGruppen (Mandant, Typ, Gruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, 2, "D", "Deutsch" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKAdressen WHERE Mandant = @p0 AND Adresse = @p1) INSERT INTO KHKAdressen (Mandant, Adresse, Anrede, Name1, Strasse, Land, PLZ, Ort) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 9002, "Firma", "Kunde Beleg GmbH", "Hauptstr. 1", "D", "10115", "Berlin" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKAdressen WHERE Mandant = @p0 AND Adresse = @p1) INSERT INTO KHKAdressen (Mandant, Adresse, Anrede, Name1, Strasse, Land, PLZ, Ort) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 9003, "Firma", "Lieferant Beleg AG", "Ringstr. 5", "D", "80331", "München" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKKontokorrent WHERE Mandant = @p0 AND Kto = @p1) INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Adresse, Zahlungskond) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "D900002", "D", 9002, "30N" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKKontokorrent WHERE Mandant = @p0 AND Kto = @p1) INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Adresse, Zahlungskond) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "K900003", "K", 9003, "14N" }
            };
            foreach (var row in rows)
            {
                // Splits each row. For an address row of nine entries, the SQL at index 0 is cast
                // to string and the eight entries after it are copied to values, which fill @p0 to
                // @p7.
                var values = new object[row.Length - 1];
                System.Array.Copy(row, 1, values, 0, values.Length);
                Execute(db, (string)row[0], values);
            }
        }
    }
}
