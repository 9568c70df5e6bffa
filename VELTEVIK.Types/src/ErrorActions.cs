/*
 * Error handling choices for a data workflow, labelled in German and English and numbered in
 * declaration order from REPEAT_ALL at 0 to STOP at 4.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines available actions for error handling in data workflows
    /// </summary>
    public enum ErrorActions
    {
        [LocalizedEnumDescription("Ausführung sofort komplett wiederholen", "Immediately repeat execution once")]
        REPEAT_ALL,
        [LocalizedEnumDescription("Ausführung sofort differenziell wiederholen", "Immediately repeat execution once differentially")]
        REPEAT_DIFFERENCES,
        [LocalizedEnumDescription("Datensätze zur nächsten geplanten Ausführung hinzufügen", "Add records to the next scheduled run")]
        QUERY_NEXT,
        /// <summary>
        /// IGNORE is 3 here but 1 in EventErrorActions, which offers only REPEAT_ALL, IGNORE and
        /// STOP, so do not map between the two by number.
        /// </summary>
        [LocalizedEnumDescription("Fehler ignorieren", "Ignore errors")]
        IGNORE,
        [LocalizedEnumDescription("Ausführung nicht erneut einreihen", "Do not reschedule execution")]
        STOP
    }

}
