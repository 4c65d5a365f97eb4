/*
 * Sets up the dynamic reporting feature for the Influx entities in two independent steps, each a
 * static method that a host calls with its own configuration object.
 * AddDynamicReportEntityTypeFilters fills a DynamicReportFeatureOptions with the entity types that
 * reports can filter on, and with data source factories keyed by string names.
 * ConfigureDynamicReportEntities registers, through the features' entity options, the named
 * properties that report templates can read from each entity type, each computed by a lambda over
 * the entity. The two methods share no state, so the code imposes no order between them.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Core.Common.Reporting.DynamicReport;
using FendaVia.Em2s.Reporting;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Reporting;
using FendaVia.Influx.Reporting.DynamicReport;
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using static Lordetro.Em2s.Application.Entities.Em2sFeaturesExtensions;
using static Lordetro.Em2s.Application.Entities.Templating.Em2sFeaturesEntitiesTemplatingExtensions;
using static Lordetro.Em2s.Application.Reporting.Dynamic.Em2sFeaturesExtensions;

namespace FendaVia.Influx.Initialization;

/// <summary>
/// The attribute only tells coverage tools to skip this class; it has no effect on how the
/// registrations below run.
/// </summary>
[ExcludeFromCodeCoverage]
public static class DynamicReportInitialization
{
    /// <summary>
    /// Only makes calls on the given options and keeps nothing itself, so calling it twice on the
    /// same options repeats every registration, with a result that depends on the options type.
    /// </summary>
    public static void AddDynamicReportEntityTypeFilters(DynamicReportFeatureOptions options)
    {
        // One filter is added per entity type, given by the type argument; a type absent from this
        // list, such as Pump, gets no filter here even though it has template properties
        // configured below.
        options.AddEntityTypeFilter<GeographicArea>();
        options.AddEntityTypeFilter<CollectionSystem>();
        options.AddEntityTypeFilter<Catchment>();
        options.AddEntityTypeFilter<CollectionSewageSystem>();
        options.AddEntityTypeFilter<GenericArea>();
        options.AddEntityTypeFilter<Agitator>();
        options.AddEntityTypeFilter<DryCatchpitInlet>();
        options.AddEntityTypeFilter<SettlingCatchpitInlet>();
        options.AddEntityTypeFilter<Aerator>();
        options.AddEntityTypeFilter<RetentionTank>();
        options.AddEntityTypeFilter<StorageTank>();
        options.AddEntityTypeFilter<FlowMeter>();
        options.AddEntityTypeFilter<BarScreen>();
        options.AddEntityTypeFilter<Weir>();
        options.AddEntityTypeFilter<AgitatorGroup>();
        options.AddEntityTypeFilter<AeratorGroup>();
        options.AddEntityTypeFilter<WeirGroup>();
        options.AddEntityTypeFilter<PumpGroup>();
        options.AddEntityTypeFilter<EquipmentGroup>();
        options.AddEntityTypeFilter<LevelMeter>();
        options.AddEntityTypeFilter<RainGaugeWithIndex>();
        options.AddEntityTypeFilter<RainGaugeWithoutIndex>();
        options.AddEntityTypeFilter<Station>();
        options.AddEntityTypeFilter<MonitoringStation>();
        // PumpingStationOld and PumpingStation are registered as separate types, and both also get
        // the same Type template property further down.
        options.AddEntityTypeFilter<PumpingStationOld>();
        options.AddEntityTypeFilter<PumpingStation>();
        options.AddEntityTypeFilter<WasteWaterTreatmentPlant>();
        options.AddEntityTypeFilter<WeatherStation>();
        options.AddEntityTypeFilter<RectangularGate>();
        // The string is the only thing tying a name to a factory type here, so changing it changes
        // the name under which that factory is registered.
        options.RegisterDataSourceFactory<ForecastScalarTimeSeriesDynamicReportDataSourceFactory>("ForecastDataSource");
        options.RegisterDataSourceFactory<ScalarIndicatorDynamicReportDataSourceFactory>("ScalarIndicator");
        options.RegisterDataSourceFactory<InstantIndicatorDataSourceFactory>("InstantIndicator");
        options.RegisterDataSourceFactory<EventsDynamicReportDataSourceFactory>("Events");
        options.RegisterDataSourceFactory<RainEventsDynamicReportDataSourceFactory>("RainfallEvents");
        options.RegisterDataSourceFactory<SpatialTimeSeriesDynamicReportDataSourceFactory>("SpatialTimeSeries");
        options.RegisterDataSourceFactory<SpatialGeometryDynamicReportScalarTimeSeriesDataSourceFactory>("SpatialGeometryScalarTimeSeries");
        options.RegisterDataSourceFactory<SpatialGeometryDynamicReportInstantIndicatorDataSourceFactory>("SpatialGeometryInstantIndicator");
        // From here on, factory types already registered above are registered again under a second
        // key. For example, SpatialTimeSeriesDynamicReportDataSourceFactory sits under both
        // SpatialTimeSeries and SpatialTimeSeriesDataSourceBuilder, so removing either line leaves
        // the other key in place.
        options.RegisterDataSourceFactory<SpatialTimeSeriesDynamicReportDataSourceFactory>("SpatialTimeSeriesDataSourceBuilder");
        options.RegisterDataSourceFactory<SpatialGeometryDynamicReportScalarTimeSeriesDataSourceFactory>("SpatialGeometryScalarTimeSeriesDataSource");
        options.RegisterDataSourceFactory<SpatialGeometryDynamicReportInstantIndicatorDataSourceFactory>("SpatialGeometryInstantIndicatorDataSource");
        options.RegisterDataSourceFactory<RainEventsDynamicReportDataSourceFactory>("RainfallEventsDataSource");
        options.RegisterDataSourceFactory<ScalarIndicatorDynamicReportDataSourceFactory>("ScalarIndicatoDataSource");
    }

    /// <summary>
    /// Adds all templating configuration inside one Entities callback; each ConfigureTemplating
    /// call pairs a property name with a lambda that reads the value from an entity of that type.
    /// </summary>
    public static void ConfigureDynamicReportEntities(FendaVia.Em2s.Runtime.Em2sFeatures features)
    {
        features.Entities(options =>
        {
            options.ConfigureTemplating<StorageTank>(builder =>
            {
                builder.WithProperty("MaximumVolume", entity => entity.MaximumVolume);
            });

            options.ConfigureTemplating<CatchpitInlet>(builder =>
            {
                builder.WithProperty("Height", entity => entity.Height);
                builder.WithProperty("Length", entity => entity.Length);
                builder.WithProperty("Width", entity => entity.Width);
                builder.WithProperty("HeightBelowSensor", entity => entity.HeightBelowSensor);
                builder.WithProperty("OutflowDiameter", entity => entity.OutflowDiameter);
            });

            options.ConfigureTemplating<FlowMeter>(builder =>
            {
                // Type is turned into a display name by EnumHelper rather than handed to templates
                // as the raw enum value; the same mapping is used for Weir, LevelMeter and both
                // pumping station types.
                builder.WithProperty("Type", entity => EnumHelper.GetEnumLocalizableDisplayName(entity.Type));
            });

            options.ConfigureTemplating<Weir>(builder =>
            {
                builder.WithProperty("Type", entity => EnumHelper.GetEnumLocalizableDisplayName(entity.Type));
                builder.WithProperty("WeirElevation", entity => entity.WeirElevation);
            });

            options.ConfigureTemplating<LevelMeter>(builder =>
            {
                builder.WithProperty("Type", entity => EnumHelper.GetEnumLocalizableDisplayName(entity.Type));
            });

            options.ConfigureTemplating<PumpingStationOld>(builder =>
            {
                builder.WithProperty("Type", entity => EnumHelper.GetEnumLocalizableDisplayName(entity.Type));
            });

            options.ConfigureTemplating<PumpingStation>(builder =>
            {
                builder.WithProperty("Type", entity => EnumHelper.GetEnumLocalizableDisplayName(entity.Type));
            });

            options.ConfigureTemplating<Pump>(builder =>
            {
                builder.WithProperty("NominalFlow", entity => entity.NominalFlow);
            });

            options.ConfigureTemplating<WasteWaterTreatmentPlant>(builder =>
            {
                builder.WithProperty("EquivalentInhabitants", entity => entity.EquivalentInhabitants);
            });

            options.ConfigureTemplating<RectangularGate>(builder =>
            {
                builder.WithProperty("LowInvert", entity => entity.LowInvert);
                builder.WithProperty("OrificeHeight", entity => entity.OrificeHeight);
                builder.WithProperty("ZeroPercentOpenPosition", entity => entity.ZeroPercentOpenPosition);
                builder.WithProperty("HundredPercentOpenPosition", entity => entity.HundredPercentOpenPosition);
            });

            // Configured on CollectionSystemBase rather than on a concrete type; the first four
            // properties are read straight from the entity.
            options.ConfigureTemplating<CollectionSystemBase>(builder =>
            {
                builder.WithProperty("Surface", entity => entity.Surface);
                builder.WithProperty("EquivalentInhabitants", entity => entity.EquivalentInhabitants);
                builder.WithProperty("NetworkLength", entity => entity.NetworkLength);
                builder.WithProperty("TheoreticalRejectionPerCapita", entity => entity.TheoreticalRejectionPerCapita);
                // Reads from an attached SteadyFlowAreaProperties instead of from the entity
                // itself. When none is attached, the null-conditional yields null and the ?? turns
                // it into an empty string. Templates therefore always get text for this property,
                // unlike the others, which return the property's own value.
                builder.WithProperty("ImperviousSurface", entity =>
                    entity.GetAttachedProperty<SteadyFlowAreaProperties>()?.ImperviousSurface.ToString() ??
                    string.Empty);
            });
        });
    }
}
