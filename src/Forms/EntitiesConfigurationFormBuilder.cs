/*
 * Registers form metadata with an IFormMetadataService for the entity types edited in
 * configuration forms. For each type it calls ForType with an AllFieldsBehavior setting, then
 * chains Show, ShowReadOnly, ShowRequired, Hide and section calls that name the properties the
 * form handles. Configure is the only public entry point: it checks the service once, passes the
 * same instance to seven private helpers that each cover one family of types (settings, areas,
 * conditions, models, plant, rain, validators), and then registers a few core types itself. The
 * builder keeps no state of its own, so everything it produces lives in the service. Within each
 * chain, every BeginGroup, BeginComputedSeriesGroup, BeginModeledGroup or BeginFaultSectionGroup
 * is closed by EndGroup before the next section opens.
 */
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Entities.PerformanceIndicator;
using FendaVia.Influx.Entities.Rain;
using FendaVia.Influx.Entities.Validators;
using Lordetro.Em2s.Application.DataConnectors.Json;
using Lordetro.Em2s.Configuration.Services;
 
namespace FendaVia.Influx.Entities;

/// <summary>
/// Form builder used to set metadata for entities configuration.
/// </summary>
[ExcludeFromCodeCoverage]
public class EntitiesConfigurationFormBuilder : IFormMetadataBuilder
{
    /// <summary>
    /// Runs the seven helpers in a fixed order and then registers TimeSeriesGroup,
    /// ExtendedStaticParameters, StaticParameter, JsonDataConnector and VolumeThreshold directly.
    /// All registrations go into the service that is passed in, so a second service needs its own
    /// call to Configure.
    /// </summary>
    public void Configure(IFormMetadataService metadataService)
    {
        // This is the only null check. The private helpers dereference metadataService without
        // checking it, so they should be reached only through Configure.
        ValidationHelper.IsNotNull(metadataService);

        // The helpers read no fields of this class and depend only on the shared service, so
        // nothing in this class links their order. A new family of types can be added as one more
        // helper call here.
        this.ConfigureSettings(metadataService);
        this.ConfigureAreas(metadataService);
        this.ConfigureConditions(metadataService);
        this.ConfigureModels(metadataService);
        this.ConfigurePlant(metadataService);
        this.ConfigureRain(metadataService);
        this.ConfigureValidators(metadataService);

        //Influx core entities

        metadataService
            .ForType<TimeSeriesGroup>(AllFieldsBehavior.Explicit)
            .Show(e => e.TimeSeries);

        // Uses Implicit rather than Explicit, and marks only the Parameters collection as
        // read-only. How the individual entries are edited is decided by the registration of the
        // entries' own type, not here.
        metadataService
            .ForType<ExtendedStaticParameters>(AllFieldsBehavior.Implicit)
            .ShowReadOnlyCollection(x => x.Parameters);

        // Starts from Hide, so only the three listed fields appear. Name and Type are read-only,
        // which leaves Value as the only field a user can change. UseTableModeInArray is the same
        // call that ManualProjectEntityRainfallElement uses in ConfigureRain.
        metadataService
            .ForType<StaticParameter>(AllFieldsBehavior.Hide)
            .ShowReadOnly(x => x.Name)
            .ShowReadOnly(x => x.Type)
            .Show(x => x.Value)
            .UseTableModeInArray();

        // Only Scheduler is listed for the JSON connector. Any other field would need its own Show
        // call here.
        metadataService
            .ForType<JsonDataConnector>(AllFieldsBehavior.Explicit)
            .Show(e => e.Scheduler);

        // Lists the same Name, Level and Conditions trio as Threshold and FlowThreshold in
        // ConfigurePlant. This registration uses Explicit, while those two start from Hide.
        metadataService
        .ForType<VolumeThreshold>(AllFieldsBehavior.Explicit)
        .Show(e => e.Name)
        .Show(e => e.Level)
        .Show(e => e.Conditions);
    }

    /// <summary>
    /// Runs last among the helpers and covers the numeric condition type and the external-series
    /// threshold validator.
    /// </summary>
    private void ConfigureValidators(IFormMetadataService metadataService)
    {
        // Condition, Value and Tolerance are all listed, and nothing else from NumericCondition is
        // exposed.
        metadataService
            .ForType<NumericCondition>(AllFieldsBehavior.Explicit)
            .Show(e => e.Condition)
            .Show(e => e.Value)
            .Show(e => e.Tolerance);

        // Starts from Hide and lists only SumUp, so SumUp is the only field named for this
        // validator.
        metadataService
            .ForType<ExternalSeriesWithNumericThresholdValidator>(AllFieldsBehavior.Hide)
            .Show(e => e.SumUp);
    }

    /// <summary>
    /// Covers the area hierarchy and collection-system descriptors. It also registers
    /// ConfigurationConditionNotBetween, which ConfigureConditions registers with the same two
    /// fields.
    /// </summary>
    private void ConfigureAreas(IFormMetadataService metadataService)
    {
        // Children and ChildrenToIgnore are listed side by side with Assignation. Any new
        // hierarchy field must be added to this chain to appear.
        metadataService
            .ForType<Area>(AllFieldsBehavior.Explicit)
            .Show(e => e.Assignation)
            .Show(e => e.Children)
            .Show(e => e.ChildrenToIgnore);

        // Same Minimum and Maximum pair as in ConfigureConditions. If either list changes, keep
        // the two in step.
        metadataService
            .ForType<ConfigurationConditionNotBetween>(AllFieldsBehavior.Explicit)
            .Show(e => e.Minimum)
            .Show(e => e.Maximum);

        // Lists seven descriptive fields: population, identifiers, location, length, geometry,
        // surface and per-capita rejection. No time series are exposed for this type.
        metadataService
            .ForType<CollectionSystemBase>(AllFieldsBehavior.Explicit)
            .Show(e => e.EquivalentInhabitants)
            .Show(e => e.ExternalId)
            .Show(e => e.Location)
            .Show(e => e.NetworkLength)
            .Show(e => e.SerializedGeometry)
            .Show(e => e.Surface)
            .Show(e => e.TheoreticalRejectionPerCapita);
    }

