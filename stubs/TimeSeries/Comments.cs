// Stand-in for the Em2s platform's sample comments and small time-series value types
// (FendaVia.Em2s.TimeSeries): comments users write on samples (kept in memory per data container and
// series), time / value pairs, resampling options, observed + forecast samples of a series, and the
// "scalar samples saved" internal event.
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A comment on the samples of a series at a time.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class DataSamplesComment
    {
        public DataSamplesComment(string message, string author = null, DateTime? updatedDateTime = null)
        {
            Message = message;
            Author = author;
            UpdatedDateTime = updatedDateTime ?? DateTime.UtcNow;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Author { get; set; }

        [DataMember]
        public DateTime UpdatedDateTime { get; set; }
    }

    /// <summary>The comments at one sample time.</summary>
    public partial class DataSamplesCommentTime
    {
        public DataSamplesCommentTime(DateTime time, IEnumerable<DataSamplesComment> comments)
        {
            Time = time;
            Comments = comments.ToList();
        }

        public DateTime Time { get; }

        public IReadOnlyList<DataSamplesComment> Comments { get; }
    }

    /// <summary>The comments of a series, by time.</summary>
    public partial class DataSamplesComments
    {
        public DataSamplesComments(ITimeSeries timeSeries, IEnumerable<DataSamplesCommentTime> times)
        {
            TimeSeries = timeSeries;
            Times = times.OrderBy(t => t.Time).ToList();
        }

        public ITimeSeries TimeSeries { get; }

        public IReadOnlyList<DataSamplesCommentTime> Times { get; }
    }

    public partial class DataSamplesCommentCriteria
    {
        public DataSamplesCommentCriteria(IntervalTime interval)
        {
            Interval = interval ?? new IntervalTime(null, null);
        }

        public IntervalTime Interval { get; }
    }

    public partial interface IDataSamplesCommentManager
    {
        Task<DataSamplesComments> FindAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DataSamplesCommentCriteria criteria, CancellationToken cancellationToken = default);

        Task AddAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime time, DataSamplesComment comment, CancellationToken cancellationToken = default);
    }

    /// <summary>Keeps the comments in memory per data container, series and time.</summary>
    public partial class DataSamplesCommentManager : IDataSamplesCommentManager
    {
        private readonly ConcurrentDictionary<(int Container, Guid Series), SortedDictionary<DateTime, List<DataSamplesComment>>> comments
            = new ConcurrentDictionary<(int, Guid), SortedDictionary<DateTime, List<DataSamplesComment>>>();

        public Task<DataSamplesComments> FindAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DataSamplesCommentCriteria criteria, CancellationToken cancellationToken = default)
        {
            var times = new List<DataSamplesCommentTime>();
            if (comments.TryGetValue((InMemoryTimeSeriesStore.ContainerId(dataContainer), timeSeries.Id), out var byTime))
            {
                lock (byTime)
                {
                    times.AddRange(byTime.Where(p => criteria?.Interval.Contains(p.Key) ?? true).Select(p => new DataSamplesCommentTime(p.Key, p.Value.ToList())));
                }
            }
            return Task.FromResult(new DataSamplesComments(timeSeries, times));
        }

        public Task AddAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime time, DataSamplesComment comment, CancellationToken cancellationToken = default)
        {
            var byTime = comments.GetOrAdd((InMemoryTimeSeriesStore.ContainerId(dataContainer), timeSeries.Id), _ => new SortedDictionary<DateTime, List<DataSamplesComment>>());
            lock (byTime)
            {
                if (!byTime.TryGetValue(time, out var list))
                {
                    list = new List<DataSamplesComment>();
                    byTime[time] = list;
                }
                list.Add(comment);
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>A value at a time.</summary>
    [DataContract(Name = "TimeValueOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class TimeValue<T>
    {
        public TimeValue(DateTime time, T value)
        {
            Time = time;
            Value = value;
        }

        [DataMember]
        public DateTime Time { get; private set; }

        [DataMember]
        public T Value { get; private set; }

        public static TimeValue<T> Create(DateTime time, T value) => new TimeValue<T>(time, value);

        /// <summary>True when there is no value (null, or NaN for a double).</summary>
        public bool IsEmpty => Value == null || (Value is double d && double.IsNaN(d));

        public override string ToString() => $"{Time:o} {Value}";
    }

    /// <summary>How samples of several series are resampled on common times.</summary>
    public partial class DataSampleResamplingOptions
    {
        /// <summary>Samples before this time are not used.</summary>
        public DateTime StartTime { get; set; }

        /// <summary>Adds times every <see cref="PeriodicAddition"/> from <see cref="StartTime"/>.</summary>
        public bool AddPeriodicAddition { get; set; }

        public TimeSpan PeriodicAddition { get; set; }
    }

    /// <summary>The observed samples of a series with a forecast that follows them.</summary>
    public partial class TimeSeriesObservedAndForecastDataSamples<T>
    {
        public TimeSeriesObservedAndForecastDataSamples(ITimeSeries<T> timeSeries, IEnumerable<DataSample<T>> observedDataSamples, ForecastDataSamples<T> forecastDataSamples)
        {
            TimeSeries = timeSeries;
            ObservedDataSamples = (observedDataSamples ?? Enumerable.Empty<DataSample<T>>()).ToList();
            ForecastDataSamples = forecastDataSamples;
        }

        public ITimeSeries<T> TimeSeries { get; }

        public IReadOnlyList<DataSample<T>> ObservedDataSamples { get; }

        /// <summary>The forecast (null when there is none).</summary>
        public ForecastDataSamples<T> ForecastDataSamples { get; }
    }

    /// <summary>The samples saved for one series (in an event).</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class SavedTimeSeriesDataSamplesInfo
    {
        public SavedTimeSeriesDataSamplesInfo(Guid timeSeriesId, IEnumerable<DateTime> times)
        {
            TimeSeriesId = timeSeriesId;
            Times = times.ToList();
        }

        [DataMember]
        public Guid TimeSeriesId { get; private set; }

        [DataMember]
        public IReadOnlyList<DateTime> Times { get; private set; }
    }

    /// <summary>Published on the internal bus after scalar samples were saved.</summary>
    public partial interface IScalarTimeSeriesDataSamplesSaved : IInternalEvent
    {
        IReadOnlyList<SavedTimeSeriesDataSamplesInfo> SavedDataSamples { get; }

        TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; }
    }

    public partial class ScalarTimeSeriesDataSamplesSaved : IScalarTimeSeriesDataSamplesSaved
    {
        public ScalarTimeSeriesDataSamplesSaved(IEnumerable<SavedTimeSeriesDataSamplesInfo> savedDataSamples, TimeSeriesDataContainerInfo dataContainerInfo)
        {
            SavedDataSamples = savedDataSamples.ToList();
            TimeSeriesDataContainerInfo = dataContainerInfo;
        }

        public IReadOnlyList<SavedTimeSeriesDataSamplesInfo> SavedDataSamples { get; }

        public TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; }
    }
}
