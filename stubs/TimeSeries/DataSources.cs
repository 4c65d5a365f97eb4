// Stand-in for the Em2s application's time-series data sources (Lordetro.Em2s.Application.TimeSeries):
// what a chart, table or report asks for (an interval or an instant of a series), the context of the
// request, and the formatted samples handed back with the series' information.
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.TimeSeries
{
    /// <summary>Which samples a query reads: the observed ones and / or forecasts.</summary>
    [Flags]
    public enum DataSamplesType
    {
        None = 0,
        Actual = 1,
        Forecasted = 2,
        BestAvailable = 4,
        Observed = Actual,
        ObservedAndPreciseForecast = Actual | Forecasted,
        ObservedAndBestAvailable = Actual | Forecasted | BestAvailable,
    }

    /// <summary>Which samples of the query result are kept, by validity.</summary>
    public enum DataSampleStatusFilterType
    {
        All = 0,
        MissingOrValid = 1,
        Valid = 2,
        Invalid = 3,
    }

    /// <summary>The context of a data source request: services, the time of the request, snapshot mode.</summary>
    public partial interface IDataSourceContext : System.IServiceProvider
    {
        /// <summary>The (UTC) time the data is requested at (now, or the time the user looks at).</summary>
        DateTime Time { get; }

        /// <summary>True when the data must be read as it was known at <see cref="Time"/>.</summary>
        bool IsSnapshotTime { get; }

        /// <summary>The hierarchy node the request is made from (null when none).</summary>
        Guid? CurrentHierarchyNodeId { get; }
    }

    /// <summary>A request made from a node of a hierarchy.</summary>
    public partial interface IDataSourceInHierarchyContext : IDataSourceContext
    {
    }

    public partial class DataSourceContext : IDataSourceInHierarchyContext
    {
        private readonly System.IServiceProvider serviceProvider;

        public DataSourceContext(System.IServiceProvider serviceProvider, DateTime time, Guid? currentHierarchyNodeId = null)
        {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            Time = time;
            CurrentHierarchyNodeId = currentHierarchyNodeId;
        }

        public DateTime Time { get; set; }

        public bool IsSnapshotTime { get; set; }

        public Guid? CurrentHierarchyNodeId { get; set; }

        public object GetService(Type serviceType) => serviceProvider.GetService(serviceType);
    }

    /// <summary>Asks a data source for the samples between two times.</summary>
    public partial class DataSourceIntervalQuery
    {
        public DataSourceIntervalQuery()
        {
        }

        public DataSourceIntervalQuery(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>Lets the source thin out long signals (keeping their shape).</summary>
        public bool EnableDataSimplification { get; set; }

        public DataSamplesType DataSamplesType { get; set; } = DataSamplesType.Observed;
    }

    /// <summary>Asks a data source for the sample at the context's time.</summary>
    public partial class DataSourceInstantQuery
    {
        public DataSamplesType DataSamplesType { get; set; } = DataSamplesType.Observed;
    }

    /// <summary>The unit a series is shown in.</summary>
    [DataContract]
    public partial class DisplayUnitInformation
    {
        public static readonly DisplayUnitInformation Empty = new DisplayUnitInformation();

        public DisplayUnitInformation()
        {
        }

        public DisplayUnitInformation(Quantity quantity)
        {
            QuantityName = quantity?.Name;
            Symbol = quantity?.DisplayedSymbol;
            UnitName = (quantity?.DisplayConfiguration?.DisplayUnit ?? quantity?.Unit)?.Name;
        }

        [DataMember]
        public string QuantityName { get; set; }

        [DataMember]
        public string UnitName { get; set; }

        [DataMember]
        public string Symbol { get; set; }
    }

    /// <summary>What a client is told about a series along with its samples.</summary>
    [DataContract]
    public partial class TimeSeriesInformation
    {
        public TimeSeriesInformation()
        {
        }

        public TimeSeriesInformation(ITimeSeries timeSeries)
        {
            if (timeSeries == null)
            {
                throw new ArgumentNullException(nameof(timeSeries));
            }
            Id = timeSeries.Id;
            Name = timeSeries.Name;
            Description = (timeSeries as EntityBase)?.Description;
            DisplayUnit = timeSeries.Quantity != null ? new DisplayUnitInformation(timeSeries.Quantity) : DisplayUnitInformation.Empty;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>Where the series sits in a hierarchy (node names joined by " > ").</summary>
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public DisplayUnitInformation DisplayUnit { get; set; } = DisplayUnitInformation.Empty;

        /// <summary>True when users cannot edit the samples through this source.</summary>
        [DataMember]
        public bool IsReadonly { get; set; }
    }

    /// <summary>The formatted samples of a series over an interval.</summary>
    public partial class DoubleDataSamplesRange
    {
        public DoubleDataSamplesRange(TimeSeriesInformation timeSeriesInformation, IEnumerable<FormattedDataSample<double>> data)
        {
            TimeSeriesInformation = timeSeriesInformation;
            Data = (data ?? Enumerable.Empty<FormattedDataSample<double>>()).Where(d => d != null).ToArray();
        }

        public TimeSeriesInformation TimeSeriesInformation { get; }

        public FormattedDataSample<double>[] Data { get; }
    }

    /// <summary>The formatted sample of a series at an instant.</summary>
    public partial class DoubleDataSampleInstant
    {
        public DoubleDataSampleInstant(TimeSeriesInformation timeSeriesInformation, FormattedDataSample<double> data)
        {
            TimeSeriesInformation = timeSeriesInformation;
            Data = data;
        }

        public TimeSeriesInformation TimeSeriesInformation { get; }

        public FormattedDataSample<double> Data { get; }
    }

    /// <summary>Base of the data sources (what charts, tables and reports read their data from).</summary>
    [DataContract]
    public abstract partial class DataSource
    {
        /// <summary>The name shown for the source's data.</summary>
        [DataMember(EmitDefaultValue = false)]
        public string DisplayName { get; set; }
    }

    /// <summary>A source of double samples.</summary>
    [DataContract]
    public abstract partial class ScalarDataSource : DataSource
    {
        public abstract Task<DoubleDataSamplesRange> GetDataAsync(IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default);

        /// <summary>The last sample at or before the context's time, taken from the interval data of the previous day.</summary>
        public virtual async Task<DoubleDataSampleInstant> GetDataAsync(IDataSourceContext context, DataSourceInstantQuery query, CancellationToken cancellationToken = default)
        {
            var range = await GetDataAsync(context, new DataSourceIntervalQuery(context.Time.AddDays(-1), context.Time) { DataSamplesType = query?.DataSamplesType ?? DataSamplesType.Observed }, cancellationToken).ConfigureAwait(false);
            FormattedDataSample<double> last = range.Data.Where(d => d.Time <= context.Time && !d.IsMissing).OrderBy(d => d.Time).LastOrDefault();
            return new DoubleDataSampleInstant(range.TimeSeriesInformation, last);
        }
    }

    /// <summary>The samples of one scalar series of the running configuration.</summary>
    [DataContract]
    public partial class ScalarTimeSeriesDataSource : ScalarDataSource
    {
        public ScalarTimeSeriesDataSource()
        {
        }

        public ScalarTimeSeriesDataSource(ScalarTimeSeries timeSeries)
        {
            TimeSeriesId = timeSeries?.Id ?? Guid.Empty;
            ExportDisplayName = timeSeries?.Name;
        }

        /// <summary>The name given to the series in exports.</summary>
        [DataMember(EmitDefaultValue = false)]
        public string ExportDisplayName { get; set; }

        /// <summary>When set with <see cref="Aggregation"/>, samples are aggregated over periods of this length.</summary>
        [DataMember(EmitDefaultValue = false)]
        public TimeSpan AggregationPeriod { get; set; }

        /// <summary>
        /// The aggregation over <see cref="AggregationPeriod"/>, given by an enum value whose name says the function
        /// (None, Sum, Min / Minimum, Max / Maximum, Avg / Average, First, Last / LastValue, Integral); null for none.
        /// </summary>
        public Enum Aggregation
        {
            get => aggregation;
            set
            {
                aggregation = value;
                AggregationName = value?.ToString();
            }
        }

        private Enum aggregation;

        /// <summary>The name of <see cref="Aggregation"/> (what is persisted).</summary>
        [DataMember(EmitDefaultValue = false)]
        public string AggregationName { get; set; }

        private DataSamplesAggregation AggregationFunction => (AggregationName ?? string.Empty).ToUpperInvariant() switch
        {
            "SUM" or "INCREMENTALSUM" => DataSamplesAggregation.Sum,
            "INTEGRAL" => DataSamplesAggregation.Integral,
            "MIN" or "MINIMUM" => DataSamplesAggregation.Minimum,
            "MAX" or "MAXIMUM" => DataSamplesAggregation.Maximum,
            "AVG" or "AVERAGE" or "MEAN" or "WEIGHTEDMEAN" => DataSamplesAggregation.Average,
            "FIRST" => DataSamplesAggregation.First,
            "LAST" or "LASTVALUE" => DataSamplesAggregation.Last,
            _ => DataSamplesAggregation.None,
        };

        /// <summary>The values are multiplied by this scale then shifted by <see cref="DataOffset"/>.</summary>
        [DataMember]
        public double DataScale { get; set; } = 1d;

        [DataMember]
        public double DataOffset { get; set; }

        /// <summary>Repeats the last value up to the context's time.</summary>
        [DataMember(EmitDefaultValue = false)]
        public bool ExtendLastValue { get; set; }

        protected ScalarTimeSeries GetTimeSeries(IDataSourceContext context)
        {
            var entityStore = context.GetService<IEntityStore>();
            return entityStore?.OfType<ScalarTimeSeries>().FirstOrDefault(t => t.Id == TimeSeriesId);
        }

        public override async Task<DoubleDataSamplesRange> GetDataAsync(IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
        {
            ScalarTimeSeries timeSeries = GetTimeSeries(context)
                ?? throw new InvalidOperationException($"The time series {TimeSeriesId} of the data source is not in the configuration.");
            var seriesQuery = new TimeSeriesDataSamplesIntervalQuery(query.StartTime.ToUniversalTime(), query.EndTime.ToUniversalTime(), context.Time)
            {
                DataType = query.DataSamplesType,
                IsSnapshotTime = context.IsSnapshotTime,
            };
            IReadOnlyList<DataSample<double>> samples = await timeSeries.GetDataSamplesAsync(seriesQuery, cancellationToken).ConfigureAwait(false);
            if (AggregationFunction != DataSamplesAggregation.None && AggregationPeriod > TimeSpan.Zero)
            {
                samples = DataSamplesAggregator.Aggregate(samples, query.StartTime.ToUniversalTime(), query.EndTime.ToUniversalTime(), AggregationPeriod, AggregationFunction);
            }
            if (DataScale != 1d || DataOffset != 0d)
            {
                samples = samples.Select(s => s.IsMissing ? s : new DataSampleBuilder<double>(s).WithValue(s.Value * DataScale + DataOffset).Build()).ToList();
            }
            DataSample<double> last = samples.LastOrDefault(s => !s.IsMissing);
            if (ExtendLastValue && last != null && context.Time > last.Time)
            {
                samples = samples.Append(new DataSampleBuilder<double>(last).WithTime(context.Time).Build()).ToList();
            }
            var converter = context.GetService<IFormattedDataSampleConverter>() ?? new FormattedDataSampleConverter();
            return new DoubleDataSamplesRange(new TimeSeriesInformation(timeSeries), samples.Select(s => converter.GetFormattedDataSample(timeSeries, s)));
        }
    }

    /// <summary>How samples are aggregated over a period.</summary>
    public enum DataSamplesAggregation
    {
        None = 0,
        Average = 1,
        Sum = 2,
        Minimum = 3,
        Maximum = 4,
        First = 5,
        Last = 6,
        /// <summary>Time integral over the period (value x seconds, each value held until the next sample).</summary>
        Integral = 7,
    }

    public static partial class DataSamplesAggregator
    {
        /// <summary>One sample per period [start + k * period, start + (k + 1) * period) from the valid samples in it.</summary>
        public static IReadOnlyList<DataSample<double>> Aggregate(IEnumerable<DataSample<double>> samples, DateTime startTime, DateTime endTime, TimeSpan period, DataSamplesAggregation aggregation)
        {
            List<DataSample<double>> present = samples.Where(s => s != null && !s.IsMissing).OrderBy(s => s.Time).ToList();
            var result = new List<DataSample<double>>();
            for (DateTime start = startTime; start < endTime; start += period)
            {
                DateTime end = start + period;
                List<DataSample<double>> inPeriod = present.Where(s => s.Time >= start && s.Time < end).ToList();
                if (inPeriod.Count == 0)
                {
                    result.Add(DataSample<double>.CreateMissing(start));
                    continue;
                }
                List<double> values = inPeriod.Select(s => s.Value).ToList();
                double value = aggregation switch
                {
                    DataSamplesAggregation.Integral => inPeriod.Select((s, i) => s.Value * ((i + 1 < inPeriod.Count ? inPeriod[i + 1].Time : end) - s.Time).TotalSeconds).Sum(),
                    DataSamplesAggregation.Sum => values.Sum(),
                    DataSamplesAggregation.Minimum => values.Min(),
                    DataSamplesAggregation.Maximum => values.Max(),
                    DataSamplesAggregation.First => values[0],
                    DataSamplesAggregation.Last => values[values.Count - 1],
                    _ => values.Average(),
                };
                result.Add(new DataSampleBuilder<double>(start, value)
                {
                    IsValid = inPeriod.All(s => s.IsValid),
                    Quality = new DefaultDataSampleQualityMethod().Compute(inPeriod),
                    Status = DataSampleStatus.FromPriority(inPeriod.Min(s => s.Status.Priority)),
                }.Build());
            }
            return result;
        }
    }

    /// <summary>Lets users edit the samples of a scalar data source (when the source says it is editable).</summary>
    public abstract partial class ScalarDataSourceDataEditHandler<TDataSource>
        where TDataSource : ScalarDataSource
    {
        protected abstract Task<DoubleDataSamplesRange> GetDataAsync(TDataSource dataSource, IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default);

        protected abstract Task<TimeSeriesBase<double>> GetTimeSeriesAsync(TDataSource dataSource, CancellationToken cancellationToken = default);

        protected abstract Task<bool> IsEditableAsync(TDataSource dataSource, CancellationToken cancellationToken = default);

        public Task<DoubleDataSamplesRange> ReadAsync(TDataSource dataSource, IDataSourceContext context, DataSourceIntervalQuery query, CancellationToken cancellationToken = default)
            => GetDataAsync(dataSource, context, query, cancellationToken);

        /// <summary>Saves user samples (status User) into the source's series; fails when the source is not editable.</summary>
        public async Task<IReadOnlyList<SavedDataSample<double>>> SaveAsync(TDataSource dataSource, IEnumerable<DataSample<double>> dataSamples, CancellationToken cancellationToken = default)
        {
            if (!await IsEditableAsync(dataSource, cancellationToken).ConfigureAwait(false))
            {
                throw new InvalidOperationException("The samples of this data source cannot be edited.");
            }
            TimeSeriesBase<double> timeSeries = await GetTimeSeriesAsync(dataSource, cancellationToken).ConfigureAwait(false);
            List<DataSample<double>> userSamples = dataSamples.Select(s => new DataSampleBuilder<double>(s).WithStatus(DataSampleStatus.User).WithUpdatedTime(DateTime.UtcNow).Build()).ToList();
            return await timeSeries.SaveDataSamplesAsync(userSamples, cancellationToken).ConfigureAwait(false);
        }
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    using Lordetro.Em2s.Application.TimeSeries;

    /// <summary>An interval query as data sources make it: observed and / or forecast data, neighbouring values.</summary>
    public partial class TimeSeriesDataSamplesIntervalQuery : IntervalTimeSeriesQuery
    {
        public TimeSeriesDataSamplesIntervalQuery(DateTime startTime, DateTime endTime, DateTime queryTime)
            : base(startTime, endTime)
        {
            QueryTime = queryTime;
        }

        /// <summary>The time the data is asked at: forecasts made up to it are used.</summary>
        public DateTime QueryTime { get; set; }

        public DataSamplesType DataType { get; set; } = DataSamplesType.Observed;

        public bool IncludePreviousValue { get; set; }

        public bool IncludeNextValue { get; set; }

        public DataSampleStatusFilterType Status { get; set; }

        public TimeSpan TimeShift { get; set; }

        /// <summary>Reads the data as known at <see cref="QueryTime"/>.</summary>
        public bool IsSnapshotTime
        {
            get => SnapshotTime.HasValue;
            set => SnapshotTime = value ? QueryTime : null;
        }
    }

    /// <summary>An instant query as data sources make it.</summary>
    public partial class TimeSeriesDataSampleInstantQuery : InstantTimeSeriesQuery
    {
        public TimeSeriesDataSampleInstantQuery(DateTime time)
            : base(time)
        {
        }

        public DataSamplesType DataType { get; set; } = DataSamplesType.Observed;

        public DataSampleStatusFilterType Status { get; set; }

        public bool IsSnapshotQuery
        {
            get => SnapshotTime.HasValue;
            set => SnapshotTime = value ? Time : null;
        }
    }
}

namespace FendaVia.Em2s
{
    public static partial class TimeServiceExtensions
    {
        public static DateTime ConvertTimeToLocal(ITimeService timeService, DateTime utcTime) => timeService.ConvertTimeToLocal(utcTime);

        public static DateTime ConvertTimeToUtc(ITimeService timeService, DateTime localTime) => timeService.ConvertTimeToUtc(localTime);
    }
}
