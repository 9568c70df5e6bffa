/*
 * Lists how a process run was triggered, each member carrying a German and an English label;
 * values are explicit, 0 to 6.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines, how the synchronizaton of a process was triggered
    /// </summary>
    public enum ActionStartTypes
    {        
        /// <summary>
        /// Labelled Manual, while AdHoc below is labelled Single transfer; go by the member, not
        /// the label text.
        /// </summary>
        [LocalizedEnumDescription("Manuell", "Manual")]
        Single = 0,
        [LocalizedEnumDescription("Einzelübertragung", "Single transfer")]
        AdHoc = 1,
        [LocalizedEnumDescription("Abfrageübertragung", "Query transfer")]
        Query = 2,
        [LocalizedEnumDescription("Geplant", "Scheduled")]
        Scheduled = 3,
        [LocalizedEnumDescription("Nachfolger", "Successor")]
        Successor = 4,
        [LocalizedEnumDescription("Wiederholung", "Repeat")]
        FailRepeat = 5,
        [LocalizedEnumDescription("Wiederherstellen", "Rollback")]
        Rollback = 6
    }
}
