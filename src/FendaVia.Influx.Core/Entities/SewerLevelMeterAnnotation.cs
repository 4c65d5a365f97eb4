/*
 * Adds a client instant value, serialized as displayValue, to a positioned text annotation for
 * level meters.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    public class SewerLevelMeterAnnotation : SewerAnnotation
    {
        [DataMember(Name = "displayValue")]
        public ClientInstantValue InstantValue { get; set; }
    }
}
