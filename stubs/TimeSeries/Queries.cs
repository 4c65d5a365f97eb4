// Stand-in for the Em2s platform's time-series queries and deletion criteria (FendaVia.Em2s.TimeSeries):
// what a caller asks the time-series and forecast managers for.
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Filters shared by the instant and interval queries.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class TimeSeriesQueryBase
    {
        /// <summary>When set, only samples of this validity are returned.</summary>
        [DataMember]
        public bool? IsValid { get; set; }

        /// <summary>When set, only missing (true) or present (false) samples are returned.</summary>
        [DataMember]
        public bool? IsMissing { get; set; }

        /// <summary>Returns the samples as they were known at that (arrival) time.</summary>
        [DataMember]
        public DateTime? SnapshotTime { get; set; }

        [DataMember]
        public bool IncludeTags { get; set; } = true;

        [DataMember]
        public bool IncludeRecordByStatus { get; set; }

        /// <summary>True when the sample passes the validity, missing and snapshot filters.</summary>
        public bool Accepts(IDataSample sample)
        {
            if (sample == null)
            {
                return false;
            }
            if (IsValid.HasValue && (sample.IsMissing || sample.IsValid != IsValid.Value))
            {
                return false;
            }
            if (IsMissing.HasValue && sample.IsMissing != IsMissing.Value)
            {
                return false;
            }
            if (SnapshotTime.HasValue && sample.UpdatedTime > SnapshotTime.Value)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>Asks for the sample at a time, or else the last one before it (the first one after it with <see cref="AfterTime"/>).</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class InstantTimeSeriesQuery : TimeSeriesQueryBase
    {
        public InstantTimeSeriesQuery(DateTime time)
        {
            Time = time;
        }

        [DataMember]
        public DateTime Time { get; set; }

        /// <summary>Looks at and after <see cref="Time"/> instead of at and before it.</summary>
        [DataMember]
        public bool AfterTime { get; set; }
    }

    /// <summary>Asks for the samples between two times, both included.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class IntervalTimeSeriesQuery : TimeSeriesQueryBase
    {
        public IntervalTimeSeriesQuery(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public IntervalTimeSeriesQuery(DateTime? startTime, DateTime? endTime)
            : this(startTime ?? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc), endTime ?? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc))
        {
        }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        public bool Contains(DateTime time) => time >= StartTime && time <= EndTime;
    }

    /// <summary>Asks a single series for the samples of one data sample time.</summary>
    public partial class DataSamplesDeletionCriteria
    {
        public DataSamplesDeletionCriteria(DateTime time)
            : this(time, time)
        {
        }

        public DataSamplesDeletionCriteria(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool Matches(DateTime time) => time >= StartTime && time <= EndTime;
    }

    /// <summary>The samples of one series to delete, between two times.</summary>
    public partial class TimeSeriesDataSamplesDeletion
    {
        public TimeSeriesDataSamplesDeletion(ITimeSeries timeSeries, DateTime? startTime = null, DateTime? endTime = null)
        {
            TimeSeries = timeSeries;
            StartTime = startTime;
            EndTime = endTime;
        }

        public ITimeSeries TimeSeries { get; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public bool Matches(DateTime time) => (!StartTime.HasValue || time >= StartTime.Value) && (!EndTime.HasValue || time <= EndTime.Value);
    }

    /// <summary>What to delete from the time-series manager: samples of several series.</summary>
    public partial class TimeSeriesDataSamplesDeletionCriteria
    {
        public TimeSeriesDataSamplesDeletionCriteria()
        {
        }

        public TimeSeriesDataSamplesDeletionCriteria(IEnumerable<TimeSeriesDataSamplesDeletion> timeSeries)
        {
            TimeSeries.AddRange(timeSeries);
        }

        public TimeSeriesDataSamplesDeletionCriteria(IEnumerable<ITimeSeries> timeSeries, DateTime? startTime, DateTime? endTime)
        {
            TimeSeries.AddRange(timeSeries.Select(ts => new TimeSeriesDataSamplesDeletion(ts, startTime, endTime)));
        }

        public List<TimeSeriesDataSamplesDeletion> TimeSeries { get; } = new List<TimeSeriesDataSamplesDeletion>();

        public TimeSeriesDataSamplesDeletionCriteria Add(ITimeSeries timeSeries, DateTime? startTime = null, DateTime? endTime = null)
        {
            TimeSeries.Add(new TimeSeriesDataSamplesDeletion(timeSeries, startTime, endTime));
            return this;
        }
    }

    public partial class TimeSeriesDataSamplesDeletionOptions
    {
        /// <summary>Also deletes the status records (history) of the deleted samples.</summary>
        public bool DeleteStatusRecords { get; set; } = true;
    }

    /// <summary>Deletes the history (status records) of samples, keeping the final samples.</summary>
    public partial class TimeSeriesDataSamplesStatusRecordsDeletionCriteria
    {
        public TimeSeriesDataSamplesStatusRecordsDeletionCriteria()
        {
        }

        public TimeSeriesDataSamplesStatusRecordsDeletionCriteria(IEnumerable<ITimeSeries> timeSeries, DateTime? startTime, DateTime? endTime)
        {
            TimeSeries.AddRange(timeSeries);
            StartTime = startTime;
            EndTime = endTime;
        }

        public List<ITimeSeries> TimeSeries { get; } = new List<ITimeSeries>();

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }
    }

    public partial class TimeSeriesDataSamplesStatusRecordsDeletionOptions
    {
    }

    /// <summary>What a delete removed.</summary>
    public partial class DeletedDataSamplesResult
    {
        public DeletedDataSamplesResult(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>A forecast run of a series: the time the forecast was made from.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class Forecast : IEquatable<Forecast>
    {
        public Forecast(DateTime time)
        {
            Time = time;
        }

        [DataMember]
        public DateTime Time { get; private set; }

        public bool Equals(Forecast other) => other is not null && other.Time == Time;

        public override bool Equals(object obj) => Equals(obj as Forecast);

        public override int GetHashCode() => Time.GetHashCode();

        public override string ToString() => Time.ToString("o");
    }

    /// <summary>Asks for the forecasts (runs) made between two times.</summary>
    public partial class ForecastIntervalQuery
    {
        public ForecastIntervalQuery(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }

    /// <summary>Asks for the samples of the forecast made at <see cref="ForecastTime"/>, over an interval.</summary>
    public partial class TimeSeriesForecastDataIntervalQuery
    {
        public TimeSeriesForecastDataIntervalQuery(DateTime forecastTime, IntervalTimeSeriesQuery query)
        {
            ForecastTime = forecastTime;
            Query = query ?? throw new ArgumentNullException(nameof(query));
        }

        public DateTime ForecastTime { get; set; }

        public IntervalTimeSeriesQuery Query { get; }

        public DateTime StartTime => Query.StartTime;

        public DateTime EndTime => Query.EndTime;
    }
}
