// Stand-in for the Em2s platform's data sources feature (Lordetro.Em2s.Application.DataSources): the
// DataSources(...) feature entry records the data source types a module offers to client views and the
// handlers that let users edit the samples of scalar data sources; the registry hands them back.
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.DataSources
{
    /// <summary>The data source types and data edit handlers registered by the modules.</summary>
    public class Em2sDataSourcesFeatureOptions : IDataSourceRegistry
    {
        private readonly List<Type> dataSourceTypes = new List<Type>();
        private readonly Dictionary<Type, ScalarDataSourceDataEditHandlerRegistration> editHandlers = new Dictionary<Type, ScalarDataSourceDataEditHandlerRegistration>();

        internal Em2sDataSourcesFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public IReadOnlyList<Type> DataSourceTypes => dataSourceTypes;

        public IReadOnlyCollection<ScalarDataSourceDataEditHandlerRegistration> DataEditHandlers => editHandlers.Values;

        /// <summary>Offers a data source type to client views.</summary>
        public Em2sDataSourcesFeatureOptions AddDataSource<TDataSource>()
            where TDataSource : class
        {
            if (!dataSourceTypes.Contains(typeof(TDataSource)))
            {
                dataSourceTypes.Add(typeof(TDataSource));
            }
            return this;
        }

        /// <summary>Lets users edit the samples shown by the data sources of type <typeparamref name="TDataSource"/>.</summary>
        public Em2sDataSourcesFeatureOptions RegisterScalarDataSourceDataEditHandler<TDataSource, THandler>()
            where TDataSource : ScalarDataSource
            where THandler : ScalarDataSourceDataEditHandler<TDataSource>
        {
            Services.TryAddTransient<THandler>();
            editHandlers[typeof(TDataSource)] = new ScalarDataSourceDataEditHandlerRegistration(
                typeof(TDataSource),
                typeof(THandler),
                (provider, dataSource, context, query, cancellationToken) =>
                    provider.GetRequiredService<THandler>().ReadAsync((TDataSource)dataSource, context, query, cancellationToken),
                (provider, dataSource, samples, cancellationToken) =>
                    provider.GetRequiredService<THandler>().SaveAsync((TDataSource)dataSource, samples, cancellationToken));
            return this;
        }

        public Type FindDataSourceType(string name)
        {
            return dataSourceTypes.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.Ordinal))
                ?? dataSourceTypes.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public ScalarDataSourceDataEditHandlerRegistration FindDataEditHandler(Type dataSourceType)
        {
            for (Type type = dataSourceType; type != null; type = type.BaseType)
            {
                if (editHandlers.TryGetValue(type, out var registration))
                {
                    return registration;
                }
            }
            return null;
        }
    }

    /// <summary>What the data sources feature knows about the registered data sources.</summary>
    public interface IDataSourceRegistry
    {
        IReadOnlyList<Type> DataSourceTypes { get; }

        /// <summary>The registered data source type of that full name (or simple name), or null.</summary>
        Type FindDataSourceType(string name);

        /// <summary>The edit handler of a data source type (or of its nearest base type), or null.</summary>
        ScalarDataSourceDataEditHandlerRegistration FindDataEditHandler(Type dataSourceType);
    }

    /// <summary>A registered data edit handler and how to call it for a data source.</summary>
    public sealed class ScalarDataSourceDataEditHandlerRegistration
    {
        private readonly Func<System.IServiceProvider, ScalarDataSource, IDataSourceContext, DataSourceIntervalQuery, CancellationToken, Task<DoubleDataSamplesRange>> read;
        private readonly Func<System.IServiceProvider, ScalarDataSource, IEnumerable<DataSample<double>>, CancellationToken, Task<IReadOnlyList<SavedDataSample<double>>>> save;

        internal ScalarDataSourceDataEditHandlerRegistration(
            Type dataSourceType,
            Type handlerType,
            Func<System.IServiceProvider, ScalarDataSource, IDataSourceContext, DataSourceIntervalQuery, CancellationToken, Task<DoubleDataSamplesRange>> read,
            Func<System.IServiceProvider, ScalarDataSource, IEnumerable<DataSample<double>>, CancellationToken, Task<IReadOnlyList<SavedDataSample<double>>>> save)
        {
            DataSourceType = dataSourceType;
            HandlerType = handlerType;
            this.read = read;
            this.save = save;
        }

        public Type DataSourceType { get; }

        public Type HandlerType { get; }

        public Task<DoubleDataSamplesRange> ReadAsync(System.IServiceProvider provider, ScalarDataSource dataSource, IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
            => read(provider, dataSource, context, query, cancellationToken);

        public Task<IReadOnlyList<SavedDataSample<double>>> SaveAsync(System.IServiceProvider provider, ScalarDataSource dataSource, IEnumerable<DataSample<double>> dataSamples, CancellationToken cancellationToken = default)
            => save(provider, dataSource, dataSamples, cancellationToken);
    }

    public static class Em2sFeaturesDataSourcesExtensions
    {
        /// <summary>Configures the data sources feature.</summary>
        public static Em2sFeatures DataSources(this Em2sFeatures features, Action<Em2sDataSourcesFeatureOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            var options = features.Services.FirstOrDefault(d => d.ServiceType == typeof(Em2sDataSourcesFeatureOptions))?.ImplementationInstance as Em2sDataSourcesFeatureOptions;
            if (options == null)
            {
                options = new Em2sDataSourcesFeatureOptions(features.Services);
                features.Services.AddSingleton(options);
                features.Services.AddSingleton<IDataSourceRegistry>(options);
                // The web API's workspace keeps the analytic views the data sources are shown in.
                features.Services.TryAddSingleton<Lordetro.Em2s.Application.Web.API.Workspace.IAnalyticViewService, Lordetro.Em2s.Application.Web.API.Workspace.InMemoryAnalyticViewService>();
            }
            configure?.Invoke(options);
            return features;
        }
    }
}
