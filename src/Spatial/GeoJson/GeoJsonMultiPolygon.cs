using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Represents a MultiPolygon defined in the GeoJson RFC7946
    /// </summary>
    /// <seealso cref="GeoJsonGeometry"/>
    [DataContract(Name = "MultiPolygon", Namespace = "http://geojson.org/")]
    public sealed class GeoJsonMultiPolygon : GeoJsonGeometry
    {
        private readonly ReadOnlyCollection<GeoJsonPolygon> items;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonMultiPolygon"/> class.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        [JsonConstructor]
        public GeoJsonMultiPolygon(double[][][][] coordinates)
        {
            // The deserializer supplies "coordinates" through this constructor by matching the
            // parameter name to the property.
            this.Coordinates = coordinates;

            // Each polygon needs at least one ring, the exterior, or ConvertFromDoubleArray
            // rejects it.
            var items = this.Coordinates.Select(GeoJsonSerializer.ConvertFromDoubleArray).ToArray();
            this.items = new ReadOnlyCollection<GeoJsonPolygon>(items);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonMultiPolygon"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        public GeoJsonMultiPolygon(IEnumerable<GeoJsonPolygon> items)
        {
            // Null polygons are rejected before the copy. Later changes to the source sequence do
            // not affect Items.
            ValidationHelper.AllItemsAreNotNull(items);
            this.items = new ReadOnlyCollection<GeoJsonPolygon>(items.ToArray());
            // Coordinates are rebuilt from the polygons, so every position is written as three
            // numbers, X, Y and Z. Items and Coordinates are set together and stay consistent.
            this.Coordinates = this.items.Select(item => GeoJsonSerializer.ConvertToDoubleArray(item)).ToArray();
        }

        /// <summary>
        /// Gets the MultiPolygon geoJSON structure
        /// </summary>
        /// <remarks>
        /// <para>
        /// A polygon is defined by the array of items
        /// </para>
        /// <para>
        /// Each array item of a polygon should have at least one array item, denoting exterior ring and interior rings in that order
        /// </para>
        /// <para>
        /// Each array item of interior and exterior rings denotes each point in the specified ring.
        /// First and last items should be the same. Each point consisting of a three dimensional double precision number across the array, denoting longitude, latitude and elevation.
        /// </para>
        /// </remarks>
        [JsonInclude]
        [JsonPropertyName("coordinates")]
        public double[][][][] Coordinates { get; }

        /// <summary>
        /// Gets the polygons that construct shape
        /// </summary>
        [JsonIgnore]
        public ReadOnlyCollection<GeoJsonPolygon> Items => this.items;

        /// <summary>
        /// This must match the string the converter switches on.
        /// </summary>
        internal override string Type => "MultiPolygon";
    }
}
