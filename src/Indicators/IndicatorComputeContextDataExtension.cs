namespace FendaVia.Influx.Indicators
{
    using FendaVia.Em2s;
    using FendaVia.Influx.Hierarchies;
    using FendaVia.Influx.TimeSeries;
    using FendaVia.Em2s.TimeSeries;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the helper class for retrieving time series data in an indicator context.
    /// </summary>
    public static class IndicatorComputeContextDataExtension
    {
        /// <summary>
        /// Gets the time series attached to the specified instance.
        /// </summary>
        /// <param name="context">The compute context.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="aggregationFunction">The aggregation function.</param>
        /// <param name="aggregationPeriod">The aggregation period.</param>
        /// <param name="replaceValueMissing">The value which replace missing ones.</param>
        /// <returns>The time series data.</returns>
        public static async Task<DataSample<double>[]> GetAggregatedData(this IIndicatorComputeContext context, ScalarTimeSeries timeSeries, AggregationFunction aggregationFunction, TimeSpan? aggregationPeriod = default, double? replaceValueMissing = default)
        {
            context.IsNotNull();
            timeSeries.IsNotNull();

            var computePeriod = aggregationPeriod.HasValue ? new IndicatorComputeContext(context.ServiceProvider, context.StartTime, context.EndTime, aggregationPeriod.Value).ComputePeriod : context.ComputePeriod;

            var samples = await timeSeries.GetDataSamplesAsync(computePeriod.StartTime, computePeriod.EndTime, true, TimeSeriesExtensionQueryFlags.Empty, context.SnapshotTime);
            return InfluxDataSampleHelper.AggregateDataSamples(computePeriod, aggregationFunction, samples, replaceValueMissing);
        }

        /// <summary>
        /// Gets the time series attached to the specified instance.
        /// </summary>
        /// <param name="context">The compute context.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="attachedEntityTagName">The attached entity tag name.</param>
        /// <param name="aggregationFunction">The aggregation function.</param>
        /// <param name="aggregationPeriod">The aggregation period.</param>
        /// <param name="replaceValueMissing">The value which replace missing ones.</param>
        /// <returns>The time series aggregated data.</returns>
        public static async Task<DataSample<double>[]> GetAggregatedData(this IIndicatorComputeContext context, IInfluxEntity entity, string attachedEntityTagName, AggregationFunction aggregationFunction, TimeSpan? aggregationPeriod = default, double? replaceValueMissing = default)
        {
            context.IsNotNull();
            entity.IsNotNull();
            attachedEntityTagName.IsNotNullOrWhiteSpace();

            var timeSerie = entity.GetAttachedScalarTimeSeries(attachedEntityTagName);
            
            return timeSerie == null ? [] : await GetAggregatedData(context, timeSerie, aggregationFunction, aggregationPeriod, replaceValueMissing);
        }

        /// <summary>
        /// Gets the time series attached to the specified instances.<br/>
        /// Each of these time-series will be aggregated by the <c>timeAggregationFunction</c> function, and the results by the <c>seriesAggregation</c> function.<br/>
        /// For instance, when you need to calculate the daily average of the total daily precipitation from all rain gauges on a catchment area.
        /// </summary>
        /// <param name="context">The compute context.</param>
        /// <param name="timeSeries">The series.</param>
        /// <param name="timeAggregationFunction">The first aggregation function.</param>
        /// <param name="seriesAggregation">The second aggregation function.</param>
        /// <param name="aggregationPeriod">The aggregation period.</param>
        /// <param name="replaceValueMissing">The value which replace missing ones.</param>
        /// <returns>The time series aggregated data.</returns>
        public static async Task<DataSample<double>[]> GetAggregatedData(this  IIndicatorComputeContext context, IEnumerable<ScalarTimeSeries> timeSeries, AggregationFunction timeAggregationFunction, AggregationFunction seriesAggregation, TimeSpan? aggregationPeriod = default, double? replaceValueMissing = default)
        {
            context.IsNotNull();
            timeSeries.AllItemsAreNotNull();

            if (timeSeries.Count() == 0)
                return [];

            var data = new List<DataSample<double>[]>();
            foreach (var item in timeSeries)
                data.Add(await GetAggregatedData(context, item, timeAggregationFunction, aggregationPeriod, replaceValueMissing));

            return InfluxDataSampleHelper.AggregateTimeSeries(data, seriesAggregation);
        }

        /// <summary>
        /// Gets the aggregated data.
        /// </summary>
        /// <param name="context">The compute context.</param>
        /// <param name="instances">The instances.</param>
        /// <param name="attachedEntityTagName">The name of the attached entity tag.</param>
        /// <param name="timeAggregationFunction">The time aggregation function.</param>
        /// <param name="seriesAggregation">The series aggregation function.</param>
        /// <param name="aggregationPeriod">The aggregation period.</param>
        /// <param name="replaceValueMissing">The value to be replaced for missing ones.</param>
        /// <returns>The time series aggregated data.</returns>
        public static Task<DataSample<double>[]> GetAggregatedData(this IIndicatorComputeContext context, IEnumerable<IInfluxEntity> instances, string attachedEntityTagName, AggregationFunction timeAggregationFunction, AggregationFunction seriesAggregation, TimeSpan? aggregationPeriod = default, double? replaceValueMissing = default)
        {
            context.IsNotNull();

            var series = instances.Select(i => i.GetAttachedScalarTimeSeries(attachedEntityTagName)).Where(ts => ts != null).Distinct().ToList();
            return context.GetAggregatedData(series, timeAggregationFunction, seriesAggregation, aggregationPeriod, replaceValueMissing);
        }

        /// <summary>
        /// Gets the descendant entities of the specified one.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity target.</typeparam>
        /// <param name="context">The compute service context.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>The descendant entities of the specified one.</returns>
        public static IEnumerable<TEntity> GetDescendantsUsingDefaultHierarchy<TEntity>(this IIndicatorComputeContext context, IEntityBase entity) where TEntity : IEntityBase
        {
            return HierarchyServiceExtension.GetDescendantsUsingDefaultHierarchy<TEntity>(context.HierarchyService, entity.Id);
        }
    }
}
