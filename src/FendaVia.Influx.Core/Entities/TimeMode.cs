/*
 * Time modes for creating model executions, serialized by member name both through DataContract
 * and, via JsonStringEnumConverter, as JSON strings, so the JSON text depends on member names
 * rather than numbers.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Time mode for service creating new modelexecutions
    /// </summary>
    [DataContract(Name = "TimeMode", Namespace = Em2sInfluxConstants.Namespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "TimeMode")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum TimeMode
    {
        /// <summary>
        /// Zero, so an unset TimeMode means Forecast.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeModeForecast")]
        Forecast = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeModeObservation")]
        Observation = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeModeObservationAndForecasting")]
        ObservationAndForecasting = 2
    }
}
