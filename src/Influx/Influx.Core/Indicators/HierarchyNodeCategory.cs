#region Using Directives

using FendaVia.Influx.Entities;

#endregion

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    ///     Describes the category of an hierarchy node.
    /// </summary>
    /// <remarks>
    ///     Each category of node can apply a different formatting strategy (e.g. navigate to the first secondary node when
    ///     selecting primary one).
    /// </remarks>
    public enum HierarchyNodeCategory
    {
        /// <summary>
        ///     The primary node (i.e the main property to select).
        /// </summary>
        Primary = 0,

        /// <summary>
        ///     The secondary node (i.e additional properties that can be selected).
        /// </summary>
        Secondary = 1
    }
}
