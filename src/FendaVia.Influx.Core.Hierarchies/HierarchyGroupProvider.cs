/*
 * Collects entity groups in the order they are registered and hands them out read-only.
 * Registering the same name twice adds two separate groups, since nothing checks for duplicates.
 */
using FendaVia.Em2s;

using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class HierarchyGroupProvider : IHierarchyGroupProvider
    {
        private readonly List<HierarchyEntityGroup> entityGroups = new List<HierarchyEntityGroup>();

        public IReadOnlyList<HierarchyEntityGroup> GetGroups()
        {
            return this.entityGroups.ToReadOnlyCollection();
        }

        public void RegisterGroup(LocalizableString name, params Type[] types)
        {
            this.entityGroups.Add(new HierarchyEntityGroup(name, types));
        }
    }
}
