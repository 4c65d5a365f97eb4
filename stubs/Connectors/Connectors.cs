// Stand-in for the Em2s platform's data connectors (FendaVia.Em2s, FendaVia.Em2s.Connectors,
// FendaVia.Em2s.TimeSeries): a connector entity acquires the samples of the series whose source it
// feeds, between two times, saves them, and records when it last acquired and how it went.
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Connectors
{
    /// <summary>How the last acquisitions of a connector went.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public enum ConnectorStatus
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Ok = 1,
        [EnumMember] Warning = 2,
        [EnumMember] Error = 3,
        [EnumMember] Disabled = 4,
    }
}

namespace FendaVia.Em2s.Execution
{
    /// <summary>What a connector acquires in: the running entity store and the application's services.</summary>
    public partial interface IExecutionContext : FendaVia.Em2s.IServiceProvider
    {
        IEntityStore EntityStore { get; }
    }

    public partial class DefaultExecutionContext : IExecutionContext
    {
        private readonly System.IServiceProvider services;

        public DefaultExecutionContext(System.IServiceProvider services, IEntityStore entityStore)
        {
            this.services = services ?? throw new ArgumentNullException(nameof(services));
            EntityStore = entityStore;
        }

        public IEntityStore EntityStore { get; }

        public object TryGetService(Type serviceType) => services.GetService(serviceType);
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A series source fed by a data connector.</summary>
    public partial interface IDataConnectorTimeSeriesSource : ITimeSeriesSource
    {
        DataConnector DataConnector { get; }

        /// <summary>The time of the last sample the source received (null when none).</summary>
        DateTime? TimeOfLastReceivedValue { get; }

        /// <summary>The series the source feeds.</summary>
        TimeSeriesBase TimeSeries => OwnerTimeSeries;
    }
}

namespace FendaVia.Em2s
{
    /// <summary>When the first acquisition of a connector starts (when it has never acquired).</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract partial class DataConnectorFirstAcquisitionStrategy
    {
        public abstract DateTime GetStartTime(DateTime currentTime);
    }

    /// <summary>The first acquisition starts at a fixed time.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class AbsoluteDataConnectorFirstAcquisitionStrategy : DataConnectorFirstAcquisitionStrategy
    {
        [DataMember]
        [ConfigurationPersistable]
        public DateTime StartTime { get; set; }

        public override DateTime GetStartTime(DateTime currentTime) => StartTime;
    }

    /// <summary>The first acquisition starts a duration before the current time.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class RelativeDataConnectorFirstAcquisitionStrategy : DataConnectorFirstAcquisitionStrategy
    {
        [DataMember]
        [ConfigurationPersistable]
        public TimeSpan Duration { get; set; } = TimeSpan.FromDays(1);

        public override DateTime GetStartTime(DateTime currentTime) => currentTime - Duration;
    }

    /// <summary>The options of an acquisition: its interval, the series to acquire, cancellation and progress.</summary>
    public partial class DataConnectorAcquisitionOptions
    {
        public DataConnectorAcquisitionOptions(DateTime? startTime, DateTime endTime, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            StartTime = startTime;
            EndTime = endTime;
            CancellationToken = cancellationToken;
            Progress = progress;
        }

        /// <summary>The start of the acquisition (null: from the beginning the remote system has).</summary>
        public DateTime? StartTime { get; }

        public DateTime EndTime { get; }

        public CancellationToken CancellationToken { get; }

        public IProgress<double> Progress { get; }

        /// <summary>Deletes the samples of the interval before saving the acquired ones.</summary>
        public bool DeletePreviousDataSamples { get; set; }

        public DataConnectorAcquisitionTimeSeriesOptionsCollection TimeSeriesSources { get; } = new DataConnectorAcquisitionTimeSeriesOptionsCollection();
    }

    /// <summary>A series to acquire and its connector source.</summary>
    public partial class DataConnectorAcquisitionTimeSeriesOptions
    {
        public DataConnectorAcquisitionTimeSeriesOptions(TimeSeriesBase timeSeries)
        {
            TimeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            Source = timeSeries.UntypedSource as IDataConnectorTimeSeriesSource
                ?? throw new ArgumentException($"The series '{timeSeries.Name}' is not fed by a data connector.", nameof(timeSeries));
        }

        public TimeSeriesBase TimeSeries { get; }

        public IDataConnectorTimeSeriesSource Source { get; }
    }

    public partial class DataConnectorAcquisitionTimeSeriesOptionsCollection : List<DataConnectorAcquisitionTimeSeriesOptions>
    {
        public DataConnectorAcquisitionTimeSeriesOptions Add(TimeSeriesBase timeSeries)
        {
            var options = new DataConnectorAcquisitionTimeSeriesOptions(timeSeries);
            Add(options);
            return options;
        }
    }

