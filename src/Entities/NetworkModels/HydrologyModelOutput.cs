/*
 * An entity that holds the flow time series for one sub-catchment of a parent model. Both the
 * sub-catchment and the series are kept as persisted references, and public properties wrap them.
 * An explicit ISubCatchmentLinkedEntity implementation exposes the sub-catchment and the parent's
 * name. Validation requires both references to be set.
 */
namespace FendaVia.Influx.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;

    /// <summary>
    /// Represents a model output for a sub-catchment.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HydrologyModelOutput))]
    public class HydrologyModelOutput : InfluxEntity, ISubCatchmentLinkedEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HydrologyModelOutput"/> class.
        /// </summary>
        public HydrologyModelOutput()
        {
            // Both references are created here, so the property accessors never dereference a null
            // reference object.
            SubCatchmentReference = new EntityReference<Catchment>();
            FlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        Catchment ISubCatchmentLinkedEntity.SubCatchment
        {
            get
            {
                return SubCatchment;
            }
        }

        string ISubCatchmentLinkedEntity.LinkedName
        {
            get
            {
                // The linked name is the parent's name, not this entity's own Name. The
                // null-forgiving operator only silences the compiler, so an output with no parent
                // throws here.
                return Parent!.Name;
            }
        }

        /// <summary>
        /// Gets or sets the sub area on which the link is created.
        /// </summary>
        public Catchment SubCatchment
        {
            get
            {
                // The ! operator suppresses only the nullable warning. An unset reference still
                // comes back as null despite the non-nullable type.
                return SubCatchmentReference.Instance!;
            }

            set
            {
                SubCatchmentReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets or sets the flow time series.
        /// </summary>
        public ScalarTimeSeries FlowTimeSeries
        {
            get
            {
                return FlowTimeSeriesReference.Instance!;
            }

            set
            {
                FlowTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets the tag of the sub-catchment.
        /// </summary>
        public string SubCatchmentTag
        {
            get
            {
                // This depends on SubCatchment being set; with no sub-catchment, reading the tag
                // throws.
                return this.SubCatchment.Tag;
            }
        }

#pragma warning disable SA1202 // Elements should be ordered by access: data contract must be grouped here
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SubCatchment))]
        [DataMember(Name = "SubCatchment")]
        [ConfigurationPersistable]
        internal EntityReference<Catchment> SubCatchmentReference { get; set; }

        /// <summary>
        /// The attribute marks the referenced series as a flow quantity.
        /// </summary>
        [DataMember(Name = "FlowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        internal ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }
#pragma warning restore SA1202 // Elements should be ordered by access

        /// <inheritdoc />
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Both references are checked in one call; a missing sub-catchment or a missing flow
            // series each fails validation.
            context.CheckEntityReferenceIsNotNull(this, SubCatchmentReference, FlowTimeSeriesReference);
        }
    }
}
