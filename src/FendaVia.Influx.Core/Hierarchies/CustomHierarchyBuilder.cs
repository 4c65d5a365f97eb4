/*
 * Builds a user-configured hierarchy from a CustomHierarchy, named by its mnemonic. It asks the
 * base builder for the default-hierarchy nodes of the configured areas. Each node is cloned
 * according to the IncludeChildren and IncludeStations settings, and the surviving clones hang
 * under a virtual root.
 */
namespace FendaVia.Influx.Hierarchies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Hierarchies;
    using FendaVia.Influx.Em2sExtensions.Hierarchies;
    using FendaVia.Influx.Entities;
    using Lordetro.Em2s.Application.Entities;

    public class CustomHierarchyBuilder : CustomBaseHierarchyBuilder, FendaVia.Em2s.Hierarchies.IHierarchyBuilder
    {
        private readonly CustomHierarchy customHierarchy;

        public CustomHierarchyBuilder(CustomHierarchy customHierarchy, FendaVia.Em2s.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            // The mnemonic is checked here because it becomes Name.
            ValidationHelper.IsNotNull(customHierarchy);
            ValidationHelper.IsNotNullOrWhiteSpace(customHierarchy.Mnemonic);

            this.customHierarchy = customHierarchy;
        }

        public string Name
        {
            get { return this.customHierarchy.Mnemonic; }
        }

        public FendaVia.Em2s.Hierarchies.HierarchyNode Build(FendaVia.Em2s.Hierarchies.IHierarchyBuilderContext context)
        {
            var nodes = GetNodes(UDHierarchyDefinitions.UDDefaultHierarchy, this.customHierarchy.Areas.Select(x => x.Id));

            List<FendaVia.Em2s.Hierarchies.HierarchyNode> hierarchies = new List<FendaVia.Em2s.Hierarchies.HierarchyNode>();
            foreach (var node in nodes)
            {
                // A null clone drops that area from the result; the predicate decides which nodes
                // are kept, with IncludeStations passed through to it.
                var hierarchyNode = Clone(node, this.customHierarchy.IncludeChildren, hierarchyNode => IsAreaOrStation(hierarchyNode, this.customHierarchy.IncludeStations));
                if (hierarchyNode is not null)
                {
                    hierarchies.Add(hierarchyNode);
                }
            }

            return new FendaVia.Em2s.Hierarchies.VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), hierarchies);
        }

        private static bool IsAreaOrStation(FendaVia.Em2s.Hierarchies.HierarchyNode hierarchyNode, bool includeStation)
        {
            // Stations are recognized only by runtime type name, so a type must be named exactly
            // "Station". Areas are kept whatever includeStation says.
            return hierarchyNode is FendaVia.Em2s.Hierarchies.EntityHierarchyNode entityHierarchyNode
                && (entityHierarchyNode.Entity is IArea
                    || (entityHierarchyNode.Entity.GetType().Name == "Station" && includeStation));
        }
    }
}
