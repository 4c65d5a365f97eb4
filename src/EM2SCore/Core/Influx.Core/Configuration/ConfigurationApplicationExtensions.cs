/*
 * Extension helpers for reading entities from configuration and entity repositories, and for
 * filling in time series settings only where nothing is configured yet. Typed lookups go through
 * AppendTypeToQuery, which adds the requested type and every derived type known to the model
 * metadata, so a query for a base type also matches its subclasses. Single-result lookups return
 * default when the repository yields zero or several matches, except GetSingletonEntity, which
 * throws. The Assign*IfNotConfigured helpers take factories and return the series so calls can be
 * chained. They run the factory only when the target is unset, so a series that already has a
 * source or compute method keeps it.
 */
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Configuration.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FendaVia.Em2s.Configuration
{
	public static class ConfigurationApplicationExtensions
	{
		public static T GetEntity<T>(this IConfigurationRepository repository, Guid entityId, IModelMetadata metadata)
		{
			var query = new ObjectCriteria();
			AppendTypeToQuery(query, typeof(T), metadata);
			query.ObjectIds.Add(entityId);
			var entities = repository.Get(query);
			// Returns default both when no entity matches and when several do; only exactly one
			// match is cast to T.
			return entities.Length == 1 ? (T)(object)entities.Single() : default(T);
		}

		public static T GetEntity<T>(this IEntityRepository repository, Guid entityId, IModelMetadata metadata)
			where T : EntityBase
		{
			var query = new EntityCriteria();
			AppendTypeToQuery(query, typeof(T), metadata);
			query.EntityId = entityId;
			var entities = repository.GetEntitiesFromRepository(query);
			return entities.Length == 1 ? (T)(object)entities.Single() : default(T);
		}

		/// <summary>
		/// No type filter is applied to the parent query; the single result is cast to T, so a
		/// parent of another type fails the cast instead of returning default.
		/// </summary>
		public static T GetParent<T>(this IConfigurationRepository repository, IEntityBase entity)
		{
			var parentId = entity.ParentId;
			if (parentId != null)
			{
				var query = new ObjectCriteria();
				query.ObjectIds.Add(parentId.Value);
				var entities = repository.Get(query);
				if (entities.Length == 1)
				{
					return (T)(object)entities.Single();
				}
			}
			return default(T);
		}

		public static T GetParent<T>(this IEntityRepository repository, IEntityBase entity)
			where T : EntityBase
		{
			var parentId = entity.ParentId;
			if (parentId != null)
			{
				var query = new EntityCriteria();
				query.EntityId = parentId.Value;
				var entities = repository.GetEntitiesFromRepository(query);
				if (entities.Length == 1)
				{
					return (T)(object)entities.Single();
				}
			}
			return default(T);
		}

		/// <summary>
		/// Walks up the parent chain one repository query per level and returns the first ancestor
		/// that is a T; the starting entity itself is never tested. A missing parent or a lookup
		/// that does not return exactly one object ends the walk with default.
		/// </summary>
		public static T GetAncestor<T>(this IConfigurationRepository repository, IEntityBase entity)
			where T : IEntityBase
		{
			var candidate = entity;
			while (true)
			{
				var parentId = candidate.ParentId;
				if (parentId != null)
				{
					var query = new ObjectCriteria();
					query.ObjectIds.Add(parentId.Value);
					var entities = repository.Get(query);
					if (entities.Length == 1)
					{
						candidate = (EntityBase)entities[0];
						if (candidate is T) return (T)(object)candidate;
						continue;
					}
				}
				return default(T);
			}
		}



		/// <summary>
		/// A null parentId adds no Parent filter, so every entity of T and its derived types is
		/// returned rather than only root entities.
		/// </summary>
		public static T[] GetChildren<T>(this IConfigurationRepository repository, Guid? parentId, IModelMetadata metadata)
		{
			var query = new ObjectCriteria();
			AppendTypeToQuery(query, typeof(T), metadata);
			if (parentId != null)
			{
				query.Properties.Add(new ObjectPropertyCriteria("Parent", parentId));
			}
			return repository.Get(query).Cast<T>().ToArray();
		}



		public static T[] GetEntities<T>(this IConfigurationRepository repository, IModelMetadata modelMetadata)
		{
			var query = new ObjectCriteria();
			AppendTypeToQuery(query, typeof(T), modelMetadata);
			return repository.Get(query).Cast<T>().ToArray();
		}

		public static T[] GetEntitiesFromRepository<T>(this IEntityRepository repository, IModelMetadata modelMetadata)
		{
			var query = new EntityCriteria();
			AppendTypeToQuery(query, typeof(T), modelMetadata);
			return repository.GetEntitiesFromRepository(query).Cast<T>().ToArray();
		}

		public static AttachedEntityMapping[] GetAttachedEntities(this IConfigurationRepository repository, EntityBase reference)
		{
			var query = new ObjectCriteria();
			// Closes the generic mapping type over the reference's runtime type, so an entity of a
			// derived class is matched through the mapping for that derived class and not for its
			// declared base.
			var attachedType = typeof(AttachedEntityMapping<>).MakeGenericType(reference.GetType());
			query.Types.Add(attachedType);
			query.Properties.Add(new ObjectPropertyCriteria("EntityReference", reference.Id));
			return repository.Get(query).Cast<AttachedEntityMapping>().ToArray();
		}

		public static AttachedScalarTimeSeriesMapping[] GetAttachedSeries(this IConfigurationRepository repository, EntityBase entity)
		{
			var query = new ObjectCriteria();
			query.Types.Add(typeof(AttachedScalarTimeSeriesMapping));
			query.Properties.Add(new ObjectPropertyCriteria("OwnerEntityReference", entity.Id));
			return repository.Get(query).Cast<AttachedScalarTimeSeriesMapping>().ToArray();
		}

		/// <summary>
		/// Unlike GetEntity, no derived types are added, so only objects of exactly the listed type
		/// T are queried.
		/// </summary>
		public static T GetSingletonEntity<T>(this IConfigurationRepository repository)
		{
			var query = new ObjectCriteria();
			query.Types.Add(typeof(T));
			var result = repository.Get(query);
			if (result.Length == 1)
				return (T)(object)result.Single();
			// Zero and several matches throw InvalidOperationException with different resource
			// messages, so callers can tell a missing singleton from a duplicated one.
			if (result.Length == 0)
				throw new InvalidOperationException(StringHelper.FormatCurrentCulture(Em2sExtensionsResources.SingletonEntityDoesntExists, typeof(T).Name, typeof(T).FullName));
			throw new InvalidOperationException(StringHelper.FormatCurrentCulture(Em2sExtensionsResources.SingletonEntityIsNotUnique, typeof(T).Name, typeof(T).FullName));
		}

		/// <summary>
		/// Returns true only when it changed the reference: created an instance, renamed it, or
		/// removed it. A non-embedded reference is never touched and yields false, as does an
		/// embedded one that already matches the request (for example create=true with an instance
		/// already named name).
		/// </summary>
		public static bool CreateOrDeleteEmbeddedTimeSeries(this FendaVia.Influx.ScalarTimeSeriesReference timeSeriesReference, string name, bool createTimeSeries)
		{
			if (timeSeriesReference.IsEmbedded)
			{
				if (createTimeSeries)
				{
					if (timeSeriesReference.Instance == null)
					{
						timeSeriesReference.Instance = new ScalarTimeSeries() { Name = name, Source = new FendaVia.Influx.TimeSeries.ModelScalarDataSource() };
						return true;
					}
					else if (timeSeriesReference.Instance.Name != name)
					{
						timeSeriesReference.Instance.Name = name;
						return true;
					}
				}
				else if (timeSeriesReference.Instance != null)
				{
					timeSeriesReference.Instance = null;
					return true;
				}
			}
			return false;
		}

		public static void CreatePerformanceTimeSeries(this Influx.ScalarTimeSeriesReference timeSeriesReference, string name = null)
		{
			// An existing instance is kept as is, even if its name or source differ from what this
			// method would set.
			if (timeSeriesReference.Instance != null) return;
			timeSeriesReference.Instance = new ScalarTimeSeries()
			{
				Source = new Influx.PerformanceTimeSeriesDataSource(),
				Name = string.IsNullOrEmpty(name) ? Influx.SystemResourcesUI.PerformanceTimeSeries : string.Format(CultureInfo.CurrentCulture, Influx.SystemResourcesUI.PerformanceTimeSeriesName, name)
			};
		}

		[Obsolete("Use same mehod with an action")]
		public static void AssignComputeMethodIfNotConfigured(this ScalarTimeSeries timeSeries, ComputeMethodBase<double> computeMethod)
		{
			// Wraps the ready instance in a lambda so the factory overload holds the single copy
			// of the check.
			AssignComputeMethodIfNotConfigured(timeSeries, () => computeMethod);
		}

		/// <summary>
		/// Attach a compute method to a time series if it was not configured yet
		/// </summary>
		public static ScalarTimeSeries AssignComputeMethodIfNotConfigured(this ScalarTimeSeries timeSeries, Func<ComputeMethodBase<double>> computeMethod)
		{
			// The factory is invoked only here, so no compute method object is built for a series
			// that already has a source, a compute method or a coded compute method.
			if (HasNoSourceAndIsNotComputed(timeSeries))
			{
				timeSeries.ComputeMethod = computeMethod();
			}

			return timeSeries;
		}

		/// <summary>
		/// Creates the referenced time series with the given name if it does not exist yet, then attaches the compute method to it if it was not configured yet
		/// </summary>
		public static ScalarTimeSeries AssignComputeMethodIfNotConfigured(this FendaVia.Influx.ScalarTimeSeriesReference timeSeriesReference, string name, ComputeMethodBase<double> computeMethod)
		{
			// Creates the instance if needed; an existing non-empty name is kept and the given
			// name is used only to fill a blank one.
			ScalarTimeSeries timeSeries = timeSeriesReference.CreateTimeSeriesIfNotExists();
			if (string.IsNullOrEmpty(timeSeries.Name))
			{
				timeSeries.Name = name;
			}

			return timeSeries.AssignComputeMethodIfNotConfigured(() => computeMethod);
		}


		/// <summary>
		/// Determines if a time series has no Source (Acquisition) neither a Compute Method (Simulation). 
		/// </summary>
		public static bool HasNoSourceAndIsNotComputed<T>(this Em2s.TimeSeries.TimeSeriesBase<T> timeSeries)
		{
			// All three conditions must hold; a coded compute method counts as configured even
			// though ComputeMethod is null.
			return timeSeries.Source == null && timeSeries.ComputeMethod == null && !timeSeries.IsCodedComputeMethod;
		}

		public static void AssignComputeMethodIfNotConfigured(this AttachedScalarTimeSeriesMapping attachedTimeSeries, ComputeMethodBase<double> computeMethod)
		{
			// Forwards to the overload chosen for the mapping's TimeSeries property.
			AssignComputeMethodIfNotConfigured(attachedTimeSeries.TimeSeries, computeMethod);
		}

		/// <summary>
		/// Assign a source method to a time series if it was not configured yet. 
		/// </summary>
		public static ScalarTimeSeries AssignSourceIfNotConfigured(this ScalarTimeSeries timeSeries, Func<TimeSeriesSource<double>> source)
		{
			FendaVia.Em2s.ValidationHelper.IsNotNull(source);
			// A series with a compute method gets no source either, since it is already considered
			// configured.
			if (HasNoSourceAndIsNotComputed(timeSeries))
				timeSeries.Source = source();
			return timeSeries;
		}

		public static ScalarTimeSeries AssignMnemonicIfNotConfigured(this ScalarTimeSeries timeSeries, Func<string> mnemonic)
		{
			FendaVia.Em2s.ValidationHelper.IsNotNull(mnemonic);
			if (string.IsNullOrEmpty(timeSeries.Mnemonic))
				timeSeries.Mnemonic = mnemonic();
			return timeSeries;
		}


		public static TableTimeSeries AssignSourceIfNotConfigured(this TableTimeSeries timeSeries, Func<TimeSeriesSource<TableField>> source)
		{
			FendaVia.Em2s.ValidationHelper.IsNotNull(source);
			if (HasNoSourceAndIsNotComputed(timeSeries))
				timeSeries.Source = source();
			return timeSeries;
		}

		public static ScalarTimeSeries CreateTimeSeriesIfNotExists(this FendaVia.Influx.ScalarTimeSeriesReference timeSeriesreference, Action<ScalarTimeSeries> configure = null)
		{
			ValidationHelper.IsNotNull(timeSeriesreference, nameof(timeSeriesreference));
			if (timeSeriesreference.Instance == null)
			{
				timeSeriesreference.Instance = new ScalarTimeSeries();
			}
			if (configure != null)
			{
				configure(timeSeriesreference.Instance);
			}
			return timeSeriesreference.Instance;
		}

		public static ScalarTimeSeries CreateTimeSeriesWithSourceIfNotExists(this FendaVia.Influx.ScalarTimeSeriesReference timeSeriesreference, Func<TimeSeriesSource<double>> source)
		{
			ValidationHelper.IsNotNull(timeSeriesreference, nameof(timeSeriesreference));
			if (timeSeriesreference.Instance == null)
			{
				timeSeriesreference.Instance = new ScalarTimeSeries();
			}
			if (timeSeriesreference.Instance.HasNoSourceAndIsNotComputed())
			{
				timeSeriesreference.Instance.Source = source();
			}
			return timeSeriesreference.Instance;
		}




		public static ScalarTimeSeries AssignModelSourceIfNotConfigured(this ScalarTimeSeries timeSeries)
		{
			return AssignSourceIfNotConfigured(timeSeries, () => new Influx.TimeSeries.ModelScalarDataSource());
		}


		public static ScalarTimeSeries AssignStandardQuantityIfNotConfigured(this ScalarTimeSeries timeSeries, Quantity quantity)
		{
			return AssignStandardQuantityIfNotConfigured(timeSeries, () => quantity);
		}

		public static ScalarTimeSeries AssignNameIfNotConfigured(this ScalarTimeSeries timeSeries, string name)
		{
			FendaVia.Em2s.ValidationHelper.IsNotNull(name);
			// The second condition makes this overwrite any name that differs from the given one,
			// so after the call Name always equals name.
			if (string.IsNullOrWhiteSpace(timeSeries.Name) || timeSeries.Name != name)
				timeSeries.Name = name;
			return timeSeries;
		}

		public static ScalarTimeSeries AssignStandardQuantityIfNotConfigured(this ScalarTimeSeries timeSeries, Func<Quantity> quantity)
		{
			FendaVia.Em2s.ValidationHelper.IsNotNull(quantity);
			// Only a null Quantity is replaced; an existing quantity is kept whatever it is.
			if (timeSeries.Quantity == null)
				timeSeries.Quantity = quantity();
			return timeSeries;
		}
		public static TableTimeSeries AssignStandardQuantityIfNotConfigured(this TableTimeSeries timeSeries, Func<Quantity> quantity)
		{
			FendaVia.Em2s.ValidationHelper.IsNotNull(quantity);
			if (timeSeries.Quantity == null)
				timeSeries.Quantity = quantity();
			return timeSeries;
		}

		public static void DisableTimeSeriesIfNotConfigured(this ScalarTimeSeries timeSeries)
		{
			// Uses the same test as HasNoSourceAndIsNotComputed. Setting EmptyDataSource gives the
			// series a source, so later Assign*IfNotConfigured calls see it as configured and
			// leave it disabled.
			if (timeSeries.Source == null && timeSeries.ComputeMethod == null && !timeSeries.IsCodedComputeMethod)
			{
				timeSeries.IsDisabled = true;
				timeSeries.Source = new Influx.TimeSeries.EmptyDataSource();
			}
		}

		public static void DisableTimeSeriesIfNotConfigured(this AttachedScalarTimeSeriesMapping attachedTimeSeries)
		{
			DisableTimeSeriesIfNotConfigured(attachedTimeSeries.TimeSeries);
		}

		public static TEntity[] GetRepositoryEntities<TEntity>(this IConfigurationRepository repository, EntityCollection<TEntity> collection)
			where TEntity : IEntityBase
		{
			var result = new List<TEntity>();
			// An empty collection returns an empty array without querying the repository.
			if (collection.Any())
			{
				// Members with a null Id are skipped; OfType then drops any returned object that
				// is not a TEntity.
				var ids = collection.Where(e => e.Id != null).Select(e => e.Id!.Value).ToList();
				var query = new ObjectCriteria();
				query.ObjectIds.AddRange(ids);
				result = repository.Get(query).OfType<TEntity>().ToList();
			}
			return result.ToArray();
		}

		/// <summary>
		/// Adds the requested CLR type followed by all derived CLR types from the model metadata,
		/// so the query matches the whole subtree.
		/// </summary>
		private static void AppendTypeToQuery(ObjectCriteria query, Type type, IModelMetadata modelMetadata)
		{
			var typeMetadata = modelMetadata.GetTypeMetadata(type);
			query.Types.Add(type);
			query.Types.AddRange(typeMetadata.GetAllDerivedTypes().Select(t => t.ClrType));
		}

		/// <summary>
		/// Same expansion as the ObjectCriteria overload, adding the derived types one at a time to
		/// the EntityCriteria type list.
		/// </summary>
		private static void AppendTypeToQuery(EntityCriteria query, Type type, IModelMetadata modelMetadata)
		{
			var typeMetadata = modelMetadata.GetTypeMetadata(type);
			query.Types.Add(type);
			typeMetadata.GetAllDerivedTypes().Select(t => t.ClrType).ForEach(a => query.Types.Add(a));
		}
	}
}
