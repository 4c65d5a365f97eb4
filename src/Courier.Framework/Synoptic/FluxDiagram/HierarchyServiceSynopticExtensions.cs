using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.DataServices
{
    internal static class HierarchyServiceSynopticExtensions
    {
        /// <summary>
        /// Check if the hierarchy node contains any of the specified childs
        /// </summary>
        /// <param name="hierarchyService">hierarchy service</param>
        /// <param name="entityId">Hierarchy node identifier</param>
        /// <param name="childrenIds">Childs id</param>
        /// <returns>True : At least one child id is the node or one of its descendants | False : None of them is in the node</returns>
        public static bool ContainsChildren(this IHierarchyService hierarchyService, Guid entityId, IEnumerable<Guid> childrenIds)
        {
            // A null or empty id list never matches.
            if (childrenIds == null || !childrenIds.Any())
            {
                return false;
            }

            // The node itself counts as contained, and the descendant lookup is skipped.
            if (childrenIds.Contains(entityId))
            {
                return true;
            }

            // Descendants come from the default hierarchy with the rights filter applied, so
            // filtered-out nodes cannot match.
            var descendants = hierarchyService.GetDescendantsUsingDefaultHierarchyAndRightsFilter(entityId);

            if (descendants == null || !descendants.Any())
            {
                return false;
            }

            return descendants.Any(descendant => childrenIds.Contains(descendant.Id));
        }
    }
}
