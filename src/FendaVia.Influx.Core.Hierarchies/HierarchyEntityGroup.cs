/*
 * Labels a set of types with a localizable name. IsAssignableFrom is true when any of the group's
 * types accepts the given type; an empty Types array always gives false.
 */
using FendaVia.Em2s;

using System;
using System.Linq;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class HierarchyEntityGroup
    {
        public HierarchyEntityGroup(LocalizableString localizedString, Type[] types)
        {
            LocalizedString = localizedString;
            Types = types;
        }

        public LocalizableString LocalizedString { get; }
        public Type[] Types { get; }

        public bool IsAssignableFrom(Type type)
        {
            return Types.Any(groupType => groupType.IsAssignableFrom(type));
        }
    }
}
