// Stand-in for the Em2s platform's XML helpers (XElement attribute writing and typed attribute reading).
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Typed attributes on <see cref="XElement"/>. Values are written with the invariant culture: times in round-trip
    /// form, durations as a number of seconds, enums by name; the readers accept what the writers produce.
    /// </summary>
    public static partial class XElementExtensions
    {
        /// <summary>Adds (or replaces) an attribute; a null value removes it.</summary>
        public static XElement AddAttribute(this XElement element, string name, object value)
        {
            element.SetAttributeValue(name, value == null ? null : ToAttributeText(value));
            return element;
        }

        /// <summary>Adds a child element of the given name and returns it.</summary>
        public static XElement CreateElement(this XElement parent, string name)
        {
            var child = new XElement(name);
            parent.Add(child);
            return child;
        }

        public static string GetStringAttribute(this XElement element, string name) => element?.Attribute(name)?.Value;

        public static string GetStringAttribute(this XElement element, string name, string defaultValue)
            => element?.Attribute(name)?.Value ?? defaultValue;

        /// <summary>The attribute as a number; null when it is missing or empty.</summary>
        public static double? GetDoubleAttribute(this XElement element, string name)
        {
            string text = GetStringAttribute(element, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }

        public static double GetDoubleAttribute(this XElement element, string name, double defaultValue)
            => GetDoubleAttribute(element, name) ?? defaultValue;

        /// <summary>The attribute as a boolean ("true"/"false"/"1"/"0"); null when it is missing or empty.</summary>
        public static bool? GetBooleanAttribute(this XElement element, string name)
        {
            string text = GetStringAttribute(element, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return bool.TryParse(text, out bool value) ? value : XmlConvert.ToBoolean(text.Trim());
        }

        public static bool GetBooleanAttribute(this XElement element, string name, bool defaultValue)
            => GetBooleanAttribute(element, name) ?? defaultValue;

        /// <summary>The attribute as a duration: a number of seconds (as written), or a .NET / XML duration text; zero when missing.</summary>
        public static TimeSpan GetTimeSpanAttribute(this XElement element, string name)
        {
            string text = GetStringAttribute(element, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return TimeSpan.Zero;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
            {
                return TimeSpan.FromSeconds(seconds);
            }
            if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan span))
            {
                return span;
            }
            return XmlConvert.ToTimeSpan(text.Trim());
        }

        /// <summary>The attribute as an enum value (name or number); the default value of the enum when missing.</summary>
        public static TEnum GetEnumValue<TEnum>(this XElement element, string name)
            where TEnum : struct, Enum
            => GetEnumValue(element, name, default(TEnum));

        public static TEnum GetEnumValue<TEnum>(this XElement element, string name, TEnum defaultValue)
            where TEnum : struct, Enum
        {
            string text = GetStringAttribute(element, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return defaultValue;
            }
            return Enum.TryParse(text.Trim(), true, out TEnum value) ? value : defaultValue;
        }

        /// <summary>The invariant text an attribute value is written as.</summary>
        public static string ToAttributeText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case DateTime time:
                    return XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind);
                case DateTimeOffset offset:
                    return XmlConvert.ToString(offset);
                case TimeSpan span:
                    return span.TotalSeconds.ToString("R", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "true" : "false";
                case double number:
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case float number:
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case Enum enumValue:
                    return enumValue.ToString();
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
