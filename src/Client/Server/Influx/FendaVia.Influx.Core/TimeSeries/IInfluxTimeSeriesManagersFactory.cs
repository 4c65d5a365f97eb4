using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The factory interface for the creation for time series manager.
    /// </summary>
    public interface IInfluxTimeSeriesManagersFactory
    {
        /// <summary>
        /// Gets the time series managers.
        /// </summary>
        /// <returns>The time series manager.</returns>
        ITimeSeriesManager GetTimeSeriesManager();

        /// <summary>
        /// Gets the time series forecast manager.
        /// </summary>
        /// <returns>The time series forecast manager.</returns>
        ITimeSeriesForecastDataManager GetTimeSeriesForecastManager();
    }
}
