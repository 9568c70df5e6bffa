/*
 * Choices for a record in conflict, labelled in German and English; with no explicit values
 * USE_SOURCE is 0 up to IGNORE at 3, so inserting a member renumbers the ones after it.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines available actions for conflicting records
    /// </summary>
    public enum ConflictActions
    {
        [LocalizedEnumDescription("Quelle hat Priorität", "Source has priority")]
        USE_SOURCE,
        [LocalizedEnumDescription("Ziel hat in aktueller Ausführung Priorität", "Target has priority in current execution")]
        USE_TARGET,
        [LocalizedEnumDescription("Überspringen", "Skip")]
        SKIP,
        [LocalizedEnumDescription("Schreiben, aber Konflikt für andere Prozesse belassen", "Write, but leave conflict for other processes")]
        IGNORE
    }
}
