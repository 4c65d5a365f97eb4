/*
 * Line dash styles that Newtonsoft writes through their EnumMember values as lowercase strings, so
 * Solid becomes "solid".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DashStyle
    {
        [EnumMember(Value = "solid")]
        Solid = 0,

        [EnumMember(Value = "dash")]
        Dash = 1,

        [EnumMember(Value = "dot")]
        Dot = 2
    }
}
