namespace VELTEVIK.Types
{
    /// <summary>
    /// Defines valid ODBC driver types
    /// </summary>
    public enum OdbcTypes
    {
        /// <summary>
        /// SQL is 0, the default. MYSQL is available for ODBC but not for MODatabaseTypes.
        /// </summary>
        [LocalizedEnumDescription("MS-SQL", "MS-SQL")]
        SQL = 0,
        [LocalizedEnumDescription("Oracle", "Oracle")]
        ORACLE = 1,
        [LocalizedEnumDescription("MySQL", "MySQL")]
        MYSQL = 2
    }
}
