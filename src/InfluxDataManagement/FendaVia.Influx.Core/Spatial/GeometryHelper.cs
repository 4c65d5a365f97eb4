/*
 * Provides geometry utilities over Coordinate and Location values: a plain arithmetic mean of
 * coordinates, a spherical centre of latitude/longitude points, a fixed degree-to-metre scale, and
 * an equilateral triangle polygon. Both Center overloads project each point onto the unit sphere,
 * average the resulting vectors, and turn the mean vector back into longitude and latitude.
 * LinearRing.Center relies on the Location overload.
 */
using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Helper for geometry calculations
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Average of a coordinates
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public static Coordinate Average(this IEnumerable<Coordinate> coordinates)
        {
            // Count() walks the sequence once for this check, and the loop below walks it again,
            // so a lazily built sequence is evaluated twice.
            ValidationHelper.IsNotNull(coordinates);
            ValidationHelper.IsGreaterThan(coordinates.Count(), 0);

            // Kept as a double so the final divisions are floating-point.
            double count = 0;
            double x = 0;
            double y = 0;
            double z = 0;
            foreach (var coordinate in coordinates)
            {
                x += coordinate.X;
                y += coordinate.Y;
                z += coordinate.Z;
                count += 1;
            }
            // Each axis, Z included, is a plain mean: (0,0,0) and (2,4,6) give (1,2,3). No
            // spherical handling is applied, unlike Center.
            return new Coordinate(x / count, y / count, z / count);
        }

        /// <summary>
        /// Center of geoemtries
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public static Coordinate Center(this IEnumerable<Coordinate> coordinates)
        {
            ValidationHelper.IsNotNull(coordinates);
            ValidationHelper.IsGreaterThan(coordinates.Count(), 0);

            // X is read as longitude and Y as latitude, both in degrees; Z is not used.
            int total = coordinates.Count();
            double x = 0;
            double y = 0;
            double z = 0;
            foreach (var coordinate in coordinates)
            {
                // Convert lat/long to radians
                double lat = coordinate.Y * Math.PI / 180.0;
                double lon = coordinate.X * Math.PI / 180.0;
                // Maps the point to a unit vector: longitude 90, latitude 0 gives (0,1,0).
                double a = Math.Cos(lat) * Math.Cos(lon);
                double b = Math.Cos(lat) * Math.Sin(lon);
                double c = Math.Sin(lat);
                // Sum mean cartesian values
                x += a;
                y += b;
                z += c;
            }

            // Averaging vectors rather than angles handles the wrap at ±180: longitudes 179 and
            // -179 at latitude 0 give a mean near (-1,0,0), so longitude 180 rather than 0.
            x = x / total;
            y = y / total;
            z = z / total;
            // For inputs (lon 0, lat 0) and (lon 90, lat 0), the mean (0.5,0.5,0) gives longitude
            // 45 and latitude 0. Antipodal inputs cancel to a zero vector, which Atan2 turns into
            // 0.
            double centralLongitude = Math.Atan2(y, x);
            double centralSquareRoot = Math.Sqrt(x * x + y * y);
            double centralLatitude = Math.Atan2(z, centralSquareRoot);
            // The result is built with longitude first and latitude second, matching how X and Y
            // were read.
            return new Coordinate(centralLongitude * 180.0 / Math.PI, centralLatitude * 180.0 / Math.PI);
        }

        /// <summary>
        /// Center of geoemtries
        /// </summary>
        /// <param name="locations"></param>
        /// <returns></returns>
        public static Location Center(this IEnumerable<Location> locations)
        {
            ValidationHelper.IsNotNull(locations);
            ValidationHelper.IsGreaterThan(locations.Count(), 0);

            int total = locations.Count();
            double x = 0;
            double y = 0;
            double z = 0;
            foreach (var coordinate in locations)
            {
                // Convert lat/long to radians
                double lat = coordinate.Latitude * Math.PI / 180.0;
                double lon = coordinate.Longitude * Math.PI / 180.0;
                double a = Math.Cos(lat) * Math.Cos(lon);
                double b = Math.Cos(lat) * Math.Sin(lon);
                double c = Math.Sin(lat);
                // Sum mean cartesian values
                x += a;
                y += b;
                z += c;
            }

            x = x / total;
            y = y / total;
            z = z / total;
            double centralLongitude = Math.Atan2(y, x);
            double centralSquareRoot = Math.Sqrt(x * x + y * y);
            double centralLatitude = Math.Atan2(z, centralSquareRoot);
            // Location takes latitude first, the reverse of the Coordinate overload's argument
            // order.
            return new Location(centralLatitude * 180.0 / Math.PI, centralLongitude * 180.0 / Math.PI);
        }

        /// <summary>
        /// Degrees meters relation
        /// </summary>
        public const double DegreesToMeter = 111195;

        /// <summary>
        /// Transform degrees to meters
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double GetMetersFromDegrees(double degrees)
        {
            // One degree is treated as 111195 metres whatever the latitude or direction: 0.01
            // degrees gives 1111.95 metres.
            return degrees * GeometryHelper.DegreesToMeter;
        }

        /// <summary>
        /// Transform meters to degrees
        /// </summary>
        /// <param name="meters"></param>
        /// <returns></returns>
        public static double GetDegreesFromMeters(double meters)
        {
            // Inverse of GetMetersFromDegrees: 1111.95 metres gives 0.01 degrees.
            return meters / GeometryHelper.DegreesToMeter;
        }

        /// <summary>
        /// Build equilateral triangle
        /// </summary>
        /// <param name="center">Center of the arc</param>
        /// <param name="radious"></param>
        /// <returns></returns>
        public static Polygon BuildEquilateralTriangle(Location center, float radious)
        {
            double angle1 = 2 * Math.PI / 3;
            double angle2 = angle1 * 2;

            double ox = 0;
            // The first vertex sits radious degrees due north of the centre. Offsets are added
            // straight to latitude and longitude, so radious is in degrees.
            double oy = 0f + radious;

            // This is a 2D rotation of (ox, oy). With radious 1, angle1 gives (-0.866, -0.5) and
            // angle2 gives (0.866, -0.5), the south-west and south-east vertices.
            double x1 = ox * Math.Cos(angle1) - oy * Math.Sin(angle1);
            double y1 = ox * Math.Sin(angle1) + oy * Math.Cos(angle1);

            double x2 = ox * Math.Cos(angle2) - oy * Math.Sin(angle2);
            double y2 = ox * Math.Sin(angle2) + oy * Math.Cos(angle2);

            // y offsets go to latitude and x offsets to longitude; the first vertex is repeated at
            // the end to close the ring.
            return new Polygon(new LinearRing(new Location(oy + center.Latitude, ox + center.Longitude), new Location(y1 + center.Latitude, x1 + center.Longitude), new Location(y2 + center.Latitude, x2 + center.Longitude), new Location(oy + center.Latitude, ox + center.Longitude)));
        }
    }
}
