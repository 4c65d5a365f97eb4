using Lordetro.Em2s.Configuration.Services;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Linq;

namespace FendaVia.Influx;

public static class EntitySavingContextExtensions
{
    /// <summary>
    /// Gets the entity that is getting saved wit the specified <see cref="EntityBase.Id"/> value.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity.</typeparam>
    /// <param name="context">The context that provides a transactional method to save and delete entities.</param>
    /// <param name="id">The <see cref="EntityBase.Id"/> value.</param>
    /// <returns>The entity or <c>null</c> if the specified <see cref="EntityBase.Id"/> value cannot be found.</returns>
    /// <exception cref="InvalidOperationException">More than one entity with the specified <see cref="EntityBase.Id"/> value exist repository.</exception>
    public static TEntity GetEntity<TEntity>(this IEntitySavingContext context, Guid id) where TEntity : EntityBase
    {
        var repository = context.GetService<IEntityRepository>();

        var entityCriteria = new EntityCriteria()
        {
            Types = { typeof(TEntity) },
            EntityId = id
        };

        var retrievedEntities = repository.GetEntitiesFromRepository(entityCriteria);

        // More than one match throws InvalidOperationException and no match gives null. The as
        // cast also gives null for a result that isn't a TEntity.
        return retrievedEntities.SingleOrDefault() as TEntity;
    }

    /// <summary>
    /// Gets a specific ancestor in the hierarchy of the currently-saving entity.
    /// </summary>
    /// <typeparam name="TEntity">The type of the ancestor to find.</typeparam>
    /// <param name="context">The <see cref="IEntitySavingContext"/> instance.</param>
    /// <param name="entity">The entity whose ancestors are to get examined.</param>
    /// <returns>The ancestor of the correct type, or <c>null</c> if none is found.</returns>
    public static TEntity GetAncestor<TEntity>(this IEntitySavingContext context, IEntityBase entity)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(entity);

        // The walk starts from entity itself, but only its ancestors are tested against TEntity,
        // never entity.
        var currentAncestor = entity as IEntityBase;

        while(currentAncestor.ParentId != null)
        {
            // Each step re-reads every saving entity and filters in memory. A parent that is
            // missing or appears twice ends the walk with default, not an exception.
            var ancestors = context.GetEntities<EntityBase>().Where(e => e.Id == currentAncestor.ParentId.Value);
            if(ancestors.Count() == 1)
            {
                currentAncestor = ancestors.Single();
                if (currentAncestor is TEntity typedReference) return typedReference;
            }
            else
            {
                break;
            }
        }

        // This is null for reference types, but a zero value when TEntity is a value type.
        return default;
    }
}
