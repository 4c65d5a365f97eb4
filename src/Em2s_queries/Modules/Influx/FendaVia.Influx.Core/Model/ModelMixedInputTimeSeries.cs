/*
 * Describes one entry of a mixed model input: a time series entity plus the kind of data samples
 * it supplies, Observed unless set otherwise. The entity is kept inside an EntityReference. The
 * public TimeSeries property reads and writes that reference's Instance. Validate has the
 * validation context check that the reference is not null.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// The definition of a model input defined by a mix of scalar or spatial timeseries
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelMixedInputTimeSeries")]
    public class ModelMixedInputTimeSeries : IContextualValidatableObject
    {
        public ModelMixedInputTimeSeries()
        {
            // Creating the reference here gives the TimeSeries accessors an object to work through
            // before any entity is assigned.
            TimeSeriesReference = new EntityReference<EntityBase>();
            InputDataType = ModelInputDataSamplesTypes.Observed;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the reference exists before TimeSeries is
        /// set.
        /// </summary>
        public ModelMixedInputTimeSeries(ModelInputDataSamplesTypes inputDataType, EntityBase timeSeries) : this()
        {
            TimeSeries = timeSeries;
            InputDataType = inputDataType;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "InputDataType")]
        public ModelInputDataSamplesTypes InputDataType
        {
            get;
            set;
        }

        public EntityBase TimeSeries
        {
            get => TimeSeriesReference.Instance;
            set => TimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Only this private reference is a data member, serialized under the public name
        /// TimeSeries.
        /// </summary>
        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeSeries")]
        private EntityReference<EntityBase> TimeSeriesReference
        {
            get; set;
        }

        public void Validate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            context.CheckEntityReferenceIsNotNull(this, TimeSeriesReference);
        }
    }
}
