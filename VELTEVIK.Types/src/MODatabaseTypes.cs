namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid merge object database types
    /// </summary>
    public enum MODatabaseTypes
    {
        /// <summary>
        /// SQL is 0, the default.
        /// </summary>
        [LocalizedEnumDescription("MS-SQL", "MS-SQL")]
        SQL = 0,
        [LocalizedEnumDescription("Oracle", "Oracle")]
        ORACLE = 1
    }
}
