#region Using Directives

using FendaVia.Influx.Indicators;

#endregion

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    ///     Represents a hierarchy builder extender (i.e allow to extend an hierarchy with specific logic).
    /// </summary>
    public interface IHierarchyBuilderExtender
    {
        /// <summary>
        /// Returns nothing, so any extension is applied to the passed Hierarchy.
        /// </summary>
        void Extend(Hierarchy hierarchy);
    }
}
