// Stand-in for the Em2s platform's registration of its time-series services: what the platform host puts
// in the service collection before the modules add theirs (a module's own registration wins).
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.TimeSeries
{
    public static partial class Em2sTimeSeriesServiceCollectionExtensions
    {
        /// <summary>
        /// Registers (when not registered yet) the in-memory data container, time-series, forecast and comment
        /// managers, the compute manager (over the registered <see cref="IEntityStore"/>), the time service (in the
        /// zone given, UTC by default) and the formatted sample converter.
        /// </summary>
        public static IServiceCollection AddEm2sTimeSeries(this IServiceCollection services, TimeZoneInfo timeZone = null)
        {
            services.TryAddSingleton<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();
            services.TryAddSingleton<ITimeSeriesManager>(_ => new TimeSeriesManager());
            services.TryAddSingleton<ITimeSeriesForecastDataManager>(_ => new TimeSeriesForecastDataManager());
            services.TryAddSingleton<IDataSamplesCommentManager, DataSamplesCommentManager>();
            services.TryAddSingleton<IComputeManager>(sp => new ComputeManager(sp.GetService<IEntityStore>()));
            services.TryAddSingleton<ITimeService>(_ => new TimeService(timeZone ?? TimeZoneInfo.Utc));
            services.TryAddSingleton<IFormattedDataSampleConverter, FormattedDataSampleConverter>();
            return services;
        }
    }
}
