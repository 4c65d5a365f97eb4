/*
 * Turns geometries into GeoJSON text and back, going through GeoJsonConverter and the GeoJSON
 * classes. It also converts between rings and polygons and the nested double arrays used for the
 * "coordinates" member, which the GeoJSON classes call from their constructors.
 */
using System.Linq;
using System.Text.Json;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Serialize geometries with GeoJson format
    /// </summary>
    public static class GeoJsonSerializer
    {
        /// <summary>
        /// Serializes the specified geometry to GeoJson
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <returns>JSON representation of the geometry</returns>
        public static string Serialize(IGeometry geometry)
        {
            ValidationHelper.IsNotNull(geometry);
            var geoJson = GeoJsonConverter.FromGeometry(geometry);
            return JsonSerializer.Serialize(geoJson);
        }

        /// <summary>
        /// Deserializes the specified JSON.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <returns>New instance of geometry class deserialized from JSON</returns>
        public static IGeometry Deserialize(string json)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(json);
            // This is a plain substring test on the raw text, done before any parsing. For
            // example, {"type":"Polygon",...} passes. Text whose only type is "MultiPolygon" does
            // not contain the quoted text "Polygon" and is rejected below.
            if (json.Contains("\"Polygon\""))
            {
                // The cast to GeoJsonGeometry makes the attribute-registered converter choose the
                // concrete class from the type property.
                var geoJson = (GeoJsonGeometry)JsonSerializer.Deserialize(json, typeof(GeoJsonGeometry));
                return GeoJsonConverter.ToGeometry(geoJson);
            }

            throw new System.NotSupportedException(SpatialResources.OnlyPolygonSupported);
        }

        internal static double[][] ConvertToDoubleArray(GeoJsonLinearRing linearRing)
        {
            ValidationHelper.IsNotNull(linearRing);
            // Three values are written for every point (X, Y, Z), even when a point was read with
            // only two.
            return linearRing.Select(coordinate => new[] { coordinate.X, coordinate.Y, coordinate.Z }).ToArray();
        }

        internal static GeoJsonLinearRing ConvertFromDoubleArray(double[][] linearRing)
        {
            ValidationHelper.IsNotNull(linearRing);
            return new GeoJsonLinearRing(
                linearRing.Select(coordinate =>
                {
                    // Points may have two or three values. Any other length throws while the
                    // ring's constructor copies the sequence to an array.
                    if (coordinate.Length == 2)
                    {
                        return new Coordinate(coordinate[0], coordinate[1]);
                    }
                    else if (coordinate.Length == 3)
                    {
                        return new Coordinate(coordinate[0], coordinate[1], coordinate[2]);
                    }

                    throw new System.NotSupportedException(SpatialResources.CoordinatesNotSupported);
                }));
        }

        /// <summary>
        /// Turns a polygon into GeoJSON ring order. For example, a polygon with 2 interior rings
        /// gives an array of 3 rings: index 0 is the exterior ring and indexes 1 and 2 are the
        /// interior rings.
        /// </summary>
        internal static double[][][] ConvertToDoubleArray(GeoJsonPolygon polygon)
        {
            ValidationHelper.IsNotNull(polygon);
            // The exterior ring first, and the rest are the interior rings
            var rings = new double[1 + polygon.InteriorRings.Count][][];
            rings[0] = ConvertToDoubleArray(polygon.ExteriorRing);
            for (int i = 0; i < polygon.InteriorRings.Count; i++)
            {
                rings[i + 1] = ConvertToDoubleArray(polygon.InteriorRings[i]);
            }

            return rings;
        }

        internal static GeoJsonPolygon ConvertFromDoubleArray(double[][][] polygon)
        {
            ValidationHelper.IsNotNull(polygon);
            // At least one ring is required, because index 0 is read as the exterior ring. Any
            // rings after it become interior rings.
            ValidationHelper.IsGreaterOrEqualThan(polygon.Length, 1);
            return new GeoJsonPolygon(ConvertFromDoubleArray(polygon[0]), polygon.Skip(1).Select(linearRing => ConvertFromDoubleArray(linearRing)));
        }
    }
}
