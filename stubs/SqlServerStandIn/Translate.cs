// Stand-in for Microsoft SQL Server: T-SQL tokens and their translation into SQLite's dialect
// (only the forms that the project's callers send).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    enum T { Word, Quoted, Str, Num, Var, SysVar, Op, Hex }

    class Tok
    {
        public T Kind; public string Text;
        public Tok(T k, string t) { Kind = k; Text = t; }
        /// <summary>True for a plain word (or [quoted] name) equal to w, case-insensitive.</summary>
        public bool Is(string w) => (Kind == T.Word) && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Kind == T.Word || Kind == T.Quoted;
        public bool IsOp(string o) => Kind == T.Op && Text == o;
        public string Upper => Text.ToUpperInvariant();
        public override string ToString() => Kind switch
        {
            T.Quoted => "[" + Text + "]",
            T.Str => "'" + Text.Replace("'", "''") + "'",
            T.Var => "@" + Text.ToLowerInvariant(),
            T.Hex => "X'" + (Text.Length % 2 == 1 ? "0" : "") + Text + "'",
            _ => Text
        };
    }

    static class Sql
    {
        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                    r.Add(new Tok(T.Str, sb.ToString())); continue;
                }
                if (c == '[' || c == '"')
                {
                    // A bracketed name ends at the first ], so T-SQL's doubled ]] escape for a ]
                    // inside the name is not understood.
                    char close = c == '[' ? ']' : '"'; int e = s.IndexOf(close, i + 1); if (e < 0) e = n;
                    r.Add(new Tok(T.Quoted, s.Substring(i + 1, e - i - 1))); i = e + 1; continue;
                }
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    int st = i + 2; i = st; while (i < n && Uri.IsHexDigit(s[i])) i++;
                    r.Add(new Tok(T.Hex, s.Substring(st, i - st))); continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i; while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(T.Num, s.Substring(st, i - st))); continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int st = i; bool sys = c == '@' && i + 1 < n && s[i + 1] == '@';
                    i += c == '@' ? (sys ? 2 : 1) : 0;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                    var w = s.Substring(st, i - st);
                    r.Add(c != '@' ? new Tok(T.Word, w) : sys ? new Tok(T.SysVar, w.Substring(2)) : new Tok(T.Var, w.Substring(1)));
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||" || two == "+=" || two == "-=") { r.Add(new Tok(T.Op, two)); i += 2; continue; }
                r.Add(new Tok(T.Op, c.ToString())); i++;
            }
            return r;
        }

        public static string Render(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder(); Tok prev = null, before = null;
            foreach (var t in toks)
            {
                bool glue = prev != null && (t.IsOp(".") || prev.IsOp(".") || t.IsOp(",") || t.IsOp(")") || prev.IsOp("(") || (t.IsOp("(") && prev.Kind == T.Word)
                    || prev.IsOp("-") && t.Kind == T.Num && (before == null || before.Kind == T.Op && !before.IsOp(")")));
                before = prev;
                if (prev != null && !glue) sb.Append(' ');
                sb.Append(t); prev = t;
            }
            return sb.ToString();
        }

        /// <summary>Index of the parenthesis closing the one at open.</summary>
        public static int Close(List<Tok> t, int open)
        {
            int d = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) d++;
                else if (t[i].IsOp(")") && --d == 0) return i;
            }
            return t.Count - 1;
        }

        /// <summary>Splits t[from..to) at top-level commas.</summary>
        public static List<List<Tok>> SplitCommas(List<Tok> t, int from, int to)
        {
            var res = new List<List<Tok>> { new List<Tok>() }; int d = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--;
                if (d == 0 && t[i].IsOp(",")) { res.Add(new List<Tok>()); continue; }
                res[^1].Add(t[i]);
            }
            return res;
        }

        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "READUNCOMMITTED", "READCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK", "NOWAIT", "READPAST", "SERIALIZABLE", "REPEATABLEREAD", "NOEXPAND" };

        static readonly Regex DateLiteral = new Regex(@"^(\d{4})-?(\d\d)-?(\d\d)(?:[ T](\d\d):(\d\d)(?::(\d\d)(?:\.(\d{1,3})\d*)?)?)?$");

        /// <summary>Translates the tokens of one DML/SELECT statement (T-SQL) into SQLite text.</summary>
        public static string Translate(List<Tok> src, Engine eng)
        {
            var t = new List<Tok>(src);
            TypeHints(t, eng.TypeHints);
            var xmlAliases = new Dictionary<string, (string col, string path)>(StringComparer.OrdinalIgnoreCase);
            // CROSS APPLY col.nodes('/Path') AS t(alias): one context node per row (the first match, here the root element)
            for (int i = 0; i + 8 < t.Count; i++)
            {
                if (!(t[i].Is("CROSS") && t[i + 1].Is("APPLY"))) continue;
                int j = i + 2; var col = new List<Tok>();
                while (j < t.Count && !(t[j].IsOp(".") && j + 1 < t.Count && t[j + 1].Is("nodes"))) col.Add(t[j++]);
                if (j + 4 >= t.Count || t[j + 3].Kind != T.Str) continue;
                // SQL Server's nodes() gives one row per matching node. Here each row keeps
                // exactly one context node, and only the path string's existence is tested in the
                // join.
                string path = t[j + 3].Text; int k = Close(t, j + 2) + 1;
                if (k < t.Count && t[k].Is("AS")) k++;
                var alias = t[k++];
                if (k < t.Count && t[k].IsOp("("))
                {   // a row without that node drops out, as with CROSS APPLY
                    xmlAliases[t[k + 1].Text] = (Render(col), path);
                    var join = Tokenize("JOIN (SELECT 1) AS " + alias + " ON xml_exist(" + Render(col) + ", '', '" + path.Replace("'", "''") + "') = 1");
                    t.RemoveRange(i, k + 3 - i); t.InsertRange(i, join); i += join.Count - 1;
                }
            }
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                Tok Next(int o) => i + o < t.Count ? t[i + o] : new Tok(T.Op, "");
                // schema prefix dbo.
                if (x.IsName && x.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && Next(1).IsOp(".") && Next(2).IsName && !(i > 0 && t[i - 1].IsOp(".")))
                { t.RemoveRange(i, 2); i--; continue; }
                // table hints WITH (NOLOCK, ...)
                if (x.Is("WITH") && Next(1).IsOp("(") && Next(2).Kind == T.Word && Hints.Contains(Next(2).Text))
                { t.RemoveRange(i, Close(t, i + 1) - i + 1); i--; continue; }
                // Table hints are dropped, both in WITH (…) form and in the bare "name (NOLOCK)"
                // form, so NOLOCK, UPDLOCK, HOLDLOCK and the rest have no locking effect here.
                if (x.IsOp("(") && Next(1).Kind == T.Word && Hints.Contains(Next(1).Text) && Next(2).IsOp(")") && i > 0 && t[i - 1].IsName)
                { t.RemoveRange(i, 3); i--; continue; }
                // TOP (n) / TOP n  ->  LIMIT n at the end of this SELECT
                if (x.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
                {
                    List<Tok> n; int len;
                    if (Next(1).IsOp("(")) { int c = Close(t, i + 1); n = t.GetRange(i + 2, c - i - 2); len = c - i + 1; }
                    else { n = new List<Tok> { Next(1) }; len = 2; }
                    bool percent = Next(len).Is("PERCENT"); // TOP 100 PERCENT (in views) keeps every row
                    // Any percentage is removed without a LIMIT, so TOP 10 PERCENT also returns
                    // every row, unlike SQL Server, which keeps only that share.
                    if (percent) len++;
                    // WITH TIES is dropped, so LIMIT cuts at exactly n rows. SQL Server would also
                    // return rows that tie with the last one in the ORDER BY.
                    if (Next(len).Is("WITH") && Next(len + 1).Is("TIES")) len += 2;
                    t.RemoveRange(i, len);
                    if (percent) { i--; continue; }
                    int d = 0, e = i;
                    for (; e < t.Count; e++)
                    {
                        if (t[e].IsOp("(")) d++;
                        else if (t[e].IsOp(")")) { if (--d < 0) break; }
                        else if (d == 0 && (t[e].Is("UNION") || t[e].Is("EXCEPT") || t[e].Is("INTERSECT") || t[e].IsOp(";"))) break;
                    }
                    var lim = new List<Tok> { new Tok(T.Word, "LIMIT"), new Tok(T.Op, "(") }; lim.AddRange(n); lim.Add(new Tok(T.Op, ")"));
                    t.InsertRange(e, lim); i--; continue;
                }
                // OFFSET n ROWS FETCH NEXT m ROWS ONLY
                if (x.Is("OFFSET") && (Next(2).Is("ROWS") || Next(2).Is("ROW")))
                {
                    var off = Next(1); t.RemoveRange(i, 3);
                    if (i + 4 < t.Count && t[i].Is("FETCH")) { var cnt = t[i + 2]; t.RemoveRange(i, 5); t.Insert(i, new Tok(T.Word, "LIMIT")); t.Insert(i + 1, cnt); }
                    else { t.Insert(i, new Tok(T.Word, "LIMIT")); t.Insert(i + 1, new Tok(T.Num, "-1")); }
                    t.Insert(i + 2, new Tok(T.Word, "OFFSET")); t.Insert(i + 3, off); i += 3; continue;
                }
                // x.value('xpath','type') / x.query('template') / x.exist('xpath') on xml columns
                if (x.IsName && Next(1).IsOp(".") && Next(3).IsOp("(") && (Next(2).Is("value") || Next(2).Is("query") || Next(2).Is("exist")))
                {
                    string col = x.Text, ctx = "";
                    int start = i;
                    if (i >= 2 && t[i - 1].IsOp(".") && t[i - 2].IsName) { col = t[i - 2] + "." + x; start = i - 2; }
                    else if (xmlAliases.TryGetValue(x.Text, out var a)) { col = a.col; ctx = a.path; }
                    else col = x.ToString();
                    var fn = new List<Tok> { new Tok(T.Word, "xml_" + Next(2).Text.ToLowerInvariant()), new Tok(T.Op, "(") };
                    fn.AddRange(Tokenize(col)); fn.Add(new Tok(T.Op, ",")); fn.Add(new Tok(T.Str, ctx)); fn.Add(new Tok(T.Op, ","));
                    t.RemoveRange(start, i + 4 - start); t.InsertRange(start, fn); i = start + fn.Count - 1; continue;
                }
                // CHANGETABLE(CHANGES table, version) -> the stand-in's change-tracking side table
                if (x.Is("CHANGETABLE") && Next(1).IsOp("(") && Next(2).Is("CHANGES"))
                {
                    int c = Close(t, i + 1);
                    var parts = SplitCommas(t, i + 3, c);
                    string table = parts[0].Last().Text, version = Translate(parts[1], eng);
                    var q = Tokenize("(SELECT *, CASE WHEN ct_op = 'D' THEN 'D' WHEN SYS_CHANGE_CREATION_VERSION > (" + version + ") THEN 'I' ELSE 'U' END AS SYS_CHANGE_OPERATION, NULL AS SYS_CHANGE_COLUMNS FROM [" + ChangeTracking.SideTable(table) + "] WHERE SYS_CHANGE_VERSION > (" + version + "))");
                    t.RemoveRange(i, c - i + 1); t.InsertRange(i, q); i += q.Count - 1; continue;
                }
                if (x.Kind == T.Word && Next(1).IsOp("("))
                {
                    switch (x.Upper)
                    {
                        // ifnull does not take the first argument's type, whereas SQL Server's
                        // ISNULL converts, and may cut, the replacement value to the type of the
                        // checked expression.
                        case "ISNULL": x.Text = "ifnull"; break;
                        // The argument is dropped, so IDENT_CURRENT('table') gives this
                        // connection's last inserted rowid in any table. SQL Server gives that
                        // table's last identity from any session.
                        case "SCOPE_IDENTITY": case "IDENT_CURRENT": t[i] = new Tok(T.Word, "last_insert_rowid"); t.RemoveRange(i + 2, Close(t, i + 1) - i - 2); break;
                        case "COUNT_BIG": x.Text = "count"; break;
                        case "CONVERT":
                            {
                                int c = Close(t, i + 1); var parts = SplitCommas(t, i + 2, c);
                                if (parts.Count > 2 && SqliteType(parts[0][0].Text) == "TEXT" && !parts[0][0].Text.ToLowerInvariant().Contains("date"))
                                {   // CONVERT(nvarchar, date, style) -> the style's text form
                                    var f = new List<Tok> { new Tok(T.Word, "convert_style"), new Tok(T.Op, "(") };
                                    f.AddRange(parts[1]); f.Add(new Tok(T.Op, ",")); f.AddRange(parts[2]); f.Add(new Tok(T.Op, ")"));
                                    t.RemoveRange(i, c - i + 1); t.InsertRange(i, f); i--; continue;
                                }
                                var cast = new List<Tok> { new Tok(T.Word, "CAST"), new Tok(T.Op, "(") };
                                cast.AddRange(parts[1]); cast.Add(new Tok(T.Word, "AS")); cast.AddRange(parts[0]); cast.Add(new Tok(T.Op, ")"));
                                t.RemoveRange(i, c - i + 1); t.InsertRange(i, cast); i--; continue;
                            }
                        case "CAST":
                            {
                                int c = Close(t, i + 1), d = 0, asAt = -1;
                                for (int k = i + 2; k < c; k++) { if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--; else if (d == 0 && t[k].Is("AS")) asAt = k; }
                                if (asAt < 0) break;
                                string type = t[asAt + 1].Text.ToLowerInvariant();
                                if (type.Contains("date") || type == "time")
                                {   // CAST(x AS datetime) -> todatetime(x) COLLATE DT
                                    t.RemoveRange(asAt, c - asAt); t[i] = new Tok(T.Word, "todatetime");
                                    t.InsertRange(asAt + 1, new[] { new Tok(T.Word, "COLLATE"), new Tok(T.Word, "DT") });
                                }
                                else
                                {
                                    string st = SqliteType(type);
                                    t.RemoveRange(asAt + 1, c - asAt - 1); t.Insert(asAt + 1, new Tok(T.Word, st));
                                }
                                break;
                            }
                        case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
                            if (Next(2).Kind == T.Word) t[i + 2] = new Tok(T.Str, Next(2).Text.ToLowerInvariant());
                            break;
                    }
                }
                if (x.Kind == T.SysVar)
                {
                    // @@ERROR is always 0, @@SPID always 51 and @@VERSION a fixed text. In SQL
                    // Server these follow the last statement, the session and the installed build.
                    string rep = x.Upper switch { "IDENTITY" => "last_insert_rowid()", "ROWCOUNT" => "changes()", "TRANCOUNT" => "trancount()", "VERSION" => "'Microsoft SQL Server stand-in'", "SPID" => "51", "ERROR" => "0", _ => null };
                    if (rep == null) throw new SqlError("Unknown system variable @@" + x.Text);
                    var r = Tokenize(rep); t.RemoveAt(i); t.InsertRange(i, r); i += r.Count - 1; continue;
                }
                if (x.Kind == T.Str)
                {
                    var m = DateLiteral.Match(x.Text);
                    if (m.Success && int.TryParse(m.Groups[2].Value, out int mo) && mo >= 1 && mo <= 12 && int.Parse(m.Groups[3].Value) is >= 1 and <= 31 && (x.Text.Contains('-') || m.Groups[4].Success))
                        t[i] = new Tok(T.Str, m.Groups[1].Value + "-" + m.Groups[2].Value + "-" + m.Groups[3].Value + " " + (m.Groups[4].Success ? m.Groups[4].Value : "00") + ":" + (m.Groups[5].Success ? m.Groups[5].Value : "00") + ":" + (m.Groups[6].Success ? m.Groups[6].Value : "00") + "." + (m.Groups[7].Success ? m.Groups[7].Value.PadRight(3, '0') : "000"));
                }
                // xml_value(...) compared with a number: the text converts to a number (SQL Server's type precedence)
                if (x.Kind == T.Num && i >= 2 && (t[i - 1].IsOp("=") || t[i - 1].IsOp("<>")) && t[i - 2].IsOp(")"))
                {
                    int open = i - 2;
                    for (int d = 0; open >= 0; open--) { if (t[open].IsOp(")")) d++; else if (t[open].IsOp("(") && --d == 0) break; }
                    if (open >= 1 && t[open - 1].Is("xml_value"))
                    {
                        t.Insert(i - 1, new Tok(T.Word, "AS")); t.Insert(i, new Tok(T.Word, "NUMERIC")); t.Insert(i + 1, new Tok(T.Op, ")"));
                        t.Insert(open - 1, new Tok(T.Word, "CAST")); t.Insert(open, new Tok(T.Op, "(")); i += 5; continue;
                    }
                }
                // string concatenation 'a' + b
                if (x.IsOp("+") && i > 0 && (t[i - 1].Kind == T.Str || Next(1).Kind == T.Str || IsTextCall(t, i - 1) || TextFunctions.Contains(Next(1).Text) || Next(1).Is("CAST") || Next(1).Is("CONVERT"))) x.Text = "||";
                // INFORMATION_SCHEMA.X / sys.X -> the stand-in's temp views
                if (x.IsName && Next(1).IsOp(".") && Next(2).IsName && (x.Text.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) || x.Text.Equals("sys", StringComparison.OrdinalIgnoreCase)))
                {
                    string name = (x.Text + "_" + Next(2).Text).ToLowerInvariant();
                    eng.PrepareCatalogView(name);
                    t.RemoveRange(i, 3); t.Insert(i, new Tok(T.Word, name));
                }
            }
            return Render(t);
        }

        /// <summary>Declared types of result columns that SQLite cannot tell: "CAST(x AS type) AS alias" and a few functions.</summary>
        static void TypeHints(List<Tok> t, Dictionary<string, string> hints)
        {
            for (int i = 2; i + 1 < t.Count; i++)
            {
                if (!(t[i].Is("AS") && t[i - 1].IsOp(")") && t[i + 1].IsName)) continue;
                int d = 0, open = i - 1;
                for (; open >= 0; open--) { if (t[open].IsOp(")")) d++; else if (t[open].IsOp("(") && --d == 0) break; }
                if (open < 1) continue;
                string fn = t[open - 1].Upper, type = null;
                if (fn == "CAST") { int a = t.FindLastIndex(i - 1, i - open, x => x.Is("AS")); if (a > open) type = Render(t.GetRange(a + 1, i - 2 - a)); }
                else if (fn == "CONVERT") type = Render(SplitCommas(t, open + 1, i - 1)[0]);
                else if (fn.StartsWith("CHANGE_TRACKING_") || fn == "OVER" && open >= 4 && t[open - 2].IsOp(")") && t[open - 4].Is("ROW_NUMBER")) type = "bigint";
                else if (fn == "COUNT") type = "int";
                if (type != null) hints[t[i + 1].Text] = type;
            }
        }

        /// <summary>
        /// + becomes || only next to a string literal, one of these calls, CAST or CONVERT. Two
        /// text columns therefore still add numerically in SQLite, where SQL Server would
        /// concatenate them by their type.
        /// </summary>
        static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "convert_style", "left", "right", "substring", "substr", "replace", "ltrim", "rtrim", "upper", "lower", "xml_value", "xml_query" };

        /// <summary>True when t[close] ends a call that yields text (left operand of + as string concatenation).</summary>
        static bool IsTextCall(List<Tok> t, int close)
        {
            if (!t[close].IsOp(")")) return false;
            int d = 0, open = close;
            for (; open >= 0; open--) { if (t[open].IsOp(")")) d++; else if (t[open].IsOp("(") && --d == 0) break; }
            if (open < 1) return false;
            return TextFunctions.Contains(t[open - 1].Text) || t[open - 1].Is("CAST") && t[close - 1].Is("TEXT");
        }

        /// <summary>SQLite type (for CAST) of a T-SQL type name.</summary>
        public static string SqliteType(string type)
        {
            type = type.ToLowerInvariant();
            // Money, decimal and numeric map to REAL, a binary float, where SQL Server keeps exact
            // decimals.
            if (type.Contains("int") || type == "bit") return "INTEGER";
            if (type == "float" || type == "real" || type.Contains("money") || type == "decimal" || type == "numeric") return "REAL";
            if (type.Contains("binary") || type == "image") return "BLOB";
            return "TEXT";
        }
    }

    class SqlError : Exception { public int Number; public SqlError(string m, int number = 50000) : base(m) { Number = number; } }
}
