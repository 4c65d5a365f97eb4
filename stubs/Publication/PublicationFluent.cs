// Stand-in for the Em2s platform's fluent description of published web services
// (FendaVia.Em2s.ServiceModel.Publication.Fluent): configurators describe types, their properties
// (bound to values, collections, links, enums or data sources) and the endpoints that publish them;
// the description is kept so that the publication service can answer requests with it.
using System.Collections;
using FendaVia.Em2s.ServiceModel.Publication;

namespace FendaVia.Em2s.ServiceModel.Publication.Fluent
{
    /// <summary>Describes (part of) the published web service.</summary>
    public interface IPublicationWebServiceConfigurator
    {
        void Configure(IPublicationWebServiceBuilderContext context);
    }

    /// <summary>Given to the configurators: the web service being described.</summary>
    public interface IPublicationWebServiceBuilderContext
    {
        WebServiceDescriptionBuilder WebService { get; }
    }

    public class PublicationWebServiceBuilderContext : IPublicationWebServiceBuilderContext
    {
        public PublicationWebServiceBuilderContext(WebServiceDescriptionBuilder webService)
        {
            WebService = webService ?? throw new ArgumentNullException(nameof(webService));
        }

        public WebServiceDescriptionBuilder WebService { get; }
    }

    /// <summary>What a property is bound to.</summary>
    public enum PublishedPropertyKind
    {
        Unbound,
        Value,
        Collection,
        EndpointLink,
        DataSource,
    }

    /// <summary>A published type: a name and its properties.</summary>
    public sealed class PublishedTypeDescription
    {
        internal PublishedTypeDescription(string name, Type clrType)
        {
            Name = name;
            ClrType = clrType;
        }

        public string Name { get; }

        public Type ClrType { get; }

        public List<PublishedPropertyDescription> Properties { get; } = new List<PublishedPropertyDescription>();

        public PublishedPropertyDescription FindProperty(string name)
            => Properties.LastOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A request parameter declared by a data-source bound property.</summary>
    public sealed class PublishedParameterDescription
    {
        internal PublishedParameterDescription(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public Type Type { get; }

        public LocalizableString Description { get; internal set; }

        public bool IsRequired { get; internal set; }
    }

    /// <summary>A published property and how its value is obtained from the owning object.</summary>
    public sealed class PublishedPropertyDescription
    {
        internal PublishedPropertyDescription(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public PublishedPropertyKind Kind { get; internal set; }

        public Type ValueType { get; internal set; }

        public LocalizableString Description { get; internal set; }

        public LocalizableString Summary { get; internal set; }

        public string Example { get; internal set; }

        public string OperationName { get; internal set; }

        /// <summary>Endpoint a link property points to.</summary>
        public string LinkEndpoint { get; internal set; }

        /// <summary>Type of the value (nested object), of the collection items or of the data source items.</summary>
        public PublishedTypeDescription ReturnType { get; internal set; }

        public List<(string Name, Func<object, bool> When)> EnumValues { get; } = new List<(string, Func<object, bool>)>();

        public List<PublishedParameterDescription> Parameters { get; } = new List<PublishedParameterDescription>();

        /// <summary>Gets the bound value (or data source, or link key) from the owning object.</summary>
        public Func<object, IPublicationRequestContext, object> Evaluator { get; internal set; }

        public object Evaluate(object owner, IPublicationRequestContext context)
        {
            return owner == null || Evaluator == null ? null : Evaluator(owner, context);
        }
    }

    /// <summary>Options of the identifiable data source of an endpoint (access to one item by identifier).</summary>
    public sealed class IdentifiableDataSourceOptionsConfigurator
    {
        public LocalizableString Summary { get; private set; }

        public LocalizableString Description { get; private set; }

        public LocalizableString IdentifierDescription { get; private set; }

        public IdentifiableDataSourceOptionsConfigurator WithSummary(LocalizableString summary)
        {
            Summary = summary;
            return this;
        }

