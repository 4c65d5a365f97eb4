using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation
{
    /// <summary>
    ///     Value used to describe the blockage state of a pipe or element.
    /// </summary>
    [DataContract(Name = "BlockageState", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum BlockageState
    {
        /// <summary>
        /// Value 0, so an unset field means Unknown rather than Clean.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Clean = 1,
        [EnumMember] From0to25 = 2,
        [EnumMember] From25to50 = 3,
        [EnumMember] Greater50 = 4,
        [EnumMember] Blocked = 5
    }
}
