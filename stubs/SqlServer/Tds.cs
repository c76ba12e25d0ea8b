// Stand-in for SQL Server's side of TDS 7.4, the wire protocol of System.Data.SqlClient:
// packets, the tokens of a reply (COLMETADATA, ROW, DONE, ERROR, ENVCHANGE, LOGINACK) and the
// encoding of typed values both ways (RPC parameters and bulk rows in, result rows out).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One TDS message (one or more packets up to the one marked end-of-message).</summary>
class TdsMessage
{
    public byte Type;
    public byte Status;
    public byte[] Data;

    public static TdsMessage Read(Stream s)
    {
        var ms = new MemoryStream();
        var head = new byte[8];
        TdsMessage m = null;
        while (true)
        {
            if (!ReadFull(s, head, 8)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2));
            var body = new byte[len - 8];
            if (!ReadFull(s, body, body.Length)) return null;
            if (m == null) m = new TdsMessage { Type = head[0], Status = head[1] };
            ms.Write(body);
            if ((head[1] & 1) != 0) break;
        }
        m.Data = ms.ToArray();
        return m;
    }

    static bool ReadFull(Stream s, byte[] buf, int n)
    {
        int got = 0;
        while (got < n)
        {
            int r = s.Read(buf, got, n - got);
            if (r <= 0) return false;
            got += r;
        }
        return true;
    }

    public static void Write(Stream s, byte type, byte[] data, int packetSize)
    {
        int max = packetSize - 8, pos = 0, id = 1;
        do
        {
            int n = Math.Min(max, data.Length - pos);
            var p = new byte[n + 8];
            p[0] = type;
            p[1] = (byte)(pos + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            // The SPID bytes 4 and 5 stay zero in this stub, whereas SQL Server puts the session's
            // server process id in the header of the packets it sends.
            p[6] = (byte)id++;
            Array.Copy(data, pos, p, 8, n);
            s.Write(p);
            pos += n;
        } while (pos < data.Length);
        s.Flush();
    }
}

/// <summary>Reads the little-endian fields of a request.</summary>
class TdsReader
{
    public readonly byte[] B;
    public int Pos;
    public TdsReader(byte[] b, int pos = 0) { B = b; Pos = pos; }
    public bool End => Pos >= B.Length;
    public byte Byte() => B[Pos++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(Pos)); Pos += 4; return v; }
    public uint UInt() => (uint)Int();
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(B.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = B.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Ucs2(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Ucs2(Byte());
    public string UsVarChar() => Ucs2(UShort());

    /// <summary>Skips ALL_HEADERS at the start of a batch, RPC or transaction request.</summary>
    public void SkipAllHeaders()
    {
        int len = BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(Pos));
        if (len >= 4 && len <= B.Length - Pos) Pos += len;
    }

    /// <summary>Reads partially length-prefixed data (nvarchar(max) and the like).</summary>
    public byte[] Plp()
    {
        ulong total = (ulong)Long();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int n = Int();
            if (n == 0) break;
            ms.Write(B, Pos, n);
            Pos += n;
        }
        return ms.ToArray();
    }
}

/// <summary>The type of a parameter, a bulk column or a result column as TDS describes it.</summary>
class TdsType
{
    public byte Code;
    public int Length;      // declared length in bytes (0xFFFF = max) or the fixed length
    public byte Precision, Scale;

    public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DECIMALN = 0x6A, NUMERICN = 0x6C, MONEYN = 0x6E,
        DATETIMN = 0x6F, DATEN = 0x28, TIMEN = 0x29, DATETIME2N = 0x2A, DATETIMEOFFSETN = 0x2B, GUIDN = 0x24,
        BIGVARCHR = 0xA7, BIGCHAR = 0xAF, NVARCHAR = 0xE7, NCHAR = 0xEF, BIGVARBIN = 0xA5, BIGBINARY = 0xAD,
        TEXT = 0x23, NTEXT = 0x63, IMAGE = 0x22, XML = 0xF1,
        INT1 = 0x30, BIT = 0x32, INT2 = 0x34, INT4 = 0x38, INT8 = 0x7F, FLT4 = 0x3B, FLT8 = 0x3E,
        MONEY = 0x3C, MONEY4 = 0x7A, DATETIME = 0x3D, DATETIM4 = 0x3A;

