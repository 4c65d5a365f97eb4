/*
 * Sets up the publication web service for the core network entities. Configure registers one
 * geographic-area configurator, then one InfluxEntityApiConfigurator per entity type. Each entity
 * configurator gets an endpoint name from the constants below and a callback that binds published
 * property names to members of the entity. Scalar members go through BindTo, time series through
 * BindToTimeSeries, and a pumping station's pumps through BindToCollection. Typed members go
 * through ReturnsEnum with one of the three private mapping methods, which turn enum values into
 * published labels. Every configurator writes into the one context passed to Configure.
 */
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Influx.Entities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.PublicationService;

/// <summary>
/// The attribute only removes the class from code coverage measurement; it has no effect at run
/// time.
/// </summary>
[ExcludeFromCodeCoverage]
public class CoreEntitiesApiConfigurator : IPublicationWebServiceConfigurator
{
    /// <summary>
    /// Endpoint names are public const, so the C# compiler copies their values into any assembly
    /// that references them. After changing one, rebuild the dependent assemblies so they pick up
    /// the new value.
    /// </summary>
    public const string DrainageAreasEndpointName = "DrainagesAreas";
    public const string CollectionSystemEndpointName = "CollectionSystems";
    public const string CollectionSewageSystemEndpointName = "CollectionSewageSystems";
    public const string RainGaugesEndpointName = "RainGauges";
    public const string LevelmetersEndpointName = "Levelmeters";
    public const string FlowmetersEndpointName = "Flowmeters";
    public const string PumpingStationsEndpointName = "PumpingStations";
    public const string PumpsEndpointName = "Pumps";
    public const string GatesEndpointName = "Gates";
    public const string WeirsEndpointName = "Weirs";
    public const string RetentionTanksEndpointName = "RetentionTanks";
    public const string WwtpEndpointName = "Wwtp";

