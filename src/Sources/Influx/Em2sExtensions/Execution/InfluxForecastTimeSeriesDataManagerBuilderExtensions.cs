/*
 * Adds the SQL-backed Influx repository services to a forecast data manager builder: the
 * repository factory, the forecast repository manager and the options built from the caller's
 * configuration delegate, then returns the same builder so further calls can chain.
 */
using FendaVia.Em2s.TimeSeries.ForecastData.Sql;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;
using Microsoft.Extensions.Options;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Execution
{
    public static class InfluxForecastTimeSeriesDataManagerBuilderExtensions
    {
        public static ITimeSeriesForecastDataManagerBuilder UseInfluxTimeSeriesForecastDataRepositoryManager(this ITimeSeriesForecastDataManagerBuilder builder, Action<SqlTimeSeriesForecastDataRepositoryManagerOptions> configureOptions)
        {
            builder.RegisterEntityStoreService<IInfluxTimeSeriesRepositoryFactory, InfluxTimeSeriesSqlRepositoryFactory>();

            builder.RegisterEntityStoreService<ITimeSeriesForecastDataRepositoryManager, InfluxForecastTimeSeriesRepositoryManager>();
            // Options are registered as an instance produced from configureOptions by
            // DelegateConfigurableOptions.From, not as a type to construct.
            builder.RegisterEntityStoreService<IOptions<SqlTimeSeriesForecastDataRepositoryManagerOptions>>(DelegateConfigurableOptions.From(configureOptions));

            return builder;
           
        }
    }
}
