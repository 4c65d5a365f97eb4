using System;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// How long the instant values of an entity stay valid for display: when enabled, an entity whose time series
    /// have no sample in the <see cref="ValidityThreshold"/> before the displayed time is shown without value.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "InstantDisplayValidity")]
    public class InstantDisplayValidity
    {
        public InstantDisplayValidity()
        {
            ValidityThreshold = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// Gets or sets whether the validity is checked.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// Gets or sets how old the last sample may be.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ValidityThreshold")]
        public TimeSpan ValidityThreshold { get; set; }

        /// <summary>
        /// Whether one of <paramref name="timeSeries"/> has a sample in the <see cref="ValidityThreshold"/> before
        /// <paramref name="time"/> (always true when the check is disabled or no time series is given).
        /// </summary>
        public bool HasRecentData(DateTime time, params ScalarTimeSeries[] timeSeries)
        {
            if (!Enable)
            {
                return true;
            }

            var series = (timeSeries ?? Array.Empty<ScalarTimeSeries>()).Where(t => t != null).ToArray();
            if (series.Length == 0)
            {
                return true;
            }

            var lastTime = DateTime.MinValue;
            foreach (var ts in series)
            {
                var sample = ts.GetDataSampleAsync(new InstantTimeSeriesQuery(time) { IsMissing = false }).GetAwaiter().GetResult();
                if (sample != null && sample.Time > lastTime)
                {
                    lastTime = sample.Time;
                }
            }

            return lastTime != DateTime.MinValue && lastTime >= time - ValidityThreshold;
        }
    }
}
