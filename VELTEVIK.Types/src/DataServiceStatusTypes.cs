/*
 * Status steps of a data service run, labelled in German and English; it has no transform step, so
 * its SETDATA is 3 while the one in ProcessStatusTypes is 4, and the two must not be converted
 * into each other by number.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid data service staus constants
    /// </summary>
    public enum DataServiceStatusTypes
    {
        [LocalizedEnumDescription("Bereit", "Ready")]
        IDLE,
        [LocalizedEnumDescription("Gestartet", "Started")]
        STARTED,
        [LocalizedEnumDescription("Lese", "Reading")]
        GETDATA,
        [LocalizedEnumDescription("Schreibe", "Writing")]
        SETDATA,
        [LocalizedEnumDescription("Erledigt", "Done")]
        DONE,
        [LocalizedEnumDescription("Fehler", "Failed")]
        FAILED,
    }
}
