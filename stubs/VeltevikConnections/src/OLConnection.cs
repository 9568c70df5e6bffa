// Stand-in for the ERP connection plug-in (ConnectionTypes.OL): the ERP's tables KHKAdressen, KHKKontokorrent,
// KHKAdressenBelegartenKommunikation, KHKAnsprechpartner, KHKArtikel, KHKPreislisten and KHKPreislistenArtikel of
// one client (Mandant) in a database of the SQL Server stand-in, with SQL Server change tracking as the ERP's
// record versions (the connection's SYS_CHANGE_VERSION parameter is the database's current change version).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using VELTEVIK.Types;

namespace VeltevikConnections
{
    [Serializable]
    public class OLConnection : TableConnection
    {
        static readonly List<TableDef> tables = new List<TableDef>()
        {
            new TableDef("adressen", "KHKAdressen", "GeaendertAm", true, "Adresse")
                .Col("Mandant smallint", "Adresse int", "Matchcode varchar(50)", "Anrede varchar(50)", "Name1 varchar(50)", "Name2 varchar(50)",
                     "Strasse varchar(50)", "PLZ varchar(10)", "Ort varchar(50)", "Land varchar(6)", "Telefon varchar(30)", "EMail varchar(100)",
                     "Homepage varchar(100)", "GeaendertAm datetime")
                .Group("Kontokorrent", new TableDef("Kontokorrent", "KHKKontokorrent", "GeaendertAm", true, "Kto")
                    .Col("Mandant smallint", "Kto varchar(20)", "KtoArt varchar(1)", "KtoTyp smallint", "Adresse int", "Matchcode varchar(50)",
                         "Zahlungskond varchar(10)", "GeaendertAm datetime"), "Adresse")
                .Group("AdressenBelegartenKommunikation", new TableDef("AdressenBelegartenKommunikation", "KHKAdressenBelegartenKommunikation", "GeaendertAm", true, "ID")
                    .Col("Mandant smallint", "ID int", "Adresse int", "Belegart varchar(10)", "EMail varchar(100)", "GeaendertAm datetime"), "Adresse"),
            new TableDef("ansprechpartner", "KHKAnsprechpartner", "GeaendertAm", true, "Nummer")
                .Col("Mandant smallint", "Nummer int", "Adresse int", "Ansprechpartner varchar(50)", "Anrede varchar(50)", "Vorname varchar(50)",
                     "Nachname varchar(50)", "Abteilung varchar(50)", "Telefon varchar(30)", "EMail varchar(100)", "GeaendertAm datetime"),
            new TableDef("artikel", "KHKArtikel", "GeaendertAm", true, "Artikelnummer")
                .Col("Mandant smallint", "Artikelnummer varchar(20)", "Bezeichnung1 varchar(50)", "Bezeichnung2 varchar(50)", "Matchcode varchar(50)", "GeaendertAm datetime"),
            new TableDef("preislistenartikel", "KHKPreislistenArtikel", "GeaendertAm", true, "ID")
                .Col("Mandant smallint", "ID int", "ListeID int", "Artikelnummer varchar(20)", "Einzelpreis decimal(18,4)", "GeaendertAm datetime"),
            new TableDef("preislisten", "KHKPreislisten", "GeaendertAm", true, "ID")
                .Col("Mandant smallint", "ID int", "Bezeichnung varchar(50)", "Basisliste int", "IstBruttopreis smallint", "GeaendertAm datetime")
        };

        public OLConnection()
        {
            ConnectionType = ConnectionTypes.OL;
        }

        /// <summary>The ERP's client (Mandant) whose records are read and written.</summary>
        [Category("Verbindung"), DisplayName("Mandant")]
        [XmlIgnore]
        public int Mandant { get { return GetParam<int>("Mandant", 1); } set { SetParam<int>("Mandant", value); } }


        protected override List<TableDef> Tables { get { return tables; } }

        protected override Dictionary<string, object> Scope { get { return new Dictionary<string, object>() { { "Mandant", (short)Mandant } }; } }

        protected override object NewKey(SqlConnection Connection, TableDef Def)
        {
            if (Def.Keys[0] == "Kto" || Def.Keys[0] == "Artikelnummer")
                throw new Exception("A new record of '" + Def.Name + "' needs a value of " + Def.Keys[0] + ".");
            return Convert.ToInt32(Scalar(Connection, "SELECT COALESCE(MAX([" + Def.Keys[0] + "]), 0) + 1 FROM " + Def.Table));
        }

        protected override void OnValidated()
        {
            using (SqlConnection connection = Open())
            {
                object version = Scalar(connection, "SELECT CHANGE_TRACKING_CURRENT_VERSION()");
                SetParam<int>(DefaultParamNames.SYS_CHANGE_VERSION, version == null || version == DBNull.Value ? 0 : Convert.ToInt32(version));
            }
        }

        protected override string ChangedSince(TableDef Def, object Version, SqlCommand Command)
        {
            string name = "@v" + Command.Parameters.Count;
            Command.Parameters.AddWithValue(name, Convert.ToInt64(Version));
            return "[" + Def.Keys[0] + "] IN (SELECT ct.[" + Def.Keys[0] + "] FROM CHANGETABLE(CHANGES " + Def.Table + ", " + name + ") AS ct)";
        }

        protected override long? RecordVersion(SqlConnection Connection, TableDef Def, DataRow Row)
        {
            object version = Scalar(Connection, "SELECT ct.SYS_CHANGE_VERSION FROM CHANGETABLE(CHANGES " + Def.Table + ", 0) AS ct WHERE ct.[" + Def.Keys[0] + "] = @p0", Row[Def.Keys[0]]);
            return version == null || version == DBNull.Value ? (long?)null : Convert.ToInt64(version);
        }
    }
}
