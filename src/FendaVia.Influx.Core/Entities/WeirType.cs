using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Enumeration of possible weir types.
    /// </summary>
    [DataContract(Name = "WeirType", Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "WeirType")]
    public enum WeirType
    {
        /// <summary>
        /// Sewer network.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "SewerNetwork")]
        SewerNetwork = 0,

        /// <summary>
        /// Water resource.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "WaterResource")]
        WaterResource = 1,

        /// <summary>
        /// Internal.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Internal")]
        Internal = 2,

        /// <summary>
        /// Stormwater.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Stormwater")]
        Stormwater = 3
    }
}
