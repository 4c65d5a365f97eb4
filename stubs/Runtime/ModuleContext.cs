// Stand-in for the Em2s platform's lifecycle contexts: one object that the host hands to a
// module at each execution and configuration step, resolving services from the host's provider.
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Runtime
{
    public partial class ModuleContext :
        IConfigurationApplicationModuleStartedContext,
        IExecutionApplicationModuleLoadingContext,
        IExecutionApplicationModuleLoadedContext,
        IExecutionApplicationModuleStartingContext,
        IExecutionApplicationModuleStartedContext,
        IExecutionApplicationModuleClosingContext
    {
        public ModuleContext(System.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public System.IServiceProvider ServiceProvider { get; }

        public object TryGetService(Type serviceType) => ServiceProvider.GetService(serviceType);
    }
}
