// Stand-in for the Em2s platform's compute manager (FendaVia.Em2s.Execution): runs the compute methods of
// the requested series over the requested intervals (inputs first), reading the inputs' samples from the
// time-series (or forecast) manager and saving what the methods produce.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s
{
    /// <summary>Receives the progress of a long operation (0..1, or null when unknown).</summary>
    public partial interface IProgress
    {
        void Report(decimal? value, string operation);
    }
}

namespace FendaVia.Em2s.Execution
{
    /// <summary>What to compute and how.</summary>
    public abstract partial class ComputeOptionsBase
    {
        /// <summary>When set, the outputs are saved as this forecast and the inputs' forecasts made up to it are read.</summary>
        public Forecast Forecast { get; set; }

        public TimeSeriesDataContainer TimeSeriesDataContainer { get; set; }

        public int MaxDegreeOfParallelism { get; set; } = 1;

        /// <summary>Deletes the outputs' samples of the intervals before saving the computed ones.</summary>
        public bool DeletePreviousDataSamples { get; set; }

        public IProgress Progress { get; set; }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>The series to compute with their intervals.</summary>
        public abstract IEnumerable<InputTimeSeriesComputeInterval> GetIntervals();
    }

    /// <summary>A series to compute between two times.</summary>
    public partial class InputTimeSeriesComputeInterval
    {
        public InputTimeSeriesComputeInterval(TimeSeriesBase timeSeries, DateTime startTime, DateTime endTime)
        {
            TimeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            StartTime = startTime;
            EndTime = endTime;
        }

        public TimeSeriesBase TimeSeries { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }

    /// <summary>Computes the given series over their intervals.</summary>
    public partial class InputTimeSeriesComputeOptions : ComputeOptionsBase
    {
        public List<InputTimeSeriesComputeInterval> TimeSeries { get; } = new List<InputTimeSeriesComputeInterval>();

        /// <summary>Also computes the periods of periodic methods that are still running (end after now).</summary>
        public bool ComputeLastIncompletePeriods { get; set; } = true;

        public override IEnumerable<InputTimeSeriesComputeInterval> GetIntervals() => TimeSeries;
    }

    /// <summary>A series that was computed, with the intervals computed.</summary>
    public partial class ComputeManagerComputedTimeSeries
    {
        public ComputeManagerComputedTimeSeries(TimeSeriesBase timeSeries, IEnumerable<FiniteIntervalTime> intervalsTime, int savedDataSamplesCount)
        {
            TimeSeries = timeSeries;
            IntervalsTime = intervalsTime.ToList();
            SavedDataSamplesCount = savedDataSamplesCount;
        }

        public TimeSeriesBase TimeSeries { get; }

        public IReadOnlyList<FiniteIntervalTime> IntervalsTime { get; }

        public int SavedDataSamplesCount { get; }
    }

    /// <summary>A series whose computation failed.</summary>
    public partial class ComputeManagerFaultedTimeSeries
    {
        public ComputeManagerFaultedTimeSeries(TimeSeriesBase timeSeries, Exception exception)
        {
            TimeSeries = timeSeries;
            Exception = exception;
        }

        public TimeSeriesBase TimeSeries { get; }

        public Guid Id => TimeSeries.Id;

        public string Name => TimeSeries.Name;

        public Exception Exception { get; }
    }

    public partial class ComputeResults
    {
        public List<ComputeManagerComputedTimeSeries> ComputedTimeSeries { get; } = new List<ComputeManagerComputedTimeSeries>();

        public List<ComputeManagerFaultedTimeSeries> FaultedTimeSeries { get; } = new List<ComputeManagerFaultedTimeSeries>();
    }

    public partial interface IComputeManager
    {
        ComputeResults Compute(ComputeOptionsBase options);

        Task<ComputeResults> ComputeAsync(ComputeOptionsBase options, CancellationToken cancellationToken = default);
    }

    /// <summary>Runs the compute methods of the series of the entity store.</summary>
    public partial class ComputeManager : IComputeManager
    {
        private readonly IEntityStore entityStore;

        public ComputeManager(IEntityStore entityStore)
        {
            this.entityStore = entityStore;
        }

        public ComputeResults Compute(ComputeOptionsBase options) => ComputeAsync(options, options?.CancellationToken ?? default).GetAwaiter().GetResult();

