/*
 * Carries a numeric identifier, a name and an untyped options object as one serializable entry.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx;

[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
public class SequentialSchedulerTaskOptionsItem
{
    [DataMember]
    public int Identifier { get; set; }

    [DataMember]
    public string? Name { get; set; }

    [DataMember]
    public object? Options { get; set; }
}