    /// <summary>
    /// Runs first in Configure and registers display and tolerance settings that other types refer
    /// to by property.
    /// </summary>
    private void ConfigureSettings(IFormMetadataService metadataService)
    {
        // Only ScaleValues is exposed. LevelMeter, PiezoMeter, FlowMeter and StorageTank each show
        // a property whose name ends in ThresholdColorScale.
        metadataService
            .ForType<ThresholdColorScale>(AllFieldsBehavior.Explicit)
            .Show(e => e.ScaleValues);

        // The activation flag and the duration are listed together, so both settings appear on the
        // same form.
        metadataService
            .ForType<ContinuityThresholdsSettings>(AllFieldsBehavior.Explicit)
            .Show(e => e.ActivateContinuityThreshold)
            .Show(e => e.ContinuityThresholdDuration);
        
        // Exposes PositionTolerance next to DisableValidation for the gate coherence settings.
        metadataService
            .ForType<GateDataCoherenceInvalidationSettings>(AllFieldsBehavior.Explicit)
            .Show(e => e.PositionTolerance)
            .Show(e => e.DisableValidation);
    }

    /// <summary>
    /// Registers the two range conditions with identical Minimum and Maximum lists. The two types
    /// differ in name, not in their form fields.
    /// </summary>
    private void ConfigureConditions(IFormMetadataService metadataService)
    {
        // Minimum is listed before Maximum, matching the order used for the NotBetween type.
        metadataService
            .ForType<ConfigurationConditionBetween>(AllFieldsBehavior.Explicit)
            .Show(e => e.Minimum)
            .Show(e => e.Maximum);

        // Same field list as the Between registration above and as the copy in ConfigureAreas.
        metadataService
            .ForType<ConfigurationConditionNotBetween>(AllFieldsBehavior.Explicit)
            .Show(e => e.Minimum)
            .Show(e => e.Maximum);
    }

