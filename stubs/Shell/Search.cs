// Stand-in for the Em2s platform's search (Lordetro.Em2s.Application.Search): records the search
// sources modules register, by name, and hands them back from the service provider.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Search
{
    public sealed class SearchSourceRegistration
    {
        public SearchSourceRegistration(string name, Type sourceType)
        {
            Name = name;
            SourceType = sourceType;
        }

        public string Name { get; }

        public Type SourceType { get; }
    }

    public partial class Em2sSearchFeatureOptions
    {
        public Em2sSearchFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public Em2sSearchFeatureOptions AddSearchSource<TSource>(string name)
            where TSource : class
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            Services.TryAddTransient<TSource>();
            Services.AddSingleton(new SearchSourceRegistration(name, typeof(TSource)));
            return this;
        }
    }

    /// <summary>The registered search sources.</summary>
    public partial class SearchSourceProvider
    {
        private readonly IReadOnlyList<SearchSourceRegistration> registrations;
        private readonly System.IServiceProvider serviceProvider;

        public SearchSourceProvider(IEnumerable<SearchSourceRegistration> registrations, System.IServiceProvider serviceProvider)
        {
            this.registrations = registrations.ToList();
            this.serviceProvider = serviceProvider;
        }

        public IReadOnlyList<string> Names => registrations.Select(r => r.Name).ToList();

        /// <summary>The source registered under the name, or null.</summary>
        public object GetSource(string name)
        {
            SearchSourceRegistration registration = registrations.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
            return registration == null ? null : serviceProvider.GetRequiredService(registration.SourceType);
        }
    }
}
