// Stand-in for the ERP's document engine as part 002 calls it (Sagede.OfficeLine.Wawi.BelegEngine,
// .BelegBasic, .Tools; the Mandant's periods and user; the DIN 1355 calendar week of Sagede.Core.Tools):
// document types read from KHKVKBelegarten / KHKEKBelegarten, a sales or purchase document with its
// account, payment terms and positions (articles from KHKArtikel), its calculation and validation,
// and saving header and positions to KHKVKBelege / KHKVKBelegePositionen (purchase: KHKEKBelege /
// KHKEKBelegePositionen) with a new handle and a formatted document number. The stand-in knows no
// standard texts, obligatory surcharges, graduated discounts, SEPA mandates or tax-code tables.
// Also the service's container answer (Sagede.Shared.SData) and the logger's calls with a context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;
using Sagede.OfficeLine.Wawi.BelegBasic;
using Sagede.OfficeLine.Wawi.Tools;

namespace Sagede.OfficeLine.Wawi.Tools
{
    public enum Erfassungsart { Unknown, VerkaufBelegerfassung, EinkaufBelegerfassung }
}

namespace Sagede.OfficeLine.Wawi.BelegBasic
{
    /// <summary>The kinds of a document position (numbers as the ERP stores them).</summary>
    public enum Positionstyp { Titel = 0, Artikel = 1, Zwischensumme = 2, Texte = 3, Alternativ = 4, AnzahlungFuerLeistung = 5, AnzahlungOhneLeistung = 6 }
}

namespace Sagede.OfficeLine.Shared
{
    /// <summary>One error or note of an engine object: its number and text.</summary>
    public class ApplicationStateInfoItem
    {
        public ApplicationStateInfoItem(int number, string description)
        {
            Number = number;
            Description = description;
        }

        public int Number { get; }
        public string Description { get; }
    }
}

namespace Sagede.Core.Tools
{
    /// <summary>A calendar week after DIN 1355 (ISO 8601), as an int yyyyww.</summary>
    public class CalendarWeekDIN1355
    {
        private CalendarWeekDIN1355(int year, int week)
        {
            Year = year;
            Week = week;
        }

        public int Year { get; }
        public int Week { get; }
        public int ToInt32 => Year * 100 + Week;

        /// <summary>The week holding the date: the week's Thursday decides the year.</summary>
        public static CalendarWeekDIN1355 FromDate(DateTime date)
        {
            var thursday = date.Date.AddDays(3 - ((int)date.DayOfWeek + 6) % 7);
            return new CalendarWeekDIN1355(thursday.Year, (thursday.DayOfYear - 1) / 7 + 1);
        }

        public static CalendarWeekDIN1355 FromInt32(int value) => new CalendarWeekDIN1355(value / 100, value % 100);

        /// <summary>The date of the given weekday in this week (weeks start on Monday).</summary>
        public DateTime GetDayOfWeek(DayOfWeek day)
        {
            var january4 = new DateTime(Year, 1, 4);
            var monday = january4.AddDays(-(((int)january4.DayOfWeek + 6) % 7));
            return monday.AddDays((Week - 1) * 7 + ((int)day + 6) % 7);
        }
    }
}

namespace Sagede.OfficeLine.Engine
{
    /// <summary>The user the application server works for.</summary>
    public class Benutzer
    {
        public string Name { get; set; } = Environment.UserName;
    }

    /// <summary>A fiscal period: the stand-in's fiscal years are calendar years, its periods months.</summary>
    public class PeriodenWert
    {
        public PeriodenWert(int jahr, int periode)
        {
            Jahr = jahr;
            Periode = periode;
        }

        public int Jahr { get; }
        public int Periode { get; }
    }

    public class Perioden
    {
        public PeriodenWert Date2Periode(DateTime date) => new PeriodenWert(date.Year, date.Month);
    }

    public class PeriodenManager
    {
        public Perioden Perioden { get; } = new Perioden();
    }
}

namespace Sagede.OfficeLine.Wawi.BelegEngine
{
    /// <summary>A document type (row of KHKVKBelegarten / KHKEKBelegarten).</summary>
    public class Belegart
    {
        public string Kennzeichen { get; set; }
        public string Bezeichnung { get; set; }
        public bool Initialbeleg { get; set; }
        public bool Lagerbuchung { get; set; }
        public bool GleichgewichtsStatistikGeliefert { get; set; }
        public bool GleichgewichtsStatistikRetour { get; set; }
    }

