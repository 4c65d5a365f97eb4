namespace FendaVia.Influx.Entities
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.TimeSeries;

    /// <summary>
    /// Represents an input of the hydrology model.
    /// </summary>
    public class HydrologyInput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HydrologyInput"/> class.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="serie">The input time series.</param>
        public HydrologyInput(Catchment area, ScalarTimeSeries serie)
        {
            Area = area;
            TimeSeries = serie;
        }

        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        public Catchment Area { get; set; }

        /// <summary>
        /// Gets or sets the input time series.
        /// </summary>
        public ScalarTimeSeries TimeSeries { get; set; }
    }

    /// <summary>
    /// Represents a hydrology model.
    /// </summary>
    [DataContract(Name = "HydrologyModel", Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    public abstract class HydrologyModel : Model
    {
        #region Fields

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HydrologyModel"/> class.
        /// </summary>
        protected HydrologyModel()
        {
            // Both references exist from construction, so the Catchment and RainfallModel getters
            // and the validators never see a null wrapper.
            CatchmentReference = new EntityReference<CatchmentCollection>();
            RainfallModelReference = new EntityReference<OldRainfallModel>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the catchment.
        /// </summary>
        public CatchmentCollection? Catchment
        {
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
        /// Gets or sets the rainfall model.
        /// </summary>
        public OldRainfallModel? RainfallModel
        {
            get
            {
                return RainfallModelReference.Instance;
            }

            set
            {
                RainfallModelReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the net rain value rather than the raw rain.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UseNetRain))]
        [PositiveValue(false)]
        public bool UseNetRain { get; set; }

#pragma warning disable SA1202 // Elements should be ordered by access: data contract must be grouped here
        /// <summary>
        /// This is persisted under the name "Catchment". CompleteHydrologyOutputs reads its Id
        /// directly, so it needs no loaded instance.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Catchment))]
        [DataMember(Name = "Catchment")]
        [ConfigurationPersistable]
        protected EntityReference<CatchmentCollection> CatchmentReference { get; set; }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainfallModel))]
        [DataMember(Name = "RainfallModel")]
        [ConfigurationPersistable]
        private EntityReference<OldRainfallModel> RainfallModelReference { get; set; }
#pragma warning restore SA1202 // Elements should be ordered by access

        #endregion

        /// <summary>
        /// Gets the outputs of the current model.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns>The outputs.</returns>
        public HydrologyModelOutput[] GetModelOutputs(IEnumerable<IEntityBase> entities)
        {
            // Outputs without a parent are skipped. Matching is by Id, so an output whose Parent
            // is a separate object with the same Id is still returned.
            return entities.OfType<HydrologyModelOutput>().Where(o => o.Parent != null && o.Parent.Id == this.Id).ToArray();
        }

        #region Protected methods

        /// <inheritdoc />
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            context.CheckEntityReferenceIsNotNull(this, CatchmentReference);
        }

        /// <inheritdoc />
        protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
            base.OnValidateVersionContext(entities, errors);

            // This is only checked when both catchments are set. Their Ids are compared, not the
            // instances.
            if (Catchment != null && RainfallModel != null && RainfallModel.Catchment != null && Catchment.Id != RainfallModel.Catchment.Id)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.HydrologyAndRainfallMustUseSameCatchment.FormatCurrentCulture(Name)));
            }
        }

        /// <summary>
        /// Initializes the hydrology outputs.
        /// </summary>
        /// <typeparam name="TOutput">Type of the output.</typeparam>
        /// <param name="context">The context.</param>
        /// <param name="existingOutputs">The existing outputs.</param>
        /// <returns>The outputs.</returns>
        protected Collection<TOutput> CompleteHydrologyOutputs<TOutput>(IInfluxEntitySaveChangesContext context, IEnumerable<TOutput> existingOutputs)
            where TOutput : HydrologyModelOutput
        {
            // Working on a copy leaves the caller's sequence untouched. The returned collection is
            // new.
            var hydrologyOutputs = new List<TOutput>(existingOutputs);

            // we remove any output without reference for catchments
            foreach (TOutput output in hydrologyOutputs.Where(o => !((HydrologyModelOutput)o).SubCatchmentReference.Id.HasValue).ToList())
            {
                // The query was snapshotted with ToList because the list is changed inside the
                // loop. This pass also guarantees that every output left has a sub-catchment Id,
                // which the `Id!.Value` below relies on.
                hydrologyOutputs.Remove(output);
                context.Repository.Delete(output);
            }

            // Without a catchment, the remaining outputs are returned as they are and no new ones
            // are created.
            if (CatchmentReference.Id.HasValue)
            {
                Catchment[] catchments = context.Repository.Get<CatchmentCollection>(CatchmentReference.Id.Value).GetCatchments(context);

                // We remove all the outputs that are linked to catchments that don't exist anymore in the catchments tree
                foreach (TOutput output in hydrologyOutputs.ToArray())
                {
                    Catchment? catchment = catchments.FirstOrDefault(c => c.Id == output.SubCatchmentReference.Id!.Value);
                    if (catchment == null)
                    {
                        hydrologyOutputs.Remove(output);
                        context.Repository.Delete(output);
                    }
                }

                // We add all the new outputs for new catchments
                foreach (Catchment subCatchment in catchments)
                {
                    // Each sub-catchment gets exactly one output, and existing outputs are kept
                    // unchanged. Example: with sub-catchments A, B, C and outputs for A and D, D
                    // is deleted, and B and C are created.
                    if (hydrologyOutputs.FirstOrDefault(c => c.SubCatchmentReference.Id == subCatchment.Id) == null)
                    {
                        // TOutput needs a public parameterless constructor, or Activator throws.
                        var output = (TOutput)Activator.CreateInstance(typeof(TOutput))!;
                        output.SubCatchment = subCatchment;
                        output.Parent = this;
                        output.Name = subCatchment.Name;
                        // Each new output gets its own flow series, whose source is the model.
                        output.FlowTimeSeries = new ScalarTimeSeries { Name = EntitiesResources.FlowTimeSeries, Source = new ModelScalarDataSource() };

                        hydrologyOutputs.Add(output);
                        context.Repository.Add(output);
                    }
                }
            }

            return hydrologyOutputs.ToCollection();
        }

        #endregion

        #region Private methods

        private HydrologyModelOutput[] GetOutputs(IConfigurationRepository repository)
        {
            var criteria = new ObjectCriteria();
            criteria.Types.Add(typeof(HydrologyModelOutput));
            criteria.Properties.Add(new ObjectPropertyCriteria("Parent", ObjectPropertyOperatorCriteria.Equal, Id));
            return repository.Get(criteria).Cast<HydrologyModelOutput>().ToArray();
        }

        /// <summary>
        /// Initializes inputs.
        /// </summary>
        /// <param name="entityStore">The object store.</param>
        /// <returns>The inputs.</returns>
        /// <exception cref="System.InvalidOperationException">No input was found.</exception>
        public HydrologyInput[] InitializeInputs(IExecutionEntityStore entityStore)
        {
            var inputs = new List<HydrologyInput>();
            // When a rainfall model is set, it takes precedence over series attached to the
            // catchments, even if Catchment is also set.
            if (RainfallModel != null)
            {
                OldRainfallCoreModelOutput[] outputs = RainfallModel.GetModelOutputs(entityStore.Entities);

                // if UseNetRain is true, we check if net rain was computed when performing the model execution
                if (RainfallModel.ComputeNetRain && UseNetRain)
                {
                    inputs = outputs.Select(e => new HydrologyInput(e.SubCatchment, e.NetRainTimeSeries)).ToList();
                }
                else
                {
                    inputs = outputs.Select(e => new HydrologyInput(e.SubCatchment, e.RawRainTimeSeries)).ToList();
                }
            }
            else if (Catchment != null)
            {
                // There is no fallback between "NetRain" and "Raw Rain". A descendant lacking the
                // chosen series is logged and skipped.
                foreach (Catchment catchment in entityStore.FindDescendant<Catchment>(Catchment))
                {
                    ScalarTimeSeries? inputTs = null;

                    if (UseNetRain)
                    {
                        TraceSource.TraceInformation(EntitiesResources.NetRainUsedForHydrology.FormatInvariantCulture(catchment.Name));
                        inputTs = catchment.GetAttachedScalarTimeSeries("NetRain");
                    }
                    else
                    {
                        TraceSource.TraceInformation(EntitiesResources.RawRainUsedForHydrology.FormatInvariantCulture(catchment.Name));
                        inputTs = catchment.GetAttachedScalarTimeSeries("Raw Rain");
                    }

                    if (inputTs != null)
                    {
                        inputs.Add(new HydrologyInput(catchment, inputTs!));
                    }
                    else
                    {
                        TraceSource.TraceWarning(EntitiesResources.NoRainInputFound.FormatInvariantCulture(catchment.Name));
                    }
                }
            }

            // An empty result throws instead of returning an empty array. This covers no rainfall
            // outputs, no catchment, or no catchment with a matching series.
            if (inputs.Count <= 0)
            {
                throw new InvalidOperationException(EntitiesResources.RainfallModelMustHaveConfiguredOutputs);
            }

            return inputs.ToArray();
        }

        #endregion
    }
}