        public async Task<ComputeResults> ComputeAsync(ComputeOptionsBase options, CancellationToken cancellationToken = default)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            var results = new ComputeResults();
            TimeSeriesDependencies dependencies = BuildDependencies();
            List<InputTimeSeriesComputeInterval> ordered = Plan(options.GetIntervals().ToList(), dependencies);
            for (int index = 0; index < ordered.Count; index++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                InputTimeSeriesComputeInterval request = ordered[index];
                options.Progress?.Report(ordered.Count == 0 ? null : (decimal)index / ordered.Count, $"Computing {request.TimeSeries.Name}");
                try
                {
                    int saved = await ComputeSeriesAsync(request, options, dependencies, cancellationToken).ConfigureAwait(false);
                    results.ComputedTimeSeries.Add(new ComputeManagerComputedTimeSeries(request.TimeSeries, new[] { new FiniteIntervalTime(request.StartTime, request.EndTime) }, saved));
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    results.FaultedTimeSeries.Add(new ComputeManagerFaultedTimeSeries(request.TimeSeries, exception));
                }
            }
            options.Progress?.Report(1m, "Computed");
            return results;
        }

        /// <summary>The inputs of every computed series (declared by the entities and by the compute methods).</summary>
        private TimeSeriesDependencies BuildDependencies()
        {
            var dependencies = new TimeSeriesDependencies();
            IReadOnlyCollection<EntityBase> entities = (IReadOnlyCollection<EntityBase>)entityStore ?? Array.Empty<EntityBase>();
            foreach (ITimeSeriesDependency dependency in entities.OfType<ITimeSeriesDependency>())
            {
                dependency.InitializeDependencies(entities, dependencies);
            }
            foreach (TimeSeriesBase series in entities.OfType<TimeSeriesBase>().Where(s => s.IsComputed))
            {
                dependencies.Current = series;
                series.UntypedComputeMethod.InitializeDependencies(entities, dependencies);
            }
            dependencies.Current = null;
            return dependencies;
        }

        /// <summary>
        /// What to compute, inputs first: the requested series that are computed, over their intervals, and every computed
        /// series that depends on a requested one (directly or through others), over the instants and periods that the
        /// changes of its inputs touch. Disabled series are left out, and so is what depends only on them.
        /// </summary>
        private List<InputTimeSeriesComputeInterval> Plan(List<InputTimeSeriesComputeInterval> requests, TimeSeriesDependencies dependencies)
        {
            var dependents = new Dictionary<TimeSeriesBase, List<TimeSeriesBase>>();
            foreach (KeyValuePair<TimeSeriesBase, HashSet<TimeSeriesBase>> target in dependencies.Inputs)
            {
                foreach (TimeSeriesBase input in target.Value)
                {
                    if (!dependents.TryGetValue(input, out List<TimeSeriesBase> list))
                    {
                        list = new List<TimeSeriesBase>();
                        dependents[input] = list;
                    }
                    list.Add(target.Key);
                }
            }

            // The requested intervals, one per series.
            var requested = new Dictionary<TimeSeriesBase, (DateTime Start, DateTime End)>();
            foreach (InputTimeSeriesComputeInterval request in requests)
            {
                requested[request.TimeSeries] = requested.TryGetValue(request.TimeSeries, out var known)
                    ? (Min(known.Start, request.StartTime), Max(known.End, request.EndTime))
                    : (request.StartTime, request.EndTime);
            }

            // Every series reached from a requested one through its dependents, inputs before the series that read them.
            var affected = new List<TimeSeriesBase>();
            var done = new HashSet<TimeSeriesBase>();
            var visiting = new HashSet<TimeSeriesBase>();
            void Visit(TimeSeriesBase series)
            {
                if (done.Contains(series) || !visiting.Add(series))
                {
                    return;
                }
                if (dependents.TryGetValue(series, out List<TimeSeriesBase> readers))
                {
                    foreach (TimeSeriesBase reader in readers)
                    {
                        Visit(reader);
                    }
                }
                visiting.Remove(series);
                done.Add(series);
                affected.Add(series);
            }
            foreach (TimeSeriesBase series in requested.Keys)
            {
                Visit(series);
            }
            affected.Reverse();

            // The interval each series changes over, from its request and the changes of its inputs.
            var changed = new Dictionary<TimeSeriesBase, (DateTime Start, DateTime End)>();
            var plan = new List<InputTimeSeriesComputeInterval>();
            foreach (TimeSeriesBase series in affected)
            {
                (DateTime Start, DateTime End)? interval = requested.TryGetValue(series, out var own) ? own : null;
                bool computable = series.IsComputed && !series.IsDisabled;
                if (computable)
                {
                    foreach (TimeSeriesBase input in dependencies.GetInputs(series))
                    {
                        if (changed.TryGetValue(input, out var inputChange))
                        {
                            (DateTime Start, DateTime End)? touched = Touched(series.UntypedComputeMethod, input, inputChange.Start, inputChange.End);
                            if (touched.HasValue)
                            {
                                interval = interval.HasValue
                                    ? (Min(interval.Value.Start, touched.Value.Start), Max(interval.Value.End, touched.Value.End))
                                    : touched;
                            }
                        }
                    }
                }
                if (!interval.HasValue || (!computable && !requested.ContainsKey(series)))
                {
                    continue;
                }
                if (computable)
                {
                    plan.Add(new InputTimeSeriesComputeInterval(series, interval.Value.Start, interval.Value.End));
                    changed[series] = series.UntypedComputeMethod.IsPeriodic ? OutputTimes((IPeriodicComputeMethod)series.UntypedComputeMethod, interval.Value) : interval.Value;
                }
                else if (!series.IsDisabled)
                {
                    changed[series] = interval.Value;
                }
            }
            return plan;
        }

