/*
 * Grid encoding choices, None or PNG compression, serialized by data contract, with None as the
 * default 0.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.DataServices;

[DataContract(Name ="GridCompression", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public enum GridCompression
{
    [EnumMember]
    None,
    [EnumMember]
    PngCompression
}
