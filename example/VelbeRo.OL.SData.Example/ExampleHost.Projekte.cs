/*
 * Builds the tables and sample rows that the project plug-in reads, either in the example database
 * or in another database named by the caller. The eight tables owned by this part are dropped and
 * recreated with change tracking on, so each run starts them empty. Tables that other parts also
 * use are only created when missing and are never dropped, so rows those parts wrote survive. The
 * sample rows are then written one statement at a time through Execute, in array order, after the
 * KHKKontokorrent column that one of them fills has been put in place.
 */
namespace VelbeRo.OL.SData.Example
{
    public partial class ExampleHost
    {
        /// <summary>
        /// The tables of part 004 (projects): projects with their steps, staff and time entries, staff,
        /// cost centres and cost units, ERP users, all with change tracking on; groups (KHKGruppen, shared
        /// with 002) and accounts (KHKKontokorrent, shared with 002/003) are created only when missing, the
        /// accounts get the column Rechnungsempfaenger that 004's project controller reads; the user-field catalogue and
        /// document tables that 004's CreateBasisBeleg DTOs read (shared with 002) are created only when missing.
        /// </summary>
        static partial void SetupProjekte() => SetupProjekte(Dataset);

        /// <summary>The tables of part 004 in the given database, which is created (change tracking on) when it is not the example's.</summary>
        public static void SetupProjekte(string database)
        {
            // Setup has already created the example database before it calls here, so only a
            // different name needs CreateDatabase. Called directly with Dataset on a server that
            // lacks that database, the first Execute fails to open its connection.
            if (database != Dataset)
            {
                CreateDatabase(database);
            }

            // One connection string serves every statement below, and Execute opens and closes a
            // connection for each statement.
            var db = ConnectionString(database);
            // Each definition must begin with the table name and a space, because RecreateTable
            // cuts the name off at the first space to build its DROP and ALTER statements. SQL
            // Server enables change tracking only on tables with a primary key, which is why all
            // eight declare one. Aktiv defaults to -1 in KHKProjekte and KHKMitarbeiter, so the
            // rows below that omit it get -1.
            var tables = new[]
            {
                "KHKProjekte (Mandant smallint NOT NULL, Projektnummer varchar(20) NOT NULL, Matchcode varchar(50) NULL, Bezeichnung varchar(50) NULL, "
                    + "Auftraggeber varchar(20) NULL, Rechnungsempfaenger varchar(20) NULL, Kostenstelle varchar(20) NULL, Kostentraeger varchar(20) NULL, "
                    + "Aktiv smallint NOT NULL DEFAULT (-1), Projektbeginn datetime NULL, Aenderung datetime NULL, CONSTRAINT PK_KHKProjekte PRIMARY KEY (Mandant, Projektnummer))",
                "KHKProjekteSchritte (Mandant smallint NOT NULL, Projektnummer varchar(20) NOT NULL, ID int NOT NULL, Bezeichnung varchar(50) NULL, "
                    + "Status smallint NULL, Berechnungsart smallint NULL, Planstunden decimal(18, 2) NULL, CONSTRAINT PK_KHKProjekteSchritte PRIMARY KEY (Mandant, Projektnummer, ID))",
                "KHKProjekteMitarbeiter (Mandant smallint NOT NULL, Projektnummer varchar(20) NOT NULL, Mitarbeiternummer varchar(20) NOT NULL, Rolle varchar(50) NULL, "
                    + "CONSTRAINT PK_KHKProjekteMitarbeiter PRIMARY KEY (Mandant, Projektnummer, Mitarbeiternummer))",
                "KHKProjekteZeiterfassung (Mandant smallint NOT NULL, ID int NOT NULL, Projektnummer varchar(20) NOT NULL, SchrittID int NULL, "
                    + "Mitarbeiternummer varchar(20) NOT NULL, Datum datetime NOT NULL, Stunden decimal(18, 2) NULL, Text varchar(200) NULL, CONSTRAINT PK_KHKProjekteZeiterfassung PRIMARY KEY (Mandant, ID))",
                "KHKMitarbeiter (Mandant smallint NOT NULL, Nummer varchar(20) NOT NULL, Matchcode varchar(50) NULL, Vorname varchar(50) NULL, Nachname varchar(50) NULL, "
                    + "Geschlecht smallint NULL, ExterneNummer int NULL, UserName varchar(50) NULL, Kostenstelle varchar(20) NULL, Kostentraeger varchar(20) NULL, "
                    + "Schichtplannummer varchar(20) NULL, Aktiv smallint NOT NULL DEFAULT (-1), CONSTRAINT PK_KHKMitarbeiter PRIMARY KEY (Mandant, Nummer))",
                "KHKKostenstellen (Mandant smallint NOT NULL, KstStelle varchar(20) NOT NULL, KstPreset varchar(1) NOT NULL, Bezeichnung varchar(50) NULL, "
                    + "Verdichtung smallint NOT NULL DEFAULT (0), Aktiv smallint NOT NULL DEFAULT (-1), CONSTRAINT PK_KHKKostenstellen PRIMARY KEY (Mandant, KstStelle))",
                "USysSecurityUser (UserName varchar(50) NOT NULL PRIMARY KEY, Description varchar(100) NULL, EMail varchar(100) NULL)",
                "USysSecurityUserHistory (UserName varchar(50) NOT NULL PRIMARY KEY, DisplayName varchar(100) NULL)"
            };
            // RecreateTable drops an existing table of the same name first, so rerunning setup
            // discards every row in these eight tables, including rows added through the plug-in.
            foreach (var table in tables)
            {
                RecreateTable(db, table, true);
            }

            // The change-tracking switch sits in the same BEGIN…END as the CREATE, so tracking is
            // turned on only when the table is created here. A KHKGruppen made earlier by another
            // part keeps its rows and whatever tracking it has.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) BEGIN CREATE TABLE KHKGruppen (Mandant smallint NOT NULL, Typ int NOT NULL, "
                + "Gruppe varchar(20) NOT NULL, Bezeichnung varchar(50) NULL, CONSTRAINT PK_KHKGruppen PRIMARY KEY (Mandant, Typ, Gruppe)); ALTER TABLE KHKGruppen ENABLE CHANGE_TRACKING END", "KHKGruppen");
            // When missing, the table is created without change tracking and without
            // Rechnungsempfaenger; an existing KHKKontokorrent is left as it is.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE KHKKontokorrent (Mandant smallint NOT NULL, Kto varchar(20) NOT NULL, "
                + "KtoArt varchar(1) NOT NULL, Adresse int NULL, Zahlungskond varchar(10) NULL, CONSTRAINT PK_KHKKontokorrent PRIMARY KEY (Mandant, Kto))", "KHKKontokorrent");
            // This runs after the CREATE above, so the table exists in both cases, and it adds the
            // column whether this file or another part created the table. It must also come before
            // the KHKKontokorrent insert among the rows, because that insert names the column.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @p0 AND COLUMN_NAME = @p1) ALTER TABLE KHKKontokorrent ADD Rechnungsempfaenger varchar(20) NULL", "KHKKontokorrent", "Rechnungsempfaenger");
            // Only the empty catalogue table is ensured here; no rows are written to it.
            Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE USysClassFields (Class varchar(50) NOT NULL, Field varchar(50) NOT NULL, "
                + "Locked smallint NOT NULL, CONSTRAINT PK_USysClassFields PRIMARY KEY (Class, Field))", "USysClassFields");
            // The table name is concatenated into the statement, and only the existence check uses
            // a parameter. An existing table is not altered, so USER_Projekt is guaranteed only
            // when the table is created here.
            foreach (var table in new[] { "KHKVKBelege", "KHKEKBelege", "KHKVKBelegePositionen", "KHKEKBelegePositionen" })
            {
                // The user fields (USER_…) of the documents that 004's CreateBasisBeleg DTOs describe; 002 creates the full tables.
                Execute(db, "IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0) CREATE TABLE " + table + " (Mandant smallint NOT NULL, ID int NOT NULL PRIMARY KEY, USER_Projekt varchar(20) NULL)", table);
            }

