/*
 * Reads one column's metadata from INFORMATION_SCHEMA.COLUMNS over the mandant's main device
 * connection and turns it into .NET type information. GetSqlDefaultValueParsed converts the
 * column's SQL default text into a value of the expected type. CheckColumnForKhkBooleanType
 * reports bool instead of the given type for smallint columns of the khkBoolean domain. Both
 * methods build the same lookup query and pass table and column names through EscapeSqlLiteral
 * before placing them inside quoted literals. If the column is not found, they return null or the
 * unchanged source type.
 */
using Sagede.Core;
using Sagede.Core.Tools;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public static class OlDataTableHelper
    {
        /// <param name="expectedType">expectedType may not be System.Object!</param>
        public static object GetSqlDefaultValueParsed(Mandant mandant, string tableName, string columnName, Type expectedType)
        {
            StringBuilder builder = new StringBuilder();
            object rt = null;

            try
            {
                builder.Append("SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT, DOMAIN_NAME, IS_NULLABLE ");
                builder.Append("FROM INFORMATION_SCHEMA.COLUMNS  ");
                builder.AppendFormat("Where TABLE_NAME='{0}' and COLUMN_NAME='{1}' ", EscapeSqlLiteral(tableName), EscapeSqlLiteral(columnName));

                var command = mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
                command.Behaviour = Sagede.OfficeLine.Data.GenericCommandBehaviour.ThreadBinding;
                command.CommandText = builder.ToString();

                using (var reader = command.ExecuteReader(Sagede.OfficeLine.Data.GenericReaderBehaviour.Buffered | Sagede.OfficeLine.Data.GenericReaderBehaviour.SequentialAccess))
                {
                    if (reader.Read())
                    {
                        // All parentheses are removed, so a stored default of ((0)) becomes 0 and
                        // ('abc') becomes 'abc'; a DBNull default converts to an empty string.
                        string value = Convert.ToString(reader.GetValue("COLUMN_DEFAULT")).Replace("(", "").Replace(")", ""); ;

                        //on bit the SQL wraps the value with '
                        if (value.Left(1) == "'" && value.Right(1) == "'")
                        {
                            // A quoted default is returned as a string with every quote removed,
                            // whatever expectedType is; for example 'abc' becomes abc.
                            rt = value.Replace("'", "");
                        }
                        else
                        {
                            //convert the value to the expectedType
                            if (value.ToLower() != "null" && !string.IsNullOrWhiteSpace(value))
                            {
                                if (expectedType == typeof(Guid))
                                {
                                    rt = "";
                                }
                                else if (expectedType == typeof(bool))
                                {
                                    // Bit defaults arrive as integers, so 0 gives false and 1
                                    // gives true; non-numeric text throws a FormatException, which
                                    // the outer catch rethrows.
                                    rt = Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
                                }
                                else
                                {
                                     // SQL writes defaults in the invariant culture; a function default
                                     // such as getdate() converts to nothing.
                                     try { rt = Convert.ChangeType(value, expectedType, CultureInfo.InvariantCulture); }
                                     catch (FormatException) { }
                                }
                               
                            }

                            // This is reached when the default is NULL, empty, or could not be
                            // converted; NOT NULL columns then fall back to the type's default,
                            // such as 0 for int.
                            if (rt == null)
                            {
                                if (reader.GetString("IS_NULLABLE").Replace(@"""", "").ToLower() == "no")
                                {
                                    rt = GetDefaultValue(expectedType);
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

            // Stays null when no matching column row exists.
            return rt;
        }

        /// <summary>
        /// A value type gets its zeroed instance, such as 0 or DateTime.MinValue; a reference type
        /// gets null.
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
        /// Doubling single quotes keeps a name like O'Brien inside its literal as O''Brien; null
        /// passes through, and AppendFormat writes it as empty.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns sourceType unchanged unless the column exists with data type smallint and domain
        /// khkBoolean.
        /// </summary>
        public static Type CheckColumnForKhkBooleanType(Mandant mandant, string tableName, string columnName, Type sourceType)
        {
            StringBuilder builder = new StringBuilder();
            Type rt = sourceType;

            builder.Append("SELECT TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT, DATA_TYPE, DOMAIN_NAME, IS_NULLABLE ");
            builder.Append("FROM INFORMATION_SCHEMA.COLUMNS  ");
            builder.AppendFormat("Where TABLE_NAME='{0}' and COLUMN_NAME='{1}' ", EscapeSqlLiteral(tableName), EscapeSqlLiteral(columnName));

            var command = mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
            command.Behaviour = Sagede.OfficeLine.Data.GenericCommandBehaviour.ThreadBinding;
            command.CommandText = builder.ToString();


            using (var reader = command.ExecuteReader(Sagede.OfficeLine.Data.GenericReaderBehaviour.Buffered | Sagede.OfficeLine.Data.GenericReaderBehaviour.SequentialAccess))
            {
                if (reader.Read())
                {
                    string sql_DataType = reader.GetString("DATA_TYPE").ToLower();
                    // DOMAIN_NAME is DBNull for columns without a domain, and its ToString gives
                    // an empty string, so such columns never match.
                    string sql_DomainName = reader.GetValue("DOMAIN_NAME").ToString().ToLower();

                    //khkBoolean supports only NULL True False, no particular (is null) which we require for constructing a relation!
                    if (sql_DataType == "smallint" && sql_DomainName == "khkboolean")
                    {
                        rt = typeof(bool); //change type to bool
                    }

                    //all other column types are OK...
                }
            }

            return rt;
        }
    }
}
