// Stand-in for the Em2s platform's time-series data samples (FendaVia.Em2s.TimeSeries): a value at a
// UTC time with its status, quality, validity and tags.
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>The common view of a data sample, whatever its value type.</summary>
    public partial interface IDataSample
    {
        DateTime Time { get; }

        object Value { get; }

        bool IsMissing { get; }

        bool IsValid { get; }

        DataSampleStatus Status { get; }

        DataSampleQuality Quality { get; }

        DateTime UpdatedTime { get; }
    }

    /// <summary>The quality of a sample value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public enum DataSampleQuality
    {
        [EnumMember] NotEvaluated = 0,
        [EnumMember] Good = 1,
        [EnumMember] Certain = 2,
        [EnumMember] Normal = 3,
        [EnumMember] Raw = 4,
        [EnumMember] Measured = 5,
        [EnumMember] Computed = 6,
        [EnumMember] Reconstructed = 7,
        [EnumMember] Suspect = 8,
        [EnumMember] Degraded = 9,
        [EnumMember] Missing = 10,
    }

    internal static class TimeSeriesXmlNamespaces
    {
        public const string Em2s = "http://schemas.fendavia.com/em2s/1.0.0";
    }

    /// <summary>The origin of a sample (raw, estimated, reconstructed, user); a lower priority wins.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public sealed partial class DataSampleStatus : IEquatable<DataSampleStatus>
    {
        public static readonly DataSampleStatus User = new DataSampleStatus("User", 0);
        public static readonly DataSampleStatus Reconstructed = new DataSampleStatus("Reconstructed", 1);
        public static readonly DataSampleStatus Raw = new DataSampleStatus("Raw", 2);
        public static readonly DataSampleStatus Estimated = new DataSampleStatus("Estimated", 3);

        private static readonly DataSampleStatus[] All = { User, Reconstructed, Raw, Estimated };

        private DataSampleStatus(string name, int priority)
        {
            Name = name;
            Priority = priority;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public int Priority { get; private set; }

        public static IReadOnlyList<DataSampleStatus> Values => All;

        public static DataSampleStatus FromPriority(int priority)
        {
            return All.FirstOrDefault(s => s.Priority == priority)
                ?? throw new ArgumentOutOfRangeException(nameof(priority), priority, "Unknown data sample status priority.");
        }

        public static DataSampleStatus FromName(string name)
        {
            return All.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentOutOfRangeException(nameof(name), name, "Unknown data sample status.");
        }

        public bool Equals(DataSampleStatus other) => other is not null && other.Priority == Priority;

        public override bool Equals(object obj) => Equals(obj as DataSampleStatus);

        public override int GetHashCode() => Priority;

        public override string ToString() => Name;

        public static bool operator ==(DataSampleStatus left, DataSampleStatus right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(DataSampleStatus left, DataSampleStatus right) => !(left == right);
    }

    /// <summary>The status of a sample as carried by messages.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public enum DataSampleStatusInfo
    {
        [EnumMember] Raw = 0,
        [EnumMember] User = 1,
        [EnumMember] Reconstructed = 2,
        [EnumMember] Estimated = 3,
    }

    /// <summary>A tag put on a sample: a name and an optional value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public sealed partial class DataSampleTag : IEquatable<DataSampleTag>, IComparable<DataSampleTag>, IComparable
    {
        public DataSampleTag(string name, string value = null)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Value { get; private set; }

        public static DataSampleTag Create(string name, string value = null) => new DataSampleTag(name, value);

        public int CompareTo(DataSampleTag other)
        {
            if (other is null)
            {
                return 1;
            }
            int result = string.CompareOrdinal(Name, other.Name);
            return result != 0 ? result : string.CompareOrdinal(Value, other.Value);
        }

        public int CompareTo(object obj) => CompareTo(obj as DataSampleTag);

        public bool Equals(DataSampleTag other) => other is not null && Name == other.Name && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as DataSampleTag);

        public override int GetHashCode() => HashCode.Combine(Name, Value);

        public override string ToString() => Value == null ? Name : Name + "=" + Value;
    }

    /// <summary>The tags of a sample.</summary>
    public sealed partial class DataSampleTagCollection : IReadOnlyList<DataSampleTag>
    {
        private readonly IReadOnlyList<DataSampleTag> tags;

        public DataSampleTagCollection(IReadOnlyList<DataSampleTag> tags)
        {
            this.tags = tags ?? Array.Empty<DataSampleTag>();
        }

        public int Count => tags.Count;

        public DataSampleTag this[int index] => tags[index];

        /// <summary>True when a tag of that name is present.</summary>
        public bool Contains(string name) => tags.Any(t => t.Name == name);

        public bool Contains(DataSampleTag tag) => tags.Contains(tag);

        /// <summary>The value of the tag of that name (null when absent or without value).</summary>
        public string GetValue(string name) => tags.FirstOrDefault(t => t.Name == name)?.Value;

        public IEnumerator<DataSampleTag> GetEnumerator() => tags.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Non generic base of the data samples.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class DataSample : IDataSample
    {
        protected DataSample()
        {
        }

        protected DataSample(DateTime time, bool isMissing, bool isValid, DataSampleStatus status, DataSampleQuality quality, DateTime updatedTime, IEnumerable<DataSampleTag> tags)
        {
            Time = time;
            IsMissing = isMissing;
            IsValid = isValid;
            Status = status ?? DataSampleStatus.Raw;
            Quality = quality;
            UpdatedTime = updatedTime;
            tagList = tags?.Distinct().ToList() ?? new List<DataSampleTag>();
        }

        [DataMember(Name = "Tags")]
        private List<DataSampleTag> tagList = new List<DataSampleTag>();

        [DataMember]
        public DateTime Time { get; private set; }

        [DataMember]
        public bool IsMissing { get; private set; }

        [DataMember]
        public bool IsValid { get; private set; } = true;

        [DataMember]
        public DataSampleStatus Status { get; private set; } = DataSampleStatus.Raw;

        [DataMember]
        public DataSampleQuality Quality { get; private set; }

        [DataMember]
        public DateTime UpdatedTime { get; private set; }

        public DataSampleTagCollection Tags => new DataSampleTagCollection(tagList ??= new List<DataSampleTag>());

        /// <summary>True for a sample kept in the history but not used (ignored) by computations.</summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsIgnored { get; private set; }

        public bool HasTag(string name) => Tags.Any(t => t.Name == name);

        object IDataSample.Value => UntypedValue;

        protected abstract object UntypedValue { get; }
    }

    /// <summary>A sample of a time series: a value of type <typeparamref name="T"/> at a UTC time.</summary>
    [DataContract(Name = "DataSampleOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class DataSample<T> : DataSample
    {
        [DataMember(Name = "Value")]
        private T value;

        public DataSample(DateTime time, T value)
            : this(time, value, DataSampleStatus.Raw)
        {
        }

        public DataSample(DateTime time, T value, DataSampleStatus status)
            : this(time, value, false, true, status, DataSampleQuality.NotEvaluated, DateTime.UtcNow, null)
        {
        }

        public DataSample(DateTime time, T value, bool isValid)
            : this(time, value, false, isValid, DataSampleStatus.Raw, DataSampleQuality.NotEvaluated, DateTime.UtcNow, null)
        {
        }

        protected internal DataSample(DateTime time, T value, bool isMissing, bool isValid, DataSampleStatus status, DataSampleQuality quality, DateTime updatedTime, IEnumerable<DataSampleTag> tags)
            : base(time, isMissing, isValid, status, quality, updatedTime, tags)
        {
            this.value = isMissing ? default : value;
        }

        /// <summary>The value; the default of <typeparamref name="T"/> on a missing sample (the module reads it unchecked, e.g.
        /// the aggregate of a period without data).</summary>
        public T Value => value;

        /// <summary>The value, or the default of <typeparamref name="T"/> when the sample is missing.</summary>
        public T ValueOrDefault => IsMissing ? default : value;

        protected override object UntypedValue => IsMissing ? null : value;

        public static DataSample<T> CreateMissing(DateTime time)
            => new DataSample<T>(time, default, true, true, DataSampleStatus.Raw, DataSampleQuality.Missing, DateTime.UtcNow, null);

        /// <summary>The last version of this sample saved with each status (filled when the query asks for it).</summary>
        public DataSampleRecordsByStatus<T> RecordByStatus
        {
            get => recordByStatus ??= new DataSampleRecordsByStatus<T>(new Dictionary<DataSampleStatus, DataSample<T>>());
            internal set => recordByStatus = value;
        }

        [IgnoreDataMember]
        private DataSampleRecordsByStatus<T> recordByStatus;

        public static DataSample<T> CreateMissing(DateTime time, DataSampleStatus status)
            => new DataSample<T>(time, default, true, true, status, DataSampleQuality.Missing, DateTime.UtcNow, null);

        public override string ToString() => IsMissing ? $"{Time:o} missing ({Status})" : $"{Time:o} {value} ({Status}{(IsValid ? string.Empty : ", invalid")})";
    }

    /// <summary>Builds a <see cref="DataSample{T}"/> from parts or from another sample.</summary>
    public partial class DataSampleBuilder<T>
    {
        private readonly List<DataSampleTag> tags = new List<DataSampleTag>();

        public DataSampleBuilder(DateTime time, T value)
        {
            Time = time;
            Value = value;
        }

        public DataSampleBuilder(DataSample<T> dataSample)
        {
            if (dataSample == null)
            {
                throw new ArgumentNullException(nameof(dataSample));
            }
            Time = dataSample.Time;
            Value = dataSample.ValueOrDefault;
            IsMissing = dataSample.IsMissing;
            IsValid = dataSample.IsValid;
            Status = dataSample.Status;
            Quality = dataSample.Quality;
            UpdatedTime = dataSample.UpdatedTime;
            tags.AddRange(dataSample.Tags);
        }

        private DataSampleBuilder(DateTime time)
        {
            Time = time;
            IsMissing = true;
            Quality = DataSampleQuality.Missing;
        }

        public DateTime Time { get; set; }

        public T Value { get; set; }

        public bool IsMissing { get; set; }

        public bool IsValid { get; set; } = true;

        public DataSampleStatus Status { get; set; } = DataSampleStatus.Raw;

        public DataSampleQuality Quality { get; set; }

        public DateTime UpdatedTime { get; set; } = DateTime.UtcNow;

        public IReadOnlyList<DataSampleTag> Tags => tags;

        public static DataSampleBuilder<T> CreateMissing(DateTime time) => new DataSampleBuilder<T>(time);

        public DataSampleBuilder<T> WithTime(DateTime time)
        {
            Time = time;
            return this;
        }

        public DataSampleBuilder<T> WithValue(T value)
        {
            Value = value;
            IsMissing = false;
            if (Quality == DataSampleQuality.Missing)
            {
                Quality = DataSampleQuality.NotEvaluated;
            }
            return this;
        }

        public DataSampleBuilder<T> WithStatus(DataSampleStatus status)
        {
            Status = status;
            return this;
        }

        public DataSampleBuilder<T> WithQuality(DataSampleQuality quality)
        {
            Quality = quality;
            return this;
        }

        public DataSampleBuilder<T> WithValidity(bool isValid)
        {
            IsValid = isValid;
            return this;
        }

        public DataSampleBuilder<T> WithUpdatedTime(DateTime updatedTime)
        {
            UpdatedTime = updatedTime;
            return this;
        }

        public DataSampleBuilder<T> WithMissing()
        {
            IsMissing = true;
            Value = default;
            return this;
        }

        public DataSampleBuilder<T> WithTag(string name) => WithTag(new DataSampleTag(name));

        public DataSampleBuilder<T> WithTag(string name, string value) => WithTag(new DataSampleTag(name, value));

        public DataSampleBuilder<T> WithTag(DataSampleTag tag)
        {
            tags.RemoveAll(t => t.Name == tag.Name);
            tags.Add(tag);
            return this;
        }

        public DataSampleBuilder<T> WithoutTag(string name)
        {
            tags.RemoveAll(t => t.Name == name);
            return this;
        }

        public DataSample<T> Build()
            => new DataSample<T>(Time, Value, IsMissing, IsValid, Status, Quality, UpdatedTime, tags);

        public static implicit operator DataSample<T>(DataSampleBuilder<T> builder) => builder?.Build();
    }

    /// <summary>A version of a sample kept in its history.</summary>
    public partial class DataSampleRecord<T>
    {
        public DataSampleRecord(DataSample<T> dataSample)
        {
            DataSample = dataSample;
        }

        public DataSample<T> DataSample { get; }

        /// <summary>A builder initialised with this version.</summary>
        public DataSampleBuilder<T> Create() => new DataSampleBuilder<T>(DataSample);
    }

    /// <summary>The versions of a sample by status.</summary>
    public partial class DataSampleRecordsByStatus<T>
    {
        private readonly IReadOnlyDictionary<DataSampleStatus, DataSample<T>> records;

        public DataSampleRecordsByStatus(IReadOnlyDictionary<DataSampleStatus, DataSample<T>> records)
        {
            this.records = records ?? new Dictionary<DataSampleStatus, DataSample<T>>();
        }

        public bool Contains(DataSampleStatus status) => status != null && records.ContainsKey(status);

        public DataSampleRecord<T> this[DataSampleStatus status] => new DataSampleRecord<T>(records[status]);

        public IEnumerable<DataSampleStatus> Statuses => records.Keys;
    }

    /// <summary>Helpers on data samples.</summary>
    public static partial class DataSampleHelper
    {
        public static DataSample<T> CreateRaw<T>(this DateTime time, T value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Certain)
            => new DataSampleBuilder<T>(time, value) { IsValid = isValid, Status = DataSampleStatus.Raw, Quality = quality }.Build();

        public static DataSample<T> CreateUser<T>(this DateTime time, T value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Certain)
            => new DataSampleBuilder<T>(time, value) { IsValid = isValid, Status = DataSampleStatus.User, Quality = quality }.Build();

        public static DataSample<T> CreateMissing<T>(this DateTime time) => DataSample<T>.CreateMissing(time);

        public static bool IsNotMissing(this IDataSample sample) => sample != null && !sample.IsMissing;

        public static bool IsValidAndNotMissing(this IDataSample sample) => sample != null && !sample.IsMissing && sample.IsValid;

        public static bool IsInvalidOrMissing(this IDataSample sample) => sample == null || sample.IsMissing || !sample.IsValid;

        /// <summary>True for a present sample that is invalid.</summary>
        public static bool IsInvalid(this IDataSample sample) => sample != null && !sample.IsMissing && !sample.IsValid;

        /// <summary>
        /// Thins a long signal to about <paramref name="maximumCount"/> samples keeping its shape: the interval is cut in
        /// buckets and each keeps its first, minimum and maximum samples (one when they differ by no more than
        /// <paramref name="tolerance"/> times the value range); missing and invalid samples are kept.
        /// </summary>
        public static DataSample<double>[] SimplifyDataSample(DateTime startTime, DateTime endTime, DataSample<double>[] dataSamples, int maximumCount, double tolerance)
        {
            if (dataSamples == null || dataSamples.Length <= maximumCount || maximumCount < 3 || endTime <= startTime)
            {
                return dataSamples;
            }
            List<DataSample<double>> present = dataSamples.Where(d => d != null && !d.IsMissing && d.IsValid).ToList();
            double range = present.Count == 0 ? 0 : present.Max(d => d.Value) - present.Min(d => d.Value);
            int buckets = Math.Max(1, maximumCount / 3);
            long bucketTicks = Math.Max(1, (endTime - startTime).Ticks / buckets);
            var kept = new HashSet<DataSample<double>>(dataSamples.Where(d => d != null && (d.IsMissing || !d.IsValid)));
            foreach (var bucket in present.GroupBy(d => Math.Max(0, (d.Time - startTime).Ticks) / bucketTicks))
            {
                List<DataSample<double>> items = bucket.OrderBy(d => d.Time).ToList();
                DataSample<double> min = items.OrderBy(d => d.Value).First();
                DataSample<double> max = items.OrderBy(d => d.Value).Last();
                kept.Add(items[0]);
                kept.Add(min);
                if (max.Value - min.Value > tolerance * range)
                {
                    kept.Add(max);
                }
            }
            if (present.Count > 0)
            {
                kept.Add(present[present.Count - 1]);
            }
            return kept.OrderBy(d => d.Time).ToArray();
        }
    }
}

namespace Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries
{
    /// <summary>The validity of a sample as shown to users.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public enum DataSampleValidityStatus
    {
        [EnumMember] Valid = 0,
        [EnumMember] Invalid = 1,
        [EnumMember] ValidUser = 2,
        [EnumMember] InvalidUser = 3,
        [EnumMember] ValidReconstructed = 4,
        [EnumMember] Empty = 5,
    }
}
