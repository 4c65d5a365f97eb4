using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Agitator
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Agitator")]
    public class Agitator : RunableEquipment
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public Agitator() { }
    }

    /// <summary>
    /// Classe représentant un groupe d'équipements d'agitateur
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "AgitatorGroup")]
    public class AgitatorGroup : RunableEquipmentGroup<Agitator>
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
