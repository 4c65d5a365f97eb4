using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.Execution;
using IEntityBase = FendaVia.Em2s.IEntityBase;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    /// Converts an entity to its hierarchy node (with its own children), recording in <paramref name="visited"/> the
    /// ids of the nodes it placed.
    /// </summary>
    public delegate HierarchyNode HierarchyNodeConverter(IEntityBase entity, ref HashSet<Guid> visited, HierarchyNodeCategory category);

    /// <summary>
    /// Helpers of the hierarchy builders.
    /// </summary>
    public static class HierarchyNodeChildrenExtensions
    {
        /// <summary>
        /// Makes the nodes of the additional children of a node (entities linked to it other than by their parent:
        /// the entities inside an area, those linked to a catchment...). Only the entities the store holds are kept,
        /// time series are never nodes, each entity is taken once, and the nodes are
        /// <see cref="HierarchyNodeCategory.Secondary"/> ones, ordered by name.
        /// </summary>
        public static IEnumerable<HierarchyNode> ProcessHierarchyNodeChildrens(this IEnumerable<IEntityBase> children, IExecutionEntityStore store, HierarchyNodeConverter convertToNode)
        {
            if (children == null)
            {
                throw new ArgumentNullException(nameof(children));
            }

            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            if (convertToNode == null)
            {
                throw new ArgumentNullException(nameof(convertToNode));
            }

            var result = new List<HierarchyNode>();
            var visited = new HashSet<Guid>();
            foreach (var child in children.Where(c => c != null).GroupBy(c => c.Id).Select(g => g.First()).OrderBy(c => c.Name))
            {
                if (child is FendaVia.Em2s.TimeSeries.ITimeSeriesBase || store.GetEntityIfExists(child.Id) == null)
                {
                    continue;
                }

                result.Add(convertToNode(child, ref visited, HierarchyNodeCategory.Secondary));
            }

            return result;
        }
    }
}