            // Each entry is a statement followed by its values for @p0, @p1 and so on, in order.
            // Mandant 2 reuses project number 10001, which the key (Mandant, Projektnummer)
            // allows, and step IDs start again at 1 for each project because Projektnummer is part
            // of that key. The time entries give project 10001 4.5 + 8 = 12.5 hours over its steps
            // 1 and 2, and project 10002 gives 2 hours. Employee 1003 is the only one inserted
            // with Aktiv 0.
            var rows = new[]
            {
                new object[] { "INSERT INTO KHKProjekte (Mandant, Projektnummer, Matchcode, Bezeichnung, Auftraggeber, Rechnungsempfaenger, Kostenstelle, Projektbeginn) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, "10001", "WEB", "Webshop", "D10001", "D10001", "1000", new System.DateTime(2026, 1, 5) },
                new object[] { "INSERT INTO KHKProjekte (Mandant, Projektnummer, Matchcode, Bezeichnung, Auftraggeber, Rechnungsempfaenger, Kostenstelle, Projektbeginn) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, "10002", "ERP", "ERP-Einführung", "D10001", "D10001", "2000", new System.DateTime(2026, 3, 1) },
                new object[] { "INSERT INTO KHKProjekte (Mandant, Projektnummer, Matchcode, Bezeichnung, Auftraggeber, Rechnungsempfaenger, Kostenstelle, Projektbeginn) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, "10003", "APP", "App", "D10001", "D10001", "1000", new System.DateTime(2026, 6, 1) },
                new object[] { "INSERT INTO KHKProjekte (Mandant, Projektnummer, Matchcode, Bezeichnung, Auftraggeber) VALUES (@p0, @p1, @p2, @p3, @p4)", 2, "10001", "OTHER", "Other company's project", "D20001" },
                new object[] { "INSERT INTO KHKProjekteSchritte (Mandant, Projektnummer, ID, Bezeichnung, Status, Berechnungsart, Planstunden) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "10001", 1, "Konzept", 2, 0, 16m },
                new object[] { "INSERT INTO KHKProjekteSchritte (Mandant, Projektnummer, ID, Bezeichnung, Status, Berechnungsart, Planstunden) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "10001", 2, "Umsetzung", 1, 2, 80m },
                new object[] { "INSERT INTO KHKProjekteSchritte (Mandant, Projektnummer, ID, Bezeichnung, Status, Berechnungsart, Planstunden) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 1, "10002", 1, "Analyse", 0, 2, 24m },
                new object[] { "INSERT INTO KHKProjekteMitarbeiter (Mandant, Projektnummer, Mitarbeiternummer, Rolle) VALUES (@p0, @p1, @p2, @p3)", 1, "10001", "1001", "Projektleitung" },
                new object[] { "INSERT INTO KHKProjekteMitarbeiter (Mandant, Projektnummer, Mitarbeiternummer, Rolle) VALUES (@p0, @p1, @p2, @p3)", 1, "10001", "1002", "Entwicklung" },
                new object[] { "INSERT INTO KHKProjekteZeiterfassung (Mandant, ID, Projektnummer, SchrittID, Mitarbeiternummer, Datum, Stunden, Text) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 1, "10001", 1, "1001", new System.DateTime(2026, 1, 6), 4.5m, "Workshop" },
                new object[] { "INSERT INTO KHKProjekteZeiterfassung (Mandant, ID, Projektnummer, SchrittID, Mitarbeiternummer, Datum, Stunden, Text) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 2, "10001", 2, "1002", new System.DateTime(2026, 1, 7), 8m, "Entwicklung" },
                new object[] { "INSERT INTO KHKProjekteZeiterfassung (Mandant, ID, Projektnummer, SchrittID, Mitarbeiternummer, Datum, Stunden, Text) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 3, "10002", 1, "1001", new System.DateTime(2026, 3, 2), 2m, "Analyse" },
                new object[] { "INSERT INTO KHKMitarbeiter (Mandant, Nummer, Matchcode, Vorname, Nachname, Geschlecht, ExterneNummer, UserName, Kostenstelle) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", 1, "1001", "MUELLER", "Anna", "Müller", 2, 501, "amueller", "1000" },
                new object[] { "INSERT INTO KHKMitarbeiter (Mandant, Nummer, Matchcode, Vorname, Nachname, Geschlecht, ExterneNummer, UserName, Kostenstelle) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", 1, "1002", "SCHMIDT", "Jan", "Schmidt", 1, 502, "jschmidt", "2000" },
                new object[] { "INSERT INTO KHKMitarbeiter (Mandant, Nummer, Matchcode, Nachname, Aktiv) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, "1003", "ALT", "Ausgeschieden", 0 },
                new object[] { "INSERT INTO KHKKostenstellen (Mandant, KstStelle, KstPreset, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, "1000", "T", "Entwicklung" },
                new object[] { "INSERT INTO KHKKostenstellen (Mandant, KstStelle, KstPreset, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, "2000", "T", "Beratung" },
                new object[] { "INSERT INTO KHKKostenstellen (Mandant, KstStelle, KstPreset, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, "5000", "R", "Projekte" },
                new object[] { "INSERT INTO USysSecurityUser (UserName, Description) VALUES (@p0, @p1)", "amueller", "Anna Müller" },
                new object[] { "INSERT INTO USysSecurityUser (UserName, Description, EMail) VALUES (@p0, @p1, @p2)", System.Environment.UserName, "Example host user", "host@example.invalid" }, // 003's UserLicense reads the host's user
                new object[] { "INSERT INTO USysSecurityUserHistory (UserName, DisplayName) VALUES (@p0, @p1)", "amueller", "Müller, Anna" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKGruppen WHERE Mandant = @p0 AND Typ = @p1 AND Gruppe = @p2) INSERT INTO KHKGruppen (Mandant, Typ, Gruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, 40043, "AKTIV", "Projekt aktiv" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKGruppen WHERE Mandant = @p0 AND Typ = @p1 AND Gruppe = @p2) INSERT INTO KHKGruppen (Mandant, Typ, Gruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, 40044, "INTERN", "Interne Projekte" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKGruppen WHERE Mandant = @p0 AND Typ = @p1 AND Gruppe = @p2) INSERT INTO KHKGruppen (Mandant, Typ, Gruppe, Bezeichnung) VALUES (@p0, @p1, @p2, @p3)", 1, 40060, "GOLIVE", "Go-live" },
                new object[] { "IF NOT EXISTS (SELECT * FROM KHKKontokorrent WHERE Mandant = @p0 AND Kto = @p1) INSERT INTO KHKKontokorrent (Mandant, Kto, KtoArt, Rechnungsempfaenger) VALUES (@p0, @p1, @p2, @p3)", 1, "D10001", "D", "D10001" }
            };
            // Every statement runs on its own connection with no enclosing transaction, so a
            // failing row ends the loop by exception and the earlier rows stay stored. The
            // KHKGruppen and KHKKontokorrent inserts are guarded by IF NOT EXISTS, so reruns do
            // not collide with their primary keys, and an account D10001 that already exists keeps
            // its Rechnungsempfaenger unchanged.
            foreach (var row in rows)
            {
                // Example: the first project row holds the SQL and eight values, so values gets
                // length 8 and its values bind to @p0 through @p7.
                var values = new object[row.Length - 1];
                System.Array.Copy(row, 1, values, 0, values.Length);
                // The cast relies on the first element of every row being the SQL text.
                Execute(db, (string)row[0], values);
            }
        }
    }
}
