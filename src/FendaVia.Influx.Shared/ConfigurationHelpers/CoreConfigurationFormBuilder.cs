/*
 * Registers form metadata for the Influx connector, scheduling, indicator, spatial, settings,
 * alert, import, publication and purge types with an IFormMetadataService. Configure is the only
 * public method. It calls ValidationHelper.IsNotNull on the service first, then runs six private
 * sections in a fixed order. Each section is made of fluent ForType<T>() chains that mark
 * properties as shown, hidden, read-only or required, and place them in titled groups, an advanced
 * section or computed-series groups. The class holds no state, so every effect lands in the
 * service passed in. The one conditional step handles GuiSettings: its form is built only when the
 * service holds no metadata for that type yet.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Connectors.Em2sWebApi;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.Core.Scheduling;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.Net;
using FendaVia.Em2s.Reporting;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Services;
using Lordetro.Em2s.Application.Configuration;
using Lordetro.Em2s.Application.Configuration.Services;
using Lordetro.Em2s.Configuration.Services;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.PerformanceIndicator;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// The class has no fields, so one instance can run Configure any number of times and carries
    /// nothing between calls. The attribute keeps the class out of code-coverage measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]

    public class CoreConfigurationFormBuilder : IFormMetadataBuilder
    {
        /// <summary>
        /// Configures metadata for core influx entities.
        /// </summary>
        /// <param name="metadataService">The form metadata service.</param>
        /// <remarks>This method only serves as the main entry point for specific configuration sections.</remarks>
        public void Configure(IFormMetadataService metadataService)
        {
            // This check runs before any section, so no ForType chain below starts before the
            // argument has gone through ValidationHelper.IsNotNull.
            ValidationHelper.IsNotNull(metadataService);

            // The six sections are split by subject only. Across the whole class each type is
            // passed to ForType exactly once, so no type is configured by two of these calls.
            ConfigureCore(metadataService);
            ConfigureHierarchies(metadataService);
            ConfigureAlerts(metadataService);
            ConfigureDataImport(metadataService);
            ConfigurePublication(metadataService);
            ConfigurePurge(metadataService);
        }

        /// <summary>
        /// Each statement here is one independent fluent chain that starts at ForType and ends at
        /// its semicolon. A chain can be edited or moved without touching the others.
        /// </summary>
        private void ConfigureCore(IFormMetadataService metadataService)
        {
            // The Web API connector shows the generic Scheduler. InfluxDataConnector, further
            // down, hides Scheduler and shows InfluxScheduler in its place.
            metadataService
                .ForType<Em2sWebApiDataConnector>()
                .Show(e => e.BaseAddress)
                .Show(e => e.FirstAcquisitionStrategy)
                .Show(e => e.Scheduler)
                .Show(e => e.SystemTimeZone)
                .Show(e => e.TimeOffset)
                .Show(e => e.WarningPeriodMissingData);

            // Only IsCodedComputeMethod is named for ScalarTimeSeries, and it is hidden. No other
            // property of this type is named anywhere in the class.
            metadataService
                .ForType<ScalarTimeSeries>()
                .Hide(e => e.IsCodedComputeMethod);

            // The two attached collections are shown read-only between BeginAdvancedSection and
            // EndAdvancedSection on the same chain. Every Begin call in this file is closed by an
            // End call within its own chain.
            metadataService
                .ForType<InfluxEntity>()
                .BeginAdvancedSection()
                    .ShowReadOnlyCollection(p => p.AttachedProperties)
                    .ShowReadOnlyCollection(p => p.AttachedSettings)
                .EndAdvancedSection();

            // TimeSeries is the only editable property here. Tag is read-only, and OwnerEntity is
            // read-only inside the AdvancedProperties group. AttachedEntityMapping, next, has the
            // same layout but without TimeSeries.
            metadataService
                .ForType<AttachedScalarTimeSeriesMapping>()
                .Show(p => p.TimeSeries)
                .ShowReadOnly(p => p.Tag)
                .BeginGroup(EntitiesResources.AdvancedProperties)
                    .ShowReadOnly(p => p.OwnerEntity)
                .EndGroup()
                ;

            metadataService
                .ForType<AttachedEntityMapping>()
                .ShowReadOnly(p => p.Tag)
                .BeginGroup(EntitiesResources.AdvancedProperties)
                    .ShowReadOnly(p => p.OwnerEntity)
                .EndGroup()
                ;

            // This type is rendered as a drop-down list. Of the ten properties named,
            // DisplayConfiguration and ValueNames stay editable. Name, Description, Mnemonic and
            // Unit are read-only, and Parent, Type, DisplayedSymbol and Symbol are hidden.
            metadataService
                .ForType<StandardQuantity>()
                .AsDropDownList()
                .ShowReadOnly(p => p.Name)
                .ShowReadOnly(p => p.Description)
                .ShowReadOnly(p => p.Mnemonic)
                .Hide(p => p.Parent)
                .Hide(p => p.Type)
                .Show(p => p.DisplayConfiguration)
                .Hide(p => p.DisplayedSymbol)
                .Hide(p => p.Symbol)
                .ShowReadOnly(p => p.Unit)
                .Show(p => p.ValueNames);

            // ColorScale is also a drop-down list with Parent hidden, as on StandardQuantity. Its
            // identifier and values stay editable.
            metadataService.ForType<ColorScale>()
                .AsDropDownList()
                .Hide(p => p.Parent)
                .Show(p => p.ColorIdentifier)
                .Show(p => p.Values);

            // ExecutionFaultTimeSeries and PerformanceTimeSeries go into a computed-series group
            // here and on InfluxEntityTask. BeginComputedSeriesGroup takes no title and is closed
            // by the plain EndGroup.
            metadataService
                .ForType<InfluxDataConnector>()
                .Hide(e => e.Scheduler)
                .Show(e => e.InfluxScheduler)
                .Show(e => e.FirstAcquisitionStrategy)
                .BeginComputedSeriesGroup()
                    .Show(e => e.ExecutionFaultTimeSeries)
                    .Show(e => e.PerformanceTimeSeries)
                .EndGroup()
                ;

            // This is the same computed-series pair as on InfluxDataConnector, with no other
            // property named for the task type.
            metadataService
                .ForType<InfluxEntityTask>()
                .BeginComputedSeriesGroup()
                    .Show(e => e.ExecutionFaultTimeSeries)
                    .Show(e => e.PerformanceTimeSeries)
                .EndGroup()
                ;

            // InfluxScheduler is shown here under the same property name used on
            // InfluxDataConnector, WeatherContext, the publication types and PurgeStrategy.
            metadataService
                .ForType<SequentialScheduler>()
                .Show(e => e.InfluxScheduler)
                .Show(e => e.RunImmediatelyAfterStartup)
                .Show(e => e.TimeSeriesTrigger)
                .Show(e => e.Tasks)
                .Show(e => e.ContinueExecutionOnErrors);

            // The scheduler configuration shows Enable before Period.
            // TimeSeriesTriggerConfiguration and RainSetting below also put Enable first.
            metadataService
                .ForType<InfluxSchedulerConfiguration>()
                .Show(e => e.Enable)
                .Show(e => e.Period);

            metadataService
                .ForType<TimeSeriesTriggerConfiguration>()
                .Show(e => e.Enable)
                .Show(e => e.Delaying)
                .Show(e => e.TimeSeries);

            // DataEditForm exposes only the type-column flag and the Groups collection.
            metadataService
                .ForType<DataEditForm>()
                .Show(e => e.IsTypeColumnHidden)
                .Show(e => e.Groups);

            // The threshold shows ComputePeriod, DefaultValue and Conditions.
            // ForecastConditionThresholdInput, next, lists its ten properties in this order:
            // series, filter bounds, aggregation settings, condition and threshold value, minimal
            // holding duration, output value.
            metadataService
                .ForType<ForecastConditionThreshold>()
                .Show(e => e.ComputePeriod)
                .Show(e => e.DefaultValue)
                .Show(e => e.Conditions);

            // AggregationUseMovingWindow comes before AggregationPeriod.
            // WeatherContextDetectionRule uses the same flag-then-value order for its moving
            // window.
            metadataService
                .ForType<ForecastConditionThresholdInput>()
                .Show(e => e.TimeSeries)
                .Show(e => e.FilterFrom)
                .Show(e => e.FilterTo)
                .Show(e => e.AggregationUseMovingWindow)
                .Show(e => e.AggregationPeriod)
                .Show(e => e.AggregationFunction)
                .Show(e => e.Condition)
                .Show(e => e.ThresholdValue)
                .Show(e => e.MinimalHoldingDuration)
                .Show(e => e.OutputValue);

            // The two grid chains differ only in their last two properties. The irregular grid
            // shows the plural HorizontalIncrements and VerticalIncrements; the regular grid shows
            // HorizontalIncrement and VerticalIncrement. Keep the two chains in step when editing
            // the shared properties.
            metadataService
                .ForType<RectangularIrregularySpacedSpatialGrid>()
                .BeginGroup(EntitiesResources.Grid)
                    .Show(e => e.Projection)
                    .Show(e => e.Columns)
                    .Show(e => e.Rows)
                    .Show(e => e.AngleDegrees)
                    .Show(e => e.HorizontalFirstPoint)
                    .Show(e => e.VerticalFirstPoint)
                    .Show(e => e.HorizontalIncrements)
                    .Show(e => e.VerticalIncrements)
                .EndGroup()
                    ;

            // All eight regular-grid properties sit inside the single Grid group, just as in the
            // irregular grid above.
            metadataService
                .ForType<RectangularRegularySpacedSpatialGrid>()
                .BeginGroup(EntitiesResources.Grid)
                    .Show(e => e.Projection)
                    .Show(e => e.Columns)
                    .Show(e => e.Rows)
                    .Show(e => e.AngleDegrees)
                    .Show(e => e.HorizontalFirstPoint)
                    .Show(e => e.VerticalFirstPoint)
                    .Show(e => e.HorizontalIncrement)
                    .Show(e => e.VerticalIncrement)
                .EndGroup();

            // ExternalWmsLayer, the Rain group of WeatherIndicator and the Compute group of
            // SteadyFlowWindow are the only BeginGroup calls that pass false as a second argument.
            // Every other group uses the one-argument form.
            metadataService
                .ForType<ExternalWmsLayer>()
                .BeginGroup(EntitiesResources.Parameters, false)
                    .Show(e => e.ServiceUri)
                    .Show(e => e.UriParameters)
                    .Show(e => e.Metadata)
                .EndGroup();

            metadataService
                .ForType<MovingWindow>()
                .Show(e => e.Threshold)
                .Show(e => e.Hindcast)
                .Show(e => e.Duration);

            // The raw rain series and the computation window go in the Rain group. The dry-weather
            // duration and weather type series go in the computed-series group.
            metadataService
                .ForType<WeatherIndicator>()
                .BeginGroup(EntitiesResources.Rain, false)
                    .Show(e => e.RawRainTimeSeries)
                    .Show(e => e.ComputationWindow)
                .EndGroup()
                .BeginComputedSeriesGroup()
                    .Show(e => e.DryWeatherDurationTimeSeries)
                    .Show(e => e.WeatherTypeTimeSeries)
                .EndGroup()
                ;

            metadataService
                .ForType<SteadyFlowWindow>()
                .BeginGroup(EntitiesResources.Compute, false)
                    .Show(e => e.StartTime)
                    .Show(e => e.EndTime)
                .EndGroup();

            // SectorIndicator shows only the upstream and downstream indicator collections, both
            // inside the Indicators group.
            metadataService
                .ForType<SectorIndicator>()
                .BeginGroup(EntitiesResources.Indicators)
                    .Show(e => e.UpstreamIndicatorCollection)
                    .Show(e => e.DownstreamIndicatorCollection)
                .EndGroup()
                ;

            // Four display settings go in the GUISettings group, with LowThreshold before
            // MediumThreshold. Seven volume series go in the computed-series group.
            metadataService
                .ForType<VolumeIndicator>()
                .BeginGroup(EntitiesResources.GUISettings)
                    .Show(e => e.Location)
                    .Show(e => e.InstantDisplayValidity)
                    .Show(e => e.LowThreshold)
                    .Show(e => e.MediumThreshold)
                .EndGroup()
                .BeginComputedSeriesGroup()
                    .Show(e => e.AverageVolumeTimeSeries)
                    .Show(e => e.AverageDryWeatherVolumeTimeSeries)
                    .Show(e => e.AverageSteadyVolumeTimeSeries)
                    .Show(e => e.SteadyVolumeRatioTimeSeries)
                    .Show(e => e.SteadyVolumeThresholdTimeSeries)
                    .Show(e => e.WasteWaterVolumeTimeSeries)
                    .Show(e => e.OverloadRainVolumeTimeSeries)
                .EndGroup()
                ;

            // Only the Inputs group is configured here. It holds the flow meter, the attenuation
            // coefficient and the steady volume window.
            metadataService
                .ForType<FlowMeterIndicator>()
                .BeginGroup(EntitiesResources.Inputs)
                    .Show(e => e.FlowMeter)
                    .Show(e => e.AttenuationCoefficient)
                    .Show(e => e.SteadyVolumeWindow)
                .EndGroup()
                ;

            // Name is read-only and Settings is the one editable entry. Description, Parent,
            // Mnemonic, AttachedSettings and AttachedProperties are hidden. The last two are the
            // collections that InfluxEntity shows read-only in its advanced section.
            metadataService
                .ForType<InfluxGlobalSettings>()
                .ShowReadOnly(e => e.Name)
                .Show(e => e.Settings)
                .Hide(e => e.Description)
                .Hide(e => e.Parent)
                .Hide(e => e.Mnemonic)
                .Hide(e => e.AttachedSettings)
                .Hide(e => e.AttachedProperties)
                ;

            // On an attached setting, Name is read-only, while Enable and the Setting value stay
            // editable.
            metadataService
                .ForType<AttachedSetting>()
                .ShowReadOnly(e => e.Name)
                .Show(e => e.Enable)
                .Show(e => e.Setting);

            // Only Name is named for InfluxSettingItem, and it is read-only.
            metadataService
               .ForType<InfluxSettingItem>()
               .ShowReadOnly(e => e.Name);

            // The GuiSettings form is built only when the service has no metadata for that type
            // yet. If something registered it before this call, this builder leaves that
            // registration in place. The out value is discarded because only the true or false
            // result matters.
            if (!metadataService.TryGetFormMetadata(typeof(GuiSettings), out _))
            {
                // The GuiSettings properties come from ConfigureGuiSettingsFormMetadata, not from
                // a Show chain written in this file.
                metadataService.ForType<GuiSettings>().ConfigureGuiSettingsFormMetadata();
            }

            // After Location and the indicator series, measured and modeled series are shown in
            // pairs: E. coli first, then fecal coliform.
            metadataService
                .ForType<Beach>()
                .Show(e => e.Location)
                .Show(e => e.IndicatorTimeSeries)
                .Show(e => e.MeasuredEcoliTimeSeries)
                .Show(e => e.ModeledEcoliTimeSeries)
                .Show(e => e.MeasuredFecalColiformTimeSeries)
                .Show(e => e.ModeledFecalColiformTimeSeries)
                ;

            // WeatherContext shows the precipitation inputs and the low and high rules.
            // WeatherContextDetectionRule and WeatherContextPrecipitationInput are configured in
            // the next two chains.
            metadataService
                .ForType<WeatherContext>()
                .Show(e => e.InfluxScheduler)
                .Show(e => e.PrecipitationInputs)
                .Show(e => e.LowPrecipitationRule)
                .Show(e => e.HighPrecipitationRule)
                .Show(e => e.PrecipitationContextTimeSeries)
                ;

            metadataService
                .ForType<WeatherContextDetectionRule>()
                .Show(e => e.HindcastWindow)
                .Show(e => e.ForecastWindow)
                .Show(e => e.ValidityPercentThreshold)
                .Show(e => e.UseMovingWindow)
                .Show(e => e.MovingWindowDuration)
                ;

            // Each precipitation input shows its series followed by two thresholds, the rain
            // threshold before the heavy-rain threshold.
            metadataService
                .ForType<WeatherContextPrecipitationInput>()
                .Show(e => e.TimeSeriesInput)
                .Show(e => e.RainThreshold)
                .Show(e => e.HeavyRainThreshold);

            // RainClassification, RainDetection, ReturnPeriod, ReturnPeriodInputs and
            // ReturnPeriodInput are configured in sequence. Only the last of these names no
            // properties.
            metadataService
                .ForType<RainClassification>()
                .Show(e => e.PCAModel)
                .Show(e => e.RainDetection)
                .Show(e => e.ReturnPeriod);

            metadataService
                .ForType<RainDetection>()
                .Show(e => e.MainCriteria)
                .Show(e => e.AdjustmentCriteria)
                .Show(e => e.DryPeriod);

            metadataService
                .ForType<ReturnPeriod>()
                .Show(e => e.EventPeriodIndicator)
                .Show(e => e.PeriodReference)
                .Show(e => e.Inputs);

            metadataService
                .ForType<ReturnPeriodInputs>()
                .Show(e => e.Label)
                .Show(e => e.Color)
                .Show(e => e.Inputs);

            // This chain only passes false to UseTableModeInArray, the same call made for Vector2D
            // and SmsAlertRecipient. None of these three chains names a property.
            metadataService
                .ForType<ReturnPeriodInput>()
                .UseTableModeInArray(false);

            // RainSetting shows six properties, with Enable first and SettleTime last.
            metadataService
                .ForType<RainSetting>()
                .Show(e => e.Enable)
                .Show(e => e.Classification)
                .Show(e => e.RainfallModel)
                .Show(e => e.OverrideRainGauges)
                .Show(e => e.Pluviometers)
                .Show(e => e.SettleTime);

            // PCAGroup shows Name, GroupType and Bounds. Vector2D, next, gets only the
            // UseTableModeInArray(false) call.
            metadataService
                .ForType<PCAGroup>()
                .Show(e => e.Name)
                .Show(e => e.GroupType)
                .Show(e => e.Bounds);

            metadataService
                .ForType<Vector2D>()
                .UseTableModeInArray(false);

            // The legend shows its colour scale and then the Minimum and Maximum bounds.
            metadataService
                .ForType<RainfallLegend>()
                .Show(e => e.ColorScale)
                .Show(e => e.Minimum)
                .Show(e => e.Maximum);

            // The default map settings expose the background-selector switch and the Layers
            // collection.
            metadataService
                .ForType<DefaultMapSettings>()
                .Show(e => e.EnableBackgroundSelector)
                .Show(e => e.Layers);

            // Fields Spatial layer
            metadataService
                .ForType<SpatialWmsRasterLayer>()
                .BeginGroup(EntitiesResources.DataSource)
                    .Show(e => e.SpatialTimeSeries)
                    .Show(e => e.LayerLevel)
                    .Show(e => e.DataSamplesType)
                    .Show(e => e.HindcastHorizon)
                    .Show(e => e.ForecastHorizon)
                .EndGroup()
                .BeginGroup(EntitiesResources.DataOption)
                    .Show(e => e.AggregationFunction)
                    .Show(e => e.AggregationPeriod)
                    .Show(e => e.DataScale)
                    .Show(e => e.DataOffset)
                .EndGroup()
                .BeginGroup(EntitiesResources.CachingOptions)
                    .Show(e => e.CacheStrategy)
                    .Show(e => e.CacheDuration)
                .EndGroup()
                .BeginGroup(EntitiesResources.RenderingOptions)
                    .Show(e => e.ColorScale)
                    .Show(e => e.DiscreteScale)
                    .Show(e => e.IsLogarithmic)
                    .Show(e => e.Minimum)
                    .Show(e => e.Maximum)
                    .Show(e => e.HideLowerValues)
                    .Show(e => e.LowerValueThreshold)
                    .Show(e => e.HideUpperValues)
                    .Show(e => e.UpperValueThreshold)
                    .Show(e => e.UseMaximumCompression)
                    .Show(e => e.MaximumBitmapResolution)
                .EndGroup();

            // Thresholds are shown from critical maximum down to critical minimum. DataUnit,
            // DataScale and DataOffset are hidden here, whereas SpatialWmsRasterLayer above shows
            // DataScale and DataOffset in its DataOption group.
            metadataService
                .ForType<ManualScalarDataSource>()
                .Show(e => e.CriticalMaxThreshold)
                .Show(e => e.WarningMaxThreshold)
                .Show(e => e.WarningMinThreshold)
                .Show(e => e.CriticalMinThreshold)
                .Hide(e => e.DataUnit)
                .Hide(e => e.DataScale)
                .Hide(e => e.DataOffset);

            // The seven sewage-system properties are listed in alphabetical order.
            metadataService
                .ForType<CollectionSewageSystem>()
                .Show(e => e.EquivalentInhabitants)
                .Show(e => e.ExternalId)
                .Show(e => e.Location)
                .Show(e => e.NetworkLength)
                .Show(e => e.SerializedGeometry)
                .Show(e => e.Surface)
                .Show(e => e.TheoreticalRejectionPerCapita);

            // The copy task exposes its Mappings and Status only.
            metadataService
                .ForType<ScalarTimeSeriesCopy>()
                .Show(e => e.Mappings)
                .Show(e => e.Status);
        }

        /// <summary>
        /// Only CustomHierarchy is configured in this section.
        /// </summary>
        private void ConfigureHierarchies(IFormMetadataService metadataService)
        {
            // Mnemonic is set with ShowRequired. It is the only property in this class marked that
            // way.
            metadataService
                .ForType<CustomHierarchy>()
                .ShowRequired(e => e.Mnemonic)
                .Show(e => e.Areas)
                .Show(e => e.IncludeChildren)
                .Show(e => e.IncludeStations);
        }

        /// <summary>
        /// Alert gets three titled groups. MailAlert and SmsAlert each add one group of their own,
        /// and the recipient, alarm-group and report types get their own chains.
        /// </summary>
        private void ConfigureAlerts(IFormMetadataService metadataService)
        {
            // Indentation has no effect in C#. The three groups here are marked only by their
            // BeginGroup and EndGroup calls, even though the Show calls are not indented under
            // them.
            metadataService
                .ForType<Alert>()
                .BeginGroup(EntitiesResources.DetectionRules)
                .Show(e => e.DetectionDelay)
                .Show(e => e.Conditions)
                .EndGroup()
                .BeginGroup(EntitiesResources.MessageStarts)
                .Show(e => e.BodyWhenAlertStarts)
                .EndGroup()
                .BeginGroup(EntitiesResources.MessageEnds)
                .Show(e => e.BodyWhenAlertStops)
                .EndGroup()
                ;

            // MailAlert shows Recipients and Reports in the Mail group. SmsAlert, next, shows only
            // Recipients, in the Sms group.
            metadataService
                .ForType<MailAlert>()
                .BeginGroup(EntitiesResources.Mail)
                .Show(e => e.Recipients)
                .Show(e => e.Reports)
                .EndGroup()
                ;

            metadataService
                .ForType<SmsAlert>()
                .BeginGroup(EntitiesResources.Sms)
                .Show(e => e.Recipients)
                .EndGroup();

            metadataService
                .ForType<SmsAlertRecipient>()
                .UseTableModeInArray(false);

            metadataService
                .ForType<AlertQueryAlarmGroup>()
                .Show(e => e.GroupName)
                .Show(e => e.AlarmLevel);

            // A mail report shows the report and its format, the send-on-raise and send-on-clear
            // flags, and then the hindcast and forecast durations.
            metadataService
                .ForType<MailAlertReport>()
                .Show(e => e.Report)
                .Show(e => e.Format)
                .Show(e => e.SendOnRaise)
                .Show(e => e.SendOnClear)
                .Show(e => e.HindcastDuration)
                .Show(e => e.ForecastDuration);
        }

        /// <summary>
        /// The two series variants share DisplayName, TimeSeries, Validity and Unit in the same
        /// positions. They differ only in how columns are located: numeric positions for
        /// CSVDataImportSeriesIndex, mnemonics for CSVDataImportSeriesMnemonic.
        /// </summary>
        private void ConfigureDataImport(IFormMetadataService metadataService)
        {
            // Every format setting, from Startline to TimeZone, sits in the Format group.
            metadataService
                .ForType<CSVDataImport>()
                .BeginGroup(EntitiesResources.Format)
                .Show(e => e.Startline)
                .Show(e => e.DataSeparator)
                .Show(e => e.DecimalSeparator)
                .Show(e => e.DateTimeFormat)
                .Show(e => e.TimeZone)
                .EndGroup()
                ;

            metadataService
                .ForType<CSVDataImportSeriesIndex>()
                .Show(e => e.DisplayName)
                .Show(e => e.TimeSeries)
                .Show(e => e.DateTimeColumnNumber)
                .Show(e => e.ValueColumnNumber)
                .Show(e => e.Validity)
                .Show(e => e.Unit)
                ;

            metadataService
                .ForType<CSVDataImportSeriesMnemonic>()
                .Show(e => e.DisplayName)
                .Show(e => e.TimeSeries)
                .Show(e => e.DateTimeMnemonic)
                .Show(e => e.ValueColumnMnemonic)
                .Show(e => e.Validity)
                .Show(e => e.Unit)
                ;
        }

        /// <summary>
        /// The bare braces group the scalar, spatial, report, repository and Web API registrations.
        /// They declare no locals, so they only mark the grouping and do not change behaviour.
        /// </summary>
        private void ConfigurePublication(IFormMetadataService metadataService)
        {
            {
                // All five publication types lead with InfluxScheduler and Repository. Only the
                // scalar publication also shows FileFormat.
                metadataService
                    .ForType<PublicationScalarTimeSeries>()
                    .Show(e => e.InfluxScheduler)
                    .Show(e => e.Repository)
                    .Show(e => e.PublicationNameTemplate)
                    .Show(e => e.FileFormat)
                    .Show(e => e.TimeSeries);

                // Scalar and spatial output entries share TimeSeries, both durations,
                // InputDataType and Name. The spatial entry adds FilterOnZIndex and ZIndexLevel.
                metadataService
                    .ForType<PublicationScalarTimeSeriesOutput>()
                    .Show(e => e.TimeSeries)
                    .Show(e => e.HindcastDuration)
                    .Show(e => e.ForecastDuration)
                    .Show(e => e.InputDataType)
                    .Show(e => e.Name);
            }

            {
                metadataService
                    .ForType<PublicationSpatialTimeSeries>()
                    .Show(e => e.InfluxScheduler)
                    .Show(e => e.Repository)
                    .Show(e => e.PublicationNameTemplate)
                    .Show(e => e.TimeSeries);

                // The NetCDF publication repeats the four properties of
                // PublicationSpatialTimeSeries and adds DimensionPattern, SpatialGrid and Source.
                metadataService
                    .ForType<PublicationSpatialTimeSeriesToNetCDF>()
                    .Show(e => e.InfluxScheduler)
                    .Show(e => e.Repository)
                    .Show(e => e.PublicationNameTemplate)
                    .Show(e => e.TimeSeries)
                    .Show(e => e.DimensionPattern)
                    .Show(e => e.SpatialGrid)
                    .Show(e => e.Source);

                metadataService
                    .ForType<PublicationSpatialTimeSeriesOutput>()
                    .Show(e => e.TimeSeries)
                    .Show(e => e.HindcastDuration)
                    .Show(e => e.ForecastDuration)
                    .Show(e => e.InputDataType)
                    .Show(e => e.Name)
                    .Show(e => e.FilterOnZIndex)
                    .Show(e => e.ZIndexLevel);
            }

            {
                metadataService
                    .ForType<PublicationReports>()
                    .Show(e => e.InfluxScheduler)
                    .Show(e => e.Repository)
                    .Show(e => e.PublicationNameTemplate)
                    .Show(e => e.Reports)
                    ;

                // Each report item shows the report, the hindcast and forecast durations, and the
                // output format.
                metadataService
                    .ForType<PublicationReportsItem>()
                    .Show(e => e.Report)
                    .Show(e => e.HindcastDuration)
                    .Show(e => e.ForecastDuration)
                    .Show(e => e.Format)
                    ;
            }

            {
                // The local-directory and mail repositories both show CompressPublication. The FTP
                // and SFTP repositories do not.
                metadataService
                    .ForType<PublicationRepositoryLocalDirectory>()
                    .Show(e => e.Directory)
                    .Show(e => e.CompressPublication)
                    ;

                metadataService
                    .ForType<PublicationRepositoryMail>()
                    .Show(e => e.Recipients)
                    .Show(e => e.CompressPublication)
                    ;

                // The FTP and SFTP repositories show the same address, user name and password.
                // UseActiveMode appears only on the FTP chain.
                metadataService
                    .ForType<PublicationRepositoryFtp>()
                    .Show(e => e.Address)
                    .Show(e => e.UserName)
                    .Show(e => e.Password)
                    .Show(e => e.UseActiveMode)
                    ;

                metadataService
                    .ForType<PublicationRepositorySftp>()
                    .Show(e => e.Address)
                    .Show(e => e.UserName)
                    .Show(e => e.Password)
                    ;
            }

            {
                // PublicationWebApi shows separate scalar and spatial series lists. Its repository
                // type, PublicationRepositoryWebApi, shows Address and ApiKey.
                metadataService
                    .ForType<PublicationWebApi>()
                    .Show(e => e.InfluxScheduler)
                    .Show(e => e.Repository)
                    .Show(e => e.ScalarTimeSeries)
                    .Show(e => e.SpatialTimeSeries)
                    ;

                metadataService
                    .ForType<PublicationRepositoryWebApi>()
                    .Show(e => e.Address)
                    .Show(e => e.ApiKey)
                    ;
            }
        }

        private void ConfigurePurge(IFormMetadataService metadataService)
        {
            // InfluxScheduler is a top-level property. Six data-category strategies and the custom
            // list go in the Strategy group, the whitelist and historic retention go in
            // HistoricStrategy, and PerformanceTimeSeries alone goes in the computed-series group.
            metadataService
                .ForType<PurgeStrategy>()
                .Show(e => e.InfluxScheduler)
                .BeginGroup(EntitiesResources.Strategy)
                    .Show(e => e.AcquiredScalarData)
                    .Show(e => e.AcquiredSpatialData)
                    .Show(e => e.ComputedScalarData)
                    .Show(e => e.ComputedSpatialData)
                    .Show(e => e.ModelScalarData)
                    .Show(e => e.ModelSpatialData)
                    .Show(e => e.CustomPurgeStrategies)
                .EndGroup()
                .BeginGroup(EntitiesResources.HistoricStrategy)
                    .Show(e => e.TimeSeriesWhitelist)
                    .Show(e => e.HistoricDataRetentionDuration)
                .EndGroup()
                .BeginComputedSeriesGroup()
                    .Show(e => e.PerformanceTimeSeries)
                .EndGroup()
                ;

            // Observed and forecast purge each have an enable flag followed by its retention
            // duration, with Description placed between the two pairs.
            metadataService
                .ForType<PurgeStrategyItem>()
                .Show(e => e.EnableObservedPurge)
                .Show(e => e.Description)
                .Show(e => e.ObservedRetention)
                .Show(e => e.EnableForecastPurge)
                .Show(e => e.ForecastRetention)
                ;

            // A custom strategy child shows its name, the scalar and spatial data settings, and
            // the models it applies to.
            metadataService
                .ForType<PurgeCustomStrategyChild>()
                .Show(e => e.Name)
                .Show(e => e.ScalarData)
                .Show(e => e.SpatialData)
                .Show(e => e.ApplicableModels);
        }
    }
}