        public IdentifiableDataSourceOptionsConfigurator WithDescription(LocalizableString description)
        {
            Description = description;
            return this;
        }

        public IdentifiableDataSourceOptionsConfigurator WithIdentifierDescription(LocalizableString description)
        {
            IdentifierDescription = description;
            return this;
        }
    }

    /// <summary>A published endpoint: a path, the data source of its items and their type.</summary>
    public sealed class PublishedEndpointDescription
    {
        internal PublishedEndpointDescription(string path, IDataSource dataSource)
        {
            Path = path;
            DataSource = dataSource;
        }

        public string Path { get; }

        public IDataSource DataSource { get; }

        public IIdentifiableDataSource IdentifiableDataSource { get; internal set; }

        public string IdentifierName { get; internal set; }

        public Func<object, object> IdentifierSelector { get; internal set; }

        public IdentifiableDataSourceOptionsConfigurator IdentifiableOptions { get; internal set; }

        public PublishedTypeDescription ReturnType { get; internal set; }

        public LocalizableString Description { get; internal set; }

        public LocalizableString Summary { get; internal set; }
    }

    /// <summary>Describes the web service: its types and its endpoints.</summary>
    public class WebServiceDescriptionBuilder
    {
        private readonly List<PublishedTypeDescription> types = new List<PublishedTypeDescription>();
        private readonly List<PublishedEndpointDescription> endpoints = new List<PublishedEndpointDescription>();

        public IReadOnlyList<PublishedTypeDescription> Types => types;

        public IReadOnlyList<PublishedEndpointDescription> Endpoints => endpoints;

        /// <summary>Describes a published type built from the objects of type <typeparamref name="T"/>.</summary>
        public TypeDescriptionBuilder<T> TypeFrom<T>(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A published type needs a name.", nameof(name));
            }
            var description = new PublishedTypeDescription(name, typeof(T));
            types.Add(description);
            return new TypeDescriptionBuilder<T>(description);
        }

        /// <summary>Publishes the items of a data source at a path.</summary>
        public EndpointDescriptionBuilder Publish(IDataSource dataSource, string path)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("An endpoint needs a path.", nameof(path));
            }
            string normalized = path.Trim('/');
            if (endpoints.Any(e => string.Equals(e.Path, normalized, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"The endpoint '{normalized}' is already published.");
            }
            var endpoint = new PublishedEndpointDescription(normalized, dataSource);
            endpoints.Add(endpoint);
            return new EndpointDescriptionBuilder(endpoint);
        }

