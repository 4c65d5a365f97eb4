/*
 * Exposes, read-only, the entity being composed for the client, together with its time context and
 * the stores and services that composers draw on.
 */
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.Client;

public interface IClientCompositionContext
{
    InfluxEntity Entity { get; }
    IExecutionEntityStore EntityStore { get; }
    IHierarchyService HierarchyService { get; }
    IInfluxSettingsService SettingsService { get; }
    TimeContext TimeContext { get; }
    IQuantityService QuantityService { get; }
    IIndicatorManager IndicatorManager { get; }
}
