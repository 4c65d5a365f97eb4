using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Aerator
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Aerator")]
    public class Aerator : RunableEquipment
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public Aerator() { }
    }

    /// <summary>
    /// Classe représentant un groupe d'équipements d'aération
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "AeratorGroup")]
    public class AeratorGroup : RunableEquipmentGroup<Aerator>
    {
        /// <summary>
        /// Location of this equipment
        /// </summary>
        [DataMember]
        [ConfigurationPersistable()]
        [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
        public new Location Location { get; set; }
    }
}
