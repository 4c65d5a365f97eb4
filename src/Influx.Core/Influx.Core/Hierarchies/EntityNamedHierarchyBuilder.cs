/*
 * Builds the named entity hierarchy under a virtual organizations root. It builds the default node
 * tree from the execution store and separates the entity nodes. Each top-level organization
 * becomes an Em2s entity node, and its children are converted entity nodes whose entity's ParentId
 * is that organization's Id.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Entities;
using Em2sHierarchy = FendaVia.Em2s.Hierarchies;

namespace FendaVia.Influx.Hierarchies
{
    internal class EntityNamedHierarchyBuilder : INamedHierarchyBuilder, Em2sHierarchy.IHierarchyBuilder
    {
        private readonly IExecutionEntityStore store;
        public EntityNamedHierarchyBuilder(IExecutionEntityStore store)
        {
            this.store = store;
        }

        public string Name => UDHierarchyDefinitions.UDEntityHierarchy;

        public Em2sHierarchy.HierarchyNode Build(IHierarchyBuilderContext context)
        {
            var entityNodes = new DefaultHierarchyBuilder(store).Build();
            var hierarchyNodes = entityNodes.OfType<EntityHierarchyNode>();
            var reportNodes = entityNodes.Except(hierarchyNodes);

            // Only organizations with no Parent become top-level groups. Sorting by Name keeps the
            // output order stable.
            var topLevelOrganizations = store.GetEntities<OrganizationalEntity>().Where(e => e.Parent == null).OrderBy(e => e.Name).ToList();

            var hierarchyNodesByOrganization = new List<Em2sHierarchy.HierarchyNode>();
            foreach (var organizationalEntity in topLevelOrganizations)
            {
                List<HierarchyNode> childrenNodes = new List<HierarchyNode>();

                childrenNodes.AddRange(reportNodes);

                // Only direct children of each organization are matched here. Deeper nodes come
                // along through their own Children during conversion.
                childrenNodes.AddRange(hierarchyNodes.Where(
                    node => node.Entity.ParentId == organizationalEntity.Id));

                // The filter accepts every node, so conversion drops only nodes that are not
                // entity nodes.
                var newHierarchyNodes = HierarchyNodeExtensions
                    .ConvertToEm2sHierarchyNodes(childrenNodes, _ => true)
                    .ToList();

                hierarchyNodesByOrganization.Add(
                    new Em2sHierarchy.EntityHierarchyNode(organizationalEntity, newHierarchyNodes));
            }

            // With exactly one organization, its own node is skipped and its children sit directly
            // under the root. With zero organizations the root gets an empty list, and with
            // several the organization nodes themselves become the root's children.
            var results = hierarchyNodesByOrganization.Count == 1
                ? hierarchyNodesByOrganization.Single().Children.ToList()
                : hierarchyNodesByOrganization;

            var rootNode = new Em2sHierarchy.VirtualRootHierarchyNode(
                    LocalizableString.FromString(HierarchyResourcesUI.OrganizationsNode),
                    results);

            return rootNode;
        }
    }
}
