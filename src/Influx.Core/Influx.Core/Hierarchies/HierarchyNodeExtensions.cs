/*
 * Converts local hierarchy nodes into Em2s hierarchy nodes, keeping only EntityHierarchyNode
 * instances that the filter accepts, together with their accepted entity descendants.
 */
using System;
using System.Collections.Generic;
using Em2sHierarchy = FendaVia.Em2s.Hierarchies;

namespace FendaVia.Influx.Hierarchies
{
    internal static class HierarchyNodeExtensions
    {
        /// <summary>
        /// Yields lazily, as the caller enumerates. A top-level node that is not an entity node, or
        /// that the filter rejects, is dropped together with its whole subtree.
        /// </summary>
        public static IEnumerable<Em2sHierarchy.HierarchyNode> ConvertToEm2sHierarchyNodes(this IEnumerable<HierarchyNode> hierarchyNodes, Func<HierarchyNode, bool> filter)
        {
            foreach (var hierarchyNode in hierarchyNodes)
            {
                if (hierarchyNode is EntityHierarchyNode entity)
                {
                    Em2sHierarchy.HierarchyNode em2sHierarchy = ConvertToEm2sHierarchyNode(entity, filter);
                    if (em2sHierarchy != null)
                    {
                        yield return em2sHierarchy;
                    }
                }
            }
        }

        private static Em2sHierarchy.HierarchyNode ConvertToEm2sHierarchyNode(EntityHierarchyNode entityHierarchyNode, Func<HierarchyNode, bool> filter)
        {
            var childrenNodes = new List<Em2sHierarchy.HierarchyNode>();
            // Returns null for a rejected node, which the caller above skips.
            if (filter(entityHierarchyNode))
            {
                foreach (var child in entityHierarchyNode.Children)
                {
                    // The filter runs on the child here and again inside the recursive call.
                    // Because of that, a rejected child is skipped instead of being added as null.
                    if (filter(child))
                    {
                        if (child is EntityHierarchyNode childEntityHierarchyNode)
                        {
                            Em2sHierarchy.HierarchyNode convertedNode = ConvertToEm2sHierarchyNode(childEntityHierarchyNode, filter);
                            childrenNodes.Add(convertedNode);
                        }
                    }
                }
                // The as-cast turns an entity that does not derive from EntityBase into null.
                return new Em2sHierarchy.EntityHierarchyNode(entityHierarchyNode.Entity as FendaVia.Em2s.EntityBase, childrenNodes);
            }
            else
            {
                return null;
            }
        }
    }
}
