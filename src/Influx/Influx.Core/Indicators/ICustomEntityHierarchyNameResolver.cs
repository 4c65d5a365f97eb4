#region Using Directives

using FendaVia.Influx.Entities;

#endregion

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    /// A null result means no custom hierarchy applies for that name; the input is not echoed back.
    /// </summary>
    public interface ICustomEntityHierarchyNameResolver
    {
        /// <summary>
        ///     Try to convert the hierarchy name into a custom hierarchy name
        /// </summary>
        /// <param name="hierarchyName">The hierarchy nameS</param>
        /// <returns>The custom hierarchy name or null</returns>
        string TryGetHierarchyName(string hierarchyName);
    }
}