    /// <summary>Reads TYPE_INFO (as in RPC parameters and COLMETADATA).</summary>
    public static TdsType Read(TdsReader r)
    {
        var t = new TdsType { Code = r.Byte() };
        switch (t.Code)
        {
            case INT1: t.Length = 1; break;
            case BIT: t.Length = 1; break;
            case INT2: t.Length = 2; break;
            case INT4: case FLT4: case MONEY4: case DATETIM4: t.Length = 4; break;
            case INT8: case FLT8: case MONEY: case DATETIME: t.Length = 8; break;
            case INTN: case BITN: case FLTN: case MONEYN: case DATETIMN: case GUIDN: t.Length = r.Byte(); break;
            case DECIMALN: case NUMERICN: t.Length = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
            case DATEN: break;
            case TIMEN: case DATETIME2N: case DATETIMEOFFSETN: t.Scale = r.Byte(); break;
            case BIGVARCHR: case BIGCHAR: case NVARCHAR: case NCHAR: t.Length = r.UShort(); r.Pos += 5; break;
            case BIGVARBIN: case BIGBINARY: t.Length = r.UShort(); break;
            case TEXT: case NTEXT: t.Length = r.Int(); r.Pos += 5; break;
            case IMAGE: t.Length = r.Int(); break;
            case XML: if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); } t.Length = 0xFFFF; break;
            // Any type code not listed throws here, so sql_variant, user-defined types and
            // table-valued parameters are refused by this stub, while SQL Server accepts them in
            // RPC requests.
            default: throw new NotSupportedException("TDS type 0x" + t.Code.ToString("X2") + " is not supported");
        }
        return t;
    }

    /// <summary>Reads one value of this type (DBNull for null).</summary>
    public object ReadValue(TdsReader r)
    {
        int len;
        switch (Code)
        {
            case INT1: case BIT: case INT2: case INT4: case INT8: case FLT4: case FLT8:
            case MONEY: case MONEY4: case DATETIME: case DATETIM4:
                len = Length; break;
            case BIGVARCHR: case BIGCHAR: case NVARCHAR: case NCHAR: case BIGVARBIN: case BIGBINARY: case XML:
                if (Length == 0xFFFF)
                {
                    var plp = r.Plp();
                    return plp == null ? DBNull.Value : Decode(plp);
                }
                len = r.UShort();
                if (len == 0xFFFF) return DBNull.Value;
                return Decode(r.Bytes(len));
            case TEXT: case NTEXT: case IMAGE:
                len = r.Int();
                if (len < 0) return DBNull.Value;
                return Decode(r.Bytes(len));
            default:
                len = r.Byte();
                if (len == 0) return DBNull.Value;
                break;
        }
        var b = r.Bytes(len);
        var s = b.AsSpan();
        switch (Code)
        {
            case INT1: case INT2: case INT4: case INT8: case INTN:
                return len switch { 1 => (object)b[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(s), 4 => BinaryPrimitives.ReadInt32LittleEndian(s), _ => BinaryPrimitives.ReadInt64LittleEndian(s) };
            case BIT: case BITN: return b[0] != 0;
            case FLT4: case FLT8: case FLTN:
                return len == 4 ? BinaryPrimitives.ReadSingleLittleEndian(s) : BinaryPrimitives.ReadDoubleLittleEndian(s);
            case MONEY: case MONEY4: case MONEYN:
                return len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(s) / 10000m
                    : (((long)BinaryPrimitives.ReadInt32LittleEndian(s) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(4))) / 10000m;
            case DECIMALN: case NUMERICN:
                {
                    var m = new BigInteger(s.Slice(1), isUnsigned: true);
                    if (b[0] == 0) m = -m;
                    return (decimal)m / (decimal)BigInteger.Pow(10, Scale);
                }
            case DATETIME: case DATETIM4: case DATETIMN:
                if (len == 4)
                    return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(s)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(s.Slice(2)));
                return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(s))
                    .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(4)) * (TimeSpan.TicksPerSecond / 300.0)));
            case DATEN: return Date(s);
            case TIMEN: return new TimeSpan(Time(s, Scale));
            case DATETIME2N: return Date(s.Slice(len - 3)).AddTicks(Time(s, Scale));
            case DATETIMEOFFSETN:
                // This stub returns only the clock time in the sender's offset as a DateTime and
                // drops the offset, while SQL Server keeps a datetimeoffset value with its offset.
                return new DateTimeOffset(Date(s.Slice(len - 5)).AddTicks(Time(s, Scale)), TimeSpan.Zero)
                    .ToOffset(TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(s.Slice(len - 2)))).DateTime;
            case GUIDN: return new Guid(b);
        }
        throw new NotSupportedException("TDS type 0x" + Code.ToString("X2"));
    }

    /// <summary>
    /// Single-byte text is always decoded as Latin-1, because the collation that TYPE_INFO carries
    /// was skipped when the type was read. SQL Server uses the code page of that collation instead.
    /// </summary>
    object Decode(byte[] b) => Code switch
    {
        NVARCHAR or NCHAR or NTEXT or XML => Encoding.Unicode.GetString(b),
        BIGVARCHR or BIGCHAR or TEXT => Encoding.Latin1.GetString(b),
        _ => b,
    };

    static DateTime Date(ReadOnlySpan<byte> s) => DateTime.MinValue.AddDays(s[0] | s[1] << 8 | s[2] << 16);

    static long Time(ReadOnlySpan<byte> s, int scale)
    {
        long v = 0;
        int n = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
        for (int i = n - 1; i >= 0; i--) v = v << 8 | s[i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }
}

