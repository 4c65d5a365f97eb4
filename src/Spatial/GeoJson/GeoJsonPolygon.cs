using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Represents a GeoJson polygon
    /// </summary>
    /// <seealso cref="GeoJsonGeometry" />
    public sealed class GeoJsonPolygon : GeoJsonGeometry
    {
        private readonly GeoJsonLinearRing exteriorRing;
        private readonly ReadOnlyCollection<GeoJsonLinearRing> interiorRings;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonPolygon"/> class.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        [JsonConstructor]
        public GeoJsonPolygon(double[][][] coordinates)
        {
            // The deserializer supplies "coordinates" through this constructor by parameter name.
            // Ring closure and orientation are not checked.
            this.Coordinates = coordinates;
            // Index 0 is always the exterior ring, so an empty coordinates array throws here.
            this.exteriorRing = GeoJsonSerializer.ConvertFromDoubleArray(this.Coordinates[0]);
            // All rings after the first are interior. With 3 rings there are 2 interior rings, and
            // with 1 ring there are none.
            GeoJsonLinearRing[] items = new GeoJsonLinearRing[this.Coordinates.Length - 1];
            for (int i = 1; i < this.Coordinates.Length; i++)
            {
                items[i - 1] = GeoJsonSerializer.ConvertFromDoubleArray(this.Coordinates[i]);
            }

            this.interiorRings = new ReadOnlyCollection<GeoJsonLinearRing>(items);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonPolygon"/> class.
        /// </summary>
        /// <param name="exteriorRing">The exterior ring.</param>
        /// <param name="interiorRings">The interior rings.</param>
        public GeoJsonPolygon(GeoJsonLinearRing exteriorRing, IEnumerable<GeoJsonLinearRing> interiorRings)
        {
            // A null interiorRings is not checked here and throws at ToArray below.
            ValidationHelper.IsNotNull(exteriorRing);

            this.exteriorRing = exteriorRing;
            this.interiorRings = new ReadOnlyCollection<GeoJsonLinearRing>(interiorRings.ToArray());
            // Coordinates are derived from the rings, with three values per position.
            this.Coordinates = GeoJsonSerializer.ConvertToDoubleArray(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonPolygon"/> class.
        /// </summary>
        /// <param name="polygon">The polygon.</param>
        public GeoJsonPolygon(Polygon polygon)
            : this(GeoJsonLinearRing.FromLinearRing(polygon.ExteriorRing), new ReadOnlyCollection<GeoJsonLinearRing>(polygon.InteriorRings.Select(GeoJsonLinearRing.FromLinearRing).ToArray()))
        {
            this.Coordinates = GeoJsonSerializer.ConvertToDoubleArray(this);
        }

        /// <summary>
        /// Gets the Polygon geoJSON structure
        /// </summary>
        /// <remarks>
        /// <para>
        /// First array item denotes the exterior ring, and second items the interior ring.
        /// </para>
        /// <para>
        /// Each array item in a ring denotes a Point
        /// </para>
        /// </remarks>
        [JsonInclude]
        [JsonPropertyName("coordinates")]
        public double[][][] Coordinates { get; }

        /// <summary>
        /// Gets the exterior ring.
        /// </summary>
        [JsonIgnore]
        public GeoJsonLinearRing ExteriorRing => this.exteriorRing;

        /// <summary>
        /// Gets the interior rings.
        /// </summary>
        [JsonIgnore]
        public ReadOnlyCollection<GeoJsonLinearRing> InteriorRings => this.interiorRings;

        internal override string Type => "Polygon";
    }
}
