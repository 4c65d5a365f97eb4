using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents a a purge strategy item for acquired, computed or model data.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "PurgeStrategyItem")]
    public class PurgeStrategyItem
    {
        /// <summary>
        /// Represents the default purge strategy item
        /// </summary>
        public PurgeStrategyItem()
        {
            // A new item keeps both retentions for 365 days, and both Enable flags default to
            // false, so it purges nothing until enabled. Validation requires both retentions to be
            // strictly positive; zero is rejected.
            ObservedRetention = TimeSpan.FromDays(365);
            // Callers that replace a null item may override these values.
            ForecastRetention = TimeSpan.FromDays(365);
        }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Description")]
        public string Description { get; set; }

        /// <summary>
        /// <code>True</code> enables purge for observed data (hindcast).
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "EnableObservedPurge")]
        public bool EnableObservedPurge { get; set; }

        /// <summary>
        /// <code>True</code> enables purge for forecast data.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "EnableForecastPurge")]
        public bool EnableForecastPurge { get; set; }

        /// <summary>
        /// Gets or sets the hindcast retention duration.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveTimeSpan(AllowZero = false)]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "ObservedRetention")]
        public TimeSpan ObservedRetention { get; set; }


        /// <summary>
        /// Gets or sets the forecast retention duration.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveTimeSpan(AllowZero = false)]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "ForecastRetention")]
        public TimeSpan ForecastRetention { get; set; }
    }
}