/// <summary>Builds the token stream of one reply.</summary>
class TdsWriter
{
    public readonly MemoryStream Ms = new MemoryStream();
    int lastDone = -1;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

    public void Byte(int b) => Ms.WriteByte((byte)b);
    public void UShort(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Ms.Write(b); }
    public void Int(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Ms.Write(b); }
    public void Long(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Ms.Write(b); }
    public void Bytes(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public const int DONE_MORE = 1, DONE_ERROR = 2, DONE_INXACT = 4, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    public const byte TOKEN_DONE = 0xFD, TOKEN_DONEPROC = 0xFE, TOKEN_DONEINPROC = 0xFF;

    public void Done(byte token, int status, int curCmd, long count)
    {
        lastDone = (int)Ms.Position;
        Byte(token); UShort(status); UShort(curCmd); Long(count);
    }

    /// <summary>Clears DONE_MORE on the last DONE token, so the client sees the end of the reply.</summary>
    public void EndReply()
    {
        if (lastDone < 0) { Done(TOKEN_DONE, 0, 0, 0); return; }
        var buf = Ms.GetBuffer();
        buf[lastDone + 1] &= 0xFE;
    }

    public void Error(int number, string message, byte cls = 16, byte state = 1)
    {
        var body = new TdsWriter();
        body.Int(number); body.Byte(state); body.Byte(cls);
        // The server name, the empty procedure name and line number 1 are fixed in this stub. SQL
        // Server reports its own instance name and the procedure and line where the error arose.
        body.UsVarChar(message); body.BVarChar("MARIADB"); body.BVarChar(""); body.Int(1);
        Byte(0xAA); UShort((int)body.Ms.Length); Bytes(body.Ms.ToArray());
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3); UShort(3 + newValue.Length + oldValue.Length);
        Byte(type); Byte(newValue.Length); Bytes(newValue); Byte(oldValue.Length); Bytes(oldValue);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3); UShort(3 + 2 * (newValue.Length + oldValue.Length));
        Byte(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        Byte(0xAD); UShort(1 + 4 + 1 + prog.Length * 2 + 4);
        // The TDS version and program version are fixed bytes here, whatever the client's login
        // asked for. SQL Server acknowledges the version it agreed with that client.
        Byte(1); Bytes(new byte[] { 0x74, 0, 0, 4 }); BVarChar(prog); Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
    }

    public void ReturnStatus(int v) { Byte(0x79); Int(v); }

    public void ColMetadata(IList<Column> cols)
    {
        Byte(0x81); UShort(cols.Count);
        foreach (var c in cols)
        {
            // every column is sent as nullable, so each value carries its length (as the N types do)
            Int(0); UShort(1 | (c.Identity ? 0x10 : 0) | 0x08);
            Byte(c.Code);
            switch (c.Code)
            {
                case TdsType.INTN: case TdsType.BITN: case TdsType.FLTN: case TdsType.DATETIMN: case TdsType.GUIDN: Byte(c.Length); break;
                // Decimal columns are always described with length 17 and precision 38, and time
                // columns with scale 7, whatever the source column was. SQL Server reports each
                // column's real precision and scale, and marks it nullable only when it is.
                case TdsType.DECIMALN: Byte(17); Byte(38); Byte(c.Scale); break;
                case TdsType.TIMEN: Byte(7); break;
                // Every text column carries the one fixed collation from Collation, while SQL
                // Server sends the collation of each column.
                case TdsType.NVARCHAR: UShort(c.Length); Bytes(Collation); break;
                case TdsType.BIGVARBIN: UShort(c.Length); break;
            }
            BVarChar(c.Name);
        }
    }

