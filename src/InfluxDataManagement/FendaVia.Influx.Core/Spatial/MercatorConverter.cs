using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Helper for convert coordinates
    /// </summary>
    public static class MercatorConverter
    {
        private static readonly double OriginShiftDividedBy180 = 111319.49079327358;
        /// <summary>
        /// π/360 and π/180 are precomputed, so no division is needed on each call.
        /// </summary>
        private static readonly double PiDividedBy360 = 0.008726646259971648;
        private static readonly double PiDividedBy180 = 0.017453292519943295;

        /// <summary>
        /// Convert longitude to x in Mercator projection
        /// </summary>
        /// <param name="lon"></param>
        /// <returns></returns>
        public static double LongitudeToX(double lon)
        {
            // Linear in longitude: 180 degrees gives 180 × 111319.49 ≈ 20037508.34.
            return lon * OriginShiftDividedBy180;
        }

        /// <summary>
        /// Convert latitude to y in Mecator projection
        /// </summary>
        /// <param name="lat"></param>
        /// <returns></returns>
        public static double LatitudeToY(double lat)
        {
            // Latitude 0 gives tan(π/4) = 1 and so y = 0. At -90 the tangent is 0 and the result
            // is negative infinity.
            return Math.Log(Math.Tan((90 + lat) * PiDividedBy360)) / PiDividedBy180 * OriginShiftDividedBy180;
        }

        /// <summary>
        /// Converts WGS84 to Mercator
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Coordinate ToMercator(Location location)
        {
            return new Coordinate(LongitudeToX(location.Longitude), LatitudeToY(location.Latitude));
        }

        /// <summary>
        /// Converts WGS84 to Mercator
        /// </summary>
        /// <param name="bounds"></param>
        /// <returns></returns>
        public static GeoBound WgsToMercator(GeoBound bounds)
        {
            // GeoBound takes north, south, east, west. Latitudes go through LatitudeToY and
            // longitudes through LongitudeToX.
            return new GeoBound(MercatorConverter.LatitudeToY(bounds.North), MercatorConverter.LatitudeToY(bounds.South), MercatorConverter.LongitudeToX(bounds.East), MercatorConverter.LongitudeToX(bounds.West));
        }
    }
}
