/*
 * A single-location geometry whose centre is the location itself, with value equality on latitude
 * and longitude.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Spatial;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class PointGeometry : IGeometry
    {
        public PointGeometry(Location point)
        {
            Point = point;
        }

        [DataMember]
        public Location Point { get; set; }

        public Location Center
        {
            get { return Point; }
        }

        public override bool Equals(Object obj)
        {
            PointGeometry otherPoint = obj as PointGeometry;
            return otherPoint != null && this.Point.Latitude == otherPoint.Point.Latitude && this.Point.Longitude == otherPoint.Point.Longitude;
        }

        public override int GetHashCode()
        {
            // The two coordinate texts are joined with no separator, so latitude 1 with longitude
            // 12 and latitude 11 with longitude 2 both give "112" and share a hash. Equals still
            // tells them apart.
            return (Point.Latitude.ToString() + Point.Longitude.ToString()).GetHashCode();
        }
    }
}
