/*
 * Computes one integrated value per interval of a compute period from irregular double samples,
 * and derives a combined status from the samples used. Valid, non-missing samples are sorted by
 * time once, and a cursor only moves forward through them as intervals advance, so the intervals
 * must come in ascending order. Each interval's samples are widened with the nearest neighbour on
 * each side so the integral can cover its edges. An interval whose start is not covered yields a
 * missing sample marked estimated.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Class with some indicator methods specific of influx.
    /// </summary>
    public static class ModelIndicatorsHelper
    {
        /// <summary>
        /// Integrates the <paramref name="dataSamples"/> between <paramref name="start"/> and <paramref name="end"/> with steps of <paramref name="step"/>.
        /// </summary> 
        public static DataSample<double>[] IntegrateDataSamples(DateTime start, DateTime end, TimeSpan step, IEnumerable<DataSample<double>> dataSamples)
        {
            ComputePeriod period = ComputePeriod.Create(start, end, step);
            // The cursor logic below relies on this ascending time order.
            var sortedSamples = dataSamples.Where(d => d.IsValidAndNotMissing()).OrderBy(d => d.Time).ToArray();
            var outputSamples = new List<DataSample<double>>();
            DateTime lastComputedEnd = DateTime.MinValue;
            int sampleCursorIndex = 0;
            int startIndex = -1;
            foreach (var interval in period.Intervals)
            {
                DateTime intervalStart = interval.StartTime;
                DateTime intervalEnd = interval.EndTime;
                // The cursor never moves back, so an interval starting before the previous end
                // would miss its earlier samples.
                if (intervalStart < lastComputedEnd)
                    throw new InvalidOperationException($"Interval of compute period is not correctly ordered {lastComputedEnd}>{intervalStart}");
                lastComputedEnd = intervalEnd;
                sampleCursorIndex = MoveCursorIndexToThePeriod(sampleCursorIndex, sortedSamples, intervalStart);

                var periodSamples = new List<DataSample<double>>();
                startIndex = sampleCursorIndex;
                // Collects samples with times in [intervalStart, intervalEnd) and leaves the
                // cursor on the first sample at or after intervalEnd.
                for (; sampleCursorIndex < sortedSamples.Length && sortedSamples[sampleCursorIndex].Time < intervalEnd; sampleCursorIndex++)
                {
                    periodSamples.Add(sortedSamples[sampleCursorIndex]);
                }
                // Prepends the sample just before the interval so its value covers the start.
                // Example: samples at 09:50 and 10:20 and interval 10:00–11:00 give startIndex 1,
                // so 09:50 is inserted first.
                if (startIndex > 0)
                {
                    periodSamples.Insert(0, sortedSamples[startIndex - 1]);
                }
                // Appends the first sample after the interval. The cursor is not advanced, so this
                // sample is also collected by the next interval.
                if (sampleCursorIndex < sortedSamples.Length)
                {
                    periodSamples.Add(sortedSamples[sampleCursorIndex]);
                }
                // Fails when no sample lies at or before the interval start, which happens when
                // startIndex is 0 and the first sample is later.
                if (IsIntervalFilled(periodSamples, interval))
                {
                    var value = GetValueForPeriod(periodSamples, intervalStart, intervalEnd);
                    outputSamples.Add(CreateSampleFromValue(value, intervalStart, periodSamples));
                }
                else
                {
                    outputSamples.Add(InfluxDataSampleHelper.CreateMissing<double>(intervalStart).DuplicateWithStatus(DataSampleStatus.Estimated));
                }
            }
            return outputSamples.ToArray();
        }
        /// <summary>
        /// Gets the status of a sample computed from the given samples: the lowest priority status among them, or estimated when there are none.
        /// </summary>
        public static DataSampleStatus GetStatusForSample(IEnumerable<DataSample<double>> samplesUsedToComputeSample)
        {
            var status = DataSampleStatus.Estimated;
            if (samplesUsedToComputeSample.Any())
            {
                // The lowest priority among the inputs wins. An empty input keeps the estimated
                // status.
                status = DataSampleStatus.FromPriority(samplesUsedToComputeSample.Min(sample => sample.Status.Priority));
            }
            return status;
        }

        #region private methods
        /// <summary>
        /// Condition needed to compute a sample with values. It means that force is not respected.
        /// </summary>
        private static bool IsIntervalFilled(List<DataSample<double>> dataInPeriod, InfluxPeriodInterval interval)
        {
            if (dataInPeriod.Count == 0)
                return false;
            // The list is sorted, so this is its first element. A later time means the interval
            // start is not covered.
            if (dataInPeriod.MinBy(data => data.Time).Time > interval.StartTime)
                return false;
            return true;
        }
        private static double? GetValueForPeriod(List<DataSample<double>> dataInPeriod, DateTime startPeriod, DateTime endPeriod)
        {
            if (dataInPeriod.Count == 0)
                return null;
            // Integrates the samples over the whole interval using the rectangle rule.
            return ScalarMathMethods.Integral(startPeriod, endPeriod, dataInPeriod, default(TimeSpan), IntegralOrder.Rectangle, true);
        }
        private static int MoveCursorIndexToThePeriod<T>(int currentIndex, DataSample<T>[] samples, DateTime startPeriod)
        {
            // Returns samples.Length when every remaining sample is before startPeriod.
            while (currentIndex < samples.Length && samples[currentIndex].Time < startPeriod)
                currentIndex++;
            return currentIndex;
        }
        private static DataSample<double> CreateSampleFromValue(double? value, DateTime time, List<DataSample<double>> dataUsedToGetValue)
        {
            // The status covers every sample used, including the neighbours taken from outside the
            // interval.
            if (value != null)
                return InfluxDataSampleHelper.CreateRaw(time, value.Value).DuplicateWithStatus(GetStatusForSample(dataUsedToGetValue));
            else
                return InfluxDataSampleHelper.CreateMissing<double>(time).DuplicateWithStatus(GetStatusForSample(dataUsedToGetValue));
        }

        #endregion private methods
    }
}
