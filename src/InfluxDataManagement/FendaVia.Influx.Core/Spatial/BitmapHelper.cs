using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
    /// <summary>
    /// Draws geographic polygons on rasters (see <see cref="ProjectedBitmap"/>), e.g. to find the center of an area.
    /// </summary>
    public static class BitmapHelper
    {
        /// <summary>
        /// Number of cells along the longest side of the polygon's bounding box.
        /// </summary>
        public const int Resolution = 256;

        /// <summary>
        /// Draws the polygon whose ring is <paramref name="points"/> (WGS84 positions, closed or not).
        /// </summary>
        public static ProjectedBitmap DrawImageFromPoints(IEnumerable<Location> points)
        {
            var ring = (points ?? throw new ArgumentNullException(nameof(points))).Where(p => p != null).ToArray();
            if (ring.Length == 0)
            {
                throw new ArgumentException("The polygon has no point.", nameof(points));
            }

            double minLon = ring.Min(p => p.Longitude);
            double maxLon = ring.Max(p => p.Longitude);
            double minLat = ring.Min(p => p.Latitude);
            double maxLat = ring.Max(p => p.Latitude);
            var fallback = new Location(ring.Average(p => p.Latitude), ring.Average(p => p.Longitude));

            // keep the cells square on the ground: a degree of longitude shrinks with the latitude
            double lonScale = Math.Max(Math.Cos((minLat + maxLat) / 2 * Math.PI / 180.0), 1e-6);
            double groundWidth = (maxLon - minLon) * lonScale;
            double groundHeight = maxLat - minLat;
            double side = Math.Max(groundWidth, groundHeight);
            if (side <= 0)
            {
                return new ProjectedBitmap(new bool[1, 1], minLon, minLat, 0, 0, fallback);
            }

            double cellGround = side / Resolution;
            int width = Math.Max(1, (int)Math.Ceiling(groundWidth / cellGround));
            int height = Math.Max(1, (int)Math.Ceiling(groundHeight / cellGround));
            double cellWidth = maxLon > minLon ? (maxLon - minLon) / width : cellGround / lonScale;
            double cellHeight = maxLat > minLat ? (maxLat - minLat) / height : cellGround;

            var cells = new bool[width, height];
            for (int y = 0; y < height; y++)
            {
                double latitude = minLat + (y + 0.5) * cellHeight;
                for (int x = 0; x < width; x++)
                {
                    double longitude = minLon + (x + 0.5) * cellWidth;
                    cells[x, y] = IsInside(ring, longitude, latitude);
                }
            }

            return new ProjectedBitmap(cells, minLon, minLat, cellWidth, cellHeight, fallback);
        }

        // even-odd rule
        private static bool IsInside(Location[] ring, double longitude, double latitude)
        {
            bool inside = false;
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                var a = ring[i];
                var b = ring[j];
                if ((a.Latitude > latitude) != (b.Latitude > latitude)
                    && longitude < (b.Longitude - a.Longitude) * (latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                {
                    inside = !inside;
                }
            }

            return inside;
        }
    }
}
