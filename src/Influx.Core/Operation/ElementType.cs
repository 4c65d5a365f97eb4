using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation
{
    /// <summary>
    ///     Enumeration of all <see cref="Element" /> types. For elements not specified,
    ///     Unknown value must be set.
    /// </summary>
    [DataContract(Name = "ElementType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum ElementType
    {
        [EnumMember] Pipe = 1,
        [EnumMember] Inlet = 2,
        [EnumMember] Manhole = 3,
        /// <summary>
        /// Listed last but valued 0, so an unset ElementType field reads as Unknown.
        /// </summary>
        [EnumMember] Unknown = 0
    }
}