    public class Belegarten
    {
        /// <summary>Reads the document type of the Mandant; an unknown one throws.</summary>
        public Belegart Belegart(Mandant mandant, Erfassungsart erfassungsart, string kennzeichen)
        {
            var table = erfassungsart == Erfassungsart.EinkaufBelegerfassung ? "KHKEKBelegarten" : "KHKVKBelegarten";
            var row = BelegSql.ReadRow(mandant, "SELECT Kennzeichen, Bezeichnung, IstInitialBeleg, Lagerbuchung, StatistikGeliefert, StatistikRetour FROM " + table
                + " WHERE Mandant = @Mandant AND Kennzeichen = @Kennzeichen", "Mandant", mandant.Id, "Kennzeichen", kennzeichen);
            if (row == null)
            {
                throw new ArgumentException(string.Format("Die Belegart '{0}' existiert nicht.", kennzeichen));
            }

            return new Belegart
            {
                Kennzeichen = Convert.ToString(row["Kennzeichen"]),
                Bezeichnung = Convert.ToString(row["Bezeichnung"]),
                Initialbeleg = BelegSql.IsTrue(row["IstInitialBeleg"]),
                Lagerbuchung = BelegSql.IsTrue(row["Lagerbuchung"]),
                GleichgewichtsStatistikGeliefert = BelegSql.IsTrue(row["StatistikGeliefert"]),
                GleichgewichtsStatistikRetour = BelegSql.IsTrue(row["StatistikRetour"])
            };
        }
    }

    /// <summary>One due date of the payment terms.</summary>
    public class ZKD
    {
        public DateTime Faelligkeit { get; set; }
    }

