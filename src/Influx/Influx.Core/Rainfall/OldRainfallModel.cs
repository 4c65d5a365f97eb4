/*
 * Defines an abstract rainfall model tied to one CatchmentCollection, which keeps one output
 * entity for each catchment in that collection. CompleteRainfallOutputs brings a given set of
 * outputs into line with the collection, adding to or deleting from the repository as it goes.
 * GetModelOutputs selects outputs from loaded entities by parent. The catchment link, net-rain
 * flag and time step are the persisted configuration.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    [DataContract( Name = "OldRainfallModel", Namespace = "http://schemas.fendavia.com/influx/1.0.0" )]
    [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.RainfallModel ) )]
    public abstract class OldRainfallModel : Model
    {
        #region Public Properties

        /// <summary>
        /// Gets or Sets the catchment associated to the <see cref="OldRainfallModel"/>.
        /// </summary>
        /// <value>The catchment associated to the <see cref="OldRainfallModel"/>.</value>
        public CatchmentCollection Catchment
        {
            // Forwards to CatchmentReference, which is the persisted form of this link.
            get
            {
                return CatchmentReference.Instance;
            }
            set
            {
                CatchmentReference.Instance = value;
            }
        }

        /// <summary>
        /// Set to true by the constructor, so net rain is computed unless it is turned off.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ComputeNetRain))]
        public bool ComputeNetRain { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.TimeStep ) )]
        [PositiveValue( false )]
        public TimeSpan TimeStep { get; set; }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Serialized under the name "Catchment"; it is protected so that derived models can check
        /// it in validation.
        /// </summary>
        [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.Catchment ) )]
        [DataMember( Name = "Catchment" )]
        [ConfigurationPersistable]
        protected EntityReference<CatchmentCollection> CatchmentReference { get; set; }

        #endregion Protected Properties

        #region Constructors

        protected OldRainfallModel()
        {
            CatchmentReference = new EntityReference<CatchmentCollection>();
            ComputeNetRain = true;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Matches outputs by Parent == this, whereas OldRainfallModel&lt;TOutput&gt;.GetOutputs
        /// matches by comparing Parent.Id with Id.
        /// </summary>
        public OldRainfallCoreModelOutput[] GetModelOutputs( IEnumerable<IEntityBase> entities )
        {
            return entities.OfType<OldRainfallCoreModelOutput>().Where( o => o.Parent == this ).ToArray();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Validation fails when the catchment collection reference is not set.
        /// </summary>
        protected override void OnValidate( IObjectValidationContext context )
        {
            base.OnValidate( context );

            context.CheckEntityReferenceIsNotNull( this, CatchmentReference );
        }

        /// <summary>
        /// Example: with outputs for catchments A and B plus one with no reference, and a
        /// collection holding B and C, the unreferenced output and A are deleted, B is kept, and C
        /// is created. The result holds B and C.
        /// </summary>
        protected System.Collections.ObjectModel.Collection<TOutput> CompleteRainfallOutputs<TOutput>( IInfluxEntitySaveChangesContext context, IEnumerable<TOutput> existingOutputs )
            where TOutput : OldRainfallCoreModelOutput
        {
            // Works on a copy, so removals never change the caller's enumeration.
            var completedRainfallOutputs = new List<TOutput>( existingOutputs );

            //Delete obsote outputs without sub-catchment reference
            foreach( var o in completedRainfallOutputs.Where( o => !o.SubCatchmentReference.Id.HasValue ).ToList() )
            {
                // The Where is materialized with ToList before removing, so the list is not
                // modified while it is being enumerated.
                completedRainfallOutputs.Remove( o );
                context.Repository.Delete( o );
            }

            //Create missing outputs or delete outputs reference to other sub-catchment
            if( CatchmentReference.Id.HasValue )
            {
                // Without a collection Id, this whole block is skipped; only the cleanup of
                // outputs with no reference has taken place.
                var subCatchments = context.Repository.Get<CatchmentCollection>( CatchmentReference.Id.Value ).GetCatchments( context );

                // Iterates over a snapshot taken with ToArray, because the loop removes items from
                // the list.
                foreach( var o in completedRainfallOutputs.ToArray() )
                {
                    // Id.Value cannot fail here, because the first pass already removed every
                    // output whose Id had no value.
                    if( subCatchments.FirstOrDefault( c => c.Id == o.SubCatchmentReference.Id.Value ) == null )
                    {
                        //Remove obsolete output
                        completedRainfallOutputs.Remove( o );
                        context.Repository.Delete( o );
                    }
                }

                foreach( var subCatchment in subCatchments )
                {
                    if( completedRainfallOutputs.FirstOrDefault( c => c.SubCatchmentReference.Id == subCatchment.Id ) == null )
                    {
                        // Activator.CreateInstance<TOutput> needs TOutput to have a public
                        // parameterless constructor.
                        var output = Activator.CreateInstance<TOutput>();
                        output.SubCatchment = subCatchment;
                        output.Parent = this;
                        output.Name = subCatchment.Name;
                        // Each new output gets its own embedded raw and net rain series, created
                        // under localized names.
                        output.RawRainTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries( EntitiesResources.RadarRainTimeSeries, true );
                        output.NetRainTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries( EntitiesResources.NetRainTimeSeries, true );

                        completedRainfallOutputs.Add( output );
                        // New outputs are registered with the repository as well as added to the
                        // returned list.
                        context.Repository.Add( output );
                    }
                }

            }

            return completedRainfallOutputs.ToCollection();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Loads from the repository every OldRainfallCoreModelOutput whose Parent property equals
        /// this model's Id.
        /// </summary>
        private OldRainfallCoreModelOutput[] GetOutputs( IConfigurationRepository repository )
        {
            var criteria = new ObjectCriteria();
            criteria.Types.Add( typeof( OldRainfallCoreModelOutput ) );
            criteria.Properties.Add( new ObjectPropertyCriteria( "Parent", ObjectPropertyOperatorCriteria.Equal, Id ) );
            return ( repository.Get( criteria ).Cast<OldRainfallCoreModelOutput>() ).ToArray();
        }

        #endregion Private Methods
    }
}
