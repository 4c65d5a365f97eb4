/*
 * Settings for aggregating rain gauge data: a name, the aggregation period and time shift, the
 * input sample type, a data offset and scale, and the aggregation function. The constructor sets a
 * one-hour period, an offset of 0 and a scale of 1, while the time shift starts at zero. Validate
 * reaches no call on its context in any path, so it reports no error whatever the settings are.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Supplies settings for aggregation of rainfall data from gauges for one or more catchments.
    /// </summary>
    [DataContract(Name = "RainFallAggregation", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class RainFallAggregation : IContextualValidatableObject
    {
        public RainFallAggregation()
        {
            // Without this line the period would start at the TimeSpan default of zero, which
            // Validate treats as no aggregation when the time shift is also zero.
            this.AggregationPeriod = TimeSpan.FromHours(1);
            this.DataOffset = 0;
            // Set explicitly because a double would otherwise start at 0 rather than 1.
            this.DataScale = 1;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the period of aggregation.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue]
        [LocalizableDisplayName(typeof(EntitiesResources), "AggregationPeriod")]
        public TimeSpan AggregationPeriod { get; set; }

        /// <summary>
        /// Gets or sets the time shift of aggregation.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeShift")]
        public TimeSpan TimeShift { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "InputDataType")]
        public DataSamplesTypes InputDataType { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "DataOffset")]
        public double DataOffset { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "DataScale")]
        public double DataScale { get; set; }

        /// <summary>
        /// Gets or sets the aggregation function.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Aggregation")]
        public AggregationFunction AggregationFunction { get; set; }

        public void Validate(IObjectValidationContext context)
        {
            // A zero period together with a zero shift means no aggregation and returns at once;
            // with a zero period but a 30-minute shift, control instead reaches the end of the
            // method.
            if (this.AggregationPeriod == TimeSpan.Zero)
            {
                if (this.TimeShift == TimeSpan.Zero)
                {
                    // No aggregation at all.
                    return;
                }
            }
        }
    }
}
