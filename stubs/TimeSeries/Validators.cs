// Stand-in for the Em2s platform's sample validators (FendaVia.Em2s.TimeSeries): validators configured on a
// series judge each acquired sample (valid / invalid), the fault validator invalidates samples while a fault
// series is on, and user validators force the validity (or value) of samples over a period.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>The context of a validation (what the validators may need beyond the samples).</summary>
    public partial interface IValidationContext
    {
    }

    public partial class ValidationContext : IValidationContext
    {
    }

    /// <summary>A sample being validated.</summary>
    public partial class DataSampleValidation<T>
    {
        public DataSampleValidation(DataSample<T> dataSample)
        {
            DataSample = dataSample ?? throw new ArgumentNullException(nameof(dataSample));
        }

        public DataSampleValidation(DataSample<T> dataSample, DataSample<T> previousDataSample)
            : this(dataSample)
        {
            PreviousDataSample = previousDataSample;
        }

        public DataSample<T> DataSample { get; }

        /// <summary>The last valid sample of the series before this one (null when unknown).</summary>
        public DataSample<T> PreviousDataSample { get; }
    }

    /// <summary>A validator of the samples of a series; false from <see cref="Validate(TimeSeriesInputsDataSamples, DataSampleValidation{T}, IValidationContext)"/> invalidates the sample.</summary>
    [DataContract(Name = "ValidatorBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class ValidatorBase<T>
    {
        public abstract bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<T> dataSampleValidation, IValidationContext context);

        public virtual void Validate(IObjectValidationContext context)
        {
        }

        public void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
            => OnInitializeDependencies(entities, dependencies);

        /// <summary>Registers the series the validator reads.</summary>
        protected virtual void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
        }

        internal bool ValidateInternal(TimeSeriesInputsDataSamples inputs, DataSampleValidation<T> dataSampleValidation, IValidationContext context)
            => Validate(inputs ?? new TimeSeriesInputsDataSamples(), dataSampleValidation, context ?? new ValidationContext());
    }

    public enum ValidityResult
    {
        Valid = 0,
        Invalid = 1,
    }

    /// <summary>A fault series and the value of it that signals the fault.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class FaultIndicator
    {
        [DataMember(Name = "TimeSeries")]
        private EntityReference<ScalarTimeSeries> timeSeriesReference = new EntityReference<ScalarTimeSeries>();

        public ScalarTimeSeries TimeSeries
        {
            get => (timeSeriesReference ??= new EntityReference<ScalarTimeSeries>()).Instance;
            set => (timeSeriesReference ??= new EntityReference<ScalarTimeSeries>()).Instance = value;
        }

        /// <summary>The value of the fault series that signals the fault.</summary>
        [DataMember]
        public double Value { get; set; } = 1d;

        /// <summary>What a sample is while the fault is on.</summary>
        [DataMember]
        public ValidityResult ValidityResult { get; set; } = ValidityResult.Invalid;
    }

    /// <summary>Invalidates the samples taken while one of the fault series has its fault value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarFaultValidator : ValidatorBase<double>
    {
        [DataMember(Name = "FaultIndicators")]
        private Collection<FaultIndicator> faultIndicators = new Collection<FaultIndicator>();

        public Collection<FaultIndicator> FaultIndicators => faultIndicators ??= new Collection<FaultIndicator>();

        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            DateTime time = dataSampleValidation.DataSample.Time;
            foreach (FaultIndicator indicator in FaultIndicators.Where(i => i.TimeSeries != null))
            {
                DataSample<double> fault = inputs.Get(indicator.TimeSeries, time);
                if (!fault.IsMissing && fault.IsValid && fault.Value == indicator.Value)
                {
                    return indicator.ValidityResult == ValidityResult.Valid;
                }
            }
            return true;
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(FaultIndicators.Select(i => i.TimeSeries).Where(t => t != null));
        }
    }

    /// <summary>Invalidates the values outside [MinValue, MaxValue].</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarMinMaxValidator : ValidatorBase<double>
    {
        [DataMember]
        public double? MinValue { get; set; }

        [DataMember]
        public double? MaxValue { get; set; }

        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            DataSample<double> sample = dataSampleValidation.DataSample;
            if (sample.IsMissing)
            {
                return true;
            }
            return (!MinValue.HasValue || sample.Value >= MinValue.Value) && (!MaxValue.HasValue || sample.Value <= MaxValue.Value);
        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            if (MinValue.HasValue && MaxValue.HasValue && MinValue.Value > MaxValue.Value)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, "The minimum value of the validator is greater than its maximum value."));
            }
        }
    }

    /// <summary>Invalidates a value that changed faster than <see cref="MaximumSlope"/> (per hour) since the previous valid value.</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarSlopeValidator : ValidatorBase<double>
    {
        /// <summary>The largest change allowed per hour (absolute value).</summary>
        [DataMember]
        public double MaximumSlope { get; set; }

        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            DataSample<double> sample = dataSampleValidation.DataSample;
            DataSample<double> previous = dataSampleValidation.PreviousDataSample;
            if (sample.IsMissing || previous == null || previous.IsMissing || previous.Time >= sample.Time)
            {
                return true;
            }
            double hours = (sample.Time - previous.Time).TotalHours;
            return Math.Abs(sample.Value - previous.Value) / hours <= Math.Abs(MaximumSlope);
        }
    }

    /// <summary>Rejects a value whose change from the previous valid value is within the dead band (no real change).</summary>
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class ScalarDeadbandValidator : ValidatorBase<double>
    {
        [DataMember]
        public double Deadband { get; set; }

        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            DataSample<double> sample = dataSampleValidation.DataSample;
            DataSample<double> previous = dataSampleValidation.PreviousDataSample;
            if (sample.IsMissing || previous == null || previous.IsMissing)
            {
                return true;
            }
            return Math.Abs(sample.Value - previous.Value) > Math.Abs(Deadband);
        }
    }

    public enum UserValidatorState
    {
        Enabled = 0,
        Disabled = 1,
        Canceled = 2,
    }

    /// <summary>A rule a user put on the samples of a period (force valid, invalid, or a value).</summary>
    [DataContract(Name = "UserValidatorBaseOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public abstract partial class UserValidatorBase<T>
    {
        protected UserValidatorBase(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        [DataMember]
        public DateTime StartTime { get; private set; }

        [DataMember]
        public DateTime EndTime { get; private set; }

        [DataMember]
        public UserValidatorState State { get; internal set; } = UserValidatorState.Enabled;

        /// <summary>The sample as the rule makes it, or null when the rule does not apply to it.</summary>
        public DataSample<T> Validate(DataSample<T> dataSample) => dataSample == null ? null : OnValidate(dataSample);

        protected abstract DataSample<T> OnValidate(DataSample<T> dataSample);
    }

    /// <summary>The user validators of a series.</summary>
    public partial class UserValidatorManager<T>
    {
        private readonly List<UserValidatorBase<T>> validators = new List<UserValidatorBase<T>>();

        public IReadOnlyList<UserValidatorBase<T>> Validators
        {
            get
            {
                lock (validators)
                {
                    return validators.ToList();
                }
            }
        }

        public void Add(UserValidatorBase<T> validator)
        {
            if (validator == null)
            {
                throw new ArgumentNullException(nameof(validator));
            }
            lock (validators)
            {
                validators.Add(validator);
            }
        }

        /// <summary>Cancels a validator: it no longer applies and is removed.</summary>
        public void Cancel(UserValidatorBase<T> validator)
        {
            if (validator == null)
            {
                return;
            }
            validator.State = UserValidatorState.Canceled;
            lock (validators)
            {
                validators.Remove(validator);
            }
        }

        /// <summary>Applies the enabled validators to a sample, in the order they were added.</summary>
        public DataSample<T> Apply(DataSample<T> dataSample)
        {
            DataSample<T> result = dataSample;
            foreach (UserValidatorBase<T> validator in Validators.Where(v => v.State == UserValidatorState.Enabled))
            {
                result = validator.Validate(result) ?? result;
            }
            return result;
        }
    }

    /// <summary>Builds the input samples given to validators and compute methods.</summary>
    public partial class TimeSeriesInputsDataSamplesBuilder
    {
        private readonly TimeSeriesInputsDataSamples inputs = new TimeSeriesInputsDataSamples();

        public TimeSeriesInputsDataSamplesBuilder Add(TimeSeriesBase timeSeries, IEnumerable<DataSample> dataSamples)
        {
            inputs.Set(timeSeries, dataSamples);
            return this;
        }

        public TimeSeriesInputsDataSamples Build() => inputs;
    }

    public abstract partial class TimeSeriesBase<TValue>
    {
        [DataMember(Name = "Validators", EmitDefaultValue = false)]
        private Collection<ValidatorBase<TValue>> validators;

        private UserValidatorManager<TValue> userValidatorManager;

        /// <summary>The validators that judge the acquired samples.</summary>
        public Collection<ValidatorBase<TValue>> Validators => validators ??= new Collection<ValidatorBase<TValue>>();

        /// <summary>The rules users put on the samples.</summary>
        public UserValidatorManager<TValue> UserValidatorManager => userValidatorManager ??= new UserValidatorManager<TValue>();

        /// <summary>
        /// Runs the validators and the user rules on acquired samples: a sample any validator rejects is invalid; the
        /// validators read their inputs (registered in their dependencies) at the samples' times.
        /// </summary>
        public async Task<IReadOnlyList<DataSample<TValue>>> ValidateDataSamplesAsync(IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
        {
            if (dataSamples == null || dataSamples.Count == 0 || (Validators.Count == 0 && UserValidatorManager.Validators.Count == 0))
            {
                return dataSamples;
            }
            var inputs = new TimeSeriesInputsDataSamples();
            var dependencies = new TimeSeriesDependencies { Current = this };
            foreach (ValidatorBase<TValue> validator in Validators)
            {
                validator.InitializeDependencies(Array.Empty<EntityBase>(), dependencies);
            }
            DateTime start = dataSamples.Min(s => s.Time);
            DateTime end = dataSamples.Max(s => s.Time);
            foreach (TimeSeriesBase input in dependencies.GetInputs(this))
            {
                inputs.Set(input, await input.ReadUntypedAsync(start, end, DataContainer, cancellationToken).ConfigureAwait(false));
            }
            var context = new ValidationContext();
            var result = new List<DataSample<TValue>>(dataSamples.Count);
            DataSample<TValue> previous = Validators.Count == 0 ? null : await GetDataSampleAsync(new InstantTimeSeriesQuery(start.AddTicks(-1)) { IsValid = true }, cancellationToken).ConfigureAwait(false);
            foreach (DataSample<TValue> sample in dataSamples.Where(s => s != null).OrderBy(s => s.Time))
            {
                DataSample<TValue> validated = sample;
                if (!sample.IsMissing && sample.IsValid)
                {
                    var validation = new DataSampleValidation<TValue>(sample, previous);
                    if (Validators.Any(v => !v.ValidateInternal(inputs, validation, context)))
                    {
                        validated = new DataSampleBuilder<TValue>(sample).WithValidity(false).Build();
                    }
                    else
                    {
                        previous = sample;
                    }
                }
                result.Add(UserValidatorManager.Apply(validated));
            }
            return result;
        }

        internal override async Task<IEnumerable<DataSample>> ReadUntypedAsync(DateTime start, DateTime end, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
        {
            ITimeSeriesManager manager = ResolveTimeSeriesManager();
            var samples = (await manager.GetDataSamplesAsync(new[] { this }, new IntervalTimeSeriesQuery(start, end), dataContainer, cancellationToken).ConfigureAwait(false))
                .SelectMany(r => r.DataSamples).ToList();
            DataSample<TValue> previous = (await manager.GetDataSamplesAsync(new[] { this }, new InstantTimeSeriesQuery(start) { IsMissing = false }, dataContainer, cancellationToken).ConfigureAwait(false))
                .SelectMany(r => r.DataSamples).FirstOrDefault();
            if (previous != null && !samples.Any(s => s.Time == previous.Time))
            {
                samples.Insert(0, previous);
            }
            return samples;
        }
    }

    public abstract partial class TimeSeriesBase
    {
        /// <summary>The samples between two times with the last one before, untyped (for validators and compute inputs).</summary>
        internal abstract Task<IEnumerable<DataSample>> ReadUntypedAsync(DateTime start, DateTime end, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);
    }
}
