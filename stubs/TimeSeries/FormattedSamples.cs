// Stand-in for the Em2s platform's formatted samples and time intervals: a sample with its value written
// for users (in the display unit of its quantity), the converter that formats samples, and the intervals
// of time used by queries, events and reports.
using System.Globalization;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A sample with its value formatted for display (number, then number and unit symbol).</summary>
    [DataContract(Name = "FormattedDataSampleOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class FormattedDataSample<T> : DataSample<T>
    {
        public FormattedDataSample(DateTime time, T value, string formattedValue)
            : this(time, value, formattedValue, formattedValue)
        {
        }

        public FormattedDataSample(DateTime time, T value, string formattedValue, string displayValue)
            : base(time, value)
        {
            FormattedValue = formattedValue;
            DisplayValue = displayValue;
        }

        /// <summary>Formats an existing sample (keeping its status, validity, quality and tags).</summary>
        public FormattedDataSample(DataSample<T> sample, string formattedValue, string displayValue)
            : base(sample.Time, sample.ValueOrDefault, sample.IsMissing, sample.IsValid, sample.Status, sample.Quality, sample.UpdatedTime, sample.Tags)
        {
            FormattedValue = formattedValue;
            DisplayValue = displayValue;
        }

        private FormattedDataSample(DateTime time)
            : base(time, default, true, true, DataSampleStatus.Raw, DataSampleQuality.Missing, DateTime.UtcNow, null)
        {
            FormattedValue = string.Empty;
            DisplayValue = string.Empty;
        }

        /// <summary>The value written in the display unit, without symbol.</summary>
        [DataMember]
        public string FormattedValue { get; private set; }

        /// <summary>The formatted value followed by the unit symbol.</summary>
        [DataMember]
        public string DisplayValue { get; private set; }

        public static FormattedDataSample<T> CreateFormattedMissing(DateTime time) => new FormattedDataSample<T>(time);
    }

    /// <summary>Formats samples for display.</summary>
    public partial interface IFormattedDataSampleConverter
    {
        FormattedDataSample<double> GetFormattedDataSample(ITimeSeries timeSeries, DataSample<double> dataSample);

        FormattedDataSample<double> GetFormattedDataSample(Quantity quantity, DataSample<double> dataSample);
    }

    /// <summary>
    /// Converts the value to the display unit of the quantity, writes it with 2 decimals in the current UI culture
    /// (or by its value name), and adds the unit symbol.
    /// </summary>
    public partial class FormattedDataSampleConverter : IFormattedDataSampleConverter
    {
        public int DecimalPlaces { get; set; } = 2;

        public FormattedDataSample<double> GetFormattedDataSample(ITimeSeries timeSeries, DataSample<double> dataSample)
            => GetFormattedDataSample(timeSeries?.Quantity, dataSample);

        public FormattedDataSample<double> GetFormattedDataSample(Quantity quantity, DataSample<double> dataSample)
        {
            if (dataSample == null)
            {
                return null;
            }
            if (dataSample.IsMissing)
            {
                return FormattedDataSample<double>.CreateFormattedMissing(dataSample.Time);
            }
            double value = dataSample.Value;
            ValueName valueName = quantity?.ValueNames.FirstOrDefault(v => v.Value == value);
            if (valueName != null)
            {
                return new FormattedDataSample<double>(dataSample, valueName.Name, valueName.Name);
            }
            Unit displayUnit = quantity?.DisplayConfiguration?.DisplayUnit;
            if (displayUnit != null && quantity.Unit != null)
            {
                value = quantity.Unit.ConvertTo(value, displayUnit);
            }
            string formatted = value.ToString("N" + DecimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture);
            string symbol = quantity?.DisplayedSymbol;
            string display = string.IsNullOrWhiteSpace(symbol) ? formatted : formatted + " " + symbol;
            var converted = new DataSampleBuilder<double>(dataSample).WithValue(value).Build();
            return new FormattedDataSample<double>(converted, formatted, display);
        }
    }
}

namespace FendaVia.Em2s
{
    /// <summary>An interval of time whose start and end may be open (null).</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class IntervalTime : IEquatable<IntervalTime>
    {
        public IntervalTime(DateTime? start, DateTime? end)
        {
            if (start.HasValue && end.HasValue && end.Value < start.Value)
            {
                throw new ArgumentException($"The end of an interval ({end:o}) cannot be before its start ({start:o}).", nameof(end));
            }
            Start = start;
            End = end;
        }

        [DataMember]
        public DateTime? Start { get; private set; }

        [DataMember]
        public DateTime? End { get; private set; }

        public bool IsFinite => Start.HasValue && End.HasValue;

        /// <summary>The length of the interval; <see cref="TimeSpan.MaxValue"/> when it is open.</summary>
        public TimeSpan Duration => IsFinite ? End.Value - Start.Value : TimeSpan.MaxValue;

        public bool Contains(DateTime time) => (!Start.HasValue || time >= Start.Value) && (!End.HasValue || time <= End.Value);

        public bool OverlapsWith(IntervalTime other)
        {
            if (other == null)
            {
                return false;
            }
            bool startsBeforeOtherEnds = !Start.HasValue || !other.End.HasValue || Start.Value <= other.End.Value;
            bool endsAfterOtherStarts = !End.HasValue || !other.Start.HasValue || End.Value >= other.Start.Value;
            return startsBeforeOtherEnds && endsAfterOtherStarts;
        }

        public IntervalTime ToUniversalTime() => new IntervalTime(Start?.ToUniversalTime(), End?.ToUniversalTime());

        public bool Equals(IntervalTime other) => other is not null && other.Start == Start && other.End == End;

        public override bool Equals(object obj) => Equals(obj as IntervalTime);

        public override int GetHashCode() => HashCode.Combine(Start, End);

        public override string ToString() => $"[{Start?.ToString("o") ?? "-inf"}, {End?.ToString("o") ?? "+inf"}]";
    }

    /// <summary>An interval of time with a start and an end.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class FiniteIntervalTime : IEquatable<FiniteIntervalTime>
    {
        public FiniteIntervalTime(DateTime start, DateTime end)
        {
            if (end < start)
            {
                throw new ArgumentException($"The end of an interval ({end:o}) cannot be before its start ({start:o}).", nameof(end));
            }
            Start = start;
            End = end;
        }

        [DataMember]
        public DateTime Start { get; private set; }

        [DataMember]
        public DateTime End { get; private set; }

        public TimeSpan Duration => End - Start;

        public bool Contains(DateTime time) => time >= Start && time <= End;

        public bool OverlapsWith(FiniteIntervalTime other) => other != null && Start <= other.End && End >= other.Start;

        public FiniteIntervalTime ToUniversalTime() => new FiniteIntervalTime(Start.ToUniversalTime(), End.ToUniversalTime());

        public static implicit operator IntervalTime(FiniteIntervalTime interval) => interval == null ? null : new IntervalTime(interval.Start, interval.End);

        public bool Equals(FiniteIntervalTime other) => other is not null && other.Start == Start && other.End == End;

        public override bool Equals(object obj) => Equals(obj as FiniteIntervalTime);

        public override int GetHashCode() => HashCode.Combine(Start, End);

        public override string ToString() => $"[{Start:o}, {End:o}]";
    }
}
