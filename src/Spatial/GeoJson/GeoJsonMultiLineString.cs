using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.Operation;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Represents a GeoJson MultiLineString structure <see href="http://geojson.org/geojson-spec.html#multilinestring"/>
    /// </summary>
    [DataContract(Name = "MultiLineString", Namespace = "http://geojson.org/")]
    public sealed class GeoJsonMultiLineString : GeoJsonGeometry
    {
        private readonly IList<LineGeometry> lines;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonMultiLineString"/> class.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        [JsonConstructor]
        public GeoJsonMultiLineString(double[][][] coordinates)
        {
            this.Coordinates = coordinates;
            // GeoJSON positions are [longitude, latitude] while Location takes latitude first,
            // hence the swapped indices. For example, [2.35, 48.85] becomes Location(48.85, 2.35).
            // A third value is ignored, and fewer than two values throw.
            this.lines = this.Coordinates.Select(coordinate => new LineGeometry(coordinate.Select(c => new Location(c[1], c[0])).ToArray())).ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonMultiLineString"/> class.
        /// </summary>
        /// <param name="lines">The lines.</param>
        public GeoJsonMultiLineString(IList<LineGeometry> lines)
        {
            this.lines = lines;
            // The reverse mapping writes two values per point, longitude first, so elevation is
            // never written.
            this.Coordinates = this.lines.Select(line => line.Points.Select(location => new[] { location.Longitude, location.Latitude }).ToArray()).ToArray();
        }

        /// <summary>
        /// Gets the MultiLineString geoJSON structure
        /// </summary>
        /// <remarks>
        /// <para>
        /// Each array item denotes a LineString
        /// </para>
        /// <para>
        /// Each array item in a LineString denotes a Point
        /// </para>
        /// </remarks>
        [JsonInclude]
        [JsonPropertyName("coordinates")]
        public double[][][] Coordinates { get; }

        /// <summary>
        /// This must match the string the converter switches on, including case.
        /// </summary>
        internal override string Type => "MultiLineString";
    }
}
