/*
 * Builds a named hierarchy under a virtual root: the organizational entities that have no parent,
 * sorted by name, each followed recursively by its area children, also sorted by name. Children
 * come from the entity store's child lookup filtered to areas, so non-area children and everything
 * under them are left out.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using EntityHierarchyNode = FendaVia.Em2s.Hierarchies.EntityHierarchyNode;
using HierarchyNode = FendaVia.Em2s.Hierarchies.HierarchyNode;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    /// <summary>
    /// Builds the hierarchy on which the users' profiles are granted: the organizational entities and, under each,
    /// its areas (all of them, whether they hold time series or not).
    /// </summary>
    public class UDUserManagementHierarchyBuilder : INamedHierarchyBuilder
    {
        public const string HierarchyName = "UDUserManagement";

        private readonly IExecutionEntityStore entityStore;

        public UDUserManagementHierarchyBuilder(IExecutionEntityStore entityStore)
        {
            this.entityStore = entityStore;
        }

        public virtual string Name => HierarchyName;

        public HierarchyNode Build(IHierarchyBuilderContext context)
        {
            // Organizational entities that have a parent do not start a subtree of their own here.
            var rootChildren = entityStore.GetEntities<Lordetro.Em2s.Application.Entities.OrganizationalEntity>()
                .Where(x => x.Parent == null)
                .OrderBy(e => e.Name)
                .Select(BuildSubtree)
                .ToList();

            return new VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), rootChildren);
        }

        private HierarchyNode BuildSubtree(EntityBase entity)
        {
            var node = new EntityHierarchyNode(entity);
            // The recursion follows each area's own area children, so the depth matches the area
            // tree; children that are not EntityBase are dropped by OfType.
            foreach (var child in entityStore.GetChildren<IArea>(entity).OfType<EntityBase>().OrderBy(e => e.Name))
            {
                node.AppendChild(BuildSubtree(child));
            }

            return node;
        }
    }
}
