using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Entities.Models;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using FendaVia.Em2s.TimeSeries.Sql;
using Lordetro.Em2s.MathematicalExpression.Interpreter;

/// <summary>
/// Pumping flow estimation model
/// </summary>
[DataContract(Namespace = Consts.Namespace)]
[LocalizableDisplayName(typeof(EntitiesResources), "PumpingFlowEstimationModel")]
public class PumpingFlowEstimationModel : Model, IPeriodComputeModel
{
    /// <summary>
    /// The tag associated to the result estimated flow time serie
    /// </summary>
    public const string EstimatedFlowTag = "Estimated Flow";
    /// <summary>
    /// The calculator name of the flow calculation board
    /// </summary>
    public const string PumpingFlowEstimationCreator = "PumpingFlowEstimation";

    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Initializes a new instance of the <see cref="PumpingFlowEstimationModel"/> class.
    /// </summary>
    public PumpingFlowEstimationModel()
    {
        this.PumpsCollection = new EntityCollection<Pump>();
        // The reference must exist before FlowProfileTimeSeries is assigned below, because that
        // property reads and writes through it.
        this.FlowProfileTimeSeriesReference = new ScalarTimeSeriesReference(true);
        // The defaults are non-zero to satisfy PositiveTimeSpan(AllowZero = false).
        this.MinimumFillingDuration = TimeSpan.FromMinutes(5);
        this.MaximumEmptyDuration = TimeSpan.FromHours(2);
        this.LoadLossCoefficients = [];
        this.Enable = true;

        this.FlowProfileTimeSeries = new ScalarTimeSeries
        {
            Name = EntitiesResources.FlowProfileTimeSeries,
            Source = new ModelScalarDataSource()
        };
    }

    /// <summary>
    /// Gets or sets the minimum filling duration of regular (significant) pumping cycle.
    /// </summary>
    /// <value>The minimum filling duration.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "MinimumFillingDuration")]
    [PositiveTimeSpan(AllowZero = false)]
    public TimeSpan MinimumFillingDuration { get; set; }

    /// <summary>
    /// Gets or sets the maximum duration between two pumps starting.
    /// </summary>
    /// <value>The maximum duration between two starts.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "MaximumEmptyDuration")]
    [PositiveTimeSpan(AllowZero = false)]
    public TimeSpan MaximumEmptyDuration { get; set; }

    /// <summary>
    /// Gets or sets the delay between handling stop and pump stopping report (time composte the transfert wells and the suction one).
    /// </summary>
    /// <value>The pump stopping delay.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "PumpStoppingDelay")]
    public TimeSpan PumpStoppingDelay { get; set; }

