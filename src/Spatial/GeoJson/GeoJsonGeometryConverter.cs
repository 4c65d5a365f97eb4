/*
 * Reads and writes JSON for the abstract GeoJsonGeometry by dispatching on the GeoJSON "type" name
 * to one of three concrete classes. Read parses the value into a JsonElement, finds the type name,
 * then deserializes the same JSON again as that concrete class. Write casts the value to its
 * concrete class before serializing it.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Convert a GeoJson geometry from JSON to a .NET type instance and vice versa.
    /// </summary>
    /// <seealso cref="JsonConverter{GeoJsonGeometry}" />
    public class GeoJsonGeometryConverter : JsonConverter<GeoJsonGeometry>
    {
        private const string Type = "type";

        /// <inheritdoc />
        public override GeoJsonGeometry Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The whole value is read into an element first, so the type property can be looked up
            // wherever it sits in the object.
            var jsonNode = JsonSerializer.Deserialize<JsonElement>(ref reader, options);
            if (jsonNode.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            // The lowercase "type" is tried first and "Type" only if it is missing.
            if (!jsonNode.TryGetProperty(Type, out var typeNode) &&
                !jsonNode.TryGetProperty("Type", out typeNode))
            {
                throw new JsonException("Missing type property");
            }

            var type = typeNode.GetString();
            // The names are matched case-sensitively, so "polygon" falls to the default branch and
            // throws.
            var geoJsonGenericType = type switch
            {
                "Polygon" => typeof(GeoJsonPolygon),
                "MultiPolygon" => typeof(GeoJsonMultiPolygon),
                "MultiLineString" => typeof(GeoJsonMultiLineString),
                _ => throw new NotSupportedException($"{type} is not a supported geojson type")
            };

            // JsonElement.ToString returns the object's raw JSON text, which is parsed again as
            // the chosen concrete type.
            var geoJson = (GeoJsonGeometry)JsonSerializer.Deserialize(jsonNode.ToString(), geoJsonGenericType, options);
            return geoJson;
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, GeoJsonGeometry value, JsonSerializerOptions options)
        {
            // Each case casts to the concrete class so that class's own members, such as
            // coordinates, are written.
            switch (value.Type)
            {
                case "Polygon": JsonSerializer.Serialize(writer, (GeoJsonPolygon)value, options);
                    break;
                case "MultiPolygon": JsonSerializer.Serialize(writer, (GeoJsonMultiPolygon)value, options);
                    break;
                case "MultiLineString": JsonSerializer.Serialize(writer, (GeoJsonMultiLineString)value, options);
                    break;
                default:
                    throw new NotSupportedException($"{value.Type} is not a supported geojson type");
            }
        }
    }
}
