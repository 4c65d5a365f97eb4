// Stand-in for SQL Server (a loopback TDS endpoint handing the statements to SQLite): the TDS 7.4 encoding,
// response tokens written into packets and request payloads (with typed RPC parameter values) read.
using System.Buffers.Binary;
using System.Text;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>Writes the tokens of a response and cuts them into packets.</summary>
    internal sealed class TdsWriter
    {
        public const ushort DoneMore = 0x01;
        public const ushort DoneError = 0x02;
        public const ushort DoneCount = 0x10;
        public const ushort DoneAttention = 0x20;

        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream buffer = new MemoryStream();

        public void Byte(byte value) => buffer.WriteByte(value);

        public void UShort(int value) => Span(2, s => BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)value));

        public void Int(int value) => Span(4, s => BinaryPrimitives.WriteInt32LittleEndian(s, value));

        public void Long(long value) => Span(8, s => BinaryPrimitives.WriteInt64LittleEndian(s, value));

        public void Bytes(byte[] value) => buffer.Write(value, 0, value.Length);

        public void BVarChar(string value)
        {
            Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarChar(string value)
        {
            UShort(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            byte[] newBytes = Encoding.Unicode.GetBytes(newValue);
            byte[] oldBytes = Encoding.Unicode.GetBytes(oldValue);
            EnvChange(type, newBytes, oldBytes, true);
        }

        /// <summary>ENVCHANGE with byte values (collation, transaction descriptors); <paramref name="chars"/> gives string lengths in characters.</summary>
        public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool chars = false)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte((byte)(chars ? newValue.Length / 2 : newValue.Length));
            Bytes(newValue);
            Byte((byte)(chars ? oldValue.Length / 2 : oldValue.Length));
            Bytes(oldValue);
        }

        /// <summary>
        /// The collation reported is always this one fixed value, whereas SQL Server reports the
        /// collation that the server or database is configured with.
        /// </summary>
        public void EnvChangeCollation() => EnvChange(7, Collation, Array.Empty<byte>());

        /// <summary>
        /// The acknowledgment always carries the same fixed TDS version and server version bytes,
        /// whereas SQL Server reports its own version and the protocol version it settles on with
        /// the client.
        /// </summary>
        public void LoginAck()
        {
            const string program = "Microsoft SQL Server";
            Byte(0xAD);
            UShort(1 + 4 + 1 + program.Length * 2 + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            Bytes(new byte[] { 16, 0, 0x03, 0xE8 });
        }

        /// <summary>
        /// Every error goes out with state 1, an empty procedure name and line number 1, and long
        /// messages are cut to 4000 characters. SQL Server instead fills in the actual state,
        /// procedure and line where the error arose.
        /// </summary>
        public void Error(int number, string message, string server, byte severity = 16)
        {
            message = message.Length > 4000 ? message.Substring(0, 4000) : message;
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number);
            Byte(1);
            Byte(severity);
            UsVarChar(message);
            BVarChar(server);
            BVarChar(string.Empty);
            Int(1);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(count);
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int(value);
        }

        /// <summary>COLMETADATA: text and binary as (max) PLP columns, datetime2 with scale 7.</summary>
        public void ColumnMetadata(List<KeyValuePair<string, SqlType>> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (KeyValuePair<string, SqlType> column in columns)
            {
                // Every column gets user type 0 and flags 0x0001 (nullable and nothing else). Text
                // and binary columns always go out as nvarchar(max) or varbinary(max) with the
                // fixed collation, whereas SQL Server describes each column's declared type,
                // length, nullability and collation.
                Int(0);
                UShort(0x0001);
                SqlType type = column.Value;
                switch (type.Kind)
                {
                    case SqlKind.TinyInt: Byte(0x26); Byte(1); break;
                    case SqlKind.SmallInt: Byte(0x26); Byte(2); break;
                    case SqlKind.Int: Byte(0x26); Byte(4); break;
                    case SqlKind.BigInt: Byte(0x26); Byte(8); break;
                    case SqlKind.Bit: Byte(0x68); Byte(1); break;
                    case SqlKind.Float: Byte(0x6D); Byte(8); break;
                    case SqlKind.Real: Byte(0x6D); Byte(4); break;
                    case SqlKind.Decimal: Byte(0x6C); Byte(17); Byte(type.Precision); Byte(type.Scale); break;
                    case SqlKind.Guid: Byte(0x24); Byte(16); break;
                    case SqlKind.DateTime: Byte(0x6F); Byte(8); break;
                    case SqlKind.DateTime2: Byte(0x2A); Byte(7); break;
                    case SqlKind.Date: Byte(0x28); break;
                    case SqlKind.Time: Byte(0x29); Byte(7); break;
                    case SqlKind.DateTimeOffset: Byte(0x2B); Byte(7); break;
                    case SqlKind.VarBinary: Byte(0xA5); UShort(0xFFFF); break;
                    default: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                }
                BVarChar(column.Key.Length > 128 ? column.Key.Substring(0, 128) : column.Key);
            }
        }

        /// <summary>ROW of values already converted to the columns' types (<see cref="SqlType.FromStorage"/>).</summary>
        public void Row(List<KeyValuePair<string, SqlType>> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                Value(columns[i].Value, values[i]);
            }
        }

        /// <summary>The packets of the response (type 0x04), at most <paramref name="packetSize"/> bytes each.</summary>
        public List<byte[]> ToPackets(int packetSize, ushort spid)
        {
            var packets = new List<byte[]>();
            byte[] data = buffer.ToArray();
            int offset = 0;
            byte id = 1;
            do
            {
                int length = Math.Min(packetSize - 8, data.Length - offset);
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length >= data.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), spid);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, length);
                packets.Add(packet);
                offset += length;
            }
            while (offset < data.Length);
            return packets;
        }

        private void Value(SqlType type, object value)
        {
            if (value == null)
            {
                switch (type.Kind)
                {
                    case SqlKind.NVarChar:
                    case SqlKind.VarBinary:
                        Long(-1);
                        break;
                    default:
                        Byte(0);
                        break;
                }
                return;
            }
            switch (type.Kind)
            {
                case SqlKind.TinyInt: Byte(1); Byte((byte)(long)value); break;
                case SqlKind.SmallInt: Byte(2); UShort((short)(long)value); break;
                case SqlKind.Int: Byte(4); Int((int)(long)value); break;
                case SqlKind.BigInt: Byte(8); Long((long)value); break;
                case SqlKind.Bit: Byte(1); Byte((bool)value ? (byte)1 : (byte)0); break;
                case SqlKind.Float: Byte(8); Long(BitConverter.DoubleToInt64Bits((double)value)); break;
                case SqlKind.Real: Byte(4); Int(BitConverter.SingleToInt32Bits((float)(double)value)); break;
                case SqlKind.Decimal: Numeric((decimal)value, type.Scale); break;
                case SqlKind.Guid: Byte(16); Bytes(((Guid)value).ToByteArray()); break;
                case SqlKind.DateTime: LegacyDateTime((DateTime)value); break;
                case SqlKind.DateTime2: Byte(8); TimeOfDay(((DateTime)value).TimeOfDay); Days((DateTime)value); break;
                case SqlKind.Date: Byte(3); Days((DateTime)value); break;
                case SqlKind.Time: Byte(5); TimeOfDay((TimeSpan)value); break;
                case SqlKind.DateTimeOffset:
                    var offset = (DateTimeOffset)value;
                    Byte(10);
                    TimeOfDay(offset.UtcDateTime.TimeOfDay);
                    Days(offset.UtcDateTime);
                    UShort((short)offset.Offset.TotalMinutes);
                    break;
                case SqlKind.VarBinary: Plp((byte[])value); break;
                default: Plp(Encoding.Unicode.GetBytes((string)value)); break;
            }
        }

        private void Plp(byte[] data)
        {
            Long(data.Length);
            if (data.Length > 0)
            {
                Int(data.Length);
                Bytes(data);
            }
            Int(0);
        }

        private void Numeric(decimal value, byte scale)
        {
            decimal scaled = Math.Round(Math.Abs(value) * Pow10(scale));
            int[] bits = decimal.GetBits(scaled);
            Byte(17);
            Byte(value < 0 ? (byte)0 : (byte)1);
            Int(bits[0]);
            Int(bits[1]);
            Int(bits[2]);
            Int(0);
        }

        public static decimal Pow10(int exponent)
        {
            decimal value = 1;
            for (int i = 0; i < exponent; i++)
            {
                value *= 10;
            }
            return value;
        }

        private void LegacyDateTime(DateTime value)
        {
            Byte(8);
            Int((value.Date - new DateTime(1900, 1, 1)).Days);
            Int((int)Math.Round(value.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
        }

        private void TimeOfDay(TimeSpan time)
        {
            long ticks = time.Ticks;
            Span(5, s =>
            {
                for (int i = 0; i < 5; i++)
                {
                    s[i] = (byte)(ticks >> (8 * i));
                }
            });
        }

        private void Days(DateTime value)
        {
            int days = (value.Date - System.DateTime.MinValue).Days;
            Span(3, s =>
            {
                s[0] = (byte)days;
                s[1] = (byte)(days >> 8);
                s[2] = (byte)(days >> 16);
            });
        }

        private void Span(int length, SpanAction write)
        {
            Span<byte> bytes = stackalloc byte[8];
            write(bytes.Slice(0, length));
            buffer.Write(bytes.Slice(0, length));
        }

        private delegate void SpanAction(Span<byte> span);
    }

    /// <summary>Reads a request payload: little-endian numbers, UCS-2 strings, RPC parameter values by their TYPE_INFO.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] data;

        public TdsReader(byte[] data, int position = 0)
        {
            this.data = data;
            Position = position;
        }

        public int Position { get; set; }

        public bool AtEnd => Position >= data.Length;

        public byte Byte() => data[Position++];

        public ushort UShort() => Read(2, s => BinaryPrimitives.ReadUInt16LittleEndian(s));

        public int Int() => Read(4, s => BinaryPrimitives.ReadInt32LittleEndian(s));

        public long Long() => Read(8, s => BinaryPrimitives.ReadInt64LittleEndian(s));

        public byte[] Bytes(int count)
        {
            byte[] bytes = data.AsSpan(Position, count).ToArray();
            Position += count;
            return bytes;
        }

        public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));

        public string BVarChar() => Chars(Byte());

        /// <summary>Skips the ALL_HEADERS of a SQL batch, RPC or transaction manager request.</summary>
        public void SkipAllHeaders()
        {
            // The headers are stepped over unread, so a transaction descriptor or outstanding
            // request count sent in them has no effect here, whereas SQL Server reads and uses
            // them.
            int length = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Position));
            Position += length;
        }

        /// <summary>Reads a TYPE_INFO and the value after it: the SQL Server type and the .NET value (null for NULL).</summary>
        public (SqlType Type, object Value) TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26:
                    {
                        Byte();
                        int length = Byte();
                        SqlType sqlType = length switch { 1 => new SqlType(SqlKind.TinyInt), 2 => new SqlType(SqlKind.SmallInt), 8 => SqlType.BigInt, _ => SqlType.Int };
                        return (sqlType, length switch { 0 => null, 1 => (object)(long)Byte(), 2 => (long)(short)UShort(), 4 => (long)Int(), _ => Long() });
                    }
                case 0x68:
                    {
                        Byte();
                        return (SqlType.Bit, Byte() == 0 ? null : (object)(Byte() != 0));
                    }
                case 0x6D:
                    {
                        Byte();
                        int length = Byte();
                        return (SqlType.Float, length switch { 0 => null, 4 => (object)(double)BitConverter.Int32BitsToSingle(Int()), _ => BitConverter.Int64BitsToDouble(Long()) });
                    }
                case 0x6A:
                case 0x6C:
                    {
                        Byte();
                        byte precision = Byte();
                        byte scale = Byte();
                        int length = Byte();
                        if (length == 0)
                        {
                            return (new SqlType(SqlKind.Decimal, precision, scale), null);
                        }
                        bool positive = Byte() == 1;
                        byte[] magnitude = Bytes(length - 1);
                        var digits = new System.Numerics.BigInteger(magnitude, isUnsigned: true);
                        decimal value = (decimal)digits / TdsWriter.Pow10(scale);
                        return (new SqlType(SqlKind.Decimal, precision, scale), positive ? value : -value);
                    }
                case 0x24:
                    {
                        Byte();
                        int length = Byte();
                        return (SqlType.Guid, length == 0 ? null : (object)new Guid(Bytes(16)));
                    }
                case 0x6F:
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0)
                        {
                            return (new SqlType(SqlKind.DateTime), null);
                        }
                        DateTime value = length == 4
                            ? new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort())
                            : new DateTime(1900, 1, 1).AddDays(Int()).AddTicks((long)Math.Round((uint)Int() * (double)TimeSpan.TicksPerSecond / 300));
                        return (new SqlType(SqlKind.DateTime), value);
                    }
                case 0x28:
                    {
                        int length = Byte();
                        return (new SqlType(SqlKind.Date), length == 0 ? null : (object)DateTime.MinValue.AddDays(Read3()));
                    }
                case 0x29:
                case 0x2A:
                case 0x2B:
                    {
                        byte scale = Byte();
                        int length = Byte();
                        SqlKind kind = type == 0x29 ? SqlKind.Time : type == 0x2A ? SqlKind.DateTime2 : SqlKind.DateTimeOffset;
                        if (length == 0)
                        {
                            return (new SqlType(kind), null);
                        }
                        int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long time = 0;
                        for (int i = 0; i < timeLength; i++)
                        {
                            time |= (long)Byte() << (8 * i);
                        }
                        var timeOfDay = TimeSpan.FromTicks(time * (long)Math.Pow(10, 7 - scale));
                        if (kind == SqlKind.Time)
                        {
                            return (new SqlType(kind), timeOfDay);
                        }
                        DateTime value = DateTime.MinValue.AddDays(Read3()).Add(timeOfDay);
                        return kind == SqlKind.DateTime2
                            ? (SqlType.DateTime2, (object)value)
                            : (new SqlType(kind), new DateTimeOffset(value, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes((short)UShort())));
                    }
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    {
                        int maxLength = UShort();
                        Bytes(5);
                        byte[] bytes = maxLength == 0xFFFF ? Plp() : Sized();
                        Encoding encoding = type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                        return (SqlType.NVarChar, bytes == null ? null : encoding.GetString(bytes));
                    }
                case 0xA5:
                case 0xAD:
                    {
                        int maxLength = UShort();
                        return (SqlType.VarBinary, maxLength == 0xFFFF ? Plp() : Sized());
                    }
                case 0x63:
                case 0x23:
                case 0x22:
                    {
                        Int();
                        if (type != 0x22)
                        {
                            Bytes(5);
                        }
                        int length = Int();
                        byte[] bytes = length < 0 ? null : Bytes(length);
                        return type == 0x22
                            ? (SqlType.VarBinary, bytes)
                            : (SqlType.NVarChar, bytes == null ? null : (type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(bytes));
                    }
                default:
                    // A TYPE_INFO not handled above ends the request with this error, whereas SQL
                    // Server also accepts parameters of other types such as money, sql_variant,
                    // xml or table-valued ones.
                    throw new SqlServerError(8009, $"The SQL Server replacement does not read parameters of TDS type 0x{type:X2}.");
            }
        }

        private byte[] Sized()
        {
            int length = UShort();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Plp()
        {
            long total = Long();
            if (total == -1)
            {
                return null;
            }
            var bytes = new MemoryStream();
            for (int chunk = Int(); chunk != 0; chunk = Int())
            {
                bytes.Write(data, Position, chunk);
                Position += chunk;
            }
            return bytes.ToArray();
        }

        private int Read3() => Byte() | (Byte() << 8) | (Byte() << 16);

        private T Read<T>(int length, ReadSpan<T> read)
        {
            T value = read(data.AsSpan(Position, length));
            Position += length;
            return value;
        }

        private delegate T ReadSpan<T>(ReadOnlySpan<byte> span);
    }
}
