using System;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx;

namespace FendaVia.Influx
{
	using global::FendaVia.Em2s.TimeSeries;

	/// <summary>
	///   Extensions of <see cref="IInfluxEntitySaveChangesContext"/>
	/// </summary>
	public static class InfluxEntitySaveChangesContextExtensions
	{
		/// <summary>
		///   Get the entity of type <typeparamref name="TEntity" /> with id <paramref name="entityId" />
		/// </summary>
		/// <typeparam name="TEntity">the type of the entity</typeparam>
		/// <param name="context">the edition context</param>
		/// <param name="entityId">the id of the entity</param>
		/// <returns>the entity</returns>
		public static TEntity GetEntity<TEntity>(this IInfluxEntitySaveChangesContext context, Guid entityId) where TEntity : EntityBase
		{
			return context.Repository.Get<TEntity>(entityId);
		}

		/// <summary>
		///   Get the first ancestor of subtype <typeparamref name="TEntity" /> for the given entity.
		///   Return null if no entity is found.
		/// </summary>
		/// <typeparam name="TEntity">the type of ancestor to retreive</typeparam>
		/// <param name="context">the edition context</param>
		/// <param name="entity">the entity to inspect</param>
		public static TEntity GetAncestor<TEntity>(this IInfluxEntitySaveChangesContext context, IEntityBase entity) where TEntity : IEntityBase
		{
			context.IsNotNull();
			entity.IsNotNull();

			var current = entity;

			// Walks up the ParentId chain one level at a time. The starting entity itself is never
			// tested against TEntity; only its ancestors are.
			while (true)
			{
				var parent = GetParent(context.Repository, current);

				if (parent == null)
				{
					// Reached when an entity has no ParentId, or when the parent lookup does not
					// return exactly one object.
					return default;
				}

				// The test uses the parent's runtime type, so a parent whose type derives from or
				// implements TEntity also matches.
				if (typeof(TEntity).IsAssignableFrom(parent.GetType()))
				{
					return (TEntity)parent;
				}

				current = parent;
			}
		}

		/// <summary>
		///   Retrieves the unique <see cref="Quantity" /> entity for the given id
		/// </summary>
		/// <returns>the quantity entity or null</returns>
		public static Quantity GetQuantity(this IInfluxEntitySaveChangesContext context, Guid id)
		{
			return context.GetEntity<Quantity>(id);
		}

		/// <summary>
		///   Retrieves the unique <see cref="Quantity" /> entity for the given tag
		/// </summary>
		/// <returns>the quantity entity or null</returns>
		public static Quantity GetQuantity(this IInfluxEntitySaveChangesContext context, String code)
		{
			// Mnemonic is compared with string ==, which is ordinal and case-sensitive. Returns
			// null when nothing matches and throws when two quantities share the code.
			return context.GetEntities<Quantity>()
				.SingleOrDefault(quantity => quantity.Mnemonic == code);
		}

		/// <summary>
		///   Get an existing or create a new <see cref="ScalarTimeSeries"/>
		///   with the given tag name linked to the given entity
		/// </summary>
		/// <returns>the attached series</returns>
		public static ScalarTimeSeries GetOrCreateAttachedSeries(this IInfluxEntitySaveChangesContext context, InfluxEntity entity, string tagName, string name)
		{
			context.IsNotNull();
			entity.IsNotNull();
			tagName.IsNotNull();
			name.IsNotNull();

			// When the attach call yields no series, the existing mapping with this tag is used
			// instead. That lookup throws if no usable mapping exists.
			if (context.Repository.TryAttachScalarTimeSeries(entity, AttachedEntityTag.Create(tagName, LocalizableString.FromString(name)), out var series))
				return series;

			return context.GetAttachedSeries(entity, tagName);
		}

		/// <summary>
		///   Get an existing or create a new <see cref="global::FendaVia.Em2s.EntityBase"/> of type <typeparamref name="TEntityType"/>
		///   with the given tag name linked to the given entity
		/// </summary>
		/// <returns>the attached entity</returns>
		public static TEntityType GetOrCreateAttachedEntity<TEntityType>(this IInfluxEntitySaveChangesContext context, InfluxEntity entity, string tagName, string name) where TEntityType : EntityBase
		{
			context.IsNotNull();
			entity.IsNotNull();
			tagName.IsNotNull();
			name.IsNotNull();

			if (context.Repository.TryAttachEntity<TEntityType>(entity, AttachedEntityTag.Create(tagName, LocalizableString.FromString(name)), out var entityType))
				return entityType;

			var mappings = context.Repository.GetAttachedEntitiesMappings<AttachedEntityMapping<TEntityType>>(entity);

			// Any followed by Single means a tag present on more than one mapping throws instead
			// of picking one.
			if (mappings.Any(mapping => mapping.Tag == tagName))
			{
				var attachedEntityId = mappings
					.Single(mapping => mapping.Tag == tagName)
					.AttachedEntityId;

				// A mapping can exist without an attached id. In that case control falls through
				// to the exception below.
				if (attachedEntityId != null)
				{
					return context.Repository.Get<TEntityType>(attachedEntityId.Value);
				}
			}

			throw new NotSupportedException($"Attached entity {typeof(TEntityType).Name} with tag name \"{tagName}\" can't be attached to {entity.Name}");
		}

