using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Purge of one time series' samples older than a retention duration, in its observed or forecast data,
    /// current or historical (superseded) samples.
    /// </summary>
    public class PurgeAction
    {
        public PurgeAction(ITimeSeriesBase timeSeries, TimeSpan retention)
        {
            TimeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            Retention = retention;
        }

        public ITimeSeriesBase TimeSeries { get; }

        /// <summary>
        /// Gets how long the samples are kept.
        /// </summary>
        public TimeSpan Retention { get; }

        /// <summary>
        /// Gets whether the forecast data is purged (otherwise the observed data).
        /// </summary>
        public bool IsForecast { get; private set; }

        /// <summary>
        /// Gets whether the history of the samples is purged (otherwise the samples themselves).
        /// </summary>
        public bool IsHistorical { get; private set; }

        public PurgeAction WithIsForecast(bool isForecast)
        {
            IsForecast = isForecast;
            return this;
        }

        public PurgeAction WithIsHistorical(bool isHistorical)
        {
            IsHistorical = isHistorical;
            return this;
        }

        /// <summary>
        /// Gets the time before which the samples are deleted, at <paramref name="currentTime"/>.
        /// </summary>
        public DateTime GetDeletionTime(DateTime currentTime)
        {
            return Retention >= currentTime - DateTime.MinValue ? DateTime.MinValue : currentTime - Retention;
        }
    }
}
