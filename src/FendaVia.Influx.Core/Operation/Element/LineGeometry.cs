/*
 * A line geometry built from an ordered array of locations. It has a centre, plus value equality
 * and a hash that agree with each other.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Spatial;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace FendaVia.Influx.Operation
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class LineGeometry : IGeometry
    {
        public LineGeometry(params Location[] points)
        {
            Points = points;
        }

        public Location Center
        {
            get
            {
                // Takes the plain arithmetic mean of each coordinate, so points (0,0) and (2,4)
                // give the centre (1,2).
                return new Location(Points.Average(x => x.Latitude), Points.Average(x => x.Longitude));
            }
        }

        [DataMember]
        public Location[] Points { get; set; }

        public int Length { get; private set; }

        public override bool Equals(Object obj)
        {
            var otherLine = obj as LineGeometry;

            // Points are compared pairwise by index, so the same points in reverse order make an
            // unequal line.
            if (otherLine == null || this.Points.Length != otherLine.Points.Length)
            {
                return false;
            }

            for (int i = 0; i < this.Points.Length; ++i)
            {
                if (this.Points[i].Latitude != otherLine.Points[i].Latitude ||
                    this.Points[i].Longitude != otherLine.Points[i].Longitude)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Equal lines write the same "lat,lon " text for each point and so hash alike. String
            // hashes in .NET Core differ between processes, so this value must not be stored.
            StringBuilder sb = new StringBuilder();
            foreach (var p in this.Points)
            {
                sb.Append(p.Latitude);
                sb.Append(",");
                sb.Append(p.Longitude);
                sb.Append(" ");
            }

            return sb.ToString().GetHashCode();
        }
    }
}
