#region Using Directives

using System.Collections.Generic;
using FendaVia.Influx.Indicators;

#endregion

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    ///     Describes a hierarchy filter that knows how to filter hierarcy nodes based on user rights.
    /// </summary>
    public interface IHierarchyRightsFilter
    {
        /// <summary>
        ///     Filter all nodes based on user rights.
        /// </summary>
        /// <param name="rootNodes">The list of hierarchy nodes.</param>
        /// <returns>The list of hierarchy nodes.</returns>
        IEnumerable<HierarchyNodeView> Filter(IEnumerable<HierarchyNodeView> rootNodes);
    }
}
