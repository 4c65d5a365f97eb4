using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx
{
    /// <summary>
    /// What the client data sources compute with: the execution's entities, the hierarchies, and the application's
    /// services.
    /// </summary>
    public interface IInfluxDataSourceContext : Em2s.IServiceProvider
    {
        IExecutionEntityStore EntityStore { get; }

        IHierarchyService HierarchyService { get; }
    }
}
