// Stand-in for SQL Server (a loopback TDS endpoint handing the statements to SQLite): the SQL Server column
// types, how their values are stored in SQLite and how stored values are read back as the type's .NET value.
using System.Globalization;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>The SQL Server types the replacement knows (the survey's: what the schema declares and the readers expect).</summary>
    internal enum SqlKind
    {
        TinyInt,
        SmallInt,
        Int,
        BigInt,
        Bit,
        Float,
        Real,
        Decimal,
        Guid,
        DateTime,
        DateTime2,
        Date,
        Time,
        DateTimeOffset,
        NVarChar,
        VarBinary,
    }

    /// <summary>A SQL Server type (kind, with precision and scale for decimal).</summary>
    internal sealed class SqlType
    {
        public const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff";

        public static readonly SqlType Int = new SqlType(SqlKind.Int);
        public static readonly SqlType BigInt = new SqlType(SqlKind.BigInt);
        public static readonly SqlType Float = new SqlType(SqlKind.Float);
        public static readonly SqlType Bit = new SqlType(SqlKind.Bit);
        public static readonly SqlType NVarChar = new SqlType(SqlKind.NVarChar);
        public static readonly SqlType VarBinary = new SqlType(SqlKind.VarBinary);
        public static readonly SqlType Guid = new SqlType(SqlKind.Guid);
        public static readonly SqlType DateTime2 = new SqlType(SqlKind.DateTime2);
        public static readonly SqlType Identity = new SqlType(SqlKind.Decimal, 38, 0);

        public SqlType(SqlKind kind, byte precision = 18, byte scale = 0)
        {
            Kind = kind;
            Precision = precision;
            Scale = scale;
        }

        public SqlKind Kind { get; }

        public byte Precision { get; }

        public byte Scale { get; }

        /// <summary>The column type SQLite is given: an affinity, text collated case-insensitively as SQL Server does.</summary>
        public string SqliteDeclaration => Kind switch
        {
            SqlKind.Guid or SqlKind.NVarChar => "TEXT COLLATE NOCASE",
            _ => SqliteCastType,
        };

        /// <summary>The SQLite type name of a CAST to this type.</summary>
        public string SqliteCastType => Kind switch
        {
            SqlKind.Float or SqlKind.Real => "REAL",
            SqlKind.Decimal => "NUMERIC",
            SqlKind.Guid or SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.Date or SqlKind.Time or SqlKind.DateTimeOffset or SqlKind.NVarChar => "TEXT",
            SqlKind.VarBinary => "BLOB",
            _ => "INTEGER",
        };

        /// <summary>The type of a declaration such as <c>int</c>, <c>nvarchar(max)</c> or <c>decimal(18, 2)</c>; null when unknown.</summary>
        public static SqlType Parse(string declaration)
        {
            string text = declaration.Replace("[", string.Empty).Replace("]", string.Empty).Trim();
            int open = text.IndexOf('(');
            string name = (open < 0 ? text : text.Substring(0, open)).Trim().ToLowerInvariant();
            string[] args = open < 0 ? Array.Empty<string>() : text.Substring(open + 1).TrimEnd(')', ' ').Split(',');
            switch (name)
            {
                case "tinyint": return new SqlType(SqlKind.TinyInt);
                case "smallint": return new SqlType(SqlKind.SmallInt);
                case "int": case "integer": return Int;
                case "bigint": return BigInt;
                case "bit": return Bit;
                case "float": return Float;
                case "real": return new SqlType(SqlKind.Real);
                case "money": return new SqlType(SqlKind.Decimal, 19, 4);
                case "smallmoney": return new SqlType(SqlKind.Decimal, 10, 4);
                case "decimal":
                case "numeric":
                    byte precision = args.Length > 0 && byte.TryParse(args[0], out byte p) ? p : (byte)18;
                    byte scale = args.Length > 1 && byte.TryParse(args[1], out byte s) ? s : (byte)0;
                    return new SqlType(SqlKind.Decimal, precision, scale);
                case "uniqueidentifier": return Guid;
                case "datetime": case "smalldatetime": return new SqlType(SqlKind.DateTime);
                case "datetime2": return DateTime2;
                case "date": return new SqlType(SqlKind.Date);
                case "time": return new SqlType(SqlKind.Time);
                case "datetimeoffset": return new SqlType(SqlKind.DateTimeOffset);
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "xml": case "sysname": return NVarChar;
                case "binary": case "varbinary": case "image": case "rowversion": case "timestamp": return VarBinary;
                default: return null;
            }
        }

        /// <summary>The SQL Server declaration of the type (parsed back by <see cref="Parse"/>).</summary>
        public override string ToString() => Kind == SqlKind.Decimal
            ? $"decimal({Precision},{Scale})"
            : Kind == SqlKind.Guid ? "uniqueidentifier" : Kind.ToString().ToLowerInvariant();

        /// <summary>The value SQLite stores for a parameter value: integers, reals, text (guids lowercase, times fixed-width), blobs.</summary>
        public static object ToStorage(object value) => value switch
        {
            null or DBNull => null,
            bool b => b ? 1L : 0L,
            byte or short or int or long => Convert.ToInt64(value, CultureInfo.InvariantCulture),
            float f => (double)f,
            decimal d => d == Math.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d,
            System.Guid g => g.ToString("D"),
            DateTime t => t.ToString(DateTimeFormat, CultureInfo.InvariantCulture),
            DateTimeOffset o => o.ToString(DateTimeFormat + "zzz", CultureInfo.InvariantCulture),
            TimeSpan t => t.ToString("hh\\:mm\\:ss\\.fffffff", CultureInfo.InvariantCulture),
            _ => value,
        };

        /// <summary>The .NET value of a stored value read as this type (long for the integer kinds); null for NULL.</summary>
        public object FromStorage(object value)
        {
            if (value == null)
            {
                return null;
            }
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (Kind)
            {
                case SqlKind.TinyInt:
                case SqlKind.SmallInt:
                case SqlKind.Int:
                case SqlKind.BigInt:
                    return value is double d ? (long)d : Convert.ToInt64(value, invariant);
                case SqlKind.Bit:
                    return value is string s ? s == "1" || bool.Parse(s) : Convert.ToDouble(value, invariant) != 0;
                case SqlKind.Float:
                case SqlKind.Real:
                    return Convert.ToDouble(value, invariant);
                case SqlKind.Decimal:
                    return Math.Round(Convert.ToDecimal(value, invariant), Scale);
                case SqlKind.Guid:
                    return value is byte[] bytes ? new System.Guid(bytes) : System.Guid.Parse(Convert.ToString(value, invariant));
                case SqlKind.DateTime:
                case SqlKind.DateTime2:
                case SqlKind.Date:
                    return ParseDateTime(Convert.ToString(value, invariant));
                case SqlKind.Time:
                    return TimeSpan.Parse(Convert.ToString(value, invariant), invariant);
                case SqlKind.DateTimeOffset:
                    return DateTimeOffset.Parse(Convert.ToString(value, invariant), invariant);
                case SqlKind.VarBinary:
                    return value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(value, invariant));
                default:
                    return value is double r ? r.ToString("R", invariant) : Convert.ToString(value, invariant);
            }
        }

        /// <summary>The type of a column whose type is not known from the schema, from the values SQLite returned.</summary>
        public static SqlType FromValue(object value) => value switch
        {
            long => BigInt,
            double => Float,
            byte[] => VarBinary,
            string s when s.Length == 36 && System.Guid.TryParseExact(s, "D", out _) => Guid,
            string s when s.Length == 27 && DateTime.TryParseExact(s, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _) => DateTime2,
            string => NVarChar,
            _ => null,
        };

        private static DateTime ParseDateTime(string text)
        {
            DateTime time = DateTime.TryParseExact(text, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime exact)
                ? exact
                : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
        }
    }
}