        /// <summary>The interval of a series that a change of one of its inputs over [start, end] touches: the instants up to
        /// the method's look-back after it, or the periods whose input windows hold a changed sample (null when none).</summary>
        private (DateTime Start, DateTime End)? Touched(IComputeMethod method, TimeSeriesBase input, DateTime start, DateTime end)
        {
            if (method is not IPeriodicComputeMethod periodic)
            {
                return (start, end + method.InputLookBack);
            }
            PeriodicComputeMethodConfiguration configuration = periodic.CreateConfiguration(entityStore);
            TimeSpan period = configuration.Period;
            List<PeriodicComputeMethodConfiguration.InputWindow> windows = configuration.InputWindows.Where(w => w.Inputs.Contains(input)).ToList();
            DateTime low = start - period + TimeSpan.FromSeconds(1);
            DateTime high = end;
            foreach (PeriodicComputeMethodConfiguration.InputWindow window in windows)
            {
                // A period starting at p reads [p - before, p + after]: a sample at t is read by the periods starting in
                // [t - after, t + before], and also by the next (previous) one when it takes the sample before (after) its window.
                DateTime origin = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Utc);
                (DateTime windowStart, DateTime windowEnd) = window.GetWindow(origin);
                DateTime windowLow = start - (windowEnd - origin) - (window.IncludesEnding ? period : TimeSpan.Zero);
                DateTime windowHigh = end + (origin - windowStart) + (window.IncludesBeginning ? period : TimeSpan.Zero);
                low = window == windows[0] ? windowLow : Min(low, windowLow);
                high = window == windows[0] ? windowHigh : Max(high, windowHigh);
            }
            List<DateTime> starts = configuration.GetPeriodStarts(low, high).Where(p => p >= low && p <= high).ToList();
            return starts.Count == 0 ? null : (starts[0], starts[starts.Count - 1]);
        }

        /// <summary>The times of the samples a periodic method gives over an interval: the starts of its periods.</summary>
        private (DateTime Start, DateTime End) OutputTimes(IPeriodicComputeMethod periodic, (DateTime Start, DateTime End) interval)
        {
            IReadOnlyList<DateTime> starts = periodic.CreateConfiguration(entityStore).GetPeriodStarts(interval.Start, interval.End);
            return starts.Count == 0 ? interval : (starts[0], starts[starts.Count - 1]);
        }

        private static DateTime Min(DateTime left, DateTime right) => left < right ? left : right;

        private static DateTime Max(DateTime left, DateTime right) => left > right ? left : right;

