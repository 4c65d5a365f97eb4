/*
 * Fixes the output entity type for the older rainfall model. It can find its outputs in already
 * loaded entities or query them from the repository. CompleteEntityConfiguration loads the stored
 * outputs and passes them to the base class's CompleteRainfallOutputs, which returns them
 * reconciled with the catchment collection. Derived models call it while changes are being saved.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    [DataContract( Name = "RainfallModelOf{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0" )]
    [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.RainfallModel ) )]
    public abstract class OldRainfallModel<TOutput> : OldRainfallModel
        where TOutput : OldRainfallCoreModelOutput

    {
        #region Constructor

        protected OldRainfallModel()
        {
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Compares Parent.Id with Id, so every TOutput in the sequence must have a parent, or
        /// dereferencing Parent throws.
        /// </summary>
        public TOutput[] GetOutputs( IEnumerable<IEntityBase> entities )
        {
            return entities.OfType<TOutput>().Where( o => o.Parent.Id == Id ).ToArray();
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Queries by the concrete TOutput type and a Parent property equal to this model's Id,
        /// with no loaded entities needed.
        /// </summary>
        internal TOutput[] GetOutputs( Em2s.Configuration.IConfigurationRepository repository )
        {
            var criteria = new ObjectCriteria();
            criteria.Types.Add( typeof( TOutput ) );
            criteria.Properties.Add( new ObjectPropertyCriteria( "Parent", ObjectPropertyOperatorCriteria.Equal, Id ) );
            return ( repository.Get( criteria ).Cast<TOutput>() ).ToArray();
        }

        #endregion Internal Methods

        #region Protected Methods

        protected override void OnValidate( IObjectValidationContext context )
        {
            base.OnValidate( context );

            context.CheckEntityReferenceIsNotNull( this, CatchmentReference );
        }

        /// <summary>
        /// Adds no checks of its own and defers entirely to the base implementation.
        /// </summary>
        protected override void OnValidateVersionContext( ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors )
        {
            base.OnValidateVersionContext( entities, errors );
        }

        /// <summary>
        /// Reads the stored outputs first and then reconciles them, so the returned array reflects
        /// the repository additions and deletions made during that call.
        /// </summary>
        protected TOutput[] CompleteEntityConfiguration( IInfluxEntitySaveChangesContext context )
        {
            var outputs = GetOutputs( context.Repository );
            return this.CompleteRainfallOutputs( context, outputs ).ToArray();
        }

        #endregion Protected Methods
    }
}
