using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Determines the approach to compute net rain (subcatchment area weighted basis or direct from rain gauge data).
    /// </summary>
    [DataContract(
         Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "NetRainSettings")]
    public abstract class NetRainSetting : InfluxAttachedProperty<Entities.Catchment>
    {
        public const string NetRainIdentifier = "NetRainSetting";
        public const string NetRain = "NetRain";

        /// <summary>
        /// Net rain settings start disabled. Enable must be set explicitly before they are to be
        /// used.
        /// </summary>
        public NetRainSetting()
        {
            this.Enable = false;
        }

        /// <summary>
        /// Gets or Sets the flag to determine whether the net rain settings are to be used or not.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Enable")]
        public bool Enable { get; set; }
    }
}
