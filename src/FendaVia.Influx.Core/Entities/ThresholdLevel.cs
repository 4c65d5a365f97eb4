/*
 * Serializable threshold levels with localized labels; the explicit values rise from 0 to 2, so
 * numeric comparison orders them Information < Warning < Critical.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents threshold level
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ThresholdLevel")]
    public enum ThresholdLevel
    {
        /// <summary>
        /// Zero, so an unset ThresholdLevel reads as Information.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Information")]
        Information = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Warning")]
        Warning = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Critical")]
        Critical = 2,
    }
}
