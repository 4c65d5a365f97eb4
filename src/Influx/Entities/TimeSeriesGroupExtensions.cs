using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    public static class TimeSeriesGroupExtensions
    {
        /// <summary>
        /// Get time series from a list of time series group.
        /// </summary>
        /// <param name="timeSeriesGroups">List of time series group.</param>
        /// <returns>A list of time series.</returns>
        public static IReadOnlyList<TimeSeriesBase> GetTimeSeries(
            this IEnumerable<TimeSeriesGroup> timeSeriesGroups)
        {
            // Null groups are skipped, and the single-group overload drops null series; the result
            // is an eager copy.
            return timeSeriesGroups
                .Where(group => group != null)
                .SelectMany(timeSeriesGroup => timeSeriesGroup.GetTimeSeries()).ToList();
        }

        /// <summary>
        /// Get time series from a time series group.
        /// </summary>
        /// <param name="timeSeriesGroup">Time series group.</param>
        /// <returns>A list of time series.</returns>
        public static IReadOnlyList<TimeSeriesBase> GetTimeSeries(this TimeSeriesGroup timeSeriesGroup)
        {
            // Only the items are checked for null; TimeSeries itself must not be null.
            return timeSeriesGroup.TimeSeries
                .Where(series => series != null)
                .ToList();
        }

    }
}
