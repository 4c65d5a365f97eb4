/*
 * Primary, secondary and tertiary element data, implicitly numbered 0 to 2.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
    public enum ElementDataType
    {
        [EnumMember]
        Primary,

        [EnumMember]
        Secondary,

        [EnumMember]
        Tertiary
    }
}
