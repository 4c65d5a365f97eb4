using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Input threshold entity that contain a TimeSeries.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ForecastTimeSeriesConditionThresholdInput")]
    public class ForecastTimeSeriesConditionThresholdInput : ForecastConditionInput
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastTimeSeriesConditionThresholdInput"/> class.
        /// </summary>
        public ForecastTimeSeriesConditionThresholdInput()
        {
            // The reference is created here because ThresholdTimeSeries reads and writes through
            // it.
            ThresholdTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        #endregion Constructor

        /// <summary>
        /// Gets or sets the associated threshold time series.
        /// </summary>
        /// <value>
        /// The threshold time series.
        /// </value>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries ThresholdTimeSeries
        {
            get => ThresholdTimeSeriesReference.Instance;
            set => ThresholdTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the threshold time series reference.
        /// </summary>
        /// <value>
        /// The threshold time series reference.
        /// </value>
        [DataMember(Name = "ThresholdTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ThresholdTimeSeries")]
        ScalarTimeSeriesReference ThresholdTimeSeriesReference { get; set; }

        /// <summary>
        /// The threshold is read from the threshold series at the forecast time. When no valid
        /// sample is found, 0.0 is used, so samples are compared against zero rather than being
        /// skipped.
        /// </summary>
        protected override double GetThresholdValue(DateTime time)
        {
            var thresholdValue = 0.0;

            var sample = ThresholdTimeSeries.GetValidDataSample(time);
            if (sample != null && sample.IsValidAndNotMissing())
            {
                thresholdValue = sample.Value;
            }

            return thresholdValue;
        }
    }
}
