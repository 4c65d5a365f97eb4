using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Véhicule mesuré par position.
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Vehicle")]
    public class Vehicle : Trackable
    {
        /// <summary>
        /// Constructeur sans paramètre
        /// </summary>
        public Vehicle() {}

        /// <summary>
        /// Identifiant du véhicule
        /// </summary>        
        [DataMember]
        [ConfigurationPersistable()]
        [Required]
        [LocalizableDisplayName(typeof(EntitiesResources), "Identifier")]
        public string Identifier { get; set; }
    }
}
