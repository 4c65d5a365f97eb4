/*
 * An Element subtype that adds length, material, section type and section area as data members.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Operation
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class Link : Element
    {
        public Link()
        {
        }

        public Link(IGeometry geometry)
            : base(geometry)
        {
            // This constructor accepts only a LineGeometry; any other IGeometry makes the cast
            // throw InvalidCastException.
            Length = (Decimal)((LineGeometry)geometry).Length;
        }

        [DataMember]
        public decimal Length { get; set; }

        [DataMember]
        public string Material { get; set; }

        [DataMember]
        public string SectionType { get; set; }

        [DataMember]
        public decimal SectionArea { get; set; }
    }
}
