using Lordetro.Em2s.Configuration.Services;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx;

public static class EntitySavingExtensions
{
    /// <summary>
    /// Gets or creates an attached <see cref="ScalarTimeSeries"/>.
    /// </summary>
    /// <param name="context">The <see cref="IEntitySavingContext"/> to use.</param>
    /// <param name="entity">The entity containing the <see cref="AttachedEntity"/>.</param>
    /// <param name="tagName">The tag of the <see cref="AttachedEntity"/> representing the <see cref="ScalarTimeSeries"/>.</param>
    /// <param name="name">The name of the <see cref="AttachedEntity"/> representing the <see cref="ScalarTimeSeries"/> in case it will be created.</param>
    /// <returns>The thread the <see cref="ScalarTimeSeries"/>.</returns>
    public static ScalarTimeSeries GetOrCreateAttachedSeries(this IEntitySavingContext context, InfluxEntity entity, string tagName, string name)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(entity);
        ValidationHelper.IsNotNull(tagName);
        ValidationHelper.IsNotNull(name);
        
        ScalarTimeSeries result = null;
        
        // If the attach succeeds, its out value is returned and name labels the new tag. Otherwise
        // the series is looked up by tag, and that lookup throws when nothing matches.
        if(context.Repository.TryAttachScalarTimeSeries(entity, AttachedEntityTag.Create(tagName, LocalizableString.FromString(name)), out result))
        {
            return result;
        }

        return GetAttachedSeries(context, entity, tagName);
    }

    /// <summary>
    /// Gets all entities of the specified <see cref="EntityBase"/> type that is getting saved.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity.</typeparam>
    /// <param name="context">The context that provides a transactional method to save and delete entities.</param>
    public static IEnumerable<TEntity> GetEntities<TEntity>(this IEntitySavingContext context) where TEntity : EntityBase
    {
        var repository = context.GetService<IEntityRepository>();

        var entityCriteria = new EntityCriteria()
        {
            Types = { typeof(TEntity) }
        };

        // Cast is deferred, so an element that isn't a TEntity throws InvalidCastException only
        // when the result is enumerated.
        return repository.GetEntitiesFromRepository(entityCriteria).Cast<TEntity>();
    }
    
    /// <summary>
    /// Gets the <see cref="ScalarTimeSeries"/> attached to an <see cref="InfluxEntity"/>.
    /// </summary>
    /// <param name="context">The <see cref="IEntitySavingContext"/> to use.</param>
    /// <param name="entity">The entity containing the <see cref="AttachedEntity"/>.</param>
    /// <param name="tagName">The tag of the <see cref="AttachedEntity"/> representing the <see cref="ScalarTimeSeries"/>.</param>
    /// <returns>The thread the <see cref="ScalarTimeSeries"/>.</returns>
    public static ScalarTimeSeries GetAttachedSeries(this IEntitySavingContext context, InfluxEntity entity, string tagName)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(entity);
        ValidationHelper.IsNotNull(tagName);

        // Lookup goes through the IConfigurationRepository service, whereas
        // GetOrCreateAttachedSeries attaches through context.Repository.
        var repository = context.GetService<IConfigurationRepository>();

        var mappings = repository.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entity);

        if (mappings.Any(mapping => mapping.Tag == tagName))
        {
            // Single still throws InvalidOperationException if two mappings share the tag.
            var mapping = mappings.Single(mapping => mapping.Tag == tagName);

            var id = mapping.AttachedEntityId;

            // A mapping without an AttachedEntityId ends in the same NotSupportedException as a
            // missing tag.
            if (id != null)
            {
                return repository.Get<ScalarTimeSeries>(id.Value);
            }
        }

        throw new NotSupportedException($"No Attached series with tag name \"{tagName}\" has been found for {entity.Name}");
    }

    /// <summary>
    /// Selects mappings whose OwnerEntityReference equals the entity's Id. OfType drops other
    /// objects, and ToArray lets callers enumerate twice without querying again.
    /// </summary>
    private static TAttachedEntityMapping[] GetAttachedEntitiesMappings<TAttachedEntityMapping>(this IConfigurationRepository configurationRepository, EntityBase entity) where TAttachedEntityMapping : AttachedEntityMapping
    {
        var objectCriteria = new ObjectCriteria()
        {
            Types = { typeof(TAttachedEntityMapping) },
            Properties = { new ObjectPropertyCriteria("OwnerEntityReference", entity.Id) }
        };

        return configurationRepository.Get(objectCriteria).OfType<TAttachedEntityMapping>().ToArray();
    }
}
