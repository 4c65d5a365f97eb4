/*
 * Builds the named rain hierarchy, identified by Name, as one virtual root labelled with
 * UDHierarchyDefinitions.UDHierarchyRoot. The root's children are the valid rain areas directly
 * under each parentless OrganizationalEntity, and ConvertToNode attaches nested valid rain areas
 * below them. As in RainHierarchyBuilder, nodes are cached per entity id for the builder's
 * lifetime, so a shared rain area is a single node object.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Entities;

namespace FendaVia.Influx.Hierarchies
{

    sealed class RainNamedHierarchyBuilder : INamedHierarchyBuilder
    {
        readonly IExecutionEntityStore store;
        /// <summary>
        /// Filled before a node's children are built, and never cleared. Running Build or
        /// GetRainAreas again on the same instance therefore returns the cached nodes with their
        /// existing children.
        /// </summary>
        private readonly Dictionary<Guid, FendaVia.Em2s.Hierarchies.HierarchyNode> createdNodes = new();

        public RainNamedHierarchyBuilder(IExecutionEntityStore store)
        {
            this.store = store;
        }

        public string Name => UDHierarchyDefinitions.UDRainHierarchy;

        public FendaVia.Em2s.Hierarchies.HierarchyNode Build(IHierarchyBuilderContext context)
        {
            // Get root level
            var entities = store.GetEntities<OrganizationalEntity>()
                .Where(e => e.Parent == null)
                .OrderBy(e => e.Name)
                .ToList();

            List<FendaVia.Em2s.Hierarchies.HierarchyNode> nodes = [];

            foreach (var child in entities)
            {
                // Each entity adds its nodes in turn, so the root's children are ordered first by
                // organisational entity name, then by rain-area name.
                nodes.AddRange(GetRainAreas(child));
            }

            return new VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), nodes);
        }

        public List<FendaVia.Em2s.Hierarchies.HierarchyNode> GetRainAreas(EntityBase parent)
        {
            var rainAreas = store.GetChildren<RainArea>(parent)
                .Where(rainArea => IsValidRainArea(rainArea))
                .OrderBy(e => e.Name)
                .ToList();

            List<FendaVia.Em2s.Hierarchies.HierarchyNode> result = [];

            foreach (var item in rainAreas)
            {
                // A fresh set per top-level rain area means duplicate checks apply only among that
                // area's own children.
                HashSet<Guid> alreadyVisitedParents = [];
                result.Add(ConvertToNode(item, ref alreadyVisitedParents, HierarchyNodeCategory.Primary));
            }

            return result;
        }

        FendaVia.Em2s.Hierarchies.HierarchyNode ConvertToNode(EntityBase entity, ref HashSet<Guid> parentVisited, HierarchyNodeCategory category)
        {
            // Avoid unnecessary allocations
            if (createdNodes.ContainsKey(entity.Id))
            {
                return createdNodes[entity.Id];
            }

            // The category argument is not set on the node here; it is only passed on to the
            // recursive calls.
            var node = new FendaVia.Em2s.Hierarchies.EntityHierarchyNode(entity);

            createdNodes.Add(entity.Id, node);
            var nodeChildren = new List<FendaVia.Em2s.Hierarchies.HierarchyNode>();

            // This set is shared by the conversions of all children below. A grandchild already
            // attached under an earlier child is recorded here, so it is not attached again under
            // a later child.
            HashSet<Guid> visited = [];

            foreach (var item in store.GetChildren<RainArea>(entity)
                .Where(rainArea => IsValidRainArea(rainArea))
                .OrderBy(e => e.Name))
            {
                // Rain areas that are also time series are left out of the tree.
                if (item is ITimeSeriesBase)
                {
                    continue;
                }

                var childNode = ConvertToNode(item, ref visited, category);
                nodeChildren.Add(childNode);
            }

            foreach (var child in nodeChildren)
            {
                if (parentVisited.Contains(child.Id)) continue;
                node.AppendChild(child);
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
            if (area is ModellingCatchmentCollection)
            {
                // Basin collection that holds catchments generated from Modelling --> Do not show
                return false;
            }

            // We check Enable only for days
            // Enable on Basin is legacy
            return area.GetAttachedProperty<RainSetting>().Enable;
        }
    }
}