    /// <summary>A series a connector acquired samples for.</summary>
    public partial class DataConnectorAcquiredTimeSeries
    {
        public DataConnectorAcquiredTimeSeries(TimeSeriesBase instance, int dataSampleCount)
        {
            Instance = instance;
            DataSampleCount = dataSampleCount;
        }

        public TimeSeriesBase Instance { get; }

        public int DataSampleCount { get; }
    }

    /// <summary>What an acquisition acquired.</summary>
    public partial class DataConnectorAcquisitionResults
    {
        public DataConnectorAcquisitionResults(IEnumerable<DataConnectorAcquiredTimeSeries> acquiredTimeSeries)
        {
            AcquiredTimeSeries = (acquiredTimeSeries ?? Enumerable.Empty<DataConnectorAcquiredTimeSeries>()).ToList();
        }

        public IReadOnlyList<DataConnectorAcquiredTimeSeries> AcquiredTimeSeries { get; }
    }

    /// <summary>A data connector: acquires the samples of the series it feeds.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract partial class DataConnector : Connector
    {
        [DataMember(EmitDefaultValue = false)]
        [ConfigurationPersistable]
        public DataConnectorFirstAcquisitionStrategy FirstAcquisitionStrategy { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [ConfigurationPersistable]
        public SchedulerConfiguration Scheduler { get; set; }

        /// <summary>The end time of the last successful acquisition (null before the first one).</summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastAcquisitionTime { get; set; }

        public ConnectorStatus Status { get; protected set; }

        /// <summary>The error of the last acquisition, if it failed.</summary>
        public string LastError { get; protected set; }

        /// <summary>Acquires, saves and reports the samples of the options' series.</summary>
        public DataConnectorAcquisitionResults Acquire(IExecutionContext context, DataConnectorAcquisitionOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            var acquired = new List<DataConnectorAcquiredTimeSeries>();
            var errors = new List<Exception>();
            int done = 0;
            foreach (var timeSeriesOptions in options.TimeSeriesSources)
            {
                options.CancellationToken.ThrowIfCancellationRequested();
                try
                {
                    int count = AcquireTimeSeriesAsync(context, timeSeriesOptions, options).GetAwaiter().GetResult();
                    acquired.Add(new DataConnectorAcquiredTimeSeries(timeSeriesOptions.TimeSeries, count));
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    errors.Add(new InvalidOperationException($"Acquisition of '{timeSeriesOptions.TimeSeries.Name}' by '{Name}' failed: {exception.Message}", exception));
                }
                options.Progress?.Report(++done / (double)Math.Max(1, options.TimeSeriesSources.Count));
            }

            if (errors.Count > 0)
            {
                Status = acquired.Count > 0 ? ConnectorStatus.Warning : ConnectorStatus.Error;
                LastError = string.Join(Environment.NewLine, errors.Select(e => e.Message));
                if (acquired.Count == 0)
                {
                    throw new AggregateException(LastError, errors);
                }
            }
            else
            {
                Status = ConnectorStatus.Ok;
                LastError = null;
            }
            LastAcquisitionTime = options.EndTime;
            return new DataConnectorAcquisitionResults(acquired);
        }

        /// <summary>
        /// Acquires and saves the samples of one series; returns how many were saved. A connector that does not
        /// read a remote system by itself (data is pushed to it) saves nothing.
        /// </summary>
        protected virtual Task<int> AcquireTimeSeriesAsync(IExecutionContext context, DataConnectorAcquisitionTimeSeriesOptions timeSeries, DataConnectorAcquisitionOptions options)
        {
            return Task.FromResult(0);
        }

        /// <summary>Saves acquired scalar samples through the series' source (so its validators and user rules judge them),
        /// after deleting the interval's samples when asked.</summary>
        protected static async Task<int> SaveAcquiredDataSamplesAsync(TimeSeriesBase timeSeries, IReadOnlyList<DataSample<double>> dataSamples, DataConnectorAcquisitionOptions options)
        {
            if (timeSeries is not TimeSeriesBase<double> scalar)
            {
                throw new NotSupportedException($"The series '{timeSeries.Name}' does not hold scalar values.");
            }
            if (options.DeletePreviousDataSamples && options.StartTime.HasValue)
            {
                await scalar.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(options.StartTime.Value, options.EndTime), options.CancellationToken).ConfigureAwait(false);
            }
            if (dataSamples.Count == 0)
            {
                return 0;
            }
            var saved = await scalar.Source.SaveDataSamplesAsync(dataSamples, options.CancellationToken).ConfigureAwait(false);
            return saved.Count;
        }
    }
}
