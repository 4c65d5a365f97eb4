using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The factory interface for the creation for simulation time series manager.
    /// </summary>
    public interface IInfluxSimulationTimeSeriesManagersFactory
    {
        /// <summary>
        /// Gets the simulation time series managers.
        /// </summary>
        /// <param name="timeSeriesInnerManager">The inner TS manager.</param>
        /// <param name="timeSeriesForecastInnerManager">The inner TSF manager.</param>
        /// <returns>The time series managers couple.</returns>
        InfluxSimulationTimeSeriesManagers GetTimeSeriesManagers(ITimeSeriesManager timeSeriesInnerManager, ITimeSeriesForecastDataManager timeSeriesForecastInnerManager);
    }
}
