using System;
using System.Globalization;
using System.Xml.Linq;

namespace FendaVia.Influx
{
    /// <summary>Reads Influx values stored as XML attributes.</summary>
    public static class InfluxXmlExtensions
    {
        /// <summary>
        /// The attribute read as an <see cref="InfluxPeriodSpan"/> (written "value unit", e.g. "1 Days", as
        /// <see cref="InfluxPeriodSpan.ToString()"/> writes it); <paramref name="defaultValue"/> when the attribute is missing or empty.
        /// </summary>
        public static InfluxPeriodSpan GetPeriodSpanAttribute(this XElement element, string name, InfluxPeriodSpan defaultValue)
        {
            // A null element counts as a missing attribute. The invariant culture makes the text
            // read the same whatever the machine culture.
            string text = element?.Attribute(name)?.Value;
            return string.IsNullOrWhiteSpace(text) ? defaultValue : InfluxPeriodSpan.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
