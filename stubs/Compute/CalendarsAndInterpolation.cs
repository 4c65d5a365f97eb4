// Stand-in for the Em2s platform's periodic calendars, source kinds and isohyet interpolation
// (FendaVia.Em2s.TimeSeries): calendars cut time in periods (in local standard time), manual and model
// sources are told apart by marker interfaces, and isohyet methods interpolate point values (rain gauges)
// over a grid.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Samples entered by users.</summary>
    public partial interface IManualDataSource
    {
    }

    /// <summary>Samples produced by a model run.</summary>
    public partial interface IModelDataSource
    {
    }

    /// <summary>Cuts time in consecutive periods.</summary>
    public partial interface IPeriodicCalendar
    {
        /// <summary>The start of the period that contains the time.</summary>
        DateTime GetCurrent(DateTime dateTime);

        /// <summary>The start of the period after the one that contains the time.</summary>
        DateTime GetNext(DateTime dateTime);

        DateTime Add(DateTime dateTime, TimeSpan value);
    }

    /// <summary>
    /// Periods of a fixed length cut in the local standard time (no daylight saving shift) of the time service's
    /// zone, shifted by an offset. Times are UTC.
    /// </summary>
    public partial class LocalStandardTimePeriodicCalendar : IPeriodicCalendar
    {
        public LocalStandardTimePeriodicCalendar(TimeSpan period, TimeSpan offset, ITimeService timeService)
        {
            if (period <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(period));
            }
            Period = period;
            Offset = offset;
            TimeService = timeService ?? throw new ArgumentNullException(nameof(timeService));
        }

        public TimeSpan Period { get; }

        public TimeSpan Offset { get; }

        public ITimeService TimeService { get; }

        private TimeSpan StandardOffset => (TimeService.TimeZone ?? TimeZoneInfo.Utc).BaseUtcOffset;

        public DateTime GetCurrent(DateTime dateTime)
        {
            long standardTicks = (dateTime + StandardOffset - Offset).Ticks;
            var start = new DateTime(standardTicks - standardTicks % Period.Ticks, DateTimeKind.Utc);
            return start - StandardOffset + Offset;
        }

        public DateTime GetNext(DateTime dateTime) => GetCurrent(dateTime) + Period;

        public DateTime Add(DateTime dateTime, TimeSpan value) => DateTime.SpecifyKind(dateTime + value, DateTimeKind.Utc);
    }

    /// <summary>How the samples of an input are reduced over a period.</summary>
    public enum AggregateType
    {
        Sum = 0,
        Average = 1,
        Minimum = 2,
        Maximum = 3,
        Last = 4,
    }

    /// <summary>Gives the values of a grid interpolated from points.</summary>
    public partial interface ISpatialInterpolerFunction
    {
        /// <summary>Values [x, y] of a grid of <paramref name="gridWidth"/> x <paramref name="gridHeight"/> cells over the rectangle.</summary>
        double[,] GetInterpolatedGrid(int gridWidth, int gridHeight, double rectXmin, double rectYmin, double rectXmax, double rectYmax);
    }

    /// <summary>A point input of an isohyet method: a series and where it is.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class IsohyetInputBase
    {
        [DataMember(Name = "TimeSeries")]
        private EntityReference<ScalarTimeSeries> timeSeriesReference = new EntityReference<ScalarTimeSeries>();

        public ScalarTimeSeries TimeSeries
        {
            get => (timeSeriesReference ??= new EntityReference<ScalarTimeSeries>()).Instance;
            set => (timeSeriesReference ??= new EntityReference<ScalarTimeSeries>()).Instance = value;
        }

        [DataMember]
        public Location Location { get; set; } = new Location();
    }

    /// <summary>
    /// A periodic method interpolating, each period, the reduced values of point inputs over a grid of
    /// <see cref="Columns"/> x <see cref="Rows"/> cells covering [XMin, XMax] x [YMin, YMax] (longitude, latitude).
    /// </summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class IsohyetInterpolationBase : PeriodicComputeMethodBase<SpatialField>
    {
        [DataMember(Name = "Inputs")]
        private Collection<IsohyetInputBase> inputs = new Collection<IsohyetInputBase>();

        public Collection<IsohyetInputBase> Inputs => inputs ??= new Collection<IsohyetInputBase>();

        [DataMember]
        public AggregateType AggregateType { get; set; }

        [DataMember]
        public TimeSpan Period { get; set; } = TimeSpan.FromHours(1);

        [DataMember]
        public int Columns { get; set; } = 10;

        [DataMember]
        public int Rows { get; set; } = 10;

        [DataMember]
        public double XMin { get; set; }

        [DataMember]
        public double YMin { get; set; }

        [DataMember]
        public double XMax { get; set; }

        [DataMember]
        public double YMax { get; set; }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            configuration.SetupPeriod(Period);
            configuration.SetupInputWindow(Inputs.Select(i => i.TimeSeries).Where(t => t != null))
                .TakeAfter(Period - TimeSpan.FromSeconds(1));
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(Inputs.Select(i => i.TimeSeries).Where(t => t != null));
        }

        /// <summary>The reduced value of each input that has valid samples in the period, at its location (altitude = value).</summary>
        protected List<Location3D> GetPoint3DValuesFromDataSamples(TimeSeriesInputsDataSamples inputDataSamples, DateTime time)
        {
            var points = new List<Location3D>();
            foreach (IsohyetInputBase input in Inputs.Where(i => i.TimeSeries != null && i.Location != null))
            {
                List<double> values = inputDataSamples.Get(input.TimeSeries)
                    .Where(s => !s.IsMissing && s.IsValid && s.Time >= time && s.Time < time + Period)
                    .Select(s => s.Value)
                    .ToList();
                if (values.Count == 0)
                {
                    continue;
                }
                double value = AggregateType switch
                {
                    AggregateType.Average => values.Average(),
                    AggregateType.Minimum => values.Min(),
                    AggregateType.Maximum => values.Max(),
                    AggregateType.Last => values[values.Count - 1],
                    _ => values.Sum(),
                };
                points.Add(new Location3D(input.Location.Latitude, input.Location.Longitude, value));
            }
            return points;
        }

        /// <summary>The grid the interpolation gives, as the sample of the period.</summary>
        protected DataSample<SpatialField> ComputeInterpolation(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, ISpatialInterpolerFunction interpoler)
        {
            double[,] grid = interpoler.GetInterpolatedGrid(Columns, Rows, XMin, YMin, XMax, YMax);
            var field = new SpatialField(grid.GetLength(0), grid.GetLength(1));
            for (int x = 0; x < field.XLength; x++)
            {
                for (int y = 0; y < field.YLength; y++)
                {
                    double value = grid[x, y];
                    field[x, y] = double.IsNaN(value) || double.IsInfinity(value) ? null : value;
                }
            }
            List<DataSample<double>> used = Inputs.Where(i => i.TimeSeries != null)
                .SelectMany(i => inputDataSamples.Get(i.TimeSeries))
                .Where(s => !s.IsMissing && s.Time >= time && s.Time < time + Period)
                .ToList();
            return new DataSampleBuilder<SpatialField>(time, field)
            {
                IsValid = used.All(s => s.IsValid),
                Quality = used.Count == 0 ? DataSampleQuality.Computed : DataSampleQualityMethod.Compute(used),
            }.Build();
        }
    }
}
