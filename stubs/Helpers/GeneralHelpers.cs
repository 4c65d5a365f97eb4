// Stand-in for the Em2s platform's small general helpers: running asynchronous code synchronously, contract
// checks, number checks, data-contract serialisation to text, colour parsing and UTC reads on data readers.
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace FendaVia.Em2s
{
    /// <summary>Runs asynchronous code from synchronous code without deadlocking on a synchronisation context.</summary>
    public static partial class AsyncHelper
    {
        public static T RunSynchronously<T>(Func<Task<T>> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }
            return Task.Run(function).GetAwaiter().GetResult();
        }

        public static void RunSynchronously(Func<Task> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }
            Task.Run(function).GetAwaiter().GetResult();
        }
    }

    /// <summary>Preconditions that throw an exception of a chosen type.</summary>
    public static partial class ContractUtils
    {
        public static void Requires<TException>(bool condition)
            where TException : Exception
        {
            if (condition)
            {
                return;
            }
            Exception exception;
            try
            {
                exception = (Exception)Activator.CreateInstance(typeof(TException), "Precondition failed.");
            }
            catch (MissingMethodException)
            {
                exception = Activator.CreateInstance<TException>();
            }
            throw exception;
        }
    }

    /// <summary>Number helpers.</summary>
    public static partial class MathHelper
    {
        /// <summary>True for a usable number (neither NaN nor infinite).</summary>
        public static bool IsValidate(this double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        /// <summary>The median of the values (mean of the two middle ones for an even count); NaN when there is none.</summary>
        public static double Median(this IEnumerable<double> values)
        {
            double[] sorted = (values ?? Enumerable.Empty<double>()).OrderBy(v => v).ToArray();
            if (sorted.Length == 0)
            {
                return double.NaN;
            }
            int middle = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2.0;
        }
    }

    /// <summary>Data-contract serialisation to and from XML text.</summary>
    public static partial class SerializationHelper
    {
        public static string SerializeWithDataContract<T>(T value, IEnumerable<Type> knownTypes = null)
        {
            var serializer = new DataContractSerializer(value?.GetType() ?? typeof(T), knownTypes ?? Type.EmptyTypes);
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, value);
            }
            return builder.ToString();
        }

        public static T DeserializeWithDataContract<T>(string xml, IEnumerable<Type> knownTypes = null)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return default;
            }
            var serializer = new DataContractSerializer(typeof(T), (knownTypes ?? Type.EmptyTypes).Distinct());
            using var reader = XmlReader.Create(new StringReader(xml));
            return (T)serializer.ReadObject(reader);
        }
    }

    /// <summary>Colour parsing.</summary>
    public static partial class ColorHelper
    {
        /// <summary>
        /// Reads a colour written as a name ("Red"), "#RRGGBB", "#AARRGGBB", "rgb(r, g, b)", "rgba(r, g, b, a)" (a from 0 to 1,
        /// or 0 to 255) or "r,g,b[,a]".
        /// </summary>
        public static Color ParseColorNameOrRgbaStringValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("A colour is required.", nameof(value));
            }
            string text = value.Trim();
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = text.Substring(1);
                if (hex.Length == 3)
                {
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                }
                uint number = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return hex.Length == 8
                    ? Color.FromArgb((int)(number >> 24), (int)((number >> 16) & 0xFF), (int)((number >> 8) & 0xFF), (int)(number & 0xFF))
                    : Color.FromArgb((int)((number >> 16) & 0xFF), (int)((number >> 8) & 0xFF), (int)(number & 0xFF));
            }

            int open = text.IndexOf('(');
            string list = open >= 0 ? text.Substring(open + 1).TrimEnd(')', ' ') : text;
            if (open >= 0 || text.Contains(','))
            {
                string[] parts = list.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3 || parts.Length > 4)
                {
                    throw new FormatException("'" + value + "' is not a colour.");
                }
                int[] rgb = parts.Take(3).Select(p => Clamp(double.Parse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture))).ToArray();
                int alpha = 255;
                if (parts.Length == 4)
                {
                    double a = double.Parse(parts[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                    alpha = Clamp(a <= 1.0 ? a * 255.0 : a);
                }
                return Color.FromArgb(alpha, rgb[0], rgb[1], rgb[2]);
            }

            Color named = Color.FromName(text);
            if (!named.IsKnownColor)
            {
                throw new FormatException("'" + value + "' is not a colour.");
            }
            return named;
        }

        private static int Clamp(double value) => (int)Math.Round(Math.Max(0.0, Math.Min(255.0, value)));
    }
}

namespace FendaVia.Em2s
{
    using System.Data.Common;

    /// <summary>Typed reads on data readers.</summary>
    public static partial class DataReaderExtensions
    {
        /// <summary>The column as a UTC time (the database stores UTC times without their kind).</summary>
        public static DateTime GetUtcDateTime(this DbDataReader reader, int ordinal)
            => DateTime.SpecifyKind(reader.GetDateTime(ordinal), DateTimeKind.Utc);
    }
}
