/*
 * Actions chosen by match count for queries, labelled in German and English, with explicit values.
 */
namespace VELTEVIK.Types
{
    public enum QueryActionsNoMatch
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP = 0,
        /// <summary>
        /// WRITE is 1 here but 2 in QueryActionsOneMatch and QueryActionsMultipleMatches, where 1
        /// is UPDATE, so values do not carry across the three enums.
        /// </summary>
        [LocalizedEnumDescription("Datensatz anlegen", "Create record")]
        WRITE = 1
    }

    public enum QueryActionsOneMatch
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP = 0,
        [LocalizedEnumDescription("Datensatz aktualisieren", "Update record")]
        UPDATE = 1,
        [LocalizedEnumDescription("Datensatz anlegen", "Create record")]
        WRITE = 2
    }

    public enum QueryActionsMultipleMatches
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP = 0,
        /// <summary>
        /// Labelled to update every matching record, not only the first.
        /// </summary>
        [LocalizedEnumDescription("Alle Datensätze aktualisieren", "Update all records")]
        UPDATE = 1,
        [LocalizedEnumDescription("Datensatz anlegen", "Create record")]
        WRITE = 2
    }
}
