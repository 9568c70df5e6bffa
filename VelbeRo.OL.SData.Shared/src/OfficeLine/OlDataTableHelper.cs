/*
 * Reads column metadata from INFORMATION_SCHEMA.COLUMNS for building inserts.
 * GetSqlDefaultValueParsed turns a column's SQL default text into a .NET value of the expected
 * type. For non-nullable columns without a usable default, it falls back to the type's default.
 * CheckColumnForKhkBooleanType reports bool for smallint columns in the KHKBoolean domain. Both
 * run the same metadata query for one table and column and read only its first row.
 */
using System;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Core.Tools;
using System.Text;
using System.Globalization;
using VelbeRo.OL.SData.Shared.InternalLogger;

namespace VelbeRo.OL.SData.Shared.OfficeLine
{
    /// <summary>
    /// Business related table propoerty ancilliary functions
    /// </summary>
    public static class OlDataTableHelper
    {
        /// <summary>
        ///  Read SQL default value parsed as .net type
        /// </summary>
        /// <param name="mandant">Mandant</param>
        /// <param name="tableName">table name</param>
        /// <param name="columnName">column name</param>
        /// <param name="expectedType">expected .NET type</param>
        /// <returns>SQL Type or NULL of no sutable SQL-Type conversion exists</returns>
        public static object GetSqlDefaultValueParsed(this Mandant mandant, string tableName, string columnName, Type expectedType)
        {
            // Stays null when no metadata row is found, when the default is null or blank on a
            // nullable column, or when no conversion applies.
            var sbSql = new StringBuilder();
            object sqlObj = null;
            try
            {
                sbSql.Append("SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT, DOMAIN_NAME, IS_NULLABLE ");
                sbSql.Append("FROM INFORMATION_SCHEMA.COLUMNS  ");
                // Single quotes in the names are doubled, so a name containing an apostrophe stays
                // inside the string literal.
                sbSql.AppendFormat("Where TABLE_NAME='{0}' and COLUMN_NAME='{1}' ", tableName?.Replace("'", "''"), columnName?.Replace("'", "''"));


                //
                // Execute on Table based basis:
                //
                IGenericCommand objComm = mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
                objComm.Behaviour = GenericCommandBehaviour.SequentialAccess;
                objComm.CommandText = sbSql.ToString();

                using (var sqlReader = objComm.ExecuteReader((GenericReaderBehaviour.DisposeCommand)))
                {
                    if (sqlReader.Read())
                    {
                        // All brackets are removed, e.g. "((0))" gives "0"; a null COLUMN_DEFAULT
                        // gives an empty string.
                        string val_COLUMN_DEFAULT = Convert.ToString(sqlReader.GetValue("COLUMN_DEFAULT")).Replace("(", "").Replace(")", "");
                        // A quoted default is returned as a string with all single quotes removed,
                        // e.g. "('abc')" gives "abc". Such a value never reaches the non-nullable
                        // fallback below.
                        if (val_COLUMN_DEFAULT.Left(1) == "'" && val_COLUMN_DEFAULT.Right(1) == "'")
                        {
                            sqlObj = val_COLUMN_DEFAULT.Replace("'", "");
                        }
                        else
                        {
                            // Anything left after stripping brackets is converted according to
                            // expectedType, unless it is the word null or blank.
                            if (val_COLUMN_DEFAULT.ToLower() != "null" && !string.IsNullOrWhiteSpace(val_COLUMN_DEFAULT))
                            {
                                //
                                // Guid, ...
                                //
                                if (expectedType == typeof(Guid))
                                {
                                    // Guid columns get an empty string. Because it is non-null, it
                                    // also skips the non-nullable fallback.
                                    sqlObj = "";
                                }
                                else if (expectedType == typeof(bool))
                                {
                                    // Flag text is read as an integer, e.g. "((1))" becomes "1"
                                    // and then true, while "0" gives false.
                                    sqlObj = Convert.ToInt32(val_COLUMN_DEFAULT, CultureInfo.InvariantCulture) != 0;
                                }
                                else
                                {
                                    // Uses the invariant culture; a function default such as
                                    // getdate() converts to nothing.
                                    try { sqlObj = Convert.ChangeType(val_COLUMN_DEFAULT, expectedType, CultureInfo.InvariantCulture); }
                                    catch (FormatException) { }
                                }
                            }

                            //
                            // SDATA uses no datatype in table definition REQUEST/RESPONSE, so the default value must
                            // be allocated anyway:
                            //
                            if (sqlObj == null)
                            {
                                // Double quote characters are removed before the case-insensitive
                                // comparison with "no".
                                string val_IS_NULLABLE = sqlReader.GetString("IS_NULLABLE").Replace('"'.ToString(), "");
                                if (val_IS_NULLABLE.ToLower() == "no")
                                {
                                    // A non-nullable column still receives a value, e.g. 0 for int
                                    // or false for bool.
                                    sqlObj = GetDefaultValue(expectedType);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return sqlObj;
        }

        /// <summary>
        /// Value types yield their zero-initialised instance, and reference types such as string
        /// yield null.
        /// </summary>
        private static object GetDefaultValue(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }

            return null;
        }

        /// <summary>
        /// Check column for OL boolean type ....
        /// </summary>
        /// <param name="mandant">Mandant</param>
        /// <param name="tableName">tablename</param>
        /// <param name="columnName">columnname</param>
        /// <param name="sourceType">current datatype</param>
        /// <returns>datatype depending on KHKBoolean</returns>
        public static Type CheckColumnForKhkBooleanType(Mandant mandant, string tableName, string columnName, Type sourceType)
        {
            // Returns sourceType unchanged unless DATA_TYPE is smallint and DOMAIN_NAME is
            // KHKBoolean, both compared in lower case. A missing metadata row also leaves
            // sourceType.
            var sbSql = new StringBuilder();
            Type retType = sourceType;

            //
            // Check for smallint and KHKBoolean properties:
            //
            sbSql.Append("SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT, DATA_TYPE, DOMAIN_NAME, IS_NULLABLE ");
            sbSql.Append("FROM INFORMATION_SCHEMA.COLUMNS  ");
            sbSql.AppendFormat("Where TABLE_NAME='{0}' and COLUMN_NAME='{1}' ", tableName?.Replace("'", "''"), columnName?.Replace("'", "''"));

            IGenericCommand objComm = mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
            objComm.Behaviour = GenericCommandBehaviour.SequentialAccess;
            objComm.CommandText = sbSql.ToString();

            using (var sqlReader = objComm.ExecuteReader((GenericReaderBehaviour.DisposeCommand)))
            {
                if (sqlReader.Read())
                {
                    string val_DATATYPE = sqlReader.GetString("DATA_TYPE").ToLower();
                    string val_DOMAINNAME = sqlReader.GetValue("DOMAIN_NAME").ToString().ToLower();
                    if (val_DATATYPE == "smallint" && val_DOMAINNAME == "khkboolean")
                    {
                        retType = typeof(bool);
                    }
                }
            }

            return retType;
        }
    }
}
