/*
 * Weather conditions serialized by member name, with localized labels whose resource keys add a
 * Weather prefix to each member name.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Possible weather condition.
    /// </summary>
    [DataContract(Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Weather")]
    public enum WeatherState
    {
        /// <summary>
        /// Zero, so an uninitialized WeatherState reads as Unknow.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "WeatherUnknow")]
        Unknow = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "WeatherDry")]
        Dry = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "WeatherRain")]
        Rain = 2,

        /// <summary>
        /// Highest value; Dry through HeavyRain run from 1 to 3.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "WeatherHeavyRain")]
        HeavyRain = 3
    }
}
