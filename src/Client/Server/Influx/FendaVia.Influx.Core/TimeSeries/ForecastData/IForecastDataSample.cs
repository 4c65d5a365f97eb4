using System;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// The definition of a forecast data sample, composed by a <see cref="Forecast"/> and an arrival time of this forecast.
    /// </summary>
    public interface IForecastDataSample
    {
        /// <summary>
        /// Gets the forecast.
        /// </summary>
        /// <value>The forecast.</value>
        Forecast Forecast { get; }

        /// <summary>
        /// Gets the forecast arrival time.
        /// </summary>
        /// <value>The arrival time.</value>
        DateTime ArrivalTime { get; }
    }
}
