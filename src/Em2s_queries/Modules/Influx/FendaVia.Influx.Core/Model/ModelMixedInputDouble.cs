using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// class to manage an input to a model defined by mixing scalar timeseries and spatial timeseries using a SpatialGridInflux
    /// </summary>
    [DataContract(Name = "ModelMixedInputDouble", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelMixedInputDouble")]
    public abstract class ModelMixedInputDouble : ModelMixedInputDoubleBase, IVersionContextValidatableObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected ModelMixedInputDouble()
        {
            // Inputs starts as an empty collection, so the flags below and the validation loop can
            // enumerate it without a null check unless a caller assigns null.
            Inputs = new Collection<ModelMixedInputTimeSeries>();
            ReplaceGridNullValuesByDefaultValue = false;
        }

        /// <summary>
        /// return if scalar timeSeries are use
        /// </summary>
        public bool UseScalarTimeSeries => Inputs.Select(i => i.TimeSeries).OfType<TimeSeriesBase<double>>().Count() > 0;

        /// <summary>
        /// return if spatial timeSeries are use
        /// </summary>
        public bool UseSpatialTimeSeries => Inputs.Select(i => i.TimeSeries).OfType<TimeSeriesBase<SpatialField>>().Count() > 0;

        /// <summary>
        /// Used to display an interpolated spatial field if timeseries is a scalar timeseries
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Inputs")]
        public Collection<ModelMixedInputTimeSeries> Inputs { get; set; }

        /// <summary>
        /// Indicates if all null values in grid must be replace by the constant DefaultValue
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ReplaceGridNullValuesByDefaultValue")]
        public bool ReplaceGridNullValuesByDefaultValue { get; set; }

        /// <summary>
        /// Get the timeseries input items
        /// </summary>
        protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection => Inputs;

        /// <summary>
        /// Hands the persisted flag to the base class, which reads only this abstract member.
        /// </summary>
        protected override bool ReplaceGridNullValuesByDefault => ReplaceGridNullValuesByDefaultValue;

        /// <summary>
        /// Errors are produced lazily and one per faulty input, so an input list with several
        /// problems reports all of them when fully enumerated.
        /// </summary>
        public IEnumerable<ObjectValidationError> ValidateVersionContext(ReadOnlyCollection<IEntityBase> entities)
        {
            foreach (ModelMixedInputTimeSeries input in InputCollection)
            {
                if (input.TimeSeries == null)
                {
                    yield return new ObjectValidationError(ObjectValidationErrorType.PropertyValueNull, EntitiesResources.TimeSeriesIsRequiredForTheInput);
                }
                else if (!(input.TimeSeries is ScalarTimeSeries) && !(input.TimeSeries is SpatialTimeSeries))
                {
                    yield return new ObjectValidationError(ObjectValidationErrorType.PropertyValueNull, StringHelper.FormatCurrentCulture(EntitiesResources.WrongInputType, input.TimeSeries.Name));
                }
            }
        }
    }
}
