/*
 * Holds a list of top-level HierarchyNode trees and finds a node by Id with a depth-first search
 * of each tree in turn.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Hierarchies
{
    public sealed class Hierarchy
    {
        public Hierarchy() => RootNodes = new List<HierarchyNode>();

        public Hierarchy(IEnumerable<HierarchyNode> rootNodes)
        {
            ValidationHelper.IsNotNull(rootNodes);
            RootNodes = new List<HierarchyNode>(rootNodes);
        }

        public List<HierarchyNode> RootNodes { get; private set; }


        /// <summary>
        /// Returns the first match, taking trees in list order and searching each one root first.
        /// Returns null when nothing matches.
        /// </summary>
        public HierarchyNode Find(Guid id)
        {
            ValidationHelper.IsValidId(id);
            foreach (var hierarchyNode in RootNodes)
            {
                var childNode = hierarchyNode.FirstOrDefault(n => n.Id == id);
                if (childNode != null)
                {
                    return childNode;
                }
            }

            return null;
        }
    }
}
