using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Input threshold entity that contain a value.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ForecastConditionThresholdInput")]
    public class ForecastConditionThresholdInput : ForecastConditionInput
    {
        /// <summary>
        ///  Gets or sets the Threshold value.
        /// </summary>
        /// <value>
        /// Threshold value.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ThresholdValue")]
        public double ThresholdValue { get; set; }

        /// <summary>
        /// The threshold is constant. The forecast time is ignored.
        /// </summary>
        protected override double GetThresholdValue(DateTime time)
        {
            return ThresholdValue;
        }
    }
}
