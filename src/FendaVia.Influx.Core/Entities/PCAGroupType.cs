/*
 * Declares a serializable enum whose members show localized labels looked up by key in
 * EntitiesResources; DataContract serialization writes each member by its name, so renaming one
 * changes the serialized form.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Net group type for detection process
    /// </summary>
    [DataContract(Name = "PCAGroupType", Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "PCAGroupType")]
    public enum PCAGroupType
    {
        /// <summary>
        /// Value 0, so an unset PCAGroupType field reads as LocalLow.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "LocalLow")]
        LocalLow = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "LocalHigh")]
        LocalHigh = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "GlobalLow")]
        GlobalLow = 2,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "GlobalHigh")]
        GlobalHigh = 3,
    }
}
