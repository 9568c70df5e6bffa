// Stand-in for Microsoft SQL Server change tracking: a side table per tracked table (one row per key with its last
// change version, creation version, operation and context), kept by SQLite triggers.
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    static class ChangeTracking
    {
        public static string SideTable(string table) => "__ct_" + table.ToLowerInvariant();

        public static void Enable(Engine e, string table)
        {
            List<string> keys = new List<string>(), types = new List<string>();
            using (var cmd = e.Conn.CreateCommand())
            {
                cmd.CommandText = "SELECT name, type FROM pragma_table_info($t) WHERE pk > 0 ORDER BY pk";
                cmd.Parameters.AddWithValue("$t", table);
                using var rd = cmd.ExecuteReader();
                while (rd.Read()) { keys.Add(rd.GetString(0)); types.Add(rd.GetString(1)); }
            }
            if (keys.Count == 0) throw new SqlError("Cannot enable change tracking on table '" + table + "'. Change tracking requires a primary key on the table.", 4997);
            string side = "[" + SideTable(table) + "]", k = string.Join(", ", keys.Select(c => "[" + c + "]"));
            string V = "(SELECT v FROM __ct_version)";
            string Upsert(string row, string op, string creation) =>
                "INSERT INTO " + side + " (" + k + ", SYS_CHANGE_VERSION, SYS_CHANGE_CREATION_VERSION, ct_op, SYS_CHANGE_CONTEXT) VALUES (" +
                string.Join(", ", keys.Select(c => row + ".[" + c + "]")) + ", " + V + ", " + creation + ", '" + op + "', ct_context()) " +
                "ON CONFLICT (" + k + ") DO UPDATE SET SYS_CHANGE_VERSION = excluded.SYS_CHANGE_VERSION, ct_op = excluded.ct_op, SYS_CHANGE_CONTEXT = excluded.SYS_CHANGE_CONTEXT" +
                (op == "I" ? ", SYS_CHANGE_CREATION_VERSION = excluded.SYS_CHANGE_CREATION_VERSION;" : ";");
            // SQLite runs these triggers once per row, and each run adds one to the version. A
            // statement that touches three rows therefore gives them three different versions,
            // while SQL Server gives every change in one transaction the same version.
            const string Bump = "UPDATE __ct_version SET v = v + 1; ";
            e.Exec("CREATE TABLE IF NOT EXISTS __ct_version (v INTEGER NOT NULL); INSERT INTO __ct_version SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM __ct_version);");
            e.Exec("CREATE TABLE IF NOT EXISTS " + side + " (" + string.Join(", ", keys.Select((c, n) => "[" + c + "] " + types[n])) + ", SYS_CHANGE_VERSION bigint, SYS_CHANGE_CREATION_VERSION bigint, ct_op nchar(1), SYS_CHANGE_CONTEXT varbinary(128), PRIMARY KEY (" + k + "))");
            string trg = "[" + SideTable(table) + "_";
            string keyChanged = string.Join(" OR ", keys.Select(c => "OLD.[" + c + "] IS NOT NEW.[" + c + "]"));
            e.Exec("DROP TRIGGER IF EXISTS " + trg + "i]; DROP TRIGGER IF EXISTS " + trg + "u]; DROP TRIGGER IF EXISTS " + trg + "d]; DROP TRIGGER IF EXISTS " + trg + "k];" +
                "CREATE TRIGGER " + trg + "i] AFTER INSERT ON [" + table + "] BEGIN " + Bump + Upsert("NEW", "I", V) + " END;" +
                "CREATE TRIGGER " + trg + "u] AFTER UPDATE ON [" + table + "] BEGIN " + Bump + Upsert("NEW", "U", "NULL") + " END;" +
                "CREATE TRIGGER " + trg + "k] AFTER UPDATE ON [" + table + "] WHEN " + keyChanged + " BEGIN " + Upsert("OLD", "D", "NULL") + " END;" +
                "CREATE TRIGGER " + trg + "d] AFTER DELETE ON [" + table + "] BEGIN " + Bump + Upsert("OLD", "D", "NULL") + " END;");
        }

        public static void Disable(Engine e, string table)
        {
            string trg = "[" + SideTable(table) + "_";
            e.Exec("DROP TRIGGER IF EXISTS " + trg + "i]; DROP TRIGGER IF EXISTS " + trg + "u]; DROP TRIGGER IF EXISTS " + trg + "d]; DROP TRIGGER IF EXISTS " + trg + "k]; DROP TABLE IF EXISTS [" + SideTable(table) + "];");
        }
    }
}
