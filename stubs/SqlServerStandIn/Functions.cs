// Stand-in for Microsoft SQL Server: its built-in functions, xml-column methods (XPath on System.Xml) and catalog views,
// registered on each SQLite connection.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Registers SQL Server built-in functions, xml methods and catalog views as SQLite functions,
    /// a collation and temp views on the engine's connection, and RefreshDatabases refills
    /// sys_databases each time PrepareCatalogView is asked for that view.
    /// </summary>
    static class Functions
    {
        static bool Null(object o) => o == null || o is DBNull;
        static string Str(object o) => Null(o) ? null : TypeInfo.ToText(o);

        public static void Register(Engine e)
        {
            var c = e.Conn;
            // datetime columns compare as dates, whatever literal form ('20240131', '2024-01-31 10:00') the other side has
            c.CreateCollation("DT", (a, b) => string.CompareOrdinal(TypeInfo.NormalizeDate(a), TypeInfo.NormalizeDate(b)));
            c.CreateFunction("getdate", () => TypeInfo.Format(DateTime.Now), false);
            c.CreateFunction("sysdatetime", () => TypeInfo.Format(DateTime.Now), false);
            c.CreateFunction("getutcdate", () => TypeInfo.Format(DateTime.UtcNow), false);
            c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            c.CreateFunction("len", (object s) => Null(s) ? null : (object)(long)Str(s).TrimEnd(' ').Length);
            // Every non-binary value counts two bytes per character of its text, as nvarchar
            // would, whereas SQL Server gives one per character for varchar and the type's fixed
            // size for numbers, such as 4 for an int.
            c.CreateFunction("datalength", (object s) => Null(s) ? null : (object)(long)(s is byte[] b ? b.Length : Str(s).Length * 2));
            // Matching here always ignores case, whatever the collation, and an empty search
            // string gives 1, where SQL Server gives 0.
            c.CreateFunction("charindex", (object f, object s) => Null(f) || Null(s) ? null : (object)(long)(Str(s).IndexOf(Str(f), StringComparison.OrdinalIgnoreCase) + 1));
            c.CreateFunction("charindex", (object f, object s, long start) => Null(f) || Null(s) ? null : (object)(long)(Str(s).IndexOf(Str(f), (int)Math.Clamp(start - 1, 0, Str(s).Length), StringComparison.OrdinalIgnoreCase) + 1));
            c.CreateFunction("left", (object s, long n) => Null(s) ? null : Str(s).Substring(0, (int)Math.Min(n, Str(s).Length)));
            c.CreateFunction("right", (object s, long n) => Null(s) ? null : Str(s).Substring(Str(s).Length - (int)Math.Min(n, Str(s).Length)));
            // A negative count throws here, while SQL Server's SPACE and REPLICATE return NULL for
            // it.
            c.CreateFunction("space", (long n) => new string(' ', (int)n));
            c.CreateFunction("replicate", (object s, long n) => Null(s) ? null : string.Concat(Enumerable.Repeat(Str(s), (int)n)));
            c.CreateFunction("ceiling", (double d) => Math.Ceiling(d));
            c.CreateFunction("floor", (double d) => Math.Floor(d));
            // Only text that double parsing accepts counts, while SQL Server's ISNUMERIC also
            // gives 1 for currency symbols such as '$'.
            c.CreateFunction("isnumeric", (object s) => Null(s) ? 0L : double.TryParse(Str(s), NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? 1L : 0L);
            c.CreateFunction("todatetime", (object v) => Null(v) ? null : TypeInfo.TryParseDate(v, out var d) ? TypeInfo.Format(d) : throw new SqlError("Conversion failed when converting date and/or time from character string.", 241));
            c.CreateFunction("convert_style", (object v, long style) => Null(v) ? null : Date(v) is DateTime d && !(v is long) ? d.ToString(style switch
            {
                101 => "MM/dd/yyyy", 103 => "dd/MM/yyyy", 104 => "dd.MM.yyyy", 105 => "dd-MM-yyyy", 108 => "HH:mm:ss", 112 => "yyyyMMdd",
                114 => "HH:mm:ss:fff", 120 => "yyyy-MM-dd HH:mm:ss", 126 => "yyyy-MM-ddTHH:mm:ss.fff", 23 => "yyyy-MM-dd", _ => "yyyy-MM-dd HH:mm:ss.fff"
            }, CultureInfo.InvariantCulture) : Str(v));
            c.CreateFunction("year", (object v) => Date(v)?.Year);
            c.CreateFunction("month", (object v) => Date(v)?.Month);
            c.CreateFunction("day", (object v) => Date(v)?.Day);
            c.CreateFunction("datepart", (string p, object v) => Date(v) is DateTime d ? Part(p, d) : (long?)null);
            c.CreateFunction("dateadd", (string p, long n, object v) => Date(v) is DateTime d ? TypeInfo.Format(Add(p, n, d)) : null);
            c.CreateFunction("datediff", (string p, object a, object b) => Date(a) is DateTime x && Date(b) is DateTime y ? Diff(p, x, y) : (long?)null);
            c.CreateFunction("db_name", () => e.Database);
            // server roles (003's UserLicense): the stand-in's only role member is the login sa in sysadmin
            c.CreateFunction("is_srvrolemember", (object role, object login) => Null(role) || Null(login) ? null : (object)(Str(role).Equals("sysadmin", StringComparison.OrdinalIgnoreCase) && Str(login).Equals("sa", StringComparison.OrdinalIgnoreCase) ? 1L : 0L));
            c.CreateFunction("trancount", () => (long)e.TranCount);
            c.CreateFunction("ct_context", () => e.CtContext);
            c.CreateFunction("object_id", (object n) => ObjectId(e, Str(n)), false);
            // The type argument is ignored, so a name of any object type matches.
            c.CreateFunction("object_id", (object n, object t) => ObjectId(e, Str(n)), false);
            c.CreateFunction("object_name", (object id) => Lookup(e, "SELECT name FROM sqlite_master WHERE rowid = $v", id), false);
            c.CreateFunction("change_tracking_current_version", () => Lookup(e, "SELECT v FROM __ct_version WHERE $v IS NULL", null, "__ct_version"), false);
            c.CreateFunction("change_tracking_min_valid_version", (object id) =>
                Lookup(e, "SELECT name FROM sqlite_master WHERE rowid = $v", id) is string n && Lookup(e, "SELECT 0 WHERE $v IS NULL", null, ChangeTracking.SideTable(n)) != null ? (object)0L : null, false);
            c.CreateFunction("sqltype_name", (string t) => SqlTypeName(t));
            c.CreateFunction("sqltype_len", (string t) => { var m = Regex.Match(t ?? "", @"char\((\d+)\)", RegexOptions.IgnoreCase); return m.Success ? (long.Parse(m.Groups[1].Value) > 8000 ? -1L : long.Parse(m.Groups[1].Value)) : (long?)null; });
            c.CreateFunction("xml_value", (object x, string ctx, string path, string type) => XmlValue(Str(x), ctx, path, type));
            c.CreateFunction("xml_query", (object x, string ctx, string template) => XmlQuery(Str(x), ctx, template));
            c.CreateFunction("xml_exist", (object x, string ctx, string path) => Null(x) ? null : (object)(Nodes(Str(x), ctx, path)?.Count > 0 ? 1L : 0L));
            e.Exec(CatalogViews);
        }

        static DateTime? Date(object v) => !Null(v) && TypeInfo.TryParseDate(v, out var d) ? d : null;

        /// <summary>
        /// weekday is fixed with Sunday as 1, as under SQL Server's default DATEFIRST 7, and does
        /// not follow SET DATEFIRST.
        /// </summary>
        static long Part(string p, DateTime d) => p switch
        {
            "year" or "yy" or "yyyy" => d.Year, "month" or "mm" or "m" => d.Month, "day" or "dd" or "d" => d.Day,
            "hour" or "hh" => d.Hour, "minute" or "mi" or "n" => d.Minute, "second" or "ss" or "s" => d.Second,
            "weekday" or "dw" => (int)d.DayOfWeek + 1, "dayofyear" or "dy" or "y" => d.DayOfYear, "millisecond" or "ms" => d.Millisecond,
            _ => throw new SqlError("Unknown datepart " + p)
        };

        static DateTime Add(string p, long n, DateTime d) => p switch
        {
            "year" or "yy" or "yyyy" => d.AddYears((int)n), "month" or "mm" or "m" => d.AddMonths((int)n),
            "day" or "dd" or "d" or "dayofyear" or "dy" or "y" or "weekday" or "dw" => d.AddDays(n), "week" or "wk" or "ww" => d.AddDays(7 * n),
            "hour" or "hh" => d.AddHours(n), "minute" or "mi" or "n" => d.AddMinutes(n), "second" or "ss" or "s" => d.AddSeconds(n), "millisecond" or "ms" => d.AddMilliseconds(n),
            _ => throw new SqlError("Unknown datepart " + p)
        };

        /// <summary>
        /// hour, minute and second truncate elapsed time, so 10:59 to 11:01 gives 0 hours where SQL
        /// Server counts the boundary crossed and gives 1, and week divides days by 7 instead of
        /// counting Sundays crossed.
        /// </summary>
        static long Diff(string p, DateTime a, DateTime b) => p switch
        {
            "year" or "yy" or "yyyy" => b.Year - a.Year, "month" or "mm" or "m" => (b.Year - a.Year) * 12 + b.Month - a.Month,
            "day" or "dd" or "d" => (long)(b.Date - a.Date).TotalDays, "week" or "wk" or "ww" => (long)(b.Date - a.Date).TotalDays / 7,
            "hour" or "hh" => (long)(b - a).TotalHours, "minute" or "mi" or "n" => (long)(b - a).TotalMinutes,
            "second" or "ss" or "s" => (long)(b - a).TotalSeconds, "millisecond" or "ms" => (long)(b - a).TotalMilliseconds,
            _ => throw new SqlError("Unknown datepart " + p)
        };

        static object ObjectId(Engine e, string name)
        {
            if (name == null) return null;
            var parts = name.Split('.'); name = parts[^1].Trim('[', ']');
            return Lookup(e, "SELECT rowid FROM sqlite_master WHERE name = $v COLLATE NOCASE AND type IN ('table', 'view', 'index', 'trigger')", name);
        }

        /// <summary>One value of a query on the session's connection; null when needTable does not exist.</summary>
        static object Lookup(Engine e, string sql, object v, string needTable = null)
        {
            using var cmd = e.Conn.CreateCommand();
            if (needTable != null)
            {
                cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $n";
                cmd.Parameters.AddWithValue("$n", needTable);
                if ((long)cmd.ExecuteScalar() == 0) return null;
                cmd.Parameters.Clear();
            }
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$v", v ?? DBNull.Value);
            var r = cmd.ExecuteScalar();
            return r is DBNull ? null : r;
        }

        static string SqlTypeName(string t)
        {
            t = (t ?? "").ToLowerInvariant(); int p = t.IndexOf('(');
            if (p >= 0) t = t.Substring(0, p);
            return t == "integer" ? "int" : t.Replace("_text", "").Trim();
        }

        // xml methods: the context node comes from CROSS APPLY x.nodes(ctx) (empty: the document)
        static string lastXml; static XmlDocument lastDoc;
        static readonly object xmlGate = new object();

        static XmlNodeList Nodes(string xml, string ctx, string path)
        {
            if (xml == null) return null;
            lock (xmlGate)
            {
                if (!ReferenceEquals(xml, lastXml) && xml != lastXml) { lastDoc = new XmlDocument(); lastDoc.LoadXml(xml); lastXml = xml; }
                XmlNode node = lastDoc;
                if (!string.IsNullOrEmpty(ctx)) node = lastDoc.SelectSingleNode(ctx);
                return node?.SelectNodes(path);
            }
        }

        static object XmlValue(string xml, string ctx, string path, string type)
        {
            var nodes = Nodes(xml, ctx, path);
            if (nodes == null || nodes.Count == 0) return null;
            // The first match is taken where SQL Server's value() requires a singleton, and paths
            // are XPath 1.0 through System.Xml, not XQuery.
            string v = nodes[0].InnerText;
            var st = Sql.SqliteType(type.Split('(')[0]);
            if (type.ToLowerInvariant().Contains("date")) return TypeInfo.TryParseDate(v, out var d) ? TypeInfo.Format(d) : null;
            if (st == "INTEGER") return long.TryParse(v, out var l) ? l : null;
            if (st == "REAL") return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : null;
            return v;
        }

        static readonly Regex Embedded = new Regex(@"\{([^}]*)\}");

        static object XmlQuery(string xml, string ctx, string template)
        {
            if (xml == null) return null;
            if (!template.TrimStart().StartsWith("<")) { var ns = Nodes(xml, ctx, template); return ns == null ? null : string.Concat(ns.Cast<XmlNode>().Select(n => n.OuterXml)); }
            var outDoc = new XmlDocument();
            outDoc.LoadXml(Embedded.Replace(template, ""));
            var m = Embedded.Match(template);
            if (m.Success)
            {
                var ns = Nodes(xml, ctx, m.Groups[1].Value.Trim());
                if (ns != null) foreach (XmlNode n in ns) outDoc.DocumentElement.AppendChild(outDoc.ImportNode(n, true));
            }
            return outDoc.DocumentElement.OuterXml;
        }

        const string CatalogViews = @"
CREATE TEMP VIEW IF NOT EXISTS information_schema_columns AS
  SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION,
    p.dflt_value AS COLUMN_DEFAULT, CASE p.""notnull"" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, sqltype_name(p.type) AS DATA_TYPE,
    sqltype_len(p.type) AS CHARACTER_MAXIMUM_LENGTH, NULL AS NUMERIC_PRECISION, NULL AS NUMERIC_SCALE, NULL AS DOMAIN_NAME
  FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite%' AND m.name NOT LIKE '\_\_ct\_%' ESCAPE '\';
CREATE TEMP VIEW IF NOT EXISTS information_schema_tables AS
  SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE
  FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\_\_ct\_%' ESCAPE '\';
CREATE TEMP VIEW IF NOT EXISTS sys_objects AS
  SELECT name COLLATE NOCASE AS name, rowid AS object_id, CASE type WHEN 'view' THEN 'V' WHEN 'index' THEN 'IX' WHEN 'trigger' THEN 'TR' ELSE 'U' END AS type,
    CASE type WHEN 'view' THEN 'VIEW' ELSE 'USER_TABLE' END AS type_desc, 1 AS schema_id FROM main.sqlite_master WHERE name NOT LIKE 'sqlite%';
CREATE TEMP VIEW IF NOT EXISTS sys_tables AS SELECT * FROM sys_objects WHERE type = 'U';
CREATE TEMP VIEW IF NOT EXISTS sys_views AS SELECT * FROM sys_objects WHERE type = 'V';
CREATE TEMP VIEW IF NOT EXISTS sys_indexes AS SELECT name, (SELECT rowid FROM main.sqlite_master t WHERE t.name = i.tbl_name) AS object_id FROM main.sqlite_master i WHERE type = 'index';
CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT name, object_id AS id, type AS xtype, type FROM sys_objects;
CREATE TEMP VIEW IF NOT EXISTS sys_columns AS
  SELECT m.rowid AS object_id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id, CASE p.""notnull"" WHEN 0 THEN 1 ELSE 0 END AS is_nullable
  FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view');
CREATE TEMP VIEW IF NOT EXISTS syscolumns AS SELECT object_id AS id, name, column_id AS colid FROM sys_columns;
CREATE TEMP VIEW IF NOT EXISTS sys_schemas AS SELECT 'dbo' AS name, 1 AS schema_id;
CREATE TEMP TABLE IF NOT EXISTS sys_databases (name TEXT COLLATE NOCASE, database_id INTEGER, recovery_model_desc TEXT, state_desc TEXT, is_change_tracking_on INTEGER);";

        /// <summary>Fills sys.databases from the data folder's files.</summary>
        public static void RefreshDatabases(Engine e)
        {
            e.Exec("DELETE FROM temp.sys_databases");
            using var cmd = e.Conn.CreateCommand();
            // Every database shows recovery SIMPLE, state ONLINE and change tracking off.
            cmd.CommandText = "INSERT INTO temp.sys_databases VALUES ($n, $i, 'SIMPLE', 'ONLINE', 0)";
            var names = new[] { "master" }.Concat(Directory.GetFiles(Program.DataFolder, "*.sqlite").Select(Path.GetFileNameWithoutExtension).Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)));
            int i = 1;
            foreach (var n in names)
            {
                cmd.Parameters.Clear(); cmd.Parameters.AddWithValue("$n", n); cmd.Parameters.AddWithValue("$i", i++);
                cmd.ExecuteNonQuery();
            }
        }
    }

    partial class Engine
    {
        public void PrepareCatalogView(string name)
        {
            if (name == "sys_databases") Functions.RefreshDatabases(this);
        }
    }
}
