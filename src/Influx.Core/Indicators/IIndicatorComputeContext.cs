using System;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes a context for a complete indicator result computation (regroup samples and series).
    /// </summary>
    public interface IIndicatorComputeContext
    {
        /// <summary>
        ///     Gets the start of the period being computed.
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        ///     Gets the end of the period being computed.
        /// </summary>
        DateTime EndTime { get; }

        /// <summary>
        /// Gets the aggregation period for the computation.
        /// </summary>
        TimeSpan AggregationPeriod { get; }

        /// <summary>
        ///     Get the entity store.
        /// </summary>
        IExecutionEntityStore EntityStore { get; }

        /// <summary>
        ///     Gets the hierarchy service.
        /// </summary>
        IHierarchyService HierarchyService { get; }

        /// <summary>
        ///     Gets the service provider.
        /// </summary>
        FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Gets the compute period for the computation.
        /// </summary>
        ComputePeriod ComputePeriod { get; }

        /// <summary>
        /// Optional, unlike the period bounds above. It has the same type as the snapshotTime
        /// parameter of IIndicatorManager, which defaults to null on the scalar and instant queries
        /// but must be passed explicitly, possibly as null, for table queries.
        /// </summary>
        DateTime? SnapshotTime { get; }
    }
}
