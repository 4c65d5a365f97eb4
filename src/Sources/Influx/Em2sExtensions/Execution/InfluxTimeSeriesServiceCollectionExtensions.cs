/*
 * Registers the Influx time series manager and the data container manager in an entity store
 * registration and returns a builder that passes each further registration, by type or by
 * instance, to that same registration. AddInfluxTimeSeriesManager is what yields the builder on
 * which UseInfluxSqlTimeSeriesRepositoryManager can then be called.
 */
using System;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public static class InfluxTimeSeriesServiceCollectionExtensions
    {
        public static ITimeSeriesManagerBuilder AddInfluxTimeSeriesManager(this IEntityStoreServiceRegistration configuration)
        {
            configuration.RegisterEntityStoreService<ITimeSeriesManager, InfluxTimeSeriesManager>();
            configuration.RegisterEntityStoreService<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();

            return new TimeSeriesManagerBuilder(configuration);
        }

        /// <summary>
        /// Holds only the wrapped registration; both overloads pass their arguments through
        /// unchanged.
        /// </summary>
        private sealed class TimeSeriesManagerBuilder : ITimeSeriesManagerBuilder
        {
            private readonly IEntityStoreServiceRegistration configuration;

            public TimeSeriesManagerBuilder(IEntityStoreServiceRegistration configuration)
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