    public void Row(IList<Column> cols, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], values[i]);
    }

    void Value(Column c, object v)
    {
        bool plp = c.Length == 0xFFFF && c.Code is TdsType.NVARCHAR or TdsType.BIGVARBIN;
        if (v == null || v is DBNull)
        {
            if (plp) Long(-1);
            else if (c.Code is TdsType.NVARCHAR or TdsType.BIGVARBIN) UShort(0xFFFF);
            else Byte(0);
            return;
        }
        switch (c.Code)
        {
            case TdsType.INTN:
                Byte(c.Length);
                if (c.Length == 1) Byte(Convert.ToByte(v));
                else if (c.Length == 2) UShort(Convert.ToInt16(v));
                else if (c.Length == 4) Int(Convert.ToInt32(v));
                else Long(Convert.ToInt64(v));
                break;
            case TdsType.BITN: Byte(1); Byte(Convert.ToBoolean(v) ? 1 : 0); break;
            case TdsType.FLTN:
                Byte(c.Length);
                if (c.Length == 4) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteSingleLittleEndian(b, Convert.ToSingle(v)); Ms.Write(b); }
                else { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteDoubleLittleEndian(b, Convert.ToDouble(v)); Ms.Write(b); }
                break;
            case TdsType.DECIMALN:
                {
                    decimal d = Convert.ToDecimal(v);
                    var m = ScaleTo(d, c.Scale);
                    Byte(17); Byte(m.Sign >= 0 ? 1 : 0);
                    var mb = new byte[16];
                    BigInteger.Abs(m).TryWriteBytes(mb, out _, isUnsigned: true);
                    Bytes(mb);
                    break;
                }
            case TdsType.DATETIMN:
                {
                    var dt = (DateTime)v;
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    long t = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (t >= 300L * 86400) { days++; t = 0; }
                    Byte(8); Int(days); Int((int)t);
                    break;
                }
            case TdsType.DATEN:
                {
                    int days = (int)(((DateTime)v).Date.Ticks / TimeSpan.TicksPerDay);
                    Byte(3); Byte(days); Byte(days >> 8); Byte(days >> 16);
                    break;
                }
            case TdsType.TIMEN:
                {
                    long t = ((TimeSpan)v).Ticks;
                    Byte(5); for (int i = 0; i < 5; i++) Byte((int)(t >> (8 * i)));
                    break;
                }
            case TdsType.GUIDN: Byte(16); Bytes(((Guid)v).ToByteArray()); break;
            case TdsType.NVARCHAR:
            case TdsType.BIGVARBIN:
                {
                    var b = c.Code == TdsType.NVARCHAR ? Encoding.Unicode.GetBytes(Column.Text(v)) : (byte[])v;
                    if (!plp) { UShort(b.Length); Bytes(b); break; }
                    Long(b.Length);
                    if (b.Length > 0) { Int(b.Length); Bytes(b); }
                    Int(0);
                    break;
                }
        }
    }

    static BigInteger ScaleTo(decimal d, int scale)
    {
        int[] bits = decimal.GetBits(d);
        var m = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        int sc = (bits[3] >> 16) & 0xFF;
        if (sc < scale) m *= BigInteger.Pow(10, scale - sc);
        else if (sc > scale)
        {
            var div = BigInteger.Pow(10, sc - scale);
            m = (m + div / 2) / div;
        }
        return bits[3] < 0 ? -m : m;
    }
}

/// <summary>A result column: its name and the TDS type chosen for the values that MariaDB gave.</summary>
class Column
{
    public string Name;
    public byte Code;
    public int Length;
    public byte Scale;
    public bool Identity;

    public static string Text(object v) => v switch
    {
        string s => s,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
        byte[] b => Encoding.UTF8.GetString(b),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };
}
