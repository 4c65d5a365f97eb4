using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A condition entity witch determines if an Influx ScalarTimeSeries meets a condition.
    /// </summary>
    [DataContract(Name = "ForecastConditionInput", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class ForecastConditionInput : IContextualValidatableObject
    {
        /// <summary>
        /// Defaults mean no holding time and no aggregation. The reference object is created here
        /// because TimeSeries reads and writes through it.
        /// </summary>
        protected ForecastConditionInput()
        {
            MinimalHoldingDuration = TimeSpan.Zero;
            TimeSeriesReference = new EntityReference<ScalarTimeSeries>();

            AggregationUseMovingWindow = false;
            AggregationFunction = AggregationFunction.None;
            AggregationPeriod = TimeSpan.Zero;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Begin Delay Threshold to computing forecast.
        /// </summary>
        /// <value>
        /// The Begin Delay Threshold.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FilterFrom")]
        public TimeSpan? FilterFrom { get; set; }

        /// <summary>
        /// Gets or sets the End Delay Threshold to computing forecast.
        /// </summary>
        /// <value>
        /// The End Delay Threshold.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FilterTo")]
        public TimeSpan? FilterTo { get; set; }

        /// <summary>
        /// Gets or sets the value of the minimal holding duration.
        /// </summary>
        /// <value>
        /// The minimal holding duration.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(EntitiesResources), "MinimalHoldingDuration")]
        public TimeSpan MinimalHoldingDuration { get; set; }

        /// <summary>
        /// Gets or sets the value of the condition.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        [LocalizableDisplayName(typeof(EntitiesResources), "Condition")]
        public ForecastConditionThresholdCondition Condition { get; set; }

        /// <summary>
        /// Gets or sets the value of output when the condition is met.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "OutputValue")]
        public double OutputValue { get; set; }

        /// <summary>
        /// Gets or sets the time series used for the comparison.
        /// </summary>
        /// <value>
        /// The input time series.
        /// </value>
        public ScalarTimeSeries TimeSeries
        {
            // TimeSeries only wraps TimeSeriesReference. Only the reference is serialized, under
            // the member name "TimeSeries".
            get => TimeSeriesReference.Instance;
            set => TimeSeriesReference.Instance = value;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AggregationUseMovingWindow")]
        public bool AggregationUseMovingWindow { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AggregationFunction")]
        public AggregationFunction AggregationFunction { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(EntitiesResources), "AggregationPeriod")]
        public TimeSpan AggregationPeriod { get; set; }

        /// <summary>
        /// Gets or sets the threshold time series reference.
        /// </summary>
        /// <value>
        /// The threshold time series reference.
        /// </value>
        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeSeries")]
        EntityReference<ScalarTimeSeries> TimeSeriesReference { get; set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Filter bounds are checked only when both are set. The time series reference is always
        /// checked.
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            context.IsNotNull("context");

            // [FilterFrom?][...][FilterTo?]
            // FilterFrom must be < to FilterTo
            if (FilterFrom != null && FilterTo != null)
            {
                // Equal bounds are rejected as well as reversed ones.
                if (FilterFrom >= FilterTo)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.ValidationCustomError, EntitiesResources.InvalidThresholdPeriod, this));
                }

                // The holding duration must fit inside the filter window. For example, FilterFrom
                // 1h and FilterTo 3h give 7200 s, so a MinimalHoldingDuration of 3h is rejected.
                var threshold = MinimalHoldingDuration.TotalSeconds;
                var filterDuration = (FilterTo - FilterFrom)?.TotalSeconds;
                if (filterDuration != null && threshold > filterDuration)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.ValidationCustomError, EntitiesResources.InvalidThresholdPeriod, this));
                }
            }
            context.CheckEntityReferenceIsNotNull(this, TimeSeriesReference);
        }

        /// <summary>
        /// Returns the value that every sample for the given forecast time is compared against.
        /// </summary>
        protected abstract double GetThresholdValue(DateTime time);

        /// <summary>
        /// Detects the threshold in a DataSet
        /// </summary>
        /// <param name="time">The forecast time</param>
        /// <param name="dataSamples">The dataSamples.</param>
        /// <returns></returns>
        public bool DetectThreshold(DateTime time, IEnumerable<DataSample<double>> dataSamples)
        {
            // The threshold is read once per call, so all samples of one forecast time share it.
            var thresholdValue = GetThresholdValue(time);
            var isInvalidated = false;

            DateTime? lastTimeConditionMet = null;
            // Invalid and missing samples are skipped, so they neither break a run nor count
            // toward it. Samples are taken in enumeration order.
            foreach (var sample in dataSamples.Where(d => d.IsValidAndNotMissing()))
            {
                var value = sample;
                if (AggregationUseMovingWindow)
                {
                    // The window looks forward and includes both ends: [sample.Time, sample.Time +
                    // AggregationPeriod]. It draws from all samples, not only the valid ones. With
                    // a zero period, only samples at the same time are included. If the aggregate
                    // is null, the raw sample is used.
                    var samplesInWindow = dataSamples
                        .Where(s => s.Time >= sample.Time && s.Time <= sample.Time.Add(AggregationPeriod));
                    var agregatedValue = InfluxDataSampleHelper.AggregateDataSamples(AggregationFunction, samplesInWindow);
                    if (agregatedValue != null)
                    {
                        value = InfluxDataSampleHelper.CreateRaw(sample.Time, agregatedValue.Value, true);
                    }
                }

                // GreaterOrEqual uses >=. Every other Condition value uses <=.
                if (Condition == ForecastConditionThresholdCondition.GreaterOrEqual
                    ? value.Value >= thresholdValue
                    : value.Value <= thresholdValue)
                {
                    // Elapsed time is measured from the first sample of the current run. With
                    // samples at 00:00, 01:00 and 02:00 all meeting a 2h duration, only the 02:00
                    // sample sets the flag. Even a zero duration needs two consecutive meeting
                    // samples.
                    if (lastTimeConditionMet != null)
                    {
                        if (value.Time - lastTimeConditionMet >= MinimalHoldingDuration)
                        {
                            // Once set, the flag is never cleared. Later failing samples only
                            // reset the run start.
                            isInvalidated = true;
                        }
                    }
                    else
                    {
                        // Set time to start counting holding time.
                        lastTimeConditionMet = value.Time;
                    }
                }
                else
                {
                    // Reset holding time.
                    lastTimeConditionMet = null;
                }
            }

            return isInvalidated;
        }

        #endregion Public methods
    }
}
