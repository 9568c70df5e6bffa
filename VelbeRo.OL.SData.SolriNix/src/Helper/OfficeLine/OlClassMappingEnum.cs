/*
 * Maps names to fixed integer codes. Every member has an explicit value, so reordering or adding
 * members leaves existing codes unchanged.
 */
namespace VelbeRo.OL.SData.SolriNix.Helper.OfficeLine
{
    public enum OlClassMappingEnum
    {
        /// <summary>
        /// The values are not contiguous, so casting an unlisted integer gives an unnamed value
        /// instead of failing. Enum.IsDefined can check for this.
        /// </summary>
        Kunden = 101,
        Lieferanten = 102,
        Sachkonten = 103,
        Kostenstellen = 104,
        Kostentraeger = 105,
        Anlagen = 106,
        Sachkontenaufteilung = 107,
        Kostenaufteilung = 108,
        KostenstellenKostentraeger = 109,
        Vertreter = 400,
        Artikel = 401,
        Projekt = 420,
        Mitarbeiter = 421,
        Ressource = 422,
        Lohnart = 425,
        Absatzplan = 487,
        Formel = 50501,
        Arbeitsgaenge = 50700,
        Arbeitsplaetze = 50701,
        Werkzeuge = 50702,
        Gemeinkostenschluessel = 50703,
        Schichtmodelle = 50705,
        Schichtplaene = 50706,
        Stillstaende = 50707,
        Objekte = 50711,
        Kapazitaetsgruppen = 50712,
        BDTerminal = 51000
    }
}
