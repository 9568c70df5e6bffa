using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsSpecific
{
    /// <summary>
    /// Interface zur Abbidlung der Service-Antwortmeldungen.
    /// </summary>
    public interface IResultResponse
    {
        /// <summary>
        /// Antwort im Feld Mandant, z.B. X002, TEST, PROD
        /// </summary>
        PropertyDefinition Mandant { get; }

        /// <summary>
        /// Ergebnis: true = Ok oder false = Fehler in derVerarbeitung.
        /// </summary>
        PropertyDefinition IsValid { get; }

        /// <summary>
        /// Antwortmeldung, ist bei Verarbeitungsfehlern gefüllt.
        /// </summary>
        PropertyDefinition ResultMessage { get; }
    }
}
