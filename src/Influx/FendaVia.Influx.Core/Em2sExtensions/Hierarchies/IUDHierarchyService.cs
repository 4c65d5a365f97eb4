/*
 * Lists the child node views of a named hierarchy; parentId defaults to null.
 */
using FendaVia.Em2s.Hierarchies;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies;

public interface IUDHierarchyService
{
    IEnumerable<HierarchyNodeView> GetChildren(string hierarchyName, Guid? parentId = null);
}
