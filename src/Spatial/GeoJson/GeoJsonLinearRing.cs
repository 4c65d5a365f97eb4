using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial.GeoJson
{
    /// <summary>
    /// Represents a linear ring of points used in geoJson geometries
    /// </summary>
    /// <seealso cref="ReadOnlyCollection{Coordinate}" />
    public sealed class GeoJsonLinearRing : ReadOnlyCollection<Coordinate>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonLinearRing"/> class.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        public GeoJsonLinearRing(IEnumerable<Coordinate> coordinates)
            : base(coordinates.ToArray())
        {
            // This check runs after the base constructor has already called ToArray, so a null
            // sequence fails there first. The coordinates are copied, so later changes to the
            // source are not seen.
            ValidationHelper.IsNotNull(coordinates);
        }

        /// <summary>
        /// Construct <see cref="GeoJsonLinearRing" /> from a <see cref="LinearRing" />
        /// </summary>
        /// <param name="linearRing">The linear ring</param>
        /// <returns>The GeoJsonLinearRing</returns>
        public static GeoJsonLinearRing FromLinearRing(LinearRing linearRing)
        {
            // Point order is kept as given. The closing point is neither added nor checked.
            return new GeoJsonLinearRing(linearRing.Select(l => Coordinate.FromLocation(l)));
        }

        /// <summary>
        /// Converts a number of <see cref="GeoJsonLinearRing" /> rings to one or more <see cref="LinearRing" />s
        /// </summary>
        /// <param name="linearRings">The geoJson rings</param>
        /// <returns>A sequence of <see cref="LinearRing" />s</returns>
        public static IEnumerable<LinearRing> ToLinearRings(IEnumerable<GeoJsonLinearRing> linearRings)
        {
            // The conversion is lazy: rings are converted when the result is enumerated, and again
            // on each further enumeration.
            return linearRings.Select(r => r.ToLinearRing());
        }

        /// <summary>
        /// Creates a linear ring from this GeoJSon instance.
        /// </summary>
        /// <returns>A <see cref="LinearRing"/> instance.</returns>
        public LinearRing ToLinearRing()
        {
            return new LinearRing(this.Select(l => l.ToLocation()));
        }
    }
}
