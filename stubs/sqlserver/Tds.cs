// SQL Server's stand-in: TDS wire encoding (packets, tokens, parameter values, column types).
using System.Numerics;
using System.Text;

namespace SqlServerStub;

/// Reads the payload of one client message (little-endian fields, UCS-2 strings).
class TdsReader
{
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
    public bool AtEnd => Pos >= b.Length;
    public byte Peek() => b[Pos];
    public byte Byte() => b[Pos++];
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
    public ushort UShort() { ushort v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public uint UInt() { uint v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
    public ulong ULong() { ulong v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
    public string Ucs2(int chars) { string s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(Byte());

    /// ALL_HEADERS at the start of SQL batch and RPC requests: skipped.
    public void SkipAllHeaders()
    {
        int total = BitConverter.ToInt32(b, Pos);
        if (total >= 4 && Pos + total <= b.Length) Pos += total;
    }

    byte[] Plp()
    {
        ulong total = ULong();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            uint chunk = UInt();
            if (chunk == 0) break;
            ms.Write(b, Pos, (int)chunk);
            Pos += (int)chunk;
        }
        return ms.ToArray();
    }

    static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

    /// Type code and scale of the last TypedValue read (an output parameter is sent back in the caller's type).
    public byte LastType, LastScale;

    /// Reads a TYPE_INFO and the value that follows it (an RPC parameter); NULL is DBNull.Value.
    public object TypedValue()
    {
        byte type = Byte();
        LastType = type;
        LastScale = type == 0x6A || type == 0x6C ? b[Pos + 2] : (byte)0;
        switch (type)
        {
            // fixed-length types
            case 0x30: return (int)Byte();                  // TINYINT
            case 0x32: return Byte() != 0;                  // BIT
            case 0x34: return (int)BitConverter.ToInt16(Bytes(2)); // SMALLINT
            case 0x38: return Int();                        // INT
            case 0x7F: return (long)ULong();                // BIGINT
            case 0x3B: return (double)BitConverter.ToSingle(Bytes(4));
            case 0x3E: return BitConverter.ToDouble(Bytes(8));
            case 0x3D: return DateTimeValue(8, Bytes(8));
            case 0x3A: return DateTimeValue(4, Bytes(4));
            case 0x3C: return MoneyValue(8, Bytes(8));
            case 0x7A: return MoneyValue(4, Bytes(4));
            case 0x1F: return DBNull.Value;                 // NULLTYPE
            // byte-length types: TYPE_INFO has a max length byte, the value a length byte
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                Byte();
                int len = Byte();
                if (len == 0) return DBNull.Value;
                byte[] v = Bytes(len);
                switch (type)
                {
                    case 0x26: return len switch { 1 => (int)v[0], 2 => (int)BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => (object)BitConverter.ToInt64(v) };
                    case 0x68: return v[0] != 0;
                    case 0x6D: return len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
                    case 0x6E: return MoneyValue(len, v);
                    case 0x6F: return DateTimeValue(len, v);
                    default: return new Guid(v);
                }
            }
            case 0x6A: case 0x6C:                            // DECIMALN / NUMERICN
            {
                Byte(); Byte(); byte scale = Byte();
                int len = Byte();
                if (len == 0) return DBNull.Value;
                bool positive = Byte() == 1;
                var mag = new BigInteger(Bytes(len - 1), isUnsigned: true, isBigEndian: false);
                decimal d = (decimal)mag;
                for (int i = 0; i < scale; i++) d /= 10m;
                return positive ? d : -d;
            }
            case 0x28:                                       // DATE
            {
                int len = Byte();
                if (len == 0) return DBNull.Value;
                return DateTime.MinValue.AddDays(Int3());
            }
            case 0x29: case 0x2A: case 0x2B:                 // TIME, DATETIME2, DATETIMEOFFSET
            {
                byte scale = Byte();
                int len = Byte();
                if (len == 0) return DBNull.Value;
                int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                byte[] t = Bytes(timeLen);
                long units = 0;
                for (int i = timeLen - 1; i >= 0; i--) units = (units << 8) | t[i];
                for (int i = scale; i < 7; i++) units *= 10;
                var time = new TimeSpan(units);
                if (type == 0x29) return time;
                DateTime dt = DateTime.MinValue.AddDays(Int3()).Add(time);
                // The UTC value is shifted to the sent offset and the offset is then dropped, so a
                // plain DateTime comes back; SQL Server keeps a datetimeoffset parameter together
                // with its offset.
                if (type == 0x2B) { short offsetMin = (short)UShort(); return new DateTimeOffset(dt, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(offsetMin)).DateTime; }
                return dt;
            }
            // two-byte-length types (or PLP when the max length is 0xFFFF)
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                ushort max = UShort();
                bool text = type != 0xA5 && type != 0xAD;
                // The collation bytes are skipped, and varchar and text values are decoded as
                // Latin-1 whatever collation was sent; SQL Server decodes them with the code page
                // of that collation.
                if (text) Bytes(5);                          // collation
                byte[] v;
                if (max == 0xFFFF) v = Plp();
                else { ushort len = UShort(); v = len == 0xFFFF ? null : Bytes(len); }
                if (v == null) return DBNull.Value;
                if (!text) return v;
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
            }
            // four-byte-length types: NTEXT, TEXT, IMAGE
            case 0x63: case 0x23: case 0x22:
            {
                Int();
                if (type != 0x22) Bytes(5);
                int len = Int();
                if (len < 0) return DBNull.Value;
                byte[] v = Bytes(len);
                return type == 0x63 ? Encoding.Unicode.GetString(v) : type == 0x23 ? Encoding.Latin1.GetString(v) : v;
            }
            default:
                // Parameter types outside this switch, such as xml, sql_variant or table-valued
                // parameters, throw here, while SQL Server accepts them as RPC parameters.
                throw new NotSupportedException($"parameter type 0x{type:X2} not supported by the stand-in");
        }
    }

    int Int3() { int v = b[Pos] | (b[Pos + 1] << 8) | (b[Pos + 2] << 16); Pos += 3; return v; }

    static DateTime DateTimeValue(int len, byte[] v)
    {
        if (len == 4) return Base1900.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
        int days = BitConverter.ToInt32(v, 0);
        uint ticks = BitConverter.ToUInt32(v, 4);      // 1/300 s since midnight
        return Base1900.AddDays(days).AddTicks((long)Math.Round(ticks * 10000000.0 / 300));
    }

    static decimal MoneyValue(int len, byte[] v)
    {
        long units = len == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4);
        return units / 10000m;
    }
}

