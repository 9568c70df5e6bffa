// Stand-in for Microsoft SQL Server: DDL (databases, tables with IDENTITY/defaults/keys, indexes, views) mapped onto SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    partial class Engine
    {
        static string ReadName(List<Tok> s, ref int k)
        {
            string name = s[k++].Text;
            while (k + 1 < s.Count && s[k].IsOp(".")) { k++; if (s[k].IsOp(".")) continue; name = s[k++].Text; }
            return name;
        }

        void Ddl(List<Tok> s)
        {
            int k = 1;
            string head = s[0].Upper, what = k < s.Count ? s[k].Upper : "";
            if (head == "TRUNCATE")
            {   // also restarts the identity, as SQL Server does
                k = 2; var tn = ReadName(s, ref k);
                Exec("DELETE FROM [" + tn + "]");
                if (Scalar("SELECT count(*) FROM sqlite_master WHERE name = 'sqlite_sequence'", s) is long n && n > 0)
                    Exec("DELETE FROM sqlite_sequence WHERE name = '" + tn.Replace("'", "''") + "' COLLATE NOCASE");
                Done(0xC4, -1); return;
            }
            if (head == "EXEC" || head == "EXECUTE") { Execute(s); return; }
            while (what == "UNIQUE" || what == "CLUSTERED" || what == "NONCLUSTERED" || what == "OR") what = s[++k].Upper;
            k++;
            switch (head + " " + what)
            {
                case "CREATE DATABASE":
                    {
                        var db = ReadName(s, ref k);
                        if (File.Exists(FileOf(db)) || db.Equals("master", StringComparison.OrdinalIgnoreCase)) throw new SqlError("Database '" + db + "' already exists. Choose a different database name.", 1801);
                        using (var c = new SqliteConnection("Data Source=" + FileOf(db) + ";Pooling=False")) { c.Open(); using var cmd = c.CreateCommand(); cmd.CommandText = "PRAGMA journal_mode=WAL"; cmd.ExecuteNonQuery(); }
                        break;
                    }
                case "DROP DATABASE":
                    {
                        var db = ReadName(s, ref k);
                        if (db.Equals(Database, StringComparison.OrdinalIgnoreCase)) throw new SqlError("Cannot drop database \"" + db + "\" because it is currently in use.", 3702);
                        SqliteConnection.ClearAllPools();
                        foreach (var f in new[] { "", "-wal", "-shm" }) File.Delete(FileOf(db) + f);
                        break;
                    }
                case "CREATE TABLE": Exec(CreateTable(s, k)); break;
                case "CREATE INDEX":
                    {
                        var ix = ReadName(s, ref k); k++; var tn = ReadName(s, ref k);
                        int c = Sql.Close(s, k);
                        var colList = Sql.SplitCommas(s, k + 1, c).Select(p => Sql.Render(p.Take(1)) + (p.Count > 1 ? " " + p[1].Text : ""));
                        // Only the column list is kept. INCLUDE, WHERE, WITH options and CLUSTERED
                        // are dropped, and SQLite names the index table_index. IF NOT EXISTS lets
                        // a repeated index name pass silently, where SQL Server raises an error.
                        Exec("CREATE " + (s[1].Is("UNIQUE") ? "UNIQUE " : "") + "INDEX IF NOT EXISTS [" + tn + "_" + ix + "] ON [" + tn + "] (" + string.Join(", ", colList) + ")");
                        break;
                    }
                case "CREATE VIEW": case "ALTER VIEW":
                    {
                        var vn = ReadName(s, ref k);
                        while (!s[k].Is("AS")) k++;
                        if (head == "ALTER") Exec("DROP VIEW IF EXISTS [" + vn + "]");
                        Exec("CREATE VIEW [" + vn + "] AS " + Sql.Translate(s.GetRange(k + 1, s.Count - k - 1), this));
                        break;
                    }
                case "DROP TABLE": case "DROP VIEW":
                    {
                        bool ifExists = s[k].Is("IF"); if (ifExists) k += 2;
                        foreach (var part in Sql.SplitCommas(s, k, s.Count))
                        {
                            int p = 0; var tn = ReadName(part, ref p);
                            Exec("DROP " + what + (ifExists ? " IF EXISTS" : "") + " [" + tn + "]");
                            if (what == "TABLE") Exec("DROP TABLE IF EXISTS [" + ChangeTracking.SideTable(tn) + "]");
                        }
                        break;
                    }
                case "DROP INDEX":
                    {
                        var ix = ReadName(s, ref k); string tn = null;
                        if (k < s.Count && s[k].Is("ON")) { k++; tn = ReadName(s, ref k); }
                        else if (s[k - 2].IsOp(".")) tn = s[k - 3].Text;
                        // This always drops with IF EXISTS, so dropping a missing index passes
                        // silently. SQL Server fails unless the statement itself says IF EXISTS.
                        Exec("DROP INDEX IF EXISTS [" + (tn == null ? ix : tn + "_" + ix) + "]");
                        break;
                    }
                case "ALTER TABLE": AlterTable(s, k); break;
                case "ALTER DATABASE": case "CREATE SCHEMA": // recovery model, change tracking retention...: nothing to keep
                    Log.Info("accepted: " + Sql.Render(s));
                    break;
                case "CREATE PROCEDURE": case "CREATE PROC": case "CREATE FUNCTION": case "CREATE TRIGGER":
                case "ALTER PROCEDURE": case "ALTER PROC": case "ALTER FUNCTION": case "ALTER TRIGGER": case "DROP PROCEDURE": case "DROP PROC": case "DROP FUNCTION": case "DROP TRIGGER":
                    // Nothing is stored. A later EXEC of such a procedure fails with 2812 unless
                    // its name starts with sp_, and no such trigger or function ever runs, unlike
                    // in SQL Server.
                    Log.Warn("accepted and ignored: " + Sql.Render(s.Take(6)) + " ...");
                    break;
                default: throw new SqlError("Statement not supported by the stand-in: " + Sql.Render(s), 102);
            }
            Done(0xC1, -1);
        }

        /// <summary>EXEC sp_executesql N'...', N'@a int', @a = 1 runs the statement; other system procedures are accepted and ignored.</summary>
        void Execute(List<Tok> s)
        {
            int k = 1;
            if (k + 2 < s.Count && s[k].Kind == T.Var && s[k + 1].IsOp("=")) k += 2; // EXEC @rc = proc
            var proc = ReadName(s, ref k);
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var args = Sql.SplitCommas(s, k, s.Count);
                var inner = new Dictionary<string, Session.Param>(StringComparer.OrdinalIgnoreCase);
                // The declaration string in args[1] is not read, so each value keeps the type
                // SQLite gives it. OUTPUT parameters are never written back, because the inner
                // variables are dropped when the call ends.
                for (int a = 2; a < args.Count; a++)
                {
                    var arg = args[a];
                    var expr = arg.GetRange(2, arg.Count - 2);
                    var value = Scalar(Sql.Translate(Prepend("SELECT", expr, ""), this), expr);
                    inner["@" + arg[0].Text] = new Session.Param { Name = "@" + arg[0].Text, Value = value ?? DBNull.Value };
                }
                var (outerVars, outerRpc) = (vars, rpc);
                try { vars = inner; rpc = true; var t = Sql.Tokenize(args[0][0].Text); int i = 0; while (i < t.Count) Run(t, ref i, true); }
                finally { vars = outerVars; rpc = outerRpc; }
                return;
            }
            if (!proc.StartsWith("sp_", StringComparison.OrdinalIgnoreCase)) throw new SqlError("Could not find stored procedure '" + proc + "'.", 2812);
            // Other system procedures, such as sp_rename, do nothing here, unlike in SQL Server.
            Log.Warn("accepted and ignored: " + Sql.Render(s));
            Done(0xC1, -1);
        }

        static readonly HashSet<string> ColumnWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "IDENTITY", "PRIMARY", "CONSTRAINT", "NOT", "NULL", "DEFAULT", "COLLATE", "ROWGUIDCOL", "SPARSE", "FILESTREAM", "UNIQUE", "REFERENCES", "CHECK", "FOREIGN" };

        /// <summary>One column definition in SQLite form.</summary>
        string ColumnDef(List<Tok> d, out bool identity, out bool pk)
        {
            identity = pk = false;
            var r = new List<string> { d[0].IsName ? "[" + d[0].Text + "]" : d[0].Text };
            int k = 1;
            if (k < d.Count && d[k].Is("AS")) return r[0] + " AS (" + Sql.Translate(d.GetRange(2, d.Count - 2), this) + ")";
            string type = "";
            if (k < d.Count && !ColumnWords.Contains(d[k].Text))
            {
                k++; while (k < d.Count && d[k].IsOp(".")) k += 2;
                type = d[k - 1].Text;
                if (k < d.Count && d[k].IsOp("(")) { int c = Sql.Close(d, k); type += "(" + string.Join(",", Sql.SplitCommas(d, k + 1, c).Select(p => p[0].Is("max") ? "2147483647" : p[0].Text)) + ")"; k = c + 1; }
            }
            string lower = type.ToLowerInvariant();
            bool text = lower.Contains("char") || lower.StartsWith("sysname") || lower.StartsWith("uniqueidentifier"), date = lower.Contains("date") || lower == "time";
            var rest = new List<string>();
            while (k < d.Count)
            {
                var x = d[k];
                // Seed and increment are skipped. The column counts as SQLite AUTOINCREMENT does,
                // from 1 in steps of 1, whatever IDENTITY(seed, increment) says.
                if (x.Is("IDENTITY")) { identity = true; k++; if (k < d.Count && d[k].IsOp("(")) k = Sql.Close(d, k) + 1; }
                else if (x.Is("PRIMARY")) { pk = true; k += 2; while (k < d.Count && (d[k].Is("CLUSTERED") || d[k].Is("NONCLUSTERED"))) k++; }
                else if (x.Is("CONSTRAINT") || x.Is("COLLATE")) k += 2;
                else if (x.Is("ROWGUIDCOL") || x.Is("SPARSE") || x.Is("FILESTREAM")) k++;
                else if (x.Is("NOT") && k + 1 < d.Count && d[k + 1].Is("FOR")) k += 3;
                else if (x.Is("DEFAULT"))
                {
                    int e = d[k + 1].IsOp("(") ? Sql.Close(d, k + 1) + 1 : k + 2 < d.Count && d[k + 2].IsOp("(") ? Sql.Close(d, k + 2) + 1 : k + 2 + (d[k + 1].IsOp("-") ? 1 : 0);
                    var ex = d.GetRange(k + 1, e - k - 1);
                    while (ex.Count > 2 && ex[0].IsOp("(") && Sql.Close(ex, 0) == ex.Count - 1) ex = ex.GetRange(1, ex.Count - 2);
                    bool number = ex.All(x => x.Kind == T.Num || x.IsOp("-"));  // SQL Server shows ((0)), (getdate()), ('x'); SQLite drops one pair
                    rest.Add("DEFAULT ((" + (number ? "(" : "") + Sql.Translate(ex, this) + (number ? ")" : "") + "))"); k = e;
                }
                else if (x.Is("CHECK") || x.Is("REFERENCES"))
                {
                    int e = k + 1; while (e < d.Count && !(d[e].IsOp("("))) e++;
                    e = Sql.Close(d, e) + 1; while (e < d.Count && (d[e].Is("ON") || d[e].Is("DELETE") || d[e].Is("UPDATE") || d[e].Is("CASCADE") || d[e].Is("NO") || d[e].Is("ACTION") || d[e].Is("SET") || d[e].Is("NULL"))) e++;
                    rest.Add(Sql.Translate(d.GetRange(k, e - k), this)); k = e;
                }
                else { rest.Add(x.ToString()); k++; }
            }
            if (identity) return r[0] + " INTEGER PRIMARY KEY AUTOINCREMENT " + string.Join(" ", rest);
            if (date) type += "_text"; // TEXT affinity: '20240131' stays text and compares as a date through DT
            return r[0] + " " + type + (pk ? " PRIMARY KEY" : "") + " " + string.Join(" ", rest) + (text ? " COLLATE NOCASE" : date ? " COLLATE DT" : "");
        }

        /// <summary>Column list of a PRIMARY KEY / UNIQUE table constraint.</summary>
        static List<string> KeyColumns(List<Tok> d)
        {
            int o = d.FindIndex(x => x.IsOp("("));
            return Sql.SplitCommas(d, o + 1, Sql.Close(d, o)).Select(p => p[0].Text).ToList();
        }

        string CreateTable(List<Tok> s, int k)
        {
            var name = ReadName(s, ref k);
            int c = Sql.Close(s, k);
            var defs = Sql.SplitCommas(s, k + 1, c);
            var cols = new List<string>(); var constraints = new List<string>();
            string identityCol = null; List<string> pkCols = null;
            foreach (var d0 in defs)
            {
                var d = d0;
                if (d.Count == 0) continue;
                if (d[0].Is("CONSTRAINT")) d = d.GetRange(2, d.Count - 2);
                if (d[0].Is("PRIMARY")) { pkCols = KeyColumns(d); continue; }
                if (d[0].Is("UNIQUE")) { constraints.Add("UNIQUE (" + string.Join(", ", KeyColumns(d).Select(x => "[" + x + "]")) + ")"); continue; }
                if (d[0].Is("FOREIGN") || d[0].Is("CHECK")) { constraints.Add(Sql.Translate(d, this)); continue; }
                // Inline INDEX definitions are dropped, where SQL Server would create them.
                if (d[0].Is("INDEX")) continue;
                var def = ColumnDef(d, out bool identity, out bool pk);
                if (identity) identityCol = d[0].Text;
                if (pk) pkCols = new List<string> { d[0].Text };
                cols.Add(def);
            }
            if (identityCol != null)
            {
                if (pkCols != null && !(pkCols.Count == 1 && pkCols[0].Equals(identityCol, StringComparison.OrdinalIgnoreCase)))
                {   // SQLite counts only the rowid: the identity column becomes it, the declared key stays unique
                    constraints.Insert(0, "UNIQUE (" + string.Join(", ", pkCols.Select(x => "[" + x + "]")) + ")");
                    for (int i = 0; i < cols.Count; i++) if (!cols[i].Contains("AUTOINCREMENT")) cols[i] = cols[i].Replace(" PRIMARY KEY ", " ");
                }
            }
            else if (pkCols != null && !cols.Any(x => x.Contains(" PRIMARY KEY ")))
                constraints.Insert(0, "PRIMARY KEY (" + string.Join(", ", pkCols.Select(x => "[" + x + "]")) + ")");
            return "CREATE TABLE [" + name + "] (" + string.Join(", ", cols.Concat(constraints)) + ")";
        }

        /// <summary>ALTER TABLE t ADD CONSTRAINT n DEFAULT x FOR col: SQLite cannot alter a column, so its CREATE TABLE text is edited.</summary>
        void AddDefault(string table, string column, List<Tok> dflt)
        {
            var def = ColumnDef(new List<Tok> { new Tok(T.Quoted, column) }.Concat(dflt).ToList(), out _, out _);
            def = def.Substring(def.IndexOf("DEFAULT")).Replace(" COLLATE NOCASE", "");
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = $t COLLATE NOCASE";
            cmd.Parameters.AddWithValue("$t", table);
            var sql = cmd.ExecuteScalar() as string ?? throw new SqlError("Invalid object name '" + table + "'.", 208);
            var m = System.Text.RegularExpressions.Regex.Match(sql, @"\[" + System.Text.RegularExpressions.Regex.Escape(column) + @"\] [^ ,]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // A column that already has a default keeps it, with only a warning. SQL Server
            // rejects a second default constraint with an error.
            if (!m.Success || sql.Substring(m.Index).Split(',')[0].Contains("DEFAULT")) { Log.Warn("default not added to " + table + "." + column); return; }
            sql = sql.Insert(m.Index + m.Length, " " + def);
            cmd.CommandText = "PRAGMA schema_version"; cmd.Parameters.Clear();
            long version = (long)cmd.ExecuteScalar();
            cmd.CommandText = "PRAGMA writable_schema = ON; UPDATE sqlite_master SET sql = $s WHERE type = 'table' AND name = $t COLLATE NOCASE; PRAGMA schema_version = " + (version + 1) + "; PRAGMA writable_schema = OFF;";
            cmd.Parameters.AddWithValue("$s", sql); cmd.Parameters.AddWithValue("$t", table);
            cmd.ExecuteNonQuery();
            if (TranCount == 0) Use(Database, out _);
        }

        void AlterTable(List<Tok> s, int k)
        {
            var tn = ReadName(s, ref k);
            while (k < s.Count && (s[k].Is("WITH") || s[k].Is("NOCHECK"))) k++;
            string verb = k < s.Count ? s[k].Upper : "";
            switch (verb)
            {
                case "ADD":
                    foreach (var d in Sql.SplitCommas(s, k + 1, s.Count))
                    {
                        if (d.Count == 0) continue;
                        if (d[0].Is("COLUMN")) d.RemoveAt(0);
                        int dflt = d.FindIndex(x => x.Is("DEFAULT"));
                        if (dflt >= 0 && d[^2].Is("FOR") && (d[0].Is("CONSTRAINT") || d[0].Is("DEFAULT"))) { AddDefault(tn, d[^1].Text, d.GetRange(dflt, d.Count - 2 - dflt)); continue; }
                        // CHECK, FOREIGN KEY, UNIQUE and PRIMARY KEY constraints added this way
                        // are ignored, so SQLite never enforces them, unlike SQL Server.
                        if (ColumnWords.Contains(d[0].Text) && d[0].Kind == T.Word) { Log.Warn("ignored constraint: ALTER TABLE " + tn + " ADD " + Sql.Render(d)); continue; }
                        Exec("ALTER TABLE [" + tn + "] ADD COLUMN " + ColumnDef(d, out _, out _));
                    }
                    break;
                case "DROP":
                    if (s[k + 1].Is("COLUMN"))
                        foreach (var d in Sql.SplitCommas(s, k + 2, s.Count)) { Exec("ALTER TABLE [" + tn + "] DROP COLUMN [" + d[d.Count - 1].Text + "]"); }
                    else Log.Warn("ignored: " + Sql.Render(s));
                    break;
                case "ENABLE":
                    if (s[k + 1].Is("CHANGE_TRACKING")) ChangeTracking.Enable(this, tn); break;
                case "DISABLE":
                    if (s[k + 1].Is("CHANGE_TRACKING")) ChangeTracking.Disable(this, tn); break;
                // ALTER COLUMN and other verbs leave the table unchanged, where SQL Server would
                // change it.
                default:
                    Log.Warn("ignored: " + Sql.Render(s)); break;
            }
        }
    }
}
