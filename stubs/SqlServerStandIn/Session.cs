// Stand-in for Microsoft SQL Server: one client connection (PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager, attention).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class Session
    {
        readonly TcpClient client;
        readonly TdsStream tds;
        public readonly Engine Engine;
        string loginDatabase = "master";
        uint tdsVersion = 0x74000004;

        public Session(TcpClient c) { client = c; tds = new TdsStream(c.GetStream()); Engine = new Engine(); }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var msg = tds.ReadMessage(out byte type, out byte status);
                    if (msg == null) break;
                    var w = new TdsWriter();
                    if ((status & 0x18) != 0) Engine.Reset(loginDatabase, (status & 0x08) != 0); // reset of a pooled connection (0x10: keep the transaction)
                    switch (type)
                    {
                        case 0x12: tds.WriteMessage(0x04, PreLogin()); continue;
                        case 0x10: Login(msg, w); break;
                        case 0x01: Batch(msg, w); break;
                        case 0x03: Rpc(msg, w); break;
                        case 0x0E: TransactionManager(msg, w); break;
                        // Attention is answered with a DONE that acknowledges it, but nothing is
                        // cancelled: requests are handled one at a time on this thread, so no
                        // request is still running when this message is read.
                        case 0x06: w.Done(0xFD, 0x20, 0); break;
                        default: Log.Error("unknown TDS message type 0x" + type.ToString("X2")); w.Message(true, 50000, 16, "unsupported request"); w.Done(0xFD, 2, 0); break;
                    }
                    tds.WriteMessage(0x04, w.ToArray());
                }
            }
            catch (IOException) { }
            catch (Exception e) { Log.Error("session: " + e); }
            finally { Engine.Dispose(); client.Close(); }
        }

        static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator
            byte[][] values = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var ms = new MemoryStream();
            int off = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                ms.WriteByte((byte)i); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off);
                ms.WriteByte((byte)(values[i].Length >> 8)); ms.WriteByte((byte)values[i].Length);
                off += values[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (var v in values) ms.Write(v, 0, v.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Neither the user name nor the password is checked. Any login succeeds if Engine.Use can
        /// open the database, unlike SQL Server, which authenticates the login first.
        /// </summary>
        void Login(byte[] m, TdsWriter w)
        {
            tdsVersion = BitConverter.ToUInt32(m, 4);
            if (tdsVersion > 0x74000004) tdsVersion = 0x74000004;
            int packetSize = BitConverter.ToInt32(m, 8);
            string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            string user = Field(40), db = Field(68);
            if (string.IsNullOrEmpty(db)) db = "master";
            Log.Info("login " + user + " database " + db);
            if (!Engine.Use(db, out string error))
            {
                w.Message(true, 4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                w.Done(0xFD, 2, 0);
                return;
            }
            loginDatabase = Engine.Database;
            w.Token(0xAD, t =>
            {
                t.U8(1); t.U8((int)(tdsVersion >> 24)); t.U8((int)(tdsVersion >> 16)); t.U8((int)(tdsVersion >> 8)); t.U8((int)tdsVersion);
                t.BVarChar("Microsoft SQL Server"); t.U8(11); t.U8(0); t.U8(0x0C); t.U8(0x38);
            });
            w.EnvChange(1, Engine.Database, "master");
            w.EnvChangeBin(7, TypeInfo.DefaultCollation, new byte[0]);
            if (packetSize >= 512 && packetSize <= 32767) tds.PacketSize = packetSize;
            w.EnvChange(4, tds.PacketSize.ToString(), tds.PacketSize.ToString());
            w.Done(0xFD, 0, 0);
        }

        void Batch(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m);
            if (tdsVersion >= 0x72000000) r.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(m, r.Pos, m.Length - r.Pos);
            Engine.RunBatch(sql, new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase), w, false);
        }

        /// <summary>One RPC parameter: name, wire type, value (as bound to SQLite), output flag.</summary>
        public class Param { public string Name; public TypeInfo Type; public object Value; public bool Output; public int Ordinal; }

        void Rpc(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m);
            if (tdsVersion >= 0x72000000) r.SkipAllHeaders();
            while (!r.End)
            {
                int nameLen = r.U16();
                int procId = nameLen == 0xFFFF ? r.U16() : 0;
                string proc = nameLen != 0xFFFF ? r.UStr(nameLen) : procId == 10 ? "sp_executesql" : "procedure id " + procId;
                r.U16(); // option flags
                var ps = new List<Param>();
                while (!r.End && r.B[r.Pos] != 0x80 && r.B[r.Pos] != 0xFF && r.B[r.Pos] != 0xFE)
                {
                    var p = new Param { Name = r.BVarChar(), Ordinal = ps.Count };
                    p.Output = (r.U8() & 1) != 0;
                    p.Type = TypeInfo.Read(r);
                    p.Value = p.Type.ReadValue(r);
                    ps.Add(p);
                }
                if (!r.End) r.U8(); // batch separator
                // Only sp_executesql can be called. Any other procedure name or procedure id gets
                // error 2812, whereas SQL Server would run the stored procedure.
                if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    var vars = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 2; i < ps.Count; i++) vars[ps[i].Name] = ps[i];
                    Engine.RunBatch(ps.Count > 0 ? ps[0].Value as string ?? "" : "", vars, w, true);
                    // The return status is always 0, whatever the batch did.
                    w.U8(0x79); w.I32(0); // RETURNSTATUS
                    foreach (var p in ps)
                    {
                        if (!p.Output) continue;
                        w.U8(0xAC); w.U16(p.Ordinal); w.BVarChar(p.Name); w.U8(1); w.I32(0); w.U16(0x09);
                        p.Type.Write(w); p.Type.WriteValue(w, p.Value);
                    }
                    w.Done(0xFE, r.End ? 0 : 1, 0);
                }
                else
                {
                    Log.Error("stored procedure not found: " + proc);
                    w.Message(true, 2812, 16, "Could not find stored procedure '" + proc + "'.");
                    w.Done(0xFE, 2 | (r.End ? 0 : 1), 0);
                }
            }
        }

        void TransactionManager(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m);
            r.SkipAllHeaders();
            int req = r.U16();
            string error = null;
            switch (req)
            {
                case 5: error = Engine.Begin(w); break; // TM_BEGIN_XACT
                case 7: error = Engine.Commit(w); break; // TM_COMMIT_XACT (may also ask for a new transaction)
                case 8: error = Engine.Rollback(w); break; // TM_ROLLBACK_XACT
                // TM_SAVE_XACT is accepted but does nothing. SQL Server would set a savepoint that
                // a later rollback could return to.
                case 9: break; // TM_SAVE_XACT
                default: error = "transaction request " + req + " is not supported"; break;
            }
            if (error != null) { Log.Error(error); w.Message(true, 3902, 16, error); w.Done(0xFD, 2, 0); }
            else w.Done(0xFD, 0, 0);
        }
    }
}
