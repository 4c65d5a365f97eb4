using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Bar screen
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "BarScreen")]
    public class BarScreen : RunableEquipment
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public BarScreen() { }
    }
}
