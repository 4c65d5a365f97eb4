/*
 * Builds the default entity tree from the execution entity store, one root per area directly under
 * an organizational entity. Each node gathers direct children from a parent-Id index plus extra
 * children from geographic containment, catchment links and area-assigned children. Nodes are
 * cached by entity Id, so an entity reached twice shares one node. Visited-Id sets keep an entity
 * from being attached deep in a branch and again higher up.
 */
using FendaVia.Influx.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Entities;
using FendaVia.Em2s.Configuration;
using IEntityBase = FendaVia.Em2s.IEntityBase;

namespace FendaVia.Influx.Hierarchies
{
    public sealed class DefaultHierarchyBuilder : IHierarchyBuilder
    {
        private readonly IExecutionEntityStore store;

        /// <summary>
        /// Entities grouped by their parent's Id, built once in the constructor; entities without a
        /// parent are absent.
        /// </summary>
        private readonly Dictionary<Guid, FendaVia.Em2s.EntityBase[]> nodesPerParents;

        /// <summary>
        /// A node is stored here before its children are processed, so an entity that leads back to
        /// an ancestor gets the cached node instead of recursing again.
        /// </summary>
        private readonly Dictionary<Guid, HierarchyNode> createdNodes = new Dictionary<Guid, HierarchyNode>();

        public DefaultHierarchyBuilder(IExecutionEntityStore store)
        {
            this.store = store;
            this.nodesPerParents = this.store.Entities.Where(entity => entity.Parent != null).GroupBy(entity => entity.Parent.Id).ToDictionary(g => g.Key, children => children.ToArray());
        }

        public IEnumerable<HierarchyNode> Build()
        {
            var areasToProcess = this.store.Entities.Where(e => e.Parent is OrganizationalEntity).OfType<IArea>().OrderBy(e => e.Name).ToList();
            foreach (var area in areasToProcess)
            {
                // A fresh set per root, so the attach-once rule holds within each root's tree
                // only.
                var parentVisited = new HashSet<Guid>() { };
                yield return this.ConvertToNode(area, ref parentVisited, HierarchyNodeCategory.Primary);
            }
        }

        private HierarchyNode ConvertToNode(IEntityBase entity, ref HashSet<Guid> parentVisited, HierarchyNodeCategory category)
        {
            if (createdNodes.ContainsKey(entity.Id))
                return createdNodes[entity.Id];

            var result = new EntityHierarchyNode(entity) { Category = category };
            createdNodes.Add(entity.Id, result);

            var childVisited = new HashSet<Guid>() { };
            var children = this.GetDirectChildren(entity, category, ref childVisited);
            children.AddRange(this.ProcessAdditionalChildrens(entity, ref childVisited));

            // childVisited holds Ids already attached beneath this entity's direct children;
            // copying them up makes the loop below skip them. Example: A has direct children B and
            // C, C is also an extra child of B, and B sorts first. B attaches C and records its
            // Id, so C ends up under B only.
            parentVisited.AddRange(childVisited);

            foreach (var child in children)
            {
                if (!parentVisited.Contains(child.Id))
                {
                    result.AddChild(child);
                    parentVisited.Add(child.Id);
                }
            }

            return result;
        }

        private List<HierarchyNode> ProcessAdditionalChildrens(IEntityBase entity, ref HashSet<Guid> childVisited)
        {
            var results = new List<HierarchyNode>() { };

            if (entity is IGeographicArea geographicArea)
            {
                var childrens = new List<ILocalizableEntity>();

                childrens.AddRange(this.store.GetEntitiesInsideArea<ILocalizableEntity>(geographicArea));
                results.AddRange(childrens.ProcessHierarchyNodeChildrens(store, this.ConvertToNode));
            }

            if (entity is Catchment catchment)
            {
                var childrens = new List<IEntityBase>();
                var entities = this.store.Entities.OfType<ISubCatchmentLinkedEntity>().Where(e => e.SubCatchment == catchment);
                childrens.AddRange(entities);
                results.AddRange(childrens.ProcessHierarchyNodeChildrens(store, this.ConvertToNode));
            }

            if (entity is Area area)
            {
                var childrens = area.AssignAdditionalChildren(new List<IEntityBase>());
                results.AddRange(childrens.ProcessHierarchyNodeChildrens(store, this.ConvertToNode));
            }

            // Extra children from all three sources are merged and ordered by invariant name.
            return results.OrderBy(n => n.Name.InvariantValue.ToString()).ToList();
        }

        private List<HierarchyNode> GetDirectChildren(IEntityBase entity, HierarchyNodeCategory category, ref HashSet<Guid> childVisited)
        {
            var result = new List<HierarchyNode>() { };

            if (this.nodesPerParents.TryGetValue(entity.Id, out var rawChildren) && rawChildren.Any())
            {
                var children = rawChildren.OrderBy(e => e.Name).ToList();
                foreach (var child in children)
                {
                    // EntityHierarchyNode rejects time series, so they are skipped here.
                    if (child is FendaVia.Em2s.TimeSeries.ITimeSeriesBase)
                        continue; // a timeseries cannot be a node in Hierarchy

                    var node = ConvertToNode(child, ref childVisited, category);
                    result.Add(node);
                }
            }

            return result;
        }
    }
}
