using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Serie temporelle et liste de données de temps.
    /// </summary>
    public class TimeSeriesTimeValues<TValue>
    {
        /// <summary>
        /// Starts with an empty list that callers fill through TimeValues.
        /// </summary>
        public TimeSeriesTimeValues(ITimeSeries<TValue> timeSeries) : this(timeSeries, new List<TimeValue<TValue>>())
        {
        }

        public TimeSeriesTimeValues(ITimeSeries<TValue> timeSeries, IList<TimeValue<TValue>> timeValues)
        {
            ValidationHelper.IsNotNull(timeSeries);
            ValidationHelper.IsNotNull(timeValues);
            ValidationHelper.AllItemsAreNotNull(timeValues);

            TimeSeries = timeSeries;
            // The list is stored by reference, not copied, so later changes made by the caller
            // show through TimeValues.
            TimeValues = timeValues;
        }

        /// <summary>
        /// Série temporelle.
        /// </summary>
        public ITimeSeries<TValue> TimeSeries { get; }

        /// <summary>
        /// Info de données de temps.
        /// </summary>
        public IList<TimeValue<TValue>> TimeValues { get; }
    }
}
