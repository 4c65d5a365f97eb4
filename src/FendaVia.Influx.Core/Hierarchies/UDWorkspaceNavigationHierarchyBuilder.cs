/*
 * Builds the navigation hierarchy as a virtual root over every top-level organizational entity,
 * sorted by name. Under each one, GetChildren adds all direct area children.
 * GetEntityHierarchySubtree then recurses down the area tree and keeps a child subtree only when
 * it reports time series according to the model metadata. The store and metadata given to the
 * constructor are queried again on every Build call.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Em2s.Metadata;
using EntityHierarchyNode = FendaVia.Em2s.Hierarchies.EntityHierarchyNode;
using HierarchyNode = FendaVia.Em2s.Hierarchies.HierarchyNode;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    /// <summary>
    /// Builds the navigation hierarchy tree.
    /// </summary>
    // The virtual root node contains a list of organizational entity subtrees.
    public class UDWorkspaceNavigationHierarchyBuilder : INamedHierarchyBuilder
    {
        private readonly IExecutionEntityStore entityStore;
        private readonly IModelMetadata modelMetadata;

        public UDWorkspaceNavigationHierarchyBuilder(IExecutionEntityStore entityStore, IModelMetadata modelMetadata)
        {
            this.entityStore = entityStore;
            this.modelMetadata = modelMetadata;
        }

        /// <summary>
        /// Name is virtual, so a derived builder can report a different hierarchy name.
        /// </summary>
        public virtual string Name => Lordetro.Em2s.Application.Hierarchy.DefaultHierarchyDefinitions.NavigationHierarchy;

        public HierarchyNode Build(IHierarchyBuilderContext context)
        {
            var rootChildren = new List<HierarchyNode>();

            // Only entities with no parent start a root subtree; nested organizational entities
            // are not placed directly under the root.
            foreach (var organizationEntity in entityStore.GetEntities<Lordetro.Em2s.Application.Entities.OrganizationalEntity>()
                .Where(x => x.Parent == null)
                .OrderBy(e => e.Name))
            {
                rootChildren.Add(GetChildren(organizationEntity));
            }

            return new VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), rootChildren);
        }

        private HierarchyNode GetChildren(EntityBase entity)
        {
            var entityNode = new EntityHierarchyNode(entity);

            //Recursive call for every child.
            foreach (EntityBase childEntity in entityStore.GetChildren<IArea>(entity).OfType<EntityBase>().OrderBy(e=> e.Name).OrderBy(x => x.Name))
            {
                // Direct area children are added without the time series filter that applies at
                // deeper levels.
                entityNode.AppendChild(GetEntityHierarchySubtree<IArea>(childEntity));
            }

            return entityNode;
        }

        private EntityHierarchyNode GetEntityHierarchySubtree<T> (EntityBase entity)
        {
            var entityNode = new EntityHierarchyNode(entity);
            foreach (EntityBase childEntity in entityStore.GetChildren<T>(entity).OfType<EntityBase>().OrderBy(x => x.Name))
            {
                // A child whose subtree reports no time series is dropped, together with all of
                // its descendants.
                if (GetEntityHierarchySubtree<T>(childEntity).HasTimeSeries(modelMetadata, entityStore.Entities))
                {
                    entityNode.AppendChild(GetEntityHierarchySubtree<T>(childEntity));
                }
            }

            return entityNode;
        }
    }
}