    /// <summary>
    /// The longest helper. It covers the computation models, their inputs and outputs, and the
    /// performance-indicator scheduler, and it makes heavy use of titled sections taken from
    /// EntitiesResources.
    /// </summary>
    private void ConfigureModels(IFormMetadataService metadataService)
    {
        // The scheduler, bounds, fallback and the two time series stay outside any section. The
        // coefficients, the rain threshold and the three inputs are placed in the Inputs section.
        metadataService
            .ForType<SteadyFlowModel>(AllFieldsBehavior.Explicit)
            .Show(e => e.InfluxScheduler)
            .Show(e => e.Bounds)
            .Show(e => e.Fallback)
            .Show(e => e.LastRainPeriodTimeSeries)
            .Show(e => e.OutputFlowTimeSeries)
            .BeginGroup(EntitiesResources.Inputs)
            .Show(e => e.InterceptCoeff)
            .Show(e => e.DryWeatherCoeff)
            .Show(e => e.DailyRainThreshold)
            .Show(e => e.RainInput)
            .Show(e => e.FlowInput)
            .Show(e => e.TemperatureInput)
            .EndGroup();

        // The computed series here use ShowReadOnly. Computed groups elsewhere, such as those for
        // ActiveEquipment or StorageTank, use plain Show, so read-only status must be stated per
        // field.
        metadataService
            .ForType<SteadyFlowDiagnosticModel>(AllFieldsBehavior.Explicit)
            .Show(p => p.AttenuationCoefficient)
            .Show(p => p.Enable)
            .Show(p => p.MaxHistory)
            .Show(p => p.Occurences)
            .Show(p => p.WeatherTypeTimeSeries)
            .Show(p => p.FlowTimeSeries)
            .Show(p => p.MaxAllowedGap)
            .Show(p => p.Flows)
            .Show(p => p.MinFlowWindow)
            .BeginComputedSeriesGroup()
            .ShowReadOnly(p => p.DryWeatherFlowTimeSeries)
            .ShowReadOnly(p => p.NightlyFlowTimeSeries)
            .ShowReadOnly(p => p.DryWeatherVolumeTimeSeries)
            .ShowReadOnly(p => p.SteadyVolumeTimeSeries)
            .ShowReadOnly(p => p.WasteWaterVolumeTimeSeries)
            .ShowReadOnly(p => p.RainVolumeTimeSeries)
            .EndGroup();

        // Uses Implicit but still lists the three separator and format fields explicitly. Those
        // are the fields guaranteed to be named in the form.
        metadataService
            .ForType<ExternalModelFileFormat>(AllFieldsBehavior.Implicit)
            .Show(e => e.DataSeparator)
            .Show(e => e.DecimalSeparator)
            .Show(e => e.DateTimeFormat);

        // Only InfluxScheduler is left outside a section. The rest is split into Execution
        // (command and timeout), Times (step, hindcast and forecast windows, retention) and
        // FilesManagement (format, inputs, outputs, hot-start files).
        metadataService
            .ForType<ExternalModel>(AllFieldsBehavior.Explicit)
            .Show(e => e.InfluxScheduler)
            .BeginGroup(EntitiesResources.Execution)
            .Show(e => e.CommandLine)
            .Show(e => e.CommandLineArguments)
            .Show(e => e.ExecutionTimeout)
            .Show(e => e.RunDescriptionFileName)
            .EndGroup()
            .BeginGroup(EntitiesResources.Times)
            .Show(e => e.TimeStep)
            .Show(e => e.Initialization)
            .Show(e => e.Hindcast)
            .Show(e => e.Forecast)
            .Show(e => e.SplitHindcastAndForecastRun)
            .Show(e => e.RunHistoryRetentionDays)
            .EndGroup()
            .BeginGroup(EntitiesResources.FilesManagement)
            .Show(e => e.ExternalModelFileFormat)
            .Show(e => e.Inputs)
            .Show(e => e.Outputs)
            .Show(e => e.HotStartupFiles)
            .EndGroup();

        // The durations and Enable stay at the top level, and the pumps and coefficients go under
        // Inputs. FlowProfileTimeSeries is the only field in the computed section.
        metadataService
        .ForType<PumpingFlowEstimationModel>(AllFieldsBehavior.Explicit)
        .Show(e => e.MaximumEmptyDuration)
        .Show(e => e.MinimumFillingDuration)
        .Show(e => e.Enable)
        .BeginGroup(EntitiesResources.Inputs)
        .Show(e => e.Pumps)
        .Show(e => e.PumpStoppingDelay)
        .Show(e => e.VolumeFluctuationInput)
        .Show(e => e.LoadLossCoefficients)
        .EndGroup()
        .BeginComputedSeriesGroup()
        .Show(e => e.FlowProfileTimeSeries)
        .EndGroup();

        // Every field sits in one of three sections, Inputs, Options and Outputs, so nothing
        // appears at the top level of this form.
        metadataService
            .ForType<ForecastAggregationModel>(AllFieldsBehavior.Explicit)
            .BeginGroup(EntitiesResources.Inputs)
            .Show(e => e.InputTimeSeries)
            .Show(e => e.AggregationFunction)
            .EndGroup()
            .BeginGroup(EntitiesResources.Options)
            .Show(e => e.FilterOnComputeWindow)
            .Show(e => e.StartPeriod)
            .Show(e => e.EndPeriod)
            .EndGroup()
            .BeginGroup(EntitiesResources.Outputs)
            .Show(e => e.OutputTimeSeries)
            .EndGroup();

        // Only DefaultValue and Conditions are exposed for the forecast condition model.
        metadataService
        .ForType<ForecastConditionModel>(AllFieldsBehavior.Explicit)
        .Show(e => e.DefaultValue)
        .Show(e => e.Conditions);

        // The scheduler and hindcast settings go under Schedule, and the history, periodicity and
        // validity settings go under Samples.
        metadataService
        .ForType<PerformanceIndicatorScheduler>(AllFieldsBehavior.Explicit)
        .BeginGroup(EntitiesResources.Schedule)
        .Show(e => e.InfluxScheduler)
        .Show(e => e.InitializationHindcast)
        .Show(e => e.HindcastOffset)
        .EndGroup()
        .BeginGroup(EntitiesResources.Samples)
        .Show(e => e.KeepRunHistory)
        .Show(e => e.SamplePeriodicity)
        .Show(e => e.ValidityThreshold)
        .EndGroup();

        // The input, group and weather-type fields come first. The three statistics vectors are
        // placed together in a Stats section.
        metadataService
            .ForType<PCAModel>(AllFieldsBehavior.Explicit)
            .Show(e => e.AggregatedInputs)
            .Show(e => e.Groups)
            .Show(e => e.WeatherTypeTimeSeries)
            .BeginGroup(EntitiesResources.Stats)
            .Show(e => e.CenteredVector)
            .Show(e => e.ScalingVector)
            .Show(e => e.SerializedEigenVector)
            .EndGroup();

        // The default-value section passes false as a second argument, as the two mixed-input
        // registrations below also do. Unlike those, it lists TimeSeries and InputDataType rather
        // than Inputs.
        metadataService
            .ForType<ModelScalarInput>(AllFieldsBehavior.Explicit)
            .Show(p => p.Aggregation)
            .Show(p => p.InterpolationType)
            .Show(p => p.TimeSeries)
            .Show(p => p.InputDataType)
            .BeginGroup(EntitiesResources.DefaultValue, false)
            .Show(p => p.UseDefaultvalue)
            .Show(p => p.DefaultValue)
            .Show(p => p.HoldTime)
            .EndGroup();

        // Same list as ModelMixedInputVector2D. It adds ReplaceGridNullValuesByDefaultValue to the
        // default-value section that ModelScalarInput lacks, so changes to one mixed input usually
        // belong in both.
        metadataService
            .ForType<ModelMixedInputDouble>(AllFieldsBehavior.Explicit)
                .Show(e => e.Inputs)
                .Show(e => e.Aggregation)
                .Show(e => e.InterpolationType)
                .BeginGroup(EntitiesResources.DefaultValue, false)
                .Show(e => e.UseDefaultvalue)
                .Show(e => e.DefaultValue)
                .Show(e => e.HoldTime)
                .Show(e => e.ReplaceGridNullValuesByDefaultValue)
            .EndGroup();

        // Same list as ModelMixedInputDouble, including the grid null-replacement flag in the
        // default-value section.
        metadataService
            .ForType<ModelMixedInputVector2D>(AllFieldsBehavior.Explicit)
                .Show(e => e.Inputs)
                .Show(e => e.Aggregation)
                .Show(e => e.InterpolationType)
                .BeginGroup(EntitiesResources.DefaultValue, false)
                .Show(e => e.UseDefaultvalue)
                .Show(e => e.DefaultValue)
                .Show(e => e.HoldTime)
                .Show(e => e.ReplaceGridNullValuesByDefaultValue)
            .EndGroup();

        // UseInvariantCulture is hidden explicitly even though the behavior is Explicit. This
        // makes its exclusion visible in the chain, as in ExternalModelOutput.
        metadataService
            .ForType<ExternalModelInput>(AllFieldsBehavior.Explicit)
            .Show(e => e.FileName)
            .Show(e => e.WriteValueAtExactBeginAndEndTime)
            .Hide(e => e.UseInvariantCulture);

        // Same UseInvariantCulture handling as ExternalModelInput. Unlike the input, it also lists
        // TimeSeries.
        metadataService
            .ForType<ExternalModelOutput>(AllFieldsBehavior.Explicit)
            .Show(e => e.TimeSeries)
            .Show(e => e.FileName)
            .Hide(e => e.UseInvariantCulture);

        // Duration, Ratio, gap, conditions and output series are all top-level fields. No sections
        // are used.
        metadataService
            .ForType<SteadyFlowInputParameter>(AllFieldsBehavior.Explicit)
            .Show(e => e.Duration)
            .Show(e => e.Ratio)
            .Show(e => e.MaxAllowedGap)
            .Show(e => e.Conditions)
            .Show(e => e.OutputTimeSeries);

        // Only the scheduler is exposed on this model.
        metadataService
            .ForType<GateDataCoherenceModel>(AllFieldsBehavior.Explicit)
            .Show(e => e.InfluxScheduler);
    }

