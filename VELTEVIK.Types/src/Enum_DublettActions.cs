/*
 * Three enums tell a data workflow what to do with an incoming record, depending on whether no,
 * one or several existing records match it, each member labelled in German and English. None has
 * explicit values, so numbers follow declaration order from 0.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines available actions for records with multiple matches for data workflows
    /// </summary>
    public enum DublettActionsMultipleMatches
    {
        /// <summary>
        /// SKIP and SKIP_WITH_WARNING are 0 and 1 in all three enums, but from 2 on the same number
        /// means different things: 2 is MAPPING_ONLY_FIRST here, WRITE in DublettActionsNoMatch and
        /// MAPPING_ONLY in DublettActionsOneMatch.
        /// </summary>
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP,
        [LocalizedEnumDescription("Datensatz mit Warnung überspringen", "Skip record with warning")]
        SKIP_WITH_WARNING,
        /// <summary>
        /// By their labels, the _FIRST variants act only on the first of several hits, unlike
        /// MAPPING_ONLY and MAPPING_AND_SYNCH for a single match.
        /// </summary>
        [LocalizedEnumDescription("Für den ersten Treffer nur Datenabbildung anlegen", "Create only data mapping for the first hit")]
        MAPPING_ONLY_FIRST,
        [LocalizedEnumDescription("Für den ersten Treffer Datenabbildung anlegen und Synchronisierung durchführen", "Create data mapping and synchronize for the first hit")]
        MAPPING_AND_SYNCH_FIRST,
        [LocalizedEnumDescription("Datensatz komplett neu anlegen", "Create new record completely")]
        WRITE_NEW
    }

    /// <summary>
    /// Defines available actions for records with no matches for data workflows
    /// </summary>
    public enum DublettActionsNoMatch
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP,
        [LocalizedEnumDescription("Datensatz mit Warnung überspringen", "Skip record with warning")]
        SKIP_WITH_WARNING,
        [LocalizedEnumDescription("Datensatz anlegen", "Create record")]
        WRITE,
        [LocalizedEnumDescription("Datensatz wiederholen", "Repeat record")]
        REPEAT,
        /// <summary>
        /// By its label, REPEAT_WRITE repeats the record and creates it once the repeats run out,
        /// while REPEAT only repeats.
        /// </summary>
        [LocalizedEnumDescription("Datensatz wiederholen und nach Ablauf anlegen", "Repeat record and create after expiration")]
        REPEAT_WRITE
    }

    /// <summary>
    /// Defines available actions for records with one match for data workflows
    /// </summary>
    public enum DublettActionsOneMatch
    {
        [LocalizedEnumDescription("Datensatz überspringen", "Skip record")]
        SKIP,
        [LocalizedEnumDescription("Datensatz mit Warnung überspringen", "Skip record with warning")]
        SKIP_WITH_WARNING,
        [LocalizedEnumDescription("Nur Datenabbildung anlegen", "Create only data mapping")]
        MAPPING_ONLY,
        [LocalizedEnumDescription("Datenabbildung anlegen und Synchronisierung durchführen", "Create data mapping and perform synchronization")]
        MAPPING_AND_SYNCH,
        [LocalizedEnumDescription("Datensatz komplett neu anlegen", "Create new record completely")]
        WRITE_NEW
    }
}
