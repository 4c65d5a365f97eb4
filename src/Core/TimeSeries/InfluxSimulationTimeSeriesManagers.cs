/*
 * Bundles a time-series manager and a forecast data manager so both can be passed as one object;
 * it only stores the references given to its constructor.
 */
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries;

public class InfluxSimulationTimeSeriesManagers
{
    public InfluxSimulationTimeSeriesManagers(ITimeSeriesManager timeSeriesManager,
        ITimeSeriesForecastDataManager timeSeriesForecastManager)
    {
        this.TimeSeriesManager = timeSeriesManager;
        this.TimeSeriesForecastManager = timeSeriesForecastManager;
    }

    public ITimeSeriesManager TimeSeriesManager { get; }

    public ITimeSeriesForecastDataManager
        TimeSeriesForecastManager { get; }
}
