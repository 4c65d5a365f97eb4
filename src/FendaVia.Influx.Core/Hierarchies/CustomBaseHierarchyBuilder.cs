/*
 * Shared helpers for hierarchy builders. One recursively clones a node tree through a filter
 * predicate. The other resolves nodes by id within a named hierarchy, using the hierarchy service
 * and view taken from the service provider given at construction.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Hierarchies
{
    public abstract class CustomBaseHierarchyBuilder
    {
        private readonly Em2s.IServiceProvider serviceProvider;

        protected CustomBaseHierarchyBuilder(Em2s.IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Children are cloned depth-first before the filter is applied to the parent. A rejected
        /// node returns null and drops its whole subtree, even children that passed. For example, A
        /// with children B (passes) and C (fails) becomes A' with only B'. With includeChildren
        /// false, the clone has no children.
        /// </summary>
        protected static Em2s.Hierarchies.HierarchyNode Clone(Em2s.Hierarchies.HierarchyNode hierarchyNode, bool includeChildren, Func<Em2s.Hierarchies.HierarchyNode, bool> filter)
        {
            var children = new List<Em2s.Hierarchies.HierarchyNode>();
            if (includeChildren)
            {
                foreach (var child in hierarchyNode.Children)
                {
                    var clonedChild = Clone(child, includeChildren, filter);
                    if (clonedChild != null)
                    {
                        children.Add(clonedChild);
                    }
                }
            }

            if (filter(hierarchyNode))
            {
                return CloneNode(hierarchyNode, children);
            }

            return null;
        }

        /// <summary>
        /// Entity nodes keep their entity, and every other node type becomes a plain HierarchyNode
        /// built from its name. Only the name or entity and the child list are passed to the new
        /// node.
        /// </summary>
        protected static Em2s.Hierarchies.HierarchyNode CloneNode(Em2s.Hierarchies.HierarchyNode hierarchyNode, List<Em2s.Hierarchies.HierarchyNode> childNodes)
        {
            if (hierarchyNode is Em2s.Hierarchies.EntityHierarchyNode entityNode)
            {
                return new Em2s.Hierarchies.EntityHierarchyNode(entityNode.Entity, childNodes);
            }

            return new Em2s.Hierarchies.HierarchyNode(hierarchyNode.Name, childNodes);
        }

        /// <summary>
        /// The services are resolved on every call. One node is returned per id, in input order, so
        /// repeated ids yield repeated nodes.
        /// </summary>
        protected IEnumerable<Em2s.Hierarchies.HierarchyNode> GetNodes(string hierarchyName, IEnumerable<Guid> ids)
        {
            var result = new List<Em2s.Hierarchies.HierarchyNode>();
            var hierarchyService = serviceProvider.GetService<Em2s.Hierarchies.IHierarchyService>();
            var hierarchyView = serviceProvider.GetService<IHierarchyView>();
            var hierarchyDefinition = hierarchyService.GetDefinition(hierarchyName);
            foreach(var id in ids) 
            { 
                var hierarchyNodeView = hierarchyService.GetNode(hierarchyDefinition, id, hierarchyView);
                result.Add(hierarchyNodeView.Node);
            }
            return result;
        }
    }
}
