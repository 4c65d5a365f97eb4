// Stand-in for the Em2s platform's service provider abstraction (FendaVia.Em2s.IServiceProvider).
namespace FendaVia.Em2s
{
    /// <summary>Platform service provider: returns a registered service, or null.</summary>
    public interface IServiceProvider
    {
        object TryGetService(Type serviceType);

        T GetService<T>() => ServiceProviderExtensions.GetService<T>(this);

        T TryGetService<T>() => (T)TryGetService(typeof(T));
    }

    public static class ServiceProviderExtensions
    {
        /// <summary>Returns the registered service; throws when none is registered.</summary>
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            object service = serviceProvider.TryGetService(typeof(T));
            if (service == null)
            {
                throw new InvalidOperationException($"No service of type {typeof(T)} is registered.");
            }
            return (T)service;
        }

        public static T TryGetService<T>(this IServiceProvider serviceProvider)
        {
            return (T)serviceProvider.TryGetService(typeof(T));
        }
    }

    /// <summary>Adapts a Microsoft service provider to the platform's.</summary>
    public class ServiceProviderAdapter : IServiceProvider, System.IServiceProvider
    {
        public ServiceProviderAdapter(System.IServiceProvider inner)
        {
            Inner = inner;
        }

        public System.IServiceProvider Inner { get; }

        public object TryGetService(Type serviceType) => Inner.GetService(serviceType);

        object System.IServiceProvider.GetService(Type serviceType) => Inner.GetService(serviceType);
    }
}
