// Stand-in for the Em2s platform's publication service contracts (FendaVia.Em2s.ServiceModel.Publication):
// the data sources a published web service reads, and the request context they are given.
using System.Collections;

namespace FendaVia.Em2s.ServiceModel.Publication
{
    /// <summary>Returns the items of a published collection (or of a data-source bound property).</summary>
    public interface IDataSource
    {
        Task<IEnumerable> GetDataAsync(IPublicationRequestContext context, CancellationToken cancellationToken = default);
    }

    /// <summary>Returns one item of a published collection by its identifier (null when there is none).</summary>
    public interface IIdentifiableDataSource
    {
        Task<object> GetDataAsync(IPublicationRequestContext context, string id, CancellationToken cancellationToken = default);
    }

    /// <summary>A request to a published web service: its parameters, and the application's services.</summary>
    public interface IPublicationRequestContext : FendaVia.Em2s.IServiceProvider
    {
        PublicationRequestParameters Parameters { get; }
    }

    /// <summary>The parameters of a request by name (case insensitive); a missing parameter reads as null.</summary>
    public sealed class PublicationRequestParameters : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> values;

        public PublicationRequestParameters(IEnumerable<KeyValuePair<string, string>> values = null)
        {
            this.values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (values != null)
            {
                foreach (var pair in values)
                {
                    this.values[pair.Key] = pair.Value;
                }
            }
        }

        public string this[string name]
        {
            get => name != null && values.TryGetValue(name, out string value) ? value : null;
            set => values[name] = value;
        }

        public IEnumerable<string> Names => values.Keys;

        public bool Contains(string name) => values.ContainsKey(name);

        public bool TryGetValue(string name, out string value) => values.TryGetValue(name, out value);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The request context handed to data sources by the publication service.</summary>
    public class PublicationRequestContext : IPublicationRequestContext
    {
        private readonly System.IServiceProvider services;

        public PublicationRequestContext(System.IServiceProvider services, IEnumerable<KeyValuePair<string, string>> parameters = null)
        {
            this.services = services ?? throw new ArgumentNullException(nameof(services));
            Parameters = new PublicationRequestParameters(parameters);
        }

        public PublicationRequestParameters Parameters { get; }

        public object TryGetService(Type serviceType) => services.GetService(serviceType);
    }

    /// <summary>Thrown by a data source when a request parameter is missing or invalid (a bad request).</summary>
    public class DataSourceParameterException : Exception
    {
        public DataSourceParameterException()
        {
        }

        public DataSourceParameterException(string message)
            : base(message)
        {
        }

        public DataSourceParameterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