    /// <summary>
    /// Registers every plant type, from single equipment to stations, meters, thresholds and
    /// catchpit inlets, plus the editable chart item. Several chains hide the flow and volume
    /// series that FlowAndVolumes shows and expose a single Flow-style field in their place.
    /// </summary>
    private void ConfigurePlant(IFormMetadataService metadataService)
    {
        //Influx.Entities.Plant

        metadataService
            .ForType<Equipment>(AllFieldsBehavior.Explicit)
            .Hide(e => e.DataExchangePattern)
            .Show(p => p.Location)
            .BeginFaultSectionGroup()
            .Show(p => p.FaultTimeSeries)
            .Show(p => p.CommunicationFailureTimeSeries)
            .EndGroup();

        // Adds OutOfOrderTimeSeries to a fault section and AvailabilityTimeSeries to a computed
        // section. Equipment uses the same fault-section call.
        metadataService
            .ForType<ActiveEquipment>(AllFieldsBehavior.Explicit)
            .BeginFaultSectionGroup()
            .Show(p => p.OutOfOrderTimeSeries)
            .EndGroup()
            .BeginComputedSeriesGroup()
            .Show(p => p.AvailabilityTimeSeries)
            .EndGroup();

        // Only RunTimeSeries is exposed here.
        metadataService
            .ForType<RunableEquipment>(AllFieldsBehavior.Explicit)
            .Show(p => p.RunTimeSeries);

        // The index series is an ordinary field, while PrecipitationTimeSeries sits in the
        // computed section. RainGaugeWithoutIndex shows the same precipitation series as a plain
        // field instead.
        metadataService
            .ForType<RainGaugeWithIndex>(AllFieldsBehavior.Explicit)
            .Show(p => p.PrecipitationIndexTimeSeries)
            .BeginComputedSeriesGroup()
            .Show(p => p.PrecipitationTimeSeries)
            .EndGroup();

        // Here PrecipitationTimeSeries is a plain field, because this gauge type has no index
        // series.
        metadataService
            .ForType<RainGaugeWithoutIndex>(AllFieldsBehavior.Explicit)
            .Show(p => p.PrecipitationTimeSeries);

        // Lists eight weather series with no sections: precipitation, temperature, wind speed and
        // direction, weather type, humidity, pressure and solar radiation.
        metadataService
            .ForType<WeatherStation>(AllFieldsBehavior.Explicit)
            .Show(p => p.PrecipitationTimeSeries)
            .Show(p => p.TemperatureTimeSeries)
            .Show(p => p.WindSpeedTimeSeries)
            .Show(p => p.WindDirectionTimeSeries)
            .Show(p => p.WeatherTypeTimeSeries)
            .Show(p => p.HumidityTimeSeries)
            .Show(p => p.BarometricPressureTimeSeries)
            .Show(p => p.SolarRadiationTimeSeries);

        // These three series names are the ones hidden by FlowMeter, PumpingStationOld,
        // PumpingStation and Weir, which show a Flow-style field instead.
        metadataService
            .ForType<FlowAndVolumes>(AllFieldsBehavior.Explicit)
            .Show(p => p.FlowTimeSeries)
            .Show(p => p.HourlyVolumeTimeSeries)
            .Show(p => p.DailyVolumeTimeSeries);

        // The Level and Height sections each list a series, a color scale and thresholds. The
        // modeled section holds referenced and embedded variants of both quantities.
        metadataService
            .ForType<LevelMeter>(AllFieldsBehavior.Explicit)
            .Show(p => p.Type)
            .Show(p => p.ZeroElevation)
            .BeginGroup(EntitiesResources.Level, false)
            .Show(p => p.LevelTimeSeries)
            .Show(p => p.LevelThresholdColorScale)
            .Show(p => p.LevelThresholds)
            .EndGroup()
            .BeginGroup(EntitiesResources.Height, false)
            .Show(p => p.HeightTimeSeries)
            .Show(p => p.HeightThresholdColorScale)
            .Show(p => p.HeightThresholds)
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ModelLevelReferencedTimeSeries)
            .Show(p => p.ModelLevelEmbeddedTimeSeries)
            .Show(p => p.ModelHeightReferencedTimeSeries)
            .Show(p => p.ModelHeightEmbeddedTimeSeries)
            .EndGroup();

