// Stand-in for the Em2s platform's time-series reports (FendaVia.Em2s.Reporting and
// FendaVia.Em2s.Reporting.TimeSeries): a report made of groups of series, how each series is shown
// (original samples, or aggregated by recurring period), and the data provider a module gives to read them.
using FendaVia.Em2s.Reporting.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Reporting
{
    /// <summary>A report and what generates its content.</summary>
    public partial class Report
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public ReportGenerator Generator { get; set; }
    }

    /// <summary>Base of what generates a report's content.</summary>
    public abstract partial class ReportGenerator
    {
    }
}

namespace FendaVia.Em2s.Reporting.TimeSeries
{
    /// <summary>What a report shows of a series.</summary>
    public partial interface IReportTimeSeries
    {
        string Name { get; }

        string Description { get; }

        string Mnemonic { get; }

        string Path { get; }

        string Quantity { get; }

        string Source { get; }

        string Unit { get; }

        Guid? DisplayUnitId { get; }

        ReportTimeSeriesEntity Entity { get; }
    }

    /// <summary>The entity (series) a report line stands for.</summary>
    public sealed record ReportTimeSeriesEntity(string Mnemonic, string Name, string FullName, string TypeName);

    /// <summary>A series of a report, as configured: which series, in which unit and how it is shown.</summary>
    public partial class ReportTimeSeries : IReportTimeSeries
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Mnemonic { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;

        public string Quantity { get; set; } = string.Empty;

        public string Source { get; set; } = string.Empty;

        public string Unit { get; set; } = string.Empty;

        public Guid? DisplayUnitId { get; set; }

        public ReportTimeSeriesEntity Entity { get; set; }

        public TimeSeriesReportDisplayMode DisplayMode { get; set; } = new OriginalValueTimeSeriesReportDisplayMode();

        /// <summary>Copies what the data provider says of the series.</summary>
        public static ReportTimeSeries From(Guid id, IReportTimeSeries timeSeries, TimeSeriesReportDisplayMode displayMode = null)
        {
            ArgumentNullException.ThrowIfNull(timeSeries);
            return new ReportTimeSeries
            {
                Id = id,
                Name = timeSeries.Name ?? string.Empty,
                Description = timeSeries.Description ?? string.Empty,
                Mnemonic = timeSeries.Mnemonic ?? string.Empty,
                Path = timeSeries.Path ?? string.Empty,
                Quantity = timeSeries.Quantity ?? string.Empty,
                Source = timeSeries.Source ?? string.Empty,
                Unit = timeSeries.Unit ?? string.Empty,
                DisplayUnitId = timeSeries.DisplayUnitId,
                Entity = timeSeries.Entity,
                DisplayMode = displayMode ?? new OriginalValueTimeSeriesReportDisplayMode(),
            };
        }
    }

    /// <summary>How a series is shown in a report.</summary>
    public abstract partial class TimeSeriesReportDisplayMode
    {
    }

    /// <summary>The samples as they are.</summary>
    public partial class OriginalValueTimeSeriesReportDisplayMode : TimeSeriesReportDisplayMode
    {
    }

    /// <summary>One sample per period, aggregated by a method.</summary>
    public partial class AggregatedTimeSeriesReportDisplayMode : TimeSeriesReportDisplayMode
    {
        /// <summary>The periods the samples are aggregated over.</summary>
        public RecurringPeriod Period { get; set; }

        public AggregationMethod Method { get; set; }
    }

    /// <summary>Samples resampled at a fixed step.</summary>
    public partial class ResampledTimeSeriesReportDisplayMode : TimeSeriesReportDisplayMode
    {
        public TimeSpan Step { get; set; }
    }

    /// <summary>How the samples of a period are aggregated.</summary>
    public abstract partial class AggregationMethod
    {
    }

    public partial class AverageAggregationMethod : AggregationMethod
    {
    }

    public partial class IntegrationAggregationMethod : AggregationMethod
    {
    }

    public partial class MaximumAggregationMethod : AggregationMethod
    {
    }

    public partial class MinimumAggregationMethod : AggregationMethod
    {
    }

    public partial class SumAggregationMethod : AggregationMethod
    {
    }

