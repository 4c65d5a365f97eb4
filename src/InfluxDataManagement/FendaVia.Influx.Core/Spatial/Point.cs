using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Point
    /// </summary>
    public class Point : Location, IGeometry
    {
        /// <summary>
        /// Creates a new instance of <see cref="Point"/> from a location
        /// </summary>
        /// <param name="location">A location</param>
        public Point(Location location)
        {
            // The values are copied, so later changes to location do not move the point.
            this.Latitude = location.Latitude;
            this.Longitude = location.Longitude;
        }

        /// <summary>
        /// Creates a new instance of geoposition
        /// </summary>
        /// <param name="latitude">The latitude in degrees, in the range -90 to +90.</param>
        /// <param name="longitude">The longitude in degrees, in the range -180 to +180.</param>
        public Point(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        /// <summary>
        /// Gets the center of the point.
        /// </summary>
        /// <returns>
        /// The location of the point.
        /// </returns>
        public Location Center
        {
            // A new Location is returned on each call, so changing it does not move the point.
            get { return new Location(this.Latitude, this.Longitude); }
        }
    }
}
