// Stand-in for the Em2s platform's lifecycle contexts: the entity-store members the execution
// contexts expose, resolved from the host's service provider.
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Execution
{
    public partial interface IExecutionApplicationModuleLoadingContext
    {
        IEntityStore EntityStore { get; }
    }

    public partial interface IExecutionApplicationModuleLoadedContext
    {
        IEntityStore EntityStore { get; }
    }

    public partial interface IExecutionApplicationModuleStartingContext
    {
        IEntityStore EntityStore { get; }

        Simulation Simulation { get; }
    }

    public partial interface IExecutionApplicationModuleStartedContext
    {
        IEntityStore EntityStore { get; }

        Simulation Simulation { get; }
    }

    public partial interface IExecutionApplicationModuleClosingContext
    {
        IEntityStore EntityStore { get; }
    }
}

namespace FendaVia.Em2s.Runtime
{
    public partial class ModuleContext
    {
        /// <summary>The execution application's entity store.</summary>
        public IEntityStore EntityStore => ServiceProvider.GetRequiredService<IEntityStore>();

        public Simulation Simulation => EntityStore.Simulation;
    }

    public partial class RuntimeVersionStartingContext
    {
        public IEntityStore EntityStore => ServiceProvider.GetRequiredService<IEntityStore>();
    }

    public partial class RuntimeStartedContext
    {
        public IEntityStore EntityStore => ServiceProvider.GetRequiredService<IEntityStore>();
    }
}