        private Task<int> ComputeSeriesAsync(InputTimeSeriesComputeInterval request, ComputeOptionsBase options, TimeSeriesDependencies dependencies, CancellationToken cancellationToken)
        {
            Type valueType = request.TimeSeries.ValueType;
            var method = typeof(ComputeManager).GetMethod(nameof(ComputeTypedAsync), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.MakeGenericMethod(valueType);
            return (Task<int>)method.Invoke(this, new object[] { request, options, dependencies, cancellationToken });
        }

        private async Task<int> ComputeTypedAsync<TValue>(InputTimeSeriesComputeInterval request, ComputeOptionsBase options, TimeSeriesDependencies dependencies, CancellationToken cancellationToken)
        {
            var series = (TimeSeriesBase<TValue>)request.TimeSeries;
            ComputeMethodBase<TValue> method = series.EffectiveComputeMethod;
            IReadOnlyCollection<TimeSeriesBase> inputs = dependencies.GetInputs(series);
            var context = new ComputeContext(entityStore, entityStore, options.TimeSeriesDataContainer, series);
            var outputs = new List<DataSample<TValue>>();

            if (method is InstantComputeMethodBase<TValue> instant)
            {
                var inputSamples = new TimeSeriesInputsDataSamples();
                foreach (TimeSeriesBase input in inputs)
                {
                    inputSamples.Set(input, await ReadAsync(input, request.StartTime - method.InputLookBack, request.EndTime, true, false, options, cancellationToken).ConfigureAwait(false));
                }
                IEnumerable<DateTime> times = inputSamples.GetTimes().Where(t => t >= request.StartTime && t <= request.EndTime);
                if (inputs.Count == 0)
                {
                    times = new[] { request.StartTime, request.EndTime }.Distinct();
                }
                foreach (DateTime time in times)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    DataSample<TValue> sample = instant.Compute(inputSamples, time, context);
                    if (sample != null)
                    {
                        outputs.Add(sample);
                    }
                }
            }
            else if (method is PeriodicComputeMethodBase<TValue> periodic)
            {
                PeriodicComputeMethodConfiguration configuration = periodic.CreateConfiguration(entityStore);
                bool lastIncomplete = (options as InputTimeSeriesComputeOptions)?.ComputeLastIncompletePeriods ?? true;
                DateTime now = DateTime.UtcNow;
                foreach (DateTime periodStart in configuration.GetPeriodStarts(request.StartTime, request.EndTime))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    DateTime periodEnd = periodStart + configuration.Period;
                    if (!lastIncomplete && periodEnd > now)
                    {
                        // The period is still running.
                        continue;
                    }
                    context.PeriodStartTime = periodStart;
                    context.PeriodEndTime = periodEnd;
                    var inputSamples = new TimeSeriesInputsDataSamples();
                    IEnumerable<PeriodicComputeMethodConfiguration.InputWindow> windows = configuration.InputWindows;
                    foreach (PeriodicComputeMethodConfiguration.InputWindow window in windows)
                    {
                        (DateTime start, DateTime end) = window.GetWindow(periodStart);
                        foreach (TimeSeriesBase input in window.Inputs)
                        {
                            inputSamples.Set(input, await ReadAsync(input, start, end, window.IncludesBeginning, window.IncludesEnding, options, cancellationToken).ConfigureAwait(false));
                        }
                    }
                    foreach (TimeSeriesBase input in inputs.Where(i => !inputSamples.TimeSeries.Contains(i)))
                    {
                        inputSamples.Set(input, await ReadAsync(input, periodStart, periodEnd - TimeSpan.FromSeconds(1), false, false, options, cancellationToken).ConfigureAwait(false));
                    }
                    DataSample<TValue> sample = periodic.Compute(inputSamples, periodStart, context);
                    if (sample != null)
                    {
                        outputs.Add(sample);
                    }
                }
            }
            else
            {
                throw new NotSupportedException($"The compute method {method?.GetType().Name} of {series.Name} is neither instant nor periodic.");
            }

