/*
 * Tests whether a 2-D point lies inside a closed polygon made of the Bounds vertices, using the
 * even-odd crossing rule. InitializeGroup turns each edge (from the previous vertex j to vertex i)
 * into a line that gives X as a function of Y, and caches its slope and offset. IsPointInsideGroup
 * builds that cache on its first call, then toggles a flag for each edge that crosses the point's
 * Y level to one side of it. The cache is never rebuilt automatically, so InitializeGroup must be
 * called again after Bounds is changed.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    [DataContract( Namespace = "http://schemas.fendavia.com/influx/1.0.0" )]
    [LocalizableDisplayName( typeof( EntitiesResources ), "PCAGroup" )]
    public class PCAGroup
    {
        /// <summary>
        /// Rain group name
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( EntitiesResources ), "Name" )]
        public string Name { get; set; }
        /// <summary>
        /// Rain group type
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( EntitiesResources ), "Value" )]
        public PCAGroupType GroupType { get; set; }
        /// <summary>
        /// bounds of the rain groupe
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( EntitiesResources ), "Bounds" )]
        public List<Vector2D> Bounds { get; set; }
        //slopes and offsets of lines of the bounds of the rain group
        double[] offsets;
        double[] slopes;

        /// <summary>
        /// Starts with an empty polygon; with no vertices IsPointInsideGroup returns false, because
        /// its loop never runs.
        /// </summary>
        public PCAGroup()
        {
            Bounds = new List<Vector2D>();
        }

        /// <summary>
        /// Example with Bounds (X,Y) = (0,0),(2,0),(2,2),(0,2) and point (1,1): edges 0 and 2 span
        /// Y=1. Edge 0 gives 0·1+0 &lt; 1, which toggles the flag to true. Edge 2 gives 0·1+2 &lt;
        /// 1, which is false. The result is true.
        /// </summary>
        public bool IsPointInsideGroup( Vector2D point )
        {
            var n = Bounds.Count;
            var j = n - 1;
            // The coordinates are swapped on purpose: x holds the point's Y and y holds its X, so
            // that they match the edge lines cached as X = slope·Y + offset.
            var x = point.Y;
            var y = point.X;
            var isSubCatchment = false;

            // The cache is built only when slopes is null, so vertices added afterwards are
            // missing from it until InitializeGroup runs again.
            if( this.slopes == null )
            {
                InitializeGroup();
            }

            for( var i = 0; i < n; i++ )
            {
                // One end of the edge is strictly below the level and the other is at or above it.
                // A vertex on the level is therefore counted once, and a horizontal edge never
                // qualifies.
                if( ( Bounds[i].Y < x && Bounds[j].Y >= x ) ||
                    ( Bounds[j].Y < x && Bounds[i].Y >= x ) )
                {
                    // The edge's X at this Y level is compared with the point's X. Each crossing
                    // to the lower side flips inside/outside, so an odd count means inside.
                    isSubCatchment ^= x * this.slopes[i] + this.offsets[i] < y;
                }

                j = i;
            }

            return isSubCatchment;
        }

        /// <summary>
        /// Fills offsets and slopes with one entry per vertex, where entry i describes the edge
        /// from vertex j = i-1 (wrapping to the last vertex) to vertex i.
        /// </summary>
        public void InitializeGroup()
        {
            var n = Bounds.Count;
            var j = n - 1;
            this.offsets = new double[n];
            this.slopes = new double[n];

            for( var i = 0; i < n; i++ )
            {
                // A horizontal edge gets slope 0 and offset X only to avoid a division by zero.
                // IsPointInsideGroup never evaluates such an edge.
                if( Bounds[j].Y == Bounds[i].Y )
                {
                    this.offsets[i] = Bounds[i].X;
                    this.slopes[i] = 0;
                }
                else
                {
                    // This simplifies to Xi − Yi·slope. For example, the edge (2,0)→(2,2) gives
                    // slope 0 and offset 2, so X = 2 at every Y.
                    this.offsets[i] = Bounds[i].X - Bounds[i].Y * Bounds[j].X / ( Bounds[j].Y - Bounds[i].Y ) + Bounds[i].Y * Bounds[i].X / ( Bounds[j].Y - Bounds[i].Y );
                    this.slopes[i] = ( Bounds[j].X - Bounds[i].X ) / ( Bounds[j].Y - Bounds[i].Y );
                }

                j = i;
            }
        }
    }
}
