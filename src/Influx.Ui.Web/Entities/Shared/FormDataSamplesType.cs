/*
 * Form sample kinds, written by name by data-contract, Newtonsoft and System.Text.Json serializers
 * alike. Both converter attributes are fully qualified because both imported namespaces define a
 * JsonConverter attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    [DataContract(Name = "FormDataSamplesType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public enum FormDataSamplesType
    {
        [EnumMember]
        Double = 0,

        [EnumMember]
        Table = 1
    }
}
