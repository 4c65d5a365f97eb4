/*
 * Adds the SQL-backed Influx repository factory, the time series repository manager and options
 * built from the caller's delegate to a time series manager builder, mirroring the forecast
 * variant with the non-forecast contracts and options type, and returns the same builder for
 * chaining.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using System;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public static class InfluxTimeSeriesManagerBuilderExtensions
    {
        /// <summary>
        /// Builds the service that manages the repositories of time series.
        /// </summary>
        /// <returns>The builder object.</returns>
        public static ITimeSeriesManagerBuilder UseInfluxSqlTimeSeriesRepositoryManager(this ITimeSeriesManagerBuilder builder, Action<SqlTimeSeriesRepositoryManagerOptions> configureOptions)
        {
            builder.RegisterEntityStoreService<IInfluxTimeSeriesRepositoryFactory, InfluxTimeSeriesSqlRepositoryFactory>();

            builder.RegisterEntityStoreService<ITimeSeriesRepositoryManager, InfluxTimeSeriesRepositoryManager>();
            builder.RegisterEntityStoreService<IOptions<SqlTimeSeriesRepositoryManagerOptions>>(DelegateConfigurableOptions.From(configureOptions));

            return builder;
        }
    }
}
