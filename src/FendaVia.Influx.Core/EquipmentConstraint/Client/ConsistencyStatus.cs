using System.Runtime.Serialization;

namespace FendaVia.Influx.EquipmentConstraint.Client
{
    /// <summary>
    /// Enumeration of returned consistency status
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    public enum ConsistencyStatus
    {
        /// <summary>
        /// Unkown value type.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// All equipment constraint are coherent and can be applied.
        /// </summary>
        [EnumMember]
        Consistent = 1,

        /// <summary>
        /// The service linked to the equipument constraint manager is faulty.
        /// </summary>
        [EnumMember]
        FaultEquipmentConstraintConnector = 2,

        /// <summary>
        /// Some equipment constraint are incoherent and can not be applied.
        /// </summary>
        [EnumMember]
        Inconsistent = 3
    }
}
