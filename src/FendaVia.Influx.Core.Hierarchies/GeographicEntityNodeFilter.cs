/*
 * Computes a geographic extent for an entity node and stores it under "extent". For an area with
 * an exterior ring, the extent is the min/max box of the ring's latitudes and longitudes.
 * Otherwise, a located entity gets a zero-size box at its point. Entities with neither get no
 * attribute.
 */
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Spatial;

using Lordetro.Em2s.Application.Web.API.Hierarchy;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class GeographicEntityNodeFilter : HierarchyNodeFilter<EntityHierarchyNode>
    {
        private static readonly string ExtentAttribute = "extent";

        protected override void OnEnrichNode(EntityHierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            base.OnEnrichNode(node, context);
            GeoBound? bounds = null;
            var polygonArea = node.Entity as IGeographicArea;
            if ((polygonArea?.Polygon is not null) && (polygonArea.Polygon.ExteriorRing is not null))
            {
                var ring = polygonArea.Polygon.ExteriorRing;
                // For example, ring points (45, 2), (46, 3) and (45.5, 1) as (lat, lon) give north
                // 46, south 45, west 1 and east 3. The constructor takes the values in north,
                // south, east, west order.
                var north = ring.Max(o => o.Latitude);
                var south = ring.Min(c => c.Latitude);
                var west = ring.Min(c => c.Longitude);
                var east = ring.Max(c => c.Longitude);
                bounds = new GeoBound(north, south, east, west);
            }
            else
            {
                // An area whose polygon or ring is null also falls through to this point check.
                if (node.Entity is ILocalizableEntity localizeEntity && localizeEntity.Location is not null)
                {
                    var location = localizeEntity.Location;
                    bounds = new GeoBound(location.Latitude, location.Latitude, location.Longitude, location.Longitude);
                }
            }

            if (bounds is not null)
                context.Attributes.AddAttribute(ExtentAttribute, bounds);
        }
    }
}
