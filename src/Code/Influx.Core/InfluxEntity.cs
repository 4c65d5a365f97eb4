/*
 * Provides a base for entities that look up their attached mappings by tag, resolve scalar time
 * series from dotted property paths, and take part in validation, saving, deletion, dependency
 * setup and simulation initialization. Attached mappings are cached in a dictionary keyed by tag.
 * The cache is built lazily from the execution entity store on the first lookup, or replaced from
 * the simulation context when simulation initialization runs. Explicit interface members forward
 * to protected virtual hooks that subclasses override. On save, embedded time series get standard
 * quantities through reflection, then the base save, the subclass hook, composer methods and
 * missing attached settings run in that order.
 */
namespace FendaVia.Influx
{
	using FendaVia.Em2s;
	using FendaVia.Em2s.Configuration;
	using FendaVia.Em2s.Diagnostics;
	using FendaVia.Em2s.TimeSeries;
	using FendaVia.Influx.Client;
	using FendaVia.Influx.Configuration;
	using FendaVia.Influx.Execution;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Serialization;
	using Lordetro.Em2s.Application.Entities;

	[DataContract(Name = "InfluxEntity", Namespace = Consts.NamespaceUri )]
	public abstract class InfluxEntity : EntityBase, IInfluxEntity, ITimeSeriesDependency, IEntityConfigurationChanges, ISimulationInitialization, IClientEntityDetailsContent, IClientEntityComposer, IClientEntityTooltip
    {
		/// <summary>
		/// XML namespace of the DataContract of the Influx entities and settings.
		/// </summary>
		public const string InfluxXmlNamespace = Consts.DataContractNamespace;

		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
		/// <summary>
		/// Null until the first lookup or simulation initialization. Each accessor below builds it
		/// on demand, and later lookups reuse it.
		/// </summary>
		private Dictionary<string, AttachedEntityMapping> attachedEntities;

		public InfluxEntity()
		{
			AttachedSettings = new Collection<AttachedSetting>();
		}

		/// <summary>
		/// Builds a new list on every access and leaves out null entries of AttachedProperties.
		/// </summary>
		public ReadOnlyCollection<AttachedProperty> ValidAttachedProperties => new ReadOnlyCollection<AttachedProperty>(
			AttachedProperties.Where( a => a is not null ).ToList() );

		public virtual bool IsHidden => false;

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName( typeof( SystemResourcesUI ), nameof( SystemResourcesUI.AttachedSettings ) )]
		internal Collection<AttachedSetting> AttachedSettings { get; set; }

		/// <summary>
		/// Returns null when no valid attached property is a T. SingleOrDefault throws if more than
		/// one is.
		/// </summary>
		public T GetAttachedProperty<T>()
			where T : AttachedProperty => ValidAttachedProperties.OfType<T>().SingleOrDefault();

		public IReadOnlyList<AttachedScalarTimeSeriesMapping> GetAttachedScalarTimeSeriesMappings()
		{
			// Once filled, the cache is not rebuilt here even if the store changes. Only
			// InitializeSimulation replaces it.
			if ( attachedEntities is null )
			{
				var entityMappings = GetAttachedEntityMapping();
				InitializeAttachedEntities( entityMappings );
			}

			return attachedEntities.Values
				.OfType<AttachedScalarTimeSeriesMapping>().ToList();
		}

		public IReadOnlyList<AttachedEntityMapping> GetAttachedEntityMappings()
		{
			if ( attachedEntities is null )
			{
				var entityMappings = GetAttachedEntityMapping();
				InitializeAttachedEntities( entityMappings );
			}

			return attachedEntities.Values.ToList();
		}

		public TService GetService<TService>()
			where TService : class
			=> ServiceProvider.GetService<TService>();

