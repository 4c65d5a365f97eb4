/*
 * Registers a grouper type for the children of one entity type within a named hierarchy on an em2s
 * runtime initialization context, and maps time series subtypes to client data sources. The
 * registration method adds two descriptors together: a HierarchyEntityChildrenGroupRegistration
 * singleton that holds the hierarchy name and both types, and the grouper type itself as a
 * transient service.
 */
using Lordetro.Em2s.Application.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public static class HierarchyServiceExtension
    {
        /// <summary>
        /// This is a small hack because I did not find an easy way to <br/>
        /// register my grouper by typeof entity target in hierarchy definition <br/>
        /// without doing a big hack into core code.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "RuntimeInitializationContext constructor is internal to em2s")]
        public static RuntimeInitializationContext RegisterEntityHierarchyNodeGrouper<TEntity, TEntityHierarchyNodeGrouper>(
            this RuntimeInitializationContext context,
            string hierarchyName)
                where TEntity : IEntityBase
                where TEntityHierarchyNodeGrouper : IHierarchyEntityChildrenGrouper
        {
            ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName, nameof(hierarchyName));
            // Scans the existing descriptors for a registration instance with the same entity
            // type, grouper type and hierarchy name, comparing names without regard to case, so
            // "Rain" and "RAIN" clash; a different grouper for the same entity and hierarchy does
            // not match and is accepted.
            if (context.Services.Any(s =>
                s.ImplementationInstance is HierarchyEntityChildrenGroupRegistration r &&
                r.EntityType == typeof(TEntity) &&
                r.GrouperType == typeof(TEntityHierarchyNodeGrouper) &&
                string.Equals(r.HierarchyName, hierarchyName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException(
                    $"The grouper '{typeof(TEntityHierarchyNodeGrouper)}' for the entity type '{typeof(TEntity)}' on the hierarchy '{hierarchyName}' was already registered");
            }

            context.Services.AddSingleton(
                new HierarchyEntityChildrenGroupRegistration(
                    hierarchyName,
                    typeof(TEntity),
                    typeof(TEntityHierarchyNodeGrouper)));
            // The grouper is resolved as a new instance on each request, while the singleton above
            // carries only the name and type metadata.
            context.Services.AddTransient(typeof(TEntityHierarchyNodeGrouper));

            // Returns the same context so that several registrations can be chained.
            return context;
        }

        [ExcludeFromCodeCoverage(Justification = "Not required")]
        internal static DataSource CreateDataSource(this TimeSeriesBase series)
        {
            // The subtypes are tested in this order; a null series or any other TimeSeriesBase
            // subtype falls through to a null result.
            if (series is ScalarTimeSeries ts) return new ScalarTimeSeriesDataSource(ts);
            if (series is SpatialTimeSeries sdts) return new Client.SpatialDoubleTimeSeriesDataSource(sdts);
            if (series is SpatialVector2DTimeSeries sv2dts) return new Client.SpatialVector2DTimeSeriesDataSource(sv2dts);
            return null;
        }
    }
}
