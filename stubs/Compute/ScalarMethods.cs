// Stand-in for the Em2s platform's scalar gap fillers and aggregation / conversion compute methods
// (FendaVia.Em2s.TimeSeries): gap fillers replace the missing samples a series returns; aggregations reduce
// an input over periods or sliding windows; the table conversion maps an input through a curve.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Replaces the missing samples of a read by reconstructed ones.</summary>
    [DataContract(Name = "GapFillerBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class GapFillerBase<T>
    {
        /// <summary>Gaps longer than this (between the surrounding present samples) are left missing; null: no limit.</summary>
        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? MaximumGapDuration { get; set; }

        /// <summary>The samples with each missing one replaced when the filler can (status Reconstructed).</summary>
        public IReadOnlyList<DataSample<T>> Fill(IReadOnlyList<DataSample<T>> dataSamples)
        {
            if (dataSamples == null || !dataSamples.Any(s => s != null && s.IsMissing))
            {
                return dataSamples;
            }
            var ordered = dataSamples.Where(s => s != null).OrderBy(s => s.Time).ToList();
            var result = new List<DataSample<T>>(ordered.Count);
            for (int i = 0; i < ordered.Count; i++)
            {
                DataSample<T> sample = ordered[i];
                if (!sample.IsMissing)
                {
                    result.Add(sample);
                    continue;
                }
                DataSample<T> previous = ordered.Take(i).LastOrDefault(s => !s.IsMissing);
                DataSample<T> next = ordered.Skip(i + 1).FirstOrDefault(s => !s.IsMissing);
                if (MaximumGapDuration.HasValue && (previous == null || next == null || next.Time - previous.Time > MaximumGapDuration.Value) && NeedsNeighbours)
                {
                    result.Add(sample);
                    continue;
                }
                DataSample<T> filled = FillSample(sample.Time, previous, next);
                result.Add(filled == null
                    ? sample
                    : new DataSampleBuilder<T>(filled).WithStatus(DataSampleStatus.Reconstructed).WithQuality(DataSampleQuality.Reconstructed).WithUpdatedTime(DateTime.UtcNow).Build());
            }
            return result;
        }

        /// <summary>False for fillers that do not use the samples around the gap (the gap length does not matter then).</summary>
        protected virtual bool NeedsNeighbours => true;

        /// <summary>The sample at <paramref name="time"/> from the present samples around it; null when it cannot be filled.</summary>
        protected abstract DataSample<T> FillSample(DateTime time, DataSample<T> previous, DataSample<T> next);
    }

    /// <summary>Fills a gap with a constant value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarDefaultValueGapFiller : GapFillerBase<double>
    {
        [DataMember]
        public double DefaultValue { get; set; }

        protected override bool NeedsNeighbours => false;

        protected override DataSample<double> FillSample(DateTime time, DataSample<double> previous, DataSample<double> next)
            => new DataSample<double>(time, DefaultValue);
    }

    /// <summary>Fills a gap with the previous present value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarForwardStepGapFiller : GapFillerBase<double>
    {
        protected override DataSample<double> FillSample(DateTime time, DataSample<double> previous, DataSample<double> next)
            => previous == null ? null : new DataSampleBuilder<double>(previous).WithTime(time).Build();
    }

    /// <summary>Fills a gap with the next present value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarBackwardStepGapFiller : GapFillerBase<double>
    {
        protected override DataSample<double> FillSample(DateTime time, DataSample<double> previous, DataSample<double> next)
            => next == null ? null : new DataSampleBuilder<double>(next).WithTime(time).Build();
    }

    /// <summary>Fills a gap by linear interpolation between the present values around it.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarLinearInterpolationGapFiller : GapFillerBase<double>
    {
        protected override DataSample<double> FillSample(DateTime time, DataSample<double> previous, DataSample<double> next)
        {
            if (previous == null || next == null)
            {
                return null;
            }
            double ratio = (time - previous.Time).TotalSeconds / (next.Time - previous.Time).TotalSeconds;
            return new DataSampleBuilder<double>(time, previous.Value + (next.Value - previous.Value) * ratio)
            {
                IsValid = previous.IsValid && next.IsValid,
            }.Build();
        }
    }

    public abstract partial class TimeSeriesBase<TValue>
    {
        /// <summary>Fills the missing samples this series returns (null: none).</summary>
        [DataMember(EmitDefaultValue = false)]
        public GapFillerBase<TValue> GapFiller { get; set; }
    }

    /// <summary>How the samples of a period or window are reduced.</summary>
    public enum ScalarAggregationFunction
    {
        Average = 0,
        Sum = 1,
        Minimum = 2,
        Maximum = 3,
        First = 4,
        Last = 5,
        Count = 6,
        /// <summary>Time integral (value x seconds, or hours, see <see cref="ComputationOptions"/>), each value held until the next sample.</summary>
        Integral = 7,
    }

    internal static class ScalarAggregationHelper
    {
        /// <summary>Seconds per unit of time of the integrals: 1, or 3600 unless the options say seconds.</summary>
        public static double IntegralUnitSeconds(FendaVia.Em2s.IServiceProvider serviceProvider)
        {
            var options = serviceProvider?.TryGetService(typeof(Microsoft.Extensions.Options.IOptions<ComputationOptions>)) as Microsoft.Extensions.Options.IOptions<ComputationOptions>;
            return options == null || options.Value.IntegralComputationInSeconds ? 1d : 3600d;
        }

        public static DataSample<double> Aggregate(DateTime time, DateTime end, IReadOnlyList<DataSample<double>> samples, ScalarAggregationFunction function, IDataSampleQualityMethod qualityMethod, double integralUnitSeconds = 1d)
        {
            List<DataSample<double>> present = samples.Where(s => s != null && !s.IsMissing).OrderBy(s => s.Time).ToList();
            if (present.Count == 0)
            {
                return DataSample<double>.CreateMissing(time);
            }
            double value;
            switch (function)
            {
                case ScalarAggregationFunction.Sum: value = present.Sum(s => s.Value); break;
                case ScalarAggregationFunction.Minimum: value = present.Min(s => s.Value); break;
                case ScalarAggregationFunction.Maximum: value = present.Max(s => s.Value); break;
                case ScalarAggregationFunction.First: value = present[0].Value; break;
                case ScalarAggregationFunction.Last: value = present[present.Count - 1].Value; break;
                case ScalarAggregationFunction.Count: value = present.Count; break;
                case ScalarAggregationFunction.Integral:
                    value = 0;
                    for (int i = 0; i < present.Count; i++)
                    {
                        DateTime from = present[i].Time < time ? time : present[i].Time;
                        DateTime to = i + 1 < present.Count ? present[i + 1].Time : end;
                        if (to > from)
                        {
                            value += present[i].Value * (to - from).TotalSeconds / integralUnitSeconds;
                        }
                    }
                    break;
                default: value = present.Average(s => s.Value); break;
            }
            return new DataSampleBuilder<double>(time, value)
            {
                IsValid = present.All(s => s.IsValid),
                Quality = qualityMethod.Compute(present),
                Status = DataSampleStatus.FromPriority(present.Max(s => s.Status.Priority)),
            }.Build();
        }
    }

    /// <summary>One sample per period: the input's samples of the period reduced by <see cref="Function"/>.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarAggregation : PeriodicComputeMethodBase<double>
    {
        [DataMember(Name = "InputTimeSeries")]
        private EntityReference<ScalarTimeSeries> inputReference = new EntityReference<ScalarTimeSeries>();

        public ScalarTimeSeries InputTimeSeries
        {
            get => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance;
            set => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance = value;
        }

        [DataMember]
        public TimeSpan Period { get; set; } = TimeSpan.FromHours(1);

        [DataMember]
        public ScalarAggregationFunction Function { get; set; }

        [DataMember]
        public bool InLocalTime { get; set; } = true;

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            var period = configuration.SetupPeriod(Period);
            if (InLocalTime)
            {
                period.InLocalTime(configuration.ServiceProvider?.TryGetService(typeof(ITimeService)) as ITimeService);
            }
            configuration.SetupInputWindow(InputTimeSeries == null ? Array.Empty<TimeSeriesBase>() : new TimeSeriesBase[] { InputTimeSeries })
                .TakeAfter(Period - TimeSpan.FromSeconds(1))
                .IncludeBeginningDataSample();
        }

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
        {
            DateTime end = time + Period;
            var samples = dataSamples.Get(InputTimeSeries)
                .Where(s => Function == ScalarAggregationFunction.Integral ? s.Time < end : s.Time >= time && s.Time < end)
                .ToList();
            if (Function != ScalarAggregationFunction.Integral)
            {
                samples = samples.Where(s => s.Time >= time).ToList();
            }
            return ScalarAggregationHelper.Aggregate(time, end, samples, Function, DataSampleQualityMethod, ScalarAggregationHelper.IntegralUnitSeconds(context?.ServiceProvider));
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            if (InputTimeSeries != null)
            {
                dependencies.RegisterInputs(InputTimeSeries);
            }
        }
    }

    /// <summary>At each input sample, the input's samples of the preceding <see cref="TimeSpan"/> reduced by <see cref="Function"/>.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarTimeSpanAggregation : InstantComputeMethodBase<double>
    {
        [DataMember(Name = "InputTimeSeries")]
        private EntityReference<ScalarTimeSeries> inputReference = new EntityReference<ScalarTimeSeries>();

        public ScalarTimeSeries InputTimeSeries
        {
            get => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance;
            set => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance = value;
        }

        /// <summary>The length of the window ending at each time.</summary>
        [DataMember]
        public TimeSpan TimeSpan { get; set; } = TimeSpan.FromHours(1);

        [DataMember]
        public ScalarAggregationFunction Function { get; set; }

        public override TimeSpan InputLookBack => TimeSpan;

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            DateTime start = time - TimeSpan;
            var samples = dataSamples.Get(InputTimeSeries).Where(s => s.Time > start && s.Time <= time).ToList();
            var result = ScalarAggregationHelper.Aggregate(start, time, samples, Function, DataSampleQualityMethod, ScalarAggregationHelper.IntegralUnitSeconds(context?.ServiceProvider));
            return result.IsMissing ? DataSample<double>.CreateMissing(time) : new DataSampleBuilder<double>(result).WithTime(time).Build();
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            if (InputTimeSeries != null)
            {
                dependencies.RegisterInputs(InputTimeSeries);
            }
        }
    }

    /// <summary>A point of a conversion table.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarTableConversionPoint
    {
        [DataMember]
        public double Input { get; set; }

        [DataMember]
        public double Output { get; set; }
    }

    /// <summary>Maps the input through a table of points (linear between points; missing outside the table).</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarTableConversion : InstantComputeMethodBase<double>
    {
        [DataMember(Name = "InputTimeSeries")]
        private EntityReference<ScalarTimeSeries> inputReference = new EntityReference<ScalarTimeSeries>();

        [DataMember(Name = "Points")]
        private Collection<ScalarTableConversionPoint> points = new Collection<ScalarTableConversionPoint>();

        public ScalarTimeSeries InputTimeSeries
        {
            get => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance;
            set => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance = value;
        }

        public Collection<ScalarTableConversionPoint> Points => points ??= new Collection<ScalarTableConversionPoint>();

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            DataSample<double> input = dataSamples.Get(InputTimeSeries, time);
            List<ScalarTableConversionPoint> table = Points.OrderBy(p => p.Input).ToList();
            if (input.IsMissing || table.Count == 0 || input.Value < table[0].Input || input.Value > table[table.Count - 1].Input)
            {
                return DataSample<double>.CreateMissing(time);
            }
            double x = input.Value;
            double y = table[0].Output;
            for (int i = 1; i < table.Count; i++)
            {
                if (x <= table[i].Input)
                {
                    ScalarTableConversionPoint a = table[i - 1];
                    ScalarTableConversionPoint b = table[i];
                    y = b.Input == a.Input ? b.Output : a.Output + (b.Output - a.Output) * (x - a.Input) / (b.Input - a.Input);
                    break;
                }
            }
            return new DataSampleBuilder<double>(time, y) { IsValid = input.IsValid, Quality = input.Quality, Status = input.Status }.Build();
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            if (InputTimeSeries != null)
            {
                dependencies.RegisterInputs(InputTimeSeries);
            }
        }
    }
}
