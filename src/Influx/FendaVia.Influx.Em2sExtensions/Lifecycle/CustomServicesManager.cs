/*
 * Records service types in registration order; StartAll resolves each from the service provider,
 * starts it and tracks it as running, and StopAll stops every tracked instance and forgets it.
 * StartAll can run again only after StopAll has emptied the running list.
 */
using FendaVia.Influx.Execution;
namespace FendaVia.Influx.Em2sExtensions.Lifecycle
{
    public class CustomServicesManager : ICustomServicesManager
    {
        private readonly IServiceProvider serviceProvider;

        private readonly List<Type> customServicesTypes = new List<Type>();

        private readonly List<IService> runningServices = new List<IService>();

        public CustomServicesManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public void Register<T>() where T : IService
        {
            customServicesTypes.Add(typeof(T));
        }

        public void StartAll()
        {
            // A second StartAll without a StopAll in between is rejected, so a running instance is
            // not started again.
            if (runningServices.Any())
                throw new NotSupportedException("Some services are still running");

            foreach (var serviceType in customServicesTypes)
            {
                // Services started before an unresolvable type stay tracked, so StopAll still
                // stops them.
                if (serviceProvider.GetService(serviceType) is not IService service)
                    throw new NotSupportedException("serviceType is not found.");

                service.Start();
                runningServices.Add(service);
            }
        }

        public void StopAll()
        {
            foreach (var runningService in runningServices)
            {
                runningService.Stop();
            }

            runningServices.Clear();
        }
    }

    public static class CustomServicesManagerExtensions
    {
        public static ICustomServicesManager RegisterCustomService<T>(this ICustomServicesManager customServicesManager) where T : IService
        {
            // Returns the same manager so registrations can be chained.
            customServicesManager.Register<T>();
            return customServicesManager;
        }
    }
}
