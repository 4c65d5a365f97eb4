using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Represents the base class from which all geo json geometry derives
    /// </summary>
    [JsonConverter(typeof(GeoJsonGeometryConverter))]
    [KnownType(typeof(GeoJsonPolygon))]
    [KnownType(typeof(GeoJsonMultiPolygon))]
    [KnownType(typeof(GeoJsonMultiLineString))]
    public abstract class GeoJsonGeometry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonGeometry"/> class.
        /// </summary>
        protected GeoJsonGeometry()
        {
        }

        /// <summary>
        /// Gets or sets the geometry type (Polygon or MultiPolygon)
        /// </summary>
        [JsonPropertyName("type")]
        public string TypeSerialized
        {
            // Writes the concrete class's discriminator under "type".
            get => this.Type;
            // The incoming "type" value is discarded on read, because the concrete class chosen by
            // the converter fixes Type.
            set { }
        }

        [JsonIgnore]
        internal abstract string Type { get; }
    }
}
