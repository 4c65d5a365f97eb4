// Stand-in for the Em2s platform's dynamic reports (Lordetro.Em2s.Application.Reporting.Dynamic): the
// DynamicReport(...) feature entry records the entity types reports can be made for and the named data
// source factories a report template reads from; the dynamic report service creates those data sources
// for a report's entity and period.
using FendaVia.Em2s.Core.Common.Reporting.DynamicReport;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Reporting.Dynamic
{
    /// <summary>Creates the data source a report template reads under the factory's name.</summary>
    public interface IDynamicReportDataSourceFactory
    {
        Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default);
    }

    /// <summary>The period a report is made for, and the (UTC) time it is made at.</summary>
    public sealed class DynamicReportPeriod
    {
        public DynamicReportPeriod(DateTime startTime, DateTime endTime, DateTime applicationTime)
        {
            if (endTime < startTime)
            {
                throw new ArgumentException("The end of a report period cannot be before its start.", nameof(endTime));
            }
            StartTime = startTime;
            EndTime = endTime;
            ApplicationTime = applicationTime;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        /// <summary>The time the report is made at (the time of the forecasts it shows).</summary>
        public DateTime ApplicationTime { get; }
    }

    /// <summary>What a report is made for: an entity (its hierarchy node) and a period.</summary>
    public sealed class DynamicReportGenerationParameters
    {
        public DynamicReportGenerationParameters(EntityHierarchyNode entityNode, DynamicReportPeriod period)
        {
            EntityNode = entityNode;
            Period = period;
        }

        public EntityHierarchyNode EntityNode { get; }

        public DynamicReportPeriod Period { get; }
    }

    /// <summary>A state of a sample (quality, status, validity): its value and its name for users.</summary>
    public sealed record DynamicReportDataSampleStateMetadata(string Value, string DisplayName);

    /// <summary>A sample as a report shows it (local time).</summary>
    public record DynamicReportDataSample
    {
        public DateTime Time { get; init; }

        public double? Value { get; init; }

        public DynamicReportDataSampleStateMetadata Quality { get; init; }

        public DynamicReportDataSampleStateMetadata Status { get; init; }

        public DynamicReportDataSampleStateMetadata Validity { get; init; }
    }

    /// <summary>What a report shows about the series of its samples.</summary>
    public sealed record DynamicReportTimeSeriesInformation(Guid Id, string Name, string Path, string Quantity, string Unit, IReadOnlyList<string> Tags);

    /// <summary>The samples a report data source returns, with the information on their series.</summary>
    public sealed class DynamicReportDataSourceResult
    {
        public DynamicReportDataSourceResult(DynamicReportTimeSeriesInformation information, IReadOnlyList<DynamicReportDataSample> dataSamples)
        {
            Information = information;
            DataSamples = dataSamples ?? Array.Empty<DynamicReportDataSample>();
        }

        public DynamicReportTimeSeriesInformation Information { get; }

        public IReadOnlyList<DynamicReportDataSample> DataSamples { get; }
    }

    /// <summary>A data source factory registered under a name.</summary>
    public sealed record DynamicReportDataSourceFactoryRegistration(string Name, Type FactoryType);

    /// <summary>The entity types and data source factories of the dynamic reports.</summary>
    public class DynamicReportFeatureOptions
    {
        private readonly List<DynamicReportEntityTypeFilter> entityTypeFilters = new List<DynamicReportEntityTypeFilter>();
        private readonly Dictionary<string, DynamicReportDataSourceFactoryRegistration> dataSourceFactories = new Dictionary<string, DynamicReportDataSourceFactoryRegistration>(StringComparer.OrdinalIgnoreCase);

        internal DynamicReportFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public IReadOnlyList<DynamicReportEntityTypeFilter> EntityTypeFilters => entityTypeFilters;

        public IReadOnlyCollection<DynamicReportDataSourceFactoryRegistration> DataSourceFactories => dataSourceFactories.Values;

        /// <summary>Lets reports be made for the entities of type <typeparamref name="TEntity"/>.</summary>
        public DynamicReportFeatureOptions AddEntityTypeFilter<TEntity>()
        {
            if (!entityTypeFilters.Any(f => f.EntityType == typeof(TEntity)))
            {
                entityTypeFilters.Add(new DynamicReportEntityTypeFilter(typeof(TEntity)));
            }
            return this;
        }

        /// <summary>Registers the factory of the data source a template reads under <paramref name="name"/>.</summary>
        public DynamicReportFeatureOptions RegisterDataSourceFactory<TFactory>(string name)
            where TFactory : class, IDynamicReportDataSourceFactory
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A report data source needs a name.", nameof(name));
            }
            Services.TryAddTransient<TFactory>();
            dataSourceFactories[name] = new DynamicReportDataSourceFactoryRegistration(name, typeof(TFactory));
            return this;
        }

        public DynamicReportDataSourceFactoryRegistration FindDataSourceFactory(string name)
            => name != null && dataSourceFactories.TryGetValue(name, out var registration) ? registration : null;
    }

    public static class Em2sFeaturesExtensions
    {
        /// <summary>Configures the dynamic reports feature.</summary>
        public static Em2sFeatures DynamicReport(this Em2sFeatures features, Action<DynamicReportFeatureOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            var options = features.Services.FirstOrDefault(d => d.ServiceType == typeof(DynamicReportFeatureOptions))?.ImplementationInstance as DynamicReportFeatureOptions;
            if (options == null)
            {
                options = new DynamicReportFeatureOptions(features.Services);
                features.Services.AddSingleton(options);
                features.Services.TryAddSingleton<IDynamicReportService, DynamicReportService>();
            }
            configure?.Invoke(options);
            return features;
        }
    }

    /// <summary>Creates the data sources of a report.</summary>
    public interface IDynamicReportService
    {
        /// <summary>True when reports can be made for the entity.</summary>
        bool CanReport(object entity);

        /// <summary>Creates the data source registered under that name for the report's entity and period.</summary>
        Task<object> CreateDataSourceAsync(string name, DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default);

        /// <summary>Creates all the registered data sources, by name.</summary>
        Task<IReadOnlyDictionary<string, object>> CreateDataSourcesAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default);
    }

    public class DynamicReportService : IDynamicReportService
    {
        private readonly System.IServiceProvider serviceProvider;
        private readonly DynamicReportFeatureOptions options;

        public DynamicReportService(System.IServiceProvider serviceProvider, DynamicReportFeatureOptions options)
        {
            this.serviceProvider = serviceProvider;
            this.options = options;
        }

        public bool CanReport(object entity)
        {
            return entity != null && options.EntityTypeFilters.Any(f => f.Accepts(entity));
        }

        public Task<object> CreateDataSourceAsync(string name, DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            var registration = options.FindDataSourceFactory(name)
                ?? throw new KeyNotFoundException($"No dynamic report data source is registered under the name '{name}'.");
            return CreateFactory(registration.FactoryType).CreateAsync(parameters, cancellationToken);
        }

        public async Task<IReadOnlyDictionary<string, object>> CreateDataSourcesAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var registration in options.DataSourceFactories)
            {
                result[registration.Name] = await CreateFactory(registration.FactoryType).CreateAsync(parameters, cancellationToken).ConfigureAwait(false);
            }
            return result;
        }

        private IDynamicReportDataSourceFactory CreateFactory(Type factoryType)
        {
            // Factories may ask for the platform's service provider; give one over the host's when it is not registered.
            bool wantsPlatformProvider = factoryType.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType == typeof(FendaVia.Em2s.IServiceProvider)));
            if (wantsPlatformProvider && serviceProvider.GetService(typeof(FendaVia.Em2s.IServiceProvider)) == null)
            {
                return (IDynamicReportDataSourceFactory)ActivatorUtilities.CreateInstance(serviceProvider, factoryType, new FendaVia.Em2s.ServiceProviderAdapter(serviceProvider));
            }
            return (IDynamicReportDataSourceFactory)ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, factoryType);
        }
    }
}

namespace FendaVia.Em2s.Core.Common.Reporting.DynamicReport
{
    /// <summary>An entity type reports can be made for (its subtypes too).</summary>
    public sealed class DynamicReportEntityTypeFilter
    {
        public DynamicReportEntityTypeFilter(Type entityType)
        {
            EntityType = entityType ?? throw new ArgumentNullException(nameof(entityType));
        }

        public Type EntityType { get; }

        public bool Accepts(object entity) => entity != null && EntityType.IsInstanceOfType(entity);
    }
}

namespace Lordetro.Em2s.Application.Reporting.Core
{
    /// <summary>Names of the report kinds of the reporting feature.</summary>
    public static class ReportKinds
    {
        public const string Dynamic = "Dynamic";

        public const string TimeSeries = "TimeSeries";
    }
}
