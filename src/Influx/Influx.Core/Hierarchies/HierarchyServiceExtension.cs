/*
 * Extension methods that query an IHierarchyService and turn its HierarchyNodeView trees into
 * entity lists or client node objects. Downward queries start from GetChildren, which returns the
 * root nodes for a null parent id and the parent node's children otherwise. They then either
 * expand through Children or inspect one level at a time. Upward queries walk node.GetAncestors()
 * instead. Nodes without an entity are dropped, and typed overloads filter with OfType at the end.
 * The Default variants only fix the name to StandardHierarchies.Default, and the rights-filtered
 * variants start from GetChildrenUsingAccessRights instead of GetChildren.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.Authorization;
using System.Diagnostics;

namespace FendaVia.Influx.Hierarchies
{
    public static class HierarchyServiceExtension
    {
        static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Return the descendants based on hierarchy
        /// </summary>
        public static IReadOnlyList<IEntityBase> GetDescendants(this IHierarchyService service, string hierarchyName, Guid? parentId)
        {
            ValidationHelper.IsNotNull(service);
            ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);

            // A null parentId starts from the root nodes, and an id with no node gives an empty
            // list. The start nodes are expanded through Children by RecursiveSelect, and nodes
            // without an entity are skipped. Distinct guards against the same entity being reached
            // along more than one path.
            return service.GetChildren(hierarchyName, parentId)
                .RecursiveSelect(n => n.Children)
                .Where(n => n.Entity != null)
                .Select(n => n.Entity)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Return the descendants based on hierarchy
        /// </summary>
        public static IReadOnlyList<TEntity> GetDescendants<TEntity>(this IHierarchyService service, string hierarchyName, Guid? parentId)
            where TEntity : IEntityBase
        {
            ValidationHelper.IsNotNull(service);
            ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);

            // OfType runs after Distinct in the non-generic overload, so it keeps instances of
            // TEntity and of derived types, in their existing order.
            return service.GetDescendants(hierarchyName, parentId)
                .OfType<TEntity>()
                .ToList();
        }

        public static IReadOnlyList<TEntity> GetDescendantsUsingDefaultHierarchy<TEntity>(this IHierarchyService service, IEntityBase entity)
            where TEntity : IEntityBase
        {
            // entity is dereferenced for its Id, so it must not be null.
            return GetDescendants<TEntity>(service, StandardHierarchies.Default, entity.Id);
        }

        public static IReadOnlyList<TEntity> GetDescendantsUsingDefaultHierarchy<TEntity>(this IHierarchyService service, Guid? parentId = null)
            where TEntity : IEntityBase
        {
            // With the default null parentId, the search begins at the root nodes of the default
            // hierarchy.
            return GetDescendants<TEntity>(service, StandardHierarchies.Default, parentId);
        }

        public static IReadOnlyList<EntityBase> GetDescendantsUsingDefaultHierarchy(this IHierarchyService service, Guid? parentId)
        {
            return GetDescendants<EntityBase>(service, StandardHierarchies.Default, parentId);
        }

        public static IReadOnlyList<TEntity> GetDescendantsUsingDefaultHierarchyAndRightsFilter<TEntity>(this IHierarchyService service, Guid? parentId)
            where TEntity : IEntityBase
        {
            // Unlike GetDescendants, a null result at either step is returned as null rather than
            // as an empty list, so callers must check for null.
            var nodes = service.GetChildrenUsingAccessRights(StandardHierarchies.Default, parentId);

            if (nodes is null)
            {
                return null;
            }

            var descendants = nodes.RecursiveSelect(n => n.Children);

            if (descendants is null)
            {
                return null;
            }

            return descendants.Where(n => n.Entity != null)
                .Select(n => n.Entity)
                .Distinct()
                .OfType<TEntity>()
                .ToList();
        }

        public static IReadOnlyList<EntityBase> GetDescendantsUsingDefaultHierarchyAndRightsFilter(this IHierarchyService service, Guid? parentId)
        {
            return GetDescendantsUsingDefaultHierarchyAndRightsFilter<EntityBase>(service, parentId);
        }

        public static IReadOnlyList<TEntity> GetChildrenUsingDefaultHierarchyAndRightsFilter<TEntity>(this IHierarchyService service, Guid? parentId)
            where TEntity : IEntityBase
        {
            // Only the direct children returned by GetChildrenUsingAccessRights are used, and
            // nothing below them is expanded.
            return service.GetChildrenUsingAccessRights(StandardHierarchies.Default, parentId)
                .Where(n => n.Entity != null)
                .Select(n => n.Entity)
                .Distinct()
                .OfType<TEntity>()
                .ToList();
        }

        /// <summary>
        /// Return the ancestors based on hierarchy
        /// </summary>
        public static IReadOnlyList<IEntityBase> GetAncestors(this IHierarchyService service, string hierarchyName, Guid entityId)
        {
            ValidationHelper.IsNotNull(service);
            ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);

            var node = service.GetNode(hierarchyName, entityId);
            // An entity id with no node in the named hierarchy yields an empty list, not null.
            if (node is null)
            {
                return [];
            }

            // The Nodes of each ancestor entry are flattened, and nodes without an entity are
            // skipped. The requested entity itself is excluded by id. Unlike the descendant
            // queries, repeats are not removed here.
            return node.GetAncestors()
                .SelectMany(e => e.Nodes)
                .Where(e => e.Entity != null && e.Entity.Id != entityId)
                .Select(e => e.Entity)
                .ToList();
        }

        /// <summary>
        /// Return the ancestors based on hierarchy
        /// </summary>
        public static IReadOnlyList<TEntity> GetAncestors<TEntity>(this IHierarchyService service, string hierarchyName, Guid entityId)
            where TEntity : IEntityBase
        {
            ValidationHelper.IsNotNull(service);
            ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);

            return service.GetAncestors(hierarchyName, entityId)
                .OfType<TEntity>()
                .ToList();
        }

        public static IReadOnlyList<IEntityBase> GetAncestorsUsingDefaultHierarchy(this IHierarchyService service, Guid entityId)
        {
            return service.GetAncestors(StandardHierarchies.Default, entityId);
        }

        public static IReadOnlyList<TEntity> GetAncestorsUsingDefaultHierarchy<TEntity>(this IHierarchyService service, Guid entityId)
            where TEntity : IEntityBase
        {
            return service.GetAncestors<TEntity>(StandardHierarchies.Default, entityId);
        }

        public static TEntity GetFirstAncestorUsingDefaultHierarchy<TEntity>(this IHierarchyService service, IEntityBase entity)
            where TEntity : IEntityBase
        {
            // Takes the last matching entity in the order GetAncestors yields them, or
            // default(TEntity) when none matches; entity must not be null.
            return service.GetAncestors<TEntity>(StandardHierarchies.Default, entity.Id)
                .LastOrDefault();
        }

        public static IReadOnlyList<IEntityBase> GetChildrenEntitiesUsingDefaultHierarchy(this IHierarchyService service, Guid? parentId)
        {
            // Only one level below parentId is read (the roots when it is null), and repeats are
            // not removed.
            return service.GetChildren(StandardHierarchies.Default, parentId)
                .Where(n => n.Entity != null)
                .Select(n => n.Entity)
                .ToList();
        }

        public static IReadOnlyList<HierarchyNodeView> GetChildren(this IHierarchyService service, string hierarchyName, Guid? parentId)
        {
            List<HierarchyNodeView> result = new();

            // A parentId with no node in the hierarchy gives an empty list, the same as a parent
            // without children.
            if (parentId.HasValue)
            {
                var parentNode = service.GetNode(hierarchyName, parentId.Value);
                if (parentNode != null)
                {
                    result.AddRange(parentNode.Children);
                }
            }
            else
            {
                result.AddRange(service.GetRootNodes(hierarchyName));
            }

            return result;

        }

        public static IEnumerable<ClientHierarchyNode> AsClientHierarchyNode(this IEnumerable<HierarchyNodeView> nodes, IHierarchyService hierarchyService, IAuthorizationChecker authorizationChecker, IExecutionEntityStore executionEntityStore, IIndicatorManager indicatorManager)
        {
            // The projection is lazy, so client nodes are created when the sequence is enumerated,
            // and again on each enumeration.
            return nodes.Select(node => AsClientHierarchyNode(node, hierarchyService, authorizationChecker, executionEntityStore, indicatorManager));
        }

        public static ClientHierarchyNode AsClientHierarchyNode(this HierarchyNodeView node, IHierarchyService hierarchyService, IAuthorizationChecker authorizationChecker, IExecutionEntityStore executionEntityStore, IIndicatorManager indicatorManager)
        {
            // Nodes wrapping an entity become ClientEntityHierarchyNode, which also receives the
            // execution store and indicator manager. Every other node kind receives only the
            // authorization checker.
            if (node.Node is EntityHierarchyNode entityNode)
            {
                return new ClientEntityHierarchyNode(entityNode, authorizationChecker, executionEntityStore, indicatorManager);
            }
            else
            {
                return new ClientHierarchyNode(node.Node, authorizationChecker);
            }
        }

        /// <summary>
        /// Retrieve ancestor of node matching TEntity and its siblings
        /// </summary>
        public static IEnumerable<HierarchyNodeView> GetAncestorsWithSiblings<TEntity>(this IHierarchyService hierarchyService, HierarchyNodeView node)
        {
            // Example for the path A > B > C, with C as the node. For A, it adds A if A is a
            // TEntity, plus A's TEntity children, B among them. For B, it adds B and B's TEntity
            // children, C among them. C is then added once more after the loop. Distinct is
            // applied because the same node can be added more than once this way, and the
            // first-added order is kept.
            List<HierarchyNodeView> r = [];

            foreach (var ancestor in node.GetAncestors()
                .SelectMany(e => e.Nodes)
                .Where(e => e.Id != node.Id))
            {
                if (ancestor.Entity is not null && ancestor.Entity is TEntity)
                {
                    r.Add(ancestor);
                }

                var siblings = ancestor.Children.Where(e => e.Entity is TEntity);
                r.AddRange(siblings);
            }


            if (node.Entity is not null && node.Entity is TEntity)
            {
                r.Add(node);
            }

            return r.Distinct();
        }

        /// <summary>
        /// Return first descendant (based on hierarchy) matching TEntity
        /// </summary>
        public static IEnumerable<TEntity> GetFirstDescendantUsingDefaultHierarchy<TEntity>(this IHierarchyService service, Guid? entityId)
        {
            var children = service.GetChildren(StandardHierarchies.Default, entityId);

            // The search goes level by level. If any direct child holds a TEntity, every TEntity
            // among these children is returned and nothing deeper is searched. Otherwise each
            // child is searched recursively in order, and the first non-empty result wins.
            // Example: children X and Y do not match, nothing under X matches, and Y has matching
            // children Y1 and Y2, so Y1 and Y2 are returned.
            if (children.Any(e => e.Entity is not null && e.Entity is TEntity))
            {
                return children.Where(e => e.Entity is not null).Select(e => e.Entity).OfType<TEntity>();
            }
            else
            {
                foreach (var child in children)
                {
                    var result = GetFirstDescendantUsingDefaultHierarchy<TEntity>(service, child.Id);
                    // Count() enumerates the lazy result to test it, and the caller enumerates it
                    // again.
                    if (result.Count() > 0) return result;
                }
            }

            return [];
        }

        /// <summary>
        /// Return first descendant (based on hierarchy) matching TEntity
        /// </summary>
        public static IEnumerable<TEntity> GetFirstDescendant<TEntity>(this IHierarchyService service, string hierarchyName, Guid? entityId)
        {
            var children = service.GetChildren(hierarchyName, entityId);

            // This is the same level-first search as GetFirstDescendantUsingDefaultHierarchy, but
            // hierarchyName is passed unchanged into every recursive call.
            if (children.Any(e => e.Entity is not null && e.Entity is TEntity))
            {
                return children.Where(e => e.Entity is not null).Select(e => e.Entity).OfType<TEntity>();
            }
            else
            {
                foreach (var child in children)
                {
                    var result = GetFirstDescendant<TEntity>(service, hierarchyName, child.Id);
                    if (result.Count() > 0) return result;
                }
            }

            // Also reached when entityId has no node, since GetChildren then returns an empty
            // list.
            return [];
        }
    }
}
