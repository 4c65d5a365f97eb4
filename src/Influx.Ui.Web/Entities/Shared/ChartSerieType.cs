/*
 * Chart series kinds that Newtonsoft's StringEnumConverter writes as strings rather than numbers.
 * Each EnumMember value equals its member name, so StepLine is written as "StepLine".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChartSerieType
    {
        [EnumMember(Value = "Line")]
        Line = 0,

        [EnumMember(Value = "StepLine")]
        StepLine = 1,

        [EnumMember(Value = "Area")]
        Area = 2,

        [EnumMember(Value = "StepArea")]
        StepArea = 3,

        [EnumMember(Value = "Column")]
        Column = 4,

        [EnumMember(Value = "Scatter")]
        Scatter = 5
    }
}
