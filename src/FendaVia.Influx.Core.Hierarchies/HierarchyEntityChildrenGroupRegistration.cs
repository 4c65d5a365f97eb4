/*
 * Registers one grouper type for entities of a type, and of its subtypes, within a named
 * hierarchy. The entity and grouper types are checked for null; the hierarchy name is not.
 */
using FendaVia.Em2s;

using System;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class HierarchyEntityChildrenGroupRegistration
    {
        public HierarchyEntityChildrenGroupRegistration(string hierarchyName, Type entityType, Type grouperType)
        {
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            ValidationHelper.IsNotNull(grouperType, nameof(grouperType));

            this.HierarchyName = hierarchyName;
            this.EntityType = entityType;
            this.GrouperType = grouperType;
        }

        public string HierarchyName { get; }
        public Type EntityType { get; }
        public Type GrouperType { get; }

        /// <summary>
        /// True when the given type is the registered type or derives from it or implements it. A
        /// registration for a base class therefore matches every subclass.
        /// </summary>
        public bool IsExtending(Type entityType)
        {
            return this.EntityType.IsAssignableFrom(entityType);
        }
    }
}
