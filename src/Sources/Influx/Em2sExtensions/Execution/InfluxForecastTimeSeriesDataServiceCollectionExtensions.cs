/*
 * Registers the Influx forecast data manager and the data container manager in an entity store
 * registration and hands back a builder bound to that same registration. The private builder
 * passes both registration forms, by type and by instance, straight through, so services added
 * later with it, such as by UseInfluxTimeSeriesForecastDataRepositoryManager, end up beside the
 * managers registered here.
 */
using System;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public static class InfluxForecastTimeSeriesDataServiceCollectionExtensions
    {
        public static ITimeSeriesForecastDataManagerBuilder AddInfluxTimeSeriesForecastDataManager(this IEntityStoreServiceRegistration configuration)
        {
            configuration.RegisterEntityStoreService<ITimeSeriesForecastDataManager, InfluxForecastTimeSeriesManager>();
            configuration.RegisterEntityStoreService<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();

            // A new builder is created on each call, but it holds no state beyond the wrapped
            // registration.
            return new ForecastTimeSeriesDataManagerBuilder(configuration);
        }

        private sealed class ForecastTimeSeriesDataManagerBuilder : ITimeSeriesForecastDataManagerBuilder
        {
            private readonly IEntityStoreServiceRegistration configuration;

            public ForecastTimeSeriesDataManagerBuilder(IEntityStoreServiceRegistration configuration)
            {
                this.configuration = configuration;
            }

            public void RegisterEntityStoreService(Type contractType, Type implementationType)
            {
                this.configuration.RegisterEntityStoreService(contractType, implementationType);
            }

            public void RegisterEntityStoreService(Type contractType, object instance)
            {
                this.configuration.RegisterEntityStoreService(contractType, instance);
            }
        }
    }
}
