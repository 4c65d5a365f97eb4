/*
 * Pairs a scalar time series with the numeric condition that its latest sample must meet, forming
 * one external condition of the threshold validator. The series is serialized through a private
 * reference object, and the public ScalarTimeSeries property reads and writes that object's
 * instance.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Validators
{
    [DataContract(Namespace = InfluxNamespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ScalarTimeSeriesWithNumericCondition))]
    public class ScalarTimeSeriesWithNumericCondition
    {
        #region Properties & fields

        /// <summary>
        /// Initialized here so that the ScalarTimeSeries accessors have a reference object on a
        /// newly constructed instance.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ScalarTimeSeries))]
        [Required]
        private ScalarTimeSeriesReference ScalarTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference();

        public ScalarTimeSeries ScalarTimeSeries
        {
            get => ScalarTimeSeriesReference.Instance;
            set => ScalarTimeSeriesReference.Instance = value;
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimeSeriesThreshold))]
        [Required]
        public NumericCondition TimeSeriesThreshold { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty string when the series or the condition is unset. Otherwise it returns
        /// the series name followed by the condition text, for example "A &lt; 5 - 0".
        /// </summary>
        public string ToUIString()
        {
            if (ScalarTimeSeries == null || TimeSeriesThreshold == null)
            {
                return string.Empty;
            }

            return $"{ScalarTimeSeries.Name} {TimeSeriesThreshold.ToUIString()}";
        }

        #endregion
    }
}
