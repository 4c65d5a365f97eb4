/*
 * A network element with a geometry, identifiers, and element and network types, exchanged as a
 * data contract. The KnownType list lets the serializer carry Link and both geometry classes where
 * Element or IGeometry is declared.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Operation
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [KnownType(typeof(Link))]
    [KnownType(typeof(LineGeometry))]
    [KnownType(typeof(PointGeometry))]
    public class Element
    {
        /// <summary>
        /// Id and Last are not data members, and DataContractSerializer runs no constructor, so a
        /// deserialized Element has Id 0 and Last false rather than true.
        /// </summary>
        public Element()
        {
            Last = true;
        }

        public Element(IGeometry geometry)
            : this()
        {
            Contract.Requires(geometry != null);
            Geometry = geometry;
        }

        public int Id { get; set; }

        [DataMember]
        public DateTime CreationDate { get; set; }

        public bool Last { get; set; }

        [DataMember]
        public IGeometry Geometry { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

        [DataMember]
        public string TagName { get; set; }

        [DataMember]
        public ElementType ElementType { get; set; }

        [DataMember]
        public NetworkType NetworkType { get; set; }
    }
}
