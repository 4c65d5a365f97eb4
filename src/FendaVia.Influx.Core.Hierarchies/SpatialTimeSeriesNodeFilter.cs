/*
 * Gives spatial and 2D vector time series nodes an "extent" attribute from their grid's bounds,
 * which is the same key used by GeographicEntityNodeFilter. Nothing is added when the grid is
 * missing or is not a SpatialGridInflux.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;

using Lordetro.Em2s.Application.Web.API.Hierarchy;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class SpatialTimeSeriesNodeFilter : HierarchyNodeFilter<EntityHierarchyNode>
    {
        private static readonly string ExtentAttribute = "extent";

        protected override void OnEnrichNode(EntityHierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            base.OnEnrichNode(node, context);
            SpatialGridInflux? spatialGrid = null;
            // The type is checked as SpatialTimeSeries first, so an entity matching it never
            // reaches the vector check.
            if (node.Entity is SpatialTimeSeries spatialTimeSeries)
                spatialGrid = spatialTimeSeries.SpatialGrid as SpatialGridInflux;
            else
            {
                if (node.Entity is SpatialVector2DTimeSeries spatialVectorTimeSeries)
                    spatialGrid = spatialVectorTimeSeries.SpatialGrid as SpatialGridInflux;
            }

            if (spatialGrid is not null)
                context.Attributes.AddAttribute(ExtentAttribute, spatialGrid.Bounds);
        }
    }
}
