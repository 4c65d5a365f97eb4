/*
 * Builds a forest of sewage-system nodes by descending from parentless areas through each area's
 * child areas. Only CollectionSewageSystem and CollectionSystem entities become nodes. Other areas
 * are passed through, so their qualifying descendants attach to the nearest qualifying ancestor
 * node, or to a throwaway root whose children Build returns. Time-series areas and their subtrees
 * are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using Lordetro.Em2s.Application.Entities;

namespace FendaVia.Influx.Hierarchies;
internal sealed class SewageSystemHierarchyBuilder : IHierarchyBuilder
{
    private readonly IEntityStore store;
    public SewageSystemHierarchyBuilder(IEntityStore store)
    {
        this.store = store;
    }

    public IEnumerable<HierarchyNode> Build()
    {
        var root = new HierarchyNode(LocalizableString.Empty);
        var allEntities = new HashSet<Guid>();
        // A null entity selects the top-level areas, whose Parent is null, and null is neither
        // system type, so their nodes attach straight to root.
        ConvertToNode(null, ref allEntities, root);
        return root.Children.ToArray();
    }

    private HierarchyNode ConvertToNode(IEntityBase entity, ref HashSet<Guid> parentVisited, HierarchyNode parentNode)
    {
        List<HierarchyNode> children = new List<HierarchyNode>();
        HashSet<Guid> allEntities = new HashSet<Guid>();
        EntityHierarchyNode node = null;
        var newParentNode = parentNode;
        if (entity is CollectionSewageSystem || entity is CollectionSystem)
        {
            node = new EntityHierarchyNode(entity) { Category = HierarchyNodeCategory.Primary };
            newParentNode = node;
        }

        foreach (var area in store.GetEntities(typeof(IArea)).Where(e => e.Parent == entity).OrderBy(e => e.Name))
        {
            if ((area is ITimeSeriesBase) == false)
            {
                var newNode = ConvertToNode(area, ref allEntities, newParentNode);
                if (newNode != null)
                {
                    children.Add(newNode);
                }
            }

            // The children list is rescanned on every pass of the area loop, so the visited set is
            // what keeps each child node from being attached twice.
            parentVisited.AddRange(allEntities);
            foreach (var child in children)
            {
                if (parentVisited.Contains(child.Id) == false)
                {
                    newParentNode.AddChild(child);
                    parentVisited.Add(child.Id);
                }
            }
        }

        return node;
    }
}
