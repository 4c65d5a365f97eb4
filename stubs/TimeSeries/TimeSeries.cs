// Stand-in for the Em2s platform's time series (FendaVia.Em2s.TimeSeries): an entity whose samples are
// read from and saved to the time-series and forecast managers, fed by a source or computed by a method.
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Any object holding time-series data (series, indicators...).</summary>
    public partial interface ITimeSeriesBase : IEntityBase
    {
        Type ValueType { get; }

        /// <summary>Where the samples come from (null for a computed or unfed series).</summary>
        ITimeSeriesSource Source { get; }
    }

    public partial interface ITimeSeries : ITimeSeriesBase
    {
        Quantity Quantity { get; }
    }

    public partial interface ITimeSeries<TValue> : ITimeSeries
    {
    }

    /// <summary>Computes a sample at an instant from the samples of the inputs at that instant.</summary>
    public delegate DataSample<T> InstantComputeMethod<T>(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context);

    /// <summary>Computes the sample of a period from the samples of the inputs' windows.</summary>
    public delegate DataSample<T> PeriodicComputeMethod<T>(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context);

    /// <summary>Configures the period and input windows of a coded periodic compute method.</summary>
    public delegate void PeriodicComputeMethodConfigurationInitialization(IPeriodicComputeMethodConfiguration configuration);

    /// <summary>Non generic base of the time series.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class TimeSeriesBase : EntityBase, ITimeSeries
    {
        [DataMember(Name = "Quantity", EmitDefaultValue = false)]
        private EntityReference<Quantity> quantityReference = new EntityReference<Quantity>();

        public abstract Type ValueType { get; }

        /// <summary>The quantity (and so unit) of the values.</summary>
        [ConfigurationPersistable]
        public Quantity Quantity
        {
            get => QuantityReference.Instance;
            set => QuantityReference.Instance = value;
        }

        public Guid? QuantityId => QuantityReference.Id;

        private EntityReference<Quantity> QuantityReference => quantityReference ??= new EntityReference<Quantity>();

        /// <summary>Set when the series is switched off (for instance an input of its compute method is not configured).</summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsDisabled { get; set; }

        /// <summary>The data container the series reads and writes by default (null: the default container).</summary>
        public TimeSeriesDataContainer DataContainer { get; set; }

        /// <summary>Whether a compute method (configured or coded) produces the samples.</summary>
        public abstract bool IsComputed { get; }

        /// <summary>The compute method as an untyped object, for the compute manager.</summary>
        public abstract IComputeMethod UntypedComputeMethod { get; }

        /// <summary>Takes the coded compute method of the series an owner's constructor built in this one's place.</summary>
        internal abstract void TakeCodedComputeMethod(TimeSeriesBase builtInCode);

        /// <summary>The source as an untyped object.</summary>
        public abstract ITimeSeriesSource UntypedSource { get; }

        /// <summary>Where the samples come from (null for a computed or unfed series).</summary>
        public ITimeSeriesSource Source => UntypedSource;

        /// <summary>What feeds the series, for users: the display name of the source's type, "Computed", or empty.</summary>
        public LocalizableString SourceDisplayName
        {
            get
            {
                if (UntypedSource != null)
                {
                    Type type = UntypedSource.GetType();
                    var attribute = (System.ComponentModel.DisplayNameAttribute)Attribute.GetCustomAttribute(type, typeof(System.ComponentModel.DisplayNameAttribute));
                    return LocalizableString.FromString(attribute?.DisplayName ?? type.Name);
                }
                return IsComputed ? LocalizableString.FromString("Computed") : LocalizableString.Empty;
            }
        }

        /// <summary>The alarms raised on the values of the series.</summary>
        public System.Collections.ObjectModel.Collection<ScalarTimeSeriesAlarm> Alarms => alarms ??= new System.Collections.ObjectModel.Collection<ScalarTimeSeriesAlarm>();

        [DataMember(Name = "Alarms", EmitDefaultValue = false)]
        private System.Collections.ObjectModel.Collection<ScalarTimeSeriesAlarm> alarms;

        /// <summary>The lock time of the series in the default data container (samples at or before it cannot change).</summary>
        public DateTime? LockTime => GetLockTimeAsync(DataContainer).GetAwaiter().GetResult();

        public Task<DateTime?> GetLockTimeAsync(TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var data = InMemoryTimeSeriesStore.Shared.Get(InMemoryTimeSeriesStore.ContainerId(dataContainer ?? DataContainer), Id);
            lock (data)
            {
                return Task.FromResult(data.LockTime);
            }
        }

        /// <summary>Locks the samples at or before <paramref name="lockTime"/>: later saves at those times are ignored.</summary>
        public Task LockDataSamplesAsync(DateTime lockTime, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            var data = InMemoryTimeSeriesStore.Shared.Get(InMemoryTimeSeriesStore.ContainerId(dataContainer ?? DataContainer), Id);
            lock (data)
            {
                data.LockTime = lockTime;
            }
            return Task.CompletedTask;
        }

        internal ITimeSeriesManager ResolveTimeSeriesManager()
            => (ServiceProvider?.TryGetService(typeof(ITimeSeriesManager)) as ITimeSeriesManager) ?? TimeSeriesManager.Default;

        internal ITimeSeriesForecastDataManager ResolveForecastDataManager()
            => (ServiceProvider?.TryGetService(typeof(ITimeSeriesForecastDataManager)) as ITimeSeriesForecastDataManager) ?? TimeSeriesForecastDataManager.Default;

        public Task<IReadOnlyList<Forecast>> GetForecastsAsync(ForecastIntervalQuery query, CancellationToken cancellationToken = default)
            => GetForecastsCoreAsync(query, cancellationToken);

        private async Task<IReadOnlyList<Forecast>> GetForecastsCoreAsync(ForecastIntervalQuery query, CancellationToken cancellationToken)
        {
            IReadOnlyList<TimeSeriesForecasts> result = await ResolveForecastDataManager()
                .GetForecastsAsync(new[] { this }, query, DataContainer, cancellationToken).ConfigureAwait(false);
            return result.SelectMany(r => r.Forecasts).OrderBy(f => f.Time).ToList();
        }

        public override string ToString() => Name ?? GetType().Name;
    }

    /// <summary>A time series of values of type <typeparamref name="TValue"/>.</summary>
    [DataContract(Name = "TimeSeriesBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class TimeSeriesBase<TValue> : TimeSeriesBase, ITimeSeries<TValue>
    {
        [DataMember(Name = "Source", EmitDefaultValue = false)]
        private TimeSeriesSource<TValue> source;

        [DataMember(Name = "ComputeMethod", EmitDefaultValue = false)]
        private ComputeMethodBase<TValue> computeMethod;

        private ComputeMethodBase<TValue> codedComputeMethod;

        protected TimeSeriesBase()
        {
        }

        protected TimeSeriesBase(InstantComputeMethod<TValue> instantCodedComputeMethod)
            : this(new CodedInstantComputeMethod<TValue>(instantCodedComputeMethod))
        {
        }

        protected TimeSeriesBase(CodedInstantComputeMethod<TValue> instantCodedComputeMethod)
        {
            codedComputeMethod = instantCodedComputeMethod ?? throw new ArgumentNullException(nameof(instantCodedComputeMethod));
            codedComputeMethod.Attach(this);
        }

        protected TimeSeriesBase(PeriodicComputeMethod<TValue> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
            : this(new CodedPeriodicComputeMethod<TValue>(periodicCodedComputeMethod), periodicConfigurationInitialization)
        {
        }

        protected TimeSeriesBase(CodedPeriodicComputeMethod<TValue> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
        {
            if (periodicCodedComputeMethod == null)
            {
                throw new ArgumentNullException(nameof(periodicCodedComputeMethod));
            }
            periodicCodedComputeMethod.ConfigurationInitialization = periodicConfigurationInitialization;
            codedComputeMethod = periodicCodedComputeMethod;
            codedComputeMethod.Attach(this);
        }

        public override Type ValueType => typeof(TValue);

        /// <summary>Where the samples come from when they are acquired (connector, user, model...).</summary>
        [ConfigurationPersistable]
        public new TimeSeriesSource<TValue> Source
        {
            get
            {
                if (source != null && source.TimeSeries != this)
                {
                    source.Attach(this);
                }
                return source;
            }
            set
            {
                source = value;
                source?.Attach(this);
            }
        }

        /// <summary>The configured compute method (null when the series is acquired or coded).</summary>
        [ConfigurationPersistable]
        public ComputeMethodBase<TValue> ComputeMethod
        {
            get
            {
                if (computeMethod != null && computeMethod.TimeSeries != this)
                {
                    computeMethod.Attach(this);
                }
                return computeMethod;
            }
            set
            {
                computeMethod = value;
                computeMethod?.Attach(this);
            }
        }

        /// <summary>True when the series is computed by a method written in code (given to the constructor).</summary>
        public bool IsCodedComputeMethod => codedComputeMethod != null;

        /// <summary>The coded compute method, if any.</summary>
        public ComputeMethodBase<TValue> CodedComputeMethod => codedComputeMethod;

        /// <summary>The method that computes the series: the configured one, else the coded one.</summary>
        public ComputeMethodBase<TValue> EffectiveComputeMethod => ComputeMethod ?? codedComputeMethod;

        public override bool IsComputed => EffectiveComputeMethod != null;

        public override IComputeMethod UntypedComputeMethod => EffectiveComputeMethod;

        public override ITimeSeriesSource UntypedSource => Source;

        /// <summary>Attaches the deserialised source and compute method to this series.</summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            source?.Attach(this);
            computeMethod?.Attach(this);
        }

        /// <summary>Gives this series the coded compute method of <paramref name="builtInCode"/> (the series its owner's
        /// constructor built) when it has none, e.g. after it was deserialised in that series' place.</summary>
        internal override void TakeCodedComputeMethod(TimeSeriesBase builtInCode)
        {
            if (codedComputeMethod == null && builtInCode is TimeSeriesBase<TValue> other && other.codedComputeMethod != null)
            {
                codedComputeMethod = other.codedComputeMethod;
                codedComputeMethod.Attach(this);
            }
        }

        /// <summary>Validates the series, then its configured compute method, its source and its validators.</summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            ComputeMethod?.Validate(context);
            Source?.Validate(context);
            foreach (ValidatorBase<TValue> validator in Validators.Where(v => v != null))
            {
                validator.Validate(context);
            }
        }

        /// <summary>Validates the series, then its configured compute method and its source, within the configuration version.</summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            ComputeMethod?.Validate(context);
            Source?.Validate(context);
        }

        /// <summary>The time of the last sample saved (null when there is none).</summary>
        public DateTime? LastDataSampleTime
        {
            get
            {
                var query = new InstantTimeSeriesQuery(DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc)) { IsMissing = false };
                DataSample<TValue> last = GetDataSampleAsync(query).GetAwaiter().GetResult();
                return last?.Time;
            }
        }

        /// <summary>The sample at the query time, or the last one before it (first after with AfterTime); null when none.</summary>
        public async Task<DataSample<TValue>> GetDataSampleAsync(InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesDataSamples<TValue>> result = await ResolveTimeSeriesManager()
                .GetDataSamplesAsync(new[] { this }, query, DataContainer, cancellationToken).ConfigureAwait(false);
            DataSample<TValue> sample = result.SelectMany(r => r.DataSamples).FirstOrDefault();
            if (sample != null && query is TimeSeriesDataSampleInstantQuery dataSourceQuery && !StatusFilter(dataSourceQuery.Status, sample))
            {
                return null;
            }
            return sample;
        }

        /// <summary>The sample the instant query finds, as a list (empty when none).</summary>
        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            DataSample<TValue> sample = await GetDataSampleAsync(query, cancellationToken).ConfigureAwait(false);
            return sample == null ? Array.Empty<DataSample<TValue>>() : new[] { sample };
        }

        /// <summary>The samples of the query interval, in time order.</summary>
        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesDataSamples<TValue>> result = await ResolveTimeSeriesManager()
                .GetDataSamplesAsync(new[] { this }, query, DataContainer, cancellationToken).ConfigureAwait(false);
            List<DataSample<TValue>> samples = result.SelectMany(r => r.DataSamples).OrderBy(d => d.Time).ToList();
            if (query is TimeSeriesDataSamplesIntervalQuery dataSourceQuery)
            {
                samples = await CompleteAsync(dataSourceQuery, samples, cancellationToken).ConfigureAwait(false);
            }
            return GapFiller == null ? samples : GapFiller.Fill(samples);
        }

        /// <summary>Adds the forecast, previous and next samples a data-source query asks for, and filters by status.</summary>
        private async Task<List<DataSample<TValue>>> CompleteAsync(TimeSeriesDataSamplesIntervalQuery query, List<DataSample<TValue>> samples, CancellationToken cancellationToken)
        {
            if ((query.DataType & Lordetro.Em2s.Application.TimeSeries.DataSamplesType.Forecasted) != 0)
            {
                DateTime lastObserved = samples.Count > 0 ? samples[samples.Count - 1].Time : query.StartTime.AddTicks(-1);
                IReadOnlyList<Forecast> forecasts = await GetForecastsAsync(new ForecastIntervalQuery(DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc), query.QueryTime), cancellationToken).ConfigureAwait(false);
                Forecast last = forecasts.LastOrDefault();
                if (last != null)
                {
                    var forecastQuery = new IntervalTimeSeriesQuery(query.StartTime, query.EndTime) { IsValid = query.IsValid, IsMissing = query.IsMissing };
                    ForecastDataSamples<TValue> forecast = await GetForecastDataSamplesAsync(new TimeSeriesForecastDataIntervalQuery(last.Time, forecastQuery), cancellationToken).ConfigureAwait(false);
                    samples.AddRange(forecast.DataSamples.Where(d => d.Time > lastObserved));
                }
            }
            if (query.IncludePreviousValue && (samples.Count == 0 || samples[0].Time > query.StartTime))
            {
                DataSample<TValue> previous = await GetDataSampleAsync(new InstantTimeSeriesQuery(query.StartTime) { IsValid = query.IsValid, IsMissing = false, SnapshotTime = query.SnapshotTime }, cancellationToken).ConfigureAwait(false);
                if (previous != null && (samples.Count == 0 || previous.Time < samples[0].Time))
                {
                    samples.Insert(0, previous);
                }
            }
            if (query.IncludeNextValue && (samples.Count == 0 || samples[samples.Count - 1].Time < query.EndTime))
            {
                DataSample<TValue> next = await GetDataSampleAsync(new InstantTimeSeriesQuery(query.EndTime) { AfterTime = true, IsValid = query.IsValid, IsMissing = false, SnapshotTime = query.SnapshotTime }, cancellationToken).ConfigureAwait(false);
                if (next != null && (samples.Count == 0 || next.Time > samples[samples.Count - 1].Time))
                {
                    samples.Add(next);
                }
            }
            return samples.Where(s => StatusFilter(query.Status, s)).OrderBy(s => s.Time).ToList();
        }

        private static bool StatusFilter(Lordetro.Em2s.Application.TimeSeries.DataSampleStatusFilterType filter, DataSample sample) => filter switch
        {
            Lordetro.Em2s.Application.TimeSeries.DataSampleStatusFilterType.MissingOrValid => sample.IsMissing || sample.IsValid,
            Lordetro.Em2s.Application.TimeSeries.DataSampleStatusFilterType.Valid => !sample.IsMissing && sample.IsValid,
            Lordetro.Em2s.Application.TimeSeries.DataSampleStatusFilterType.Invalid => !sample.IsMissing && !sample.IsValid,
            _ => true,
        };

        /// <summary>The samples of one forecast over the query interval.</summary>
        public async Task<ForecastDataSamples<TValue>> GetForecastDataSamplesAsync(TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
        {
            IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> result = await ResolveForecastDataManager()
                .GetDataSamplesAsync(new[] { this }, query, DataContainer, cancellationToken).ConfigureAwait(false);
            return result.Select(r => r.ForecastDataSamples).FirstOrDefault()
                ?? new ForecastDataSamples<TValue>(new Forecast(query.ForecastTime), Array.Empty<DataSample<TValue>>());
        }

        /// <summary>Saves samples (a sample replaces the one at the same time).</summary>
        public async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
        {
            SavedDataSamplesResult<TValue> result = await ResolveTimeSeriesManager()
                .SaveDataSamplesAsync(new[] { new TimeSeriesDataSamples<TValue>(this, dataSamples) }, DataContainer, cancellationToken).ConfigureAwait(false);
            return result.TimeSeries.SelectMany(t => t.DataSamples).ToList();
        }

        /// <summary>Saves samples as given (no validation), a sample replacing the one at the same time.</summary>
        public IReadOnlyList<SavedDataSample<TValue>> SaveDataSamples(IEnumerable<DataSample<TValue>> dataSamples)
            => SaveDataSamplesAsync((dataSamples ?? Enumerable.Empty<DataSample<TValue>>()).ToList()).GetAwaiter().GetResult();

        /// <summary>Saves the samples of a forecast.</summary>
        public async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default)
        {
            SavedForecastDataSamplesResult<TValue> result = await ResolveForecastDataManager()
                .SaveDataSamplesAsync(new[] { new TimeSeriesForecastDataSamples<TValue>(this, forecastDataSamples) }, DataContainer, cancellationToken).ConfigureAwait(false);
            return result.TimeSeries.SelectMany(t => t.DataSamples).ToList();
        }

        /// <summary>Deletes the samples between the criteria's times.</summary>
        public async Task DeleteDataSamplesAsync(DataSamplesDeletionCriteria criteria, CancellationToken cancellationToken = default)
        {
            var deletion = new TimeSeriesDataSamplesDeletionCriteria().Add(this, criteria.StartTime, criteria.EndTime);
            await ResolveTimeSeriesManager().DeleteDataSamplesAsync(deletion, new TimeSeriesDataSamplesDeletionOptions(), DataContainer, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>A time series of double values.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarTimeSeries : TimeSeriesBase<double>
    {
        public ScalarTimeSeries()
        {
        }

        /// <summary>The series giving the critical upper threshold of this one (shown with it).</summary>
        [DataMember(EmitDefaultValue = false)]
        public EntityReference<ScalarTimeSeries> CriticalUpperThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>();

        [DataMember(EmitDefaultValue = false)]
        public EntityReference<ScalarTimeSeries> WarningUpperThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>();

        [DataMember(EmitDefaultValue = false)]
        public EntityReference<ScalarTimeSeries> CriticalLowerThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>();

        [DataMember(EmitDefaultValue = false)]
        public EntityReference<ScalarTimeSeries> WarningLowerThresholdReference { get; set; } = new EntityReference<ScalarTimeSeries>();

        /// <summary>The series giving the target value of this one.</summary>
        [DataMember(EmitDefaultValue = false)]
        public EntityReference<ScalarTimeSeries> TargetReference { get; set; } = new EntityReference<ScalarTimeSeries>();

        public ScalarTimeSeries(InstantComputeMethod<double> instantCodedComputeMethod)
            : base(instantCodedComputeMethod)
        {
        }

        public ScalarTimeSeries(CodedInstantComputeMethod<double> instantCodedComputeMethod)
            : base(instantCodedComputeMethod)
        {
        }

        public ScalarTimeSeries(PeriodicComputeMethod<double> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
            : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
        {
        }

        public ScalarTimeSeries(CodedPeriodicComputeMethod<double> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
            : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
        {
        }
    }

    /// <summary>Untyped view of a time-series source.</summary>
    public partial interface ITimeSeriesSource
    {
        TimeSeriesBase OwnerTimeSeries { get; }
    }

    /// <summary>Where the samples of a series come from; saving through the source saves into the series.</summary>
    [DataContract(Name = "TimeSeriesSourceOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class TimeSeriesSource<T> : ITimeSeriesSource
    {
        /// <summary>The series this source feeds.</summary>
        public TimeSeriesBase<T> TimeSeries { get; private set; }

        TimeSeriesBase ITimeSeriesSource.OwnerTimeSeries => TimeSeries;

        internal void Attach(TimeSeriesBase<T> timeSeries) => TimeSeries = timeSeries;

        private TimeSeriesBase<T> RequireTimeSeries()
            => TimeSeries ?? throw new InvalidOperationException($"The source {GetType().Name} is not attached to a time series.");

        /// <summary>The value given to the series when the source has none (null: none).</summary>
        [DataMember(EmitDefaultValue = false)]
        public object SourceDefaultValue { get; set; }

        /// <summary>Saves acquired samples into the series, after its validators and user rules judged them.</summary>
        public virtual async Task<IReadOnlyList<SavedDataSample<T>>> SaveDataSamplesAsync(IReadOnlyList<DataSample<T>> dataSamples, CancellationToken cancellationToken = default)
        {
            TimeSeriesBase<T> timeSeries = RequireTimeSeries();
            IReadOnlyList<DataSample<T>> validated = await timeSeries.ValidateDataSamplesAsync(dataSamples, cancellationToken).ConfigureAwait(false);
            return await timeSeries.SaveDataSamplesAsync(validated, cancellationToken).ConfigureAwait(false);
        }

        public virtual Task<IReadOnlyList<SavedDataSample<T>>> SaveForecastDataSamplesAsync(ForecastDataSamples<T> forecastDataSamples, CancellationToken cancellationToken = default)
            => RequireTimeSeries().SaveForecastDataSamplesAsync(forecastDataSamples, cancellationToken);

        public IReadOnlyList<SavedDataSample<T>> SaveDataSamples(IEnumerable<DataSample<T>> dataSamples)
            => SaveDataSamplesAsync(dataSamples.ToList()).GetAwaiter().GetResult();

        public SavedDataSample<T> SaveDataSample(DataSample<T> dataSample)
            => SaveDataSamplesAsync(new[] { dataSample }).GetAwaiter().GetResult().FirstOrDefault();

        /// <summary>Saves a sample whose value is of another numeric type, converted to the series' value type.</summary>
        public SavedDataSample<T> SaveDataSample<TOther>(DataSample<TOther> dataSample)
            where TOther : struct, IConvertible
        {
            if (dataSample == null)
            {
                throw new ArgumentNullException(nameof(dataSample));
            }
            var builder = new DataSampleBuilder<T>(dataSample.Time, dataSample.IsMissing ? default : (T)Convert.ChangeType(dataSample.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture))
            {
                IsMissing = dataSample.IsMissing,
                IsValid = dataSample.IsValid,
                Status = dataSample.Status,
                Quality = dataSample.Quality,
                UpdatedTime = dataSample.UpdatedTime,
            };
            foreach (DataSampleTag tag in dataSample.Tags)
            {
                builder.WithTag(tag);
            }
            return SaveDataSample(builder.Build());
        }

        public virtual void Validate(IObjectValidationContext context)
        {
        }

        public virtual void Validate(IConfigurationVersionObjectValidationContext context)
        {
        }
    }

    /// <summary>The samples of one series.</summary>
    public partial class TimeSeriesDataSamples<TValue>
    {
        public TimeSeriesDataSamples(ITimeSeries<TValue> timeSeries, IEnumerable<DataSample<TValue>> dataSamples)
        {
            TimeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            DataSamples = (dataSamples ?? Enumerable.Empty<DataSample<TValue>>()).ToList();
        }

        public ITimeSeries<TValue> TimeSeries { get; }

        public IReadOnlyList<DataSample<TValue>> DataSamples { get; }
    }

    /// <summary>One sample of one series.</summary>
    public partial class TimeSeriesDataSample<TValue>
    {
        public TimeSeriesDataSample(ITimeSeries<TValue> timeSeries, DataSample<TValue> dataSample)
        {
            TimeSeries = timeSeries;
            DataSample = dataSample;
        }

        public ITimeSeries<TValue> TimeSeries { get; }

        public DataSample<TValue> DataSample { get; }
    }

    /// <summary>A sample as saved: the one stored at the end and the one it replaced (if any).</summary>
    public partial class SavedDataSample<TValue>
    {
        public SavedDataSample(DataSample<TValue> final, DataSample<TValue> previous = null)
        {
            Final = final;
            Previous = previous;
        }

        public DataSample<TValue> Final { get; }

        public DataSample<TValue> Previous { get; }

        public bool IsNew => Previous == null;
    }

    /// <summary>The saved samples of one series.</summary>
    public partial class SavedTimeSeriesDataSamples<TValue>
    {
        public SavedTimeSeriesDataSamples(ITimeSeries<TValue> timeSeries, IEnumerable<SavedDataSample<TValue>> dataSamples)
        {
            TimeSeries = timeSeries;
            DataSamples = dataSamples.ToList();
        }

        public ITimeSeries<TValue> TimeSeries { get; }

        public IReadOnlyList<SavedDataSample<TValue>> DataSamples { get; }
    }

    /// <summary>What a save of samples stored, series by series.</summary>
    public partial class SavedDataSamplesResult<TValue>
    {
        public SavedDataSamplesResult(IEnumerable<SavedTimeSeriesDataSamples<TValue>> timeSeries)
        {
            TimeSeries = timeSeries.ToList();
        }

        public IReadOnlyList<SavedTimeSeriesDataSamples<TValue>> TimeSeries { get; }
    }
}

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>The samples of one forecast.</summary>
    public partial class ForecastDataSamples<T>
    {
        public ForecastDataSamples(Forecast forecast, IEnumerable<DataSample<T>> dataSamples)
        {
            Forecast = forecast ?? throw new ArgumentNullException(nameof(forecast));
            DataSamples = (dataSamples ?? Enumerable.Empty<DataSample<T>>()).ToList();
        }

        public Forecast Forecast { get; }

        public IReadOnlyList<DataSample<T>> DataSamples { get; }
    }

    /// <summary>The samples of one forecast of one series.</summary>
    public partial class TimeSeriesForecastDataSamples<TValue>
    {
        public TimeSeriesForecastDataSamples(ITimeSeries<TValue> timeSeries, ForecastDataSamples<TValue> forecastDataSamples)
        {
            TimeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
            ForecastDataSamples = forecastDataSamples ?? throw new ArgumentNullException(nameof(forecastDataSamples));
        }

        public ITimeSeries<TValue> TimeSeries { get; }

        public ForecastDataSamples<TValue> ForecastDataSamples { get; }

        public Forecast Forecast => ForecastDataSamples.Forecast;

        public IReadOnlyList<DataSample<TValue>> DataSamples => ForecastDataSamples.DataSamples;
    }

    /// <summary>The forecasts (runs) of one series.</summary>
    public partial class TimeSeriesForecasts
    {
        public TimeSeriesForecasts(ITimeSeries timeSeries, IEnumerable<Forecast> forecasts)
        {
            TimeSeries = timeSeries;
            Forecasts = forecasts.ToList();
        }

        public ITimeSeries TimeSeries { get; }

        public IReadOnlyList<Forecast> Forecasts { get; }
    }

    /// <summary>The saved forecast samples of one series.</summary>
    public partial class SavedTimeSeriesForecastDataSamples<TValue>
    {
        public SavedTimeSeriesForecastDataSamples(ITimeSeries<TValue> timeSeries, Forecast forecast, IEnumerable<SavedDataSample<TValue>> dataSamples)
        {
            TimeSeries = timeSeries;
            Forecast = forecast;
            DataSamples = dataSamples.ToList();
        }

        public ITimeSeries<TValue> TimeSeries { get; }

        public Forecast Forecast { get; }

        public IReadOnlyList<SavedDataSample<TValue>> DataSamples { get; }
    }

    public partial class SavedForecastDataSamplesResult<TValue>
    {
        public SavedForecastDataSamplesResult(IEnumerable<SavedTimeSeriesForecastDataSamples<TValue>> timeSeries)
        {
            TimeSeries = timeSeries.ToList();
        }

        public IReadOnlyList<SavedTimeSeriesForecastDataSamples<TValue>> TimeSeries { get; }
    }
}
