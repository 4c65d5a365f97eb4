/*
 * Context handed to data sources: a service provider that also exposes the execution entity store
 * and the hierarchy service.
 */
using FendaVia.Em2s;
using FendaVia.Influx.DataSources;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Client;

/// <summary>
/// The base interface is named in full to select FendaVia.Em2s.IServiceProvider rather than
/// System.IServiceProvider.
/// </summary>
public interface IInfluxDataSourceContext : FendaVia.Em2s.IServiceProvider
{
    IExecutionEntityStore EntityStore { get; }
    IHierarchyService HierarchyService { get; }
}
