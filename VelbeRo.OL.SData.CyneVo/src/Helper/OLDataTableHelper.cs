/*
 * Reads column metadata from INFORMATION_SCHEMA.COLUMNS over the mandant's main connection. One
 * method turns a column's SQL default into a .NET value of an expected type. The other reports
 * Boolean for a smallint column whose domain is khkboolean and otherwise returns the type it was
 * given. Both build the same filtered query with escaped literals and read at most one row.
 */
using System;
using System.Globalization;
using System.Text;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared;

namespace VelbeRo.OL.SData.CyneVo.Helper
{
    public static class OLDataTableHelper
    {
        /// <summary>
        /// gets the column_default from sql-server for a specified table and column
        /// if its null exist, than there could also be an conversion to system:null
        /// </summary>
        /// <param name="mandant"></param>
        /// <param name="tableName">SQL-tablename</param>
        /// <param name="columnName">specified column</param>
        /// <param name="expectedType">expexted SQL-result in .NET-conversion</param>
        /// <returns>sql-default for column</returns>
        public static object GetSqlDefaultValueParsed(Mandant mandant, string tableName, string columnName, Type expectedType)
        {
            StringBuilder textBuilder = new StringBuilder();
            // Stays null when no column matches, or when no value can be derived from the default
            // and the column allows nulls.
            object returnvalue = null;
            textBuilder.Append(
                    "SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT, DOMAIN_NAME, IS_NULLABLE ");
            textBuilder.Append(
                "FROM INFORMATION_SCHEMA.COLUMNS  ");
            // Names are embedded as literals after quote doubling, so a table name O'Brien becomes
            // O''Brien in the WHERE clause.
            textBuilder.AppendFormat(
                            "Where TABLE_NAME='{0}' and COLUMN_NAME='{1}' ", EscapeSqlLiteral(tableName),
                            EscapeSqlLiteral(columnName));
            IGenericCommand command = mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
            command.Behaviour = GenericCommandBehaviour.SqlText;
            command.CommandText = textBuilder.ToString();
            using (IGenericReader reader = command.ExecuteReader((GenericReaderBehaviour)GenericCommandBehaviour.SingleRow))
            {
                if (reader.Read())
                {
                    // SQL Server wraps defaults in parentheses, for example "((0))" or "('abc')";
                    // these are stripped before parsing. A null COLUMN_DEFAULT gives an empty string.
                    string value = Convert.ToString(reader.GetValue("COLUMN_DEFAULT")).Replace("(", "").Replace(")", "");
                    // A quoted default is returned as a string with its quotes removed: "('abc')"
                    // becomes "'abc'" after the parentheses are stripped, then "abc". This branch
                    // skips the non-nullable fallback below.
                    if (value.Left(1) == "'" && value.Right(1) == "'")
                    {
                        returnvalue = value.Replace("'", "");
                    }
                    else
                    {
                        // A literal NULL default, or no default at all, skips conversion and
                        // leaves returnvalue null for the fallback check.
                        if (value.ToLower() != "null" && !string.IsNullOrWhiteSpace(value))
                        {
                            int numericBool;
                            if (expectedType == typeof(Guid))
                            {
                                // For Guid columns any non-null default, such as a function call,
                                // is returned as an empty string and not parsed.
                                returnvalue = "";
                            }
                            else if (expectedType == typeof(Boolean) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out numericBool))
                            {
                                returnvalue = numericBool != 0;
                            }
                            else
                            {
                                try
                                {
                                    // Other defaults are parsed with the invariant culture, so
                                    // "((0))" expected as int gives 0 and "((1.5))" expected as
                                    // decimal gives 1.5 regardless of server locale.
                                    returnvalue = Convert.ChangeType(value, expectedType, CultureInfo.InvariantCulture);
                                }
                                catch (FormatException)
                                {
                                    // Function defaults such as getdate() cannot be converted.
                                    returnvalue = null;
                                }
                            }
                        }
                        // When nothing usable was derived and IS_NULLABLE reads "NO" (ignoring
                        // case and double quotes), the type's default is used: 0 for int, false
                        // for Boolean, null for string.
                        if (returnvalue == null && reader.GetString("IS_NULLABLE").Replace('"'.ToString(), "").ToLower() == "no")
                        {
                            returnvalue = GetDefaultValue(expectedType);
                        }

                    }
                }

            }
            return returnvalue;
        }

        /// <summary>
        /// Value types get their zero-initialized instance through Activator; reference types get
        /// null.
        /// </summary>
        private static object GetDefaultValue(Type t)
        {
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so the value cannot end the literal early; null is treated as
            // an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// prüft auf KHKBoolean-Typen in den Tabellen
        /// es gibt eine mapping-Funktion, um aus SQL kommende OL-Typen
        /// zu Boolean zu konvertieren analog der OL-Datentabellen
        /// </summary>
        /// <param name="mandant"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public static Type CheckColumnForKHKBooleanType(Mandant mandant, string tableName, string columnName, Type sourceType)
        {
            StringBuilder textBuilder = new StringBuilder();
            // The given type is returned unchanged when no row is found or the column is not a
            // khkboolean smallint.
            Type returnvalue = sourceType;
            textBuilder.Append(
                    "SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT, DATA_TYPE, DOMAIN_NAME, IS_NULLABLE ");
            textBuilder.Append(
                "FROM INFORMATION_SCHEMA.COLUMNS  ");
            textBuilder.AppendFormat(
                            "Where TABLE_NAME='{0}' and COLUMN_NAME='{1}' ", EscapeSqlLiteral(tableName),
                            EscapeSqlLiteral(columnName));
            IGenericCommand command = mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
            command.Behaviour = GenericCommandBehaviour.SqlText;
            command.CommandText = textBuilder.ToString();
            using (IGenericReader reader = command.ExecuteReader((GenericReaderBehaviour)GenericCommandBehaviour.SingleRow))
            {
                if (reader.Read())
                {
                    string valuesqldatatype = reader.GetString("DATA_TYPE").ToLower();
                    string valuedomainname = reader.GetValue("DOMAIN_NAME").ToString().ToLower();
                    // Both values are lower-cased first, so "SMALLINT" with domain "KHKBoolean"
                    // also maps to Boolean.
                    if (valuesqldatatype == "smallint" && valuedomainname == "khkboolean")
                    {
                        returnvalue = typeof(Boolean);
                    }
                }

            }
            return returnvalue;
        }
    }
}
