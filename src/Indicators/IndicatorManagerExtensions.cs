/*
 * Builds convenience calls on any IIndicatorManager. Two obsolete methods return the results of
 * the async data methods through AsyncHelper.RunSynchronously. The rest look up indicators by name
 * and entity type, optionally narrowed to one indicator kind. Single-indicator lookups read
 * manager.Store, so pending factories run first. They keep the indicators whose object type is
 * assignable from the requested type and finish with SingleOrException. Its message is the
 * localized IndicatorNotFound text formatted with the indicator name.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.Indicators;
using System;
using System.Collections.Generic;
using System.Linq;

public static class IndicatorManagerExtensions
{
    [Obsolete("Kept during Async migration, will be removed quickly")]
    public static IEnumerable<DataSample<double>> GetScalarIndicatorData(this IIndicatorManager manager, string indicatorName, Guid entityId, DateTime startTime, DateTime endTime, TimeSpan? aggregationPeriod)
    {
        // The snapshot time is always passed as null.
        return AsyncHelper.RunSynchronously(() => manager.GetScalarIndicatorDataAsync(indicatorName, entityId, startTime, endTime, aggregationPeriod, null));
    }

    [Obsolete("Kept during Async migration, will be removed quickly")]
    public static IEnumerable<DoubleNamedValue> GetInstantIndicatorData(this IIndicatorManager manager, string indicatorName, Guid entityId, DateTime? startTime, DateTime endTime)
    {
        // A null start time still falls back to the indicator's default aggregation period inside
        // the manager.
        return AsyncHelper.RunSynchronously(() => manager.GetInstantIndicatorDataAsync(indicatorName, entityId, startTime, endTime, null));
    }

    public static Indicator GetIndicator(this IIndicatorManager manager, Type entityType, string indicatorName)
    {
        // This lookup spans every indicator kind, so a scalar and an instant indicator sharing a
        // name for one entity type make it fail even though the kind-specific lookups succeed.
        return manager.Store.Where(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType)).SingleOrException(StringHelper.FormatCurrentCulture(IndicatorResources.IndicatorNotFound, indicatorName));
    }

    public static IEnumerable<ScalarIndicator> GetScalarIndicators<TEntity>(this IIndicatorManager manager)
    {
        var entityType = typeof(TEntity);

        // The filter is lazy. GetIndicators runs the manager's Build before the type filter is
        // applied.
        return manager.GetIndicators(entityType).OfType<ScalarIndicator>();
    }

    public static ScalarIndicator GetScalarIndicator<TEntity>(this IIndicatorManager manager, string indicatorName)
    {
        var entityType = typeof(TEntity);

        // TEntity is the compile-time type argument, not the runtime type of some instance.
        return GetScalarIndicator(manager, entityType, indicatorName);
    }

    public static ScalarIndicator GetScalarIndicator(this IIndicatorManager manager, Type entityType, string indicatorName)
    {
        return manager.Store.OfType<ScalarIndicator>().Where(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType)).SingleOrException(StringHelper.FormatCurrentCulture(IndicatorResources.IndicatorNotFound, indicatorName));
    }

    public static IReadOnlyCollection<ScalarIndicator> GetScalarIndicatorsByEntityType(this IIndicatorManager manager, Type type)
    {
        // ToList takes a snapshot, unlike GetScalarIndicators, which is evaluated on enumeration.
        return manager.Store.OfType<ScalarIndicator>().Where(i => i.ObjectType.IsAssignableFrom(type)).ToList();
    }

    public static InstantIndicator GetInstantIndicator(this IIndicatorManager manager, Type entityType, string indicatorName)
    {
        return manager.Store.OfType<InstantIndicator>().Where(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType)).SingleOrException(StringHelper.FormatCurrentCulture(IndicatorResources.IndicatorNotFound, indicatorName));
    }

    public static InstantIndicator GetInstantIndicator<TEntity>(this IIndicatorManager manager, string indicatorName)
    {
        var entityType = typeof(TEntity);

        return GetInstantIndicator(manager, entityType, indicatorName);
    }
    public static TableIndicator GetTableIndicator<TEntity>(this IIndicatorManager manager, string indicatorName)
    {
        var entityType = typeof(TEntity);

        // For tables, only the generic form that takes the entity type from TEntity exists.
        return manager.Store.OfType<TableIndicator>().Where(i => i.Name == indicatorName && i.ObjectType.IsAssignableFrom(entityType)).SingleOrException(StringHelper.FormatCurrentCulture(IndicatorResources.IndicatorNotFound, indicatorName));
    }
}
