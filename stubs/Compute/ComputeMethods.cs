// Stand-in for the Em2s platform's compute methods (FendaVia.Em2s.TimeSeries): a time series is computed
// by an instant method (one sample per input time) or a periodic method (one sample per period, from
// input windows), configured on the series or written in code.
using System.Runtime.Serialization;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Untyped view of a compute method, for the compute manager.</summary>
    public partial interface IComputeMethod
    {
        TimeSeriesBase OwnerTimeSeries { get; }

        bool IsPeriodic { get; }

        TimeSpan InputLookBack { get; }

        void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies);
    }

    /// <summary>Computes the quality of a sample from the samples it was computed from.</summary>
    public partial interface IDataSampleQualityMethod
    {
        DataSampleQuality Compute<TValue>(IEnumerable<DataSample<TValue>> dataSamples);
    }

    /// <summary>The worst quality of the non missing samples; Missing when there are none.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class DefaultDataSampleQualityMethod : IDataSampleQualityMethod
    {
        public DataSampleQuality Compute<TValue>(IEnumerable<DataSample<TValue>> dataSamples)
        {
            List<DataSample<TValue>> present = (dataSamples ?? Enumerable.Empty<DataSample<TValue>>()).Where(d => d != null && !d.IsMissing).ToList();
            if (present.Count == 0)
            {
                return DataSampleQuality.Missing;
            }
            return present.Select(d => d.Quality).OrderByDescending(DataSampleQualityExtensions.Severity).First();
        }
    }

    public static partial class DataSampleQualityExtensions
    {
        /// <summary>How bad a quality is: 0 for the best ones.</summary>
        public static int Severity(this DataSampleQuality quality) => quality switch
        {
            DataSampleQuality.Good or DataSampleQuality.Certain or DataSampleQuality.Normal or DataSampleQuality.Measured or DataSampleQuality.Raw => 0,
            DataSampleQuality.NotEvaluated or DataSampleQuality.Computed => 1,
            DataSampleQuality.Reconstructed => 2,
            DataSampleQuality.Degraded => 3,
            DataSampleQuality.Suspect => 4,
            DataSampleQuality.Missing => 5,
            _ => 1,
        };

        /// <summary>Degrades a good quality when the value was estimated (some inputs were missing).</summary>
        public static DataSampleQuality WithEstimated(this DataSampleQuality quality, bool isEstimated)
        {
            if (!isEstimated || quality.Severity() >= DataSampleQuality.Degraded.Severity())
            {
                return quality;
            }
            return DataSampleQuality.Degraded;
        }
    }

    /// <summary>Base of the compute methods of a series of <typeparamref name="TValue"/>.</summary>
    [DataContract(Name = "ComputeMethodBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    [KnownType(typeof(DefaultDataSampleQualityMethod))]
    public abstract partial class ComputeMethodBase<TValue> : IComputeMethod
    {
        [DataMember(Name = "DataSampleQualityMethod", EmitDefaultValue = false)]
        private IDataSampleQualityMethod dataSampleQualityMethod;

        /// <summary>The series this method computes.</summary>
        public TimeSeriesBase<TValue> TimeSeries { get; private set; }

        TimeSeriesBase IComputeMethod.OwnerTimeSeries => TimeSeries;

        public abstract bool IsPeriodic { get; }

        /// <summary>How the quality of a computed sample is worked out from its inputs.</summary>
        public IDataSampleQualityMethod DataSampleQualityMethod
        {
            get => dataSampleQualityMethod ??= new DefaultDataSampleQualityMethod();
            set => dataSampleQualityMethod = value;
        }

        internal void Attach(TimeSeriesBase<TValue> timeSeries) => TimeSeries = timeSeries;

        /// <summary>How far before the computed interval the inputs are read (for methods looking back in time).</summary>
        public virtual TimeSpan InputLookBack => TimeSpan.Zero;

        /// <summary>Validates the method on its own (the errors of <see cref="OnValidate(ICollection{ObjectValidationError})"/> go to the context).</summary>
        public virtual void Validate(IObjectValidationContext context)
        {
            var errors = new List<ObjectValidationError>();
            OnValidate(errors);
            foreach (ObjectValidationError error in errors)
            {
                context.AddError(error);
            }
        }

        /// <summary>Validates the method within the configuration version.</summary>
        public virtual void Validate(IConfigurationVersionObjectValidationContext context)
        {
            var errors = new List<ObjectValidationError>();
            OnValidateVersionContext(new System.Collections.ObjectModel.ReadOnlyCollection<IEntityBase>(context.EntityStore.Cast<IEntityBase>().ToList()), errors);
            foreach (ObjectValidationError error in errors)
            {
                context.AddError(error);
            }
        }

        protected virtual void OnValidate(ICollection<ObjectValidationError> errors)
        {
        }

        protected virtual void OnValidateVersionContext(System.Collections.ObjectModel.ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
        }

        public void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
            => OnInitializeDependencies(entities, dependencies);

        /// <summary>Registers the series the method reads.</summary>
        protected virtual void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
        }
    }

    /// <summary>A method computing one sample per time at which an input has a sample.</summary>
    [DataContract(Name = "InstantComputeMethodBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class InstantComputeMethodBase<TValue> : ComputeMethodBase<TValue>
    {
        public override bool IsPeriodic => false;

        /// <summary>Computes the sample at <paramref name="time"/>; by default from the inputs' samples at that time (see the other overload).</summary>
        public virtual DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
            => Compute(new TimeSeriesInputsDataSample(dataSamples, time), time);

        /// <summary>Computes the sample at <paramref name="time"/> from the inputs' samples at that time; a method that computes nothing gives missing samples.</summary>
        protected virtual DataSample<TValue> Compute(TimeSeriesInputsDataSample dataSamples, DateTime time)
            => DataSample<TValue>.CreateMissing(time);
    }

    /// <summary>The samples of the inputs at one time (the last one at or before it).</summary>
    public partial class TimeSeriesInputsDataSample
    {
        private readonly TimeSeriesInputsDataSamples dataSamples;

        public TimeSeriesInputsDataSample(TimeSeriesInputsDataSamples dataSamples, DateTime time)
        {
            this.dataSamples = dataSamples ?? new TimeSeriesInputsDataSamples();
            Time = time;
        }

        public DateTime Time { get; }

        public DataSample<T> Get<T>(TimeSeriesBase<T> timeSeries) => dataSamples.Get(timeSeries, Time);
    }

    /// <summary>Untyped view of a periodic compute method, for the compute manager.</summary>
    internal interface IPeriodicComputeMethod : IComputeMethod
    {
        PeriodicComputeMethodConfiguration CreateConfiguration(FendaVia.Em2s.IServiceProvider serviceProvider);
    }

    /// <summary>A method computing one sample per period from windows of input samples.</summary>
    [DataContract(Name = "PeriodicComputeMethodBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class PeriodicComputeMethodBase<TValue> : ComputeMethodBase<TValue>, IPeriodicComputeMethod
    {
        public override bool IsPeriodic => true;

        /// <summary>Builds the configuration (period and input windows) of the method.</summary>
        public PeriodicComputeMethodConfiguration CreateConfiguration(FendaVia.Em2s.IServiceProvider serviceProvider)
        {
            var configuration = new PeriodicComputeMethodConfiguration(serviceProvider);
            OnInitialize(configuration);
            return configuration;
        }

        /// <summary>Sets the period and the input windows.</summary>
        protected virtual void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
        }

        public abstract DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context);
    }

    /// <summary>An instant method written in code (a delegate), given to the series' constructor.</summary>
    public partial class CodedInstantComputeMethod<TValue> : InstantComputeMethodBase<TValue>
    {
        private readonly InstantComputeMethod<TValue> method;

        public CodedInstantComputeMethod(InstantComputeMethod<TValue> method)
        {
            this.method = method ?? throw new ArgumentNullException(nameof(method));
        }

        /// <summary>The inputs the coded method reads (registered by the owning entity).</summary>
        public List<TimeSeriesBase> Inputs { get; } = new List<TimeSeriesBase>();

        public override DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
            => method(dataSamples, time, context);

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            dependencies.RegisterInputs(Inputs);
        }
    }

    /// <summary>A periodic method written in code, with the delegate that configures its period and windows.</summary>
    public partial class CodedPeriodicComputeMethod<TValue> : PeriodicComputeMethodBase<TValue>
    {
        private readonly PeriodicComputeMethod<TValue> method;

        public CodedPeriodicComputeMethod(PeriodicComputeMethod<TValue> method)
        {
            this.method = method ?? throw new ArgumentNullException(nameof(method));
        }

        public CodedPeriodicComputeMethod(PeriodicComputeMethod<TValue> method, PeriodicComputeMethodConfigurationInitialization configurationInitialization)
            : this(method)
        {
            ConfigurationInitialization = configurationInitialization;
        }

        public PeriodicComputeMethodConfigurationInitialization ConfigurationInitialization { get; set; }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
            => ConfigurationInitialization?.Invoke(configuration);

        public override DataSample<TValue> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
            => method(dataSamples, time, context);
    }

    /// <summary>What every compute context offers.</summary>
    public partial interface IComputeContext
    {
        /// <summary>The services of the application.</summary>
        FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

        /// <summary>The entities of the running configuration.</summary>
        IEntityStore EntityStore { get; }

        /// <summary>The data container the computed samples are read from and saved to.</summary>
        TimeSeriesDataContainer DataContainer { get; }

        /// <summary>The series being computed.</summary>
        TimeSeriesBase TimeSeries { get; }
    }

    public partial interface IInstantComputeContext : IComputeContext
    {
    }

    public partial interface IPeriodicComputeContext : IComputeContext
    {
        /// <summary>The start of the period being computed.</summary>
        DateTime PeriodStartTime { get; }

        /// <summary>The end (excluded) of the period being computed.</summary>
        DateTime PeriodEndTime { get; }
    }

    /// <summary>The context given to the compute methods by the compute manager.</summary>
    public partial class ComputeContext : IInstantComputeContext, IPeriodicComputeContext
    {
        public ComputeContext(FendaVia.Em2s.IServiceProvider serviceProvider, IEntityStore entityStore, TimeSeriesDataContainer dataContainer, TimeSeriesBase timeSeries)
        {
            ServiceProvider = serviceProvider;
            EntityStore = entityStore;
            DataContainer = dataContainer;
            TimeSeries = timeSeries;
        }

        public FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

        public IEntityStore EntityStore { get; }

        public TimeSeriesDataContainer DataContainer { get; }

        public TimeSeriesBase TimeSeries { get; }

        public DateTime PeriodStartTime { get; set; }

        public DateTime PeriodEndTime { get; set; }
    }

    /// <summary>The samples of the inputs of a compute method, by series.</summary>
    public partial class TimeSeriesInputsDataSamples
    {
        private readonly Dictionary<TimeSeriesBase, List<DataSample>> samples = new Dictionary<TimeSeriesBase, List<DataSample>>();

        public TimeSeriesInputsDataSamples()
        {
        }

        /// <summary>Sets the samples of an input (kept in time order).</summary>
        public void Set(TimeSeriesBase timeSeries, IEnumerable<DataSample> dataSamples)
        {
            samples[timeSeries] = (dataSamples ?? Enumerable.Empty<DataSample>()).Where(d => d != null).OrderBy(d => d.Time).ToList();
        }

        public IReadOnlyCollection<TimeSeriesBase> TimeSeries => samples.Keys;

        /// <summary>The samples of an input in its window (empty when the input has none).</summary>
        public DataSample<TValue>[] Get<TValue>(TimeSeriesBase<TValue> timeSeries)
        {
            if (timeSeries == null || !samples.TryGetValue(timeSeries, out List<DataSample> list))
            {
                return Array.Empty<DataSample<TValue>>();
            }
            return list.OfType<DataSample<TValue>>().ToArray();
        }

        /// <summary>The sample of an input at a time, or its last sample before that time; missing when there is none.</summary>
        public DataSample<TValue> Get<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime time)
        {
            DataSample<TValue> sample = GetBefore(timeSeries, time).LastOrDefault();
            return sample ?? DataSample<TValue>.CreateMissing(time);
        }

        /// <summary>The sample of an input at a time (or the last before it); null when the input is null or the sample is missing.</summary>
        public DataSample<TValue> GetNonMissingOrNull<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime time)
        {
            if (timeSeries == null)
            {
                return null;
            }
            DataSample<TValue> sample = Get(timeSeries, time);
            return sample.IsMissing ? null : sample;
        }

        /// <summary>The samples of an input at and before a time, in time order.</summary>
        public IEnumerable<DataSample<TValue>> GetBefore<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime time)
            => Get(timeSeries).Where(d => d.Time <= time);

        /// <summary>The samples of an input after a time, in time order.</summary>
        public IEnumerable<DataSample<TValue>> GetAfter<TValue>(TimeSeriesBase<TValue> timeSeries, DateTime time)
            => Get(timeSeries).Where(d => d.Time > time);

        /// <summary>All the times at which an input has a sample.</summary>
        public IReadOnlyList<DateTime> GetTimes() => samples.Values.SelectMany(l => l.Select(d => d.Time)).Distinct().OrderBy(t => t).ToList();
    }

    /// <summary>The dependencies of a compute method: the series it reads.</summary>
    public partial interface ITimeSeriesObjectDependencies
    {
        void RegisterInputs(params TimeSeriesBase[] inputs);

        void RegisterInputs(IEnumerable<TimeSeriesBase> inputs);
    }

    /// <summary>The dependencies an entity declares between its series.</summary>
    public partial interface ITimeSeriesDependencies
    {
        /// <summary>The target is computed from the sources.</summary>
        void Register(TimeSeriesBase target, params TimeSeriesBase[] sources);

        /// <summary>Registers the sources that are set.</summary>
        void RegisterNonNullTimeSeries(TimeSeriesBase target, params TimeSeriesBase[] sources);

        /// <summary>Registers when every source is set, else disables the target.</summary>
        void RegisterNonNullTimeSeriesOrDisable(TimeSeriesBase target, params TimeSeriesBase[] sources);
    }

    /// <summary>An entity that declares dependencies between series.</summary>
    public partial interface ITimeSeriesDependency
    {
        void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies);
    }

    /// <summary>Records the dependencies: for each computed series, the series it reads.</summary>
    public partial class TimeSeriesDependencies : ITimeSeriesDependencies, ITimeSeriesObjectDependencies
    {
        private readonly Dictionary<TimeSeriesBase, HashSet<TimeSeriesBase>> inputs = new Dictionary<TimeSeriesBase, HashSet<TimeSeriesBase>>();

        /// <summary>The series the registrations of <see cref="ITimeSeriesObjectDependencies"/> are for.</summary>
        public TimeSeriesBase Current { get; set; }

        public IReadOnlyDictionary<TimeSeriesBase, HashSet<TimeSeriesBase>> Inputs => inputs;

        public IReadOnlyCollection<TimeSeriesBase> GetInputs(TimeSeriesBase target)
            => target != null && inputs.TryGetValue(target, out var set) ? set : (IReadOnlyCollection<TimeSeriesBase>)Array.Empty<TimeSeriesBase>();

        public void RegisterInputs(params TimeSeriesBase[] inputSeries) => RegisterInputs((IEnumerable<TimeSeriesBase>)inputSeries);

        public void RegisterInputs(IEnumerable<TimeSeriesBase> inputSeries)
        {
            if (Current == null)
            {
                throw new InvalidOperationException("No compute method is being initialized.");
            }
            Register(Current, (inputSeries ?? Enumerable.Empty<TimeSeriesBase>()).ToArray());
        }

        public void Register(TimeSeriesBase target, params TimeSeriesBase[] sources)
        {
            if (target == null)
            {
                return;
            }
            if (!inputs.TryGetValue(target, out var set))
            {
                set = new HashSet<TimeSeriesBase>();
                inputs[target] = set;
            }
            foreach (TimeSeriesBase source in sources ?? Array.Empty<TimeSeriesBase>())
            {
                if (source != null && source != target)
                {
                    set.Add(source);
                }
            }
        }

        public void RegisterNonNullTimeSeries(TimeSeriesBase target, params TimeSeriesBase[] sources)
        {
            Register(target, sources);
        }

        public void RegisterNonNullTimeSeriesOrDisable(TimeSeriesBase target, params TimeSeriesBase[] sources)
        {
            if (target == null)
            {
                return;
            }
            if (sources == null || sources.Any(s => s == null))
            {
                target.IsDisabled = true;
                return;
            }
            target.IsDisabled = false;
            Register(target, sources);
        }
    }
}
