// Stand-in for Microsoft SQL Server: the TDS wire format (packets, tokens, data types) that System.Data.SqlClient speaks.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Reads whole TDS messages from the client and writes response messages split into packets.</summary>
    class TdsStream
    {
        readonly NetworkStream net;
        public int PacketSize = 4096;
        public TdsStream(NetworkStream s) { net = s; }

        /// <summary>Reads one message (all packets up to EOM). Returns null at end of stream.</summary>
        public byte[] ReadMessage(out byte type, out byte status)
        {
            var ms = new MemoryStream();
            type = 0; status = 0;
            var hdr = new byte[8];
            while (true)
            {
                if (!ReadFull(hdr, 8)) return null;
                type = hdr[0]; status = hdr[1];
                int len = (hdr[2] << 8) | hdr[3];
                var body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((hdr[1] & 1) != 0) return ms.ToArray();
            }
        }

        bool ReadFull(byte[] b, int n)
        {
            int o = 0;
            while (o < n) { int r = net.Read(b, o, n - o); if (r <= 0) return false; o += r; }
            return true;
        }

        public void WriteMessage(byte type, byte[] data)
        {
            if (Log.Verbose) Log.Info("send " + Convert.ToHexString(data));
            int max = PacketSize - 8, off = 0; byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                var p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
                // Every packet of every session carries server process id 51 (matching @@SPID in
                // Translate), whereas SQL Server gives each session its own id.
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[4] = 0; p[5] = 51; p[6] = id++; p[7] = 0;
                Buffer.BlockCopy(data, off, p, 8, n);
                net.Write(p, 0, p.Length);
                off += n;
            } while (off < data.Length);
            net.Flush();
        }
    }

    /// <summary>Little-endian reader over a message body.</summary>
    class TdsReader
    {
        public readonly byte[] B; public int Pos;
        public TdsReader(byte[] b, int pos = 0) { B = b; Pos = pos; }
        public bool End => Pos >= B.Length;
        public byte U8() => B[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(B, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(B, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(B, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(B, Pos, r, 0, n); Pos += n; return r; }
        public string UStr(int chars) { var s = Encoding.Unicode.GetString(B, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => UStr(U8());
        public string USVarChar() => UStr(U16());
        /// <summary>Skips ALL_HEADERS (TDS 7.2+) at the start of batch, RPC and transaction-manager requests.</summary>
        public void SkipAllHeaders() { int total = BitConverter.ToInt32(B, Pos); Pos += total; }
    }

    /// <summary>Builds a response message out of tokens.</summary>
    class TdsWriter
    {
        public readonly MemoryStream Ms = new MemoryStream();
        public void U8(int v) => Ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => Ms.Write(BitConverter.GetBytes(v), 0, 4);
        public void I64(long v) => Ms.Write(BitConverter.GetBytes(v), 0, 8);
        public void Raw(byte[] b) => Ms.Write(b, 0, b.Length);
        public void BVarChar(string s) { s ??= ""; U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { s ??= ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() => Ms.ToArray();

        /// <summary>Writes a token whose body starts with a USHORT length.</summary>
        public void Token(int token, Action<TdsWriter> body)
        {
            var w = new TdsWriter(); body(w); var b = w.ToArray();
            U8(token); U16(b.Length); Raw(b);
        }

        public void EnvChange(int type, string newV, string oldV) => Token(0xE3, w => { w.U8(type); w.BVarChar(newV); w.BVarChar(oldV); });
        public void EnvChangeBin(int type, byte[] newV, byte[] oldV) => Token(0xE3, w => { w.U8(type); w.U8(newV.Length); w.Raw(newV); w.U8(oldV.Length); w.Raw(oldV); });

        public void Done(int token, int status, long count, int curCmd = 0xC1) { U8(token); U16(status); U16(curCmd); I64(count); }

        public void Message(bool error, int number, int cls, string text)
        {
            Token(error ? 0xAA : 0xAB, w =>
            {
                // The state is always 1, the server name always "SqlServerStandIn", the procedure
                // name always empty and the line number always 1. SQL Server reports the real
                // server, procedure and line.
                w.I32(number); w.U8(1); w.U8(cls); w.USVarChar(text); w.BVarChar("SqlServerStandIn"); w.BVarChar(""); w.I32(1);
            });
        }
    }

    enum Kind { Int, Bit, Float, Decimal, DateTime, Date, DateTime2, Text, AnsiText, Binary, Guid, Xml, Money }

    /// <summary>A TDS TYPE_INFO: the wire type plus length/precision/scale; encodes and decodes values.</summary>
    class TypeInfo
    {
        public byte Type; public int MaxLen; public byte Prec, Scale; public byte[] Collation;
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public bool IsPlp => MaxLen == 0xFFFF && (Type == 0xE7 || Type == 0xA7 || Type == 0xA5 || Type == 0xEF || Type == 0xAF || Type == 0xAD) || Type == 0xF1;

        public static TypeInfo Int(int size) => new TypeInfo { Type = 0x26, MaxLen = size };
        public static TypeInfo Bit() => new TypeInfo { Type = 0x68, MaxLen = 1 };
        public static TypeInfo Float() => new TypeInfo { Type = 0x6D, MaxLen = 8 };
        public static TypeInfo DateTime() => new TypeInfo { Type = 0x6F, MaxLen = 8 };
        public static TypeInfo Guid() => new TypeInfo { Type = 0x24, MaxLen = 16 };
        public static TypeInfo Decimal(int p, int s) => new TypeInfo { Type = 0x6A, MaxLen = 17, Prec = (byte)p, Scale = (byte)s };
        public static TypeInfo NVarChar(int chars) => new TypeInfo { Type = 0xE7, MaxLen = chars <= 0 || chars > 4000 ? 0xFFFF : chars * 2, Collation = DefaultCollation };
        public static TypeInfo VarBinary(int n) => new TypeInfo { Type = 0xA5, MaxLen = n <= 0 || n > 8000 ? 0xFFFF : n };

        /// <summary>Family of this wire type.</summary>
        public Kind Kind => Type switch
        {
            0x26 or 0x30 or 0x34 or 0x38 or 0x7F => Kind.Int,
            0x68 or 0x32 => Kind.Bit,
            0x6D or 0x3E or 0x3B => Kind.Float,
            0x6A or 0x6C or 0x37 or 0x3F => Kind.Decimal,
            0x6E or 0x3C or 0x7A => Kind.Money,
            0x6F or 0x3D or 0x3A => Kind.DateTime,
            0x28 => Kind.Date,
            0x29 or 0x2A or 0x2B => Kind.DateTime2,
            0xE7 or 0xEF or 0x63 => Kind.Text,
            0xA7 or 0xAF or 0x23 or 0x27 or 0x2F => Kind.AnsiText,
            0xA5 or 0xAD or 0x22 or 0x25 or 0x2D => Kind.Binary,
            0x24 => Kind.Guid,
            0xF1 => Kind.Xml,
            _ => throw new NotSupportedException("TDS type 0x" + Type.ToString("X2"))
        };

        public static TypeInfo Read(TdsReader r)
        {
            var t = new TypeInfo { Type = r.U8() };
            switch (t.Type)
            {
                case 0x30: t.MaxLen = 1; break; case 0x32: t.MaxLen = 1; break; case 0x34: t.MaxLen = 2; break;
                case 0x38: t.MaxLen = 4; break; case 0x7F: t.MaxLen = 8; break; case 0x3E: t.MaxLen = 8; break;
                case 0x3B: t.MaxLen = 4; break; case 0x3D: t.MaxLen = 8; break; case 0x3A: t.MaxLen = 4; break;
                case 0x3C: t.MaxLen = 8; break; case 0x7A: t.MaxLen = 4; break;
                case 0x28: t.MaxLen = 3; break;
                case 0x29: case 0x2A: case 0x2B: t.Scale = r.U8(); break;
                case 0x6A: case 0x6C: t.MaxLen = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: t.MaxLen = r.U16(); t.Collation = r.Bytes(5); break;
                case 0xA5: case 0xAD: t.MaxLen = r.U16(); break;
                case 0x23: case 0x63: t.MaxLen = r.I32(); t.Collation = r.Bytes(5); break;
                case 0x22: t.MaxLen = r.I32(); break;
                // Schema information for typed xml is read and discarded, so no value is checked
                // against an XML schema collection as SQL Server would do.
                case 0xF1: if (r.U8() != 0) { r.BVarChar(); r.BVarChar(); r.USVarChar(); } break;
                default: t.MaxLen = r.U8(); break; // INTN, BITN, FLTN, MONEYN, DATETIMN, GUID ...
            }
            return t;
        }

        public bool IsFixed => Type is 0x30 or 0x32 or 0x34 or 0x38 or 0x7F or 0x3E or 0x3B or 0x3D or 0x3A or 0x3C or 0x7A;

        /// <summary>The fixed-length form that a NOT NULL column uses (the client reads NOT NULL columns without length).</summary>
        public TypeInfo Fixed() => Type switch
        {
            0x26 => new TypeInfo { Type = MaxLen switch { 1 => (byte)0x30, 2 => (byte)0x34, 4 => (byte)0x38, _ => (byte)0x7F }, MaxLen = MaxLen },
            0x68 => new TypeInfo { Type = 0x32, MaxLen = 1 },
            0x6D => new TypeInfo { Type = 0x3E, MaxLen = 8 },
            0x6F => new TypeInfo { Type = 0x3D, MaxLen = 8 },
            _ => this
        };

        public void Write(TdsWriter w, string tableName = null)
        {
            w.U8(Type);
            if (IsFixed) return;
            switch (Type)
            {
                case 0x6A: case 0x6C: w.U8(MaxLen); w.U8(Prec); w.U8(Scale); break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: w.U16(MaxLen); w.Raw(Collation ?? DefaultCollation); break;
                case 0xA5: case 0xAD: w.U16(MaxLen); break;
                case 0x29: case 0x2A: case 0x2B: w.U8(Scale); break;
                case 0x28: break;
                case 0xF1: w.U8(0); break;
                case 0x23: case 0x63: case 0x22:
                    w.I32(MaxLen); if (Type != 0x22) w.Raw(Collation ?? DefaultCollation);
                    w.U8(1); w.USVarChar(tableName ?? ""); break;
                default: w.U8(MaxLen); break;
            }
        }

        static readonly System.DateTime Base1900 = new System.DateTime(1900, 1, 1), Base1 = new System.DateTime(1, 1, 1);

        /// <summary>Reads one value of this type (as found in RPC parameters); DBNull for NULL.</summary>
        public object ReadValue(TdsReader r)
        {
            if (IsPlp)
            {
                ulong total = (ulong)r.I64();
                if (total == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                for (int n; (n = r.I32()) != 0;) ms.Write(r.Bytes(n), 0, n);
                return Decode(ms.ToArray());
            }
            int len;
            switch (Type)
            {
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x3E: case 0x3B: case 0x3D: case 0x3A: case 0x3C: case 0x7A:
                    len = MaxLen; break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    len = r.U16(); if (len == 0xFFFF) return DBNull.Value; break;
                case 0x23: case 0x63: case 0x22:
                    len = r.I32(); if (len == -1) return DBNull.Value; break;
                default: len = r.U8(); if (len == 0) return DBNull.Value; break;
            }
            return Decode(r.Bytes(len));
        }

        object Decode(byte[] b)
        {
            switch (Kind)
            {
                case Kind.Int: return b.Length switch { 1 => (long)b[0], 2 => (long)BitConverter.ToInt16(b, 0), 4 => (long)BitConverter.ToInt32(b, 0), _ => BitConverter.ToInt64(b, 0) };
                case Kind.Bit: return (long)(b[0] != 0 ? 1 : 0);
                case Kind.Float: return b.Length == 4 ? (double)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case Kind.Money:
                    long m = b.Length == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | (uint)BitConverter.ToInt32(b, 4);
                    // Money values become doubles for SQLite, so they lose the exact four-decimal
                    // value that SQL Server keeps. Decimals with a nonzero scale below do the
                    // same.
                    return (double)(m / 10000m);
                case Kind.Decimal:
                    var bits = new int[4];
                    for (int i = 0; i < 4 && 1 + i * 4 < b.Length; i++) bits[i] = BitConverter.ToInt32(b, 1 + i * 4);
                    var sd = new SqlDecimal(Prec == 0 ? (byte)38 : Prec, Scale, b[0] == 1, bits);
                    return Scale == 0 && sd.Value == Math.Truncate(sd.Value) && Math.Abs(sd.Value) < long.MaxValue ? (object)(long)sd.Value : (double)sd.Value;
                case Kind.DateTime:
                    if (b.Length == 4) return Format(Base1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)));
                    return Format(Base1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)));
                case Kind.Date: return Format(Base1.AddDays(b[0] | b[1] << 8 | b[2] << 16));
                case Kind.DateTime2:
                    {
                        int tlen = Type == 0x2A ? b.Length - 3 : Type == 0x2B ? b.Length - 5 : b.Length;
                        long t = 0; for (int i = tlen - 1; i >= 0; i--) t = t << 8 | b[i];
                        for (int i = Scale; i < 7; i++) t *= 10;
                        var d = Type == 0x29 ? Base1 : Base1.AddDays(b[tlen] | b[tlen + 1] << 8 | b[tlen + 2] << 16);
                        return Format(d.AddTicks(t));
                    }
                case Kind.Text: case Kind.Xml: return Encoding.Unicode.GetString(b);
                // Varchar and text are always decoded and encoded as Latin-1, whatever Collation
                // says, whereas SQL Server uses the code page of the column's collation.
                case Kind.AnsiText: return Encoding.Latin1.GetString(b);
                case Kind.Guid: return new System.Guid(b).ToString().ToUpperInvariant();
                default: return b;
            }
        }

        /// <summary>The one text form of a date/time value in the SQLite files, on datetime's 1/300 s grid so that values
        /// read back by a client compare equal (SqlCommandBuilder's concurrency checks).</summary>
        public static string Format(System.DateTime d)
        {
            // Every date/time kind passes through this 1/300 s grid, including datetime2 and time.
            // Their extra precision is therefore lost, where SQL Server keeps 100 ns steps.
            double ms = Math.Round(Math.Round((d - d.Date).TotalMilliseconds * 0.3) * 10 / 3.0);
            return d.Date.AddMilliseconds(ms).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        static readonly string[] CompactDates = { "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff" };

        /// <summary>A date in any form that T-SQL takes (and the stand-in's own) in the stand-in's form; other text as it is.</summary>
        public static string NormalizeDate(string s) => s != null && s.Length >= 8 && char.IsDigit(s[0]) && TryParseDate(s, out var d) ? Format(d) : s;

        public static bool TryParseDate(object v, out System.DateTime d)
        {
            d = default;
            if (v is string s)
                return System.DateTime.TryParseExact(s, CompactDates, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d)
                    || System.DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d)
                    || System.DateTime.TryParse(s, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), System.Globalization.DateTimeStyles.None, out d);
            if (v is long || v is double) { d = Base1900.AddDays(Convert.ToDouble(v)); return true; } // int -> datetime counts days from 1900
            return false;
        }

        /// <summary>Writes one value (ROW / RETURNVALUE). v is what SQLite returned (long, double, string, byte[]) or DBNull.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            bool isNull = v == null || v is DBNull;
            byte[] data = null;
            if (!isNull)
            {
                // A stored value that does not convert to the column's type is logged and sent as
                // NULL. In SQL Server the column could not have held such a value in the first
                // place.
                try { data = Encode(v); }
                catch (Exception e) { Log.Warn("value '" + v + "' does not fit " + Kind + ": " + e.Message); isNull = true; }
            }
            if (IsPlp)
            {
                if (isNull) { w.I64(-1); return; }
                w.I64(data.Length); if (data.Length > 0) { w.I32(data.Length); w.Raw(data); } w.I32(0);
                return;
            }
            switch (Type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    if (!isNull && data.Length > MaxLen) { Log.Warn("value longer than its column (" + MaxLen + " bytes) cut"); Array.Resize(ref data, MaxLen); }
                    if (isNull) w.U16(0xFFFF); else { w.U16(data.Length); w.Raw(data); }
                    break;
                case 0x23: case 0x63: case 0x22:
                    if (isNull) { w.U8(0); break; }
                    w.U8(16); w.Raw(new byte[16]); w.Raw(new byte[8]); w.I32(data.Length); w.Raw(data);
                    break;
                default:
                    // A NULL in a fixed-length (NOT NULL) column is sent as zero bytes, so the
                    // client reads 0, or 1900-01-01 for datetime. SQL Server never has a NULL
                    // there.
                    if (IsFixed) w.Raw(data ?? new byte[MaxLen]);
                    else if (isNull) w.U8(0); else { w.U8(data.Length); w.Raw(data); }
                    break;
            }
        }

        byte[] Encode(object v)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (Kind)
            {
                case Kind.Int:
                    long l = v is string s0 ? long.Parse(s0.Trim(), inv) : Convert.ToInt64(v is double dd ? Math.Round(dd) : v, inv);
                    return MaxLen switch { 1 => new[] { (byte)l }, 2 => BitConverter.GetBytes(checked((short)l)), 4 => BitConverter.GetBytes(checked((int)l)), _ => BitConverter.GetBytes(l) };
                case Kind.Bit:
                    return new[] { (byte)(v is string sb ? (sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToInt64(v, inv) != 0 ? 1 : 0) };
                case Kind.Float: return BitConverter.GetBytes(Convert.ToDouble(v, inv));
                case Kind.Decimal:
                    {
                        var sd = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(v is string s1 ? s1.Replace(',', '.') : v, inv)), Prec, Scale);
                        var b = new byte[17]; b[0] = (byte)(sd.IsPositive ? 1 : 0);
                        var data = sd.Data;
                        for (int i = 0; i < 4; i++) Buffer.BlockCopy(BitConverter.GetBytes(data[i]), 0, b, 1 + i * 4, 4);
                        return b;
                    }
                case Kind.DateTime:
                    {
                        if (!TryParseDate(v, out var d)) throw new FormatException("not a date");
                        var days = (d.Date - Base1900).Days;
                        var ticks = (uint)Math.Round((d - d.Date).TotalMilliseconds * 0.3);
                        var b = new byte[8]; Buffer.BlockCopy(BitConverter.GetBytes(days), 0, b, 0, 4); Buffer.BlockCopy(BitConverter.GetBytes(ticks), 0, b, 4, 4);
                        return b;
                    }
                case Kind.Text: case Kind.Xml: return Encoding.Unicode.GetBytes(ToText(v));
                case Kind.AnsiText: return Encoding.Latin1.GetBytes(ToText(v));
                case Kind.Guid: return (v is byte[] gb && gb.Length == 16 ? new System.Guid(gb) : System.Guid.Parse(ToText(v))).ToByteArray();
                case Kind.Binary: return v is byte[] bb ? bb : Encoding.UTF8.GetBytes(ToText(v));
            }
            throw new NotSupportedException(Kind.ToString());
        }

        public static string ToText(object v) => v switch
        {
            double d => d.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            byte[] b => Encoding.UTF8.GetString(b),
            _ => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)
        };
    }
}
