/*
 * Carries one gate segment of a sewer profile for serialization, with its position, invert,
 * height, an optional level and an inverted-invert flag under camel-cased names.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    public class SewerGate : SewerSection
    {
        [DataMember(Name = "position")]
        public double Position { get; set; }

        [DataMember(Name = "invertedInvert")]
        public bool InvertedInvert { get; set; }

        [DataMember(Name = "level")]
        public double? Level { get; set; }

        [DataMember(Name = "invert")]
        public double Invert { get; set; }

        [DataMember(Name = "height")]
        public double Height { get; set; }
    }
}
