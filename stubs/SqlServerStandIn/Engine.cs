// Stand-in for Microsoft SQL Server: runs T-SQL batches of one session on its database's SQLite file
// (control flow, variables, SET options, transactions, DDL and result sets).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Param = SqlServerStandIn.Session.Param;

namespace SqlServerStandIn
{
    partial class Engine : IDisposable
    {
        public string Database;
        public SqliteConnection Conn;
        bool fmtOnly, browse, noCount;
        public int TranCount;
        long tranId;
        public byte[] CtContext;
        Dictionary<string, Param> vars;
        TdsWriter w;
        bool rpc;
        readonly Dictionary<string, Dictionary<string, string>> declTypes = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        class ReturnSignal : Exception { }

        /// <summary>The SQLite file of a database; names are case-insensitive, the file keeps the case it was created with.</summary>
        public static string FileOf(string db) =>
            Directory.GetFiles(Program.DataFolder, "*.sqlite").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(db, StringComparison.OrdinalIgnoreCase))
            ?? Path.Combine(Program.DataFolder, db + ".sqlite");

        public bool Use(string db, out string error)
        {
            error = null;
            db = db.Trim('[', ']');
            if (!db.Equals("master", StringComparison.OrdinalIgnoreCase) && !File.Exists(FileOf(db))) { error = "Database '" + db + "' does not exist."; return false; }
            // Changing the database rolls back an open transaction, while SQL Server keeps the
            // transaction across USE.
            if (TranCount > 0) Exec("ROLLBACK");
            TranCount = 0;
            Conn?.Dispose();
            Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileOf(db), Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false }.ToString());
            Conn.Open();
            Exec("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=60000;");
            Functions.Register(this);
            Database = db;
            declTypes.Clear();
            return true;
        }

        public void Reset(string db, bool endTransaction)
        {
            if (TranCount > 0 && endTransaction) { Exec("ROLLBACK"); TranCount = 0; }
            fmtOnly = browse = noCount = false; CtContext = null;
            if (!db.Equals(Database, StringComparison.OrdinalIgnoreCase)) Use(db, out _);
        }

        public void Dispose() { try { if (TranCount > 0) Exec("ROLLBACK"); } catch { } Conn?.Dispose(); }

        public void Exec(string sql) { lastSqlite = sql; using var c = Conn.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

        byte[] TranDescriptor() => BitConverter.GetBytes(tranId);

        public string Begin(TdsWriter w)
        {
            // BEGIN IMMEDIATE takes SQLite's write lock at once, so a second session's BEGIN TRAN
            // waits up to the busy timeout. SQL Server takes no lock until data is touched.
            if (TranCount++ == 0) { Exec("BEGIN IMMEDIATE"); tranId++; w.EnvChangeBin(8, TranDescriptor(), new byte[0]); }
            return null;
        }

        public string Commit(TdsWriter w)
        {
            if (TranCount == 0) return "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.";
            if (--TranCount == 0) { Exec("COMMIT"); w.EnvChangeBin(9, new byte[0], TranDescriptor()); }
            return null;
        }

        public string Rollback(TdsWriter w)
        {
            if (TranCount == 0) return "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.";
            TranCount = 0; Exec("ROLLBACK"); w.EnvChangeBin(10, new byte[0], TranDescriptor());
            return null;
        }

        /// <summary>Runs a batch (or the statement of sp_executesql) and writes its tokens; a failing statement ends the batch with ERROR.</summary>
        public void RunBatch(string sql, Dictionary<string, Param> v, TdsWriter writer, bool isRpc)
        {
            vars = v; w = writer; rpc = isRpc; lastSqlite = null;
            Log.Info((isRpc ? "rpc: " : "batch: ") + sql);
            var saved = (fmtOnly, browse, noCount); // SET inside sp_executesql ends with it
            try
            {
                var t = Sql.Tokenize(sql);
                int i = 0;
                while (i < t.Count) Run(t, ref i, true);
            }
            catch (ReturnSignal) { }
            catch (Exception e)
            {
                // Any error ends the whole batch at severity 16 and leaves an open transaction
                // open. In SQL Server many errors, such as a duplicate key, end only the failing
                // statement, and the batch goes on.
                var msg = e.Message; int number = e is SqlError ce ? ce.Number : 50000;
                if (e is SqliteException) (msg, number) = SqlServerMessage(msg);
                Log.Error(msg + "\n  in: " + sql.Trim() + (lastSqlite != null ? "\n  sqlite: " + lastSqlite : ""));
                w.Message(true, number, 16, msg);
                if (!rpc) w.Done(0xFD, 2, 0); else w.Done(0xFF, 2 | 1, 0);
                lastSqlite = null;
                return;
            }
            finally { if (isRpc) (fmtOnly, browse, noCount) = saved; }
            lastSqlite = null;
            if (!rpc) w.Done(0xFD, 0, 0);
        }

        string lastSqlite;
        public readonly Dictionary<string, string> TypeHints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>SQLite's message in SQL Server's words (number and text) where the callers may look at them.</summary>
        static (string, int) SqlServerMessage(string m)
        {
            var x = System.Text.RegularExpressions.Regex.Match(m, @"^SQLite Error \d+: '(.*)'\.?$", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (x.Success) m = x.Groups[1].Value;
            if (m.StartsWith("no such table: ")) return ("Invalid object name '" + m.Substring(15) + "'.", 208);
            if (m.StartsWith("no such column: ")) return ("Invalid column name '" + m.Substring(16) + "'.", 207);
            if (m.StartsWith("UNIQUE constraint failed: ")) return ("Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + m.Substring(26) + ").", 2627);
            if (m.StartsWith("NOT NULL constraint failed: ")) return ("Cannot insert the value NULL into column '" + m.Substring(28) + "'; column does not allow nulls.", 515);
            return (m, 50000);
        }

        static readonly HashSet<string> AlwaysStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "DECLARE", "PRINT", "USE", "IF", "RETURN", "EXEC", "EXECUTE", "TRUNCATE", "COMMIT", "ROLLBACK", "BEGIN", "CREATE", "ALTER", "GO", "RAISERROR", "WHILE" };

        /// <summary>Index after the simple statement starting at i (T-SQL needs no semicolons: the next statement keyword ends it).</summary>
        static int StmtEnd(List<Tok> t, int i)
        {
            string head = t[i].Upper;
            int d = 0, cases = 0; bool seenSet = false, seenSelect = head == "SELECT", seenValues = false;
            for (int j = i + 1; j < t.Count; j++)
            {
                var x = t[j]; var prev = t[j - 1];
                if (x.IsOp("(")) { d++; continue; }
                if (x.IsOp(")")) { d--; continue; }
                if (d > 0) continue;
                if (x.IsOp(";")) return j;
                if (x.Kind != T.Word) continue;
                switch (x.Upper)
                {
                    case "CASE": cases++; continue;
                    case "END": if (cases > 0) { cases--; continue; } return j;
                    case "ELSE": if (cases > 0) continue; return j;
                    case "VALUES": seenValues = true; continue;
                    case "SELECT":
                        if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS") && (head == "CREATE" || head == "ALTER")) continue;
                        if ((head == "INSERT" || head == "WITH") && !seenSelect && !seenValues) { seenSelect = true; continue; }
                        return j;
                    case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                        if (prev.Is("ON") || prev.IsOp(",") || prev.Is("FOR") || prev.Is("AFTER") || prev.Is("OF")) continue;
                        return j;
                    case "SET":
                        if (head == "UPDATE" && !seenSet) { seenSet = true; continue; }
                        if (head == "ALTER" || prev.Is("DELETE") || prev.Is("UPDATE")) continue;
                        return j;
                    case "DROP": if (head == "ALTER") continue; return j;
                    case "WITH": if (j + 1 < t.Count && t[j + 1].Is("CHANGE_TRACKING_CONTEXT")) return j; continue;
                    case "IF": if (prev.Is("TABLE") || prev.Is("VIEW") || prev.Is("INDEX") || prev.Is("PROCEDURE") || prev.Is("PROC") || prev.Is("FUNCTION") || prev.Is("TRIGGER") || prev.Is("COLUMN") || prev.Is("CONSTRAINT") || prev.Is("DATABASE")) continue; return j;
                    default: if (AlwaysStart.Contains(x.Text) && !(x.Is("BEGIN") && head == "CREATE")) return j; continue;
                }
            }
            return t.Count;
        }

        /// <summary>Index after the whole statement at i, blocks and IF/ELSE included.</summary>
        static int Extent(List<Tok> t, int i)
        {
            if (t[i].IsOp(";")) return i + 1;
            if (t[i].Is("WITH") && i + 1 < t.Count && t[i + 1].Is("CHANGE_TRACKING_CONTEXT")) { int c = Sql.Close(t, i + 2) + 1; return c < t.Count ? Extent(t, c) : c; }
            if (t[i].Is("BEGIN") && !IsTranWord(t, i + 1))
            {
                int j = i + 1;
                while (j < t.Count && !t[j].Is("END")) j = Extent(t, j);
                j++;
                if (j < t.Count && (t[j].Is("TRY") || t[j].Is("TRAN"))) j++;
                return j;
            }
            if (t[i].Is("IF"))
            {
                int j = CondEnd(t, i + 1);
                j = Extent(t, j);
                while (j < t.Count && t[j].IsOp(";")) j++;
                if (j < t.Count && t[j].Is("ELSE")) j = Extent(t, j + 1);
                return j;
            }
            return StmtEnd(t, i);
        }

        static bool IsTranWord(List<Tok> t, int i) => i < t.Count && (t[i].Is("TRAN") || t[i].Is("TRANSACTION") || t[i].Is("DISTRIBUTED"));

        /// <summary>End of an IF condition: the first top-level token that starts a statement.</summary>
        static int CondEnd(List<Tok> t, int i)
        {
            int d = 0;
            for (int j = i; j < t.Count; j++)
            {
                if (t[j].IsOp("(")) d++; else if (t[j].IsOp(")")) d--;
                else if (d == 0 && t[j].Kind == T.Word && (AlwaysStart.Contains(t[j].Text) || t[j].Is("SELECT") || t[j].Is("INSERT") || t[j].Is("UPDATE") || t[j].Is("DELETE") || t[j].Is("SET") || t[j].Is("DROP")))
                    return j;
            }
            throw new SqlError("Incorrect syntax near the end of the IF condition.", 102);
        }

        void Run(List<Tok> t, ref int i, bool exec)
        {
            if (t[i].IsOp(";")) { i++; return; }
            if (!exec) { i = Extent(t, i); return; }
            if (t[i].Is("IF"))
            {
                int ce = CondEnd(t, i + 1);
                bool cond = Convert.ToInt64(Scalar(Sql.Translate(Prepend("SELECT CASE WHEN", t.GetRange(i + 1, ce - i - 1), "THEN 1 ELSE 0 END"), this), t.GetRange(i + 1, ce - i - 1))) == 1;
                i = ce;
                Run(t, ref i, cond);
                while (i < t.Count && t[i].IsOp(";")) i++;
                if (i < t.Count && t[i].Is("ELSE")) { i++; Run(t, ref i, !cond); }
                return;
            }
            if (t[i].Is("BEGIN") && !IsTranWord(t, i + 1))
            {
                bool isTry = i + 1 < t.Count && t[i + 1].Is("TRY");
                i += isTry ? 2 : 1;
                while (i < t.Count && !t[i].Is("END")) Run(t, ref i, true);
                i++;
                if (isTry && i < t.Count && t[i].Is("TRY")) i++;
                // The CATCH block is only skipped over. An error inside BEGIN TRY leaves Run as an
                // exception and ends the batch, where SQL Server would run the CATCH block.
                if (isTry && i + 1 < t.Count && t[i].Is("BEGIN") && t[i + 1].Is("CATCH")) { i = Extent(t, i); if (i < t.Count && t[i].Is("CATCH")) i++; }
                return;
            }
            if (t[i].Is("WITH") && i + 1 < t.Count && t[i + 1].Is("CHANGE_TRACKING_CONTEXT"))
            {   // the context goes with the next statement into the change-tracking side tables
                int c = Sql.Close(t, i + 2);
                var ctx = Scalar(Sql.Translate(Prepend("SELECT", t.GetRange(i + 3, c - i - 3), ""), this), t.GetRange(i + 3, c - i - 3));
                CtContext = ctx as byte[] ?? (ctx is string cs ? System.Text.Encoding.UTF8.GetBytes(cs) : null);
                i = c + 1;
                try { if (i < t.Count) Run(t, ref i, true); } finally { CtContext = null; }
                return;
            }
            int e = StmtEnd(t, i);
            var s = t.GetRange(i, e - i);
            i = e;
            TypeHints.Clear();
            Simple(s);
        }

        static List<Tok> Prepend(string before, List<Tok> mid, string after)
        {
            var r = Sql.Tokenize(before); r.AddRange(mid); r.AddRange(Sql.Tokenize(after)); return r;
        }

        void Simple(List<Tok> s)
        {
            var head = s[0].Upper;
            Tok At(int k) => k < s.Count ? s[k] : new Tok(T.Op, "");
            switch (head)
            {
                case "BEGIN":
                    Begin(w); Done(0xC1, -1); return;
                case "COMMIT":
                    { var err = Commit(w); if (err != null) throw new SqlError(err, 3902); Done(0xC1, -1); return; }
                case "ROLLBACK":
                    { var err = Rollback(w); if (err != null) throw new SqlError(err, 3903); Done(0xC1, -1); return; }
                case "SET":
                    if (At(1).Kind == T.Var)
                    {
                        var expr = s.GetRange(3, s.Count - 3);
                        if (At(2).Text != "=") expr = Prepend(At(1).ToString() + " " + At(2).Text[0], Sql.Tokenize("(" + Sql.Render(expr) + ")"), "");
                        Assign(At(1).Text, Scalar(Sql.Translate(Prepend("SELECT", expr, ""), this), expr));
                    }
                    else
                    {
                        bool on = s[^1].Is("ON");
                        // Other SET options, such as XACT_ABORT, ANSI_NULLS or TRANSACTION
                        // ISOLATION LEVEL, are accepted and have no effect.
                        switch (At(1).Upper) { case "NOCOUNT": noCount = on; break; case "FMTONLY": fmtOnly = on; break; case "NO_BROWSETABLE": browse = on; break; }
                    }
                    return;
                case "DECLARE":
                    foreach (var part in Sql.SplitCommas(s, 1, s.Count))
                    {
                        int eq = part.FindIndex(x => x.IsOp("="));
                        var p = new Param { Name = "@" + part[0].Text, Value = DBNull.Value, Type = DeclaredType(Sql.Render(part.GetRange(1, (eq < 0 ? part.Count : eq) - 1))) };
                        vars[p.Name] = p;
                        if (eq > 0) Assign(part[0].Text, Scalar(Sql.Translate(Prepend("SELECT", part.GetRange(eq + 1, part.Count - eq - 1), ""), this), part));
                    }
                    return;
                case "USE":
                    if (!Use(At(1).Text, out var e)) throw new SqlError(e, 911);
                    w.EnvChange(1, Database, Database); return;
                case "PRINT":
                    w.Message(false, 0, 0, Convert.ToString(Scalar(Sql.Translate(Prepend("SELECT", s.GetRange(1, s.Count - 1), ""), this), s))); return;
                case "RAISERROR":
                    // Severity, state and format arguments are not used. The first argument is
                    // raised as a batch-ending error even at a severity SQL Server would send as
                    // an informational message, and placeholders such as %d stay unfilled.
                    throw new SqlError(Convert.ToString(Scalar(Sql.Translate(Prepend("SELECT", Sql.SplitCommas(s, 2, s.Count - 1)[0], ""), this), s)));
                case "RETURN":
                    // Only RunBatch catches this, so RETURN inside sp_executesql also ends the
                    // calling batch. In SQL Server it leaves only the dynamic statement.
                    throw new ReturnSignal();
                case "GO":
                    return;
                case "SELECT":
                    if (At(1).Kind == T.Var && At(2).IsOp("=")) { SelectAssign(s); return; }
                    break;
                case "CREATE": case "ALTER": case "DROP": case "TRUNCATE": case "EXEC": case "EXECUTE":
                    Ddl(s); declTypes.Clear(); return;
            }
            Query(s, Sql.Translate(s, this));
        }

        /// <summary>SELECT @a = x, @b = y FROM ...: the last row's values go into the variables.</summary>
        void SelectAssign(List<Tok> s)
        {
            int d = 0, end = s.Count;
            for (int k = 1; k < s.Count; k++)
            {
                if (s[k].IsOp("(")) d++; else if (s[k].IsOp(")")) d--;
                else if (d == 0 && (s[k].Is("FROM") || s[k].Is("WHERE") || s[k].Is("ORDER") || s[k].Is("GROUP"))) { end = k; break; }
            }
            var items = Sql.SplitCommas(s, 1, end);
            var q = new List<Tok> { new Tok(T.Word, "SELECT") };
            foreach (var it in items) { if (q.Count > 1) q.Add(new Tok(T.Op, ",")); q.AddRange(it.Skip(2)); }
            q.AddRange(s.Skip(end));
            using var cmd = Command(Sql.Translate(q, this), s);
            using var rd = cmd.ExecuteReader();
            while (rd.Read())
                for (int k = 0; k < items.Count; k++) Assign(items[k][0].Text, rd.GetValue(k));
            Done(0xC1, -1);
        }

        void Assign(string name, object value)
        {
            if (!vars.TryGetValue("@" + name, out var p)) throw new SqlError("Must declare the scalar variable \"@" + name + "\".", 137);
            p.Value = Coerce(value, p.Type);
        }

        /// <summary>Converts a SQLite value into the form stored for a T-SQL type.</summary>
        static object Coerce(object v, TypeInfo type)
        {
            if (v == null || v is DBNull || type == null) return v ?? DBNull.Value;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                switch (type.Kind)
                {
                    case Kind.Int: case Kind.Bit: return v is string s ? long.Parse(s, inv) : Convert.ToInt64(v, inv);
                    // Decimal and money values become double here, so they lose the exact
                    // arithmetic SQL Server keeps for them.
                    case Kind.Float: case Kind.Decimal: case Kind.Money: return v is string s2 ? double.Parse(s2, inv) : Convert.ToDouble(v, inv);
                    case Kind.Text: case Kind.AnsiText: case Kind.Xml: case Kind.Guid: return TypeInfo.ToText(v);
                }
            }
            catch (FormatException) { throw new SqlError("Conversion failed when converting the value '" + v + "'.", 245); }
            return v;
        }

        /// <summary>The TDS type of a T-SQL type name such as nvarchar(50), int, decimal(18,2).</summary>
        public static TypeInfo DeclaredType(string decl)
        {
            decl = decl.Trim().ToLowerInvariant().Replace(" ", "");
            var name = decl.Split('(')[0].Trim('[', ']').Replace("_text", "");
            var args = decl.Contains('(') ? decl.Substring(decl.IndexOf('(') + 1).TrimEnd(')').Split(',') : new string[0];
            int Arg(int k, int def) => k < args.Length && int.TryParse(args[k], out int v) ? v : (k < args.Length && args[k] == "max" ? -1 : def);
            switch (name)
            {
                case "int": case "integer": return TypeInfo.Int(4);
                case "bigint": return TypeInfo.Int(8);
                case "smallint": return TypeInfo.Int(2);
                case "tinyint": return TypeInfo.Int(1);
                case "bit": case "boolean": return TypeInfo.Bit();
                case "float": case "real": case "double": return TypeInfo.Float();
                case "decimal": case "numeric": return TypeInfo.Decimal(Math.Min(38, Arg(0, 18)), Arg(1, 0));
                case "money": return TypeInfo.Decimal(19, 4);
                case "smallmoney": return TypeInfo.Decimal(10, 4);
                // All date and time types share one TDS type here, while SQL Server keeps date,
                // time, datetime2 and datetimeoffset distinct.
                case "datetime": case "datetime2": case "smalldatetime": case "date": case "datetimeoffset": case "time": return TypeInfo.DateTime();
                case "uniqueidentifier": return TypeInfo.Guid();
                case "varbinary": case "binary": return TypeInfo.VarBinary(Arg(0, 1));
                case "image": case "blob": case "timestamp": case "rowversion": return TypeInfo.VarBinary(-1);
                case "nvarchar": case "varchar": case "nchar": case "char": case "sysname": return TypeInfo.NVarChar(name == "sysname" ? 128 : Arg(0, 1));
                default: return TypeInfo.NVarChar(-1); // text, ntext, xml, sql_variant ...
            }
        }

        public SqliteCommand Command(string sql, List<Tok> src)
        {
            lastSqlite = sql;
            Log.Info("sqlite: " + sql);
            var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var name in src.Where(x => x.Kind == T.Var).Select(x => x.Text.ToLowerInvariant()).Distinct())
            {
                if (!vars.TryGetValue("@" + name, out var p)) throw new SqlError("Must declare the scalar variable \"@" + name + "\".", 137);
                cmd.Parameters.AddWithValue("@" + name, p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        object Scalar(string sql, List<Tok> src)
        {
            using var cmd = Command(sql, src);
            return cmd.ExecuteScalar();
        }

        void Done(int curCmd, long count)
        {
            int status = 1 | (count >= 0 && !noCount ? 0x10 : 0);
            w.Done(rpc ? 0xFF : 0xFD, status, Math.Max(0, count), curCmd);
        }

        /// <summary>Runs one translated statement; a result set goes out as COLMETADATA/ROW tokens.</summary>
        void Query(List<Tok> src, string sql)
        {
            bool write = !src[0].Is("SELECT") && !src[0].Is("WITH");
            if (fmtOnly && write) { Done(0xC1, -1); return; }
            using var cmd = Command(sql, src);
            using var rd = cmd.ExecuteReader();
            if (rd.FieldCount == 0)
            {
                Done(src[0].Is("INSERT") ? 0xC3 : src[0].Is("DELETE") ? 0xC4 : 0xC5, write ? rd.RecordsAffected : -1);
                return;
            }
            var rows = new List<object[]>();
            while (rd.Read())
            {
                var row = new object[rd.FieldCount]; rd.GetValues(row); rows.Add(row);
                if (fmtOnly) break;
            }
            SendResult(rd, rows);
            if (fmtOnly) rows.Clear();
            foreach (var row in rows)
            {
                w.U8(0xD1);
                for (int k = 0; k < row.Length; k++) cols[k].Type.WriteValue(w, row[k]);
            }
            Done(0xC1, rows.Count);
        }

        class Col { public string Name, BaseTable, BaseColumn; public TypeInfo Type; public bool Key, Identity, Nullable = true; }
        List<Col> cols;

        void SendResult(SqliteDataReader rd, List<object[]> rows)
        {
            cols = new List<Col>();
            DataTable schema = null;
            try { schema = rd.GetSchemaTable(); } catch (Exception e) { Log.Info("schema: " + e.Message); }
            for (int k = 0; k < rd.FieldCount; k++)
            {
                var c = new Col { Name = rd.GetName(k) };
                if (schema != null)
                {
                    var r = schema.Rows[k];
                    c.BaseTable = r["BaseTableName"] as string; c.BaseColumn = r["BaseColumnName"] as string;
                    if (string.IsNullOrEmpty(c.BaseTable) || r["BaseSchemaName"] as string == "temp") c.BaseTable = c.BaseColumn = null;
                    if (c.BaseTable != null && !c.BaseTable.StartsWith("__ct_"))
                    {
                        c.Key = r["IsKey"] is bool b1 && b1; c.Identity = r["IsAutoIncrement"] is bool b2 && b2;
                        c.Nullable = !(r["AllowDBNull"] is bool b3) || b3;
                    }
                }
                string decl = c.BaseTable != null ? DeclType(c.BaseTable, c.BaseColumn) : TypeHints.GetValueOrDefault(c.Name);
                if (c.BaseTable != null && c.BaseTable.StartsWith("__ct_")) c.BaseTable = c.BaseColumn = null;
                c.Type = decl != null ? DeclaredType(decl) : Infer(rows, k);
                if (!c.Nullable && rows.Any(r => r[k] is DBNull)) c.Nullable = true;
                if (!c.Nullable) c.Type = c.Type.Fixed();
                cols.Add(c);
            }
            w.U8(0x81); w.U16(cols.Count);
            foreach (var c in cols)
            {
                w.I32(0);
                w.U16((c.Nullable ? 1 : 0) | (c.Identity ? 0x10 : c.BaseTable != null ? 0x08 : 0));
                c.Type.Write(w);
                w.BVarChar(c.Name);
            }
            if (!browse) return;
            var tables = cols.Where(c => c.BaseTable != null).Select(c => c.BaseTable).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            w.Token(0xA4, x => { foreach (var tb in tables) { x.U8(1); x.USVarChar(tb); } });
            w.Token(0xA5, x =>
            {
                for (int k = 0; k < cols.Count; k++)
                {
                    var c = cols[k];
                    bool diff = c.BaseColumn != null && c.BaseColumn != c.Name;
                    x.U8(k + 1);
                    x.U8(c.BaseTable == null ? 0 : tables.FindIndex(tb => tb.Equals(c.BaseTable, StringComparison.OrdinalIgnoreCase)) + 1);
                    x.U8((c.BaseTable == null ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (diff ? 0x20 : 0));
                    if (diff) x.BVarChar(c.BaseColumn);
                }
            });
        }

        string DeclType(string table, string column)
        {
            if (!declTypes.TryGetValue(table, out var m))
            {
                m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using var cmd = Conn.CreateCommand();
                cmd.CommandText = "SELECT name, type FROM pragma_table_info($t)";
                cmd.Parameters.AddWithValue("$t", table);
                using var rd = cmd.ExecuteReader();
                while (rd.Read()) m[rd.GetString(0)] = rd.GetString(1);
                declTypes[table] = m;
            }
            return m.TryGetValue(column, out var d) && d != "" ? d : null;
        }

        static readonly System.Text.RegularExpressions.Regex IsoDate = new System.Text.RegularExpressions.Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d{1,3})?$");

        /// <summary>Type of an expression column, from its values (SQLite keeps no declared type for it).</summary>
        static TypeInfo Infer(List<object[]> rows, int k)
        {
            var values = rows.Select(r => r[k]).Where(v => !(v is DBNull)).ToList();
            // Types come from the values, not from the expression. A column with no non-null
            // values gives nvarchar(max), and integers outside the int range turn the column into
            // bigint, whereas SQL Server fixes the type from the expression alone.
            if (values.Count == 0) return TypeInfo.NVarChar(-1);
            if (values.All(v => v is long)) return values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? TypeInfo.Int(4) : TypeInfo.Int(8);
            if (values.All(v => v is long || v is double)) return TypeInfo.Float();
            if (values.All(v => v is byte[])) return TypeInfo.VarBinary(-1);
            if (values.All(v => v is string s && IsoDate.IsMatch(s))) return TypeInfo.DateTime();
            return TypeInfo.NVarChar(-1);
        }
    }
}
