using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation
{
    /// <summary>
    ///     Used to identify related category of inspection (corrective, preventive, ...) and associated <see cref="InfluxTeam" />.
    /// </summary>
    [DataContract(Name = "InspectionCategory", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum InspectionCategory
    {
        /// <summary>
        /// Other is 0, so it is the default for an unset field, not Corrective.
        /// </summary>
        [EnumMember] Other = 0,
        [EnumMember] Corrective = 1,
        [EnumMember] Preventive = 2
    }
}
