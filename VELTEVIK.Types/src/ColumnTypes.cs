/*
 * Lists the data types a column can hold, each with a German and an English label; values are
 * explicit from 0 to 12, so reordering members does not change their numbers.
 */
namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid column types
    /// </summary>
    public enum ColumnTypes
    {
        /// <summary>
        /// String is 0, so an unset ColumnTypes value means text.
        /// </summary>
        [LocalizedEnumDescription("Text", "Text")]
        String = 0,
        [LocalizedEnumDescription("Ganzzahl", "Integer")]
        Integer = 1,
        [LocalizedEnumDescription("Zeichen", "Character")]
        Char = 2,
        /// <summary>
        /// Labelled Point number; Currency (12) is a separate member, not a variant of Numeric.
        /// </summary>
        [LocalizedEnumDescription("Kommazahl", "Point number")]
        Numeric = 3,
        [LocalizedEnumDescription("Auswahl", "Selection")]
        Selection = 4,
        [LocalizedEnumDescription("Mehrzeiliger Text", "Multi-line text")]
        MultiString = 5,
        [LocalizedEnumDescription("Datum und Uhrzeit", "Date and Time")]
        Datetime = 6,
        [LocalizedEnumDescription("Datum", "Date")]
        Date = 7,
        [LocalizedEnumDescription("Wahrheitswert", "Boolean")]
        Boolean = 8,
        [LocalizedEnumDescription("GUID", "GUID")]
        Guid = 9,
        [LocalizedEnumDescription("Timestamp", "Timestamp")]
        Timestamp = 10,
        [LocalizedEnumDescription("Dateipfad", "File path")]
        Filepath = 11,
        [LocalizedEnumDescription("Währung", "Currency")]
        Currency = 12
    }
}