        public PublishedEndpointDescription FindEndpoint(string path)
        {
            string normalized = path?.Trim('/');
            return endpoints.FirstOrDefault(e => string.Equals(e.Path, normalized, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class EndpointDescriptionBuilder
    {
        internal EndpointDescriptionBuilder(PublishedEndpointDescription endpoint)
        {
            Endpoint = endpoint;
        }

        public PublishedEndpointDescription Endpoint { get; }

        /// <summary>Gives access to one item by its identifier.</summary>
        public EndpointDescriptionBuilder WithIdentifiableDataSource<TEntity>(
            IIdentifiableDataSource dataSource,
            string identifierName,
            Func<TEntity, object> identifierSelector,
            Action<IdentifiableDataSourceOptionsConfigurator> options = null)
        {
            Endpoint.IdentifiableDataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            Endpoint.IdentifierName = identifierName ?? "id";
            Endpoint.IdentifierSelector = item => item is TEntity entity ? identifierSelector(entity) : null;
            var configurator = new IdentifiableDataSourceOptionsConfigurator();
            options?.Invoke(configurator);
            Endpoint.IdentifiableOptions = configurator;
            return this;
        }

        /// <summary>Gives the type the items are published as.</summary>
        public EndpointDescriptionBuilder Returns<T>(TypeDescriptionBuilder<T> type)
        {
            Endpoint.ReturnType = type?.Description ?? throw new ArgumentNullException(nameof(type));
            return this;
        }

        public EndpointDescriptionBuilder WithDescription(LocalizableString description)
        {
            Endpoint.Description = description;
            return this;
        }

        public EndpointDescriptionBuilder WithSummary(LocalizableString summary)
        {
            Endpoint.Summary = summary;
            return this;
        }
    }

    public class TypeDescriptionBuilder<T>
    {
        internal TypeDescriptionBuilder(PublishedTypeDescription description)
        {
            Description = description;
        }

        public PublishedTypeDescription Description { get; }

        /// <summary>Adds (or describes again) a property of the published type.</summary>
        public PropertyDescriptionBuilder<T> Property(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A published property needs a name.", nameof(name));
            }
            var property = new PublishedPropertyDescription(name);
            Description.Properties.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            Description.Properties.Add(property);
            return new PropertyDescriptionBuilder<T>(property);
        }
    }

    /// <summary>Binds a property of the published type <typeparamref name="T"/>.</summary>
    public class PropertyDescriptionBuilder<T>
    {
        internal PropertyDescriptionBuilder(PublishedPropertyDescription property)
        {
            Property = property;
        }

        public PublishedPropertyDescription Property { get; }

        public SimplePropertyTypeDescriptionBuilder<TValue> BindTo<TValue>(Func<T, TValue> expression)
        {
            ArgumentNullException.ThrowIfNull(expression);
            Property.Kind = PublishedPropertyKind.Value;
            Property.ValueType = typeof(TValue);
            Property.Evaluator = (owner, context) => owner is T item ? expression(item) : null;
            return new SimplePropertyTypeDescriptionBuilder<TValue>(Property);
        }

        public CollectionPropertyTypeDescriptionBuilder<TItem> BindToCollection<TItem>(Func<T, IEnumerable<TItem>> expression)
        {
            ArgumentNullException.ThrowIfNull(expression);
            Property.Kind = PublishedPropertyKind.Collection;
            Property.ValueType = typeof(TItem);
            Property.Evaluator = (owner, context) => owner is T item ? expression(item) : null;
            return new CollectionPropertyTypeDescriptionBuilder<TItem>(Property);
        }

        public DataSourcePropertyTypeDescriptionBuilder<TSource> BindToDataSource<TSource>(Func<T, TSource> expression)
            where TSource : IDataSource
        {
            ArgumentNullException.ThrowIfNull(expression);
            Property.Kind = PublishedPropertyKind.DataSource;
            Property.ValueType = typeof(TSource);
            Property.Evaluator = (owner, context) => owner is T item ? expression(item) : null;
            return new DataSourcePropertyTypeDescriptionBuilder<TSource>(Property);
        }

        /// <summary>Publishes a link to the item of another endpoint, identified by the key.</summary>
        public EndpointLinkPropertyTypeDescriptionBuilder EndpointLink<TKey>(Func<T, TKey> key)
        {
            ArgumentNullException.ThrowIfNull(key);
            Property.Kind = PublishedPropertyKind.EndpointLink;
            Property.ValueType = typeof(string);
            Property.Evaluator = (owner, context) => owner is T item ? key(item) : null;
            return new EndpointLinkPropertyTypeDescriptionBuilder(Property);
        }

        /// <summary>Binds the property with access to the request's services.</summary>
        public EvaluationContextPropertyDescriptionBuilder<T> UsingEvaluationContext()
        {
            return new EvaluationContextPropertyDescriptionBuilder<T>(Property);
        }

        public PropertyDescriptionBuilder<T> WithDescription(LocalizableString description)
        {
            Property.Description = description;
            return this;
        }
    }

    /// <summary>What a property evaluated with context is given: the object and the request's services.</summary>
    public interface IPropertyEvaluationContext<out T> : FendaVia.Em2s.IServiceProvider
    {
        T CurrentObject { get; }
    }

    internal sealed class PropertyEvaluationContext<T> : IPropertyEvaluationContext<T>
    {
        private readonly IPublicationRequestContext request;

        public PropertyEvaluationContext(T currentObject, IPublicationRequestContext request)
        {
            CurrentObject = currentObject;
            this.request = request;
        }

        public T CurrentObject { get; }

        public object TryGetService(Type serviceType) => request?.TryGetService(serviceType);
    }

    public class EvaluationContextPropertyDescriptionBuilder<T>
    {
        private readonly PublishedPropertyDescription property;

        internal EvaluationContextPropertyDescriptionBuilder(PublishedPropertyDescription property)
        {
            this.property = property;
        }

        public SimplePropertyTypeDescriptionBuilder<TValue> BindTo<TValue>(Func<IPropertyEvaluationContext<T>, TValue> expression)
        {
            ArgumentNullException.ThrowIfNull(expression);
            property.Kind = PublishedPropertyKind.Value;
            property.ValueType = typeof(TValue);
            property.Evaluator = (owner, context) => owner is T item ? expression(new PropertyEvaluationContext<T>(item, context)) : null;
            return new SimplePropertyTypeDescriptionBuilder<TValue>(property);
        }
    }

    public class SimplePropertyTypeDescriptionBuilder<TValue>
    {
        internal SimplePropertyTypeDescriptionBuilder(PublishedPropertyDescription property)
        {
            Property = property;
        }

        public PublishedPropertyDescription Property { get; }

        public SimplePropertyTypeDescriptionBuilder<TValue> WithDescription(LocalizableString description)
        {
            Property.Description = description;
            return this;
        }

        public SimplePropertyTypeDescriptionBuilder<TValue> WithExample(string example)
        {
            Property.Example = example;
            return this;
        }

        /// <summary>Publishes the value as an object of the described properties.</summary>
        public SimplePropertyTypeDescriptionBuilder<TValue> Returns(Action<TypeDescriptionBuilder<TValue>> type)
        {
            ArgumentNullException.ThrowIfNull(type);
            var description = new PublishedTypeDescription(Property.Name, typeof(TValue));
            type(new TypeDescriptionBuilder<TValue>(description));
            Property.ReturnType = description;
            return this;
        }

        /// <summary>Publishes the value as the name of the first enum value whose condition it meets.</summary>
        public SimplePropertyTypeDescriptionBuilder<TValue> ReturnsEnum(Action<EnumDescriptionBuilder<TValue>> values)
        {
            ArgumentNullException.ThrowIfNull(values);
            Property.EnumValues.Clear();
            values(new EnumDescriptionBuilder<TValue>(Property));
            return this;
        }
    }

    public class EnumDescriptionBuilder<TValue>
    {
        private readonly PublishedPropertyDescription property;

        internal EnumDescriptionBuilder(PublishedPropertyDescription property)
        {
            this.property = property;
        }

        public EnumValueDescriptionBuilder<TValue> Enum(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("An enum value needs a name.", nameof(name));
            }
            return new EnumValueDescriptionBuilder<TValue>(this, property, name);
        }
    }

    public class EnumValueDescriptionBuilder<TValue>
    {
        private readonly EnumDescriptionBuilder<TValue> owner;
        private readonly PublishedPropertyDescription property;
        private readonly string name;

        internal EnumValueDescriptionBuilder(EnumDescriptionBuilder<TValue> owner, PublishedPropertyDescription property, string name)
        {
            this.owner = owner;
            this.property = property;
            this.name = name;
        }

        public EnumDescriptionBuilder<TValue> When(Func<TValue, bool> condition)
        {
            ArgumentNullException.ThrowIfNull(condition);
            property.EnumValues.Add((name, value => value is TValue typed && condition(typed)));
            return owner;
        }
    }

    public class CollectionPropertyTypeDescriptionBuilder<TItem>
    {
        internal CollectionPropertyTypeDescriptionBuilder(PublishedPropertyDescription property)
        {
            Property = property;
        }

        public PublishedPropertyDescription Property { get; }

        public CollectionPropertyTypeDescriptionBuilder<TItem> ForEachReturns(Action<TypeDescriptionBuilder<TItem>> item)
        {
            ArgumentNullException.ThrowIfNull(item);
            var description = new PublishedTypeDescription(Property.Name, typeof(TItem));
            item(new TypeDescriptionBuilder<TItem>(description));
            Property.ReturnType = description;
            return this;
        }

        public CollectionPropertyTypeDescriptionBuilder<TItem> WithDescription(LocalizableString description)
        {
            Property.Description = description;
            return this;
        }
    }

    public class EndpointLinkPropertyTypeDescriptionBuilder
    {
        internal EndpointLinkPropertyTypeDescriptionBuilder(PublishedPropertyDescription property)
        {
            Property = property;
        }

        public PublishedPropertyDescription Property { get; }

        /// <summary>The endpoint (path) of the linked item.</summary>
        public EndpointLinkPropertyTypeDescriptionBuilder To(string endpoint)
        {
            Property.LinkEndpoint = endpoint?.Trim('/') ?? throw new ArgumentNullException(nameof(endpoint));
            return this;
        }

        public EndpointLinkPropertyTypeDescriptionBuilder WithDescription(LocalizableString description)
        {
            Property.Description = description;
            return this;
        }
    }

    /// <summary>A property whose data come from a data source, read with the request's parameters.</summary>
    public class DataSourcePropertyTypeDescriptionBuilder<TSource>
        where TSource : IDataSource
    {
        internal DataSourcePropertyTypeDescriptionBuilder(PublishedPropertyDescription property)
        {
            Property = property;
        }

        public PublishedPropertyDescription Property { get; }

        public DataSourcePropertyTypeDescriptionBuilder<TSource> WithParameters(Action<ParametersDescriptionBuilder> parameters)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            parameters(new ParametersDescriptionBuilder(Property));
            return this;
        }

        public DataSourcePropertyTypeDescriptionBuilder<TSource> ForEachReturns<TItem>(Action<TypeDescriptionBuilder<TItem>> item)
        {
            ArgumentNullException.ThrowIfNull(item);
            var description = new PublishedTypeDescription(Property.Name, typeof(TItem));
            item(new TypeDescriptionBuilder<TItem>(description));
            Property.ReturnType = description;
            return this;
        }

        public DataSourcePropertyTypeDescriptionBuilder<TSource> WithDescription(LocalizableString description)
        {
            Property.Description = description;
            return this;
        }

        public DataSourcePropertyTypeDescriptionBuilder<TSource> WithSummary(LocalizableString summary)
        {
            Property.Summary = summary;
            return this;
        }

        public DataSourcePropertyTypeDescriptionBuilder<TSource> WithOperationName(string operationName)
        {
            Property.OperationName = operationName;
            return this;
        }
    }

    public class ParametersDescriptionBuilder
    {
        private readonly PublishedPropertyDescription property;

        internal ParametersDescriptionBuilder(PublishedPropertyDescription property)
        {
            this.property = property;
        }

        public ParameterDescriptionBuilder Declare<TParameter>(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A parameter needs a name.", nameof(name));
            }
            property.Parameters.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            var parameter = new PublishedParameterDescription(name, typeof(TParameter));
            property.Parameters.Add(parameter);
            return new ParameterDescriptionBuilder(parameter);
        }
    }

    public class ParameterDescriptionBuilder
    {
        private readonly PublishedParameterDescription parameter;

        internal ParameterDescriptionBuilder(PublishedParameterDescription parameter)
        {
            this.parameter = parameter;
        }

        public ParameterDescriptionBuilder WithDescription(LocalizableString description)
        {
            parameter.Description = description;
            return this;
        }

        public ParameterDescriptionBuilder IsRequired()
        {
            parameter.IsRequired = true;
            return this;
        }
    }
}
