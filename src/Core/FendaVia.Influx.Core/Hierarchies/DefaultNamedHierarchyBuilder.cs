/*
 * Builds the default named hierarchy by running DefaultHierarchyBuilder over the execution entity
 * store. The resulting area nodes are grouped under each top-level organizational entity, and
 * everything is wrapped in a virtual root. Conversion to the Em2s node types is filtered by
 * IsAreaOrStation.
 */
namespace FendaVia.Influx.Hierarchies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Hierarchies;
    using FendaVia.Influx.Em2sExtensions.Hierarchies;
    using FendaVia.Influx.Entities;
    using FendaVia.Influx.Execution;
    using Lordetro.Em2s.Application.Entities;

    internal sealed class DefaultNamedHierarchyBuilder : FendaVia.Em2s.Hierarchies.INamedHierarchyBuilder
    {
        private readonly IExecutionEntityStore store;

        public DefaultNamedHierarchyBuilder(IExecutionEntityStore store)
        {
            this.store = store;
        }

        /// <inheritdoc/>
        public string Name
        {
            get { return UDHierarchyDefinitions.UDDefaultHierarchy; }
        }

        /// <inheritdoc/>
        public FendaVia.Em2s.Hierarchies.HierarchyNode Build(FendaVia.Em2s.Hierarchies.IHierarchyBuilderContext context)
        {
            // Build is an iterator, so nodes runs again each time regularNodes or virtualNodes is
            // enumerated, once per organization below; the builder's per-Id cache returns the same
            // node objects on later runs.
            var nodes = new DefaultHierarchyBuilder(store).Build();
            var regularNodes = nodes.OfType<EntityHierarchyNode>();
            var virtualNodes = nodes.Except(regularNodes);
            // Only organizations with no parent become top-level groups, ordered by name.
            var organizations = this.store.GetEntities<OrganizationalEntity>().Where(e => e.Parent == null).OrderBy(e => e.Name).ToList();
            var organizationHierachyNodes = new List<FendaVia.Em2s.Hierarchies.HierarchyNode>() { };
            foreach (var organizationalEntity in organizations)
            {
                var hierarchyNodes = new List<HierarchyNode>();
                hierarchyNodes.AddRange(virtualNodes);
                // A regular node belongs to the organization that is its entity's direct parent.
                hierarchyNodes.AddRange(regularNodes.Where(node => organizationalEntity.Id == node.Entity.ParentId));
                var hierarchyNode = hierarchyNodes.ConvertToEm2sHierarchyNodes(DefaultNamedHierarchyBuilder.IsAreaOrStation).ToList();
                organizationHierachyNodes.Add(new FendaVia.Em2s.Hierarchies.EntityHierarchyNode(organizationalEntity, hierarchyNode));
            }

            // check if there is only organization entity in the list ignore it and its name will be root
            var processHierarchyNodes = organizationHierachyNodes.Count == 1 ? organizationHierachyNodes.Single().Children.ToList() : organizationHierachyNodes;

            // With exactly one organization, its children sit directly under the root and the
            // organization node is dropped. With two or more, each organization becomes one child
            // of the root; with none, the root is empty.
            return new FendaVia.Em2s.Hierarchies.VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), processHierarchyNodes);
        }

       private static bool IsAreaOrStation(HierarchyNode hierarchyNode)
        {
            // Nodes that are not entity nodes never qualify.
            return hierarchyNode is EntityHierarchyNode entityHierarchyNode && entityHierarchyNode.Entity.IsAreaOrStation();
        }
    }
}
