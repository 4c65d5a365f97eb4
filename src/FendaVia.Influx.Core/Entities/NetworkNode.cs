using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a base class for nodes in Urban stormwater network
    /// </summary>
    [DataContract(Name = "NetworkNode", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class NetworkNode : InfluxEntity
    {
        /// <summary>
        /// Location is persisted and serialized with the node. No check in this class requires it
        /// to be set.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
        public Location Location { get; set; }
    }
}
