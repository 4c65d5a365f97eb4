/*
 * Describes a latitude and longitude box, serialized as a data contract, with its width, height
 * and an edge-inclusive containment test.
 */
namespace FendaVia.Influx.Spatial
{
    #region Namespace Using

    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    #endregion 

    [DataContract(Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    public class GeoBound
    {
        /// <summary>
        /// ValidationHelper checks south against north and west against east only here; the public
        /// setters accept any later value, so Width and Height can then come out negative.
        /// </summary>
        public GeoBound(double north, double south, double east, double west)
        {
            ValidationHelper.IsLessOrEqualThan(south, north, "south");
            ValidationHelper.IsLessOrEqualThan(west, east, "west");

            this.North = north;
            this.South = south;
            this.West = west;
            this.East = east;
        }
        
        [DataMember]
        public double North { get; set; }

        [DataMember]
        public double South { get; set; }

        [DataMember]
        public double West { get; set; }

        [DataMember]
        public double East { get; set; }

        public double Width 
        { 
            get { return this.East - this.West; }
        }

        public double Height
        {
            get { return this.North - this.South;}
        }

        /// <summary>
        /// All four edges count as inside, and longitude is compared directly between West and
        /// East, so the box is one contiguous longitude span.
        /// </summary>
        public bool IsLocationInside(Location location)
        {
            return location.Longitude >= this.West && location.Longitude <= this.East && location.Latitude <= this.North && location.Latitude >= this.South;
        }
    }
}
