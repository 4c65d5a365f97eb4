/*
 * Regroups a sequence of hierarchy child nodes into another sequence of nodes.
 */
using System.Collections.Generic;
using FendaVia.Em2s.Hierarchies;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies;

public interface IHierarchyEntityChildrenGrouper
{
    IEnumerable<HierarchyNode> Group(IEnumerable<HierarchyNode> children);
}
