// Stand-in for the Em2s platform's time-series storage (FendaVia.Em2s.TimeSeries): data containers and
// the time-series / forecast managers. A manager given a repository manager saves, reads and deletes the
// samples and forecasts through its repositories (the installation's database); the others keep them in
// memory per data container and series. Samples are returned in time order, and a saved sample replaces
// the one at the same time. Lock times and series properties are kept in memory.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries.DataSamples;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A set of time-series data (the operational data, a simulation, an offline run...).</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class TimeSeriesDataContainer : IEquatable<TimeSeriesDataContainer>
    {
        public const int DefaultId = 1;

        public const string DefaultName = "Default";

        public TimeSeriesDataContainer(int id, string name, TimeSeriesDataContainer parent = null)
        {
            Id = id;
            Name = name;
            Parent = parent;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        /// <summary>The container this one derives from (a simulation's base data), if any.</summary>
        [DataMember(EmitDefaultValue = false)]
        public TimeSeriesDataContainer Parent { get; private set; }

        public bool IsDefault => Id == DefaultId;

        public bool Equals(TimeSeriesDataContainer other) => other is not null && other.Id == Id;

        public override bool Equals(object obj) => Equals(obj as TimeSeriesDataContainer);

        public override int GetHashCode() => Id;

        public override string ToString() => $"{Name} ({Id})";
    }

    /// <summary>Filters of <see cref="ITimeSeriesDataContainerManager.FindAsync"/>; an empty criteria finds all.</summary>
    public partial class TimeSeriesDataContainerCriteria
    {
        public string Name { get; set; }

        public string NameStartsWith { get; set; }

        public int? ParentId { get; set; }

        internal bool Matches(TimeSeriesDataContainer container)
        {
            return (Name == null || container.Name == Name)
                && (NameStartsWith == null || (container.Name ?? string.Empty).StartsWith(NameStartsWith, StringComparison.Ordinal))
                && (!ParentId.HasValue || container.Parent?.Id == ParentId);
        }
    }

    public partial interface ITimeSeriesDataContainerManager
    {
        Task<TimeSeriesDataContainer> GetDefaultAsync(CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesDataContainer>> FindAsync(TimeSeriesDataContainerCriteria criteria, CancellationToken cancellationToken = default);

        Task<TimeSeriesDataContainer> GetAsync(int id, CancellationToken cancellationToken = default);

        Task<TimeSeriesDataContainer> CreateAsync(string name, TimeSeriesDataContainer parent = null, CancellationToken cancellationToken = default);

        Task DeleteAsync(TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
    }

    /// <summary>Keeps the data containers in memory; the default one always exists.</summary>
    public partial class TimeSeriesDataContainerManager : ITimeSeriesDataContainerManager
    {
        private static readonly TimeSeriesDataContainer DefaultContainer = new TimeSeriesDataContainer(TimeSeriesDataContainer.DefaultId, TimeSeriesDataContainer.DefaultName);

        private readonly ConcurrentDictionary<int, TimeSeriesDataContainer> containers = new ConcurrentDictionary<int, TimeSeriesDataContainer>();

        private int lastId = TimeSeriesDataContainer.DefaultId;

        public TimeSeriesDataContainerManager()
        {
            containers[DefaultContainer.Id] = DefaultContainer;
        }

        public static TimeSeriesDataContainer Default => DefaultContainer;

        public Task<TimeSeriesDataContainer> GetDefaultAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(DefaultContainer);

        public Task<IReadOnlyList<TimeSeriesDataContainer>> FindAsync(TimeSeriesDataContainerCriteria criteria, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesDataContainer> result = containers.Values
                .Where(c => criteria == null || criteria.Matches(c))
                .OrderBy(c => c.Id)
                .ToList();
            return Task.FromResult(result);
        }

        public Task<TimeSeriesDataContainer> GetAsync(int id, CancellationToken cancellationToken = default)
            => Task.FromResult(containers.TryGetValue(id, out TimeSeriesDataContainer container) ? container : null);

        public Task<TimeSeriesDataContainer> CreateAsync(string name, TimeSeriesDataContainer parent = null, CancellationToken cancellationToken = default)
        {
            var container = new TimeSeriesDataContainer(Interlocked.Increment(ref lastId), name, parent);
            containers[container.Id] = container;
            return Task.FromResult(container);
        }

        public Task DeleteAsync(TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            if (dataContainer != null && !dataContainer.IsDefault)
            {
                containers.TryRemove(dataContainer.Id, out _);
                TimeSeriesManager.Default.Store.RemoveContainer(dataContainer.Id);
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>Properties stored with the data of a series (not in its configuration).</summary>
    public partial interface ITimeSeriesProperties
    {
        IReadOnlyDictionary<string, string> Values { get; }
    }

    public partial interface ITimeSeriesPersistableProperties
    {
        IReadOnlyDictionary<string, string> Values { get; }
    }

    public partial class TimeSeriesProperties : ITimeSeriesProperties, ITimeSeriesPersistableProperties
    {
        public TimeSeriesProperties(IDictionary<string, string> values = null)
        {
            Values = new Dictionary<string, string>(values ?? new Dictionary<string, string>());
        }

        public IReadOnlyDictionary<string, string> Values { get; }
    }

    public partial class TimeSeriesManagerOptions
    {
        /// <summary>Samples saved with a time that has milliseconds are rounded down to the second.</summary>
        public bool RoundTimesToSeconds { get; set; } = true;
    }

    public partial interface ITimeSeriesManager
    {
        Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
    }

    /// <summary>In-memory samples: per data container, per series, ordered by time, plus the replaced versions; the lock
    /// times and properties of the series.</summary>
    public sealed partial class InMemoryTimeSeriesStore
    {
        private readonly ConcurrentDictionary<(int Container, Guid Series), SeriesData> series = new ConcurrentDictionary<(int, Guid), SeriesData>();

        public sealed class SeriesData
        {
            public readonly SortedDictionary<DateTime, DataSample> Samples = new SortedDictionary<DateTime, DataSample>();

            public readonly List<DataSample> History = new List<DataSample>();

            public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

            /// <summary>Samples at or before this time are locked (saves there are ignored).</summary>
            public DateTime? LockTime;
        }

        /// <summary>The store of the process.</summary>
        public static InMemoryTimeSeriesStore Shared { get; } = new InMemoryTimeSeriesStore();

        public SeriesData Get(int container, Guid seriesId)
            => series.GetOrAdd((container, seriesId), _ => new SeriesData());

        public bool TryGet(int container, Guid seriesId, out SeriesData data)
            => series.TryGetValue((container, seriesId), out data);

        public void RemoveContainer(int container)
        {
            foreach (var key in series.Keys.Where(k => k.Container == container).ToList())
            {
                series.TryRemove(key, out _);
            }
        }

        internal static int ContainerId(TimeSeriesDataContainer dataContainer) => dataContainer?.Id ?? TimeSeriesDataContainer.DefaultId;
    }

    /// <summary>The time-series manager: samples in the repositories of the repository manager, else in memory per data
    /// container and series.</summary>
    public partial class TimeSeriesManager : ITimeSeriesManager
    {
        private static readonly Lazy<TimeSeriesManager> DefaultInstance = new Lazy<TimeSeriesManager>(() => new TimeSeriesManager());

        /// <summary>A manager over the process-wide store (all managers of the process see the same samples).</summary>
        public TimeSeriesManager()
            : this(InMemoryTimeSeriesStore.Shared)
        {
        }

        /// <summary>The platform's constructor: the samples are in the repositories <paramref name="repositoryManager"/> gives.</summary>
        public TimeSeriesManager(ITimeSeriesDataContainerManager dataContainerManager, ITimeSeriesRepositoryManager repositoryManager, FendaVia.Em2s.Execution.IExecutionApplication executionApplication, Microsoft.Extensions.Options.IOptions<TimeSeriesManagerOptions> options)
            : this(InMemoryTimeSeriesStore.Shared)
        {
            DataContainerManager = dataContainerManager;
            RepositoryManager = repositoryManager;
            Options = options?.Value ?? new TimeSeriesManagerOptions();
            this.executionApplication = executionApplication;
        }

        public TimeSeriesManager(InMemoryTimeSeriesStore store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
        }

        /// <summary>The manager used by series that are not attached to a service provider.</summary>
        public static TimeSeriesManager Default => DefaultInstance.Value;

        public InMemoryTimeSeriesStore Store { get; }

        public TimeSeriesManagerOptions Options { get; set; } = new TimeSeriesManagerOptions();

        public ITimeSeriesDataContainerManager DataContainerManager { get; }

        /// <summary>Gives the repository of each series (null: the samples are in memory).</summary>
        public ITimeSeriesRepositoryManager RepositoryManager { get; }

        private static readonly MethodInfo DeleteInTypedRepositoryMethod = typeof(TimeSeriesManager).GetMethod(nameof(DeleteInTypedRepositoryAsync), BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>When set, an <see cref="IScalarTimeSeriesDataSamplesSaved"/> event is published after scalar samples are saved.</summary>
        public Lordetro.Em2s.Bus.IInternalEventBus EventBus
        {
            get => eventBus ?? executionApplication?.ExecutionManager?.EntityStore?.TryGetService(typeof(Lordetro.Em2s.Bus.IInternalEventBus)) as Lordetro.Em2s.Bus.IInternalEventBus;
            set => eventBus = value;
        }

        private readonly FendaVia.Em2s.Execution.IExecutionApplication executionApplication;

        private Lordetro.Em2s.Bus.IInternalEventBus eventBus;

        public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var data = Store.Get(InMemoryTimeSeriesStore.ContainerId(dataContainer), timeSeries.Id);
            lock (data)
            {
                return Task.FromResult<ITimeSeriesProperties>(new TimeSeriesProperties(data.Properties));
            }
        }

        public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var data = Store.Get(InMemoryTimeSeriesStore.ContainerId(dataContainer), timeSeries.Id);
            lock (data)
            {
                data.Properties.Clear();
                foreach (var pair in properties?.Values ?? new Dictionary<string, string>())
                {
                    data.Properties[pair.Key] = pair.Value;
                }
            }
            return Task.CompletedTask;
        }

        public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            var result = new List<SavedTimeSeriesDataSamples<TValue>>();
            foreach (TimeSeriesDataSamples<TValue> item in timeSeriesDataSamples ?? Array.Empty<TimeSeriesDataSamples<TValue>>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (RepositoryManager != null)
                {
                    DateTime? lockTime = null;
                    if (Store.TryGet(containerId, item.TimeSeries.Id, out var locked))
                    {
                        lock (locked)
                        {
                            lockTime = locked.LockTime;
                        }
                    }
                    List<DataSample<TValue>> finals = item.DataSamples.Where(s => s != null).Select(Normalize)
                        .Where(s => !lockTime.HasValue || s.Time > lockTime.Value).ToList();
                    IReadOnlyList<SavedDataSample<TValue>> stored = await RepositoryManager.GetRepository((TimeSeriesBase<TValue>)item.TimeSeries)
                        .SaveDataSamplesAsync(dataContainer, item.TimeSeries, finals, cancellationToken).ConfigureAwait(false);
                    result.Add(new SavedTimeSeriesDataSamples<TValue>(item.TimeSeries, stored));
                    continue;
                }
                var data = Store.Get(containerId, item.TimeSeries.Id);
                var saved = new List<SavedDataSample<TValue>>();
                lock (data)
                {
                    foreach (DataSample<TValue> sample in item.DataSamples.Where(s => s != null))
                    {
                        DataSample<TValue> final = Normalize(sample);
                        if (data.LockTime.HasValue && final.Time <= data.LockTime.Value)
                        {
                            continue;
                        }
                        data.Samples.TryGetValue(final.Time, out DataSample previous);
                        if (previous != null)
                        {
                            data.History.Add(previous);
                        }
                        data.Samples[final.Time] = final;
                        saved.Add(new SavedDataSample<TValue>(final, previous as DataSample<TValue>));
                    }
                }
                result.Add(new SavedTimeSeriesDataSamples<TValue>(item.TimeSeries, saved));
            }
            return await PublishAsync(new SavedDataSamplesResult<TValue>(result), dataContainer, cancellationToken).ConfigureAwait(false);
        }

        private async Task<SavedDataSamplesResult<TValue>> PublishAsync<TValue>(SavedDataSamplesResult<TValue> result, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
        {
            Lordetro.Em2s.Bus.IInternalEventBus bus = typeof(TValue) == typeof(double) ? EventBus : null;
            if (bus != null && result.TimeSeries.Any(t => t.DataSamples.Count > 0))
            {
                TimeSeriesDataContainer container = dataContainer ?? TimeSeriesDataContainerManager.Default;
                var saved = new ScalarTimeSeriesDataSamplesSaved(
                    result.TimeSeries.Where(t => t.DataSamples.Count > 0).Select(t => new SavedTimeSeriesDataSamplesInfo(t.TimeSeries.Id, t.DataSamples.Select(d => d.Final.Time))),
                    new DataContainers.TimeSeriesDataContainerInfo(container.Id, container.Name));
                await bus.PublishAsync<IScalarTimeSeriesDataSamplesSaved>(saved, cancellationToken).ConfigureAwait(false);
            }
            return result;
        }

        public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            int count = 0;
            foreach (TimeSeriesDataSamplesDeletion deletion in criteria?.TimeSeries ?? new List<TimeSeriesDataSamplesDeletion>())
            {
                if (deletion.TimeSeries != null && RepositoryManager != null)
                {
                    count += await DeleteInRepositoryAsync(deletion.TimeSeries, deletion.StartTime, deletion.EndTime, true, options?.DeleteStatusRecords ?? true, dataContainer, cancellationToken).ConfigureAwait(false);
                    continue;
                }
                if (deletion.TimeSeries == null || !Store.TryGet(containerId, deletion.TimeSeries.Id, out var data))
                {
                    continue;
                }
                lock (data)
                {
                    foreach (DateTime time in data.Samples.Keys.Where(deletion.Matches).ToList())
                    {
                        data.Samples.Remove(time);
                        count++;
                    }
                    if (options?.DeleteStatusRecords ?? true)
                    {
                        data.History.RemoveAll(s => deletion.Matches(s.Time));
                    }
                }
            }
            return new DeletedDataSamplesResult(count);
        }

        public async Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            foreach (ITimeSeries timeSeries in criteria?.TimeSeries ?? new List<ITimeSeries>())
            {
                if (RepositoryManager != null)
                {
                    await DeleteInRepositoryAsync(timeSeries, criteria.StartTime, criteria.EndTime, false, true, dataContainer, cancellationToken).ConfigureAwait(false);
                    continue;
                }
                if (!Store.TryGet(containerId, timeSeries.Id, out var data))
                {
                    continue;
                }
                lock (data)
                {
                    data.History.RemoveAll(s => (!criteria.StartTime.HasValue || s.Time >= criteria.StartTime) && (!criteria.EndTime.HasValue || s.Time <= criteria.EndTime));
                }
            }
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            var result = new List<TimeSeriesDataSamples<TValue>>();
            foreach (TimeSeriesBase<TValue> series in timeSeries ?? Array.Empty<TimeSeriesBase<TValue>>())
            {
                if (RepositoryManager != null)
                {
                    DataSample<TValue> stored = await RepositoryManager.GetRepository(series).GetDataSampleAsync(dataContainer, series, query, cancellationToken).ConfigureAwait(false);
                    result.Add(new TimeSeriesDataSamples<TValue>(series, stored == null ? Array.Empty<DataSample<TValue>>() : new[] { stored }));
                    continue;
                }
                var samples = new List<DataSample<TValue>>();
                if (Store.TryGet(containerId, series.Id, out var data))
                {
                    lock (data)
                    {
                        IEnumerable<DataSample> candidates = query.AfterTime
                            ? data.Samples.Where(p => p.Key >= query.Time).Select(p => p.Value)
                            : data.Samples.Where(p => p.Key <= query.Time).Select(p => p.Value).Reverse();
                        DataSample<TValue> found = candidates.Select(s => Snapshot(data, s, query.SnapshotTime)).OfType<DataSample<TValue>>().FirstOrDefault(query.Accepts);
                        if (found != null)
                        {
                            samples.Add(query.IncludeRecordByStatus ? WithRecords(data, found) : found);
                        }
                    }
                }
                result.Add(new TimeSeriesDataSamples<TValue>(series, samples));
            }
            return result;
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            var result = new List<TimeSeriesDataSamples<TValue>>();
            foreach (TimeSeriesBase<TValue> series in timeSeries ?? Array.Empty<TimeSeriesBase<TValue>>())
            {
                if (RepositoryManager != null)
                {
                    result.Add(new TimeSeriesDataSamples<TValue>(series, await RepositoryManager.GetRepository(series).GetDataSamplesAsync(dataContainer, series, query, cancellationToken).ConfigureAwait(false)));
                    continue;
                }
                var samples = new List<DataSample<TValue>>();
                if (Store.TryGet(containerId, series.Id, out var data))
                {
                    lock (data)
                    {
                        samples.AddRange(data.Samples
                            .Where(p => query.Contains(p.Key))
                            .Select(p => Snapshot(data, p.Value, query.SnapshotTime))
                            .OfType<DataSample<TValue>>()
                            .Where(query.Accepts)
                            .Select(d => query.IncludeRecordByStatus ? WithRecords(data, d) : d));
                    }
                }
                result.Add(new TimeSeriesDataSamples<TValue>(series, samples));
            }
            return result;
        }

        /// <summary>Deletes through the repository of the series' value type: the samples between the times (with their
        /// history when <paramref name="statusRecords"/> is set) or, when <paramref name="samples"/> is not set, only the history.</summary>
        private Task<int> DeleteInRepositoryAsync(ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, bool samples, bool statusRecords, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
            => (Task<int>)DeleteInTypedRepositoryMethod.MakeGenericMethod(timeSeries.ValueType)
                .Invoke(this, new object[] { timeSeries, startTime, endTime, samples, statusRecords, dataContainer, cancellationToken });

        private async Task<int> DeleteInTypedRepositoryAsync<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime? startTime, DateTime? endTime, bool samples, bool statusRecords, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
        {
            ITimeSeriesRepository<TValue> repository = RepositoryManager.GetRepository(timeSeries);
            return samples
                ? await repository.DeleteDataSamplesAsync(dataContainer, timeSeries, startTime, endTime, statusRecords, cancellationToken).ConfigureAwait(false)
                : await repository.DeleteStatusRecordsAsync(dataContainer, timeSeries, startTime, endTime, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>A copy of the sample carrying, per status, the last version of it saved with that status.</summary>
        private static DataSample<TValue> WithRecords<TValue>(InMemoryTimeSeriesStore.SeriesData data, DataSample<TValue> sample)
        {
            var records = data.History.Append(sample)
                .OfType<DataSample<TValue>>()
                .Where(h => h.Time == sample.Time)
                .GroupBy(h => h.Status)
                .ToDictionary(g => g.Key, g => g.OrderBy(h => h.UpdatedTime).Last());
            var copy = new DataSampleBuilder<TValue>(sample).Build();
            copy.RecordByStatus = new DataSampleRecordsByStatus<TValue>(records);
            return copy;
        }

        /// <summary>The version of the sample known at the snapshot time (the current one without snapshot).</summary>
        private static DataSample Snapshot(InMemoryTimeSeriesStore.SeriesData data, DataSample current, DateTime? snapshotTime)
        {
            if (!snapshotTime.HasValue || current.UpdatedTime <= snapshotTime.Value)
            {
                return current;
            }
            return data.History
                .Where(h => h.Time == current.Time && h.UpdatedTime <= snapshotTime.Value)
                .OrderByDescending(h => h.UpdatedTime)
                .FirstOrDefault();
        }

        private DataSample<TValue> Normalize<TValue>(DataSample<TValue> sample)
        {
            DataSampleBuilder<TValue> builder = null;
            if (sample.Time.Kind != DateTimeKind.Utc)
            {
                builder = new DataSampleBuilder<TValue>(sample).WithTime(DateTime.SpecifyKind(sample.Time, DateTimeKind.Utc));
            }
            if (Options.RoundTimesToSeconds && sample.Time.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                builder ??= new DataSampleBuilder<TValue>(sample);
                builder.WithTime(new DateTime(builder.Time.Ticks - builder.Time.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc));
            }
            return builder?.Build() ?? sample;
        }
    }

    public partial interface ITimeSeriesForecastDataManager
    {
        Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default);
    }

    /// <summary>The forecast manager: forecasts in the repositories of the repository manager, else in memory per data
    /// container, series and forecast time.</summary>
    public partial class TimeSeriesForecastDataManager : ITimeSeriesForecastDataManager
    {
        private static readonly Lazy<TimeSeriesForecastDataManager> DefaultInstance = new Lazy<TimeSeriesForecastDataManager>(() => new TimeSeriesForecastDataManager());

        private static readonly ConcurrentDictionary<(int Container, Guid Series), SortedDictionary<DateTime, SortedDictionary<DateTime, DataSample>>> SharedForecasts
            = new ConcurrentDictionary<(int, Guid), SortedDictionary<DateTime, SortedDictionary<DateTime, DataSample>>>();

        private readonly ConcurrentDictionary<(int Container, Guid Series), SortedDictionary<DateTime, SortedDictionary<DateTime, DataSample>>> forecasts = SharedForecasts;

        /// <summary>A manager over the process-wide forecast store.</summary>
        public TimeSeriesForecastDataManager()
        {
        }

        /// <summary>The platform's constructor: the forecasts are in the repositories <paramref name="repositoryManager"/> gives.</summary>
        public TimeSeriesForecastDataManager(ITimeSeriesDataContainerManager dataContainerManager, ITimeSeriesForecastDataRepositoryManager repositoryManager)
        {
            DataContainerManager = dataContainerManager;
            RepositoryManager = repositoryManager;
        }

        public ITimeSeriesDataContainerManager DataContainerManager { get; }

        /// <summary>Gives the repository of each series (null: the forecasts are in memory).</summary>
        public ITimeSeriesForecastDataRepositoryManager RepositoryManager { get; }

        private static readonly MethodInfo GetForecastsInTypedRepositoryMethod = typeof(TimeSeriesForecastDataManager).GetMethod(nameof(GetForecastsInTypedRepositoryAsync), BindingFlags.NonPublic | BindingFlags.Instance);

        public static TimeSeriesForecastDataManager Default => DefaultInstance.Value;

        public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            var result = new List<TimeSeriesForecastDataSamples<TValue>>();
            foreach (TimeSeriesBase<TValue> series in timeSeries ?? Array.Empty<TimeSeriesBase<TValue>>())
            {
                var samples = new List<DataSample<TValue>>();
                if (RepositoryManager != null)
                {
                    samples.AddRange(await RepositoryManager.GetRepository(series).GetDataSamplesAsync(dataContainer, series, query, cancellationToken).ConfigureAwait(false));
                }
                else if (forecasts.TryGetValue((containerId, series.Id), out var byForecast))
                {
                    lock (byForecast)
                    {
                        if (byForecast.TryGetValue(query.ForecastTime, out var forecastSamples))
                        {
                            samples.AddRange(forecastSamples
                                .Where(p => query.Query.Contains(p.Key))
                                .Select(p => p.Value)
                                .OfType<DataSample<TValue>>()
                                .Where(query.Query.Accepts));
                        }
                    }
                }
                result.Add(new TimeSeriesForecastDataSamples<TValue>(series, new ForecastDataSamples<TValue>(new Forecast(query.ForecastTime), samples)));
            }
            return result;
        }

        public async Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            var result = new List<SavedTimeSeriesForecastDataSamples<TValue>>();
            foreach (TimeSeriesForecastDataSamples<TValue> item in timeSeriesForecastDataSamples ?? Array.Empty<TimeSeriesForecastDataSamples<TValue>>())
            {
                if (RepositoryManager != null)
                {
                    IReadOnlyList<SavedDataSample<TValue>> stored = await RepositoryManager.GetRepository((TimeSeriesBase<TValue>)item.TimeSeries)
                        .SaveDataSamplesAsync(dataContainer, item.TimeSeries, new ForecastDataSamples<TValue>(item.Forecast, item.DataSamples.Where(s => s != null)), cancellationToken).ConfigureAwait(false);
                    result.Add(new SavedTimeSeriesForecastDataSamples<TValue>(item.TimeSeries, item.Forecast, stored));
                    continue;
                }
                var byForecast = forecasts.GetOrAdd((containerId, item.TimeSeries.Id), _ => new SortedDictionary<DateTime, SortedDictionary<DateTime, DataSample>>());
                var saved = new List<SavedDataSample<TValue>>();
                lock (byForecast)
                {
                    if (!byForecast.TryGetValue(item.Forecast.Time, out var forecastSamples))
                    {
                        forecastSamples = new SortedDictionary<DateTime, DataSample>();
                        byForecast[item.Forecast.Time] = forecastSamples;
                    }
                    foreach (DataSample<TValue> sample in item.DataSamples.Where(s => s != null))
                    {
                        forecastSamples.TryGetValue(sample.Time, out DataSample previous);
                        forecastSamples[sample.Time] = sample;
                        saved.Add(new SavedDataSample<TValue>(sample, previous as DataSample<TValue>));
                    }
                }
                result.Add(new SavedTimeSeriesForecastDataSamples<TValue>(item.TimeSeries, item.Forecast, saved));
            }
            return new SavedForecastDataSamplesResult<TValue>(result);
        }

        public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            int containerId = InMemoryTimeSeriesStore.ContainerId(dataContainer);
            var result = new List<TimeSeriesForecasts>();
            foreach (TimeSeriesBase series in timeSeries ?? Array.Empty<TimeSeriesBase>())
            {
                var times = new List<Forecast>();
                if (RepositoryManager != null)
                {
                    times.AddRange(await ((Task<IReadOnlyList<Forecast>>)GetForecastsInTypedRepositoryMethod.MakeGenericMethod(series.ValueType)
                        .Invoke(this, new object[] { series, query, dataContainer, cancellationToken })).ConfigureAwait(false));
                }
                else if (forecasts.TryGetValue((containerId, series.Id), out var byForecast))
                {
                    lock (byForecast)
                    {
                        times.AddRange(byForecast.Keys.Where(t => t >= query.StartTime && t <= query.EndTime).Select(t => new Forecast(t)));
                    }
                }
                result.Add(new TimeSeriesForecasts(series, times));
            }
            return result;
        }

        /// <summary>The forecasts of the series in the repository of its value type.</summary>
        private async Task<IReadOnlyList<Forecast>> GetForecastsInTypedRepositoryAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
            => await RepositoryManager.GetRepository(timeSeries).GetForecastsAsync(dataContainer, timeSeries, query, cancellationToken).ConfigureAwait(false);
    }
}
