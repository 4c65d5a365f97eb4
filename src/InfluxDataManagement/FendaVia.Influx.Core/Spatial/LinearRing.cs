using FendaVia.Em2s;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Represents a set of five or more coordinate points defining a closed boundary, such as the perimeter of a rectangle.
    /// </summary>
    public sealed class LinearRing : ReadOnlyCollection<Location>, IGeometry
    {
        /// <summary>
        /// Creates a new Linear Ring
        /// </summary>
        /// <param name="coordinates"></param>
        public LinearRing(IEnumerable<Location> coordinates)
            : base(coordinates.ToArray())
        {
            // The locations are copied into an array, so later changes to the source sequence do
            // not reach the ring.
            ValidationHelper.IsNotNull(coordinates);

        }

        /// <summary>
        /// Creates a new Linear Ring
        /// </summary>
        /// <param name="coordinates"></param>
        public LinearRing(params Location[] coordinates)
            : base(coordinates)
        {
        }

        #region IGeometry Members

        /// <summary>
        /// Gets the center of the ring.
        /// </summary>
        /// <returns>
        /// The center location.
        /// </returns>
        public Location Center
        {
            get
            {
                // Computed on every read from all stored locations, so a closing point that
                // repeats the first counts twice in the mean.
                return GeometryHelper.Center(this);
            }
        }

        #endregion
    }
}
