/*
 * Builds caches of observed double samples, each pairing the time series manager given per call
 * with the container manager and cache settings fixed when the factory is made.
 */
using System;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.ApplicationConfiguration;
using Microsoft.Extensions.Options;

namespace FendaVia.Influx
{
    /// <summary>
    /// Creates the caches of the recent observed samples, with the depth and concurrency of the cache configuration.
    /// </summary>
    public class InfluxCacheFactory : IInfluxCacheFactory
    {
        private readonly ITimeSeriesDataContainerManager timeSeriesDataContainerManager;
        private readonly InfluxCacheConfiguration configuration;

        public InfluxCacheFactory(ITimeSeriesDataContainerManager timeSeriesDataContainerManager, IOptions<InfluxCacheConfiguration> options)
        {
            this.timeSeriesDataContainerManager = timeSeriesDataContainerManager ?? throw new ArgumentNullException(nameof(timeSeriesDataContainerManager));
            // Missing options or a null Value fall back to a default configuration, so the factory
            // still works unconfigured.
            configuration = options?.Value ?? new InfluxCacheConfiguration();
        }

        public IDataSampleCacheService<double> CreateObservedDoubleCache(ITimeSeriesManager timeSeriesManager)
        {
            if (timeSeriesManager == null)
            {
                throw new ArgumentNullException(nameof(timeSeriesManager));
            }

            // Concurrency is clamped to at least one (a configured 0 or -3 becomes 1); CacheDepth
            // is passed unchanged.
            return new ObservedDataSampleCacheService<double>(timeSeriesManager, timeSeriesDataContainerManager,
                Math.Max(1, configuration.MaxConcurrentRequests), configuration.CacheDepth);
        }
    }
}
