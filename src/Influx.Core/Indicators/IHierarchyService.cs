using System;
using System.Collections.Generic;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>Define a service for managing hierarchies.</summary>
    public interface IHierarchyService
    {
        /// <summary>Register a hierarchy builder.</summary>
        /// <remarks>You should never have to call this method manually (i.e used by internal Influx binding).</remarks>
        /// <param name="hierarchyName">The name of the hierarchy.</param>
        /// <param name="builder">The underlying hierarchy builder.</param>
        void RegisterHierarchy(string hierarchyName, IHierarchyBuilder builder);

        /// <summary>
        /// Reports whether a builder was registered under this name. The same name string keys the
        /// node queries below, so a caller can test it before asking for nodes of a hierarchy that
        /// may not exist.
        /// </summary>
        bool IsRegistered(string hierarchyName);

        /// <summary>
        /// Unlike a builder, which returns nodes from Build, the extender receives the Hierarchy
        /// object in IHierarchyBuilderExtender.Extend and returns nothing, so whatever it adds is
        /// applied to that object for the hierarchy registered under the same name.
        /// </summary>
        void RegisterHierarchyExtender(string hierarchyName, IHierarchyBuilderExtender builderExtender);

        /// <summary>
        ///     Returns all the nodes of a hierarchy.
        /// </summary>
        /// <param name="hierarchyName">The name of the hierarchy.</param>
        /// <returns>The all hierarchy nodes (contains also nodes without values).</returns>
        IReadOnlyList<HierarchyNodeView> GetAllNodes(string hierarchyName);

        /// <summary>
        ///     Returns an hierarchy node.
        /// </summary>
        /// <param name="id">The id of the node.</param>
        /// <returns>The hierarchy node.</returns>
        HierarchyNodeView GetNode(string hierarchyName, Guid id);

        /// <summary>
        ///     Returns the root nodes of the specified hierarchy.
        /// </summary>
        /// <param name="hierarchyName">The hierarchy from which get root node.</param>
        /// <returns>The root nodes.</returns>
        IEnumerable<HierarchyNodeView> GetRootNodes(string hierarchyName);

        /// <summary>
        ///     Get the first (leftmost) within the default hierarchy of an entity.
        ///     <para>User rights are taken into account.</para>
        ///     <para>If the entity has no children, the first parent is used.</para>
        ///     <para>If there is no children nor parent, null is returned.</para>
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entityId">The id of entity to use</param>
        /// <returns>The first entity found or null</returns>
        IEnumerable<TEntity> GetFirstDescendantUsingDefaultHierarchyAndRightsFilter<TEntity>(Guid? entityId)
            where TEntity : FendaVia.Em2s.EntityBase;

        /// <summary>
        ///     Return the children of an hierarchy node by taking into account access rights.
        /// </summary>
        /// <param name="hierarchyName">The hierarchy of node</param>
        /// <param name="parentId">The id of the parent node (or null for the whole hierarchy)</param>
        /// <returns>List of children nodes</returns>
        IReadOnlyList<HierarchyNodeView> GetChildrenUsingAccessRights(
            string hierarchyName,
            Guid? parentId);
    }
}
