/*
 * Turns every time series in the indicator context into one aggregated sample per compute
 * interval, then groups those samples by their time across all series. AggregateAsync fetches each
 * series' samples for the context range and applies the optional sample filter.
 * AggregateDataSampleByIntervals then walks those samples in order with an interval cursor,
 * building one linked list per interval. When the context asks for previous samples, the lists are
 * seeded with the last valid value known before them. Each list goes to the base ComputeSamples,
 * and the results are merged into a time-keyed dictionary that SeriesAggregationStep consumes.
 */
using FendaVia.Em2s;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.TimeSeries;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Defines the indicator Compute steps aggregating samples.
    /// </summary>
    internal sealed class SamplesAggregationStep : AggregationStep
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SamplesAggregationStep"/> class.
        /// </summary>
        public SamplesAggregationStep(ISamplesComputer samplesComputation)
            : base(samplesComputation)
        {
        }

        #region Private's Methods
        private void AddOrAppendTimeSamples(
                                          Dictionary<DateTime, List<TimeSeriesDataSample<double>>> timeSamples, 
                                          DateTime dateTimeKey, 
                                          TimeSeriesDataSample<double> timeSampleToAdd
                                          )
        {
            // The list is created only on the first sample seen for a time, so samples from
            // different series that share a time end up in one list.
            if (!timeSamples.TryGetValue(dateTimeKey, out List<TimeSeriesDataSample<double>> samples))
            {
                samples = timeSamples[dateTimeKey] = new List<TimeSeriesDataSample<double>>();
            }

            samples.AddRange(new[] { timeSampleToAdd });
        }

        private void AppendsDataSamplesToDictionnary(
                                                   Dictionary<DateTime, List<TimeSeriesDataSample<double>>> timeSamples, 
                                                   IEnumerable<DataSample<double>> samples, 
                                                   ScalarTimeSeries serie
                                                   )
        {
            // Each sample is wrapped with the series it came from, so the later series step can
            // still tell the samples in a list apart.
            foreach (DataSample<double> sample in samples)
            {
                AddOrAppendTimeSamples(timeSamples, sample.Time, new TimeSeriesDataSample<double>(serie, sample));
            }
        }
        
        /// <summary>
        /// Carries a valid, non-missing sample forward as the first element of every later
        /// interval, either replacing the carried value already there or adding it to an empty
        /// list. Samples are visited in time order and later intervals hold only this carried value
        /// until the cursor reaches them. So each interval ends up starting with the last valid
        /// sample seen before it. This runs once per sample and touches every later interval.
        /// </summary>
        private void IncludePreviousValidAndNotMissingDataSampleOnNextIntervals(
                                                                              DataSample<double> sample, 
                                                                              Dictionary<int, LinkedList<DataSample<double>>> samplesToComputeByIntervals, 
                                                                              int intervalIndex
                                                                              )
        {
            // The count check skips the work when the sample already falls in the last interval.
            if (sample.IsValidAndNotMissing() && samplesToComputeByIntervals.Count > intervalIndex + 1)
            {
                for (int i = intervalIndex + 1; i < samplesToComputeByIntervals.Count; i++)
                {
                    if (samplesToComputeByIntervals[i].Count > 0)
                    {
                        samplesToComputeByIntervals[i].First.Value = sample;
                    }
                    else
                    {
                        samplesToComputeByIntervals[i].AddFirst(sample);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the cursor past every interval whose end the sample has reached, stopping at the
        /// last interval. It returns -1 when the cursor could not move at all, which happens when
        /// it already sits on the last interval.
        /// </summary>
        private int FindNextIntervalCursor(InfluxPeriodInterval[] intervals, int intervalCursor, DataSample<double> sample)
        {
            int startingIntervalCursor = intervalCursor;
            while (intervalCursor < intervals.Length - 1 && DateTime.Compare(sample.Time, intervals[intervalCursor].EndTime) >= 0)
            {
                intervalCursor++;
            }

            if (startingIntervalCursor == intervalCursor)
            {
                //The interval has not changed, no new intervals was found:
                return -1;
            }

            return intervalCursor;
        }

        /// <summary>
        /// This rule decides which interval owns a sample that falls exactly on an interval end.
        /// With an interval ending at 10:00, a 10:00 sample stays in that interval when end samples
        /// are included, and moves to the next one otherwise.
        /// </summary>
        private bool ShouldChangeInterval(bool includeDataSampleOnIntervalEnd, DataSample<double> sample, InfluxPeriodInterval currentInterval)
        {
            if (includeDataSampleOnIntervalEnd)
            {
                return DateTime.Compare(sample.Time, currentInterval.EndTime) > 0;
            }

            return DateTime.Compare(sample.Time, currentInterval.EndTime) >= 0;
        }

        private async Task<DataSample<double>> QueryPreviousValidDataSampleAsync(
                                            DateTime startTime, 
                                            IEnumerable<DataSample<double>> samples, 
                                            ScalarTimeSeries timeseries
                                            )
        {
            // The latest valid sample at or before the range start is taken from the fetched
            // samples first. The series is queried only when none qualifies, and that query may
            // still yield null.
            DataSample<double> previousValidDataSample = samples.LastOrDefault(e => e.IsValidAndNotMissing() && e.Time <= startTime);
            if (previousValidDataSample == null)
            {
                previousValidDataSample = await timeseries.GetValidDataSampleAsync(startTime).ConfigureAwait(false);
            }
            return previousValidDataSample;
        }

        private async Task IncludePreviousValidDataSampleAsync(
                                          LinkedList<DataSample<double>> periodSamples, 
                                          DateTime startTime,
                                          IEnumerable<DataSample<double>> samples,
                                          ScalarTimeSeries timeseries
                                          )
        {
            DataSample<double> previousValidDataSample = await QueryPreviousValidDataSampleAsync(startTime, samples, timeseries).ConfigureAwait(false);

            // The seed is skipped when a fetched sample has the same time, because the main loop
            // will add that sample itself and it would otherwise appear twice in interval 0.
            if (previousValidDataSample != null && !samples.Any(s => s.Time == previousValidDataSample.Time))
            {
                periodSamples.AddFirst(previousValidDataSample);
            }
        }

        /// <summary>
        /// Keys run from 0 to numberOfInterval - 1 and every list starts empty, so each interval
        /// gets an entry and later produces an output even when no sample falls in it.
        /// </summary>
        private Dictionary<int, LinkedList<DataSample<double>>> CreateSamplesToComputeByIntervals(int numberOfInterval)
        {
            Dictionary<int, LinkedList<DataSample<double>>> samplesToComputeByIntervals = new Dictionary<int, LinkedList<DataSample<double>>>();
            for (int i = 0; i < numberOfInterval; i++)
            {
                samplesToComputeByIntervals.Add(i, new LinkedList<DataSample<double>>());
            }
            return samplesToComputeByIntervals;
        }

        private async Task<Dictionary<int, LinkedList<DataSample<double>>>> AggregateDataSampleByIntervals(DataSample<double>[] samples, ScalarTimeSeries timeseries, IIndicatorContext context)
        {
            Dictionary<int, LinkedList<DataSample<double>>> samplesToComputeByIntervals = CreateSamplesToComputeByIntervals(context.ComputePeriod.Intervals.Length);

            if (context.IncludePreviousDataSamples)
            {
                // Interval 0 is the only list seeded here, because later intervals get their
                // carried value from the loop below.
                await IncludePreviousValidDataSampleAsync(samplesToComputeByIntervals[0], context.StartTime, samples, timeseries).ConfigureAwait(false);
            }

            int intervalCursor = 0;
            // The walk assumes the samples are in time order, because the cursor only ever moves
            // forward.
            for (int p = 0; p < samples.Length; p++) {
                InfluxPeriodInterval interval = context.ComputePeriod.Intervals[intervalCursor];
                DataSample<double> sample = samples[p];

                if (ShouldChangeInterval(context.IncludeDataSampleOnIntervalEnd, sample,interval))
                {
                    intervalCursor = FindNextIntervalCursor(context.ComputePeriod.Intervals, intervalCursor, sample);

                    if (intervalCursor == -1)
                    {
                        // Do NOT continue to ensure last samples added by IncludePreviousValidDataSample will be considered
                        break;
                    }

                    // This steps back when the sample lands exactly on the end of the previous
                    // interval. With intervals [0,1), [1,2), [2,3), the cursor on 0, end samples
                    // included and a sample at 2, the cursor first advances to 2. It then returns
                    // to 1, so the sample goes to the interval ending at 2.
                    if (context.IncludeDataSampleOnIntervalEnd && DateTime.Compare(sample.Time, context.ComputePeriod.Intervals[intervalCursor - 1].EndTime) == 0)
                    {
                        intervalCursor--;
                    }
                }

                samplesToComputeByIntervals[intervalCursor].AddLast(sample);

                if (context.IncludePreviousDataSamples)
                {
                    // Runs after the sample is added, so the value carried to later intervals is
                    // the newest valid one.
                    IncludePreviousValidAndNotMissingDataSampleOnNextIntervals(sample, samplesToComputeByIntervals, intervalCursor);
                }
            }

            return samplesToComputeByIntervals;
        }

        private async Task<IEnumerable<DataSample<double>>> AggregateSingleSeries(ScalarTimeSeries timeseries, IIndicatorContext context)
        {
            DataSample<double>[] samples = await timeseries.GetDataSamplesAsync(context.StartTime, context.EndTime, false, TimeSeriesExtensionQueryFlags.Empty, context.SnapshotTime).ConfigureAwait(false);
           
            // The filter is applied before grouping into intervals, so a rejected sample is also
            // never carried into later intervals.
            if (context.ScalarSampleFilter != null)
            {
                samples = samples.Where(sample => context.ScalarSampleFilter.CanUseSample(sample)).ToArray();
            }

            Dictionary<int, LinkedList<DataSample<double>>> samplesToComputeByIntervals = await AggregateDataSampleByIntervals(samples, timeseries, context).ConfigureAwait(false);

            List<DataSample<double>> timeAgregatedSamples = new List<DataSample<double>>();
            int grpIndex = 0;
            // grpIndex pairs each dictionary entry with its interval by position, which relies on
            // the entries being enumerated in the 0 to n-1 order in which they were added.
            foreach (var keyValuePair in samplesToComputeByIntervals)
            {
                var interval = context.ComputePeriod.Intervals[grpIndex++];
                IndicatorPeriodComputeContext period = new IndicatorPeriodComputeContext(interval.StartTime, interval.EndTime, keyValuePair.Value, timeseries);
                // Each interval yields exactly one computed sample, even when its list is empty,
                // so every series contributes as many samples as there are intervals.
                DataSample<double> sample = ComputeSamples(period, context.ValidationFunctions);
                timeAgregatedSamples.Add(sample);
            }

            return timeAgregatedSamples;
        }
        #endregion


        /// <summary>
        /// Compute timeseries Data samples over a report indicator period
        /// </summary>
        /// <param name="context">Indicator context (timeperiod, services,...).</param>
        /// <returns>List of time aggregated samples mapped with attached timeseries.</returns>
        public async Task<Dictionary<DateTime, List<TimeSeriesDataSample<double>>>> AggregateAsync(IIndicatorContext context, CancellationToken cancellationToken = default)
        {
            context.IsNotNull(nameof(context));
            return await Task.Run(async () =>
            {
                // The series are processed one after another inside a single background task, all
                // writing into this one dictionary.
                Dictionary<DateTime, List<TimeSeriesDataSample<double>>> timeSamples = new Dictionary<DateTime, List<TimeSeriesDataSample<double>>>();
                foreach (ScalarTimeSeries serie in context.TimeSeries)
                {
                    IEnumerable<DataSample<double>> samples = await AggregateSingleSeries(serie, context).ConfigureAwait(false);
                    AppendsDataSamplesToDictionnary(timeSamples, samples, serie);
                }
                return timeSamples;
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
