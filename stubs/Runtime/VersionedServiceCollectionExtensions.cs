// Stand-in for the Em2s runtime's registration of services that live as long as a configuration
// version: the stand-in runs one version at a time, so such a service is one instance.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.Runtime
{
    public static class VersionedServiceCollectionExtensions
    {
        public static IServiceCollection AddVersioned<TService>(this IServiceCollection services)
            where TService : class
        {
            services.TryAddSingleton<TService>();
            return services;
        }
    }
}
