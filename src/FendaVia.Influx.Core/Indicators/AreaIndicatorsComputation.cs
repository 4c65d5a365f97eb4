/*
 * Builds rain and drain indicators for an area from its children in the default hierarchy and from
 * their attached time series. The calendar method collects the RainArea children, and the area
 * itself if it is one. It reads one block of raw rain samples and cuts it into four windows
 * through RainAggregation, giving one table row per rain area. Both child raw-rain methods pass
 * their own time window to a shared private helper, which sums the valid samples of each child.
 * The drain method reads a catchment's hourly drain volume series and sums it by compute period.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Area indicators computation class.
    /// </summary>
    public static class AreaIndicatorsComputation
    {
        /// <summary>
        /// Computes rain accumulation by subareas.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="context">The context.</param>
        /// <returns>Rain accumulations for each subarea.</returns>
        public static async Task<TableValues> ComputeCalendarRainAccumulationBySubareas(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            List<TableRow> rows = new List<TableRow>();
            // Only RainArea entities are kept: nodes without an entity are dropped, and Distinct
            // removes an entity that is reached through more than one node.
            List<RainArea> rainAreas = context.HierarchyService.GetChildrenUsingAccessRights(StandardHierarchies.Default, instance.Id)
                                              .Where(n => n.Entity is not null)
                                              .Select(n => n.Entity)
                                              .OfType<RainArea>()
                                              .Distinct()
                                              .ToList();
            // The area itself is added after the children, so its row comes last, and it is not
            // checked against the children for duplicates.
            if (instance is RainArea)
            {
                rainAreas.Add(instance as RainArea);
            }

            foreach (RainArea rainArea in rainAreas)
            {
                TableRow row = new TableRow(rainArea.Name);
                ScalarTimeSeries rainTimeSeries = rainArea.GetRawRainTimeSeries();
                if (rainTimeSeries is not null)
                {
                    // The query starts 30 days before the context start, and the four windows
                    // below are all cut out of this one array rather than queried separately.
                    DataSample<double>[] dataSamples = await rainTimeSeries.GetDataSamplesAsync<double>(context.StartTime.AddDays(-30),
                                                                                                              context.EndTime,
                                                                                                              false,
                                                                                                              TimeSeriesExtensionQueryFlags.Empty,
                                                                                                              context.SnapshotTime);
                    // All four windows are anchored on this rounded day. For example, if today is
                    // midnight of day D, the windows are [D-30, EndTime), [D-7, EndTime), [start
                    // of D-1, D) and [start of D, EndTime).
                    DateTime today = context.EndTime.RoundDate(TimeSpan.FromDays(1));
                    // AggregateRain returns one value per period in the order given, so this order
                    // must match the four column headers built at the end of the method.
                    double?[] rainAccumulations = RainAggregation.AggregateRain(dataSamples,
                                                                                new RainAggregation(today.AddDays(-30), context.EndTime, IndicatorResources.Minus30Days),
                                                                                new RainAggregation(today.AddDays(-7), context.EndTime, IndicatorResources.Minus7Days),
                                                                                new RainAggregation(today.RoundToBeginningOfDay().AddDays(-1), today, IndicatorResources.Yesterday),
                                                                                new RainAggregation(today.RoundToBeginningOfDay(), context.EndTime, IndicatorResources.Today))
                                                                 .Select(x => x.Value)
                                                                 .ToArray();
                    row.AddValues(StandardQuantities.Precipitation, rainAccumulations);
                }
                else
                {
                    // Four placeholders keep a row without a raw rain series aligned with the four
                    // columns.
                    row.AddEmptyValue();
                    row.AddEmptyValue();
                    row.AddEmptyValue();
                    row.AddEmptyValue();
                }
                rows.Add(row);
            }

            return new TableValues
            (
               new List<string>()
               {
                   IndicatorResources.Minus30Days,
                   IndicatorResources.Minus7Days,
                   IndicatorResources.Yesterday,
                   IndicatorResources.Today,
               },
               rows
            );
        }

        /// <summary>
        /// Computes the rain accumulation for child areas.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="context">The context.</param>
        /// <returns>The computed values.</returns>
        public static Task<IEnumerable<DoubleNamedValue>> ComputeChildAreaRawRain(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // This overload uses the compute period's bounds rather than the context's start and
            // end times.
            return ComputeChildAreaRawRain(instance.Id, context.ComputePeriod.StartTime, context.ComputePeriod.EndTime, context.SnapshotTime, context.HierarchyService);
        }

        /// <summary>
        /// Computes the rain accumulation for child areas for the last day.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="context">The context.</param>
        /// <returns>The computed values.</returns>
        public static Task<IEnumerable<DoubleNamedValue>> ComputeChildAreaRawRainYesterday(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            // The window runs from the start of the day before the context start to the start of
            // the context end's day. For example, start and end both at 10 March 08:00 give 9
            // March 00:00 to 10 March 00:00.
            DateTime startTime = context.StartTime.RoundToBeginningOfDay().AddDays(-1);
            DateTime endTime = context.EndTime.RoundToBeginningOfDay();

            return ComputeChildAreaRawRain(instance.Id, startTime, endTime, context.SnapshotTime, context.HierarchyService);
        }

        /// <summary>
        /// Computes the drain volumes (from hourly volume series) for a catchment
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="context">The context.</param>
        /// <returns>The computed values.</returns>
        public static async Task<IEnumerable<DataSample<double>>> ComputeDrainVolume(IArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            TimeSpan aggregationPeriod = context.AggregationPeriod;
            // The start is rounded to the aggregation period in local time and then converted back
            // to UTC, so the buckets line up with local boundaries.
            DateTime startTime = context.StartTime.ToLocalTime().RoundDate(aggregationPeriod).ToUniversalTime();
            DateTime endTime = context.EndTime;

            // Other kinds of area, a missing DrainVolume1h series and a disabled series all give
            // null rather than an empty sequence.
            if (instance is Catchment || instance is CatchmentCollection)
            {
                ScalarTimeSeries drainVolume = instance.GetAttachedScalarTimeSeries("DrainVolume1h");
                if (drainVolume is not null && !drainVolume.IsDisabled)
                {
                    DataSample<double>[] dataSamples = await drainVolume.GetDataSamplesAsync<double>(startTime,
                        endTime,
                        false,
                        TimeSeriesExtensionQueryFlags.Empty,
                        context.SnapshotTime);

                    // The hourly samples are summed within each slot of the compute period.
                    return InfluxDataSampleHelper.AggregateDataSamples(context.ComputePeriod, AggregationFunction.Sum, dataSamples);
                }
            }

            return null;
        }

        private static async Task<IEnumerable<DoubleNamedValue>> ComputeChildAreaRawRain(Guid areaId, DateTime startTime, DateTime endTime, DateTime? snapshotTime, IHierarchyService hierarchyService)
        {
            ValidationHelper.IsNotNull(hierarchyService);

            // Unlike the calendar method, this keeps duplicates; OfType in the loop skips the null
            // entities.
            IEnumerable<IEntityBase> children = hierarchyService.GetChildrenUsingAccessRights(StandardHierarchies.Default, areaId)
                                                                .Select(e => e.Entity);

            List<DoubleNamedValue> results = new List<DoubleNamedValue>();

            foreach (RainArea child in children.OfType<RainArea>())
            {
                ScalarTimeSeries rainTimeSeries = child.GetRawRainTimeSeries();
                // A child without a raw rain series gets no entry at all, so the result can be
                // shorter than the list of children.
                if (rainTimeSeries is not null)
                {
                    // Only valid samples are requested, and a window with none of them sums to 0.
                    double accumulation = (await rainTimeSeries.GetValidDataSamplesAsync<double>(startTime,
                                                                                                 endTime,
                                                                                                 false,
                                                                                                 TimeSeriesExtensionQueryFlags.Empty,
                                                                                                 snapshotTime)).Sum(e => e.Value);

                    results.Add(DoubleNamedValue.Create(child.Name, accumulation, StandardQuantities.Precipitation));
                }
            }

            return results;
        }

        /// <summary>
        /// A titled half-open time window [StartTime, EndTime) over which rain is summed.
        /// </summary>
        internal class RainAggregation
        {
            public RainAggregation(DateTime startTime, DateTime endTime, string title)
            {
                StartTime = startTime;
                EndTime = endTime;
                Title = title;
            }

            public DateTime StartTime { get; private set; }

            public DateTime EndTime { get; private set; }

            public string Title { get; private set; }

            /// <summary>
            /// Each period is summed separately over the same array. Samples that are invalid or
            /// missing, or that fall outside the period, are skipped, and a period with no samples
            /// gives 0, not null.
            /// </summary>
            public static List<DoubleNamedValue> AggregateRain(DataSample<double>[] dataSamples, params RainAggregation[] periods)
            {
                List<DoubleNamedValue> result = new List<DoubleNamedValue>();

                foreach (RainAggregation aggregation in periods)
                {
                    // For example, samples at 00:00, 01:00 and 02:00 with values 1, 2 and 3 give 2
                    // for [01:00, 02:00), because the end time is excluded.
                    double sum = dataSamples.Where(d => d.IsValidAndNotMissing())
                                            .Where(d => d.Time >= aggregation.StartTime && d.Time < aggregation.EndTime)
                                            .Sum(d => d.Value);

                    result.Add(DoubleNamedValue.Create(aggregation.Title, sum, StandardQuantities.Precipitation));
                }

                return result;
            }
        }
    }
}
