using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Enumerate the possible values types for a model static parameter
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "StaticParameterType")]
    public enum StaticParameterType
    {
        /// <summary>
        /// Unlike the enum type itself, these members declare no localized display name.
        /// </summary>
        [EnumMember]
        String = 0,

        [EnumMember]
        Bool = 1,

        [EnumMember]
        Number = 2,

        [EnumMember]
        Date = 3,

        [EnumMember]
        Period = 4,
    }
}
