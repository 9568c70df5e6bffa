// ReSharper disable InconsistentNaming

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.OfficeLine
{
   /// <summary>
   /// Maps names to fixed integer codes, grouped by region. Each member has an explicit value, so
   /// reordering or adding members leaves the existing codes unchanged.
   /// </summary>
   public enum OlClassMappingEnum
   {
      #region ADDRESS

      Kunden = 101,
      Lieferanten = 102,
      Sachkonten = 103,
      Kostenstellen = 104,
      Kostentraeger = 105,
      Anlagen = 106,
      Sachkontenaufteilung = 107,
      Kostenaufteilung = 108,
      KostenstellenKostentraeger = 109,

      #endregion


      #region ARMASTER

      Vertreter = 400,
      Artikel = 401,
      Projekt = 420,
      Mitarbeiter = 421,
      Ressource = 422,
      Lohnart = 425,

      #endregion

      #region ARPLANUNG

      Absatzplan = 487,

      #endregion

      #region LBDELEMENT

      /// <summary>
      /// The values are not contiguous: each region occupies its own numeric range.
      /// </summary>
      Formel = 50501,

      #endregion

      #region LBDMASTER

      Arbeitsgaenge = 50700,
      Arbeitsplaetze = 50701,
      Werkzeuge = 50702,
      Gemeinkostenschluessel = 50703,
      /// <summary>
      /// The code 50704 is skipped here, as are 50708 to 50710 further on; no member holds them.
      /// </summary>
      Schichtmodelle = 50705,
      Schichtplaene = 50706,
      Stillstaende = 50707,
      Objekte = 50711,
      Kapazitaetsgruppen = 50712,


      #endregion

      #region SDINTERFACE

      BDTerminal = 51000,

      #endregion
   }
}
