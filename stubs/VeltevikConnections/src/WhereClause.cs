// Stand-in for the query languages of the end systems behind the connection plug-ins: the ERP's SData filter
// ("Adresse eq '1'", "Kto eq 'D1' and ...") and the CRM's SOQL conditions ("Id = '...'", "Id IN ('a','b')",
// "LastModifiedDate > 2026-01-01T10:00:00Z", "veltevik_status1__c != null"). Both are turned into T-SQL over the
// stand-in tables; every value becomes a command parameter, every name must be a column of the table.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VeltevikConnections
{
    public static class WhereClause
    {
        static readonly Regex Token = new Regex(@"\s*(?:(?<str>'(?:[^']|'')*')|(?<date>\d{4}-\d\d-\d\d(?:T[\d:.]+)?Z?)|(?<num>-?\d+(?:\.\d+)?)|(?<op><=|>=|!=|<>|=|<|>|\(|\)|,)|(?<word>[A-Za-z_][A-Za-z_0-9\.]*))", RegexOptions.Compiled);

        static readonly Dictionary<string, string> Operators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "eq", "=" }, { "ne", "<>" }, { "lt", "<" }, { "le", "<=" }, { "gt", ">" }, { "ge", ">=" }, { "!=", "<>" }
        };

        /// <summary>Translates the condition into T-SQL; Column gives the SQL of a field name (null: no such field).</summary>
        public static string ToSql(string Condition, Func<string, string> Column, SqlCommand Command)
        {
            StringBuilder sql = new StringBuilder();
            int position = 0;
            string pendingOperator = null;
            while (position < Condition.Length)
            {
                if (Condition.Substring(position).Trim().Length == 0) break;
                Match m = Token.Match(Condition, position);
                if (!m.Success || m.Index != position)
                    throw new ArgumentException("Invalid condition near '" + Condition.Substring(position) + "'");
                position += m.Length;

                object value = null;
                bool isValue = false;
                if (m.Groups["str"].Success)
                {
                    string s = m.Groups["str"].Value;
                    value = s.Substring(1, s.Length - 2).Replace("''", "'");
                    isValue = true;
                }
                else if (m.Groups["date"].Success)
                {
                    value = DateTime.Parse(m.Groups["date"].Value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
                    isValue = true;
                }
                else if (m.Groups["num"].Success)
                {
                    value = decimal.Parse(m.Groups["num"].Value, CultureInfo.InvariantCulture);
                    isValue = true;
                }
                else if (m.Groups["op"].Success)
                {
                    string op = m.Groups["op"].Value;
                    string mapped;
                    if (Operators.TryGetValue(op, out mapped)) op = mapped;
                    if (op == "=" || op == "<>" || op == "<" || op == ">" || op == "<=" || op == ">=")
                    {
                        pendingOperator = op;
                        continue;
                    }
                    sql.Append(op == "," ? ", " : op);
                    continue;
                }
                else
                {
                    string word = m.Groups["word"].Value;
                    string mapped;
                    if (Operators.TryGetValue(word, out mapped))
                    {
                        pendingOperator = mapped;
                        continue;
                    }
                    switch (word.ToLowerInvariant())
                    {
                        case "and":
                        case "or":
                        case "not":
                        case "in":
                        case "like":
                        case "is":
                            sql.Append(" " + word.ToUpperInvariant() + " ");
                            continue;
                        case "null":
                            if (pendingOperator == "=") sql.Append(" IS NULL");
                            else if (pendingOperator == "<>") sql.Append(" IS NOT NULL");
                            else sql.Append("NULL");
                            pendingOperator = null;
                            continue;
                        case "true":
                        case "false":
                            value = word.ToLowerInvariant() == "true" ? 1 : 0;
                            isValue = true;
                            break;
                        default:
                            string column = Column(word);
                            if (column == null) throw new ArgumentException("Unknown field '" + word + "'");
                            sql.Append(column);
                            continue;
                    }
                }

                if (isValue)
                {
                    if (pendingOperator != null) sql.Append(" " + pendingOperator + " ");
                    pendingOperator = null;
                    string name = "@w" + Command.Parameters.Count;
                    Command.Parameters.AddWithValue(name, value);
                    sql.Append(name);
                }
            }
            return sql.ToString();
        }
    }
}