    /// <summary>
    /// Each configurator is built and then configured at once against the same context, so
    /// registrations happen in the order written, starting with the area configurator.
    /// </summary>
    public void Configure(IPublicationWebServiceBuilderContext context)
    {
        // Area entities are registered through IArea with no endpoint name or property callback
        // given here, unlike every registration after it.
        new GeographicAreaApiConfigurator<IArea>().Configure(context);

        // This endpoint is typed on CollectionSystemBase and publishes the same four properties as
        // the two collection-system endpoints that follow. A property added to one of the three
        // has to be added to the others by hand for them to stay alike.
        new InfluxEntityApiConfigurator<CollectionSystemBase>(
            DrainageAreasEndpointName,
            options =>
            {
                // nameof yields the member name as written, so this publishes "NetworkLength".
                // Renaming the C# member renames the published property, while literal names such
                // as "rawRain" stay fixed.
                options.Property(nameof(CollectionSystemBase.NetworkLength))
                    .BindTo(cs => cs.NetworkLength);
                options.Property(nameof(CollectionSystemBase.Surface))
                    .BindTo(cs => cs.Surface);
                options.Property(nameof(CollectionSystemBase.EquivalentInhabitants))
                    .BindTo(cs => cs.EquivalentInhabitants);
                // The series comes from calling GetRawRainTimeSeries() on the entity, where most
                // other bindings read a member directly.
                options.Property("rawRain")
                    .BindToTimeSeries(cs => cs.GetRawRainTimeSeries());
            }).Configure(context);
        new InfluxEntityApiConfigurator<CollectionSystem>(
            CollectionSystemEndpointName,
            options =>
            {
                options.Property(nameof(CollectionSystem.NetworkLength))
                    .BindTo(cs => cs.NetworkLength);
                options.Property(nameof(CollectionSystem.Surface))
                    .BindTo(cs => cs.Surface);
                options.Property(nameof(CollectionSystem.EquivalentInhabitants))
                    .BindTo(cs => cs.EquivalentInhabitants);
                options.Property("rawRain")
                    .BindToTimeSeries(cs => cs.GetRawRainTimeSeries());
            }).Configure(context);
        new InfluxEntityApiConfigurator<CollectionSewageSystem>(
            CollectionSewageSystemEndpointName,
            options =>
            {
                options.Property(nameof(CollectionSewageSystem.NetworkLength))
                    .BindTo(cs => cs.NetworkLength);
                options.Property(nameof(CollectionSewageSystem.Surface))
                    .BindTo(cs => cs.Surface);
                options.Property(nameof(CollectionSewageSystem.EquivalentInhabitants))
                    .BindTo(cs => cs.EquivalentInhabitants);
                options.Property("rawRain")
                    .BindToTimeSeries(cs => cs.GetRawRainTimeSeries());
            }).Configure(context);
        // Rain gauges publish a single property, a precipitation series, and no scalar values.
        new InfluxEntityApiConfigurator<RainGauge>(
            RainGaugesEndpointName,
            options =>
            {
                options.Property("precipitation")
                    .BindToTimeSeries(al => al.PrecipitationTimeSeries);
            }).Configure(context);
        new InfluxEntityApiConfigurator<LevelMeter>(
            LevelmetersEndpointName,
            options =>
            {
                // The Type member is published through
                // ConvertSensorWithLevelTypeToPublicationEnum. Flow meters below reuse the same
                // mapping, so a change to it affects both endpoints.
                options.Property("type")
                    .BindTo(al => al.Type)
                    .ReturnsEnum(ConvertSensorWithLevelTypeToPublicationEnum);
                options.Property("level")
                    .BindToTimeSeries(al => al.LevelTimeSeries);
                options.Property("model")
                    .BindToTimeSeries(al => al.ModelLevelTimeSeries);
            }).Configure(context);
        new InfluxEntityApiConfigurator<FlowMeter>(
            FlowmetersEndpointName,
            options =>
            {
                options.Property("type")
                    .BindTo(al => al.Type)
                    .ReturnsEnum(ConvertSensorWithLevelTypeToPublicationEnum);
                options.Property("flow")
                    .BindToTimeSeries(al => al.FlowTimeSeries);
                options.Property("level")
                    .BindToTimeSeries(al => al.LevelTimeSeries);
                // Flow meters publish "level" and "flow" plus the model series "modellevel" and
                // "modelflow", whereas level meters name their model series just "model".
                options.Property("modellevel")
                    .BindToTimeSeries(al => al.ModelLevelTimeSeries);
                options.Property("modelflow")
                    .BindToTimeSeries(al => al.ModelFlowTimeSeries);
            }).Configure(context);
        // Pumping stations are registered through the IPumpingStation interface, while most other
        // endpoints use a concrete class.
        new InfluxEntityApiConfigurator<IPumpingStation>(
            PumpingStationsEndpointName,
            options =>
            {
                options.Property("type")
                    .BindTo(al => al.Type)
                    .ReturnsEnum(ConvertPumpingStationTypeToPublicationEnum);
                options.Property("flow")
                    .BindToTimeSeries(al => al.FlowTimeSeries);
                options.Property("incommingflow")
                    .BindToTimeSeries(al => al.MeasuredIncommingFlowTimeSeries);
                // Each element of Pumps is published as a nested object carrying only href, id and
                // name. A pump's flow series is published on the Pumps endpoint registered next.
                options.Property("pumps")
                    .BindToCollection(fm => fm.Pumps)
                    .ForEachReturns(pump =>
                    {
                        // The href is built from the pump's Id with the target name "pumps". That
                        // literal is written out here, not taken from PumpsEndpointName, whose
                        // value is "Pumps".
                        pump.Property("href")
                            .EndpointLink(cz => cz.Id).To("pumps");
                        pump.Property("id")
                            .BindTo(wt => wt.Id);
                        pump.Property("name")
                            .BindTo(wt => wt.Name);
                    });
            }).Configure(context);
        new InfluxEntityApiConfigurator<Pump>(
            PumpsEndpointName,
            options =>
            {
                options.Property("flow")
                    .BindToTimeSeries(al => al.FlowTimeSeries);
            }).Configure(context);
        new InfluxEntityApiConfigurator<Gate>(
            GatesEndpointName,
            options =>
            {
                options.Property("flow")
                    .BindToTimeSeries(al => al.FlowTimeSeries);
                options.Property("percentposition")
                    .BindToTimeSeries(al => al.GatePercentPositionTimeSeries);
            }).Configure(context);
        new InfluxEntityApiConfigurator<Weir>(
            WeirsEndpointName,
            options =>
            {
                // Weir types use their own mapping with four labels, without the "NA" label that
                // the other two mappings register.
                options.Property("type")
                    .BindTo(al => al.Type)
                    .ReturnsEnum(ConvertWeirTypeToPublicationEnum);
                options.Property("flow")
                    .BindToTimeSeries(al => al.FlowTimeSeries);
                options.Property("overflow")
                    .BindToTimeSeries(al => al.OverflowTimeSeries);
            }).Configure(context);
        new InfluxEntityApiConfigurator<RetentionTank>(
            RetentionTanksEndpointName,
            options =>
            {
                options.Property("flow")
                    .BindToTimeSeries(al => al.FlowTimeSeries);
                options.Property("incommingflow")
                    .BindToTimeSeries(al => al.IncommingFlowTimeSeries);
                options.Property("storagepercentage")
                    .BindToTimeSeries(al => al.StoragePercentageTimeSeries);
            }).Configure(context);
        // Treatment plants publish six time series and one scalar, EquivalentInhabitants. Property
        // names here are camelCase literals, unlike the nameof-based names of the collection
        // systems.
        new InfluxEntityApiConfigurator<WasteWaterTreatmentPlant>(
            WwtpEndpointName,
            options =>
            {
                options.Property("availableCapacity")
                    .BindToTimeSeries(al => al.AvailableCapacityTimeSeries);
                options.Property("bypassFlow")
                    .BindToTimeSeries(al => al.BypassFlowTimeSeries);
                options.Property("externalInflows")
                    .BindToTimeSeries(al => al.ExternalInflowsTimeSeries);
                options.Property("incommingFlow")
                    .BindToTimeSeries(al => al.IncommingFlowTimeSeries);
                options.Property("treatedFlow")
                    .BindToTimeSeries(al => al.TreatedFlowTimeSeries);
                options.Property("upStreamOverflows")
                    .BindToTimeSeries(al => al.UpStreamOverflowsTimeSeries);
                options.Property("equivalentInhabitants")
                    .BindTo(al => al.EquivalentInhabitants);
            }).Configure(context);
    }

