/*
 * Data-table column kinds that System.Text.Json's JsonStringEnumConverter writes as strings. Each
 * EnumMember value equals its member name, so the written text is the same whether or not a
 * serializer honors those attributes; Duration is written as "Duration".
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DatatableColumnType
    {
        [EnumMember(Value = "DataSample")]
        DataSample = 0,

        [EnumMember(Value = "Date")]
        Date = 1,

        [EnumMember(Value = "DisplayValue")]
        DisplayValue = 2,

        [EnumMember(Value = "Number")]
        Number = 3,

        [EnumMember(Value = "Text")]
        Text = 4,

        [EnumMember(Value = "Hyperlink")]
        Hyperlink = 5,

        [EnumMember(Value = "Icon")]
        Icon = 6,

        [EnumMember(Value = "Duration")]
        Duration = 7,
    }
}
