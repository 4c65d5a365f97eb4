/*
 * Registry of hierarchy entity groups, where each group has a localizable name and the entity
 * types it covers; the groups are read back as a read-only list.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies;

public interface IHierarchyGroupProvider
{
    void RegisterGroup(LocalizableString name, params Type[] types);
    IReadOnlyList<HierarchyEntityGroup> GetGroups();
}
