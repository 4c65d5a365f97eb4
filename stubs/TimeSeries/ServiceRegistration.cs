// Stand-in for the Em2s platform's time-series settings (default data container, computation options) and the
// registration of its time-series services: what the platform host puts in the service collection before the
// modules add theirs (a module's own registration wins).
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>The time-series settings of the application (the name of the default data container).</summary>
    public partial class TimeSeriesSection
    {
        private static TimeSeriesSection current = new TimeSeriesSection();

        /// <summary>The name of the data container the operational data is in.</summary>
        public string DefaultContainerName { get; set; } = TimeSeriesDataContainer.DefaultName;

        /// <summary>The settings in force.</summary>
        public static TimeSeriesSection GetSection() => current;

        /// <summary>Reads the settings from the configuration (key Em2s:TimeSeries:DefaultContainerName).</summary>
        public static void Load(IConfiguration configuration)
        {
            string name = configuration?["Em2s:TimeSeries:DefaultContainerName"];
            current = new TimeSeriesSection { DefaultContainerName = string.IsNullOrWhiteSpace(name) ? TimeSeriesDataContainer.DefaultName : name };
        }
    }

    public static partial class TimeSeriesEnumerableExtensions
    {
        /// <summary>The series as a sequence of one element.</summary>
        public static IEnumerable<ITimeSeries> AsEnumerable(this ITimeSeries timeSeries)
        {
            if (timeSeries != null)
            {
                yield return timeSeries;
            }
        }
    }

    /// <summary>Options of the computations (section Em2s:ComputationOptions).</summary>
    public partial class ComputationOptions
    {
        /// <summary>Time integrals are value x seconds when true, value x hours when false.</summary>
        public bool IntegralComputationInSeconds { get; set; }
    }

    public static partial class Em2sTimeSeriesServiceCollectionExtensions
    {
        /// <summary>
        /// Registers (when not registered yet) the in-memory data container, time-series, forecast and comment
        /// managers, the compute manager (over the registered <see cref="IEntityStore"/>), the time service (in the
        /// zone given, UTC by default), the formatted sample converter, the site (its configuration gives the SQL
        /// connection strings) and the time-series and computation options.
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
            services.TryAddSingleton<ISiteApplicationInstance>(sp => new SiteApplicationInstance(
                sp.GetService<IConfiguration>()?["Em2s:SiteName"] ?? "Influx", sp.GetService<IConfiguration>()));
            services.AddOptions<TimeSeriesManagerOptions>();
            services.AddOptions<ComputationOptions>().Configure<System.IServiceProvider>((options, provider) =>
            {
                string value = provider.GetService<IConfiguration>()?["Em2s:ComputationOptions:IntegralComputationInSeconds"];
                if (bool.TryParse(value, out bool inSeconds))
                {
                    options.IntegralComputationInSeconds = inSeconds;
                }
            });
            return services;
        }
    }
}
