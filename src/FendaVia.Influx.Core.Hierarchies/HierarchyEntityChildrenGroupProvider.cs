/*
 * Picks the children grouper for a hierarchy name and an entity type. The hierarchy name is
 * matched ignoring case, and the registration's type must be assignable from the entity type. The
 * chosen grouper type is then resolved from the service provider. When no registration matches, a
 * pass-through grouper returns the children unchanged.
 */
using FendaVia.Em2s;
using IServiceProvider = System.IServiceProvider;
using FendaVia.Em2s.Hierarchies;

using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class HierarchyEntityChildrenGroupProvider
    {
        private readonly IEnumerable<HierarchyEntityChildrenGroupRegistration> registrations;
        private readonly IServiceProvider serviceProvider;

        public HierarchyEntityChildrenGroupProvider(IEnumerable<HierarchyEntityChildrenGroupRegistration> registrations, IServiceProvider serviceProvider)
        {
            this.registrations = registrations;
            this.serviceProvider = serviceProvider;
        }

        public IHierarchyEntityChildrenGrouper GetGrouper(string hierarchyName, Type entityType)
        {
            // SingleOrDefault throws InvalidOperationException when two registrations match. For
            // example, one registration for a base type and another for a derived type would both
            // match the derived type under the same hierarchy name.
            var convenientRegistration = this.registrations.SingleOrDefault(r => string.Equals(r.HierarchyName, hierarchyName, StringComparison.OrdinalIgnoreCase) && r.IsExtending(entityType));

            if (convenientRegistration is null)
                return new EntityNodeNoGrouper();

            // The result is null if the grouper type is not registered with the provider or does
            // not implement IHierarchyEntityChildrenGrouper.
            return this.serviceProvider.GetService(
                convenientRegistration.GrouperType)! as IHierarchyEntityChildrenGrouper;
        }

        private class EntityNodeNoGrouper : IHierarchyEntityChildrenGrouper
        {
            public IEnumerable<HierarchyNode> Group(IEnumerable<HierarchyNode> children)
            {
                return children;
            }
        }
    }
}
