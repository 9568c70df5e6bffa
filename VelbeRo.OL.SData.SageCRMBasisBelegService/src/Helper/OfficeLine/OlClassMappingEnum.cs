/*
 * Gives Office Line master-data classes fixed integer codes; the codes are explicit and not
 * contiguous.
 */
namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.OfficeLine
{
  public enum OlClassMappingEnum
  {
    Kunden = 101 ,
    Lieferanten = 102 ,
    Sachkonten = 103 ,
    Kostenstellen = 104 ,
    Kostentraeger = 105 ,
    Anlagen = 106 ,
    Sachkontenaufteilung = 107 ,
    Kostenaufteilung = 108 ,
    KostenstellenKostentraeger = 109 ,
    Vertreter = 400 ,
    Artikel = 401 ,
    Projekt = 420 ,
    Mitarbeiter = 421 ,
    Ressource = 422 ,
    Lohnart = 425 ,
    Absatzplan = 487 ,
    /// <summary>
    /// The codes jump from three to five digits here; an integer in any gap still casts to this
    /// enum without error.
    /// </summary>
    Formel = 50501 ,
    Arbeitsgaenge = 50700 ,
    Arbeitsplaetze = 50701 ,
    Werkzeuge = 50702 ,
    Gemeinkostenschluessel = 50703 ,
    Schichtmodelle = 50705 ,
    Schichtplaene = 50706 ,
    Stillstaende = 50707 ,
    Objekte = 50711 ,
    Kapazitaetsgruppen = 50712 ,
    BDTerminal = 51000
  }
}
