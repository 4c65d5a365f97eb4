/*
 * Produces daily indicator samples for catchpit inlets from a percentage time series. Each public
 * method validates its inputs and hands the entity's series to GetAverageValueForDays, which reads
 * one sample range covering the whole window plus the look-back. For each day it averages the
 * per-day means of the preceding aggregation-period days. GetValueForDay turns the raw samples of
 * one day into a single mean, or null when that day is unusable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.CatchpitInlet;

namespace FendaVia.Influx.Indicators.CatchpitInlet
{
    public static class CatchpitInletIndicatorsComputation
    {
        /// <summary>
        /// Requires a non-null instance and context with UTC start and end times; when the entity
        /// has no series it returns an empty list rather than null.
        /// </summary>
        public static async Task<IEnumerable<DataSample<double>>> ComputeAverageTotalHeightClogging(DryCatchpitInlet instance,
            IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsUtcDateTime(context.StartTime);
            ValidationHelper.IsUtcDateTime(context.EndTime);

            if (instance.TotalCloggingHeightPercentageTimeSeries != null)
                return await GetAverageValueForDays(instance.TotalCloggingHeightPercentageTimeSeries, context);

            return new List<DataSample<double>>();
        }

        public static async Task<IEnumerable<DataSample<double>>> ComputeAverageHighSensorClogging(SettlingCatchpitInlet instance,
            IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance);
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsUtcDateTime(context.StartTime);
            ValidationHelper.IsUtcDateTime(context.EndTime);

            if (instance.CloggingHighSensorPercentageTimeSeries != null)
                return await GetAverageValueForDays(instance.CloggingHighSensorPercentageTimeSeries, context);

            return new List<DataSample<double>>();
        }

        private static async Task<IEnumerable<DataSample<double>>> GetAverageValueForDays(ScalarTimeSeries series,
            IIndicatorComputeContext context)
        {
            // Starts the query one aggregation period before StartTime at the beginning of that
            // day, so the first output day has its full look-back, e.g. StartTime Jan 10 08:00
            // with a 7-day period queries from Jan 3 00:00.
            var computationStartTimeMinusOneAggregationPeriod = (context.StartTime - context.AggregationPeriod).RoundToBeginningOfDay();
            // Ends the query at the start of the day after EndTime.
            var queryEndTime = context.EndTime.RoundToBeginningOfDay().AddDays(1);
            var query = new IntervalTimeSeriesQuery(computationStartTimeMinusOneAggregationPeriod, queryEndTime) { SnapshotTime = context.SnapshotTime };

            var everySamples = await series.GetDataSamplesAsync(query);
            // Caches each day's mean by day start; consecutive output days share most of their
            // look-back days, so each day is computed from the samples once.
            var dataByQueryStartTimeDays = new Dictionary<System.DateTime, double?>();

            var result = new List<DataSample<double>>();
            // Only whole days of AggregationPeriod count; with zero days the inner loop never
            // runs, add stays true and Average on the empty list throws InvalidOperationException.
            var nbOfDays = context.AggregationPeriod.Days;

            foreach (var periodInterval in ComputePeriod.Create(context.StartTime.RoundToBeginningOfDay(), context.EndTime.RoundToBeginningOfDay(), System.TimeSpan.FromDays(1)).Intervals)
            {
                //compute average value for aggregation period
                var values = new List<double>();
                var add = true;
                // Walks the nbOfDays days before the interval, excluding the interval's own day:
                // for Jan 10 and 7 days that is Jan 3 to Jan 9.
                for (var i = -nbOfDays; i <= -1; i++)
                {
                    var queryStartTime = periodInterval.StartTime.AddDays(i);
                    if (!dataByQueryStartTimeDays.ContainsKey(queryStartTime))
                    {
                        var valeur = GetValueForDay(everySamples, queryStartTime);
                        dataByQueryStartTimeDays.Add(queryStartTime, valeur);
                    }
                    
                    var value = dataByQueryStartTimeDays.GetValueOrDefault(queryStartTime);

                    if (value.HasValue)
                        values.Add(value.Value);
                    else
                    {
                        // One unusable day drops the whole output day, so no average is built from
                        // a partial period.
                        add = false;
                        break;
                    }
                }

                //add to results
                if (add)
                {
                    // The sample is stamped with the start of the output day and holds the plain
                    // mean of the daily means, e.g. days of 2, 4 and 6 give 4.
                    var item = DataSampleHelper.CreateRaw(periodInterval.StartTime, values.Average());
                    result.Add(item);
                }
            }

            return result;
        }

        private static double? GetValueForDay(IEnumerable<DataSample<double>> everySamples, System.DateTime day)
        {
            // Keeps samples in the half-open range from midnight up to the next midnight, so a
            // sample at exactly midnight belongs to the later day.
            var daySamples = everySamples.Where(s=>s.Time >= day && s.Time < day.AddDays(1));

            // A day with no samples, or with any sample flagged missing, gives null; otherwise
            // samples 2.0 and 4.0 give 3.0.
            if (!daySamples.Any() || daySamples.Any(s => s.IsMissing))
                return null;

            return daySamples.Average(s => s.Value);
        }
    }
}
