using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Represents a specific change in the raw data of a time series preset
    /// </summary>
    public class TimeSeriesDataSamplesChange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataSamplesChange"/> class.
        /// </summary>
        /// <param name="timeSeries">Time Series</param>
        /// <param name="startTime">Start Time</param>
        /// <param name="endTime">End Time</param>
        public TimeSeriesDataSamplesChange(ITimeSeriesBase timeSeries, DateTime startTime, DateTime endTime)
        {
            // The constructor stores the arguments as given, so the caller decides which series is
            // meant and how the two times relate.
            this.TimeSeries = timeSeries;
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        /// <summary>
        /// Gets the time series that was changed
        /// </summary>
        public ITimeSeriesBase TimeSeries
        {
            get;
            // Assigned only in the constructor, so a change record keeps the same series and range
            // for its whole life.
            private set;
        }

        /// <summary>
        /// Gets the initial date of the change
        /// </summary>
        public DateTime StartTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the final date of the change
        /// </summary>
        public DateTime EndTime
        {
            get;
            private set;
        }
    }
}
