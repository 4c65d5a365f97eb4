/*
 * Defines a storage tank station whose persisted settings are a maximum volume, measured and
 * modelled volume and storage-percentage series, volume thresholds and a threshold color scale.
 * Each series is stored through a private reference property and read through a public wrapper.
 * Saving attaches a computed storage-percentage series when a maximum volume and a volume series
 * exist. Simulation setup picks one modelled volume series and registers it with the measured one.
 * The client detail view gets a main chart for the tank, then one section per child weir, level
 * meter, pumping station and gate.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.TimeSeries;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

#nullable enable

namespace FendaVia.Influx.Entities;

[DataContract(Namespace = Contract.Namespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.StorageTank))]
public partial class StorageTank : Station, IThresholdColorScalable
{
    #region Properties

    /// <summary>
    /// Several parts of the code act only when this is greater than zero: the storage-percentage
    /// setup in OnSave and the fixed vertical scale of the main volume chart.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MaximumVolumeM3))]
    [PositiveValue(false)]
    public double MaximumVolume { get; set; }

    /// <summary>
    /// Not serialized and only settable inside the class; it keeps its default until
    /// OnInitializeSimulation assigns it, so the charts that use it show nothing modelled before
    /// that.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelVolumeTimeSeries { get; private set; }

    /// <summary>
    /// This wrapper and the ones below carry no DataMember; the data is persisted through the
    /// private reference properties, which reuse these public names as their contract names.
    /// </summary>
    public ScalarTimeSeries VolumeTimeSeries { get => VolumeTimeSeriesReference.Instance; set => VolumeTimeSeriesReference.Instance = value; }

    public ScalarTimeSeries StoragePercentageTimeSeries
    {
        get => StoragePercentageTimeSeriesReference.Instance;

        set => StoragePercentageTimeSeriesReference.Instance = value;
    }

    public ScalarTimeSeries ModelStoragePercentageTimeSeries
    {
        get => ModelStoragePercentageTimeSeriesReference.Instance;
        set => ModelStoragePercentageTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// There are two possible modelled volume sources, referenced and embedded. OnValidate rejects
    /// a configuration that sets both, and OnInitializeSimulation prefers the embedded one.
    /// </summary>
    [HideTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelVolumeReferencedTimeSeries
    {
        get => ModelVolumeReferencedTimeSeriesReference.Instance;
        set => ModelVolumeReferencedTimeSeriesReference.Instance = value;
    }

    [HideTimeSeriesInHierarchy]
    public ScalarTimeSeries ModelVolumeEmbeddedTimeSeries
    {
        get => ModelVolumeEmbeddedTimeSeriesReference.Instance;
        set => ModelVolumeEmbeddedTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Serialized under the public name VolumeTimeSeries, so the contract exposes the wrapper name
    /// rather than the reference property's name.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = nameof(VolumeTimeSeries))]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Volume)]
    ScalarTimeSeriesReference VolumeTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(isEmbedded: true);

    /// <summary>
    /// This is the only reference in the class created with isEmbedded set to false, unlike its
    /// embedded counterpart below.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = nameof(ModelVolumeReferencedTimeSeries))]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledVolumeReferencedTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Volume)]
    ScalarTimeSeriesReference ModelVolumeReferencedTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(isEmbedded: false);

    [ConfigurationPersistable]
    [DataMember(Name = nameof(ModelVolumeEmbeddedTimeSeries))]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledVolumeTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Volume)]
    ScalarTimeSeriesReference ModelVolumeEmbeddedTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(isEmbedded: true);

    [ConfigurationPersistable]
    [DataMember(Name = nameof(StoragePercentageTimeSeries))]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.StoragePercentageTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Percent)]
    ScalarTimeSeriesReference StoragePercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(isEmbedded: true);

    [ConfigurationPersistable]
    [DataMember(Name = nameof(ModelStoragePercentageTimeSeries))]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelStoragePercentageTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Percent)]
    ScalarTimeSeriesReference ModelStoragePercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(isEmbedded: true);
    /// <summary>
    /// Used in three places: the color-scale definition for VolumeTimeSeries, validation against
    /// VolumeThresholdColorScale, and the annotations on the main chart.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeThresholds))]
    public Collection<SensorThreshold> VolumeThresholds { get; set; } = new Collection<SensorThreshold>();

    public ThresholdColorScale? VolumeThresholdColorScale
    {
        get => VolumeThresholdColorScaleReference.Instance;

        set => VolumeThresholdColorScaleReference.Instance = value;
    }

    /// <summary>
    /// This is the persisted form of VolumeThresholdColorScale, serialized under that property's
    /// name.
    /// </summary>
    [DataMember(Name = nameof(VolumeThresholdColorScale))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ThresholdScale))]
    EntityReference<ThresholdColorScale> VolumeThresholdColorScaleReference { get; set; } = new EntityReference<ThresholdColorScale>(owns: false);

    #endregion Properties

    #region Methods
    /// <summary>
    /// Only the exact name "VolumeTimeSeries" produces a definition, which bundles the volume
    /// series, its color scale and its thresholds. Any other name, including another series of this
    /// tank, returns null.
    /// </summary>
    public TimeSeriesThresholdColorScaleDefinition? GetTimeSeriesThresholdColorScaleDefinition(string timeSeriesName)
    {
        switch (timeSeriesName)
        {
            case nameof(VolumeTimeSeries):
                return new TimeSeriesThresholdColorScaleDefinition
                {
                    TimeSeries = VolumeTimeSeries,
                    ThresholdColorScale = VolumeThresholdColorScale,
                    SensorThresholds = VolumeThresholds,
                };

            default:
                return null;
        }
    }

    /// <summary>
    /// Runs the tank-specific preparation before the base save, so anything the base does sees the
    /// storage-percentage series already in place.
    /// </summary>
    protected override void OnSave(IEntitySavingContext context)
    {
        // A percentage needs both a capacity and a measured volume. With MaximumVolume at 0, or
        // with no volume series, nothing is created or changed.
        if (MaximumVolume > 0 && VolumeTimeSeries != null)
        {
            // A new series is created only when none exists, so an existing series keeps its own
            // name and settings.
            if (StoragePercentageTimeSeries == null)
            {
                StoragePercentageTimeSeries = new ScalarTimeSeries
                {
                    Name = EntitiesResources.StoragePercentageMethod
                };
            }

            // The factory is passed as a lambda, so the StoragePercentageMethod bound to this tank
            // is built only if the called method invokes it.
            StoragePercentageTimeSeries.AssignComputeMethodIfNotConfigured(() => new StoragePercentageMethod { StorageTank = this });
        }

        base.OnSave(context);
    }

    /// <summary>
    /// This is the configuration-version validation, as opposed to the object validation below. It
    /// adds an error when both the referenced and the embedded modelled volume references hold an
    /// id.
    /// </summary>
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        if (ModelVolumeReferencedTimeSeriesReference.Id.HasValue)
        {
            if (ModelVolumeEmbeddedTimeSeriesReference.Id.HasValue)
            {
                context.AddError(EntitiesResources.DuplicateModelTimeSeries);
            }
        }
    }

    /// <summary>
    /// The color scale's values are checked against VolumeThresholds only when a scale is assigned;
    /// without a scale, the thresholds are not checked here.
    /// </summary>
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        if (VolumeThresholdColorScaleReference != null && VolumeThresholdColorScale != null)
        {
            VolumeThresholdColorScale.ValidateScaleValues(context, VolumeThresholds);
        }
    }

    protected override void OnInitializeSimulation(SimulationInitializationContext context)
    {
        base.OnInitializeSimulation(context);

        // The embedded series wins when both are present. If neither is set, ModelVolumeTimeSeries
        // becomes null.
        ModelVolumeTimeSeries = ModelVolumeEmbeddedTimeSeries ?? ModelVolumeReferencedTimeSeries;

        // The null-forgiving operator assumes the combined time-series registration service is
        // registered. The DI GetService call returns null when it is not, and the Register call
        // would then fail.
        context.ServiceProvider.GetService<ICombinedTimesSeriesRegistrationService>()!.Register(VolumeTimeSeries, ModelVolumeTimeSeries);
    }

    /// <summary>
    /// Sections are appended in a fixed order: the main chart first, then every child weir, level
    /// meter, pumping station and gate, grouped by kind in that order.
    /// </summary>
    protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
    {
        base.PopulateClientEntityDetails(context, details);

        PopulateMainChart(details, context);

        // The children are materialized with ToList so that List.ForEach can be used on them.
        var weirs = context.EntityStore.GetChildren<Weir>(this).ToList();

        if (weirs != null && weirs.Any())
        {
            weirs.ForEach(weir => PopulateWeirChart(weir, context, details));
        }

        var levelMeters = context.EntityStore.GetChildren<LevelMeter>(this);
        if (levelMeters != null && levelMeters.Any())
        {
            levelMeters.ForEach(levelMeter => PopulateLevelMeterChart(levelMeter, details));
        }

        var pumpingStation = context.EntityStore.GetChildren<IPumpingStation>(this);
        if (pumpingStation != null && pumpingStation.Any())
        {
            pumpingStation.ForEach(pumpingStation => PopulatePumpingStationChart(pumpingStation, details));
        }

        var gates = context.EntityStore.GetChildren<Gate>(this);
        if (gates != null && gates.Any())
        {
            gates.ForEach(gate => PopulateGateChart(gate, context, details));
        }
    }

    /// <summary>
    /// Fills the tank's own main chart. It adds an optional rain band on top, then a volume group,
    /// threshold annotations and an optional percentage group.
    /// </summary>
    private void PopulateMainChart(EntityDetails details, ClientCompositionContext context)
    {
        var chart = details.MainChart;
        // Entity details without a main chart get no tank chart at all.
        if (chart == null)
        {
            return;
        }

        // The rain band is added only when a RainArea ancestor is found in the default hierarchy.
        // Its own vertical axis is cleared so that rain is drawn on the secondary axis only.
        var rainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea>(this);
        if (rainArea != null)
        {
            var rainGroup = chart.CreateGroup().SetSmallHeight();
            rainGroup.VerticalAxis.Clear();
            chart.AddRainInSecondaryAxis(rainArea, chartGroup: rainGroup);
        }

        // The single modelled series is added twice, once in Model style and once in Forecast
        // style, so both representations appear in the volume group.
        var volumeGroup = chart
            .GetOrCreateGroup(context.QuantityService.GetQuantity(StandardQuantities.Volume))
            .AddTimeSeries(VolumeTimeSeries)
            .AddTimeSeries(ModelVolumeTimeSeries, ChartDataStyleType.Model)
            .AddTimeSeries(ModelVolumeTimeSeries, ChartDataStyleType.Forecast);
        // The axis gets 20% headroom above capacity; for example, a MaximumVolume of 500 sets the
        // scale from 0 to 600. Without a capacity, the scale is left as it is.
        if (MaximumVolume > 0)
        {
            volumeGroup.MainVerticalAxis.SetScale(0, MaximumVolume * 1.2);
        }

        chart.AddAnnotations(VolumeThresholds, StandardQuantities.Volume);

        // The percentage group appears when either the measured or the modelled percentage series
        // exists; the one that is missing is still passed to AddTimeSeries.
        if (StoragePercentageTimeSeries != null || ModelStoragePercentageTimeSeries != null)
        {
            chart.GetOrCreateGroup(context.QuantityService.GetQuantity(StandardQuantities.Percent))
                .AddTimeSeries(StoragePercentageTimeSeries)
                .AddTimeSeries(ModelStoragePercentageTimeSeries, ChartDataStyleType.Model)
                .AddTimeSeries(ModelStoragePercentageTimeSeries, ChartDataStyleType.Forecast);
        }
    }

    /// <summary>
    /// Builds a titled section for one level meter, with a rain band, level and height groups, and
    /// optional status groups.
    /// </summary>
    private void PopulateLevelMeterChart(LevelMeter levelMeter, EntityDetails details)
    {
        if (levelMeter != null)
        {
            // The rain area is looked up from the level meter, not from the tank, through the
            // entity's own service lookup rather than the composition context.
            var rainArea = this.GetService<IHierarchyService>().GetFirstAncestorUsingDefaultHierarchy<RainArea>(levelMeter);

            // add section
            var chart = details.CreateNewSection($"[{EntitiesResources.LevelMeter}] {levelMeter.Name}").CreateChart();

            var mainChartGroup = chart.CreateGroup().SetSmallHeight();
            mainChartGroup.VerticalAxis.Clear();

            chart.AddRainInSecondaryAxis(rainArea, chartGroup: mainChartGroup);

            // Modelled series are marked with the null-forgiving operator and, like the main
            // chart, each appears in both Model and Forecast styles.
            chart.CreateGroup(EntitiesResources.Level)
                .AddTimeSeries(levelMeter.LevelTimeSeries)
                .AddTimeSeries(levelMeter.ModelLevelTimeSeries!, ChartDataStyleType.Model)
                .AddTimeSeries(levelMeter.ModelLevelTimeSeries!, ChartDataStyleType.Forecast);

            //add group height
            chart.CreateGroup(EntitiesResources.Height)
                .AddTimeSeries(levelMeter.HeightTimeSeries)
                .AddTimeSeries(levelMeter.ModelHeightTimeSeries!, ChartDataStyleType.Model)
                .AddTimeSeries(levelMeter.ModelHeightTimeSeries!, ChartDataStyleType.Forecast);

            //add service group
            if (levelMeter.FaultTimeSeries != null || levelMeter.CommunicationFailureTimeSeries != null)
            {
                // The status group is created only when at least one of the fault and
                // communication-failure series exists. Each present series is drawn as a step
                // area.
                var serviceChartGroup = chart.CreateGroup(EntitiesResources.DefaultAndAvailabilityChartGroupName);
                if (levelMeter.FaultTimeSeries != null)
                {
                    serviceChartGroup.AddTimeSeries(levelMeter.FaultTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
                }
                if (levelMeter.CommunicationFailureTimeSeries != null)
                {
                    serviceChartGroup.AddTimeSeries(levelMeter.CommunicationFailureTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
                }
            }
        }
    }

    /// <summary>
    /// Builds a titled section for one gate, with a rain band, an untitled opening-position group,
    /// a flow group and an optional status group.
    /// </summary>
    private void PopulateGateChart(Gate gate, ClientCompositionContext context, EntityDetails details)
    {
        if (gate != null)
        {
            var rainArea = this.GetService<IHierarchyService>().GetFirstAncestorUsingDefaultHierarchy<RainArea>(gate);

            // add section
            var chart = details.CreateNewSection($"[{EntitiesResources.Gate}] {gate.Name}").CreateChart();

            var mainChartGroup = chart.CreateGroup().SetSmallHeight();
            mainChartGroup.VerticalAxis.Clear();

            chart.AddRainInSecondaryAxis(rainArea, chartGroup: mainChartGroup);

            chart.CreateGroup()
                .AddTimeSeries(gate.GatePercentPositionTimeSeries)
                .AddTimeSeries(gate.ModeledOpeningPercentageTimeSeries!, ChartDataStyleType.Model)
                .AddTimeSeries(gate.ModeledOpeningPercentageTimeSeries!, ChartDataStyleType.Forecast);

            chart.CreateGroup(EntitiesResources.Flow)
                .AddTimeSeries(gate.FlowTimeSeries)
                .AddTimeSeries(gate.ModeledFlowTimeSeries!, ChartDataStyleType.Model)
                .AddTimeSeries(gate.ModeledFlowTimeSeries!, ChartDataStyleType.Forecast);

            // The status group is created when any of the four status series exists. Each series
            // that is present is added as a step-area measure.
            if (gate.FaultTimeSeries != null || gate.OutOfOrderTimeSeries != null || gate.CommunicationFailureTimeSeries != null || gate.AvailabilityTimeSeries != null)
            {
                var serviceChartGroup = chart.CreateGroup(EntitiesResources.ConsignmentAndDefault);
                if (gate.FaultTimeSeries != null)
                {
                    serviceChartGroup.AddTimeSeries(gate.FaultTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
                }
                if (gate.OutOfOrderTimeSeries != null)
                {
                    serviceChartGroup.AddTimeSeries(gate.OutOfOrderTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
                }
                if (gate.CommunicationFailureTimeSeries != null)
                {
                    serviceChartGroup.AddTimeSeries(gate.CommunicationFailureTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
                }
                if (gate.AvailabilityTimeSeries != null)
                {
                    serviceChartGroup.AddTimeSeries(gate.AvailabilityTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
                }
            }
        }
    }

    /// <summary>
    /// Builds a titled section for one weir, with a rain band, a flow group and an overflow group.
    /// </summary>
    private void PopulateWeirChart(Weir weir, ClientCompositionContext context, EntityDetails details)
    {
        if (weir != null)
        {
            var rainArea = this.GetService<IHierarchyService>().GetFirstAncestorUsingDefaultHierarchy<RainArea>(weir);

            // add section
            var chart = details.CreateNewSection($"[{EntitiesResources.Weir}] {weir.Name}").CreateChart();

            var mainChartGroup = chart.CreateGroup().SetSmallHeight();
            mainChartGroup.VerticalAxis.Clear();

            chart.AddRainInSecondaryAxis(rainArea, chartGroup: mainChartGroup);

            // When ModelFlow is null, the null-conditional access passes null for both the Model
            // and the Forecast entries.
            chart.CreateGroup(EntitiesResources.Flow)
               .AddTimeSeries(weir.FlowTimeSeries)
               .AddTimeSeries(weir.ModelFlow?.FlowTimeSeries, ChartDataStyleType.Model)
               .AddTimeSeries(weir.ModelFlow?.FlowTimeSeries, ChartDataStyleType.Forecast);

            chart.CreateGroup(EntitiesResources.OverflowInformationChartGroupName)
                .AddTimeSeries(weir.OverflowTimeSeries);
        }
    }

    /// <summary>
    /// Builds a titled section for one pumping station, with flow, daily volume, start counts,
    /// 24-hour running time and optional communication status.
    /// </summary>
    private void PopulatePumpingStationChart(IPumpingStation pumpingStation, EntityDetails details)
    {
        if (pumpingStation != null)
        {
            var rainArea = this.GetService<IHierarchyService>().GetFirstAncestorUsingDefaultHierarchy<RainArea>(pumpingStation);

            // add section
            var chart = details.CreateNewSection($"[{EntitiesResources.PumpingStation}] {pumpingStation.Name}").CreateChart();

            var mainChartGroup = chart.CreateGroup().SetSmallHeight();
            mainChartGroup.VerticalAxis.Clear();

            chart.AddRainInSecondaryAxis(rainArea, chartGroup: mainChartGroup);

            chart.CreateGroup(EntitiesResources.Flow)
               .AddTimeSeries(pumpingStation.FlowTimeSeries);

            chart.CreateGroup(EntitiesResources.Volumes)
                .AddTimeSeries(pumpingStation.ReferenceFlow?.DailyVolumeTimeSeries);

            // The start count comes from an indicator identified by the string key
            // "PumpingNumberStarts". Daily rain is overlaid on the same group, so rain appears in
            // this section three times: in the top band and in both indicator groups.
            var numberStartsGroup = chart.CreateGroup(EntitiesResources.NumberStarts).AddIndicator<IPumpingStation>("PumpingNumberStarts", pumpingStation);
            chart.AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Day, chartGroup: numberStartsGroup);

            // The running-time group sets a duration unit on its vertical axis before adding the
            // "PumpingFunctioningTime" indicator, and it also gets a daily rain overlay.
            var functioningTimeGroup = chart.CreateGroup(EntitiesResources.FunctioningTime24h).SetVerticalAxisUnit(StandardQuantities.Duration).AddIndicator<IPumpingStation>("PumpingFunctioningTime", pumpingStation);
            chart.AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Day, chartGroup: functioningTimeGroup);

            // The communication-failure group has no title and is added only when the series
            // exists.
            if (pumpingStation.CommunicationFailureTimeSeries != null)
            {
                chart.CreateGroup().AddTimeSeries(pumpingStation.CommunicationFailureTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
            }
        }
    }
    #endregion Methods
}
