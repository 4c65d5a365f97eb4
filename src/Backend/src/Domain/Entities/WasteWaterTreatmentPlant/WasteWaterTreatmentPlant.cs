/*
 * Models a treatment plant station that groups flow meters and sewer overflows into five
 * collections and exposes one computed flow series per collection, each being the per-instant sum
 * of its members' flow series. The constructor gives each aggregate series a coded compute method
 * that calls SumSerie on whatever the collection holds when the value is computed.
 * OnInitializeDependencies registers the same member series as inputs of each aggregate, so those
 * input lists must stay in step with the constructor lambdas. PopulateClientEntityDetails builds a
 * main flow chart and a detailed-flow chart section, adding a group only for non-empty
 * collections. HasRecentData checks the freshness of the plant-level series through
 * InstantDisplayValidity.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// A waste water treatment plant
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WasteWaterTreatmentPlant))]
public class WasteWaterTreatmentPlant : Station, IInstantDisplayValidity
{
    #region Members

    /// <summary>
    /// Private persisted wrapper behind the public UpStreamOverflows list. The public property
    /// returns this wrapper's Collection, so the serialized name is the one given here, not the
    /// property name.
    /// </summary>
    [DataMember(Name = "UpStreamOverflows")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UpStreamOverflows))]
    private EntityCollection<SewerOverflowBase> UpStreamOverflowsCollection { get; set; }

    /// <summary>
    /// Wrapper behind Inflows; its members' flow series are summed into IncommingFlowTimeSeries.
    /// </summary>
    [DataMember(Name = "Inflows")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Inflow))]
    private EntityCollection<FlowMeter> InflowsCollection { get; set; }

    /// <summary>
    /// Wrapper behind Outflows; its members' flow series are summed into TreatedFlowTimeSeries.
    /// </summary>
    [DataMember(Name = "Outflows")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Outflow))]
    private EntityCollection<FlowMeter> OutflowsCollection { get; set; }

    /// <summary>
    /// Wrapper behind ByPasses; its members' flow series are summed into BypassFlowTimeSeries.
    /// </summary>
    [DataMember(Name = "ByPasses")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ByPasses))]
    private EntityCollection<FlowMeter> ByPassesCollection { get; set; }

    /// <summary>
    /// Wrapper behind ExternalInflows; its members' flow series are summed into
    /// ExternalInflowsTimeSeries.
    /// </summary>
    [DataMember(Name = "ExternalInflows")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExternalInflows))]
    private EntityCollection<FlowMeter> ExternalInflowsCollection { get; set; }

    /// <summary>
    /// Holds the computed sum of the upstream overflow series. This reference and the four other
    /// aggregate references carry RequiredEntityReference, which the available-capacity and modeled
    /// references do not.
    /// </summary>
    [DataMember(Name = "UpStreamOverflowsTimeSeries")]
    [ConfigurationPersistable]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UpStreamOverflowsTimeSeries))]
    [RequiredEntityReference()]
    private ScalarTimeSeriesReference UpStreamOverflowsTimeSeriesReference { get; set; }

    [DataMember(Name = "ExternalInflowsTimeSeries")]
    [ConfigurationPersistable]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExternalInflowsTimeSeries))]
    [RequiredEntityReference()]
    private ScalarTimeSeriesReference ExternalInflowsTimeSeriesReference { get; set; }

    /// <summary>
    /// The serialized name keeps the spelling "Incomming", so renaming it would change the
    /// persisted key.
    /// </summary>
    [DataMember(Name = "IncommingFlowTimeSeries")]
    [ConfigurationPersistable]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IncommingFlowTimeSeries))]
    [RequiredEntityReference()]
    private ScalarTimeSeriesReference IncommingFlowTimeSeriesReference { get; set; }

    [DataMember(Name = "TreatedFlowTimeSeries")]
    [ConfigurationPersistable]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TreatedFlowTimeSeries))]
    [RequiredEntityReference()]
    private ScalarTimeSeriesReference TreatedFlowTimeSeriesReference { get; set; }

    [DataMember(Name = "BypassFlowTimeSeries")]
    [ConfigurationPersistable]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.BypassFlowTimeSeries))]
    [RequiredEntityReference()]
    private ScalarTimeSeriesReference BypassFlowTimeSeriesReference { get; set; }

    /// <summary>
    /// This class never assigns a series instance to this reference, so its value comes only from
    /// configuration or from callers of the public setter.
    /// </summary>
    [DataMember(Name = "AvailableCapacityTimeSeries")]
    [ConfigurationPersistable]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AvailableCapacityTimeSeries))]
    private ScalarTimeSeriesReference AvailableCapacityTimeSeriesReference { get; set; }

    /// <summary>
    /// Modeled hydraulic flow of whole incoming flows (mainly sewer overflows) without filtering.
    /// </summary>
    [DataMember(Name = "ModeledIncomingFlowsTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledIncomingFlowsTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    private ScalarTimeSeriesReference ModeledIncomingFlowsTimeSeriesReference { get; set; }

    /// <summary>
    /// Modeled hydraulic flow of whole upstream overflows without filtering.
    /// </summary>
    [DataMember(Name = "ModeledUpStreamOverflowsTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledUpStreamOverflowsTimeSeries))]
    [StandardInfluxQuantity(StandardQuantities.Flow)]
    private ScalarTimeSeriesReference ModeledUpStreamOverflowsTimeSeriesReference { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor of <see cref="WasteWaterTreatmentPlant"/>
    /// </summary>
    public WasteWaterTreatmentPlant()
    {
        // Each reference is created before its series is assigned, because the series property
        // setters write through to the reference's Instance and would otherwise dereference null.
        AvailableCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);

        BypassFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        // The lambda reads ByPasses when a value is computed, not at construction. It therefore
        // sums whichever meters the collection holds at that moment, even though the collections
        // are only created further down.
        BypassFlowTimeSeries = new ScalarTimeSeries(
            new CodedInstantComputeMethod<double>(
                (dataSamples, time, context) =>
                    SumSerie(dataSamples, time, ByPasses.Select(fm => fm.FlowTimeSeries))));

        IncommingFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        // Same pattern for inflows: the incoming flow is the live sum of the Inflows meters' flow
        // series.
        IncommingFlowTimeSeries = new ScalarTimeSeries(
            new CodedInstantComputeMethod<double>(
                (dataSamples, time, context) =>
                    SumSerie(dataSamples, time, Inflows.Select(fm => fm.FlowTimeSeries))));

        TreatedFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        // The treated flow is the sum of the Outflows meters, not of the Inflows.
        TreatedFlowTimeSeries = new ScalarTimeSeries(
            new CodedInstantComputeMethod<double>(
                (dataSamples, time, context) =>
                    SumSerie(dataSamples, time, Outflows.Select(fm => fm.FlowTimeSeries))));

        ExternalInflowsTimeSeriesReference = new ScalarTimeSeriesReference(true);
        ExternalInflowsTimeSeries = new ScalarTimeSeries(
            new CodedInstantComputeMethod<double>(
                (dataSamples, time, context) =>
                    SumSerie(
                        dataSamples, time,
                        ExternalInflows.Select(fm => fm.FlowTimeSeries))));

        UpStreamOverflowsTimeSeriesReference = new ScalarTimeSeriesReference(true);
        // Overflows are SewerOverflowBase entities rather than FlowMeter, but they are summed the
        // same way through their FlowTimeSeries.
        UpStreamOverflowsTimeSeries = new ScalarTimeSeries(
            new CodedInstantComputeMethod<double>(
                (dataSamples, time, context) =>
                    SumSerie(
                        dataSamples, time,
                        UpStreamOverflows.Select(sob => sob.FlowTimeSeries))));

        // These must exist before any compute lambda runs or any chart is built, because every
        // collection property dereferences its wrapper without a null check.
        ByPassesCollection = new EntityCollection<FlowMeter>();
        ExternalInflowsCollection = new EntityCollection<FlowMeter>();
        InflowsCollection = new EntityCollection<FlowMeter>();
        OutflowsCollection = new EntityCollection<FlowMeter>();
        UpStreamOverflowsCollection = new EntityCollection<SewerOverflowBase>();

        // Starts empty so that BuildMainFlowsChart can pass Thresholds on without a null check.
        Thresholds = [];

        // Created with the parameterless constructor and no compute method, so the modeled series
        // get their instances from outside this class.
        ModeledUpStreamOverflowsTimeSeriesReference = new ScalarTimeSeriesReference();
        ModeledIncomingFlowsTimeSeriesReference = new ScalarTimeSeriesReference();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The collection of upstream overflows of this waste water treatment plant.
    /// </summary>
    public IList<SewerOverflowBase> UpStreamOverflows => UpStreamOverflowsCollection.Collection;

    /// <summary>
    /// The collection of inflows of this waste water treatment plant.
    /// </summary>
    public IList<FlowMeter> Inflows => InflowsCollection.Collection;

    /// <summary>
    /// The collection of outflows of this waste water treatment plant.
    /// </summary>
    public IList<FlowMeter> Outflows => OutflowsCollection.Collection;

    /// <summary>
    /// The collection of bypasses of this waste water treatment plant.
    /// </summary>
    public IList<FlowMeter> ByPasses => ByPassesCollection.Collection;

    /// <summary>
    /// The collection of external inflows of this waste water treatment plant.
    /// </summary>
    public IList<FlowMeter> ExternalInflows => ExternalInflowsCollection.Collection;

    /// <summary>
    /// The delay of what we consider still valid, between the measurement and the actual time
    /// The system will not consider anymore this instant display value, if too old from the current time
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InstantDisplayValidity))]
    public InstantDisplayValidity InstantDisplayValidity { get; set; }

    /// <summary>
    /// The equivalent number of inhabitants of this waste water treatment plant.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.EquivalentInhabitants))]
    public int EquivalentInhabitants { get; set; }

    /// <summary>
    /// The flow time series that aggregates all incoming flows to this waste water treatment plant (inflow, overflowTimeSeries...)
    /// </summary>
    public ScalarTimeSeries IncommingFlowTimeSeries
    {
        // The getter and setter pass straight through to the persisted reference. The same holds
        // for every series property below, so replacing a series replaces the reference's
        // instance.
        get => IncommingFlowTimeSeriesReference.Instance;
        set => IncommingFlowTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// The treated flow time series
    /// </summary>
    public ScalarTimeSeries TreatedFlowTimeSeries
    {
        get => TreatedFlowTimeSeriesReference.Instance;
        set => TreatedFlowTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// The bypass flow time series
    /// </summary>
    public ScalarTimeSeries BypassFlowTimeSeries
    {
        get => BypassFlowTimeSeriesReference.Instance;
        set => BypassFlowTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="ScalarTimeSeries"/> of external inflow.
    /// External inflow are inflows that don't belong to the water societies.
    /// </summary>
    public ScalarTimeSeries ExternalInflowsTimeSeries
    {
        get => ExternalInflowsTimeSeriesReference.Instance;
        set => ExternalInflowsTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the time series representing the remaining capacity dedicated to receive water.
    /// It's expressed in m³.
    /// </summary>
    public ScalarTimeSeries AvailableCapacityTimeSeries
    {
        get => AvailableCapacityTimeSeriesReference.Instance;
        set => AvailableCapacityTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="ScalarTimeSeries"/> of upstream overflow.
    /// Overflow are served waste water that rainfalls produce and that leaves the network.
    /// </summary>
    public ScalarTimeSeries UpStreamOverflowsTimeSeries
    {
        get => UpStreamOverflowsTimeSeriesReference.Instance;
        set => UpStreamOverflowsTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// The flow thresholds for this waste water treatment plant.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowThresholds))]
    public Collection<FlowThreshold> Thresholds { get; set; }

    /// <summary>
    /// Modeled hydraulic flow of whole upstream overflows without filtering.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ModeledUpStreamOverflowsTimeSeries 
    { 
        get => ModeledUpStreamOverflowsTimeSeriesReference.Instance;
        set => ModeledUpStreamOverflowsTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Modeled hydraulic flow of whole incoming flows without filtering.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries ModeledIncomingFlowsTimeSeries
    {
        get => ModeledIncomingFlowsTimeSeriesReference.Instance;
        set => ModeledIncomingFlowsTimeSeriesReference.Instance = value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get a value indicating if this waste water treatment plant has data at given time
    /// </summary>
    /// <param name="time">The time of the request</param>
    /// <returns><c>true</c> if this waste water treatment plant has data at <c>time</c>; otherwise, <c>false</c></returns>
    public bool HasRecentData(DateTime time)
    {
        // With no validity configured, the plant is always reported as having recent data.
        if (InstantDisplayValidity == null)
            return true;

        // Passes seven plant-level series, including both modeled ones, but not
        // AvailableCapacityTimeSeries, so capacity freshness never affects the result.
        return InstantDisplayValidity.HasRecentData(
            time,
            BypassFlowTimeSeries,
            TreatedFlowTimeSeries,
            IncommingFlowTimeSeries,
            ExternalInflowsTimeSeries,
            UpStreamOverflowsTimeSeries,
            ModeledIncomingFlowsTimeSeries,
            ModeledUpStreamOverflowsTimeSeries);
    }

    /// <inheritdoc />
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
    }

    /// <inheritdoc />
    protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
    {
        // The base details are populated first. The main chart group and the detailed section,
        // created at order 3, are then added on top of them.
        base.PopulateClientEntityDetails(context, details);

        BuildMainFlowsChart(details);
        CreateChartDetailedFlowSection(context, details);
    }

    /// <inheritdoc />
    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities,
        ITimeSeriesDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        // Each aggregate is registered with its members' flow series. These lists must match the
        // ones read by the constructor lambdas. ToArray captures membership at initialization
        // time, whereas the lambdas read the collections live, so meters added later are summed
        // but not registered.
        dependencies.RegisterNonNullTimeSeriesOrDisable(
            BypassFlowTimeSeries,
            ByPasses.Select(fm => fm.FlowTimeSeries).ToArray());
        dependencies.RegisterNonNullTimeSeriesOrDisable(
            IncommingFlowTimeSeries,
            Inflows.Select(fm => fm.FlowTimeSeries).ToArray());
        dependencies.RegisterNonNullTimeSeriesOrDisable(
            TreatedFlowTimeSeries,
            Outflows.Select(fm => fm.FlowTimeSeries).ToArray());
        dependencies.RegisterNonNullTimeSeriesOrDisable(
            ExternalInflowsTimeSeries,
            ExternalInflows.Select(fm => fm.FlowTimeSeries).ToArray());
        dependencies.RegisterNonNullTimeSeriesOrDisable(
            UpStreamOverflowsTimeSeries,
            UpStreamOverflows.Select(sob => sob.FlowTimeSeries).ToArray());
    }

    private void CreateChartDetailedFlowSection(ClientCompositionContext context, EntityDetails details)
    {
        // Uses the nearest RainArea ancestor in the default hierarchy as the rain source drawn on
        // the secondary axis.
        RainArea baseRainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea>(this);

        // The chart covers a seven-day horizon, with rain intensity on the secondary axis.
        Chart chart = details
            .CreateNewSection(order: 3, EntitiesResources.Detailedflow)
            .CreateChart()
            .SetObservedHorizon(
                TimeSpan.FromDays(7)) // Show intensity time serie for the last seven days so that user can view the rainfall history
            .AddRainInSecondaryAxis(baseRainArea, RainIndicatorPeriod.Intensity);

        // A group is created only when its collection has members, so a plant with no overflows
        // shows no overflow group at all.
        if (UpStreamOverflows.Any())
        {
            // The modeled series is added twice, once styled as Model and once as Forecast. Both
            // labels are built from the aggregate series' string form plus a localized suffix,
            // giving for example "X (Model)" and "X (Forecast)".
            ChartGroup upStreamOverflowsGroup = chart
                .CreateGroup()
                .AddTimeSeries(UpStreamOverflowsTimeSeries)
                .AddTimeSeries(
                    ModeledUpStreamOverflowsTimeSeries,
                    ChartDataStyleType.Model,
                    seriesName: $"{UpStreamOverflowsTimeSeries} ({EntitiesResources.Model})")
                .AddTimeSeries(
                    ModeledUpStreamOverflowsTimeSeries,
                    ChartDataStyleType.Forecast,
                    seriesName: $"{UpStreamOverflowsTimeSeries} ({EntitiesResources.Forecast})");

            // Members without a flow series are skipped, because the label reads
            // FlowTimeSeries.Name. A series named "Flow" on an overflow named "North" is labelled
            // "Flow North".
            foreach (SewerOverflowBase sewerOverflow in UpStreamOverflows.Where(overflow =>
                         overflow.FlowTimeSeries is not null))
            {
                upStreamOverflowsGroup.AddTimeSeries(
                    sewerOverflow.FlowTimeSeries,
                    seriesName: $"{sewerOverflow.FlowTimeSeries.Name} {sewerOverflow.Name}");
            }
        }

        // Inflows get the same treatment as overflows: the aggregate series, its Model and
        // Forecast variants, then one series per meter.
        if (Inflows.Any())
        {
            ChartGroup inflowFlowMeterSerieGorup = chart
                .CreateGroup()
                .AddTimeSeries(IncommingFlowTimeSeries)
                .AddTimeSeries(
                    ModeledIncomingFlowsTimeSeries,
                    ChartDataStyleType.Model,
                    seriesName: $"{IncommingFlowTimeSeries} ({EntitiesResources.Model})")
                .AddTimeSeries(
                    ModeledIncomingFlowsTimeSeries,
                    ChartDataStyleType.Forecast,
                    seriesName: $"{IncommingFlowTimeSeries} ({EntitiesResources.Forecast})");

            foreach (FlowMeter inflow in Inflows.Where(inflow => inflow.FlowTimeSeries is not null))
            {
                inflowFlowMeterSerieGorup
                    .AddTimeSeries(
                        inflow.FlowTimeSeries,
                        seriesName: $"{inflow.FlowTimeSeries.Name} {inflow.Name}");
            }
        }

        // The bypass group has no modeled variants, only the aggregate and the individual meters.
        if (ByPasses.Any())
        {
            ChartGroup byPassFlowMeterSerieGorup = chart
                .CreateGroup()
                .AddTimeSeries(BypassFlowTimeSeries);

            foreach (FlowMeter byPass in ByPasses.Where(byPass => byPass.FlowTimeSeries is not null))
            {
                byPassFlowMeterSerieGorup
                    .AddTimeSeries(
                        byPass.FlowTimeSeries,
                        seriesName: $"{byPass.FlowTimeSeries.Name} {byPass.Name}");
            }
        }

        // The treated flow group has the same shape: the aggregate plus each outflow meter that
        // has a series.
        if (Outflows.Any())
        {
            ChartGroup outflowFlowMeterSerieGorup = chart
                .CreateGroup()
                .AddTimeSeries(TreatedFlowTimeSeries);

            foreach (FlowMeter outflow in Outflows.Where(outflow => outflow.FlowTimeSeries is not null))
            {
                outflowFlowMeterSerieGorup
                    .AddTimeSeries(
                        outflow.FlowTimeSeries,
                        seriesName: $"{outflow.FlowTimeSeries.Name} {outflow.Name}");
            }
        }

        if (ExternalInflows.Any())
        {
            // Despite its variable name, this group holds the external inflow aggregate and the
            // external inflow meters.
            ChartGroup outflowFlowMeterSerieGorup = chart
                .CreateGroup()
                .AddTimeSeries(ExternalInflowsTimeSeries);

            foreach (FlowMeter externalInflow in ExternalInflows.Where(externalInflow =>
                         externalInflow.FlowTimeSeries is not null))
            {
                outflowFlowMeterSerieGorup
                    .AddTimeSeries(
                        externalInflow.FlowTimeSeries,
                        seriesName: $"{externalInflow.FlowTimeSeries.Name} {externalInflow.Name}");
            }
        }
    }

    /// <summary>
    /// Adds one Flow group to the main chart, in this order: incoming, external, upstream overflow,
    /// bypass, then treated. Each entry appears only if its collection is non-empty.
    /// </summary>
    private void BuildMainFlowsChart(EntityDetails details)
    {
        ChartGroup flowGroup = details.MainChart.CreateGroup(EntitiesResources.Flow);

        // Tests the wrapper itself rather than Inflows, unlike the other branches, which test the
        // public lists.
        if (InflowsCollection.Any())
        {
            // The incoming aggregate and the upstream overflow aggregate are the only ones shown
            // with Model and Forecast variants on the main chart.
            flowGroup.AddTimeSeries(IncommingFlowTimeSeries)
                .AddTimeSeries(
                    ModeledIncomingFlowsTimeSeries,
                    ChartDataStyleType.Model,
                    seriesName: $"{IncommingFlowTimeSeries} ({EntitiesResources.Model})")
                .AddTimeSeries(
                    ModeledIncomingFlowsTimeSeries,
                    ChartDataStyleType.Forecast,
                    seriesName: $"{IncommingFlowTimeSeries} ({EntitiesResources.Forecast})");
        }

        if (ExternalInflows.Any())
        {
            flowGroup.AddTimeSeries(ExternalInflowsTimeSeries);
        }

        if (UpStreamOverflows.Any())
        {
            flowGroup.AddTimeSeries(UpStreamOverflowsTimeSeries)
                .AddTimeSeries(
                    ModeledUpStreamOverflowsTimeSeries,
                    ChartDataStyleType.Model,
                    seriesName: $"{UpStreamOverflowsTimeSeries} ({EntitiesResources.Model})")
                .AddTimeSeries(
                    ModeledUpStreamOverflowsTimeSeries,
                    ChartDataStyleType.Forecast,
                    seriesName: $"{UpStreamOverflowsTimeSeries} ({EntitiesResources.Forecast})");
        }

        if (ByPasses.Any())
        {
            flowGroup.AddTimeSeries(BypassFlowTimeSeries);
        }

        if (Outflows.Any())
        {
            flowGroup.AddTimeSeries(TreatedFlowTimeSeries);
        }

        // Thresholds are added twice: as flow annotations on the main chart with the factor 1.2,
        // and as series in the flow group.
        details.MainChart
            .AddAnnotations(Thresholds, StandardQuantities.Flow, 1.2);
        flowGroup.AddTimesSeries(Thresholds);
    }

    /// <summary>
    /// Computes one instant of an aggregate series by summing the samples that its member series
    /// have at that time. It returns a missing sample when no member has data, and marks the result
    /// as estimated when only some members have data.
    /// </summary>
    private DataSample<double> SumSerie(TimeSeriesInputsDataSamples dataSamples, DateTime time,
        IEnumerable<ScalarTimeSeries>? timeSeries)
    {
        // A null member list yields a null result rather than a missing sample.
        IEnumerable<DataSample<double>>? dataSamplesOrDefault = timeSeries?.Select(ts => dataSamples?.Get(ts, time));
        if (dataSamplesOrDefault == null)
            return null;

        // Materialized once, so each member series is queried a single time even though the
        // samples are used in several passes below.
        var unfilteredDatasamples = dataSamplesOrDefault.ToList();
        // Only present samples take part in the sum and in the quality computation.
        var filteredDataSamples = unfilteredDatasamples.Where(val => val.IsNotMissing()).ToList();

        // An empty collection also lands here. With no bypass meters, for example, the bypass flow
        // is missing rather than zero.
        if (filteredDataSamples.Count == 0)
            return InfluxDataSampleHelper.CreateMissing<double>(time);

        // Validity is merged over all samples, missing ones included, whereas the quality below
        // uses only the present ones.
        bool valide = unfilteredDatasamples.GetMergedValidity();

        // Quality is marked estimated whenever some member was missing. With three meters and one
        // missing, the result is the sum of two values and is flagged as estimated.
        DataSampleQuality samplesQuality = filteredDataSamples
            .ComputeDefaultDataSampleQualityMethod()
            .WithEstimated(unfilteredDatasamples.Count != filteredDataSamples.Count);

        // Sums the present values. For samples of 2.0 and 3.5 the total is 5.5.
        double? total = InfluxDataSampleHelper.AggregateDataSamples(AggregationFunction.Sum, filteredDataSamples);

        // A null total also yields a missing sample, so callers never receive a raw sample without
        // a value.
        if (total == null)
            return InfluxDataSampleHelper.CreateMissing<double>(time);

        // Returns a raw sample stamped at the requested time, carrying the merged validity and the
        // computed quality.
        return InfluxDataSampleHelper.CreateRaw<double>(time, total.Value, valide, samplesQuality);
    }

    #endregion
}
