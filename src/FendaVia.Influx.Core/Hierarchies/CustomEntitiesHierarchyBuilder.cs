/*
 * Builds a hierarchy that exposes a custom hierarchy's areas as full subtrees under a virtual
 * root. Each area is looked up by id in the user-defined entity hierarchy and cloned. The
 * builder's name is the custom hierarchy's mnemonic with a fixed suffix, which the name resolver
 * reproduces to find the matching definition.
 */
using FendaVia.Em2s;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Hierarchies
{
    public class CustomEntitiesHierarchyBuilder : CustomBaseHierarchyBuilder, Em2s.Hierarchies.IHierarchyBuilder
    {
        /// <summary>
        /// For example, the mnemonic "Sites" gives the name "Sites___$Entities".
        /// </summary>
        private static readonly string SuffixCustomEntityHierarchy = "___$Entities";

        private readonly CustomHierarchy customHierarchy;
        private readonly IServiceProvider serviceProvider;

        public CustomEntitiesHierarchyBuilder(CustomHierarchy customHierarchy, IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            ValidationHelper.IsNotNull(customHierarchy);
            // The mnemonic is required because Name is derived from it.
            ValidationHelper.IsNotNullOrWhiteSpace(customHierarchy.Mnemonic);

            this.customHierarchy = customHierarchy;
            this.serviceProvider = serviceProvider;
        }

        public string Name
        {
            get 
            { return BuildHierarchyName(customHierarchy.Mnemonic); }
        }

        public Em2s.Hierarchies.HierarchyNode Build(IHierarchyBuilderContext context)
        {
            // Each area id is resolved in the user-defined entity hierarchy, in the order the
            // areas are listed.
            IEnumerable<Em2s.Hierarchies.HierarchyNode> ceNodes = GetNodes(UDHierarchyDefinitions.UDEntityHierarchy, customHierarchy.Areas.Select(x => x.Id));
            List<Em2s.Hierarchies.HierarchyNode> clonedItems = new List<Em2s.Hierarchies.HierarchyNode>();
            foreach (var customEntity in ceNodes)
            {
                // The filter accepts every node, so Clone never returns null here and each area's
                // full subtree is copied.
                clonedItems.Add(Clone(customEntity, true, _ => true));
            }
            // The cloned areas become children of a new virtual root titled with the root name
            // constant.
            return new VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), clonedItems);
        }

        /// <summary>
        /// Public and static so that CustomEntityHierarchyNameResolver can build the same name
        /// without a builder instance.
        /// </summary>
        public static string BuildHierarchyName(string hierarchy)
        {
            return hierarchy + SuffixCustomEntityHierarchy;
        }
    }
}
