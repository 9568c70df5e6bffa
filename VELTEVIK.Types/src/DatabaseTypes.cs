namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid server database types
    /// </summary>
    public enum DatabaseTypes
    {
        /// <summary>
        /// Here SQL is 0 and NONE is 1, so the default value is SQL, not NONE.
        /// </summary>
        [LocalizedEnumDescription("MS-SQL", "MS-SQL")]
        SQL = 0,
        [LocalizedEnumDescription("Keine", "None")]
        NONE = 1
    }
}
