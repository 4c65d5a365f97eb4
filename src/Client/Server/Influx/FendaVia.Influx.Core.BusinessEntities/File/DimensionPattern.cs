using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
    /// <summary>
    /// Indicates in which order the dimensions will be arrange during the file computing.
    /// The abbreviations are:
    ///  - T: Time
    ///  - Z: Z Dimension
    ///  - Y: Y Dimension
    ///  - X: X Dimension
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum DimensionPattern
    {
        /// <summary>
        /// Dimension pattern TZYX.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), "tzyx")]
        TZYX,

        /// <summary>
        /// Dimension pattern TXYZ.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), "txyz")]
        TXYZ,

        /// <summary>
        /// Dimension pattern XYZT.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), "xyzt")]
        XYZT,

        /// <summary>
        /// Dimension pattern XYTZ.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), "xytz")]
        XYTZ,

        /// <summary>
        /// Dimension pattern TYXZ.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), "tyxz")]
        TYXZ,
    }
}