		public virtual ScalarTimeSeries GetAttachedScalarTimeSeries( string tagname )
		{
			if ( attachedEntities is null )
			{
				var entityMappings = GetAttachedEntityMapping();
				InitializeAttachedEntities( entityMappings );
			}

			// Returns null both when no mapping has this tag and when the mapping found is not a
			// scalar time series mapping.
			if ( attachedEntities.TryGetValue( tagname, out var attachedEntityMapping ) )
			{
				if ( attachedEntityMapping is AttachedScalarTimeSeriesMapping attachedScalarTimeSeriesMapping )
				{
					return attachedScalarTimeSeriesMapping.TimeSeries;
				}
			}

			return null;
		}

		public virtual TAttachedEntity GetAttachedEntity<TAttachedEntity>( string tagname )
			where TAttachedEntity : AttachedEntityMapping
		{
			if ( attachedEntities is null )
			{
				var entityMappings = GetAttachedEntityMapping();
				InitializeAttachedEntities( entityMappings );
			}

			if ( attachedEntities.TryGetValue( tagname, out var attachedEntity ) )
			{
				// The as cast gives null, not an exception, when a mapping with this tag has
				// another type.
				return attachedEntity as TAttachedEntity;
			}

			return null;
		}

		public KeyValueTableTimeSeries GetTableTimeSeriesByTag( string tag )
		{
			// Yields null when no mapping of that type carries the tag.
			return GetAttachedEntity<AttachedEntityMapping<KeyValueTableTimeSeries>>( tag )?.Entity;
		}

		// Override this method to add entity specific time series
		public virtual ScalarTimeSeries GetScalarTimeSeriesByPropertyName( string timeSeriesPath )
		{
			// The path is split on dots. For example, "Pump.Flow" reads the data member "Pump" as
			// an InfluxEntity and asks it for "Flow". A single segment tries attached series
			// first.
			var dataMembers = timeSeriesPath.Split( '.' );
			var serviceProvider = ServiceProvider;
			var property = serviceProvider.GetService<IExecutionEntityMetadata>();

			if ( dataMembers.Length == 1 )
			{
				var attachedSeries = GetAttachedScalarTimeSeries( timeSeriesPath );
				if ( attachedSeries is not null )
				{
					return attachedSeries;
				}

				// Falls back to a ScalarTimeSeriesReference data member of that name. The ?. below
				// turns a null reference into a null result.
				property.TryGetDataMemberValue( this, timeSeriesPath, out ScalarTimeSeriesReference attachedReference );
				return attachedReference?.Instance;
			}
			else
			{
				property.TryGetDataMemberValue( this, dataMembers[ 0 ], out InfluxEntity internalEntityReference );
				if ( internalEntityReference is null )
				{
					return null;
				}

				// The remaining segments are rejoined, so "A.B.C" passes "B.C" to the entity held
				// in A. Each level can use its own override.
				return internalEntityReference.GetScalarTimeSeriesByPropertyName( String.Join( ".", dataMembers.Skip( 1 ) ) );
			}
		}

		[Obsolete( "Do not use", true )]
		public override string ToString()
		{
			return this.GetInfluxFullName();
		}

		IEnumerable<TooltipData> IClientEntityTooltip.GetClientTooltip(ClientCompositionContext context)
		{
			return this.GetClientTooltip(context);
		}

