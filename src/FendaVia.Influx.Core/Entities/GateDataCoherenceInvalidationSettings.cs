using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Settings of a gate for the gate data coherence model: the tolerance on its position when the limit switches
    /// are compared with it, and whether its data is left out of the validation.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "GateDataCoherenceModel")]
    public class GateDataCoherenceInvalidationSettings : AttachedProperty<Gate>
    {
        /// <summary>
        /// Gets or sets the tolerance on the gate position, in the unit of the gate's orifice height.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Tolerance")]
        public double PositionTolerance { get; set; }

        /// <summary>
        /// Gets or sets whether the gate is left out of the data coherence validation.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "DisableValidation")]
        public bool DisableValidation { get; set; }
    }
}
