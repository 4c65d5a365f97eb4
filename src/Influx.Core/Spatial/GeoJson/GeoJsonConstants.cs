/*
 * Holds GeoJSON geometry type names and an XML namespace as string constants visible only inside
 * this assembly.
 */
namespace FendaVia.Influx.Spatial.GeoJson
{
    internal static class GeoJsonConstants
    {
        public const string GeometryTypeName = "Geometry";
        public const string PolygonTypeName = "Polygon";
        public const string MultiLineStringTypeName = "MultiLineString";
        public const string MultiPolygonTypeName = "MultiPolygon";

        public const string XmlNamespace = "http://geojson.org/";
    }
}
