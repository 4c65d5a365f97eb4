namespace FendaVia.Influx.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Represents a mapping between a model (Hydraulic or hydrodynamic) input and a catchment identifier.
    /// </summary>
    [DataContract(Name = "NetworkInjectionPoint", Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HydraulicModelCatchmentMapping))]
    public class HydraulicModelCatchmentMapping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HydraulicModelCatchmentMapping"/> class.
        /// </summary>
        public HydraulicModelCatchmentMapping()
        {
        }

        /// <summary>
        /// Gets or sets node identifier.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.NodeId))]
        public string NodeId { get; set; }

        /// <summary>
        /// Gets or sets catchment identifier.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.CatchmentId))]
        public string CatchmentId { get; set; }
    }
}
