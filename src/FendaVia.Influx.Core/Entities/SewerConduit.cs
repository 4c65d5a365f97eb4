/*
 * Carries one conduit segment of a sewer profile for serialization. It holds the water levels at
 * both ends as client instant values, plus invert, roof and ground values for the upstream and
 * downstream ends. The serialized member names are camel-cased.
 */
using System.Runtime.Serialization;
using JetBrains.Annotations;
using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    public class SewerConduit : SewerSection
    {
        [DataMember(Name = "upstreamLevel")]
        public ClientInstantValue UpstreamLevel { get; set; }
        [DataMember(Name = "downstreamLevel")]
        public ClientInstantValue DownstreamLevel { get; set; }
        [DataMember(Name = "upstreamInvert")]
        public double UpstreamInvert { get; set; }
        [DataMember(Name = "downstreamInvert")]
        public double DownstreamInvert { get; set; }
        [DataMember(Name = "upstreamRoof")]
        public double UpstreamRoof { get; set; }
        [DataMember(Name = "downstreamRoof")]
        public double DownstreamRoof { get; set; }
        [DataMember(Name = "upstreamGround")]
        public double? UpstreamGround { get; set; }
        [DataMember(Name = "downstreamGround")]
        public double DownstreamGround { get; set; }
    }
}
