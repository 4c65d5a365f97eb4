using System;
using System.Linq;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Abstract method that detects the rising or falling edge of a signal 
    /// </summary>
    [DataContract(Name = "SignalBaseMethod", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SignalBaseMethod")]
    public abstract class SignalBaseMethod : PeriodicComputeMethodBase<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignalBaseMethod"/> class.
        /// </summary>
        public SignalBaseMethod()
        {
            // The reference is created here so that InputTimeSeries can be read or assigned on a
            // new instance. A condition value of 1 is the default signal level that is detected.
            this.InputTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            this.ConditionValue = 1;
        }

        /// <summary>
        /// Gets or sets the compute period.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveTimeSpan(AllowZero = false)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Period")]
        public TimeSpan Period { get; set; }

        /// <summary>
        /// Gets or sets the condition value.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveTimeSpan(AllowZero = false)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ConditionValue")]
        public double ConditionValue { get; set; }

        /// <summary>
        /// Gets or sets the input time series.
        /// </summary>
        /// <value>The input.</value>
        public ScalarTimeSeries InputTimeSeries
        {
            get => InputTimeSeriesReference.Instance;
            set { InputTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Only this wrapper is serialized, under the name "InputTimeSeries". The public property
        /// just exposes its instance.
        /// </summary>
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "InputTimeSeries")]
        private EntityReference<ScalarTimeSeries> InputTimeSeriesReference { get; set; }

        /// <summary>
        /// This receives only non-missing samples and is never called with an empty array.
        /// </summary>
        protected abstract double ComputeValue(DataSample<double>[] data, DateTime startTime, DateTime endTime);

        #region ComputeMethodBase<double> Members

        /// <summary>
        /// Validates this method
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            context.CheckEntityReferenceIsNotNull(this, this.InputTimeSeriesReference);
        }

        /// <summary>
        /// Computes the output sample for the requested time.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <param name="time">The time at which the requested sample must be computed.</param>
        /// <param name="context">The context.</param>
        /// <returns>The output data sample</returns>
        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time
            , IPeriodicComputeContext context)
        {
            var inputDataSamples = dataSamples.Get(this.InputTimeSeries);
            // Missing samples are dropped. If none remain, the output is a missing sample at the
            // requested time.
            DataSample<double>[] data = inputDataSamples.Where(d => d.IsNotMissing()).ToArray();

            if (data.Length == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // The output covers the same span as the input window set up in OnInitialize. For
            // example, time 10:00 with a Period of 1 h gives 10:00 to 11:00.
            var endTime = time.Add(this.Period);
            var value = this.ComputeValue(data, time, endTime);
            // Quality is flagged as estimated when any input was missing. For example, 6 samples
            // received with 5 kept gives estimated quality.
            var quality = this.DataSampleQualityMethod.Compute(data).WithEstimated(inputDataSamples.Length != data.Length);
            bool validity = data.GetMergedValidity();

            return InfluxDataSampleHelper.CreateRaw(time, value, validity, quality);
        }

        #endregion

        #region PeriodicComputeMethodBase<double> Members

        /// <summary>
        /// Called by the <see cref="ComputeMethodBase{T}"/> when the method should be initialized.
        /// </summary>
        /// <param name="configuration">The configuration</param>
        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            // Compute times follow Period and are aligned in local time from ITimeService.
            configuration.SetupPeriod(this.Period).InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());
            // The input window spans Period after each compute time and includes the beginning
            // sample.
            configuration.SetupInputWindow(this.InputTimeSeries).TakeAfter(this.Period).IncludeBeginningDataSample();
        }

        protected override void OnInitializeDependencies(System.Collections.Generic.IReadOnlyCollection<EntityBase> entities
            , ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            // Registering the input ties this method's recomputation to changes in that series.
            dependencies.RegisterInputs(this.InputTimeSeries);
        }

        #endregion
    }
}
