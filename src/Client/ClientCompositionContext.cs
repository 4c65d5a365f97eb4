/*
 * Bundles what client composition code needs: an entity, its time context and the execution entity
 * store. The indicator, hierarchy, settings, quantity and formatted-sample converter services are
 * found by looking them up in that store.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Users;

namespace FendaVia.Influx.Client;

public class ClientCompositionContext : IClientCompositionContext
{
    public ClientCompositionContext(InfluxEntity entity, TimeContext timeContext, IExecutionEntityStore entityStore)
    {
        Entity = entity;

        TimeContext = timeContext;

        EntityStore = entityStore;
    }

    // Properties

    public InfluxEntity Entity { get; }

    public TimeContext TimeContext { get; }

    public IExecutionEntityStore EntityStore { get; }

    /// <summary>
    /// These service properties call GetService on every read instead of caching at construction,
    /// so the store must stay usable for the whole life of this context.
    /// </summary>
    public IIndicatorManager IndicatorManager => EntityStore.GetService<IIndicatorManager>();

    public IHierarchyService HierarchyService => EntityStore.GetService<IHierarchyService>();

    public IInfluxSettingsService SettingsService => EntityStore.GetService<IInfluxSettingsService>();
    public IQuantityService QuantityService => EntityStore.GetService<IQuantityService>();

    public IExtendedFormattedDataSampleConverter FormattedDataSampleConverter => EntityStore.GetService<IExtendedFormattedDataSampleConverter>();
}
