using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Enumeration of sensor with level types.
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "SensorWithLevelType")]
    public enum SensorWithLevelType
    {
        /// <summary>
        /// Waste water;
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "EntityTypeWasteWater")]
        WasteWater = 0,

        /// <summary>
        /// Combined.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "EntityTypeCombined")]
        Combined = 1,

        /// <summary>
        /// Storm
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "EntityTypeStorm")]
        Storm = 2,

        /// <summary>
        /// Water Ressource
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "EntityTypeRessource")]
        Ressource = 3,

        /// <summary>
        /// Not Applicable (n/a) or undetermined
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "EntityTypeNA")]
        NA = 4
    }
}