        // Same chain as LevelMeter except that Type is not listed. Keep the two aligned when
        // adding level or height fields.
        metadataService
            .ForType<PiezoMeter>(AllFieldsBehavior.Explicit)
            .Show(p => p.ZeroElevation)
            .BeginGroup(EntitiesResources.Level, false)
            .Show(p => p.LevelTimeSeries)
            .Show(p => p.LevelThresholdColorScale)
            .Show(p => p.LevelThresholds)
            .EndGroup()
            .BeginGroup(EntitiesResources.Height, false)
            .Show(p => p.HeightTimeSeries)
            .Show(p => p.HeightThresholdColorScale)
            .Show(p => p.HeightThresholds)
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ModelLevelReferencedTimeSeries)
            .Show(p => p.ModelLevelEmbeddedTimeSeries)
            .Show(p => p.ModelHeightReferencedTimeSeries)
            .Show(p => p.ModelHeightEmbeddedTimeSeries)
            .EndGroup();

        // The Flow section shows Flow and hides the three FlowAndVolumes series. SpeedTimeSeries
        // sits outside any section, between the Level section and the modeled section.
        metadataService
            .ForType<FlowMeter>(AllFieldsBehavior.Explicit)
            .Show(p => p.Type)
            .Show(p => p.ZeroElevation)
            .BeginGroup(EntitiesResources.Flow, false)
            .Show(p => p.Flow)
            .Hide(p => p.FlowTimeSeries)
            .Hide(p => p.HourlyVolumeTimeSeries)
            .Hide(p => p.DailyVolumeTimeSeries)
            .Show(p => p.FlowThresholdColorScale)
            .Show(p => p.FlowThresholds)
            .Show(p => p.ModelFlowTimeSeries)
            .EndGroup()
            .BeginGroup(EntitiesResources.Height, false)
            .Show(p => p.HeightTimeSeries)
            .Show(p => p.HeightThresholdColorScale)
            .Show(p => p.HeightThresholds)
            .EndGroup()
            .BeginGroup(EntitiesResources.Level, false)
            .Show(p => p.LevelTimeSeries)
            .Show(p => p.LevelThresholdColorScale)
            .Show(p => p.LevelThresholds)
            .EndGroup()
            .Show(p => p.SpeedTimeSeries)
            .BeginModeledGroup()
            .Show(p => p.ModelFlowReferencedTimeSeries)
            .Show(p => p.ModelFlowEmbeddedTimeSeries)
            .Show(p => p.ModelHeightReferencedTimeSeries)
            .Show(p => p.ModelHeightEmbeddedTimeSeries)
            .Show(p => p.ModelLevelReferencedTimeSeries)
            .Show(p => p.ModelLevelEmbeddedTimeSeries)
            .Show(p => p.ModelSpeedTimeSeries)
            .EndGroup();

        // MeasureCollection and IndicatorTimeSeries are the only station-level fields. Each
        // measure's own fields come from the MonitoringStationMeasure registration.
        metadataService
            .ForType<MonitoringStation>(AllFieldsBehavior.Explicit)
            .Show(p => p.MeasureCollection)
            .Show(p => p.IndicatorTimeSeries);

        // The value series, thresholds and indicator are top-level fields, and ModelTimeSeries is
        // the only modeled entry.
        metadataService
            .ForType<MonitoringStationMeasure>(AllFieldsBehavior.Explicit)
            .Show(p => p.ValueTimeSeries)
            .Show(p => p.MeasureThresholds)
            .Show(p => p.IndicatorTimeSeries)
            .BeginModeledGroup()
            .Show(p => p.ModelTimeSeries)
            .EndGroup();

        // MaximumVolume is a top-level field. Volume data goes in the Volumes section, two model
        // volumes and the model percentage go in the modeled section, and the measured storage
        // percentage goes in the computed section.
        metadataService
            .ForType<StorageTank>(AllFieldsBehavior.Explicit)
            .Show(p => p.MaximumVolume)
            .BeginGroup(EntitiesResources.Volumes, false)
            .Show(p => p.VolumeTimeSeries)
            .Show(p => p.VolumeThresholdColorScale)
            .Show(p => p.VolumeThresholds)
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ModelVolumeReferencedTimeSeries)
            .Show(p => p.ModelVolumeEmbeddedTimeSeries)
            .Show(p => p.ModelStoragePercentageTimeSeries)
            .EndGroup()
            .BeginComputedSeriesGroup()
            .Show(p => p.StoragePercentageTimeSeries)
            .EndGroup();

        // The fixed-speed pump exposes only NominalFlow.
        metadataService
            .ForType<FixedSpeedPump>(AllFieldsBehavior.Explicit)
            .Show(p => p.NominalFlow);

        // The variable-speed pump exposes only RotationSpeedTimeSeries.
        metadataService
            .ForType<VariableSpeedPump>(AllFieldsBehavior.Explicit)
            .Show(p => p.RotationSpeedTimeSeries);

        // TotalCapacity is listed with OverrideTotalCapacity, as on PumpingStation. The run,
        // capacity and flow series go in the computed section, and ModelFlowTimeSeries goes in the
        // modeled section.
        metadataService
            .ForType<PumpGroup>(AllFieldsBehavior.Explicit)
            .Show(p => p.TotalCapacity)
            .Show(p => p.OverrideTotalCapacity)
            .Show(p => p.PumpGroupPumps)
            .Show(p => p.FlowTimeSeries)
            .Show(p => p.LevelMeters)
            .Show(p => p.Location)
            .Show(p => p.DownstreamLevelTimeSeries)
            .Show(p => p.UpstreamLevelTimeSeries)
            .BeginComputedSeriesGroup()
            .Show(p => p.FlowTimeSeries)
            .Show(p => p.RunTimeSeries)
            .Show(p => p.UnavailableCapacityTimeSeries)
            .Show(p => p.UsedCapacityTimeSeries)
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ModelFlowTimeSeries)
            .EndGroup();

        // Invert, orifice height, direction and the 0% and 100% positions are listed next to the
        // position and limit-switch series and two backup and prolongation settings. The percent
        // position appears both as an optional input and, in the computed section, as
        // ComputedGatePercentPositionTimeSeries.
        metadataService
            .ForType<Gate>(AllFieldsBehavior.Explicit)
            .Show(p => p.LowInvert)
            .Show(p => p.OrificeHeight)
            .Show(p => p.OpeningDirection)
            .Show(e => e.ZeroPercentOpenPosition)
            .Show(e => e.HundredPercentOpenPosition)
            .Show(e => e.OptionalGatePercentPositionTimeSeries)
            .Show(e => e.GatePositionTimeSeries)
            .Show(e => e.ClosedLimitSwitchTimeSeries)
            .Show(e => e.OpenedLimitSwitchTimeSeries)
            .Show(e => e.FlowTimeSeries)
            .Show(e => e.BackupPositions)
            .Show(e => e.DownstreamHeightTimeSeries)
            .Show(e => e.UpstreamHeightTimeSeries)
            .Show(e => e.ProlongationPeriod)
            .Show(e => e.ModelProlongationPeriod)
            .BeginModeledGroup()
            .Show(p => p.ModeledFlowTimeSeries)
            .Show(p => p.ModeledGatePositionTimeSeries)
            .Show(p => p.ModeledOpeningPercentageTimeSeries)
            .Show(p => p.ModeledUpstreamHeightTimeSeries)
            .Show(p => p.ModeledDownstreamHeightTimeSeries)
            .EndGroup()
            .BeginComputedSeriesGroup()
            .Show(e => e.ComputedGatePercentPositionTimeSeries)
            .EndGroup();

        // Location and Gates are ordinary fields, and the group's percent-position series sits in
        // the computed section.
        metadataService
            .ForType<GateGroup>(AllFieldsBehavior.Explicit)
            .Show(e => e.Location)
            .Show(e => e.Gates)
            .BeginComputedSeriesGroup()
            .Show(e => e.GatePercentPositionTimeSeries)
            .EndGroup();

        // Pump lists only FlowTimeSeries, and it is placed in the computed section.
        metadataService
            .ForType<Pump>(AllFieldsBehavior.Explicit)
            .BeginComputedSeriesGroup()
            .Show(e => e.FlowTimeSeries)
            .EndGroup();

        // Only RunTimeSeries is exposed for the equipment group.
        metadataService
            .ForType<RunableEquipmentGroup>(AllFieldsBehavior.Explicit)
            .Show(e => e.RunTimeSeries);

        // Only Location is exposed for aerator groups.
        metadataService
            .ForType<AeratorGroup>(AllFieldsBehavior.Explicit)
            .Show(e => e.Location);

        // Only Location is exposed for agitator groups, the same as for AeratorGroup.
        metadataService
            .ForType<AgitatorGroup>(AllFieldsBehavior.Explicit)
            .Show(e => e.Location);

        // Location is top-level. Communication failure and major-fault series go into a fault
        // section, the same kind of section used by Equipment.
        metadataService
            .ForType<Station>(AllFieldsBehavior.Explicit)
            .Show(p => p.Location)
            .BeginFaultSectionGroup()
            .Show(p => p.CommunicationFailureTimeSeries)
            .Show(p => p.HasMajorFaultsTimeSeries)
            .EndGroup();

        // Shows the measured incoming and outgoing flows and hides their three underlying series
        // each, just as the station's own FlowTimeSeries trio is hidden. TheoricalFlow and
        // EstimatedFlow are read-only in the computed section.
        metadataService
            .ForType<PumpingStationOld>(AllFieldsBehavior.Explicit)
            .Show(p => p.Type)
            .Show(p => p.ReferenceFlow)
            .Hide(p => p.FlowTimeSeries)
            .Hide(p => p.HourlyVolumeTimeSeries)
            .Hide(p => p.DailyVolumeTimeSeries)
            .BeginGroup(EntitiesResources.MeasuredFlows)
            .Show(p => p.MeasuredIncommingFlow)
            .Hide(p => p.MeasuredIncommingFlowTimeSeries)
            .Hide(p => p.MeasuredIncommingHourlyVolumeTimeSeries)
            .Hide(p => p.MeasuredIncommingDailyVolumeTimeSeries)
            .Show(p => p.MeasuredOutcomingFlow)
            .Hide(p => p.MeasuredOutcomingFlowTimeSeries)
            .Hide(p => p.MeasuredOutcomingHourlyVolumeTimeSeries)
            .Hide(p => p.MeasuredOutcomingDailyVolumeTimeSeries)
            .EndGroup()
            .BeginGroup(EntitiesResources.ExternalFlowAndVolumes)
            .Show(p => p.ExternalFlowAndVolumes)
            .EndGroup()
            .BeginGroup(EntitiesResources.LevelsTimeSeries)
            .Show(p => p.HighLevelTimeSeries)
            .Show(p => p.LowLevelTimeSeries)
            .Show(p => p.WetWellLevelTimeSeries)
            .EndGroup()
            .BeginComputedSeriesGroup()
            .ShowReadOnly(p => p.TheoricalFlow)
            .ShowReadOnly(p => p.EstimatedFlow)
            .EndGroup();

        // Extends the PumpingStationOld chain with Location, capacity fields, upstream and
        // downstream levels, LevelMeters, capacity series and a modeled section. It also hides
        // RunTimeSeries.
        metadataService
            .ForType<PumpingStation>(AllFieldsBehavior.Explicit)
            .Hide(p => p.RunTimeSeries)
            .Show(p => p.Location)
            .Show(p => p.Type)
            .Show(p => p.ReferenceFlow)
            .Hide(p => p.FlowTimeSeries)
            .Hide(p => p.HourlyVolumeTimeSeries)
            .Hide(p => p.DailyVolumeTimeSeries)
            .Show(p => p.TotalCapacity)
            .Show(p => p.OverrideTotalCapacity)
            .BeginGroup(EntitiesResources.MeasuredFlows)
            .Show(p => p.MeasuredIncommingFlow)
            .Hide(p => p.MeasuredIncommingFlowTimeSeries)
            .Hide(p => p.MeasuredIncommingHourlyVolumeTimeSeries)
            .Hide(p => p.MeasuredIncommingDailyVolumeTimeSeries)
            .Show(p => p.MeasuredOutcomingFlow)
            .Hide(p => p.MeasuredOutcomingFlowTimeSeries)
            .Hide(p => p.MeasuredOutcomingHourlyVolumeTimeSeries)
            .Hide(p => p.MeasuredOutcomingDailyVolumeTimeSeries)
            .EndGroup()
            .BeginGroup(EntitiesResources.ExternalFlowAndVolumes)
            .Show(p => p.ExternalFlowAndVolumes)
            .EndGroup()
            .BeginGroup(EntitiesResources.LevelsTimeSeries)
            .Show(p => p.HighLevelTimeSeries)
            .Show(p => p.LowLevelTimeSeries)
            .Show(p => p.WetWellLevelTimeSeries)
            .Show(p => p.DownstreamLevelTimeSeries)
            .Show(p => p.UpstreamLevelTimeSeries)
            .Show(p => p.LevelMeters)
            .EndGroup()
            .BeginComputedSeriesGroup()
            .ShowReadOnly(p => p.TheoricalFlow) // output
            .ShowReadOnly(p => p.EstimatedFlow) // output
            .Show(p => p.UnavailableCapacityTimeSeries) // output
            .Show(p => p.UsedCapacityTimeSeries) // output
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ReferencedModelFlowTimeSeries) // output
            .Show(p => p.ModelFlowTimeSeries)
            .Show(p => p.ModeledUpstreamLevelTimeSeries)
            .Show(p => p.ModeledDownstreamLevelTimeSeries)
            .EndGroup();

        // The inflow, bypass, outflow, external-inflow and upstream-overflow fields are listed at
        // the top level. Series with matching names are placed in the computed section, and model
        // overflow and incoming flow go in the modeled section.
        metadataService
            .ForType<WasteWaterTreatmentPlant>(AllFieldsBehavior.Explicit)
            .Show(p => p.Location)
            .Show(p => p.EquivalentInhabitants)
            .Show(p => p.Inflows)
            .Show(p => p.ByPasses)
            .Show(p => p.Outflows)
            .Show(p => p.ExternalInflows)
            .Show(p => p.UpStreamOverflows)
            .Show(p => p.AvailableCapacityTimeSeries) // output
            .Show(p => p.Thresholds)
            .BeginComputedSeriesGroup()
            .Show(p => p.IncommingFlowTimeSeries)
            .Show(p => p.BypassFlowTimeSeries)
            .Show(p => p.TreatedFlowTimeSeries)
            .Show(p => p.ExternalInflowsTimeSeries)
            .Show(p => p.UpStreamOverflowsTimeSeries)
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ModeledUpStreamOverflowsTimeSeries)
            .Show(p => p.ModeledIncomingFlowsTimeSeries) // output
            .EndGroup();

        // Exposes the ground display flag, level meters, link names and the model reference.
        metadataService
            .ForType<Sewer>(AllFieldsBehavior.Explicit)
            .Show(e => e.DisplayGround)
            .Show(e => e.LevelMeters)
            .Show(e => e.LinkNames)
            .Show(e => e.Model);

        // Location and OverflowTimeSeries are the only fields listed for this type.
        metadataService
            .ForType<SewerOverflowBase>(AllFieldsBehavior.Explicit)
            .Show(e => e.Location)
            .Show(e => e.OverflowTimeSeries);

        // The Series section shows Flow and hides the three FlowAndVolumes series, just as
        // FlowMeter does. Network and river levels go under LevelsTimeSeries.
        metadataService
            .ForType<Weir>(AllFieldsBehavior.Explicit)
            .Show(e => e.Location)
            .Show(p => p.Type)
            .Show(p => p.IncludeInOverflowCalculation)
            .Show(p => p.WeirElevation)
            .BeginGroup(EntitiesResources.Series, false)
            .Show(e => e.OverflowTimeSeries)
            .Show(p => p.Flow)
            .Hide(p => p.FlowTimeSeries)
            .Hide(p => p.HourlyVolumeTimeSeries)
            .Hide(p => p.DailyVolumeTimeSeries)
            .Show(p => p.IntrusionStateTimeSeries)
            .EndGroup()
            .BeginGroup(EntitiesResources.LevelsTimeSeries)
            .Show(p => p.NetworkLevelMeasurementTimeSeries)
            .Show(p => p.RiverLevelMeasurementTimeSeries)
            .EndGroup()
            .BeginModeledGroup()
            .Show(p => p.ModelFlowEmbeddedTimeSeries)
            .Show(p => p.ModelFlow)
            .Show(p => p.ModelOverFlowStateTimeSeries)
            .EndGroup();

        // Location and Weirs are placed in a WeirGroup section, and the group's OverflowTimeSeries
        // goes in the computed section.
        metadataService
            .ForType<WeirGroup>(AllFieldsBehavior.Explicit)
            .BeginGroup(EntitiesResources.WeirGroup)
            .Show(e => e.Location)
            .Show(e => e.Weirs)
            .EndGroup()
            .BeginComputedSeriesGroup()
            .Show(e => e.OverflowTimeSeries)
            .EndGroup();

        // The measured and modeled spillover series are both top-level fields, with no modeled
        // section.
        metadataService
            .ForType<Spillover>(AllFieldsBehavior.Explicit)
            .Show(e => e.Location)
            .Show(e => e.SpilloverTimeSeries)
            .Show(e => e.ModelSpilloverTimeSeries);

        // Adds a color-scale id, an event flag and an annotation flag to the Name, Level and
        // Conditions trio.
        metadataService
            .ForType<SensorThreshold>(AllFieldsBehavior.Explicit)
            .Show(e => e.Name)
            .Show(e => e.Level)
            .Show(e => e.Conditions)
            .Show(e => e.ThresholdScaleColorId)
            .Show(e => e.GenerateEvent)
            .Show(e => e.DisplayNameAsAnnotation);

        // Adds GenerateEvent and QuantificationMethod to the trio, but not the color-scale or
        // annotation fields of SensorThreshold.
        metadataService
            .ForType<MeasureThreshold>(AllFieldsBehavior.Explicit)
            .Show(e => e.Name)
            .Show(e => e.Level)
            .Show(e => e.GenerateEvent)
            .Show(e => e.Conditions)
            .Show(e => e.QuantificationMethod);

        // Name is top-level, and the spatial data series has its own section.
        metadataService
        .ForType<PluviometerSetting>(AllFieldsBehavior.Explicit)
        .Show(e => e.Name)
        .BeginGroup(EntitiesResources.SpatialDataTimeSeries)
        .Show(e => e.SpatialDataTimeSeries)
        .EndGroup();

        // Starts from Hide, so only the three listed fields appear.
        metadataService
        .ForType<Threshold>(AllFieldsBehavior.Hide)
        .Show(e => e.Name)
        .Show(e => e.Level)
        .Show(e => e.Conditions);

        // Same Hide-based trio as Threshold.
        metadataService
            .ForType<FlowThreshold>(AllFieldsBehavior.Hide)
            .Show(e => e.Name)
            .Show(e => e.Level)
            .Show(e => e.Conditions);

        // Seven fields are listed with no sections: flow, pumped and incoming series, storage
        // percentage, thresholds, volume and maximum volume.
        metadataService
        .ForType<RetentionTank>(AllFieldsBehavior.Explicit)
        .Show(e => e.FlowTimeSeries)
        .Show(e => e.IncommingFlowTimeSeries)
        .Show(e => e.PumpedFlowTimeSeries)
        .Show(e => e.StoragePercentageTimeSeries)
        .Show(e => e.VolumeThresholds)
        .Show(e => e.VolumeTimeSeries)
        .Show(e => e.MaximumVolume);

        // Only the MeasuringStations field is exposed for this layer.
        metadataService
        .ForType<MeasuringStationLabelLayer>(AllFieldsBehavior.Explicit)
        .Show(p => p.MeasuringStations);

        //Influx editable Charts

        metadataService
        .ForType<DataEditFormTimeSeriesItem>(AllFieldsBehavior.Explicit)
        .ShowRequired(p => p.TimeSeries)
        .Show(p => p.ConditionalTimeSeries)
        .Show(p => p.Name)
        .Show(p => p.Description)
        .Show(p => p.Type);

        // The type name is qualified because, inside namespace FendaVia.Influx.Entities, the bare
        // name CatchpitInlet resolves to the child namespace before the using directive is
        // considered.
        metadataService
        .ForType<CatchpitInlet.CatchpitInlet>(AllFieldsBehavior.Explicit)
        .Show(p => p.Location)
        .BeginGroup(EntitiesResources.Characteristics, false)
        .Show(p => p.Height)
        .Show(p => p.Width)
        .Show(p => p.Length)
        .Show(p => p.HeightBelowSensor)
        .Show(p => p.OutflowDiameter)
        .EndGroup();

        // Only the data series section is registered here: two clogging percentages and the
        // battery level.
        metadataService
        .ForType<DryCatchpitInlet>(AllFieldsBehavior.Explicit)
        .BeginGroup(EntitiesResources.DataSeries, false)
        .Show(p => p.CloggingExitPercentageTimeSeries)
        .Show(p => p.TotalCloggingHeightPercentageTimeSeries)
        .Show(p => p.BatteryLevelPercentageTimeSeries)
        .EndGroup();

        // Same layout as DryCatchpitInlet, but with low- and high-sensor clogging percentages.
        metadataService
        .ForType<SettlingCatchpitInlet>(AllFieldsBehavior.Explicit)
        .BeginGroup(EntitiesResources.DataSeries, false)
        .Show(p => p.CloggingLowSensorPercentageTimeSeries)
        .Show(p => p.CloggingHighSensorPercentageTimeSeries)
        .Show(p => p.BatteryLevelPercentageTimeSeries)
        .EndGroup();
    }

    /// <summary>
    /// Registers the manual rainfall hierarchy and the rainfall condition.
    /// </summary>
    private void ConfigureRain(IFormMetadataService metadataService)
    {
        // Exposes only the link to the manual rainfall. That rainfall's fields come from the next
        // registration.
        metadataService
        .ForType<RainProject>(AllFieldsBehavior.Explicit)
        .Show(e => e.ManualProjectEntityRainfall);

        // Exposes only the element list. Each element's form is set by the registration below.
        metadataService
        .ForType<ManualProjectEntityRainfall>(AllFieldsBehavior.Explicit)
        .Show(e => e.ManualProjectEntityRainfallElements);

        // Each element is a duration in minutes paired with a value in millimetres per hour, and
        // uses the same table mode as StaticParameter.
        metadataService
        .ForType<ManualProjectEntityRainfallElement>(AllFieldsBehavior.Explicit)
        .Show(e => e.DurationMinutes)
        .Show(e => e.ValueMillimetersPerHour)
        .UseTableModeInArray();

        // ScalarTimeSeries is one of the two ShowRequired fields in the file, the other being
        // DataEditFormTimeSeriesItem.TimeSeries. Value is an ordinary field.
        metadataService
        .ForType<RainfallCondition>(AllFieldsBehavior.Explicit)
        .ShowRequired(e => e.ScalarTimeSeries)
        .Show(e => e.Value);
    }
}
