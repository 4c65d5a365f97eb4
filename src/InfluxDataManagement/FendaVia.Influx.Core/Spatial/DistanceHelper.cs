using System;
using FendaVia.Em2s;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx
{
    /// <summary>
    /// Distances between geographic positions.
    /// </summary>
    public static class DistanceHelper
    {
        /// <summary>
        /// Mean radius of the Earth in metres (the one behind <see cref="GeometryHelper.DegreesToMeter"/>).
        /// </summary>
        public const double EarthRadiusMeters = GeometryHelper.DegreesToMeter * 180.0 / Math.PI;

        /// <summary>
        /// Great-circle (haversine) distance in metres between two WGS84 positions.
        /// </summary>
        public static double ComputeDistance(Location from, Location to)
        {
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }

            if (to == null)
            {
                throw new ArgumentNullException(nameof(to));
            }

            double lat1 = ToRadians(from.Latitude);
            double lat2 = ToRadians(to.Latitude);
            double deltaLat = lat2 - lat1;
            double deltaLon = ToRadians(to.Longitude - from.Longitude);

            double a = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2)
                       + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return EarthRadiusMeters * c;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}
