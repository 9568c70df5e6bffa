using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Extension methods used throughout VELTEVIK (also called by name, e.g. Extensions.ToInt(s)).
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The text of a value; null (and DBNull) give "", so the result can always be compared
        /// and lowered.
        /// </summary>
        public static string ToVeltevikString(this object Value)
        {
            return Value == null ? "" : Value.ToString();
        }

        /// <summary>0 when the text is no whole number.</summary>
        public static int ToInt(this string Value)
        {
            int result;
            return int.TryParse(Value, out result) ? result : 0;
        }

        /// <summary>0 when the text is no number (current culture).</summary>
        public static double ToDouble(this string Value)
        {
            double result;
            return double.TryParse(Value, out result) ? result : 0;
        }

        public static DateTime? ToNullabeDateTime(this string Value)
        {
            DateTime result;
            if (DateTime.TryParse(Value, out result))
                return result;
            return null;
        }

        /// <summary>Doubles single quotes for a value inside an SQL string literal.</summary>
        public static string ToEscapedSql(this string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return Value;
            return Value.Replace("'", "''");
        }

        /// <summary>Escapes single quotes for a value inside a single-quoted JavaScript string.</summary>
        public static string ToEscapedSingleQuoteString(this string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return Value;
            return Value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>"0x" and the hex digits of the text's UTF-16 bytes (an nvarchar literal).</summary>
        public static string ToHexString(this string Value)
        {
            StringBuilder hex = new StringBuilder("0x");
            foreach (byte b in Encoding.Unicode.GetBytes(Value ?? ""))
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        public static string ToJSON(this object Value)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = int.MaxValue;
            return serializer.Serialize(Value);
        }

        /// <summary>
        /// Joins two conditions with AND; both sides are bracketed, so an OR inside either side
        /// keeps its meaning. An empty side gives the other one unchanged.
        /// </summary>
        public static string AddAndWhereClause(this string WhereClause, string Clause)
        {
            return AddWhereClause(WhereClause, Clause, "AND");
        }

        /// <summary>Joins two conditions with OR, as AddAndWhereClause does with AND.</summary>
        public static string AddOrWhereClause(this string WhereClause, string Clause)
        {
            return AddWhereClause(WhereClause, Clause, "OR");
        }

        private static string AddWhereClause(string WhereClause, string Clause, string Operator)
        {
            if (string.IsNullOrWhiteSpace(Clause))
                return WhereClause ?? "";
            if (string.IsNullOrWhiteSpace(WhereClause))
                return Clause;
            return "(" + WhereClause + ") " + Operator + " (" + Clause + ")";
        }

        /// <summary>
        /// The values as a comma separated list for "IN (...)"; with Quoted each value is escaped
        /// and put in single quotes.
        /// </summary>
        public static string ToSQLArrayString<T>(this IEnumerable<T> Values, bool Quoted)
        {
            return string.Join(",", Values.Select(v => Quoted ? "'" + v.ToVeltevikString().ToEscapedSql() + "'" : v.ToVeltevikString()));
        }

        /// <summary>Adds the items that the list does not contain yet (by Equals).</summary>
        public static void AddRangeUnique<T>(this List<T> List, IEnumerable<T> Items)
        {
            if (Items == null)
                return;
            foreach (T item in Items.ToList())
                List.AddUnique(item);
        }

        public static void AddUnique<T>(this List<T> List, T Item)
        {
            if (!List.Contains(Item))
                List.Add(Item);
        }

        /// <summary>Adds Intervall units to the date; no value or no unit leaves the date unchanged.</summary>
        public static DateTime AddIntervall(this DateTime Date, int? Intervall, TaskSchedulerTimeUnits Unit)
        {
            if (!Intervall.HasValue)
                return Date;
            switch (Unit)
            {
                case TaskSchedulerTimeUnits.minute:
                    return Date.AddMinutes(Intervall.Value);
                case TaskSchedulerTimeUnits.hour:
                    return Date.AddHours(Intervall.Value);
                case TaskSchedulerTimeUnits.day:
                    return Date.AddDays(Intervall.Value);
                case TaskSchedulerTimeUnits.week:
                    return Date.AddDays(7 * Intervall.Value);
                case TaskSchedulerTimeUnits.month:
                    return Date.AddMonths(Intervall.Value);
                default:
                    return Date;
            }
        }

        /// <summary>
        /// Compares two dates to the whole second, as the databases store them (SqlDateTimeFormat),
        /// so a date read back from a mapping equals the one it was written from.
        /// </summary>
        public static int DateTimeCompareTo(this DateTime Date, DateTime Other)
        {
            return Date.AddTicks(-(Date.Ticks % TimeSpan.TicksPerSecond)).CompareTo(Other.AddTicks(-(Other.Ticks % TimeSpan.TicksPerSecond)));
        }

        #region Extension forms of VeltevikUtils

        public static string GetEnumDescription(this Enum Value)
        {
            return VeltevikUtils.GetEnumDescription(Value);
        }

        public static int GetRepeatCount(this string Name)
        {
            return VeltevikUtils.GetRepeatCount(Name);
        }

        public static string SetRepeatCount(this string Name)
        {
            return VeltevikUtils.SetRepeatCount(Name);
        }

        public static List<VeltevikColumn> StringToColumnList(this string Input)
        {
            return VeltevikUtils.StringToColumnList(Input);
        }

        public static void RemoveFromList(this List<VeltevikParam> BaseList, List<string> RemoveList)
        {
            VeltevikUtils.RemoveFromList(BaseList, RemoveList);
        }

        #endregion
    }
}