		void IClientEntityDetailsContent.PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			this.PopulateClientEntityDetails( context, details );
			// Runs after the subclass has filled the details. It adds the series from the
			// ExtraDisplayOptions attached property, which may be absent.
			details.MainChart.AddExtraTimeSeries( this.GetAttachedPropertyOrNull<ExtraDisplayOptions>() );
		}

		void ITimeSeriesDependency.InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
		{
			this.OnInitializeDependencies(entities, dependencies);
		}

		void IEntityConfigurationChanges.OnSave( IEntitySavingContext context )
		{
			OnSave( context );
		}

		void IEntityConfigurationChanges.OnDeleteEntity( IConfigurationRepository repository )
		{
			OnDeleteEntity( repository );
		}

		// Applies specific initialization based on what is attached to the entity and the current simulation context.
		// We first intialize the attached entities and then trigger the custom code defined in the entity
		void ISimulationInitialization.InitializeSimulation( SimulationInitializationContext context )
		{
			// Mappings from the context replace any cached dictionary before the subclass hook
			// runs, so OnInitializeSimulation can already look up attached series by tag.
			var mapping = context.GetAttachedEntityMappings( this );
			this.InitializeAttachedEntities( mapping );
			this.OnInitializeSimulation( context );
		}

		protected override void OnValidate( IConfigurationVersionObjectValidationContext context )
		{
			base.OnValidate( context );

			// Check for duplicate attached series
			var attachedScalarSeries = context.EntityStore.OfType<AttachedScalarTimeSeriesMapping>()
				.Where( e => e.AttachedEntity == this )
				.GroupBy( e => ( ( AttachedEntityMapping ) e ).Tag )
				.Where( e => e.Skip( 1 ).Any() )
				.Count();

			// The count is the number of tags that have more than one scalar mapping on this
			// entity. For example, two mappings tagged "Flow" give 1 and raise one error. Such
			// duplicates would also make ToDictionary throw when the cache is built.
			if ( attachedScalarSeries > 0 )
			{
				context.AddError( new ObjectValidationError( ObjectValidationErrorType.Error, StringHelper.FormatCurrentUICulture( SystemResourcesUI.DuplicateAttachedSeries, Name, Id ) ) );
			}
		}

		protected virtual IEnumerable<TooltipData> GetClientTooltip( ClientCompositionContext context )
		{
			yield return new TooltipData( ToString() );
		}

		protected virtual void PopulateClientEntityDetails( ClientCompositionContext context, EntityDetails details )
		{
		}

		protected virtual void OnInitializeDependencies( IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies )
		{
		}

		protected virtual void OnSaveInfluxEntity( IInfluxEntitySaveChangesContext context )
		{
		}

		protected override void OnSave(IEntitySavingContext context)
		{
			// This single context is shared by the quantity filling, OnSaveInfluxEntity and every
			// composer method below.
			var influxContext = context.GetService< IInfluxEntitySaveChangesContextFactory >().GetContext( context );

			// Set default value quantities for embedded time series
			FillTimeSeriesDefaultQuantities<ScalarTimeSeries>( influxContext, this );
			FillTimeSeriesDefaultQuantities<KeyValueTableTimeSeries>( influxContext, this );

			// Update custom time series
			base.OnSave(context);

			this.OnSaveInfluxEntity( influxContext );

			// Update composer time series
			var composer = context.GetService<IConfigurationComposer>();
			// Without a composer service, composer methods and attached settings are both skipped.
			if ( composer is not null )
			{
				foreach ( var registration in composer.GetEntityComposers( GetType() ) )
				{
					registration.Method.Invoke( this, influxContext );
				}

				foreach ( var setting in composer.GetAttachedSettings( GetType() ) )
				{
					// A setting is added only when no existing AttachedSetting holds a setting of
					// exactly AttachedType. It is added disabled, with a fresh instance.
					// SingleOrDefault throws if two existing settings share that type.
					if ( AttachedSettings.SingleOrDefault( o => o.Setting is not null && o.Setting.GetType() == setting.AttachedType ) == null )
					{
						var att = new AttachedSetting()
						{
							Name = setting.Name,
							Enable = false,
							Setting = ( InfluxSettingItem ) Activator.CreateInstance( setting.AttachedType )
						};
						// The inner setting gets the same name as its wrapper.
						att.Setting.Name = att.Name;
						this.AttachedSettings.Add( att );
					}
				}
			}

			return;
		}

		protected virtual void OnDeleteEntity(IConfigurationRepository repository)
		{
		}

		protected virtual void OnInitializeSimulation( SimulationInitializationContext context )
		{
		}

		protected virtual void InternalSmallestComputationPeriodConfiguration( IPeriodicComputeMethodConfiguration configuration )
		{
			// By default, computations use the smallest internal period, expressed in local time
			// from ITimeService.
			configuration.SetInternalSmallestComputationPeriod()
				.InLocalTime( configuration.ServiceProvider.GetService<ITimeService>() );
		}

		/// <summary>
		/// Walks the instance in two passes. The first pass looks at its
		/// EntityReference&lt;TEntity&gt; properties. A quantity is filled only when the property
		/// has StandardInfluxQuantityAttribute, the series is embedded, and its first Quantity
		/// reference has no Id. The second pass recurses into every embedded data-member reference.
		/// </summary>
		private static void FillTimeSeriesDefaultQuantities<TEntity>(IInfluxEntitySaveChangesContext context, object instance )
			where TEntity : TimeSeriesBase
		{
			// Check embedded time series
			foreach ( var property in ReflectionTools.GetProperties( instance.GetType(), typeof( EntityReference<TEntity> ) ) )
			{
				if ( property.GetValue( instance ) is EntityReference<TEntity> reference )
				{
					if ( ( reference.Instance is not null ) && reference.IsEmbedded )
					{
						var temAttribute = property.GetCustomAttribute<StandardInfluxQuantityAttribute>( true );
						if ( temAttribute is not null )
						{
							var quantity = ReflectionTools.GetPropertiesInstances<EntityReference<Quantity>>( reference.Instance ).FirstOrDefault();
							if ( quantity is not null )
							{
								// Only a quantity without an Id is replaced, so one already chosen
								// is kept.
								if ( !quantity.Id.HasValue )
								{
									reference.Instance.Quantity = context.GetStandardQuantity( temAttribute.Quantity );
								}
							}
						}
					}
				}
			}

			// Check non-root embedded entity content
			foreach ( var property in ReflectionTools.GetProperties(instance.GetType()).Where( p => p.IsDataMember() && ReflectionTools.IsReference( p.PropertyType ) ).ToList() )
			{
				var reference = ( IEntityReference ) property.GetValue( instance );
				// Recursion only follows embedded instances, so entities that are merely
				// referenced are not walked or changed.
				if ( ( reference?.Instance is not null ) && reference.IsEmbedded )
				{
					FillTimeSeriesDefaultQuantities<TEntity>( context, reference.Instance );
				}
			}
		}

		private IEnumerable<AttachedEntityMapping> GetAttachedEntityMapping()
		{
			// Scans every AttachedEntityMapping in the store and keeps those whose OwnerEntity is
			// this entity.
			return this.ServiceProvider.GetService<IExecutionEntityStore>()
					.GetEntities<AttachedEntityMapping>()
					.Where(mapping => mapping.OwnerEntity == this);
		}

		private void InitializeAttachedEntities(IEnumerable<AttachedEntityMapping> attachedEntityMappings)
		{
			try
			{
				// ToDictionary throws on duplicate or null tags. The field keeps its previous
				// value, the error is traced with the name and id, and the exception is rethrown.
				this.attachedEntities = attachedEntityMappings.ToDictionary(e => e.Tag, e => e);
			}
			catch ( Exception inner )
			{
				TraceSource.TraceError( $"An error occured while initializing series attached to {Name} ({Id}) : {inner.Message}" );
				throw;
			}
		}
	}

	internal static class InfluxEntityServiceProviderExtensions
	{
		public static void SetServiceProvider( EntityBase entity, FendaVia.Em2s.IServiceProvider serviceProvider )
		{
			methodInfo.Invoke( entity, new object[] { serviceProvider } );
		}

		/// <summary>
		/// Resolved once when the type is initialized: the non-public instance SetServiceProvider
		/// overload that takes the service provider.
		/// </summary>
		private static readonly MethodInfo methodInfo = typeof( EntityBase ).GetMethod( "SetServiceProvider", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof( FendaVia.Em2s.IServiceProvider ) }, null );
	}
}
