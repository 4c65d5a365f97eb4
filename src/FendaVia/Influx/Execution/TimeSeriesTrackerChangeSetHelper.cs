/*
 * Computes one time interval that covers every change in a change set, widening each change using
 * the stored samples of scalar series. The public method starts one query per change, waits for
 * all of them, and folds the results into the earliest start and the latest end. Scalar series are
 * read around their change window, so the interval can begin at an earlier sample and run up to
 * the current time from the time service.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;

public static class TimeSeriesTrackerChangeSetHelper
{
        public static async Task<IntervalTime> GetExtendedComputeIntervalTimeAsync(
            TimeSeriesTrackerChangeSet changeSet, 
            ITimeService timeService,
            CancellationToken cancellationToken)
        {
            // With no changes the result is an empty interval at the current wall-clock time with
            // milliseconds truncated, taken from DateTime.UtcNow rather than from the time
            // service.
            if (changeSet.Changes.Count == 0)
            {
                var currentTruncatedTime = DateTime.UtcNow.TruncateMillisecond();
                return new IntervalTime(currentTruncatedTime, currentTruncatedTime);
            }

            var queries = changeSet.Changes.Select(async change => await GetComputeIntervalTimeForSeriesAsync(change, timeService, cancellationToken).ConfigureAwait(false)).ToArray();

            // Task.WaitAll blocks the calling thread until every query finishes, and a faulted or
            // cancelled query surfaces here as an AggregateException.
            Task.WaitAll(queries);

            var allIntervals = queries.Select(query => query.Result);
            // Starting min at MaxValue and max at MinValue lets the first start and end seen
            // replace them; for example, intervals 10:00 to 11:00 and 10:30 to 12:00 give 10:00 to
            // 12:00.
            var min = DateTime.MaxValue;
            var max = DateTime.MinValue;
            foreach(var interval in allIntervals)
            {
                if (interval.Start.HasValue && interval.Start < min)
                    min = interval.Start.Value;
                if (interval.End.HasValue && interval.End > max)
                    max = interval.End.Value;
            }

            return new IntervalTime(min, max);
        }

        private static async Task<IntervalTime> GetComputeIntervalTimeForSeriesAsync(TimeSeriesTrackerChange change, ITimeService timeService, CancellationToken cancellationToken)
        {
            // Only scalar series get the sample-based widening; any other series type keeps the
            // change's own start and end.
            if (change.TimeSeries is ScalarTimeSeries time)
                return await GetComputeIntervalTimeForSeriesAsync(time, timeService, change.StartTime, change.EndTime, cancellationToken).ConfigureAwait(false);

            return new IntervalTime(change.StartTime, change.EndTime);
        }

        private static async Task<IntervalTime> GetComputeIntervalTimeForSeriesAsync<T>(TimeSeriesBase<T> series, 
                                                                                        ITimeService timeService, 
                                                                                        DateTime start, 
                                                                                        DateTime end, 
                                                                                        CancellationToken cancellationToken)
        {
            // The window is padded by one second on each side, and the query also takes the valid
            // samples just before and after it, so the first sample can fall before start.
            var dataSamples = await series.GetDataSamplesWithPreviousAndNextValidAsync(start.AddSeconds(-1), end.AddSeconds(1), cancellationToken).ConfigureAwait(false);
            if (!dataSamples.Any())
                return new IntervalTime(start, end);

            // Takes into account cases of forced written time series with their end time date after initial end time
            var lastSampleTime = dataSamples.Last().Time;
            // When no sample lies past end, the interval runs to the current time from the time
            // service rather than to end; a change ending at 10:00 whose last sample is 09:59
            // extends to now.
            var extendedEndTime = lastSampleTime > end ? lastSampleTime
                                                       : timeService.GetCurrentUtcTime().TruncateMillisecond();
            return new IntervalTime(dataSamples.First().Time, extendedEndTime);
        }
}
