/*
 * Pairs a required scalar time series with a numeric Value that defaults to 1.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainfallCondition))]
    public class RainfallCondition
    {
        public RainfallCondition()
        {
            ScalarTimeSeriesReference = new ScalarTimeSeriesReference();
            // Default applied to new instances; a deserialized instance takes its stored value.
            Value = 1;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Value))]
        public double Value { get; set; }

        public ScalarTimeSeries ScalarTimeSeries
        {
            get => ScalarTimeSeriesReference.Instance;
            set => ScalarTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Marked as a required reference, so validation expects a time series to be assigned.
        /// </summary>
        [DataMember(Name = nameof(ScalarTimeSeries))]
        [ConfigurationPersistable]
        [RequiredEntityReference]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimeSeries))]
        private ScalarTimeSeriesReference ScalarTimeSeriesReference { get; set; }
    }
}
