/*
 * Has the same members in the same order as SqlActionsMultipleMatches, so members with equal names
 * share equal integers; this set is for one matching record.
 */
namespace VELTEVIK.Types
{
    public enum SqlActionsOneMatch
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP,
        [LocalizedEnumDescription("Datensatz aktualisieren", "Update record")]
        UPDATE,
        [LocalizedEnumDescription("Datensatz anlegen", "Create record")]
        WRITE,
        [LocalizedEnumDescription("Datensatz löschen", "Delete record")]
        DELETE
    }
}
