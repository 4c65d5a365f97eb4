/*
 * Models a pumping station entity that groups several flow-and-volume sets (reference, measured
 * incoming, measured outgoing, theoretical, estimated) with level series, linked pumps and a weir.
 * The theoretical flow series is computed in memory: ComputeTheoricalFlow adds the pumps' flow
 * samples, and OnInitializeDependencies registers those pump series as its inputs. On save,
 * OnSaveInfluxEntity copies the flow profile of a single child estimation model into
 * EstimatedFlow. It then picks a default ReferenceFlow when none is stored. The two OnValidate
 * overloads enforce the reference flow and the weir and model counts, and
 * PopulateClientEntityDetails builds the main chart from the same properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Persisted through DataContract, so the DataMember names on the reference properties below are
/// the stored keys. Renaming a C# property keeps existing data readable, but changing a Name value
/// does not.
/// </summary>
[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0"), LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpingStationObsolete))]
[Obsolete(
    "PumpingStationOld class is in a migration process, this entity will be removed in the future. Use PumpingStation instead.")]
public class PumpingStationOld : Station, IWaterFlow, IInstantDisplayValidity, IWaterPumpStation, IPumpingStation, IInfluxEntity
{
    /// <summary>
    /// Every reference and collection wrapper is created here, so the simple getters and setters
    /// below can use .Instance without null checks.
    /// </summary>
    public PumpingStationOld()
    {
        ReferenceFlowReference = new EntityReference<FlowAndVolumesBase>();
        InstantDisplayValidity = new InstantDisplayValidity();
        MeasuredIncommingFlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
        MeasuredOutcomingFlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
        TheoricalFlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
        EstimatedFlowReference = new EntityReference<FlowAndVolumes>(true);
        ExternalFlowAndVolumesCollection = new EntityCollection<ExternalFlowAndVolumes>();
        HighLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
        LowLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
        WetWellLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
        // This has to run after TheoricalFlowReference is created, because the TheoricalFlow
        // setter writes into that reference.
        TheoricalFlow = new EmbeddedFlowAndVolumes { Name = EntitiesResources.TheoricalFlowTimeSeries };
        // The flow series is not read from storage: each instant is produced by
        // ComputeTheoricalFlow from the pump flow samples.
        TheoricalFlow.FlowTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(ComputeTheoricalFlow))
        {
            Name = EntitiesResources.FlowTimeSeries,
            IsDisabled = false
        };
        PumpCollection = new EntityCollection<Pump>();
        WeirReference = new EntityReference<Weir>();
    }

    #region Properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InstantDisplayValidity))]
    public InstantDisplayValidity InstantDisplayValidity { get; set; }

    [DataMember(Name = "PumpingStationType")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpingStationType))]
    public PumpingStationType Type { get; set; }

    /// <summary>
    /// A live view of the persisted collection's list, so adding to it changes the station's stored
    /// external flows.
    /// </summary>
    public IList<ExternalFlowAndVolumes> ExternalFlowAndVolumes => ExternalFlowAndVolumesCollection.Collection;
    public Weir Weir
    {
        // Returns null rather than throwing when the weir reference was never set.
        get => WeirReference?.Instance;
        internal set
        {
            // The internal setter recreates the reference if it is missing, so assigning a weir
            // always has a place to land.
            if (WeirReference == null)
                WeirReference = new EntityReference<Weir>();
            WeirReference.Instance = value;
        }
    }

    /// <summary>
    /// ReferenceFlow can point to any FlowAndVolumesBase, including the measured outgoing or
    /// theoretical set chosen by SetReferenceFlow.
    /// </summary>
    public FlowAndVolumesBase ReferenceFlow { get => ReferenceFlowReference.Instance; set => ReferenceFlowReference.Instance = value; }
    public EmbeddedFlowAndVolumes MeasuredIncommingFlow { get => MeasuredIncommingFlowReference.Instance; set => MeasuredIncommingFlowReference.Instance = value; }
    public EmbeddedFlowAndVolumes MeasuredOutcomingFlow { get => MeasuredOutcomingFlowReference.Instance; set => MeasuredOutcomingFlowReference.Instance = value; }
    public FlowAndVolumes EstimatedFlow { get => EstimatedFlowReference.Instance; set => EstimatedFlowReference.Instance = value; }
    public EmbeddedFlowAndVolumes TheoricalFlow { get => TheoricalFlowReference.Instance; set => TheoricalFlowReference.Instance = value; }
    public ScalarTimeSeries LowLevelTimeSeries { get => LowLevelTimeSeriesReference.Instance; set => LowLevelTimeSeriesReference.Instance = value; }
    public ScalarTimeSeries HighLevelTimeSeries { get => HighLevelTimeSeriesReference.Instance; set => HighLevelTimeSeriesReference.Instance = value; }
    public ScalarTimeSeries WetWellLevelTimeSeries { get => WetWellLevelTimeSeriesReference.Instance; set => WetWellLevelTimeSeriesReference.Instance = value; }
    /// <summary>
    /// Both OutputFlowTimeSeries and FlowTimeSeries (below) follow the current ReferenceFlow and
    /// are null while no reference flow is set.
    /// </summary>
    public ScalarTimeSeries OutputFlowTimeSeries => ReferenceFlow?.FlowTimeSeries;
    /// <summary>
    /// An alias that exposes the measured incoming flow series under the name the implemented
    /// interfaces use.
    /// </summary>
    public ScalarTimeSeries IncommingFlowTimeSeries => MeasuredIncommingFlowTimeSeries;
    public ScalarTimeSeries MeasuredIncommingFlowTimeSeries => MeasuredIncommingFlow?.FlowTimeSeries;
    public ScalarTimeSeries MeasuredIncommingHourlyVolumeTimeSeries => MeasuredIncommingFlow?.HourlyVolumeTimeSeries;
    public ScalarTimeSeries MeasuredIncommingDailyVolumeTimeSeries => MeasuredIncommingFlow?.DailyVolumeTimeSeries;
    public ScalarTimeSeries MeasuredOutcomingFlowTimeSeries => MeasuredOutcomingFlow?.FlowTimeSeries;
    public ScalarTimeSeries MeasuredOutcomingHourlyVolumeTimeSeries => MeasuredOutcomingFlow?.HourlyVolumeTimeSeries;
    public ScalarTimeSeries MeasuredOutcomingDailyVolumeTimeSeries=> MeasuredOutcomingFlow?.DailyVolumeTimeSeries;

    public ScalarTimeSeries FlowTimeSeries => ReferenceFlow?.FlowTimeSeries;
    public ScalarTimeSeries HourlyVolumeTimeSeries => ReferenceFlow?.HourlyVolumeTimeSeries;
    public ScalarTimeSeries DailyVolumeTimeSeries => ReferenceFlow?.DailyVolumeTimeSeries;

    [DataMember(Name = "ExternalFlowAndVolumes")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExternalFlowAndVolumes))]
    public EntityCollection<ExternalFlowAndVolumes> ExternalFlowAndVolumesCollection { get; set; }

    /// <summary>
    /// Exposes the same pump list as AssociatedPumps, typed as IPump for callers outside the
    /// assembly.
    /// </summary>
    public IReadOnlyList<IPump> Pumps => AssociatedPumps;

    internal Collection<Pump> AssociatedPumps
    {
        get
        {
            // With no pump collection, a new empty collection is returned on each call, so items
            // added to it are not kept on the station.
            if (PumpCollection == null) return new Collection<Pump>();
            return PumpCollection.Collection;
        }
    }

    #endregion Properties
    #region Private properties

    /// <summary>
    /// Backing reference for Weir; persisted but not part of the data contract.
    /// </summary>
    [ConfigurationPersistable]
    private EntityReference<Weir> WeirReference { get; set; }

    [ConfigurationPersistable]
    private EntityCollection<Pump> PumpCollection { get; set; }

    /// <summary>
    /// Watter flow measured in from an outside system.
    /// </summary>
    [DataMember(Name = "MeasuredIncommingFlow")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IncommingFlowTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    protected EntityReference<EmbeddedFlowAndVolumes> MeasuredIncommingFlowReference { get; set; }

    /// <summary>
    /// Watter flow measured out from an outside system.
    /// Used when <see cref="ReferenceFlowReference"/> is not provided
    /// </summary>
    [DataMember(Name = "MeasuredOutcomingFlow")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredOutcomingFlowTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    protected EntityReference<EmbeddedFlowAndVolumes> MeasuredOutcomingFlowReference { get; set; }

    /// <summary>
    /// Filled by SetEstimatedFlow from the child PumpingFlowEstimationModel during save.
    /// </summary>
    [DataMember(Name = "EstimatedFlow")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.EstimatedFlowTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    protected EntityReference<FlowAndVolumes> EstimatedFlowReference { get; set; }

    /// <summary>
    /// Has no access modifier, so it is private like the other backing references.
    /// </summary>
    [DataMember(Name = "TheoricalFlow")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TheoricalFlowTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    EntityReference<EmbeddedFlowAndVolumes> TheoricalFlowReference { get; set; }

    /// <summary>
    /// The three level references below hold the Boolean high, low and wet-well indicators shown in
    /// the height group of the client chart.
    /// </summary>
    [DataMember(Name = "HighLevelTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HighLevelTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Boolean)]
    private ScalarTimeSeriesReference HighLevelTimeSeriesReference { get; set; }

    [DataMember(Name = "LowLevelTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LowLevelTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Boolean)]
    private ScalarTimeSeriesReference LowLevelTimeSeriesReference { get; set; }

    [DataMember(Name = "WetWellLevelTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WetWellLevelTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Boolean)]
    private ScalarTimeSeriesReference WetWellLevelTimeSeriesReference { get; set; }

    /// <summary>
    /// Marked as required, and OnValidate checks it is not null. When it has no Id at save time,
    /// SetReferenceFlow fills it from the measured outgoing or theoretical flow.
    /// </summary>
    [DataMember(Name = "ReferenceFlow")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ReferenceFlowTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [RequiredEntityReference]
    private EntityReference<FlowAndVolumesBase> ReferenceFlowReference { get; set; }

    /// <summary>
    /// The getter forwards to the series reference inside ReferenceFlow, and the empty setter drops
    /// any deserialized value. The serialized value therefore always follows whichever set is
    /// currently the reference.
    /// </summary>
    [DataMember(Name = "FlowTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
    private ScalarTimeSeriesReference FlowTimeSeriesReference
    {
        get => ReferenceFlow?.FlowTimeSeriesReference;
        set {}
    }

    [DataMember(Name = "HourlyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HourlyVolume))]
    private ScalarTimeSeriesReference HourlyVolumeTimeSeriesReference
    {
        get => ReferenceFlow?.HourlyVolumeTimeSeriesReference;
        set {}
    }

    [DataMember(Name = "DailyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DailyVolume))]
    ScalarTimeSeriesReference DailyVolumeTimeSeriesReference
    {
        get => ReferenceFlow?.DailyVolumeTimeSeriesReference;
        set {}
    }

    /// <summary>
    /// Same forwarding pattern as the reference-flow projections, applied to the measured incoming
    /// set; it yields null while that set is null.
    /// </summary>
    [DataMember(Name = "MeasuredIncommingFlowTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources
        .MeasuredIncomingFlowTimeSeries))]
    private ScalarTimeSeriesReference MeasuredIncommingFlowTimeSeriesReference
    {
        get => MeasuredIncommingFlow?.FlowTimeSeriesReference;
        set {}
    }

    [DataMember(Name = "MeasuredIncommingHourlyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredIncommingHourlyVolume))]
    private ScalarTimeSeriesReference MeasuredIncommingHourlyVolumeTimeSeriesReference
    {
        get => MeasuredIncommingFlow?.HourlyVolumeTimeSeriesReference;
        set {}
    }

    [DataMember(Name = "MeasuredIncommingDailyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredIncommingDailyVolume))]
    ScalarTimeSeriesReference MeasuredIncommingDailyVolumeTimeSeriesReference
    {
        get => MeasuredIncommingFlow?.DailyVolumeTimeSeriesReference;
        set {}
    }

    /// <summary>
    /// Same forwarding pattern for the measured outgoing set; the empty setters keep these values
    /// derived, not stored.
    /// </summary>
    [DataMember(Name = "MeasuredOutcomingFlowTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredOutcomingFlowTimeSeries))]
    private ScalarTimeSeriesReference MeasuredOutcomingFlowTimeSeriesReference
    {
        get => MeasuredOutcomingFlow?.FlowTimeSeriesReference;
        set {}
    }

    [DataMember(Name = "MeasuredOutcomingHourlyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredOutcomingHourlyVolume))]
    private ScalarTimeSeriesReference MeasuredOutcomingHourlyVolumeTimeSeriesReference
    {
        get => MeasuredOutcomingFlow?.HourlyVolumeTimeSeriesReference;
        set {}
    }

    [DataMember(Name = "MeasuredOutcomingDailyVolumeTimeSeries")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredOutcomingDailyVolume))]
    private ScalarTimeSeriesReference MeasuredOutcomingDailyVolumeTimeSeriesReference
    {
        get => MeasuredOutcomingFlow?.DailyVolumeTimeSeriesReference;
        set {}
    }

    #endregion //Private properties
    #region Methods

    /// <summary>
    /// Returns true without any check when InstantDisplayValidity is null or disabled.
    /// </summary>
    public bool HasRecentData(DateTime time)
    {
        if (InstantDisplayValidity is { Enable: true })
        {
            // Reads the pumps through the execution entity store rather than AssociatedPumps, and
            // skips pumps that have no run series.
            IEnumerable<ScalarTimeSeries> serieTimes = ServiceProvider.GetService<IExecutionEntityStore>().FindDescendant<Pump>(this)
                .Where(e => e.RunTimeSeries != null)
                .Select(e => e.RunTimeSeries);
            // With no pumps or no samples, latest stays at MinValue, so an enabled check returns
            // false.
            DateTime latest = DateTime.MinValue;
            foreach (var timeSeries in serieTimes)
            {
                DataSample<double> dataSample = timeSeries.GetDataSample(time);
                if (dataSample != null && dataSample.Time > latest) latest = dataSample.Time;
            }
            //Check that at least one serieTimes have recent data available (perform validity check by the way)
            if (latest < time - this.InstantDisplayValidity.ValidityThreshold) return false;
        }
        return true;
    }

    /// <summary>
    /// Acts only when exactly one estimation model is a child. With zero or several, EstimatedFlow
    /// is left as it is; several models are reported as a blocking error by configuration
    /// validation.
    /// </summary>
    public void SetEstimatedFlow(IInfluxEntitySaveChangesContext context)
    {
        PumpingFlowEstimationModel[] children = context.GetChildren<PumpingFlowEstimationModel>(this.Id);
        if (children.Length == 1)
        {
            PumpingFlowEstimationModel flowEstimationModel = children[0];
            if (flowEstimationModel != null)
            {
                //We want a change for Estimated serie referencement
                if (EstimatedFlow?.FlowTimeSeries?.Id != flowEstimationModel.FlowProfileTimeSeries?.Id)
                {
                    // Creates the estimated set on first use, so later reads of EstimatedFlow
                    // return this instance.
                    EstimatedFlow = EstimatedFlow ?? new FlowAndVolumes();
                    EstimatedFlow.Name = EntitiesResources.EstimatedFlowTimeSeries;
                    EstimatedFlow.FlowTimeSeries = flowEstimationModel.FlowProfileTimeSeries;
                }
            }
        }
    }


    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        //Pumping station default impact flow must exists
        context.CheckEntityReferenceIsNotNull(this, ReferenceFlowReference);
    }

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);
        var weirs = context.EntityStore.FindDescendant<Weir>(this);
        // When FindDescendant returns null, the null-conditional makes the comparison false and no
        // weir error is raised.
        if (weirs?.Count() > 1)
        {
            string message = StringHelper.FormatCurrentCulture(EntitiesResources.MultipleLinkedWeirsErrorMessage, Name);
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.BlockingError, message));
        }

        // A station without pumps is allowed, but it gets a warning, because its theoretical flow
        // then has no inputs.
        if (!context.EntityStore.FindDescendant<Pump>(this).Any())
            context.AddWarning(StringHelper.FormatCurrentCulture(EntitiesResources.PumpingStationPumpWarningMessage, this.Name));

        var models = context.EntityStore.FindDescendant<PumpingFlowEstimationModel>(this);
        if (models.Count() > 1)
        {
            string message = StringHelper.FormatCurrentCulture(EntitiesResources.MultipleFlowEstimationModelErrorMessage, Name);
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.BlockingError, message));
        }
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        // Pumps without a flow series are left out, so they add nothing to the theoretical flow
        // sum.
        IEnumerable<ScalarTimeSeries> inputs = AssociatedPumps.Where(p => p.FlowTimeSeries != null).Select(p => p.FlowTimeSeries);
        // Registers the pump flow series as inputs of the theoretical flow series, so those
        // samples are available to ComputeTheoricalFlow.
        dependencies.RegisterNonNullTimeSeriesOrDisable(TheoricalFlow?.FlowTimeSeries, inputs.ToArray());
    }
    protected override void OnInitializeSimulation(SimulationInitializationContext context)
    {
        base.OnInitializeSimulation(context);

        // Each set gets a category prefix so that series with the same base name stay apart in
        // simulation output.
        UpdateSeriesName(TheoricalFlow, EntitiesResources.TheoricalFlowTimeSeries);
        UpdateSeriesName(EstimatedFlow, EntitiesResources.EstimatedFlowTimeSeries);
        UpdateSeriesName(MeasuredIncommingFlow, EntitiesResources.IncomingFlow);
        UpdateSeriesName(MeasuredOutcomingFlow, EntitiesResources.MeasuredOutcomingFlowTimeSeries);
    }

    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        // The base save runs first. Estimated flow is then attached, and the reference flow is
        // chosen last, once the other sets are in place.
        base.OnSaveInfluxEntity(context);
        SetEstimatedFlow(context);
        SetReferenceFlow();
    }

    protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
    {
        base.PopulateClientEntityDetails(context, details);
        // Add global flow
        details.MainChart.AddTimeSeries(this.FlowTimeSeries);

        if (this.AssociatedPumps != null)
        {
            foreach (var pump in this.AssociatedPumps)
            {
                // Each pump gets its own chart group with its run state drawn as a step area.
                ChartGroup chartGroup = details.MainChart.CreateGroup(pump.Name).AddTimeSeries(pump.RunTimeSeries, ChartDataStyleType.Measure,
                                                ChartSerieType.StepArea);

                if (pump.FaultTimeSeries != null)
                {
                    ChartSerie cs = chartGroup.CreateScalarTimeSeries(pump.FaultTimeSeries, ChartDataStyleType.Measure,
                                ChartSerieType.StepArea);
                    // The fault and out-of-order series extend their last value, so a state
                    // persists on the chart until a new sample changes it.
                    if (cs != null)
                        cs.ExtendLastValue(true);
                }

                if (pump.OutOfOrderTimeSeries != null)
                {
                    ChartSerie fd = chartGroup.CreateScalarTimeSeries(pump.OutOfOrderTimeSeries, ChartDataStyleType.Measure,
                                ChartSerieType.StepArea);
                    if (fd != null)
                        fd.ExtendLastValue(true);
                }
            }
        }

        // The height group is created only when at least one level series exists, so no empty
        // group is shown.
        if (this.LowLevelTimeSeries != null || this.HighLevelTimeSeries != null || this.WetWellLevelTimeSeries != null)
        {
            details.MainChart.CreateGroup(EntitiesResources.Height).AddTimeSeries(this.LowLevelTimeSeries).AddTimeSeries(this.HighLevelTimeSeries).AddTimeSeries(this.WetWellLevelTimeSeries);
        }


    }

    /// <summary>
    /// For example, pumps returning 10, 15 and a missing sample give a sum of 25. Since 3 samples
    /// differ from 2 good ones, the quality is marked as estimated. With no pumps or no good
    /// samples, the result is a missing sample at that time.
    /// </summary>
    private DataSample<double> ComputeTheoricalFlow(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
    {
        //Get the pump flow from its flow time serie
        List<DataSample<double>> samples = AssociatedPumps?.Select(p => dataSamples.Get<double>(p.FlowTimeSeries, time)).ToList();
        //We keep only avalaible values (pump running and data is available)
        List<DataSample<double>> goodSamples = samples?.Where(v => v.IsNotMissing()).ToList();
        //If none of the pumps are ok for the moment
        if (goodSamples == null || goodSamples.Count == 0) return DataSampleHelper.CreateMissing<double>(time);
        //Aggregate estimation with sum by now
        double estimatedFlow = goodSamples.Sum(d => d.Value);
        // Compute data quality aggregating all estimations flow
        DataSampleQuality quality = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(goodSamples);
        //Mark the value as estimated when some pump samples are missing
        quality = quality.WithEstimated(samples.Count != goodSamples.Count);
        //Compute estimated validity like data quality
        bool validity = ComputeMethodHelper.GetMergedValidity(goodSamples);
        // Validity and quality come from the good samples only, through the same helpers, so a
        // missing pump lowers neither value except through the estimated flag.
        return DataSampleHelper.CreateRaw(time, estimatedFlow, validity, quality);
    }

    /// <summary>
    /// Only an unset reference (no Id) is filled, so a reference chosen in configuration is never
    /// overridden. Measured outgoing flow is preferred. Otherwise the theoretical set is used, but
    /// only while its flow series is still the coded compute method.
    /// </summary>
    void SetReferenceFlow()
    {
        if (!ReferenceFlowReference.Id.HasValue)
        {
            if (MeasuredOutcomingFlow != null) ReferenceFlow = MeasuredOutcomingFlow;
            else if (TheoricalFlow?.FlowTimeSeries?.IsCodedComputeMethod == true) ReferenceFlow = TheoricalFlow;
        }
    }

    /// <summary>
    /// A null set is skipped, but a non-null set is expected to have all three series.
    /// </summary>
    private void UpdateSeriesName(FlowAndVolumesBase flowAndVolumes, string categoryName)
    {
        if (flowAndVolumes == null) return;
        // For a category C and a series named N, each name becomes "[C] N".
        flowAndVolumes.FlowTimeSeries.Name = $"[{categoryName}] {flowAndVolumes.FlowTimeSeries.Name}";
        flowAndVolumes.HourlyVolumeTimeSeries.Name = $"[{categoryName}] {flowAndVolumes.HourlyVolumeTimeSeries.Name}";
        flowAndVolumes.DailyVolumeTimeSeries.Name = $"[{categoryName}] {flowAndVolumes.DailyVolumeTimeSeries.Name}";

        // Matching is by flow series Id, so the set currently used as ReferenceFlow also gets the
        // localized reference suffix on all three of its series.
        if (ReferenceFlow?.FlowTimeSeries?.Id == flowAndVolumes.FlowTimeSeries?.Id)
        {
            flowAndVolumes.FlowTimeSeries.Name += $" ({EntitiesResources.Reference})";
            flowAndVolumes.HourlyVolumeTimeSeries.Name += $" ({EntitiesResources.Reference})";
            flowAndVolumes.DailyVolumeTimeSeries.Name += $" ({EntitiesResources.Reference})";
        }
    }

    #endregion
}
