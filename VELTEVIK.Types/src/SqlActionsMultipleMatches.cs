/*
 * Lists what a SQL write does when several records match, with German and English labels. SKIP is
 * 0, so it is the default.
 */
namespace VELTEVIK.Types
{
    public enum SqlActionsMultipleMatches
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP,
        [LocalizedEnumDescription("Alle Datensätze aktualisieren", "Update all records")]
        UPDATE,
        [LocalizedEnumDescription("Datensatz anlegen", "Create record")]
        WRITE,
        [LocalizedEnumDescription("Datensätze löschen", "Delete record")]
        DELETE
    }
}
