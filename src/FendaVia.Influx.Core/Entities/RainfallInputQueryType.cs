/*
 * Enumerates which rainfall input a query asks for; members serialize by name under the shared
 * Influx namespace and show localized labels keyed in EntitiesResources.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Options of rainfall input to query
    /// </summary>
    [DataContract(Name = "RainfallInputQueryType", Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "RainfallInputQueryType")]
    public enum RainfallInputQueryType
    {
        /// <summary>
        /// Zero, so an unset value means no rainfall input is requested.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "None")]
        None = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Observed")]
        Observed = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Forecast")]
        Forecast = 2,

        /// <summary>
        /// Value 3 equals Observed | Forecast numerically, though the enum declares no Flags
        /// attribute.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "ObservedAndForecast")]
        ObservedAndForecast = 3
    }
}
