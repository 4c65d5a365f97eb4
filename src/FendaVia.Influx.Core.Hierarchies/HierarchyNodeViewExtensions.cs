/*
 * Reads entities from hierarchy node views. HasEntity and GetEntity only look through entity
 * nodes, and any other node kind counts as having no entity. GetSiblings reads the view's Parent,
 * so it needs a non-null Parent.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Entities;

using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public static class HierarchyNodeViewExtensions
    {
        public static bool HasEntity(this HierarchyNodeView hierarchyNodeView)
        {
            return hierarchyNodeView.Node is EntityHierarchyNode entityHierarchyNode && entityHierarchyNode.Entity is not null;
        }

        public static EntityBase? GetEntity(this HierarchyNodeView hierarchyNodeView)
        {
            if (hierarchyNodeView.Node is not EntityHierarchyNode entityHierarchyNode)
                return null;

            return entityHierarchyNode.Entity;
        }

        public static IEnumerable<CollectionSystemBase> GetSiblings(this HierarchyNodeView hierarchyNodeView)
        {
            var nodeViewParentEntity = (hierarchyNodeView.Parent.Node as EntityHierarchyNode)?.Entity as CollectionSystemBase;
            // Keeps the non-null collection-system entities yielded under the parent view, leaving
            // out the parent's own entity.
            return hierarchyNodeView.Parent.SelectEntities<CollectionSystemBase>().Where(e => e is not null && e != nodeViewParentEntity);
        }
    }
}
