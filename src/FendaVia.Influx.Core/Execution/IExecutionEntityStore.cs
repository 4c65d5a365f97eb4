using System;
using System.Collections.ObjectModel;

using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents a store of all entities into the influx execution runtime.
    /// </summary>
    public interface IExecutionEntityStore : Em2s.IServiceProvider, System.IServiceProvider
    {
        /// <summary>
        /// Gets all influx entities.
        /// </summary>
        ReadOnlyCollection<EntityBase> Entities { get; }

        /// <summary>
        /// Adds new entities.
        /// </summary>
        /// <param name="entities">Entities to add.</param>
        void AddEntities(System.Collections.Generic.IEnumerable<EntityBase> entities);

        /// <summary>
        /// Adds a new entity.
        /// </summary>
        /// <param name="entity">Entity to add.</param>
        void AddEntity(EntityBase entity);

        /// <summary>
        /// Tries to get an entity from its identifier.
        /// </summary>
        /// <param name="entityId">Identifier of the entity.</param>
        /// <returns>Entity if it exists, null otherwise.</returns>
        EntityBase GetEntityIfExists(Guid entityId);

        /// <summary>
        /// Gets all entities that are inside a geographic area.
        /// </summary>
        /// <param name="area">Area to check.</param>
        /// <returns>Entities inside the area.</returns>
        ILocalizableEntity[] GetEntitiesInsideArea(IGeographicArea area);

        /// <summary>
        /// Gets single entity instance from type.
        /// </summary>
        /// <param name="type">Typeo of the entity.</param>
        /// <returns>Singleton entity.</returns>
        EntityBase GetSingleton(Type type);

        /// <summary>
        /// Gets entities from type.
        /// </summary>
        EntityBase[] GetEntities(Type type);

        /// <summary>
        /// Get children based on parent identifier
        /// </summary>
        /// <returns>Get children based on parent identifier.</returns>
        EntityBase[] GetChildren(IEntityBase entityBase);
    }
}
