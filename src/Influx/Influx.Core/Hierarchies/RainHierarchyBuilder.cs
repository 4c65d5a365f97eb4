/*
 * Builds the rain hierarchy as a lazy sequence of top-level nodes. Every enabled rain area whose
 * parent is an OrganizationalEntity becomes a root, ordered by name, and ConvertToNode attaches
 * its valid rain-area children recursively. Nodes are cached per entity id for the builder's
 * lifetime, so an entity reached twice yields the same node object and its subtree is built once.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Application.Entities;

namespace FendaVia.Influx.Hierarchies
{
    sealed class RainHierarchyBuilder : IHierarchyBuilder
    {
        readonly IEntityStore store;
        /// <summary>
        /// A node is stored here before its children are built, so a child that leads back to an
        /// ancestor gets the cached node instead of recursing without end.
        /// </summary>
        private readonly Dictionary<Guid, HierarchyNode> createdNodes = new();

        public RainHierarchyBuilder(IEntityStore store)
        {
            this.store = store;
        }

        public IEnumerable<HierarchyNode> Build()
        {
            var rainAreas = store.GetEntities<RainArea>()
                .Where(e => e.Parent is OrganizationalEntity)
                .Where(e => IsValidRainArea(e))
                .OrderBy(e => e.Name)
                .ToList();

            foreach (var item in rainAreas)
            {
                HashSet<Guid> alreadyVisitedParents = [];
                // Each root gets a fresh set, so duplicate checks apply only among that root's own
                // children.
                yield return ConvertToNode(item, ref alreadyVisitedParents, HierarchyNodeCategory.Primary);
            }
        }

        HierarchyNode ConvertToNode(IEntityBase entity, ref HashSet<Guid> parentVisited, HierarchyNodeCategory category)
        {
            // Avoid unnecessary allocations
            if (createdNodes.ContainsKey(entity.Id))
            {
                return createdNodes[entity.Id];
            }

            var node = new EntityHierarchyNode(entity)
            {
                Category = category,
            };

            createdNodes.Add(entity.Id, node);
            var nodeChildren = new List<HierarchyNode>();

            // This set is shared by the conversions of all of this node's children and records the
            // grandchildren they attach. Example: children A and B both have child X. A attaches X
            // and records it, so under B the cached X is skipped.
            HashSet<Guid> visited = [];

            // Only valid rain-area children are visited, and the name order here sets their order
            // under the node.
            foreach (var item in store.GetChildren<RainArea>(entity)
                .Where(e => IsValidRainArea(e))
                .OrderBy(e => e.Name))
            {
                if (item is FendaVia.Em2s.TimeSeries.ITimeSeriesBase)
                {
                    // Not an error
                    // Quick fix to hide TimeSeries until we know it could be displayed here
                    continue;
                }

                var childNode = ConvertToNode(item, ref visited, category);
                nodeChildren.Add(childNode);
            }

            foreach (var child in nodeChildren)
            {
                if (parentVisited.Contains(child.Id)) continue;
                node.AddChild(child);
                parentVisited.Add(child.Id);
            }

            return node;
        }

        /// <summary>
        /// ModellingCatchmentCollection instances are always rejected; any other area depends on
        /// the Enable flag of its attached RainSetting.
        /// </summary>
        bool IsValidRainArea(RainArea area)
        {
            if (area is Entities.ModellingCatchmentCollection)
            {
                // Basin collection that holds catchments generated from Modelling --> Do not show.
                return false;
            }

            // We check Enable only for days.
            // Enable on Basin is legacy.
            return area.GetAttachedProperty<Entities.RainSetting>().Enable;
        }
    }
}
