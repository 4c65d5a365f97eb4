/*
 * Computes rain indicators for a RainArea from its raw rain time series. Each method validates its
 * arguments and reads the series from the instance. It then either fetches samples at the
 * context's snapshot time for a window derived from the context, or hands the series to an
 * instant-indicator builder. Fetched samples are turned into a time series (Sum, IncrementalSum or
 * intensity) or into labelled totals over fixed windows through
 * AreaIndicatorsComputation.RainAggregation. Six of the eight methods return an empty sequence
 * when the instance has no raw series. The two builder-based methods pass the series on without
 * that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    public static class RainAreaIndicatorsComputation
    {
        /// <summary>
        /// searchLimit is the end time rounded to a whole day. The month and week windows run from
        /// its month and week start to the unrounded end time. Yesterday is the day before
        /// searchLimit, and today runs from searchLimit to the end time.
        /// </summary>
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeCalendarRainAccumulation(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            ScalarTimeSeries rainSeries = instance.GetRawRainTimeSeries();
            if (rainSeries != null)
            {
                DateTime searchLimit = context
                        .EndTime
                        .RoundDate( TimeSpan.FromDays( 1 ) );
                // The single fetch has to reach back to the earliest window start, so the minimum
                // is taken. For example, when the week started in the previous month, the week
                // start lies before the month start. When searchLimit is the first of a month, the
                // day before does as well.
                DateTime fetchStart = DateTimeExtensions.Min(
                        context.StartTime.RoundToBeginningOfMonth(),
                        DateTimeExtensions.Min( searchLimit.RoundToBeginningOfWeek(), searchLimit.AddDays( -1 ) ) );
                var series = await rainSeries.GetDataSamplesAsync(
                        fetchStart,
                        context.EndTime,
                        false,
                        TimeSeriesExtensionQueryFlags.Empty,
                        context.SnapshotTime ).ConfigureAwait(false);

                // All four windows are evaluated against the same fetched samples, giving one
                // labelled value per window in the order listed.
                return AreaIndicatorsComputation
                        .RainAggregation
                        .AggregateRain(
                                series,
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.RoundToBeginningOfMonth(),
                                        context.EndTime,
                                        IndicatorResources.Month ),
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.RoundToBeginningOfWeek(),
                                        context.EndTime,
                                        IndicatorResources.Week ),
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.AddDays( -1 ),
                                        searchLimit,
                                        IndicatorResources.Yesterday ),
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit,
                                        context.EndTime,
                                        IndicatorResources.Today ) );
            }

            return Array.Empty<DoubleNamedValue>();
        }

        /// <summary>
        /// Sums samples per step of the context's compute period, then replaces missing buckets
        /// with 0. As a result, periods with no samples appear as zero rain instead of gaps.
        /// </summary>
        public static async Task<IEnumerable<DataSample<double>>> ComputeRainAccumulation(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            ScalarTimeSeries rainSeries = instance.GetRawRainTimeSeries();
            if (rainSeries != null)
            {
                ComputePeriod computePeriod = context.ComputePeriod;

                var rain = await rainSeries.GetDataSamplesAsync(
                    computePeriod.StartTime,
                    computePeriod.EndTime,
                    true,
                    TimeSeriesExtensionQueryFlags.Empty,
                    context.SnapshotTime).ConfigureAwait(false);

                return InfluxDataSampleHelper.AggregateDataSamples(computePeriod, AggregationFunction.Sum, rain).ReplaceMissing( 0 );
            }

            return Enumerable.Empty<DataSample<double>>();
        }

        /// <summary>
        /// The fetch covers 30 days before the end time, which contains every smaller window
        /// because all four windows end at the same unrounded end time. The fetch length must stay
        /// at least the longest window.
        /// </summary>
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeRainAccumulationIndicators(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            ScalarTimeSeries rainSeries = instance.GetRawRainTimeSeries();
            if (rainSeries != null)
            {
                var series = await rainSeries.GetDataSamplesAsync(
                                context.EndTime.AddDays( -30 ),
                                context.EndTime,
                                false,
                                TimeSeriesExtensionQueryFlags.Empty,
                                context.SnapshotTime )
                        .ConfigureAwait( false );
                DateTime searchLimit = context.EndTime;

                return AreaIndicatorsComputation
                        .RainAggregation
                        .AggregateRain(
                                series,
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.AddDays( -30 ),
                                        searchLimit,
                                        IndicatorResources.Minus30Days ),
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.AddDays( -7 ),
                                        searchLimit,
                                        IndicatorResources.Minus7Days ),
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.AddDays( -2 ),
                                        searchLimit,
                                        IndicatorResources.Minus48Hours ),
                                new AreaIndicatorsComputation.RainAggregation(
                                        searchLimit.AddDays( -1 ),
                                        searchLimit,
                                        IndicatorResources.Minus24Hours ) );
            }

            return Array.Empty<DoubleNamedValue>();
        }

        /// <summary>
        /// Requires positive values and sums at the sample, series and result levels. The single
        /// result is wrapped as a named value with the Precipitation quantity.
        /// </summary>
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeRainfallAccumulation(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            InstantIndicatorContext indicatorContext = InstantIndicatorContextBuilder.Create(context)
                    .RegisterTimeSeries( instance.GetRawRainTimeSeries() )
                    .ShouldBePositive()
                    .UseSamplesComputer( AggregationFunction.Sum )
                    .UseSeriesComputer( AggregationFunction.Sum )
                    .UseResultsComputer( AggregationFunction.Sum )
                    .BuildIndicatorContext();

            DataSample<double> result = await context.ServiceProvider.GetService<IInstantIndicatorComputer>()
                    .ComputeAsync( indicatorContext );

            return DoubleNamedValue.Create( IndicatorResources.RainAccumulation, result, StandardQuantities.Precipitation )
                    .AsEnumerable();
        }

        /// <summary>
        /// Uses IncrementalSum over the context's start, end and aggregation period. Unlike
        /// ComputeRainAccumulation, missing buckets are not replaced with zero.
        /// </summary>
        public static async Task<IEnumerable<DataSample<double>>> ComputeIncrementalRainAccumulation(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            var rainSeries = instance.GetRawRainTimeSeries();
            if (rainSeries == null)
            {
                return Enumerable.Empty<DataSample<double>>();
            }

            var rain = await rainSeries.GetDataSamplesAsync(
                context.StartTime,
                context.EndTime,
                true,
                TimeSeriesExtensionQueryFlags.Empty,
                context.SnapshotTime).ConfigureAwait(false);

            return InfluxDataSampleHelper.AggregateDataSamples(
                context.StartTime,
                context.EndTime,
                context.AggregationPeriod, AggregationFunction.IncrementalSum,
                rain);
        }

        public static async Task<IEnumerable<DataSample<double>>> ComputeRainIntensity(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            ScalarTimeSeries rainSeries = instance.GetRawRainTimeSeries();
            if (rainSeries != null)
            {
                // Start and end are aligned on the aggregation period, and the same aligned bounds
                // are passed to RainHelper.RainIntensity, so its buckets match the range that was
                // fetched.
                DateTime startTime = context.StartTime.RoundDate( context.AggregationPeriod);
                DateTime endTime = context.EndTime.RoundDateToUpper( context.AggregationPeriod);
                var rain = await rainSeries.GetDataSamplesAsync(
                    startTime,
                    endTime,
                    true,
                    TimeSeriesExtensionQueryFlags.Empty,
                    context.SnapshotTime).ConfigureAwait(false);

                return RainHelper.RainIntensity(startTime, endTime, context.AggregationPeriod, rain);
            }

            return Enumerable.Empty<DataSample<double>>();
        }

        /// <summary>
        /// Same three Sum levels as ComputeRainfallAccumulation, but it includes the previous
        /// sample instead of requiring positive values. The name comes from a LocalizableString
        /// cast to string, and no quantity is attached.
        /// </summary>
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeRainAccumulationInstant(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            InstantIndicatorContext indicatorContext = InstantIndicatorContextBuilder.Create(context)
                    .RegisterTimeSeries( instance.GetRawRainTimeSeries() )
                    .IncludePreviousSample()
                    .UseSamplesComputer( AggregationFunction.Sum )
                    .UseSeriesComputer( AggregationFunction.Sum )
                    .UseResultsComputer( AggregationFunction.Sum )
                    .BuildIndicatorContext();

            DataSample<double> result = await context.ServiceProvider.GetService<IInstantIndicatorComputer>()
                    .ComputeAsync( indicatorContext );

            return new[] { DoubleNamedValue.Create((string)LocalizableString.FromResource(() => IndicatorResources.RainAccumulation), result) };
        }

        /// <summary>
        /// Produces calendar-aligned sums. The start is rounded in local time and converted back to
        /// UTC. For a period of exactly 7 or 30 days it is moved to the start of that week or
        /// month. Any other period keeps the plain rounding, and the end stays the raw context end
        /// time.
        /// </summary>
        public static async Task<IEnumerable<DataSample<double>>> ComputeRainAreaCalendarAccumulation(
            RainArea instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);

            TimeSpan aggregation = context.AggregationPeriod;
            DateTime startTime, endTime;
            startTime = context.StartTime.ToLocalTime().RoundDate(aggregation).ToUniversalTime();
            endTime = context.EndTime;
            if (aggregation == TimeSpan.FromDays(7))
            {
                startTime = context.StartTime.ToLocalTime().RoundDate(aggregation).RoundToBeginningOfWeek().ToUniversalTime();
            }
            else if (aggregation == TimeSpan.FromDays(30))
            {
                startTime = context.StartTime.ToLocalTime().RoundDate(aggregation).RoundToBeginningOfMonth().ToUniversalTime();
            }

            ScalarTimeSeries rainSeries = instance.GetRawRainTimeSeries();
            if (rainSeries != null)
            {
                var rain = await rainSeries.GetDataSamplesAsync(
                    startTime,
                    endTime,
                    false,
                    TimeSeriesExtensionQueryFlags.Empty,
                    context.SnapshotTime).ConfigureAwait(false);

                // A new compute period is built from the aligned start so the Sum buckets begin on
                // calendar boundaries rather than at the context's own start.
                return InfluxDataSampleHelper.AggregateDataSamples(ComputePeriod.Create(startTime, context.ComputePeriod.EndTime, aggregation), AggregationFunction.Sum, rain);
            }

            return Enumerable.Empty<DataSample<double>>();
        }
    }
}
