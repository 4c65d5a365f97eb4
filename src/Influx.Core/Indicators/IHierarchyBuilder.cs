using System.Collections.Generic;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    ///     Represents an hierarchy builder.
    /// </summary>
    public interface IHierarchyBuilder
    {
        /// <summary>
        /// Returns the nodes of one hierarchy; builders are registered by name through
        /// IHierarchyService.RegisterHierarchy.
        /// </summary>
        IEnumerable<HierarchyNode> Build();
    }
}