    /// <summary>
    /// Gets or sets the flow profile time series.
    /// </summary>
    /// <value>
    /// The flow profile time series.
    /// </value>
    public ScalarTimeSeries FlowProfileTimeSeries
    {
        // This property is not a data member; the series is persisted only through
        // FlowProfileTimeSeriesReference.
        get => this.FlowProfileTimeSeriesReference.Instance;
        set => this.FlowProfileTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets the pump collection.
    /// </summary>
    public IList<Pump> Pumps => this.PumpsCollection.Collection;

    /// <summary>
    /// Gets or sets the load loss coefficients.
    /// </summary>
    /// <value>The load-loss coefficients.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "LoadLossCoefficients")]
    public List<LoadLossCoefficient> LoadLossCoefficients { get; set; }

    /// <summary>
    /// Gets or sets the volume fluctuation input.
    /// </summary>
    /// <value>The volume fluctuation input.</value>
    [DataMember(Name = "VolumeFluctuationInput")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "VolumeFluctuationInput")]
    public VolumeFluctuationInput VolumeFluctuationInput { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether entity is enabled.
    /// </summary>
    /// <value><c>true</c> if entity is enabled; otherwise, <c>false</c>.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "Enable")]
    public bool Enable { get; set; }

    /// <summary>
    /// Gets or sets the pump collection.
    /// </summary>
    [DataMember(Name = "Pumps")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Pumps")]
    private EntityCollection<Pump> PumpsCollection { get; set; }

    /// <summary>
    /// Gets or sets the  flow profile time series reference.
    /// </summary>
    /// <value>
    /// The flow profile time series reference.
    /// </value>
    [DataMember(Name = "FlowProfileTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "FlowProfileTimeSeries")]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    private ScalarTimeSeriesReference FlowProfileTimeSeriesReference { get; set; }

    /// <summary>
    /// Performs a general computation over a period of time.
    /// </summary>
    /// <param name="computationInterval">The calculation period.</param>
    /// <param name="context">The context of execution.</param>
    public void Compute(InfluxPeriodInterval computationInterval, IInfluxTaskExecutionContext context, TaskProgress task)
    {
        // The scope is disposed on every exit, but the execution time is saved only when the whole
        // computation completes.
        using var executionScope = new PerformanceTimeSeriesScope(this.PerformanceTimeSeries);

        // Compute time interval

        var startTime = computationInterval.StartTime.ToUniversalTime();
        var endTime = computationInterval.EndTime.ToUniversalTime();

        // Verifying if the current horodate is not too far from the last validated sample

        TraceSource.TraceVerbose(StringHelper.FormatInvariantCulture(EntitiesResources.LoadingVolumes, startTime, endTime));

        var lastSample = this.FlowProfileTimeSeries.GetValidDataSample(startTime);
        if (lastSample != null)
        {
            var lastSampleTime = lastSample.Time;
            // Recompute from earlier than the requested start when the last valid profile sample
            // is older than it. If that sample is within two days, start at the beginning of its
            // local day; otherwise go back exactly two days with no rounding. For example, a start
            // at 10:00 with a sample six hours earlier moves to 00:00 local of that day, but a
            // sample five days earlier moves the start back 48 hours.
            if (lastSampleTime < startTime)
                startTime = (startTime - lastSampleTime).TotalDays > 2 ? startTime.AddDays(-2)
                    : lastSampleTime.ToLocalTime().RoundToBeginningOfDay().ToUniversalTime(); // round to beginning of day
        }

        var pumpingCycles = this.ComputePumpingCycles(startTime, endTime, context);

        // With no cycles for any pump, nothing is written and the execution time is not saved.
        if(pumpingCycles.Length == 0)
            return;

        task.ReportProgress(40);

        // Significant pumping cycles
        var singlePumpingCycles =
            PumpFlowEstimationEngine.ComputeSinglePumpingCycles(pumpingCycles, this.MinimumFillingDuration, this.MaximumEmptyDuration, context);

        task.ReportProgress(60, EntitiesResources.SignificantPumpingCycleComputed);
        TraceSource.TraceVerbose(EntitiesResources.SignificantPumpingCycleComputed);

        // The volume is looked up at the adjusted start time. Without it, no flow is written,
        // although the cycles have already been computed.
        var fluctuatingVolume = this.VolumeFluctuationInput.GetVolume(startTime);
        if (fluctuatingVolume == null)
        {
            TraceSource.TraceWarning(StringHelper.FormatInvariantCulture(EntitiesResources.NotEnoughVolumeToComputeEstimatedFlow, this.Name));
            return;
        }

        using (var dispatcher = context.ComputeDispatcherFactory.Create(this.Name))
        {
            this.ComputeEstimatedFlow(context, dispatcher, startTime, endTime, singlePumpingCycles);

            task.ReportProgress(80, EntitiesResources.ComputingDailyProfile);

            // The hourly profile uses all pumping cycles, not just the single ones used for the
            // per-pump estimates.
            var result = PumpFlowEstimationEngine.ComputeHourlyFlowProfile(startTime, endTime, pumpingCycles, context, this);

            // Samples are saved before the dispatcher is told about them, so anything observing
            // the computation reads the stored values.
            this.FlowProfileTimeSeries.Source.SaveDataSamples(result, endTime);
            dispatcher.AppendObservedCompute(result, this.FlowProfileTimeSeries);
        }

        executionScope.SaveExecutionTime();
    }

    /// <summary>
    /// Gets the calculation output time series.
    /// </summary>
    /// <returns>The output time series.</returns>
    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
    {
        return new List<ITimeSeriesBase>();
    }
    
    /// <summary>
    /// Gets the ratio combination.
    /// </summary>
    internal List<List<Pump>> GetRatioCombination(List<Pump> pumps)
    {
        // Builds every non-empty subset of the pumps (2^n - 1 lists), sorted by size. For example,
        // [A, B] gives [A], [B], [B, A]. First() throws on an empty list. Recursion depth equals
        // the pump count.
        var pump = pumps.First();
        var combinations = new List<List<Pump>> { new() { pump } };
        if(pumps.Count > 1)
            foreach(var combination in this.GetRatioCombination(pumps.Skip(1).ToList()))
            {
                combinations.Add(combination);

                var item = new List<Pump>(combination) { pump };
                combinations.Add(item);
            }
        return combinations.OrderBy(c => c.Count).ToList();
    }

    /// <summary>
    /// Gets the load loss coefficient for a pump  combination as <see cref="List{Pump}"/>.
    /// </summary>
    /// <param name="pumps">The  pump combination.</param>
    /// <returns>The load loss coefficient related to the pump combination. By default, the coefficient equals to 1.0 as no coefficient is found</returns>
    internal LoadLossCoefficient GetLoadLossCoefficient(List<Pump> pumps)
    {
        // Falls back to a new coefficient of 1.0 when nothing matches. That instance is not added
        // to LoadLossCoefficients.
        var coefficient = new LoadLossCoefficient { Value = 1.0 };

        // Keep only coefficients with the same pump count that contain every requested pump. A
        // coefficient survives only if it matches the combination as a set.
        var coefficients = this.LoadLossCoefficients.Where(c => c.Pumps.Count == pumps.Count).ToList();

        var wrongCoefs = new List<LoadLossCoefficient>();
        coefficients.ForEach(c =>
        {
            foreach (var pump in pumps)
            {
                if (!c.Pumps.Contains(pump))
                    wrongCoefs.Add(c);
            }
        });
        coefficients.RemoveItems(wrongCoefs);

        // If several coefficients match the same set, the first in list order wins. OnValidate
        // only warns about such duplicates.
        var loadLossCoefficient = coefficients.FirstOrDefault();

        coefficient = loadLossCoefficient ?? coefficient;

        return coefficient;
    }    
    
    /// <summary>
    /// Called just after attaching entity to <see cref="IInfluxEntitySaveChangesContext" />.
    /// </summary>
    /// <param name="context" />
    /// <remarks>
    /// One needs to take care about that method could be called multiple times for the same entity (as a part of complex graph of entities) until the whole graph is successfully saved to the database.
    /// <para>If anything needs to be done (and saved) after the whole graph is saved successfully it could be rather executed in <see cref="OnAfterSaveInfluxEntity" />, which is guaranteed to be called once.
    /// </para>
    /// </remarks>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        base.OnSaveInfluxEntity(context);

        // assigning attached time series if not assigned

        var mappingsCriteria = new ObjectCriteria();
        mappingsCriteria.Types.Add(typeof(AttachedScalarTimeSeriesMapping));
        mappingsCriteria.Properties.Add(
            new ObjectPropertyCriteria(nameof(AttachedScalarTimeSeriesMapping.OwnerEntityReference), this.Id));
        // Collect the estimated-flow mappings owned by this model before attaching series to the
        // pumps. These mappings are deleted below, so the estimated flow ends up attached to each
        // pump entity rather than to the model.
        var mappings = context.Repository.Get(mappingsCriteria).Cast<AttachedScalarTimeSeriesMapping>()
            .Where(e => e.Tag == EstimatedFlowTag).ToList();

        // Pumps without an id yet are skipped, because they cannot be looked up in the repository.
        var guids = this.PumpsCollection.Where(e => e.Id.HasValue).Select(e => e.Id!.Value);
        if (guids.Count() > 0)
        {
            var criteria = new ObjectCriteria();
            criteria.ObjectIds.AddRange(guids);
            var entities = context.Repository.Get(criteria);
            var flowQuantity = context.GetStandardQuantity(StandardQuantities.Flow)!;
            foreach (var entity in entities.OfType<InfluxEntity>())
            {
                // Both assignments apply only when the series is not already configured. This
                // keeps repeated calls during one save from overwriting user settings.
                context.GetOrCreateAttachedSeries(entity, EstimatedFlowTag,
                    EntitiesResources.EstimatedFlowTimeSeries)
                    .AssignModelSourceIfNotConfigured().AssignStandardQuantityIfNotConfigured(flowQuantity);
            }
        }

        foreach (var mapping in mappings)
            context.Repository.Delete(mapping);

        // Update pumping station estimated flow time serie

        var pumpingStation = context.GetAncestor<IPumpingStation>(this);

        // A model with no pumping station ancestor has no station series to refresh.
        if (pumpingStation == null) 
            return;
        
        // The station is updated after the pump series exist, so its estimated flow can include
        // them.
        pumpingStation.SetEstimatedFlow(context);
        context.Repository.Update((EntityBase)pumpingStation);
    }    

    /// <summary>
    /// Called when entity is being deleted just before applying delete operation on repository.
    /// </summary>
    /// <param name="repository"></param>
    protected override void OnDeleteEntity(IConfigurationRepository repository)
    {
        base.OnDeleteEntity(repository);
    }    

    /// <summary>
    /// Handles <see cref="IObject.Validate" /> event to perform model validation.
    /// </summary>
    /// <param name="context" />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        try
        {
            //Verification of the VolumeFluctuationInput
            if (VolumeFluctuationInput == null)
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                    EntitiesResources.MissingVolumeFluctuationInput));

            //Verification of the LoadLoss Coefficients
            if (this.Pumps.Count > 1)
            {
                // Expect one coefficient per pump subset of two or more pumps: all 2^n subsets
                // minus the empty set and the n single pumps. For example, 3 pumps give 8 - 4 = 4
                // coefficients: three pairs and one triple. A count mismatch is only a warning.
                var eCount = (int)(Math.Pow(2, this.Pumps.Count) - (this.Pumps.Count + 1));
                if (eCount != this.LoadLossCoefficients.Count)
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning,
                        string.Format(EntitiesResources.ErrorNumberOfLoadLossCoefficients, eCount, this.LoadLossCoefficients.Count)));

                var reference = new List<string>();
                foreach (var loss in this.LoadLossCoefficients)
                {
                    // Build the key from sorted ids, so the same pump set listed in a different
                    // order still counts as a duplicate.
                    var ids = loss.PumpsCollection.OrderBy(e => e.Id).Select(e => e.Id).ToList();
                    reference.Add(string.Join(";", ids));
                }

                var duplicates = reference.GroupBy(e => e).Where(e => e.Count() > 1).ToArray();
                
                if (duplicates.Length != 0)
                    context
                        .AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, EntitiesResources.ErrorDuplicateCoefficient)); 
            }

        }
        catch (Exception exception)
        {
            // Any exception during validation is turned into a validation error instead of
            // propagating to the caller.
            context.AddValidationExceptionError(this, exception);
        }
    }

    /// <summary>
    /// Compute Estimated Flow
    /// </summary>
    /// <param name="context">The task execution context.</param>
    /// <param name="dispatcher">The dispatcher.</param>
    /// <param name="startTime">The <see cref="DateTime.ToUniversalTime" /> start time.</param>
    /// <param name="endTime">The end time.</param>
    /// <param name="singlePumpingCycles">Single pumping cycles.</param>
    private void ComputeEstimatedFlow(IInfluxTaskExecutionContext context, IComputeDispatcher dispatcher,
        DateTime startTime, DateTime endTime, PumpingCycle[] singlePumpingCycles)
    {
        var currentTime = startTime;
        while (currentTime < endTime)
        {
            // Slices are local calendar days converted back to UTC, so a slice can last 23 or 25
            // hours across a daylight-saving change. The first slice starts at startTime, which
            // may not fall on a day boundary.
            var currentEnd = currentTime.ToLocalTime().AddDays(1).ToUniversalTime();

            foreach (var pump in this.Pumps)
            {
                // Cancellation is checked per pump and per day, so a long backfill can stop
                // between pumps.
                context.CancellationToken.ThrowIfCancellationRequested();

                var nbMissingPumpSerie = 0;
                // Only cycles lying wholly inside the slice are used. A cycle crossing midnight
                // counts for neither day.
                var cycles = singlePumpingCycles.Where(e =>
                    e.Pump == pump && e.InitialPumpStop >= currentTime && e.FinalPumpStop <= currentEnd).ToArray();
                // A daily value needs at least three single cycles. Fewer cycles leave that day
                // unwritten for this pump.
                if (cycles.Length >= 3)
                {
                    nbMissingPumpSerie = 0;

                    var timeSeries = pump.GetAttachedScalarTimeSeries(EstimatedFlowTag);
                    if (timeSeries == null)
                    {
                        TraceSource.TraceWarning(StringHelper.FormatInvariantCulture(EntitiesResources.MissingEstimatedFlowTimeSerie, pump.Name));
                        continue;
                    }

                    var value = this.ComputePumpingOutflows(currentTime, currentEnd, pump, cycles);
                    if (value != null)
                    {
                        // The daily estimate is stored at the start of its slice.
                        timeSeries.Source.SaveDataSample(
                            InfluxDataSampleHelper.CreateRaw(currentTime, value.Value, true));
                        dispatcher.AppendObservedCompute(currentTime, currentTime, timeSeries);
                    }
                }
                else
                {
                    nbMissingPumpSerie++;
                    if (nbMissingPumpSerie < 2)
                        TraceSource.TraceVerbose(StringHelper.FormatInvariantCulture(EntitiesResources.NotEnoughSinglePumpingCycles,
                            pump.Name, currentTime, currentEnd));
                    else
                    {
                        TraceSource.TraceWarning(StringHelper.FormatInvariantCulture(EntitiesResources.NotEnoughSinglePumpingCycles,
                            pump.Name, currentTime, currentEnd));
                        context.Progress.ReportOperation(
                            StringHelper.FormatInvariantCulture(EntitiesResources.NotEnoughSinglePumpingCycles,
                                pump.Name, currentTime, currentEnd));
                    }
                }
            }

            currentTime = currentEnd;
        }
    }

    /// <summary>
    /// Compute Pumping Outflow
    /// </summary>
    /// <param name="startTime">The start time.</param>
    /// <param name="endTime">The end time.</param>
    /// <param name="pump">The pump.</param>
    /// <param name="pumpingCycles">Pumping cycles.</param>
    /// <returns></returns>
    private double? ComputePumpingOutflows(DateTime startTime, DateTime endTime, Pump pump,
        PumpingCycle[] pumpingCycles)
    {
        // The outflows read below come from the cycles after this call.
        PumpFlowEstimationEngine.ComputeCyclesOuflow(pumpingCycles, this.PumpStoppingDelay, this);

        var outflows = pumpingCycles.Where(e => e.Outflow != null).Select(e => e.Outflow!.Value).ToArray();
        double? result = null;

        // The median of three or more outflows limits the effect of one odd cycle. With fewer, the
        // pump's last stored estimate is carried forward, and the result is null if there is none
        // or it is missing.
        if (outflows.Length >= 3)
            result = outflows.Median();
        else
        {
            var serie = pump.GetAttachedScalarTimeSeries(EstimatedFlowTag);
            if (serie?.LastDataSampleTime != null)
            {
                var value = serie.GetDataSample(serie.LastDataSampleTime!.Value);
                if (value.IsNotMissing())
                    result = value.Value;
            }
        }

        return result;
    }

    /// <summary>
    /// Compute Pumping Cycles not discarded for computing the flow estimation
    /// </summary>
    /// <param name="startTime">The start time.</param>
    /// <param name="endTime">The end time.</param>
    /// <param name="context">The task execution context.</param>
    /// <returns>An array of PumpingCycles</returns>
    private PumpingCycle[] ComputePumpingCycles(DateTime startTime, DateTime endTime,
        IInfluxTaskExecutionContext context)
    {
        context.Progress.ReportProgress(10, EntitiesResources.ComputingPumpCycles);
        TraceSource.TraceVerbose(EntitiesResources.ComputingPumpCycles);

        var result = new List<PumpingCycle>();
        foreach (var pump in this.Pumps)
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            TraceSource.TraceVerbose(EntitiesResources.StartingComputationPumpingCycle, pump.Name);
            context.Progress.ReportOperation(StringHelper.FormatInvariantCulture(EntitiesResources.StartingComputationPumpingCycle,pump.Name));

            // The run-time samples are limited to the adjusted window, so cycles beginning before
            // startTime are not seen.
            var timeSeries = pump.RunTimeSeries.GetValidDataSamples(startTime, endTime, true);
            var pumpingCycles = PumpFlowEstimationEngine.ComputePumpingCycles(pump, timeSeries,
                this.MinimumFillingDuration, this.MaximumEmptyDuration, context);

            result.AddRange(pumpingCycles);
        }

        return result.ToArray();
    }
}
