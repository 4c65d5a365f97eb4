using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A group of <see cref="Equipment" />
    /// </summary>
    [DataContract(Name = "EquipmentGroup", Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "RunableEquipmentGroup")]
    public abstract class EquipmentGroup : PlantEntity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected EquipmentGroup()
        {
        }
    }
}