            return await SaveAsync(series, outputs, request, options, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>The samples of an input over a window (observed, completed by the forecast when computing one).</summary>
        private async Task<IEnumerable<DataSample>> ReadAsync(TimeSeriesBase input, DateTime start, DateTime end, bool includeBeginning, bool includeEnding, ComputeOptionsBase options, CancellationToken cancellationToken)
        {
            var method = typeof(ComputeManager).GetMethod(nameof(ReadTypedAsync), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.MakeGenericMethod(input.ValueType);
            return await ((Task<IEnumerable<DataSample>>)method.Invoke(this, new object[] { input, start, end, includeBeginning, includeEnding, options, cancellationToken })).ConfigureAwait(false);
        }

        private async Task<IEnumerable<DataSample>> ReadTypedAsync<TValue>(TimeSeriesBase input, DateTime start, DateTime end, bool includeBeginning, bool includeEnding, ComputeOptionsBase options, CancellationToken cancellationToken)
        {
            var series = (TimeSeriesBase<TValue>)input;
            ITimeSeriesManager manager = series.ResolveTimeSeriesManager();
            TimeSeriesDataContainer container = options.TimeSeriesDataContainer;
            var samples = (await manager.GetDataSamplesAsync(new[] { series }, new IntervalTimeSeriesQuery(start, end), container, cancellationToken).ConfigureAwait(false))
                .SelectMany(r => r.DataSamples).ToList();
            if (options.Forecast != null)
            {
                DateTime lastObserved = samples.Count > 0 ? samples.Max(s => s.Time) : start.AddTicks(-1);
                ITimeSeriesForecastDataManager forecastManager = series.ResolveForecastDataManager();
                Forecast forecast = (await forecastManager.GetForecastsAsync(new TimeSeriesBase[] { series }, new ForecastIntervalQuery(DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc), options.Forecast.Time), container, cancellationToken).ConfigureAwait(false))
                    .SelectMany(f => f.Forecasts).OrderBy(f => f.Time).LastOrDefault();
                if (forecast != null)
                {
                    var forecastSamples = await forecastManager.GetDataSamplesAsync(new[] { series }, new TimeSeriesForecastDataIntervalQuery(forecast.Time, new IntervalTimeSeriesQuery(start, end)), container, cancellationToken).ConfigureAwait(false);
                    samples.AddRange(forecastSamples.SelectMany(f => f.DataSamples).Where(s => s.Time > lastObserved));
                }
            }
            if (includeBeginning && !samples.Any(s => s.Time == start))
            {
                DataSample<TValue> previous = (await manager.GetDataSamplesAsync(new[] { series }, new InstantTimeSeriesQuery(start) { IsMissing = false }, container, cancellationToken).ConfigureAwait(false))
                    .SelectMany(r => r.DataSamples).FirstOrDefault();
                if (previous != null)
                {
                    samples.Insert(0, previous);
                }
            }
            if (includeEnding && !samples.Any(s => s.Time == end))
            {
                DataSample<TValue> next = (await manager.GetDataSamplesAsync(new[] { series }, new InstantTimeSeriesQuery(end) { IsMissing = false, AfterTime = true }, container, cancellationToken).ConfigureAwait(false))
                    .SelectMany(r => r.DataSamples).FirstOrDefault();
                if (next != null)
                {
                    samples.Add(next);
                }
            }
            return samples.OrderBy(s => s.Time).Cast<DataSample>().ToList();
        }

        private static async Task<int> SaveAsync<TValue>(TimeSeriesBase<TValue> series, List<DataSample<TValue>> outputs, InputTimeSeriesComputeInterval request, ComputeOptionsBase options, CancellationToken cancellationToken)
        {
            TimeSeriesDataContainer container = options.TimeSeriesDataContainer;
            if (options.Forecast != null)
            {
                var forecastSamples = new ForecastDataSamples<TValue>(options.Forecast, outputs);
                SavedForecastDataSamplesResult<TValue> saved = await series.ResolveForecastDataManager()
                    .SaveDataSamplesAsync(new[] { new TimeSeriesForecastDataSamples<TValue>(series, forecastSamples) }, container, cancellationToken).ConfigureAwait(false);
                return saved.TimeSeries.Sum(t => t.DataSamples.Count);
            }
            ITimeSeriesManager manager = series.ResolveTimeSeriesManager();
            if (options.DeletePreviousDataSamples)
            {
                await manager.DeleteDataSamplesAsync(new TimeSeriesDataSamplesDeletionCriteria().Add(series, request.StartTime, request.EndTime), new TimeSeriesDataSamplesDeletionOptions(), container, cancellationToken).ConfigureAwait(false);
            }
            SavedDataSamplesResult<TValue> result = await manager
                .SaveDataSamplesAsync(new[] { new TimeSeriesDataSamples<TValue>(series, outputs) }, container, cancellationToken).ConfigureAwait(false);
            return result.TimeSeries.Sum(t => t.DataSamples.Count);
        }
    }
}
