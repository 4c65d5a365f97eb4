using FendaVia.Em2s;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Represents a planar surface defined by 1 exterior boundary and 0 or more interior boundaries.
    /// Each interior boundary defines a hole in the polygon. 
    /// </summary>
    public sealed class Polygon : IGeometry
    {
        private readonly LinearRing exteriorRing = null;
        private readonly ReadOnlyCollection<LinearRing> interiorRings = null;

        /// <summary>
        /// Creates a new instance of <see cref="Polygon"/>
        /// </summary>
        /// <param name="exteriorRing">The exterior ring</param>
        public Polygon(LinearRing exteriorRing)
        {
            ValidationHelper.IsNotNull(exteriorRing);

            this.exteriorRing = exteriorRing;
            // With this constructor, interior rings are an empty collection, never null.
            this.interiorRings = new ReadOnlyCollection<LinearRing>(new LinearRing[0]);
        }

        /// <summary>
        /// Creates a new instance of <see cref="Polygon"/>
        /// </summary>
        /// <param name="exteriorRing">The exterior ring</param>
        /// <param name="interiorRings">the interior rings</param>
        public Polygon(LinearRing exteriorRing, IEnumerable<LinearRing> interiorRings)
        {
            ValidationHelper.IsNotNull(exteriorRing);

            this.exteriorRing = exteriorRing;
            // The rings are copied into an array. A null sequence throws ArgumentNullException
            // from ToArray.
            this.interiorRings = new ReadOnlyCollection<LinearRing>(interiorRings.ToArray());
        }

        #region IGeometry Members

        /// <summary>
        /// Gets the center of the exterior ring.
        /// </summary>
        /// <returns>
        /// The center location.
        /// </returns>
        public Location Center
        {
            get
            {
                // Only the exterior ring is used, so holes do not shift the center.
                return this.exteriorRing.Center;
            }
        }
        #endregion

        /// <summary>
        /// The exterior ring.
        /// </summary>
        public LinearRing ExteriorRing
        {
            get { return this.exteriorRing; }
        }

        /// <summary>
        /// The interior rings.
        /// </summary>
        public ReadOnlyCollection<LinearRing> InteriorRings
        {
            get { return this.interiorRings; }
        }
    }
}
