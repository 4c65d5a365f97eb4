using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Uses the Newtonsoft converter, which writes the EnumMember value, for example
    /// "DateWithHoursAndMinutes". Values match the member names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DatatableDateFormat
    {
        /// <summary>
        /// Enum Date for value: Date
        /// </summary>
        [EnumMember(Value = "Date")]
        Date = 0,

        /// <summary>
        /// Enum DateWithHoursAndMinutes for value: DateWithHoursAndMinutes
        /// </summary>
        [EnumMember(Value = "DateWithHoursAndMinutes")]
        DateWithHoursAndMinutes = 1,

        /// <summary>
        /// Enum DateTime for value: DateTime
        /// </summary>
        [EnumMember(Value = "DateTime")]
        DateTime = 2,
    }
}
