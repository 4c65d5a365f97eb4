using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

using System;
using System.Diagnostics.Contracts;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Represents the context of indicator computing.
    /// </summary>
    public sealed class IndicatorComputeContext : IIndicatorComputeContext
    {
        /// <summary>
        /// Creates a new instance of the <see cref="IndicatorComputeContext"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="aggregationPeriod">The aggregation period.</param>
        /// <param name="snapshotTime">The snapshot date time.</param>
        public IndicatorComputeContext(IServiceProvider serviceProvider, DateTime startTime, DateTime endTime, TimeSpan aggregationPeriod, DateTime? snapshotTime)
        {
            serviceProvider.IsNotNull();
            // StartTime may equal EndTime, giving an empty range.
            startTime.IsLessOrEqualThan(endTime);
            aggregationPeriod.IsNotZero(TimeSpan.Zero);

            // Must be assigned before the time service is resolved below, because that lookup goes
            // through this property.
            ServiceProvider = serviceProvider;

            // These keep the caller's unrounded values; only ComputePeriod holds the rounded,
            // interval-aligned range.
            StartTime = startTime;
            EndTime = endTime;
            AggregationPeriod = aggregationPeriod;
            SnapshotTime = snapshotTime;

            // Rounding needs local time, so the time service is resolved before the compute period
            // is built.
            ITimeService timeService = ServiceProvider.GetService<ITimeService>();

            // The start is rounded in local time so that interval boundaries follow the local
            // clock, such as local midnight for a one-day period, rather than UTC.
            DateTime startLocalTime = timeService.ConvertTimeToLocal(startTime);
            DateTime roundedLocalStartTime = startLocalTime.RoundDate(aggregationPeriod);
            // Converted back to UTC so the rounded start and the UTC endTime can both be taken to
            // local time the same way on the next line.
            DateTime roundedStartTime = timeService.ConvertTimeToUtc(roundedLocalStartTime);

            // Only the unit derived from aggregationPeriod shapes the intervals. The intervals are
            // built on local-time bounds, and the next line converts the whole period to UTC.
            var fullInLocalTimeFrame = ComputePeriod.CreateFullIntervals(timeService.ConvertTimeToLocal(roundedStartTime), timeService.ConvertTimeToLocal(endTime), ComputePeriod.GetComputePeriodUnitFromTimeSpan(aggregationPeriod));
            ComputePeriod = fullInLocalTimeFrame.ToUniversalTime(timeService);
            SnapshotTime = snapshotTime;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IndicatorComputeContext"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="aggregationPeriod">The aggregation period.</param>
        public IndicatorComputeContext(IServiceProvider serviceProvider, DateTime startTime, DateTime endTime, TimeSpan aggregationPeriod)
            : this(serviceProvider, startTime, endTime, aggregationPeriod, null)
    { }

        /// <summary>
        /// Creates a new instance of the <see cref="IndicatorComputeContext"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="indicator">The indicator.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="snapshotTime">The snapshot date time.</param>
        public IndicatorComputeContext(IServiceProvider serviceProvider, Indicator indicator, DateTime startTime, DateTime endTime, DateTime? snapshotTime)
            : this(serviceProvider, startTime, endTime, indicator.DefaultAggregationPeriod, snapshotTime)
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="IndicatorComputeContext"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="indicator">The indicator.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public IndicatorComputeContext(IServiceProvider serviceProvider, Indicator indicator, DateTime startTime, DateTime endTime)
       : this(serviceProvider, startTime, endTime, indicator.DefaultAggregationPeriod)
        { }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        public DateTime EndTime { get; private set; }

		/// <summary>
        /// Gets the snapshot time.
        /// </summary>
        public DateTime? SnapshotTime { get; private set; }

		/// <summary>
        /// Gets the aggregation period.
        /// </summary>
        public TimeSpan AggregationPeriod { get; private set; }

        /// <summary>
        /// Gets the compute time period.
        /// </summary>
        public ComputePeriod ComputePeriod { get; private set; }

        /// <summary>
        /// All data in execution (received queries, or computed data).
        /// </summary>
        public IExecutionEntityStore EntityStore => ServiceProvider.GetService<IExecutionEntityStore>();

        /// <summary>
        /// Gets the service of hierarchy manager.
        /// </summary>
        public IHierarchyService HierarchyService => ServiceProvider.GetService<IHierarchyService>();

        /// <summary>
        /// Gets the custom service provider.
        /// </summary>
        public IServiceProvider ServiceProvider { get; }
    }
}
