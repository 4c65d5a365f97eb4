using System.Collections.Generic;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Extensions of named values.
    /// </summary>
    public static class NamedValueExtensions
    {
        /// <summary>
        /// Returns the named value as a sequence of one value.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T value) where T : NamedValue
        {
            yield return value;
        }
    }
}
