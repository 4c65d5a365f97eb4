/*
 * Marks samples of scalar time series invalid when a run of consecutive samples equal to a
 * SignalDurationValidator's value is shorter than its minimum duration or longer than its maximum.
 * GetDependencies fills the shared series-to-validators map that both execution passes read, so it
 * has to run before Execute. Each execution first handles this task's pending tracker change set
 * and commits it after saving, then rechecks every mapped series at the current time. For each
 * series and validator pair it reads samples, groups matching values into intervals, keeps those
 * out of range, and saves their samples flagged invalid while reporting them to a compute
 * dispatcher.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Entities.Validators;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Task that handles invalidation of signals having signal duration validators.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResources), nameof(TimeSeriesResources.SignalDurationInvalidationTask))]
    public sealed class SignalDurationInvalidationTask : ITask
    {
        /// <summary>
        /// Filled only by GetDependencies; each key holds the SignalDurationValidator instances
        /// found on that series, and both invalidation passes iterate it.
        /// </summary>
        private readonly Dictionary<ScalarTimeSeries, List<SignalDurationValidator>> validatorByScalarTimeSeries = new Dictionary<ScalarTimeSeries, List<SignalDurationValidator>>();

        /// <summary>
        /// Fixed identifier used to fetch this task's pending changes from the tracker manager.
        /// </summary>
        public Guid Id { get; private set; } = Guid.Parse("5262E1E5-4CBC-450C-AB6A-E2AD546395DF");

        public void Execute(IInfluxTaskExecutionContext context)
        {
            // Runs the async pass synchronously; the inner awaits use ConfigureAwait(false), so
            // they do not need the caller's context to resume.
            ExecuteAsync(context).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the dependencies for a given list of <see cref="ScalarTimeSeries"/>.
        /// </summary>
        public IReadOnlyList<ScalarTimeSeries> GetDependencies(IEnumerable<ScalarTimeSeries> scalarTimeSeries)
        {
            // Holds only series added to the map during this call, so a series registered by an
            // earlier call is not reported again, and a series with no SignalDurationValidator is
            // never reported.
            List<ScalarTimeSeries> result = new List<ScalarTimeSeries>();
            foreach (ScalarTimeSeries timeSeries in scalarTimeSeries)
            {
                foreach (SignalDurationValidator validator in timeSeries.Validators.OfType<SignalDurationValidator>())
                {
                    // The first matching validator of a series creates its list and records the
                    // series as a dependency; later validators only append to that list.
                    if (!validatorByScalarTimeSeries.TryGetValue(timeSeries, out var validators))
                    {
                        validators = new List<SignalDurationValidator>();
                        validatorByScalarTimeSeries.Add(timeSeries, validators);
                        result.Add(timeSeries);
                    }

                    validators.Add(validator);
                }
            }

            return result;
        }

        private async Task ExecuteAsync(IInfluxTaskExecutionContext context, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The same tracker is used both to fetch the change set and to commit it.
            var tracker = context.ServiceProvider.GetService<ITimeSeriesTrackerManager>();
            var changeSet = GetRecomputeSeriesTrackerChangeSet(tracker);
            // The dispatcher is disposed when the method returns, after both passes have appended
            // their observed computations.
            using var dispatcher = context.ComputeDispatcherFactory.Create("Signal duration invalidation task computation", false);

            // A null change set means no pending changes, so only the current-time pass runs.
            if (changeSet != null)
            {
                await InvalidateDataOnChangeSetAsync(dispatcher, changeSet, context.CurrentTime, cancellationToken).ConfigureAwait(false);
                // Committed only after the changed ranges were invalidated and saved; if that work
                // throws, the change set stays uncommitted.
                tracker.CommitChangeSet(changeSet);
            }

            // Runs on every execution, whether or not there were changes.
            await InvalidateDataOnCurrentTimeAsync(dispatcher, context.CurrentTime, cancellationToken).ConfigureAwait(false);
        }

        private TimeSeriesTrackerChangeSet GetRecomputeSeriesTrackerChangeSet(ITimeSeriesTrackerManager tracker)
        {
            var changeSet = tracker.GetChanges(Id);
            // A change set with null or empty Changes is treated like no change set.
            return changeSet is { Changes: { Count: > 0 } } ? changeSet : null;
        }

        private async Task InvalidateDataOnChangeSetAsync(IComputeDispatcher dispatcher, TimeSeriesTrackerChangeSet changeSet, DateTime currentTime, CancellationToken cancellationToken = default)
        {
            var computationTasks = new List<Task<SerieWithValueIntervals>>();
            foreach (TimeSeriesTrackerChange change in changeSet.Changes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Skips changes on non-scalar series and on series for which no
                // SignalDurationValidator was registered.
                if (change.TimeSeries is not ScalarTimeSeries scalarTimeSeries || !validatorByScalarTimeSeries.TryGetValue(scalarTimeSeries, out var validators))
                {
                    continue;
                }

                foreach (SignalDurationValidator validator in validators)
                {
                    // ExtendedTime makes the sample query run up to the current time, while End
                    // stays the change's end and still bounds the interval scan and the
                    // open-interval check.
                    var information = new InvalidDataComputationInformation
                    {
                        Serie = scalarTimeSeries,
                        Validator = validator,
                        Start = change.StartTime,
                        End = change.EndTime,
                        ExtendedTime = currentTime
                    };

                    // Tasks for every pair are started before any is awaited, so the reads can run
                    // concurrently.
                    computationTasks.Add(GetInvalidateDataIntervalsOnSerieAsync(information, cancellationToken));
                }
            }

            // WhenAll returns results in task-list order, so saving follows change order, then
            // validator order.
            var seriesWithValueIntervals = (await Task.WhenAll(computationTasks).ConfigureAwait(false)).ToList();
            await SaveDataInvalidationAsync(seriesWithValueIntervals, dispatcher, cancellationToken).ConfigureAwait(false);
        }

        private async Task InvalidateDataOnCurrentTimeAsync(IComputeDispatcher dispatcher, DateTime currentTime, CancellationToken cancellationToken = default)
        {
            var computationTasks = new List<Task<SerieWithValueIntervals>>();
            foreach (ScalarTimeSeries scalarTimeSeries in validatorByScalarTimeSeries.Keys)
            {
                foreach (SignalDurationValidator validator in validatorByScalarTimeSeries[scalarTimeSeries])
                {
                    // Start and End both equal the current time and ExtendedTime stays null, so
                    // the query ends at the current time and an interval still open there is
                    // checked against the maximum duration from its start.
                    var information = new InvalidDataComputationInformation
                    {
                        Serie = scalarTimeSeries,
                        Validator = validator,
                        Start = currentTime,
                        End = currentTime
                    };

                    computationTasks.Add(GetInvalidateDataIntervalsOnSerieAsync(information, cancellationToken));
                }
            }

            var seriesWithValueIntervals = (await Task.WhenAll(computationTasks).ConfigureAwait(false)).ToList();
            await SaveDataInvalidationAsync(seriesWithValueIntervals, dispatcher, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves one result at a time; a series with several validators appears once per validator.
        /// </summary>
        private async Task SaveDataInvalidationAsync(IEnumerable<SerieWithValueIntervals> seriesWithValueIntervals, IComputeDispatcher dispatcher, CancellationToken cancellationToken = default)
        {
            foreach (SerieWithValueIntervals serie in seriesWithValueIntervals)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Materialized once so the same list is both saved and passed to the dispatcher.
                var invalidatedSamples = GetInvalidatedDataSamples(serie).ToList();
                await serie.Serie.SaveDataSamplesAsync(invalidatedSamples, cancellationToken).ConfigureAwait(false);
                dispatcher.AppendObservedCompute(invalidatedSamples, serie.Serie);
            }
        }

        private IEnumerable<DataSample<double>> GetInvalidatedDataSamples(SerieWithValueIntervals serieWithValueIntervals)
        {
            // Each sample of every kept interval becomes DuplicateWithValidity(false); a result
            // with no intervals yields nothing to save.
            return serieWithValueIntervals.AllSamples.Select(sample => sample.DuplicateWithValidity(false));
        }

        private async Task<SerieWithValueIntervals> GetInvalidateDataIntervalsOnSerieAsync(InvalidDataComputationInformation information, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Looks back from Start by twice the maximum duration when one is set, otherwise by
            // the minimum duration, so a run that began before Start can still be measured.
            // Example: Start 10:00 with a 5-minute maximum gives a query start of 09:50.
            DateTime queryStart = information.Validator.HasMaximumDuration
                ? information.Start.Add(-information.Validator.MaximumDuration).Add(-information.Validator.MaximumDuration)
                : information.Start.Add(-information.Validator.MinimumDuration);

            DateTime queryEnd = information.ExtendedTime ?? information.End;

            // Missing samples are dropped and the rest sorted by time, because the interval scan
            // expects ascending times.
            var samples = (await information.Serie.GetDataSamplesAsync(queryStart, queryEnd, information.Validator.HasMaximumDuration).ConfigureAwait(false))
                .Where(sample => sample.IsNotMissing())
                .OrderBy(sample => sample.Time)
                .ToArray();

            // With no samples the result keeps an empty interval list, so nothing is saved for
            // this pair; this also guards the samples[0] read in GetInvalidValueIntervals.
            if (samples.Length == 0)
            {
                return new SerieWithValueIntervals { Serie = information.Serie };
            }

            var valueIntervals = GetInvalidValueIntervals(samples, information, out var ongoingInterval, out var currentIndex, out var currentSample);

            // If the scan stopped inside a matching run, later samples, including those past End,
            // are appended until the first different value closes it; if none differs, End stays
            // null.
            if (ongoingInterval != null)
            {
                for (; currentIndex < samples.Length; ++currentIndex)
                {
                    currentSample = samples[currentIndex];
                    if (currentSample.Value != information.Validator.Value)
                    {
                        ongoingInterval.End = currentSample.Time;
                        break;
                    }

                    ongoingInterval.Samples.Add(currentSample);
                }
            }

            // Only intervals that break the duration limits are kept, judged with End as the
            // observation time.
            return new SerieWithValueIntervals
            {
                Serie = information.Serie,
                Intervals = FilterInvalidIntervals(valueIntervals, information.Validator, information.End).ToList()
            };
        }

        /// <summary>
        /// Walks the sorted samples, opening an interval at a sample equal to the validator value
        /// and closing it at the next sample with another value, whose time becomes End. The out
        /// parameters hand the scan position and any still-open interval back to the caller.
        /// Example: values 1,1,0,1 at 0,1,2,3 s with value 1 and End 5 s give a closed interval
        /// [0,2) with two samples and an open one from 3 s.
        /// </summary>
        private List<ValueInterval> GetInvalidValueIntervals(DataSample<double>[] samples, InvalidDataComputationInformation information, out ValueInterval ongoingInterval, out int currentIndex, out DataSample<double> currentSample)
        {
            var valueIntervals = new List<ValueInterval>();
            ongoingInterval = null;
            currentIndex = 0;
            currentSample = samples[currentIndex];
            // The time test uses the sample read in the previous step, so the first sample at or
            // after End is still examined before the loop stops.
            while (currentSample.Time < information.End && currentIndex < samples.Length)
            {
                currentSample = samples[currentIndex];
                if (currentSample.Value == information.Validator.Value)
                {
                    if (ongoingInterval == null)
                    {
                        ongoingInterval = new ValueInterval { Start = currentSample.Time };
                        valueIntervals.Add(ongoingInterval);
                        ongoingInterval.Samples.Add(currentSample);
                    }
                    else
                    {
                        ongoingInterval.Samples.Add(currentSample);
                    }
                }
                else if (ongoingInterval != null)
                {
                    // The closing sample is not added to the interval, so it is not invalidated.
                    ongoingInterval.End = currentSample.Time;
                    ongoingInterval = null;
                }

                currentIndex++;
            }

            return valueIntervals;
        }

        /// <summary>
        /// Lazily yields intervals to invalidate. An open interval is kept only when a maximum
        /// duration is set and it has lasted longer than that at observationTime. Example: start
        /// 09:00, maximum 30 minutes, observation 09:45 gives 45 minutes, so it is kept.
        /// </summary>
        private IEnumerable<ValueInterval> FilterInvalidIntervals(IEnumerable<ValueInterval> intervals, SignalDurationValidator validator, DateTime observationTime)
        {
            foreach (ValueInterval interval in intervals)
            {
                if (!interval.End.HasValue && validator.HasMaximumDuration && observationTime - interval.Start > validator.MaximumDuration)
                {
                    yield return interval;
                }
                else if (interval.End.HasValue)
                {
                    var intervalDuration = interval.End - interval.Start;
                    // A closed interval is kept when shorter than the minimum, or longer than a
                    // set maximum. Example: minimum 2 s and a run from 0 s closed at 1 s lasts 1 s
                    // and is invalidated.
                    if (intervalDuration < validator.MinimumDuration || (validator.HasMaximumDuration && intervalDuration > validator.MaximumDuration))
                    {
                        yield return interval;
                    }
                }
            }
        }

        /// <summary>
        /// Represents a time series and its intervals
        /// </summary>
        private sealed class SerieWithValueIntervals
        {
            public ScalarTimeSeries Serie { get; set; }
            public IEnumerable<ValueInterval> Intervals { get; set; } = new List<ValueInterval>();
            /// <summary>
            /// Recomputed on each enumeration from the intervals' sample lists.
            /// </summary>
            public IEnumerable<DataSample<double>> AllSamples => Intervals.SelectMany(interval => interval.Samples);
        }

        /// <summary>
        /// Represents a value interval
        /// </summary>
        private sealed class ValueInterval
        {
            public DateTime Start { get; set; }
            /// <summary>
            /// Null while no sample with a different value has closed the run.
            /// </summary>
            public DateTime? End { get; set; }
            public List<DataSample<double>> Samples { get; set; } = new List<DataSample<double>>();
        }

        private sealed record InvalidDataComputationInformation
        {
            public ScalarTimeSeries Serie { get; set; }
            public SignalDurationValidator Validator { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            /// <summary>
            /// When set, replaces End only as the end of the sample query.
            /// </summary>
            public DateTime? ExtendedTime { get; set; }
        }
    }
}
