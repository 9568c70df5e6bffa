/*
 * Status steps of a process run, labelled in German and English and numbered in declaration order,
 * from IDLE at 0 to FAILED at 6.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid process staus constants
    /// </summary>
    public enum ProcessStatusTypes
    {
        [LocalizedEnumDescription("Bereit", "Ready")]
        IDLE,
        [LocalizedEnumDescription("Gestartet", "Started")]
        STARTED,
        [LocalizedEnumDescription("Lese", "Reading")]
        GETDATA,
        /// <summary>
        /// DataServiceStatusTypes has no transform step, so this one moves SETDATA, DONE and FAILED
        /// one number higher here than there.
        /// </summary>
        [LocalizedEnumDescription("Transformiere", "Transform")]
        CONVERTDATA,
        [LocalizedEnumDescription("Schreibe", "Writing")]
        SETDATA,
        [LocalizedEnumDescription("Erledigt", "Done")]
        DONE,
        [LocalizedEnumDescription("Fehler", "Failed")]
        FAILED,
    }
}
