/*
 * Builds the named sewage-system hierarchy under a virtual root. For each top-level organizational
 * entity it lists the CollectionSewageSystem entities that belong to it, each expanded into its
 * tree of nested CollectionSystem entities. Ownership is decided by walking up the parent chain,
 * and every level is ordered by name. Time-series entities are left out, and each recursive level
 * passes a visited set up to its caller so that a child node is appended only once.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using System;
using System.Collections.Generic;
using System.Linq;
using Lordetro.Em2s.Application.Entities;

namespace FendaVia.Influx.Hierarchies;
internal sealed class SewageSystemNamedHierarchyBuilder : INamedHierarchyBuilder
{
    private readonly IExecutionEntityStore store;

    public SewageSystemNamedHierarchyBuilder(IExecutionEntityStore store)
    {
        this.store = store;
    }

    public string Name => UDHierarchyDefinitions.UDSewageSystemHierarchy;

    public FendaVia.Em2s.Hierarchies.HierarchyNode Build(IHierarchyBuilderContext context)
    {
        // Only parentless organizational entities are roots here, so nested organizations get no
        // node of their own and their systems are grouped under the root above them.
        var parentEntities = store.GetEntities<OrganizationalEntity>().Where(e => e.Parent == null).OrderBy(e => e.Name).ToList();
        var rootChildren = new List<FendaVia.Em2s.Hierarchies.HierarchyNode>();
        foreach (var parentEntity in parentEntities)
        {
            rootChildren.AddRange(GetSewageSystemEntities(parentEntity));
        }

        return new VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), rootChildren);
    }

    private Guid GetParentOrganizationalEntity(EntityBase entity)
    {
        var result = Guid.Empty;
        // The result is overwritten at each organizational ancestor, so the outermost one wins:
        // for a system under org B under root org A, the walk sets B's id and then A's, returning
        // A. With no organizational ancestor the result stays Guid.Empty.
        while (entity.Parent != null)
        {
            entity = entity.Parent;
            if (entity is OrganizationalEntity)
            {
                result = entity.Id;
            }
        }

        return result;
    }

    private List<FendaVia.Em2s.Hierarchies.HierarchyNode> GetSewageSystemEntities(EntityBase parent)
    {
        var sewageSystemEntities = store.GetEntities<CollectionSewageSystem>().Where(area => this.GetParentOrganizationalEntity(area) == parent.Id)
                                        .OrderBy(e => e.Name).ToList();
        var rootChildren = new List<FendaVia.Em2s.Hierarchies.HierarchyNode>();

        foreach (var sewageSystemEntity in sewageSystemEntities)
        {
            var allChildren = new HashSet<Guid>();
            rootChildren.Add(this.ConvertToNode(sewageSystemEntity, ref allChildren));
        }

        return rootChildren;
    }

    private FendaVia.Em2s.Hierarchies.HierarchyNode ConvertToNode(EntityBase entity, ref HashSet<Guid> parentVisited)
    {
        // Any other entity type yields null and contributes no node.
        if ((entity is CollectionSewageSystem c) == false && (entity is CollectionSystem s) == false)
        {
            return null;
        }

        List<FendaVia.Em2s.Hierarchies.HierarchyNode> children = new List<FendaVia.Em2s.Hierarchies.HierarchyNode>();
        HashSet<Guid> allChildren = new HashSet<Guid>();
        var node = new FendaVia.Em2s.Hierarchies.EntityHierarchyNode(entity);

        // Children are found by scanning the whole entity list for a direct parent match, and only
        // CollectionSystem entities qualify, so other child types and anything beneath them are
        // never reached.
        foreach (var childVectorEntity in store.Entities.OfType<CollectionSystem>().Where(e => e.Parent == entity).OrderBy(e =>
                 e.Name))
        {
            if ((childVectorEntity is ITimeSeriesBase) == false)
            {
                var child = ConvertToNode(childVectorEntity, ref allChildren);
                if (child != null)
                {
                    children.Add(child);
                }
            }

            parentVisited.AddRange(allChildren);

            foreach (var child in children)
            {
                if (parentVisited.Contains(child.Id) == false)
                {
                    node.AppendChild(child);
                    parentVisited.Add(child.Id);
                }
            }
        }

        return node;
    }
}
