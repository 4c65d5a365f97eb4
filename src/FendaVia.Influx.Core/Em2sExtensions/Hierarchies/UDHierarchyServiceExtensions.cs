/*
 * Reads the children of a node in an em2s hierarchy chosen by name, using the root node when no
 * parent id is given, and turns the entity-bearing children of the UDEntity hierarchy into a list
 * of entities. The service only forwards lookups to the injected hierarchy service and passes the
 * injected hierarchy view on every call. The static definitions class supplies the hierarchy names
 * the service is called with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    internal class PerformanceSerieNodeInfo
    {
        public FendaVia.Em2s.TimeSeries.ScalarTimeSeries Series { get; set; }
        public string NodeName { get; set; }
    }

    public static class UDHierarchyDefinitions
    {
        public static readonly string UDHierarchyRoot = "UD";
        public static readonly string UDRainHierarchy = "UDRain";
        public static readonly string UDSewageSystemHierarchy = "UDSewageSystem";
        public static readonly string UDDefaultHierarchy = "UDDefault";
        public static readonly string UDEntityHierarchy = "UDEntity";
        /// <summary>
        /// Built with a builder name and a null type argument; the cast selects the constructor
        /// overload that takes a Type.
        /// </summary>
        public static readonly HierarchyDefinition UDWorkspaceHierarchy = new HierarchyDefinition(
            "UDWorkspaceHierarchyBuilder", (Type)null);
    }

    public class UDHierarchyService : IUDHierarchyService
    {
        private readonly IHierarchyService em2sHierarchyService;

        private readonly IHierarchyView em2sHierarchyView;

        public UDHierarchyService(
            IHierarchyService em2sHierarchyService, IHierarchyView em2sHierarchyView)
        {
            this.em2sHierarchyService = em2sHierarchyService;
            this.em2sHierarchyView = em2sHierarchyView;
        }

        public System.Collections.Generic.IEnumerable<HierarchyNodeView> GetChildren(
            string hierarchyName, Guid? parentId = default)
        {
            var hierarchyDefinition = this.em2sHierarchyService.GetDefinition(hierarchyName);
            // An unknown hierarchy name throws, whereas an unknown parent id yields an empty
            // sequence further down.
            if (hierarchyDefinition == null)
            {
                throw new System.ArgumentException("Hierarchy " + hierarchyName + " not found");
            }

            // A parent id looks up that exact node; null means the hierarchy's root node.
            var parent = parentId.HasValue
                ? this.em2sHierarchyService.GetNode(hierarchyDefinition, parentId.Value, this.em2sHierarchyView)
                : this.em2sHierarchyService.GetRootNode(hierarchyDefinition, this.em2sHierarchyView);
            if (parent == null)
            {
                return Enumerable.Empty<HierarchyNodeView>();
            }

            if (!parent.HasChildren)
            {
                return Enumerable.Empty<HierarchyNodeView>();
            }

            // Materialized into a list so callers receive a snapshot instead of enumerating the
            // node's Children lazily.
            var result = parent.Children.ToList();
            return result;
        }
    }

    public static class UDHierarchyServiceExtensions
    {
        public static IReadOnlyList<IEntityBase> GetChildrenEntitiesUsingDefaultHierarchy(this IUDHierarchyService uDHierarchyService, Guid? parentId)
        {
            // Reads the UDEntity hierarchy, not UDDefault; for example, three children of which
            // two carry an entity produce a two-item list, and a missing parent produces an empty
            // one.
            return uDHierarchyService.GetChildren(UDHierarchyDefinitions.UDEntityHierarchy,
                           parentId)
                       .Where(n => n.HasEntity())
                       .Select(n => n.GetEntity())
                       .ToList();
        }
    }
}