    /// <summary>
    /// Registers one published label per SensorWithLevelType value, each chosen by an equality
    /// predicate. For example, SensorWithLevelType.Storm satisfies only the third predicate and is
    /// published as "Storm". Labels are string literals, so renaming an enum member does not change
    /// its published label.
    /// </summary>
    private static void ConvertSensorWithLevelTypeToPublicationEnum(EnumDescriptionBuilder<SensorWithLevelType> type)
    {
        type.Enum("WasteWater").When(aggregationType => aggregationType == SensorWithLevelType.WasteWater);
        type.Enum("Combined").When(aggregationType => aggregationType == SensorWithLevelType.Combined);
        type.Enum("Storm").When(aggregationType => aggregationType == SensorWithLevelType.Storm);
        type.Enum("Ressource").When(aggregationType => aggregationType == SensorWithLevelType.Ressource);
        type.Enum("NA").When(aggregationType => aggregationType == SensorWithLevelType.NA);
    }

    /// <summary>
    /// Same pattern for WeirType: WeirType.Internal satisfies only the third predicate and is
    /// published as "Internal".
    /// </summary>
    private static void ConvertWeirTypeToPublicationEnum(EnumDescriptionBuilder<WeirType> type)
    {
        type.Enum("SewerNetwork").When(aggregationType => aggregationType == WeirType.SewerNetwork);
        type.Enum("WaterResource").When(aggregationType => aggregationType == WeirType.WaterResource);
        type.Enum("Internal").When(aggregationType => aggregationType == WeirType.Internal);
        type.Enum("Stormwater").When(aggregationType => aggregationType == WeirType.Stormwater);
    }
    /// <summary>
    /// Uses the same five labels as the sensor mapping but tests against PumpingStationType, so the
    /// two mappings have to be edited separately to stay in step.
    /// </summary>
    private static void ConvertPumpingStationTypeToPublicationEnum(EnumDescriptionBuilder<PumpingStationType> type)
    {
        type.Enum("WasteWater").When(aggregationType => aggregationType == PumpingStationType.WasteWater);
        type.Enum("Combined").When(aggregationType => aggregationType == PumpingStationType.Combined);
        type.Enum("Storm").When(aggregationType => aggregationType == PumpingStationType.Storm);
        type.Enum("Ressource").When(aggregationType => aggregationType == PumpingStationType.Ressource);
        type.Enum("NA").When(aggregationType => aggregationType == PumpingStationType.NA);
    }
}