/// Builds the token stream of one server reply.
class TdsWriter
{
    public readonly MemoryStream Buf = new MemoryStream();
    public void Byte(byte v) => Buf.WriteByte(v);
    public void Bytes(byte[] v) => Buf.Write(v, 0, v.Length);
    public void UShort(int v) { Buf.WriteByte((byte)v); Buf.WriteByte((byte)(v >> 8)); }
    public void Int(int v) => Bytes(BitConverter.GetBytes(v));
    public void Long(long v) => Bytes(BitConverter.GetBytes(v));
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { s ??= ""; if (s.Length > 65535) s = s[..65535]; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// A token with a two-byte length prefix (LOGINACK, ENVCHANGE, ERROR...): body written by f.
    public void LengthToken(byte token, Action<TdsWriter> f)
    {
        var inner = new TdsWriter();
        f(inner);
        Byte(token);
        UShort((int)inner.Buf.Length);
        Bytes(inner.Buf.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        LengthToken(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdExecute = 0xE0;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    public void DoneToken(byte token, ushort status, ushort curCmd, long count)
    {
        Byte(token); UShort(status); UShort(curCmd); Long(count);
    }

    public void Error(int number, byte cls, string message, string proc)
    {
        LengthToken(0xAA, w =>
        {
            w.Int(number); w.Byte(1); w.Byte(cls);
            // State, server name and line number are fixed values here (1, SQLSTANDIN, 1); SQL
            // Server sends the error's own state, its instance name and the line where the error
            // was raised.
            w.USVarChar(message); w.BVarChar("SQLSTANDIN"); w.BVarChar(proc ?? ""); w.Int(1);
        });
    }
}

/// The TDS type a result column or return value is sent as.
class ColType
{
    public enum K { TinyInt, SmallInt, Int, BigInt, Bit, Decimal, Real, Float, DateTime, Time, Guid, NVarChar, NVarCharMax, VarBinary, VarBinaryMax }
    public K Kind;
    public byte Scale;

    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

    /// Picks the type for a column of CLR type t holding the given values (all rows are read first).
    public static ColType For(Type t, IEnumerable<object> values, int? schemaScale)
    {
        K k;
        if (t == typeof(byte)) k = K.TinyInt;
        else if (t == typeof(short) || t == typeof(sbyte)) k = K.SmallInt;
        else if (t == typeof(int) || t == typeof(ushort)) k = K.Int;
        else if (t == typeof(ulong)) k = values.Any(v => v is ulong u && u > long.MaxValue) ? K.Decimal : K.BigInt;
        else if (t == typeof(long) || t == typeof(uint)) k = K.BigInt;
        else if (t == typeof(bool)) k = K.Bit;
        else if (t == typeof(decimal)) k = K.Decimal;
        else if (t == typeof(float)) k = K.Real;
        else if (t == typeof(double)) k = K.Float;
        else if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) k = K.DateTime;
        else if (t == typeof(TimeSpan)) k = K.Time;
        else if (t == typeof(Guid)) k = K.Guid;
        else if (t == typeof(byte[])) k = values.Any(v => v is byte[] a && a.Length > 8000) ? K.VarBinaryMax : K.VarBinary;
        else k = values.Any(v => v != null && v is not DBNull && Convert.ToString(v).Length > 4000) ? K.NVarCharMax : K.NVarChar;
        var ct = new ColType { Kind = k };
        if (k == K.Decimal)
        {
            int scale = t == typeof(ulong) ? 0 : schemaScale ?? values.OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max();
            ct.Scale = (byte)Math.Clamp(scale, 0, 28);
        }
        return ct;
    }

    /// The type an output parameter goes back in: the caller's own parameter type where it is a common one.
    public static ColType ForParam(byte callerType, byte callerScale, object v)
    {
        bool isNull = v == null || v is DBNull;
        K? k = callerType switch
        {
            0xE7 or 0xEF or 0xA7 or 0xAF or 0x63 or 0x23 => K.NVarChar,
            0x26 or 0x38 => v is long || v is ulong ? K.BigInt : K.Int,
            0x7F => K.BigInt,
            0x68 or 0x32 => K.Bit,
            0x6A or 0x6C => K.Decimal,
            0x6F or 0x3D => K.DateTime,
            0x24 => K.Guid,
            0x6D or 0x3E => K.Float,
            _ => null
        };
        if (k == null || isNull) return For(isNull ? typeof(string) : v.GetType(), new[] { v }, null);
        if (k == K.NVarChar && Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture).Length > 4000) k = K.NVarCharMax;
        return new ColType { Kind = k.Value, Scale = callerScale };
    }

    public void WriteTypeInfo(TdsWriter w)
    {
        switch (Kind)
        {
            case K.TinyInt: w.Byte(0x26); w.Byte(1); break;
            case K.SmallInt: w.Byte(0x26); w.Byte(2); break;
            case K.Int: w.Byte(0x26); w.Byte(4); break;
            case K.BigInt: w.Byte(0x26); w.Byte(8); break;
            case K.Bit: w.Byte(0x68); w.Byte(1); break;
            // Every decimal column is described with precision 38 and the chosen scale; SQL Server
            // reports the column's own declared or computed precision.
            case K.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte(Scale); break;
            case K.Real: w.Byte(0x6D); w.Byte(4); break;
            case K.Float: w.Byte(0x6D); w.Byte(8); break;
            case K.DateTime: w.Byte(0x6F); w.Byte(8); break;
            case K.Time: w.Byte(0x29); w.Byte(7); break;
            case K.Guid: w.Byte(0x24); w.Byte(16); break;
            case K.NVarChar: w.Byte(0xE7); w.UShort(8000); w.Bytes(Collation); break;
            case K.NVarCharMax: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation); break;
            case K.VarBinary: w.Byte(0xA5); w.UShort(8000); break;
            case K.VarBinaryMax: w.Byte(0xA5); w.UShort(0xFFFF); break;
        }
    }

    static string Str(object v) => v is bool bv ? (bv ? "1" : "0") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

    public void WriteValue(TdsWriter w, object v)
    {
        bool isNull = v == null || v is DBNull;
        if (Kind == K.DateTime && !isNull)
        {
            DateTime d = v is DateTimeOffset o ? o.DateTime : Convert.ToDateTime(v);
            // A date before 1753 goes out as NULL here; SQL Server cannot hold such a value in
            // datetime and raises an out-of-range error instead of returning NULL.
            if (d.Year < 1753) isNull = true;                // zero dates and dates SQL Server's datetime can't hold
        }
        switch (Kind)
        {
            case K.NVarChar:
                if (isNull) { w.UShort(0xFFFF); return; }
                byte[] s = Encoding.Unicode.GetBytes(Str(v));
                w.UShort(s.Length); w.Bytes(s); return;
            case K.VarBinary:
                if (isNull) { w.UShort(0xFFFF); return; }
                w.UShort(((byte[])v).Length); w.Bytes((byte[])v); return;
            case K.NVarCharMax: case K.VarBinaryMax:
                if (isNull) { w.Long(-1); return; }
                byte[] p = Kind == K.VarBinaryMax ? (byte[])v : Encoding.Unicode.GetBytes(Str(v));
                w.Long(p.Length);
                if (p.Length > 0) { w.Int(p.Length); w.Bytes(p); }
                w.Int(0);
                return;
        }
        if (isNull) { w.Byte(0); return; }
        switch (Kind)
        {
            case K.TinyInt: w.Byte(1); w.Byte(Convert.ToByte(v)); break;
            case K.SmallInt: w.Byte(2); w.Bytes(BitConverter.GetBytes(Convert.ToInt16(v))); break;
            case K.Int: w.Byte(4); w.Int(Convert.ToInt32(v)); break;
            case K.BigInt: w.Byte(8); w.Long(Convert.ToInt64(v)); break;
            case K.Bit: w.Byte(1); w.Byte(Convert.ToBoolean(v) ? (byte)1 : (byte)0); break;
            case K.Real: w.Byte(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); break;
            case K.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case K.Guid: w.Byte(16); w.Bytes((v is Guid g ? g : Guid.Parse(Convert.ToString(v))).ToByteArray()); break;
            case K.Decimal:
            {
                decimal d = Math.Round(Convert.ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
                var bits = decimal.GetBits(d);
                var mag = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | new BigInteger((uint)bits[0]);
                int valScale = (bits[3] >> 16) & 0xFF;
                mag *= BigInteger.Pow(10, Scale - valScale);
                byte[] m = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
                w.Byte(17); w.Byte(d < 0 ? (byte)0 : (byte)1);
                var b16 = new byte[16]; Array.Copy(m, b16, Math.Min(16, m.Length)); w.Bytes(b16);
                break;
            }
            case K.DateTime:
            {
                DateTime d = v is DateTimeOffset o ? o.DateTime : Convert.ToDateTime(v);
                int days = (d.Date - Base1900).Days;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / 10000000);
                if (ticks >= 25920000) { days++; ticks = 0; }
                w.Byte(8); w.Int(days); w.Int((int)ticks);
                break;
            }
            case K.Time:
            {
                long t = ((TimeSpan)v).Ticks;
                // A negative or day-long span is wrapped into one day, so -1 hour is sent as
                // 23:00; SQL Server's time type cannot hold such values and rejects them instead
                // of wrapping.
                if (t < 0 || t >= TimeSpan.TicksPerDay) t = ((t % TimeSpan.TicksPerDay) + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay;
                w.Byte(5); w.Bytes(BitConverter.GetBytes(t)[..5]);
                break;
            }
        }
    }
}