    public class UserProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The user fields (USER_ columns) of a document or position; a name is added on first use.</summary>
    public class UserProperties : List<UserProperty>
    {
        public UserProperty this[string name]
        {
            get
            {
                var property = this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    property = new UserProperty { Name = name };
                    Add(property);
                }

                return property;
            }
        }
    }

    /// <summary>A sales or purchase document: header, positions, calculation, validation and saving.</summary>
    public class Beleg : IDisposable
    {
        private readonly Mandant _mandant;
        private bool _kontoFound;
        private bool _zkdFound = true;

        public Beleg(Mandant mandant, Erfassungsart erfassungsart)
        {
            _mandant = mandant;
            Erfassungsart = erfassungsart;
        }

        public Erfassungsart Erfassungsart { get; }
        public List<ApplicationStateInfoItem> Errors { get; } = new List<ApplicationStateInfoItem>();
        public List<BelegPosition> Positionen { get; } = new List<BelegPosition>();
        public UserProperties UserProperties { get; } = new UserProperties();
        public List<ZKD> ZKDs { get; } = new List<ZKD>();
        internal Mandant Mandant => _mandant;

        public int Handle { get; private set; }
        public int HandleNew => Handle;
        public int Belegnummer { get; private set; }
        public string BelegnummerFormatiert { get; private set; } = string.Empty;
        public string Belegkennzeichen { get; private set; }
        public DateTime Belegdatum { get; private set; }
        public short Belegjahr { get; private set; }
        public string Konto { get; private set; }
        public DateTime Liefertermin { get; set; }
        public int Lieferwoche { get; set; }
        public string Bearbeiter { get; set; }
        public string Zahlungskondition { get; private set; }
        public string ZKDBezeichnung { get; private set; } = string.Empty;
        public DateTime Valutadatum { get; set; }
        public int A1AdressNummer { get; set; }
        public string A1Anrede { get; set; }
        public string A1Name1 { get; set; }
        public string A1Name2 { get; set; }
        public string A1Zusatz { get; set; }
        public string A1Strasse { get; set; }
        public string A1Land { get; set; }
        public string A1Postleitzahl { get; set; }
        public string A1Ort { get; set; }
        public string Referenznummer { get; set; }
        public string Referenzzeichen { get; set; }
        public string VKVertreter { get; set; }
        public string VKVerkaufschance { get; set; }
        public int VKVerkaufschanceID { get; set; }
        public bool VKVerkaufschanceInSumme { get; set; }
        public bool HatBruttopreise { get; set; }
        public string Kopftext { get; set; }
        public string Fusstext { get; set; }
        public string Kostenstelle { get; set; }
        public string Kostentraeger { get; set; }
        public string Lieferbedingung { get; set; }
        public string Matchcode { get; set; }
        public string HauptvorgangsMatchcode { get; set; }
        public decimal Rabatt1 { get; set; }
        public decimal Rabattbasis1 { get; set; }
        public string Rabatttext1 { get; set; }
        public decimal Rabattbetrag1 { get; set; }
        public decimal Rabatt2 { get; set; }
        public decimal Rabattbasis2 { get; set; }
        public string Rabatttext2 { get; set; }
        public decimal Rabattbetrag2 { get; set; }
        public decimal Rabatt3 { get; set; }
        public decimal Rabattbasis3 { get; set; }
        public string Rabatttext3 { get; set; }
        public decimal Rabattbetrag3 { get; set; }
        public string Sprache { get; set; }
        public string Versand { get; set; }
        public string EUUmsatzsteuerId { get; set; }
        public string EULand { get; set; }
        public short Besteuerung { get; set; }
        public decimal Nettobetrag { get; private set; }

        private string Table => Erfassungsart == Erfassungsart.EinkaufBelegerfassung ? "KHKEKBelege" : "KHKVKBelege";

        public void Initialize(string kennzeichen, DateTime belegdatum, short belegjahr)
        {
            Belegkennzeichen = kennzeichen;
            Belegdatum = belegdatum;
            Belegjahr = belegjahr;
            Valutadatum = belegdatum;
            Liefertermin = belegdatum;
            Lieferwoche = CalendarWeekDIN1355.FromDate(belegdatum).ToInt32;
            Bearbeiter = _mandant.Benutzer.Name;
        }

        /// <summary>Sets the account (KHKKontokorrent) and takes its address as the delivery address and its payment terms.</summary>
        public void SetKonto(string konto, bool keepValues)
        {
            Konto = konto;
            var row = BelegSql.ReadRow(_mandant, "SELECT k.Zahlungskond, a.Adresse, a.Anrede, a.Name1, a.Name2, a.Zusatz, a.Strasse, a.Land, a.PLZ, a.Ort "
                + "FROM KHKKontokorrent k LEFT JOIN KHKAdressen a ON a.Mandant = k.Mandant AND a.Adresse = k.Adresse WHERE k.Mandant = @Mandant AND k.Kto = @Kto",
                "Mandant", _mandant.Id, "Kto", konto);
            _kontoFound = row != null;
            if (row == null)
            {
                return;
            }

            A1AdressNummer = Convert.ToInt32(row["Adresse"] ?? 0);
            A1Anrede = row["Anrede"] as string;
            A1Name1 = row["Name1"] as string;
            A1Name2 = row["Name2"] as string;
            A1Zusatz = row["Zusatz"] as string;
            A1Strasse = row["Strasse"] as string;
            A1Land = row["Land"] as string;
            A1Postleitzahl = row["PLZ"] as string;
            A1Ort = row["Ort"] as string;
            if (!keepValues && row["Zahlungskond"] is string zkd && zkd.Length > 0)
            {
                SetZkd(zkd);
            }
        }

        /// <summary>Sets the payment terms (KHKZahlungskonditionen): the due date is the value date plus the net days.</summary>
        public void SetZkd(string zahlungskondition)
        {
            Zahlungskondition = zahlungskondition;
            ZKDs.Clear();
            var row = BelegSql.ReadRow(_mandant, "SELECT Bezeichnung, Nettotage FROM KHKZahlungskonditionen WHERE Zahlungskond = @Zahlungskond", "Zahlungskond", zahlungskondition);
            _zkdFound = row != null;
            ZKDBezeichnung = row == null ? string.Empty : Convert.ToString(row["Bezeichnung"]);
            if (row != null)
            {
                ZKDs.Add(new ZKD { Faelligkeit = Valutadatum.AddDays(Convert.ToInt32(row["Nettotage"] ?? 0)) });
            }
        }

        public void RefreshSepaMandat(bool refresh, bool message)
        {
        }

        public void RefreshSteuercode(short besteuerung, string euLand)
        {
            Besteuerung = besteuerung;
            EULand = euLand;
        }

        public void ReadStandardTexte(bool overwrite)
        {
        }

        public void ReadObligatorischeZuschlaege()
        {
        }

        public void ReadObligatorischeStaffelrabatte()
        {
        }

        /// <summary>Numbers the positions 1, 2, 3 … in their order.</summary>
        public void Renumber()
        {
            for (var i = 0; i < Positionen.Count; i++)
            {
                Positionen[i].Positionsnummer = (i + 1).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Calculates the positions and the net amount (article positions less the three header discounts).</summary>
        public bool Calculate(bool full)
        {
            var sum = 0m;
            foreach (var position in Positionen)
            {
                position.Calculate();
                if (position.Positionstyp == Positionstyp.Artikel)
                {
                    sum += position.Gesamtpreis;
                }
            }

            foreach (var rabatt in new[] { Rabatt1, Rabatt2, Rabatt3 })
            {
                sum -= Math.Round(sum * rabatt / 100m, 2);
            }

            Nettobetrag = sum;
            return true;
        }

        /// <summary>Checks the account, the payment terms and the articles; every fault goes to Errors.</summary>
        public bool Validate()
        {
            Errors.Clear();
            if (!_kontoFound)
            {
                Errors.Add(new ApplicationStateInfoItem(1001, string.Format("Das Konto '{0}' existiert nicht.", Konto)));
            }

            if (!_zkdFound)
            {
                Errors.Add(new ApplicationStateInfoItem(1002, string.Format("Die Zahlungskondition '{0}' existiert nicht.", Zahlungskondition)));
            }

            foreach (var position in Positionen.Where(p => p.IsArticle && !p.ArtikelFound))
            {
                Errors.Add(new ApplicationStateInfoItem(1003, string.Format("Position {0}: Der Artikel '{1}' existiert nicht.", position.Positionsnummer, position.Artikelnummer)));
            }

            return Errors.Count == 0;
        }

        /// <summary>
        /// Writes header and positions in one transaction: the handle is the next BelID of the table,
        /// the number the next one of the document type and year, formatted yy-nnnnnn.
        /// </summary>
        public bool Save(bool withTransaction)
        {
            if (!Validate())
            {
                return false;
            }

            var connection = _mandant.MainDevice.GenericConnection;
            connection.BeginTransaction();
            try
            {
                var handle = BelegSql.NextNumber(_mandant, "SELECT MAX(BelID) AS Wert FROM " + Table);
                var nummer = BelegSql.NextNumber(_mandant, "SELECT MAX(Belegnummer) AS Wert FROM " + Table + " WHERE Mandant = @Mandant AND Belegkennzeichen = @Kennzeichen AND Belegjahr = @Belegjahr",
                    "Mandant", _mandant.Id, "Kennzeichen", Belegkennzeichen, "Belegjahr", Belegjahr);
                var header = new List<object>
                {
                    "Mandant", _mandant.Id, "BelID", handle, "Belegkennzeichen", Belegkennzeichen, "Belegjahr", Belegjahr, "Belegnummer", nummer,
                    "Belegdatum", Belegdatum, "A0Empfaenger", Konto, "A1AdressNummer", A1AdressNummer, "A1Anrede", A1Anrede, "A1Name1", A1Name1,
                    "A1Name2", A1Name2, "A1Zusatz", A1Zusatz, "A1Strasse", A1Strasse, "A1Land", A1Land, "A1PLZ", A1Postleitzahl, "A1Ort", A1Ort,
                    "Liefertermin", Liefertermin, "Lieferwoche", Lieferwoche, "Bearbeiter", Bearbeiter, "Zahlungskond", Zahlungskondition,
                    "Valutadatum", Valutadatum, "Referenznummer", Referenznummer, "Referenzzeichen", Referenzzeichen, "Matchcode", Matchcode,
                    "Kopftext", Kopftext, "Fusstext", Fusstext, "Kostenstelle", Kostenstelle, "Kostentraeger", Kostentraeger,
                    "Lieferbedingung", Lieferbedingung, "Versand", Versand, "Sprache", Sprache, "Besteuerung", Besteuerung, "EULand", EULand,
                    "EUUStID", EUUmsatzsteuerId, "Rabatt1", Rabatt1, "Rabatt2", Rabatt2, "Rabatt3", Rabatt3, "Nettobetrag", Nettobetrag
                };
                if (Erfassungsart == Erfassungsart.VerkaufBelegerfassung)
                {
                    header.AddRange(new object[] { "Vertreter", VKVertreter });
                }

                header.AddRange(UserProperties.SelectMany(p => new[] { p.Name, p.Value }));
                BelegSql.Insert(_mandant, Table, header);

                var positionId = BelegSql.NextNumber(_mandant, "SELECT MAX(BelPosID) AS Wert FROM " + Table + "Positionen");
                foreach (var position in Positionen)
                {
                    var values = new List<object>
                    {
                        "Mandant", _mandant.Id, "BelPosID", positionId++, "BelID", handle, "Position", Convert.ToInt32(position.Positionsnummer, CultureInfo.InvariantCulture),
                        "Positionstyp", (short)position.Positionstyp, "Artikelnummer", position.Artikelnummer, "AuspraegungID", position.AuspraegungID,
                        "Bezeichnung1", position.Bezeichnung1, "Bezeichnung2", position.Bezeichnung2, "Langtext", position.Langtext,
                        "Dimensionstext", position.Dimensionstext, "Menge", position.Menge, "Basismenge", position.Basismenge,
                        "Einzelpreis", position.Einzelpreis, "Rabatt", position.Rabatt, "Gesamtpreis", position.Gesamtpreis,
                        "Liefertermin", position.Liefertermin, "Lieferwoche", position.Lieferwoche, "Kostenstelle", position.Kostenstelle,
                        "Kostentraeger", position.Kostentraeger, "Sachkonto", position.Sachkonto, "Matchcode", position.Matchcode
                    };
                    values.AddRange(position.UserProperties.SelectMany(p => new[] { p.Name, p.Value }));
                    BelegSql.Insert(_mandant, Table + "Positionen", values);
                }

                connection.CommitTransaction();
                Handle = handle;
                Belegnummer = nummer;
                BelegnummerFormatiert = string.Format(CultureInfo.InvariantCulture, "{0:00}-{1:000000}", Belegjahr % 100, nummer);
                return true;
            }
            catch
            {
                connection.RollbackTransaction();
                throw;
            }
        }

        public void Dispose()
        {
            Positionen.Clear();
        }
    }

    /// <summary>One position of a document: an article with quantity and price, or a text.</summary>
    public class BelegPosition
    {
        private readonly Beleg _beleg;
        private decimal _artikelPreis;

        public BelegPosition(Beleg beleg) => _beleg = beleg;

        public Positionstyp Positionstyp { get; private set; }
        public string Positionsnummer { get; set; }
        public string Artikelnummer { get; private set; }
        public int AuspraegungID { get; private set; }
        internal bool IsArticle => Positionstyp == Positionstyp.Artikel || Positionstyp == Positionstyp.Alternativ;
        internal bool ArtikelFound { get; private set; }
        public decimal Menge { get; set; }
        public decimal Basismenge { get; private set; }
        public short MengeBasisNks { get; } = 2;
        public decimal Einzelpreis { get; set; }
        public bool IstEinzelpreisManuell { get; set; }
        public decimal Rabatt { get; set; }
        public decimal RabattBetrag { get; set; }

        /// <summary>Quantity times unit price less the discount, rounded to cents.</summary>
        public decimal Gesamtpreis => Math.Round(Menge * Einzelpreis * (1m - Rabatt / 100m), 2);

        public string Matchcode { get; set; }
        public string Kostenstelle { get; set; }
        public string Kostentraeger { get; set; }
        public string Sachkonto { get; set; }
        public DateTime Liefertermin { get; set; }
        public int Lieferwoche { get; set; }
        public string Bezeichnung1 { get; set; }
        public string Bezeichnung2 { get; set; }
        public string Langtext { get; set; }
        public string Dimensionstext { get; set; }
        public UserProperties UserProperties { get; } = new UserProperties();

        public void Initialize(Positionstyp positionstyp)
        {
            Positionstyp = positionstyp;
            Liefertermin = _beleg.Liefertermin;
            Lieferwoche = _beleg.Lieferwoche;
        }

        /// <summary>Takes the article's texts and its price (sales: Preis, purchase: EKPreis) from KHKArtikel.</summary>
        public void SetArtikel(string artikelnummer, int auspraegungId)
        {
            Artikelnummer = artikelnummer;
            AuspraegungID = auspraegungId;
            var row = BelegSql.ReadRow(_beleg.Mandant, "SELECT Bezeichnung1, Bezeichnung2, Preis, EKPreis FROM KHKArtikel WHERE Mandant = @Mandant AND Artikelnummer = @Artikelnummer",
                "Mandant", _beleg.Mandant.Id, "Artikelnummer", artikelnummer);
            ArtikelFound = row != null;
            if (row == null)
            {
                return;
            }

            Bezeichnung1 = row["Bezeichnung1"] as string;
            Bezeichnung2 = row["Bezeichnung2"] as string;
            _artikelPreis = Convert.ToDecimal(row[_beleg.Erfassungsart == Erfassungsart.EinkaufBelegerfassung ? "EKPreis" : "Preis"] ?? 0m);
            Einzelpreis = _artikelPreis;
        }

        public void RefreshBasismenge(bool refresh, short nachkommastellen) => Basismenge = Math.Round(Menge, nachkommastellen);

        public void RefreshMenge(bool refresh, short nachkommastellen) => Menge = Math.Round(Basismenge, nachkommastellen);

        /// <summary>Takes the article's price again unless the price was set by hand.</summary>
        public void Calculate()
        {
            if (IsArticle && !IstEinzelpreisManuell)
            {
                Einzelpreis = _artikelPreis;
            }
        }
    }

    /// <summary>The engine's parameterised SQL over the Mandant's connection (values in name, value pairs).</summary>
    internal static class BelegSql
    {
        private static IGenericCommand Command(Mandant mandant, string sql, IList<object> parameters)
        {
            var command = mandant.MainDevice.GenericConnection.CreateSqlStringCommand(sql);
            for (var i = 0; i < parameters.Count; i += 2)
            {
                var value = parameters[i + 1];
                command.AppendInParameter((string)parameters[i], value?.GetType() ?? typeof(string), value);
            }

            return command;
        }

        public static GenericRow ReadRow(Mandant mandant, string sql, params object[] parameters)
        {
            var rowSet = new GenericRowSet();
            new GenericRowSetAdapter(mandant.MainDevice).Fill(rowSet, Command(mandant, sql, parameters));
            return rowSet.Rows.FirstOrDefault();
        }

        public static int NextNumber(Mandant mandant, string sql, params object[] parameters)
        {
            var row = ReadRow(mandant, sql, parameters);
            return row?["Wert"] == null ? 1 : Convert.ToInt32(row["Wert"]) + 1;
        }

        public static void Insert(Mandant mandant, string table, IList<object> values)
        {
            var names = Enumerable.Range(0, values.Count / 2).Select(i => (string)values[2 * i]).ToList();
            var parameters = new List<object>();
            for (var i = 0; i < names.Count; i++)
            {
                parameters.Add("p" + i);
                parameters.Add(values[2 * i + 1]);
            }

            var sql = "INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
            Command(mandant, sql, parameters).ExecuteNonQuery();
        }

        public static bool IsTrue(object value) => value != null && Convert.ToInt32(value) != 0;
    }
}

namespace Sagede.Shared.SData
{
    using Sagede.Core.Data;
    using Sagede.Shared.SData.Serialization;

    /// <summary>A service's answer or template: one container, written as JSON.</summary>
    public class SDataServiceContainerResponse : SDataResourceContainerSetResponse
    {
        public SDataServiceContainerResponse(DataContainer content, SerializationSettings settings) : base(content, settings)
        {
        }
    }
}

namespace Sagede.Core.Logging
{
    /// <summary>The logger's calls with a context (002's internal logger): the context goes in front of the message.</summary>
    public static class LoggerContextExtensions
    {
        public static void Error(this ILogger logger, string message, string context) => logger.Error("[" + context + "] " + message);

        public static void Warning(this ILogger logger, string message, string context) => logger.Warning("[" + context + "] " + message);

        public static void Verbose(this ILogger logger, string message, string context) => logger.Verbose("[" + context + "] " + message);
    }
}
