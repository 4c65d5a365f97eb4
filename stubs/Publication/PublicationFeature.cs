// Stand-in for the Em2s platform's publication feature (Lordetro.Em2s.Application.Publication): the
// Publication(...) feature entry records the web service configurators of a module; the publication
// service builds the web service description from them and answers requests with it.
using System.Collections;
using System.Globalization;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Publication
{
    /// <summary>The publication configurators registered by the modules.</summary>
    public class Em2sPublicationFeatureOptions
    {
        private readonly List<Type> configuratorTypes = new List<Type>();

        internal Em2sPublicationFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public IReadOnlyList<Type> ConfiguratorTypes => configuratorTypes;

        public Em2sPublicationFeatureOptions AddPublicationServiceConfigurator<TConfigurator>()
            where TConfigurator : class, IPublicationWebServiceConfigurator
        {
            if (!configuratorTypes.Contains(typeof(TConfigurator)))
            {
                configuratorTypes.Add(typeof(TConfigurator));
                Services.TryAddTransient<TConfigurator>();
            }
            return this;
        }
    }

    public static class Em2sFeaturesPublicationExtensions
    {
        /// <summary>Configures the publication (web service) feature.</summary>
        public static Em2sFeatures Publication(this Em2sFeatures features, Action<Em2sPublicationFeatureOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            var options = GetOrAddOptions(features.Services);
            configure?.Invoke(options);
            return features;
        }

        private static Em2sPublicationFeatureOptions GetOrAddOptions(IServiceCollection services)
        {
            var existing = services.FirstOrDefault(d => d.ServiceType == typeof(Em2sPublicationFeatureOptions))?.ImplementationInstance as Em2sPublicationFeatureOptions;
            if (existing != null)
            {
                return existing;
            }
            var options = new Em2sPublicationFeatureOptions(services);
            services.AddSingleton(options);
            services.TryAddSingleton<IPublicationService, PublicationService>();
            return options;
        }
    }

    /// <summary>Answers requests to the published web service.</summary>
    public interface IPublicationService
    {
        /// <summary>The web service as described by all the registered configurators.</summary>
        WebServiceDescriptionBuilder Description { get; }

        Task<IReadOnlyList<IDictionary<string, object>>> GetItemsAsync(string path, IEnumerable<KeyValuePair<string, string>> parameters = null, CancellationToken cancellationToken = default);

        Task<IDictionary<string, object>> GetItemAsync(string path, string id, IEnumerable<KeyValuePair<string, string>> parameters = null, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<object>> GetPropertyDataAsync(string path, string id, string propertyName, IEnumerable<KeyValuePair<string, string>> parameters = null, CancellationToken cancellationToken = default);
    }

    public class PublicationService : IPublicationService
    {
        private readonly System.IServiceProvider serviceProvider;
        private readonly Em2sPublicationFeatureOptions options;
        private readonly object sync = new object();
        private WebServiceDescriptionBuilder description;

        public PublicationService(System.IServiceProvider serviceProvider, Em2sPublicationFeatureOptions options)
        {
            this.serviceProvider = serviceProvider;
            this.options = options;
        }

        public WebServiceDescriptionBuilder Description
        {
            get
            {
                lock (sync)
                {
                    if (description == null)
                    {
                        var builder = new WebServiceDescriptionBuilder();
                        var context = new PublicationWebServiceBuilderContext(builder);
                        foreach (Type type in options.ConfiguratorTypes)
                        {
                            var configurator = (IPublicationWebServiceConfigurator)ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, type);
                            configurator.Configure(context);
                        }
                        description = builder;
                    }
                    return description;
                }
            }
        }

        public async Task<IReadOnlyList<IDictionary<string, object>>> GetItemsAsync(string path, IEnumerable<KeyValuePair<string, string>> parameters = null, CancellationToken cancellationToken = default)
        {
            var endpoint = GetEndpoint(path);
            var context = new PublicationRequestContext(serviceProvider, parameters);
            IEnumerable items = await endpoint.DataSource.GetDataAsync(context, cancellationToken).ConfigureAwait(false);
            var result = new List<IDictionary<string, object>>();
            foreach (object item in items ?? Array.Empty<object>())
            {
                result.Add(PublicationSerializer.Serialize(item, endpoint.ReturnType, context, endpoint));
            }
            return result;
        }

        public async Task<IDictionary<string, object>> GetItemAsync(string path, string id, IEnumerable<KeyValuePair<string, string>> parameters = null, CancellationToken cancellationToken = default)
        {
            var endpoint = GetEndpoint(path);
            var context = new PublicationRequestContext(serviceProvider, parameters);
            object item = await FindItemAsync(endpoint, id, context, cancellationToken).ConfigureAwait(false);
            return item == null ? null : PublicationSerializer.Serialize(item, endpoint.ReturnType, context, endpoint);
        }

        public async Task<IReadOnlyList<object>> GetPropertyDataAsync(string path, string id, string propertyName, IEnumerable<KeyValuePair<string, string>> parameters = null, CancellationToken cancellationToken = default)
        {
            var endpoint = GetEndpoint(path);
            var property = endpoint.ReturnType?.FindProperty(propertyName);
            if (property == null || property.Kind != PublishedPropertyKind.DataSource)
            {
                throw new KeyNotFoundException($"The endpoint '{endpoint.Path}' has no data property '{propertyName}'.");
            }

            var context = new PublicationRequestContext(serviceProvider, parameters);
            if (!context.Parameters.Contains(endpoint.IdentifierName ?? "id"))
            {
                context.Parameters[endpoint.IdentifierName ?? "id"] = id;
            }
            foreach (var parameter in property.Parameters.Where(p => p.IsRequired))
            {
                if (string.IsNullOrEmpty(context.Parameters[parameter.Name]))
                {
                    throw new DataSourceParameterException($"The parameter '{parameter.Name}' is required.");
                }
            }

            object item = await FindItemAsync(endpoint, id, context, cancellationToken).ConfigureAwait(false);
            if (item == null)
            {
                throw new KeyNotFoundException($"No item '{id}' in the endpoint '{endpoint.Path}'.");
            }

            var dataSource = property.Evaluate(item, context) as IDataSource;
            if (dataSource == null)
            {
                return Array.Empty<object>();
            }
            IEnumerable data = await dataSource.GetDataAsync(context, cancellationToken).ConfigureAwait(false);
            var result = new List<object>();
            foreach (object value in data ?? Array.Empty<object>())
            {
                result.Add(property.ReturnType == null ? value : PublicationSerializer.Serialize(value, property.ReturnType, context, null));
            }
            return result;
        }

        private PublishedEndpointDescription GetEndpoint(string path)
        {
            return Description.FindEndpoint(path) ?? throw new KeyNotFoundException($"No published endpoint '{path}'.");
        }

        private static async Task<object> FindItemAsync(PublishedEndpointDescription endpoint, string id, IPublicationRequestContext context, CancellationToken cancellationToken)
        {
            if (endpoint.IdentifiableDataSource != null)
            {
                return await endpoint.IdentifiableDataSource.GetDataAsync(context, id, cancellationToken).ConfigureAwait(false);
            }

            IEnumerable items = await endpoint.DataSource.GetDataAsync(context, cancellationToken).ConfigureAwait(false);
            foreach (object item in items ?? Array.Empty<object>())
            {
                object key = endpoint.IdentifierSelector?.Invoke(item);
                if (key != null && string.Equals(Convert.ToString(key, CultureInfo.InvariantCulture), id, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }

    /// <summary>Turns an object into the published representation given by a type description.</summary>
    public static class PublicationSerializer
    {
        public static IDictionary<string, object> Serialize(object item, PublishedTypeDescription type, IPublicationRequestContext context, PublishedEndpointDescription endpoint)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            if (item == null)
            {
                return result;
            }
            if (type == null)
            {
                result["value"] = item;
                return result;
            }

            foreach (var property in type.Properties)
            {
                result[property.Name] = SerializeProperty(item, property, context, endpoint);
            }
            return result;
        }

        private static object SerializeProperty(object item, PublishedPropertyDescription property, IPublicationRequestContext context, PublishedEndpointDescription endpoint)
        {
            object value = property.Evaluate(item, context);
            switch (property.Kind)
            {
                case PublishedPropertyKind.EndpointLink:
                    return value == null ? null : $"{property.LinkEndpoint}/{Convert.ToString(value, CultureInfo.InvariantCulture)}";

                case PublishedPropertyKind.DataSource:
                {
                    // Data-source properties are read separately, with the request's parameters: give their address.
                    if (value == null)
                    {
                        return null;
                    }
                    object id = endpoint?.IdentifierSelector?.Invoke(item);
                    return endpoint == null || id == null
                        ? property.OperationName ?? property.Name
                        : $"{endpoint.Path}/{Convert.ToString(id, CultureInfo.InvariantCulture)}/{property.Name}";
                }

                case PublishedPropertyKind.Collection:
                    if (value is not IEnumerable collection)
                    {
                        return null;
                    }
                    return collection.Cast<object>()
                        .Select(element => property.ReturnType == null ? element : (object)Serialize(element, property.ReturnType, context, null))
                        .ToList();

                case PublishedPropertyKind.Value:
                    if (value == null)
                    {
                        return null;
                    }
                    if (property.EnumValues.Count > 0)
                    {
                        return property.EnumValues.FirstOrDefault(e => e.When(value)).Name;
                    }
                    if (property.ReturnType != null)
                    {
                        return Serialize(value, property.ReturnType, context, null);
                    }
                    return value;

                default:
                    return null;
            }
        }
    }
}
