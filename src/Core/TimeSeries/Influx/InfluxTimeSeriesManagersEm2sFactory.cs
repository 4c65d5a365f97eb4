/*
 * Builds two time-series managers once, at construction, and the getters hand them out. One is a
 * TimeSeriesManager, wrapped in an InfluxCachedTimeSeriesManager when the cache configuration
 * reports itself enabled. The other is a TimeSeriesForecastDataManager over the same container
 * manager and the forecast repository manager. Every getter call returns these same instances, so
 * all callers share them.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx;
using FendaVia.Influx.ApplicationConfiguration;

namespace FendaVia.Em2s.TimeSeries;

public class InfluxTimeSeriesManagersEm2sFactory : IInfluxTimeSeriesManagersFactory
{
    private readonly ITimeSeriesManager timeSeriesManager;
    private readonly ITimeSeriesForecastDataManager forecastTimeSeriesManager;

    public InfluxTimeSeriesManagersEm2sFactory(ITimeSeriesDataContainerManager timeSeriesDataContainerManager,
        ITimeSeriesRepositoryManager repositoryManager, ITimeSeriesForecastDataRepositoryManager forecastRepositoryManager, IExecutionApplication executionApplication,
        IInfluxCacheFactory influxCacheFactory, IOptions<TimeSeriesManagerOptions> timeSeriesManagerOptions, IOptions<InfluxCacheConfiguration> cacheOptions)
    {
        var tsMgr = new TimeSeriesManager(timeSeriesDataContainerManager, repositoryManager, executionApplication, timeSeriesManagerOptions);

        // A null cache options value counts as disabled, so the unwrapped manager is used.
        if (cacheOptions.Value?.IsEnabled() ?? false)
        {
            this.timeSeriesManager = new InfluxCachedTimeSeriesManager(tsMgr, influxCacheFactory);
        }
        else
        {
            this.timeSeriesManager = tsMgr;
        }

        forecastTimeSeriesManager = new TimeSeriesForecastDataManager(timeSeriesDataContainerManager,
            forecastRepositoryManager);
    }

    public ITimeSeriesManager GetTimeSeriesManager()
    {
        return this.timeSeriesManager;
    }

    public ITimeSeriesForecastDataManager GetTimeSeriesForecastManager()
    {
        return this.forecastTimeSeriesManager;
    }
}
