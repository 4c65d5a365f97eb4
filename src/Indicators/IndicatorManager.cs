/*
 * Keeps the registered indicator definitions and a queue of pending factories. A private Build
 * step runs every pending factory once, handing it this manager and the entity store, and then
 * empties the queue. Build runs before every read of the store and before every data request, so
 * factory-supplied indicators are in place before any lookup. Each data method loads the entity by
 * id and picks the single indicator of the requested kind whose object type accepts the entity's
 * runtime type. It then builds a compute context for the requested time window and lets the
 * indicator compute the result.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Indicators;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public sealed class IndicatorManager : IIndicatorManager
{
    private readonly IExecutionEntityStore entityStore;
    private readonly IQuantityService quantityService;
    /// <summary>
    /// Registered definitions, added through Register. Entries are never removed.
    /// </summary>
    private readonly List<Indicator> store = new();
    /// <summary>
    /// Factories waiting to run. The first Build that finds any runs them all and clears this list,
    /// so a factory registered once runs only once.
    /// </summary>
    private readonly List<IIndicatorFactory> factories = new();

    public IndicatorManager(IExecutionEntityStore entityStore, IQuantityService quantityService)
    {
        ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
        ValidationHelper.IsNotNull(quantityService, nameof(quantityService));
        this.entityStore = entityStore;
        this.quantityService = quantityService;
    }

    public IReadOnlyCollection<Indicator> Store
    {
        get
        {
            // Pending factories are flushed first. The returned ReadOnlyCollection wraps the live
            // list rather than copying it, so later registrations show through it.
            this.Build();
            return new ReadOnlyCollection<Indicator>(this.store);
        }
    }

    public void RegisterFactory(IIndicatorFactory factory)
    {
        this.factories.Add(factory);
    }

    public void Register(Indicator definition)
    {
        // A standard quantity takes precedence: it overwrites any Quantity already set on the
        // definition.
        if (definition.StandardQuantity != null)
        {
            definition.Quantity = quantityService.GetQuantity(definition.StandardQuantity.Value);
        }

        // A definition is ignored when one with the same Name, ObjectType and concrete class
        // already exists, so the first registration wins. A ScalarIndicator and an
        // InstantIndicator may share a name and object type.
        if (!this.store.Any(x => x.Name == definition.Name && x.ObjectType == definition.ObjectType && x.GetType() == definition.GetType()))
        {
            this.store.Add(definition);
        }
    }

    public IEnumerable<Indicator> GetIndicators(Type entityType)
    {
        this.Build();
        // Because the match uses IsAssignableFrom, an indicator declared on a base type or
        // interface also applies to every entity type derived from it.
        return this.store.Where(i => i.ObjectType.IsAssignableFrom(entityType));
    }

    public Task<IEnumerable<DataSample<double>>> GetScalarIndicatorDataAsync(string indicatorName, Guid entityId, DateTime startTime, DateTime endTime, TimeSpan? aggregationPeriod, DateTime? snapshotTime)
    {
        this.Build();
        var entity = entityStore.GetEntity(entityId);
        var entityType = entity.GetType();

        // Single throws when no indicator matches, and also when several do, for example the same
        // name registered once for a base type and once for a derived type.
        var indicator = this.store.OfType<ScalarIndicator>().Single(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType));
        var context = new IndicatorComputeContext(entityStore, indicator, startTime, endTime, snapshotTime);
        // Only a non-null, non-zero period switches to the aggregating context. That constructor
        // is not given the indicator.
        if (aggregationPeriod.HasValue && aggregationPeriod.Value != TimeSpan.Zero)
        {
            context = new IndicatorComputeContext(entityStore, startTime, endTime, aggregationPeriod.Value, snapshotTime);
        }
        return indicator.GetDataAsync(entity, context);
    }

    public Task<IEnumerable<DoubleNamedValue>> GetInstantIndicatorDataAsync(string indicatorName, Guid entityId, DateTime? startTime, DateTime endTime, DateTime? snapshotTime = null)
    {
        this.Build();
        var entity = entityStore.GetEntity(entityId);
        var entityType = entity.GetType();

        var indicator = this.store.OfType<InstantIndicator>().Single(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType));
        // With no start time, the window reaches back one default aggregation period. For an end
        // of 12:00 and a one-hour period, it starts at 11:00.
        if (startTime == null)
        {
            startTime = endTime - indicator.DefaultAggregationPeriod;
        }
        var context = new IndicatorComputeContext(entityStore, indicator, startTime.Value, endTime, snapshotTime);
        return indicator.GetDataAsync(entity, context);
    }

    public Task<TableValues> GetTableDataIndicatorAsync(string indicatorName, Guid entityId, DateTime time, DateTime? snapshotTime)
    {
        this.Build();
        var entity = entityStore.GetEntity(entityId);
        var entityType = entity.GetType();

        var indicator = this.store.OfType<TableIndicator>().Single(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType));
        // A table is read at a single instant, so that instant is both the start and the end of
        // the window.
        var context = new IndicatorComputeContext(entityStore, indicator, time, time, snapshotTime);
        return indicator.GetDataAsync(entity, context);
    }

    private void Build()
    {
        // When nothing is pending, the lock is not taken. Factories run inside the lock on the
        // factory list.
        if (factories.Count > 0)
        {
            lock (factories)
            {
                foreach (IIndicatorFactory factory in factories)
                {
                    factory.Build(this, entityStore);
                }

                factories.Clear();
            }
        }
    }
}