    /// <summary>The value of a report sample, or missing.</summary>
    public readonly struct ReportTimeSeriesDataSampleValue<T>
    {
        public ReportTimeSeriesDataSampleValue(T value)
        {
            Value = value;
            IsMissing = false;
        }

        private ReportTimeSeriesDataSampleValue(bool isMissing)
        {
            Value = default;
            IsMissing = isMissing;
        }

        public static ReportTimeSeriesDataSampleValue<T> Missing { get; } = new ReportTimeSeriesDataSampleValue<T>(true);

        public T Value { get; }

        public bool IsMissing { get; }

        public override string ToString() => IsMissing ? "---" : Convert.ToString(Value, System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>A sample as a report shows it.</summary>
    public sealed class ReportTimeSeriesDataSample<T>
    {
        public ReportTimeSeriesDataSample(DateTime time, ReportTimeSeriesDataSampleValue<T> value, bool isValid, ReportTimeSeriesDataSampleValue<T> originalValue, DataSampleQuality quality, string comment)
        {
            Time = time;
            Value = value;
            IsValid = isValid;
            OriginalValue = originalValue;
            Quality = quality;
            Comment = comment ?? string.Empty;
        }

        public DateTime Time { get; }

        public ReportTimeSeriesDataSampleValue<T> Value { get; }

        public bool IsValid { get; }

        public ReportTimeSeriesDataSampleValue<T> OriginalValue { get; }

        public DataSampleQuality Quality { get; }

        public string Comment { get; }
    }

    /// <summary>Asks the data provider for the samples of a report series over an interval.</summary>
    public sealed class TimeSeriesReportDataCriteria
    {
        public TimeSeriesReportDataCriteria(ReportTimeSeries timeSeries, IntervalTime intervalTime)
        {
            TimeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            IntervalTime = intervalTime ?? throw new ArgumentNullException(nameof(intervalTime));
        }

        public ReportTimeSeries TimeSeries { get; }

        public IntervalTime IntervalTime { get; }
    }

    /// <summary>Gives the series of reports and their samples (a module registers its own).</summary>
    public partial interface ITimeSeriesReportDataProvider
    {
        Task<IReadOnlyList<ReportTimeSeriesDataSample<double>>> GetDataSamplesAsync(TimeSeriesReportDataCriteria criteria, CancellationToken cancellationToken = default);

        IReportTimeSeries GetTimeSeries(Guid id, Guid? displayUnitId = null);
    }

    /// <summary>A group of series of a time-series report.</summary>
    public partial class TimeSeriesReportGroup
    {
        public string Name { get; set; }

        public List<ReportTimeSeries> TimeSeries { get; } = new List<ReportTimeSeries>();
    }

    /// <summary>The samples of one series of a generated report.</summary>
    public sealed record TimeSeriesReportSeriesData(ReportTimeSeries TimeSeries, IReadOnlyList<ReportTimeSeriesDataSample<double>> DataSamples);

    /// <summary>Generates a report of groups of series over an interval.</summary>
    public partial class TimeSeriesReportGenerator : Reporting.ReportGenerator
    {
        public List<TimeSeriesReportGroup> Groups { get; } = new List<TimeSeriesReportGroup>();

        /// <summary>Reads the samples of every series of every group through the data provider the module registered.</summary>
        public async Task<IReadOnlyList<(TimeSeriesReportGroup Group, IReadOnlyList<TimeSeriesReportSeriesData> Series)>> GenerateAsync(System.IServiceProvider services, IntervalTime intervalTime, CancellationToken cancellationToken = default)
        {
            var dataProvider = services.GetRequiredService<ITimeSeriesReportDataProvider>();
            var result = new List<(TimeSeriesReportGroup, IReadOnlyList<TimeSeriesReportSeriesData>)>();
            foreach (var group in Groups)
            {
                var series = new List<TimeSeriesReportSeriesData>();
                foreach (var timeSeries in group.TimeSeries)
                {
                    var samples = await dataProvider.GetDataSamplesAsync(new TimeSeriesReportDataCriteria(timeSeries, intervalTime), cancellationToken).ConfigureAwait(false);
                    series.Add(new TimeSeriesReportSeriesData(timeSeries, samples));
                }
                result.Add((group, series));
            }
            return result;
        }
    }
}
