using System;
using System.Globalization;

namespace FendaVia.Influx
{
    /// <summary>Durations shown to users.</summary>
    public static class TimeSpanUIExtensions
    {
        /// <summary>
        /// The duration as "hh:mm:ss", preceded by the number of days when there is at least one ("2 d 03:00:00"),
        /// negative durations prefixed by '-'; numbers in the current UI culture.
        /// </summary>
        public static string ToUIString(this TimeSpan value)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string sign = value < TimeSpan.Zero ? "-" : string.Empty;
            // Duration() makes every component non-negative, and the sign is added once in front:
            // minus 1 day 2 hours shows as "-1 d 02:00:00". Milliseconds are dropped.
            TimeSpan duration = value.Duration();
            string time = string.Format(culture, "{0:00}:{1:00}:{2:00}", duration.Hours, duration.Minutes, duration.Seconds);
            return duration.Days > 0
                ? string.Format(culture, "{0}{1} d {2}", sign, duration.Days, time)
                : sign + time;
        }
    }
}
