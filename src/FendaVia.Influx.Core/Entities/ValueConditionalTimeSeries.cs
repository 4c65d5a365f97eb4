using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A display condition on a time series' value: it holds at a date when the time series' value at that date (its
    /// last valid sample at or before the date) is one of the <see cref="ConditionValue"/> values.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "DisplayCondition")]
    public class ValueConditionalTimeSeries
    {
        private const double Tolerance = 1e-9;

        public ValueConditionalTimeSeries()
        {
            ConditionValue = new Collection<double>();
        }

        /// <summary>
        /// Gets or sets the time series whose value is tested.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeSeries")]
        public ScalarTimeSeries TimeSeries { get; set; }

        /// <summary>
        /// Gets or sets the values for which the condition holds.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ConditionValue")]
        public Collection<double> ConditionValue { get; set; }

        /// <summary>
        /// Whether the condition holds at <paramref name="date"/> (always when no time series is set).
        /// </summary>
        public bool IsApplicable(DateTime date)
        {
            if (TimeSeries == null)
            {
                return true;
            }

            var sample = TimeSeries.GetDataSampleAsync(new InstantTimeSeriesQuery(date) { IsValid = true }).GetAwaiter().GetResult();
            return sample != null && !sample.IsMissing
                   && (ConditionValue ?? new Collection<double>()).Any(v => Math.Abs(v - sample.Value) <= Tolerance);
        }
    }
}