		///<summary>
		///   Get all of the <see cref="AttachedScalarTimeSeriesMapping"/>
		///   of an <see cref="InfluxEntity"/>
		/// </summary>
		/// <param name="entity">the entity </param>
		public static AttachedScalarTimeSeriesMapping[] GetAttachedScalarTimeSeriesMapping(this IInfluxEntitySaveChangesContext context, InfluxEntity entity)
		{
			context.IsNotNull();

			entity.IsNotNull();

			return context.Repository.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entity);
		}

		///<summary>
		///   Get all of the <see cref="AttachedEntityMapping"/> to <see cref="KeyValueTableTimeSeries"/>
		///   of an <see cref="InfluxEntity"/>
		/// </summary>
		/// <param name="entity">the entity </param>
		public static AttachedEntityMapping<KeyValueTableTimeSeries>[] GetAttachedKeyValueTableSeriesMapping(this IInfluxEntitySaveChangesContext context, InfluxEntity entity)
		{
			context.IsNotNull();

			entity.IsNotNull();

			return context.Repository.GetAttachedEntitiesMappings<AttachedEntityMapping<KeyValueTableTimeSeries>>(entity);
		}



		/// <summary>
		/// delete an attached entity mapping for an <see cref="InfluxEntity"/> with the given tag
		/// </summary>
		/// <typeparam name="T">The Type of the mapped entity</typeparam>
		/// <param name="entity">the InfluxEntity on which the attached entity exists</param>
		/// <param name="tag">the tag of the attached Entity</param>
		public static void DeleteAttachedEntityMapping<T>(this IInfluxEntitySaveChangesContext context, InfluxEntity entity, string tag) where T : AttachedEntityMapping
		{
			context.IsNotNull();

			entity.IsNotNull();

			// Unlike the lookups above, this takes the first match, so duplicate tags delete only
			// one mapping per call. A null tag matches nothing and returns without deleting.
			var mapping = context.Repository.GetAttachedEntitiesMappings<T>(entity)
				.FirstOrDefault(x => x.Tag.Equals(tag));

			if (mapping is null)
			{
				return;
			}

			// The attached entity is deleted before its mapping. A mapping without an attached id
			// removes only itself.
			if (mapping.AttachedEntityId.HasValue)
			{
				var attachedEntity = context.GetEntity<EntityBase>(mapping.AttachedEntityId.Value);
				context.Repository.Delete(attachedEntity);
			}

			context.Repository.Delete(mapping);
		}

		/// <summary>
		///   Get the <see cref="ScalarTimeSeries" />
		///   with the given tag name associated with the given entity.
		/// </summary>
		/// <param name="entity">the entity </param>
		/// <param name="tagName">the tag name of the attached time series to retrieve</param>
		public static ScalarTimeSeries GetAttachedSeries(this IInfluxEntitySaveChangesContext context, InfluxEntity entity, string tagName)
		{
			context.IsNotNull();
			entity.IsNotNull();
			tagName.IsNotNull();

			var configurationRepository = context.Repository;

			var mappings = configurationRepository.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entity);

			if (mappings.Any(mapping => mapping.Tag == tagName))
			{
				var attachedEntityId = mappings
					.Single(mapping => mapping.Tag == tagName)
					.AttachedEntityId;

				if (attachedEntityId != null)
				{
					return configurationRepository.Get<ScalarTimeSeries>(attachedEntityId.Value);
				}
			}

			throw new NotSupportedException($"No Attached series with tag name \"{tagName}\" has been found for {entity.Name}");
		}

		private static IEntityBase GetParent(IConfigurationRepository repository, IEntityBase entity)
		{
			var parentId = entity.ParentId;

			if (parentId != null)
			{
				var criteria = new ObjectCriteria();
				criteria.ObjectIds.Add(parentId.Value);

				var parents = repository.Get(criteria);

				// Zero or several results are both treated as "no parent".
				if (parents.Length == 1)
					return parents.Single();
			}

			return null;
		}

		private static TAttachedEntityMapping[] GetAttachedEntitiesMappings<TAttachedEntityMapping>(this IConfigurationRepository configurationRepository, EntityBase entity)
			where TAttachedEntityMapping : AttachedEntityMapping
		{
			var criteria = new ObjectCriteria();
			criteria.Types.Add(typeof(TAttachedEntityMapping));
			// Filters on the persisted property name "OwnerEntityReference", so only mappings
			// owned by this entity come back. OfType then drops results of any other type.
			criteria.Properties.Add(new ObjectPropertyCriteria("OwnerEntityReference", entity.Id));

			return configurationRepository.Get(criteria)
				.OfType<TAttachedEntityMapping>()
				.ToArray();
		}
	}
}
