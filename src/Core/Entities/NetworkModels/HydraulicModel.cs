/*
 * An abstract network model that links to a hydrology model and holds a list of mappings between
 * node identifiers and catchment identifiers. The public HydrologyModel property reads and writes
 * the instance inside a private entity reference, and that reference is the member persisted under
 * the data contract name "HydrologyModel". Validation happens in two stages. Object validation
 * requires the reference only once at least one mapping exists. Configuration-version validation
 * checks each mapping's catchment id against the sub-catchments of the hydrology model's catchment
 * collection.
 */
namespace FendaVia.Influx.Entities
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Execution;

    /// <summary>
    /// Hydraulic model.
    /// </summary>
    [DataContract(Name = "HydraulicModel", Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HydraulicModel))]
    public abstract class HydraulicModel : NetworkModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HydraulicModel"/> class.
        /// </summary>
        protected HydraulicModel()
        {
            // Both members start non-null, so the accessors and the mapping loop can dereference
            // them on a newly constructed model.
            HydrologyModelReference = new EntityReference<HydrologyModel>();
            CatchmentMappings = new Collection<HydraulicModelCatchmentMapping>();
        }

        /// <summary>
        /// Gets or sets the hydrology model.
        /// </summary>
        public HydrologyModel? HydrologyModel
        {
            get
            {
                return HydrologyModelReference.Instance;
            }

            set
            {
                HydrologyModelReference.Instance = value;
            }
        }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.CatchmentMappings))]
        [DataMember(Name = "CatchmentMappings")]
        [ConfigurationPersistable]
        public Collection<HydraulicModelCatchmentMapping> CatchmentMappings { get; set; }

#pragma warning disable SA1202 // Elements should be ordered by access: the data contract must be grouped
        /// <summary>
        /// The DataMember name keeps the serialized form as "HydrologyModel", while the public
        /// property of that name stays outside the contract.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HydrologyModel))]
        [DataMember(Name = "HydrologyModel")]
        [ConfigurationPersistable]
        private EntityReference<HydrologyModel> HydrologyModelReference { get; set; }
#pragma warning restore SA1202 // Elements should be ordered by access

        /// <summary>
        /// Gets the outputs of the current model.
        /// </summary>
        /// <param name="entityStore">The object store.</param>
        /// <returns>The outputs.</returns>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            // Collects every time series found below this model in the execution store and copies
            // them into a list.
            return EntitiesHelper.GetDescendantTimeSeries(this, entityStore).ToList();
        }

        /// <inheritdoc/>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // A null or empty mapping list skips the check, so a model with no mappings may have
            // no hydrology model at all.
            if (CatchmentMappings != null && CatchmentMappings.Count != 0)
            {
                context.CheckEntityReferenceIsNotNull(this, HydrologyModelReference);
            }
        }

        /// <inheritdoc/>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // Without a hydrology model or its catchment collection, this stage checks no
            // mappings; the object stage has already flagged a missing reference when mappings
            // exist.
            if (HydrologyModel != null && HydrologyModel.Catchment != null)
            {
                Catchment[] subCatchments = HydrologyModel.Catchment.GetSubCatchments(context.EntityStore);

                foreach (HydraulicModelCatchmentMapping mapping in CatchmentMappings)
                {
                    // Matching compares the sub-catchment Name with the mapping's CatchmentId,
                    // ignoring case. For example, "North" matches a sub-catchment named "north".
                    // Each unmatched mapping adds its own error, so two bad mappings give two
                    // errors.
                    if (subCatchments.FirstOrDefault(e => string.Equals(e.Name, mapping.CatchmentId, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.SubCatchmentIdNotFound.FormatCurrentUICulture(mapping.CatchmentId)));
                    }
                }
            }
        }
    }
}
